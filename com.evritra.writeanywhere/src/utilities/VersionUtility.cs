using System;

namespace com.evritra.utilities.Utility
{
    /// <summary>
    /// Which Windows the program runs on, from the OS version (the program's manifest declares
    /// Windows 8.1 and 10, so the reported version is the real one).
    /// </summary>
    public class VersionUtility
    {
        private static readonly VersionUtility _instance = new VersionUtility(Environment.OSVersion);
        private readonly OperatingSystem _os;

        public VersionUtility(OperatingSystem os)
        {
            _os = os;
        }

        public static VersionUtility Instance
        {
            get { return _instance; }
        }

        /// <summary>Windows 10 or later (NT 10.0 also covers Windows 11).</summary>
        public bool IsMachineWindows10()
        {
            return _os.Platform == PlatformID.Win32NT && _os.Version.Major >= 10;
        }

        /// <summary>Windows 8 (NT 6.2) or Windows 8.1 (NT 6.3).</summary>
        public bool IsMachineSomeVersionOfWindows8()
        {
            return _os.Platform == PlatformID.Win32NT && _os.Version.Major == 6 && (_os.Version.Minor == 2 || _os.Version.Minor == 3);
        }
    }
}
