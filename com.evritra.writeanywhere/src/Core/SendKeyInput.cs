using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace com.evritra.writeanywhere.Core
{
    /// <summary>
    /// Types keys and text into the program that has the keyboard focus, through SendInput.
    /// </summary>
    public static class SendKeyInput
    {
        /// <summary>Pause between a key's down and up when a delay is asked for.</summary>
        private const int KeyPressDelayMs = 10;

        /// <summary>Presses and releases one key; with addDelay a short pause comes between the two.</summary>
        public static void KeyPress(Keys key, bool addDelay = true)
        {
            Send(KeyInput((ushort)key, 0, 0));
            if (addDelay)
            {
                Thread.Sleep(KeyPressDelayMs);
            }
            Send(KeyInput((ushort)key, 0, KEYEVENTF_KEYUP));
        }

        /// <summary>
        /// Types the text character by character as Unicode input (a line break as Enter), with
        /// delay milliseconds after each character when addDelay is set.
        /// </summary>
        public static void SendString(string text, bool addDelay, int delay)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            foreach (char c in text)
            {
                if (c == '\r')
                {
                    continue;
                }
                if (c == '\n')
                {
                    KeyPress(Keys.Enter, addDelay);
                }
                else
                {
                    Send(KeyInput(0, c, KEYEVENTF_UNICODE), KeyInput(0, c, KEYEVENTF_UNICODE | KEYEVENTF_KEYUP));
                }
                if (addDelay && delay > 0)
                {
                    Thread.Sleep(delay);
                }
            }
        }

        /// <summary>Presses key while modifier is held down (e.g. Ctrl+V).</summary>
        internal static void KeyChord(Keys modifier, Keys key)
        {
            Send(KeyInput((ushort)modifier, 0, 0), KeyInput((ushort)key, 0, 0),
                 KeyInput((ushort)key, 0, KEYEVENTF_KEYUP), KeyInput((ushort)modifier, 0, KEYEVENTF_KEYUP));
        }

        private static Native.INPUT KeyInput(ushort vk, ushort scan, uint flags)
        {
            Native.INPUT input = new Native.INPUT();
            input.type = INPUT_KEYBOARD;
            input.u.ki.wVk = vk;
            input.u.ki.wScan = scan;
            input.u.ki.dwFlags = flags;
            return input;
        }

        private static void Send(params Native.INPUT[] inputs)
        {
            Native.SendInput((uint)inputs.Length, inputs, Marshal.SizeOf(typeof(Native.INPUT)));
        }

        private const uint INPUT_KEYBOARD = 1;
        private const uint KEYEVENTF_KEYUP = 0x0002;
        private const uint KEYEVENTF_UNICODE = 0x0004;
    }

    /// <summary>The editing keys WRITEit and the tutorial send to the focused program.</summary>
    public static class ActionControl
    {
        public static void SendEnter() { SendKeyInput.KeyPress(Keys.Enter); }
        public static void SendTab() { SendKeyInput.KeyPress(Keys.Tab); }
        public static void SendSpace() { SendKeyInput.KeyPress(Keys.Space); }
        public static void SendBackspace() { SendKeyInput.KeyPress(Keys.Back); }
        public static void SendLeft() { SendKeyInput.KeyPress(Keys.Left); }
        public static void SendRight() { SendKeyInput.KeyPress(Keys.Right); }
        public static void SendCut() { SendKeyInput.KeyChord(Keys.ControlKey, Keys.X); }
        public static void SendCopy() { SendKeyInput.KeyChord(Keys.ControlKey, Keys.C); }
        public static void SendPaste() { SendKeyInput.KeyChord(Keys.ControlKey, Keys.V); }
    }
}
