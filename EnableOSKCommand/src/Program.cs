using com.evritra.utilities.WindowsServiceManagement;

namespace EnableOSKCommand
{
    class Program
    {
        /// <summary>
        /// Not read by Main.
        /// </summary>
        private const string ApplicationName = "WRITEit";
        private const string OSKLogName = "Application";

        /// <summary>
        /// Takes no arguments and writes no output; any exception from enabling the keyboard is
        /// swallowed, so the process never crashes.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                OnScreenKeyboardManagement.EnableOSK();
            }
            catch
            {
                // Not much we can do here at this point
            }
        }
    }
}
