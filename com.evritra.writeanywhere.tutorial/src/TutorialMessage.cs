namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// Messages the tutorial posts to WRITEit through "WRITEit.exe /postmsg"; WRITEit's window
    /// procedure handles the same numbers.
    /// </summary>
    public enum TutorialMessage
    {
        /// <summary>wParam 1 = right-handed, 0 = left-handed.</summary>
        SwitchHanded = 0x7ed,
        /// <summary>wParam = how many more starts show the tutorial; -1 = don't show again.</summary>
        ShowTutorialOption = 0x7ee,
    }
}
