namespace com.evritra.writeanywhere.Settings.Enumerations
{
    /// <summary>
    /// The levels of the settings chain. Any reads through the chain from the top; a named level
    /// answers alone, and only Local and User take writes. The other names callers use stand for
    /// the level that holds what they mean, so that a value written under one name is read back
    /// under another.
    /// </summary>
    public enum SettingsLocation
    {
        Any = 0,
        Default,
        Local,
        User,
        WebSubscription,
        ActiveDirectory,

        // Read through the whole chain.
        Anywhere = Any,
        Global = Any,
        Current = Any,
        sl_InMemory = Any,
        System = Any,

        // The built-in defaults.
        DEFAULT = Default,
        DefaultConfig = Default,

        // The settings file beside the program, for every user of the machine.
        Machine = Local,
        AppDataMachine = Local,
        AppSettings = Local,

        // The current user's settings file.
        Roaming = User,
        UserAppDataRoaming = User,
        AppDataUser = User,
        ApplicationData = User,
        WRITEitData = User,
        PERSISTED_USER = User,
        SETTINGS_FILE = User,
        UserSettings = User,
        FirstRun = User,
        HKCU = User,
        Registry = User,
    }
}
