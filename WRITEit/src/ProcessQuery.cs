using System;
using System.Runtime.InteropServices;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Questions about the programs running beside WRITEit.
    /// </summary>
    public static class ProcessQuery
    {
        private const uint SPI_GETSCREENREADER = 0x0046;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref bool pvParam, uint fWinIni);

        /// <summary>True when Windows reports that a screen reader is running.</summary>
        public static bool IsScreenReaderRunning()
        {
            bool running = false;
            SystemParametersInfo(SPI_GETSCREENREADER, 0, ref running, 0);
            return running;
        }
    }
}
