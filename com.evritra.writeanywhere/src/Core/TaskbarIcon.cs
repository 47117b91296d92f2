/*
 * Pins files to and unpins them from the Windows taskbar by invoking shell verbs, and removes
 * Start Menu shortcuts. The verb text is read from shell32's string resources by ID and matched
 * against the verbs that the Shell.Application COM object lists for the file. Shortcut targets are
 * resolved through the Windows Script Host shell object.
 */
using System;

using System.Text;
using System.IO;

namespace com.evritra.writeanywhere.Core
{
    public static class TaskbarIcon
    {
        /// <summary>
        /// String resource IDs in shell32 for the pin and unpin verb names; GetVerbName turns them
        /// into the text the shell lists.
        /// </summary>
        static uint SHELL32_STRING_ID_PIN_TO_TASKBAR = 5386;
        static uint SHELL32_STRING_ID_UNPIN_FROM_TASKBAR = 5387;

        public static void PinToTaskbar(String filePath)
        {
            String verb = GetVerbName(SHELL32_STRING_ID_PIN_TO_TASKBAR);
            ExecuteVerb(filePath, verb);
        }

        public static void UnpinFromTaskbar(String filePath)
        {
            String verb = GetVerbName(SHELL32_STRING_ID_UNPIN_FROM_TASKBAR);
            ExecuteVerb(filePath, verb);
        }

        /// <summary>
        /// Resolves the shortcut in the user-pinned taskbar folder to its target and runs the unpin
        /// verb on that target; does nothing when no such shortcut exists.
        /// </summary>
        public static void UnpinFromTaskbarByLnk(string lnkName)
        {
            string filePath = GetFilePathByLnk(lnkName);
            if (null != filePath)
            {
                UnpinFromTaskbar(filePath);
            }
        }

        public static void UnpinFromStartMenu(String filePath)
        {
            String startMenuDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Windows\Start Menu\Programs");
            DirectoryInfo startMenuFolderInfo = new DirectoryInfo(startMenuDir);

            // Scans only the top level of the roaming Start Menu Programs folder. Each full path
            // passes through GetFilePathByLnk unchanged because it is rooted. The first file whose
            // target equals filePath exactly (ordinal, case-sensitive) is deleted.
            foreach (var fi in startMenuFolderInfo.GetFiles())
            {
                var tagertfilePath = GetFilePathByLnk(fi.FullName);
                if (tagertfilePath == filePath)
                {
                    fi.Delete();
                    break;
                }
            }
        }

        private static string GetVerbName(uint uId)
        {
            // Loads shell32 from the system folder, copies the string with the given ID into a
            // 1024-character buffer, then frees the library; the result must equal the verb's
            // display text for ExecuteVerb to match it.
            var sb = new StringBuilder(1024);

            var systemDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
            var shell32Path = Path.Combine(systemDir, "Shell32.dll");

            var hShell32 = Native.LoadLibrary(shell32Path);
            Native.LoadString(hShell32, uId, sb, 1024);
            Native.FreeLibrary(hShell32);
            return sb.ToString();
        }

        static string GetFilePathByLnk(String lnkName)
        {
            String startMenuDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Internet Explorer\Quick Launch\User Pinned\TaskBar");
            String filePathWithAccessory = Path.Combine(startMenuDir, lnkName);

            // Appends .lnk when it is missing, e.g. "Tool" becomes "Tool.lnk" in the pinned
            // taskbar folder; a rooted lnkName replaces the folder, because Path.Combine keeps the
            // second path when it is rooted.
            if (!lnkName.EndsWith(".lnk"))
            {
                filePathWithAccessory += ".lnk";
            }

            if (!File.Exists(filePathWithAccessory))
                return null;

            IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
            var shellLnk = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(filePathWithAccessory);
            return shellLnk.TargetPath;
        }


        static void ExecuteVerb(string filePath, string verbName)
        {
            // A missing file throws FileNotFoundException; a file for which no listed verb name
            // equals verbName returns without any action.
            if (!File.Exists(filePath))
                throw new FileNotFoundException(filePath);

            dynamic shellApp = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application"));

            string path = Path.GetDirectoryName(filePath);
            string fileName = Path.GetFileName(filePath);

            dynamic folder = shellApp.NameSpace(path);
            dynamic folderitem = folder.ParseName(fileName);
            dynamic verbs = folderitem.Verbs();

            // Every verb whose name matches is invoked, not just the first.
            for (int i = 0; i <= verbs.Count() - 1; i++)
            {
                dynamic verb = verbs.Item(i);
                if (verb.Name == verbName)
                {
                    verb.DoIt();
                }
            }
            shellApp = null;
        }
    }
}
