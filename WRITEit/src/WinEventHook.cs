/*
 * Wraps a WinEvent hook that Windows calls outside the hooking process for one event id, and
 * exposes the low-level hook calls used elsewhere. The constructor registers the hook at once, so
 * the hook is live from construction until Stop. Stop unhooks and clears the handle, so a second
 * Stop does nothing. The callback is held in a field, so the delegate handed to native code stays
 * referenced for as long as this object is.
 */
using System;
using System.Runtime.InteropServices;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// One out-of-context WinEvent hook (SetWinEventHook) for a single event id, stopped with
    /// Stop; and the low-level Windows hook calls MainWindow uses for its global mouse hook.
    /// The caller keeps the delegate alive for as long as the hook lives.
    /// </summary>
    public class WinEventHook
    {
        public delegate void WinEventDelegate(IntPtr hWinEventHook, uint eventType, IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime);
        public delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        public const uint EVENT_SYSTEM_FOREGROUND = 0x0003;
        public const uint EVENT_SYSTEM_ALERT = 0x0002;
        public const uint EVENT_SYSTEM_MOVESIZEEND = 0x000B;
        public const uint EVENT_SYSTEM_SCROLLINGEND = 0x0013;
        public const uint EVENT_OBJECT_LOCATIONCHANGE = 0x800B;
        public const uint EVENT_OBJECT_CONTENTSCROLLED = 0x8015;

        private const uint WINEVENT_OUTOFCONTEXT = 0x0000;

        private IntPtr _hook;
        /// <summary>
        /// Holding the delegate here keeps the marshalled function pointer valid only while this
        /// instance stays alive.
        /// </summary>
        private readonly WinEventDelegate _callback;

        public WinEventHook(WinEventDelegate callback, uint eventId)
        {
            _callback = callback;
            // eventId is both the low and the high bound, so only that one event is reported;
            // process and thread 0 mean every process and thread. A failed call leaves _hook as
            // IntPtr.Zero, which Stop then skips.
            _hook = SetWinEventHook(eventId, eventId, IntPtr.Zero, _callback, 0, 0, WINEVENT_OUTOFCONTEXT);
        }

        public void Stop()
        {
            if (_hook != IntPtr.Zero)
            {
                UnhookWinEvent(_hook);
                _hook = IntPtr.Zero;
            }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SetWinEventHook(uint eventMin, uint eventMax, IntPtr hmodWinEventProc, WinEventDelegate lpfnWinEventProc, uint idProcess, uint idThread, uint dwFlags);

        [DllImport("user32.dll")]
        private static extern bool UnhookWinEvent(IntPtr hWinEventHook);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        /// <summary>
        /// A hook procedure passes each call on with CallNextHookEx so that the other hooks in the
        /// chain still see it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
    }
}
