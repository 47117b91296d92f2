/*
 * Adjusts text for the focused control by trimming its leading whitespace when the focused
 * window's current line is reported empty, a check done only outside Metro processes. The line
 * length comes from messages sent to the focused element's native window handle. A rich-edit
 * selection reader built on EM_EXGETSEL sits alongside.
 */
using System;
using System.Runtime.InteropServices;

namespace com.evritra.writeanywhere.Core
{
    public class TextFormatter
    {
        public static string Format(string inputText)
        {
            // Null and empty input are returned unchanged.
            if (string.IsNullOrEmpty(inputText))
                return inputText;
            string outputString = inputText;
            var test = AutomationElementWrapper.FocusedElement;

            bool isMetro = Native.IsActiveProcessMetro();
            // Metro processes skip the line check, so their text keeps its leading whitespace.
            if (false == isMetro)
            {
                var isEmpty = TextFormatter.IsCurrentFocussedLineEmpty(test.Current.NativeWindowHandle);
                if (isEmpty)
                {
                    // E.g. "  hello" becomes "hello" when the line is empty; trailing whitespace
                    // stays.
                    outputString = outputString.TrimStart();
                }
            }
            return outputString;

        }

        public static bool IsStartingWithNonWords(string outputString)
        {
            
            // True when the first character falls in this class, e.g. "!abc" or " abc"; "abc" and
            // the empty string give false, and null makes Regex.IsMatch throw.
            string pattern = @"^[\p{Pc}| {_} | \W]";
            if (!System.Text.RegularExpressions.Regex.IsMatch(outputString, pattern))
                return false;
            return true;
        }
        public static bool IsCurrentFocussedLineEmpty(int currentFieldHandle)
        {
            // Only a length of exactly 0 counts as empty; -1, returned when the selection query
            // fills nothing, counts as not empty, so Format leaves the text as it is.
            if (GetCurrentLineLength(new System.IntPtr(currentFieldHandle)) != 0)
                return false;
            return true;
        }
        private static int GetCurrentLineLength(System.IntPtr currentFieldHandle)
        {
            // Start and end stay -1 unless the EM_GETSEL reply fills them through the ref
            // arguments.
            int charStart = -1;
            int charEnd = -1;
            int currentLine = -1;
            IntPtr result = Native.SendMessageA(currentFieldHandle, 176 /* EM_GETSEL */, ref charStart, ref charEnd);
            int currentLineLength = -1;
            if (charStart != -1 && charEnd != -1)
            {
                // The value returned for message 187 replaces charStart, and the length is charEnd
                // minus it; e.g. charEnd 25 with a returned 25 gives 0.
                charStart = (int)Native.SendMessage(currentFieldHandle, 187, (System.IntPtr)currentLine, System.IntPtr.Zero);
                currentLineLength = charEnd - charStart;
            }
            return currentLineLength;
        }

        /// <summary>
        /// Reads the rich-edit selection into startPos and endPos through a CharRange marshalled
        /// into COM task memory; any exception leaves both refs unchanged and returns -1.
        /// </summary>
        private static int GetRichTextFieldDetails(System.IntPtr handle, ref int startPos, ref int endPos)
        {
            int charactersRead = -1;

            try
            {
                //Allocate a CharRange
                Native.CharRange cr = new Native.CharRange();

                IntPtr crPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(cr));

                Marshal.StructureToPtr(cr, crPtr, false);
                charactersRead = (int)Native.SendMessage(handle, 1076 /* EM_EXGETSEL */, IntPtr.Zero, crPtr);

                cr = (Native.CharRange)Marshal.PtrToStructure(crPtr, typeof(Native.CharRange));

                // A -1 result from the message leaves the refs unchanged.
                if (-1 != charactersRead)
                {
                    startPos = cr.From;
                    endPos = cr.To;
                }
            }
            catch (System.Exception)
            {

            }

            return charactersRead;
        }
    }
}
