// Stand-in (Interop.IWshRuntimeLibrary): the Windows Script Host shell object with the members
// the program calls. Shortcuts are made by the real COM object "WScript.Shell" (late-bound);
// where it does not exist (off Windows) the constructor throws, as creating the COM object would.
using System;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        private readonly object _shell;

        public WshShell()
        {
            Type shellType = Type.GetTypeFromProgID("WScript.Shell", true);
            _shell = Activator.CreateInstance(shellType);
        }

        /// <summary>The shortcut object (an IWshShortcut) for the .lnk path; Save writes it.</summary>
        public object CreateShortcut(string pathLink)
        {
            return ((dynamic)_shell).CreateShortcut(pathLink);
        }

        /// <summary>Special folders by WSH name, e.g. "Startup" or "Desktop".</summary>
        public WshCollection SpecialFolders
        {
            get { return new WshCollection(); }
        }
    }

    public class WshCollection
    {
        /// <summary>The folder's path, or "" for a name Windows does not know.</summary>
        public string this[object name]
        {
            get
            {
                Environment.SpecialFolder folder;
                if (Enum.TryParse(Convert.ToString(name), true, out folder))
                {
                    return Environment.GetFolderPath(folder);
                }
                return "";
            }
        }
    }
}
