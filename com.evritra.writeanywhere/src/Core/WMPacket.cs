using System;

namespace com.evritra.writeanywhere.Core
{
    /// <summary>
    /// Holds a window message id and its two parameters unchanged; this class does not interpret
    /// them.
    /// </summary>
    public class WMPacket
    {
        private int Msg;
        private IntPtr wParam; 
        private IntPtr lParam;
        
        //Window Event data Packet manager
        //That encapsulates the data in a user defines packet structure 
        //System passes LPARAM and WPARAM to the window. Convert it in to user defined packed structure 
        public WMPacket(int msg, IntPtr wparam, IntPtr lparam)
        {
            this.Msg = msg;
            this.wParam = wparam;
            this.lParam = lparam;

        }

        public int getMSG()
        {
            return Msg;
        }

        public IntPtr getWPARAM()
        {
            return wParam;
        }
        public IntPtr getLPARAM()
        {
            return lParam;
        }
    }
}
