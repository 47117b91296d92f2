/*
 * Turns recognized handwriting into keystrokes for the focused application and handles taps and
 * stroke-hold gestures on the writing surface. Ink words become a string through PILUtil.GetText,
 * and sendText queues keystroke injection on a thread-pool thread, adding per-key delays for some
 * target windows and a trailing Enter or Tab that depends on how the insert was triggered.
 * saveClipboardData fills the clipboard snapshot fields that resetClipboardData later writes back.
 * Tap handlers forward single taps as simulated mouse clicks on an empty page or arm penmenuTimer,
 * whose tick places the pen menu at a stored tap point or at the scaled cursor position. In Lazy
 * disambiguation mode, the stroke-hold handlers use mPendingCommandGesture and mStrokeHoldState to
 * decide whether the current stroke is a command gesture or ink.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Text;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Win32;

using UIA;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using Path = System.Windows.Shapes.Path;

// custom classes
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.view;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.gesture;
using com.evritra.utilities.Extensions;
using com.evritra.utilities;
using com.evritra.utilities.writeit.metrics;
using static com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;
using com.evritra.utilities.Utility;

using com.evritra.OCRPreviewControl;

using System.Windows.Controls.Primitives;


using Brushes = System.Windows.Media.Brushes;
using MessageBox = System.Windows.MessageBox;
using Clipboard = System.Windows.Clipboard;
using DataFormats = System.Windows.DataFormats;
using System.IO;
namespace com.evritra.writeanywhere.app 
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, PageUpdateObserver
    {
        /// <summary>
        /// Captures the current clipboard content into _clipboardFormatDictionary and
        /// _clipboardFormats so that resetClipboardData can restore it later; any exception is
        /// logged and swallowed, so callers never see a failure here.
        /// </summary>
        private void saveClipboardData()
        {
            try
            {
                // Both format flags are read before GetClipboardData so the formatter knows
                // whether a bitmap or HTML payload has to be captured along with the listed
                // formats.
                bool containsBitmap = Clipboard.GetDataObject().GetDataPresent(DataFormats.Bitmap);
                bool containsHTML = Clipboard.GetDataObject().GetDataPresent(DataFormats.Html);
                _clipboardFormatDictionary = ClipboardFormatter.GetClipboardData(ref _clipboardFormats, containsBitmap, containsHTML);
                // When neither bitmap nor HTML is present, an exception object is created only to
                // carry a message to the log; nothing is thrown and the captured data is kept.
                if (!containsHTML && !containsBitmap)
                {
                    DesktopLogger.WriteLine("Unhandled Clipboard Format: ", new Exception(@"This is an image, but does not contain Bitmap.  How to best handle?"));
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("saveClipboardData Failed: ", e);
            }
        }

        /// <summary>
        /// Writes the snapshot taken by saveClipboardData back to the clipboard; exceptions are
        /// logged and swallowed like in the save path.
        /// </summary>
        private void resetClipboardData()
        {
            try
            {
                // These strings describe the state of the snapshot fields, where "NULL" stands for
                // a missing dictionary or format list.
                string nullityMsg = _clipboardFormatDictionary == null ? "NULL " : " not null";
                string countMsg = _clipboardFormats == null ? "NULL " : "" + _clipboardFormats.Count;
                string msg1 = string.Format("_clipboardFormatDictiony==null?: {0} ; Format Count: {1}", nullityMsg, countMsg);
                // Restoring happens only when the dictionary has items and at least one format was
                // recorded, so calling this before any save, or after a save that captured
                // nothing, leaves the clipboard untouched.
                if (_clipboardFormatDictionary != null
                    && _clipboardFormatDictionary.HasItems()
                    && _clipboardFormats != null && _clipboardFormats.Count > 0)
                {
                    ClipboardFormatter.SetClipboardData_ContainsImage(ref _clipboardFormatDictionary, _clipboardFormats);
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("resetClipboardData Failed: ", e);
            }
        }

        /// <summary>
        /// Runs when the conversion timeout elapses after writing; the word count is read from the
        /// OCR bubble before anything else so the push uses the count as it stood at the tick.
        /// </summary>
        void textConvertTimer_Tick(object sender, EventArgs e)
        {
            int words = ocrBubble.BubbleWordCount;

            //Prevent sending text if the EditBubble is open...
            if (_editBubble == null || !_isEditBubbleVisible)
            {
                // With auto conversion switched off, the recognized words stay on the page, but
                // the hover statistics and indicator timer below are still updated.
                if (enableStrokeAutoConversion)
                {
                    // Marks the insert as a TIMEOUT with HOVER as the text type, which tells the
                    // metrics and output path that no button started it.
                    PushOCRWordToTypeset(words, ConstantsAndEnumerations.Metrics.InsertType.TIMEOUT, ConstantsAndEnumerations.Metrics.InsertTextType.HOVER);
                }

                //hover alerting
                this.HoverLeaveStatsChange();

                //refresh indicator visible time again   
                if (mWriteableIndicatorCondition == WriteableIndicatorCondition.AllInactiveSomeVisible)
                    TimerManager.RefreshTimer(mIndicatorHideTimer);
            }
        }

        /// <summary>
        /// Builds the output string from the given ink words and types it into the target window
        /// with the HOVER text type, which sendText handles in its default branch, so no Enter or
        /// Tab follows.
        /// </summary>
        private void ConvertText(List<InkWord> inkwordlist)
        {
            DesktopLogger.WriteLine("ConvertText() entry");
            DesktopLogger.WriteLine("\tinkwordlist has " + inkwordlist.Count + " items.");
            DesktopLogger.WriteLine("\tmSendText flag is " + mSendText);
            try
            {
                // textStr is a shared field that outputResult also reads; the browser address bar
                // flag and the double-singles list are passed so recognition can adapt the text to
                // the focused control.
                textStr = PILUtil.GetText(inkwordlist, _browserAddressBarHasFocus, _doubleSinglesList);

                DesktopLogger.WriteLine("new text recognized: '" + textStr + "'");

                if (textStr == null)
                {
                    DesktopLogger.WriteLine("textStr is null");
                }
                else if (mSendText)
                {
                    DesktopLogger.WriteLine("output result");
                    sendText(textStr, true, ConstantsAndEnumerations.Metrics.InsertTextType.HOVER);
                }
                // Clearing textStr here means a later outputResult call does not retype text that
                // this method already sent.
                textStr = null;
                mSendText = true;
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("From within NewText Recognized: ", e);
                // resetAll is the recovery step after a recognition or send failure; the exception
                // skips the two lines above, so textStr and mSendText keep whatever values they
                // had.
                resetAll();
            }
        }

        /// <summary>
        /// Returns recognized text for a mixed node list by keeping only InkWord nodes and dropping
        /// every other node type. For example, a list of two InkWords and one other node yields the
        /// text of the two words.
        /// </summary>
        private string GetRecognitionResult(List<Node> nodelist)
        {
            DesktopLogger.WriteLine("GetRecognitionResult() entry.");
            DesktopLogger.WriteLine("RecoLanguage is " + com.evritra.rallazo.pil.model.Settings.GetInstance().RecoLanguage);
            DesktopLogger.WriteLine("nodelist has " + nodelist.Count + " items");
            StringBuilder result = new StringBuilder();

            List<InkWord> iwList = new List<InkWord>();
            foreach (Node n in nodelist)
            {
                if (n is InkWord)
                {
                    iwList.Add((InkWord)n);
                }
            }

            // StringBuilder.Append(string) appends nothing for null, so a null from GetText comes
            // back as an empty string rather than null.
            result.Append(PILUtil.GetText(iwList, _browserAddressBarHasFocus, _doubleSinglesList));

            return result.ToString();
        }

        /// <summary>
        /// Detects the mail app by searching the command line of the active process for its
        /// server-name switch; a null or empty command line counts as not the mail app.
        /// </summary>
        private bool IsMetroMailApp()
        {
            // http://msdn.microsoft.com/en-us/library/aa390426(v=VS.85).aspx
            string commandLine = Native.GetCommandLineOfActiveProcess();
            if (string.IsNullOrEmpty(commandLine))
                return false;

            return commandLine.Contains(@"-ServerName:Microsoft.WindowsLive.Mail.wwa");
        }

        private bool IsActiveAppNotepadOrWordpad()
        {
            // Prefer current window (this is what WIUpdateTargetWindow uses)
            if (_targetWindow != null)
            {
                // The cached target window takes priority because its Notepad and WordPad flags
                // already describe the window that receives the text.
                return _targetWindow.IsNotepad || _targetWindow.IsWordpad;
            }

            string className = null;
            try
            {
                // Without a target window, the class name comes from the current UI Automation
                // element, or from the foreground window handle when that element or its class
                // name is missing.
                if (WindowClassMgr.Instance.CurrentWindowAutomationElement != null && WindowClassMgr.Instance.CurrentWindowAutomationElement.ClassName != null)
                {
                    className = WindowClassMgr.Instance.CurrentWindowAutomationElement.ClassName;
                }
                else
                {
                    // Window's class name.
                    IntPtr windowHandle = Native.GetForegroundWindow();
                    if (IntPtr.Zero != windowHandle)
                        className = Native.GetWindowClassName(windowHandle);
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("IsActiveAppNotepadOrWordpad Exception", e);
            }
            // If the lookup threw or found no handle, className stays null and the result is
            // false. The comparisons ignore case under the invariant culture, so "notepad" and
            // "wordpadclass" also match.
            if (className == null)
                return false;
            else
                return string.Compare("Notepad", className, true, CultureInfo.InvariantCulture) == 0 || 0 == string.Compare("WordPadClass", className, true, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sends the result into the target, either as a paste keystroke or by typing textStr. The
        /// short sleep gives the target a moment before input is injected.
        /// </summary>
        private void outputResult(ConstantsAndEnumerations.Metrics.InsertType insertReason, ConstantsAndEnumerations.Metrics.InsertTextType finalChar)
        {
            Thread.Sleep(10);

            if (insertReason == ConstantsAndEnumerations.Metrics.InsertType.PASTE)
            {
                ActionControl.SendPaste();

                // Workaround to fix HWR paste issue in the metro mail app.
                if (isActiveProcessMetro && IsMetroMailApp())
                {
                    // For the mail app under the active metro process, the paste is sent a second
                    // time. After a 50 ms wait, Left, Backspace and Right keystrokes follow in
                    // that order.
                    ActionControl.SendPaste();
                    System.Threading.Thread.Sleep(50);
                    ActionControl.SendLeft();
                    ActionControl.SendBackspace();
                    ActionControl.SendRight();
                }

            }
            else if (mSendText && textStr != null)
            {
                // This branch types only when mSendText is still armed and textStr still holds
                // text, because ConvertText nulls textStr after its own send.
                DesktopLogger.WriteLine("outputResult() calling sendText(" + textStr + ")");
                sendText(textStr, true, finalChar);
            }
        }

        /// <summary>
        /// Types str into the target window on a thread-pool thread. Metro apps and windows flagged
        /// as a particular web page always get per-key delays; other windows get them only on
        /// Windows 10 when they are universal apps.
        /// </summary>
        private void sendText(string str, bool checkSpace, ConstantsAndEnumerations.Metrics.InsertTextType finalChar)
        {
            bool addDelay = false;
            int additionalKeyInputDelay = 0;    // some apps need a larger wait 
            if (_targetWindow != null)
            {
                if (_targetWindow.IsMetroApp || _targetWindow.IsFacebookPage)
                {
                    addDelay = true;
                }
                else
                {
                    addDelay = VersionUtility.Instance.IsMachineWindows10() && _targetWindow.IsUniversalApp;
                }

                // The weather app adds 50 ms on top of the base delay, and only when delays are
                // already on. For example, a base _sendKeyInputTimeDelay of 20 gives 70 ms per
                // key.
                if (addDelay && _targetWindow.IsWeatherApp)
                    additionalKeyInputDelay = 50;
            }

            DesktopLogger.WriteLine("sendText() calling SendString(" + str + "), delay=" + addDelay + ", time=" + (_sendKeyInputTimeDelay + additionalKeyInputDelay));

            // The final key depends on the text type: CONVERT_BUTTON and OVERWRITE_RESULT add
            // Enter, TAB_BUTTON and TIMEOUT add Tab, and every other type sends only the formatted
            // text.
            switch (finalChar)
            {
                case ConstantsAndEnumerations.Metrics.InsertTextType.CONVERT_BUTTON:
                case ConstantsAndEnumerations.Metrics.InsertTextType.OVERWRITE_RESULT:
                    // The keystrokes are queued instead of sent inline, so the UI thread is not
                    // held up by per-key delays. sendText therefore returns before any text
                    // reaches the target, and the Enter is always sent after the whole string.
                    ThreadPool.QueueUserWorkItem(delegate
                    {
                        SendKeyInput.SendString(TextFormatter.Format(str), addDelay, (_sendKeyInputTimeDelay + additionalKeyInputDelay));
                        com.evritra.writeanywhere.Core.ActionControl.SendEnter();
                    });
                    break;
                case ConstantsAndEnumerations.Metrics.InsertTextType.TAB_BUTTON:
                case ConstantsAndEnumerations.Metrics.InsertTextType.TIMEOUT:
                    ThreadPool.QueueUserWorkItem(delegate
                    {
                        // TextFormatter.Format runs on the worker thread, and
                        // _sendKeyInputTimeDelay is read when the work item runs, not when
                        // sendText is called.
                        com.evritra.writeanywhere.Core.SendKeyInput.SendString(TextFormatter.Format(str), addDelay, (_sendKeyInputTimeDelay + additionalKeyInputDelay));
                        com.evritra.writeanywhere.Core.ActionControl.SendTab();
                    });
                    break;
                default:
                    ThreadPool.QueueUserWorkItem(delegate
                    {
                        com.evritra.writeanywhere.Core.SendKeyInput.SendString(TextFormatter.Format(str), addDelay, (_sendKeyInputTimeDelay + additionalKeyInputDelay));
                        return;
                    });
                    break;
            }
        }

        /// <summary>
        /// Returns the caret position of the focused control through UI Automation, or (-1, -1)
        /// when it cannot be found. This happens when nothing has focus, the control has no
        /// TextPattern, there is not exactly one selection, the geometry does not fit, or any
        /// exception occurs.
        /// </summary>
        private Point getCaretPosition()
        {
            Point point = new Point(-1, -1);
            try
            {

                AutomationElementWrapper element = AutomationElementWrapper.FocusedElement;

                if (element != null)
                {
                    object o;
                    if (element.TryGetCurrentPattern(TextPattern.Pattern, out o) == false)
                        return point;

                    TextPattern textPattern = o as TextPattern;

                    TextPatternRange[] selections = textPattern.GetSelection();

                    if (selections != null && selections.Length == 1)
                    {
                        TextPatternRange range = selections[0];

                        // The selection's bounding rectangles are converted to UIA.Rect so their
                        // position and size can be read directly.
                        UIA.Rect[] rs = Array.ConvertAll(selections[0].GetBoundingRectangles(), r => (UIA.Rect)r);

                        if (rs.Length == 1)
                        {
                            // A single rectangle narrower than 5 units is taken as the caret
                            // itself and its top-left corner is returned. A wider rectangle is a
                            // real selection, so the result stays (-1, -1).
                            if (rs[0].Width < 5)
                            {
                                point.X = rs[0].X;
                                point.Y = rs[0].Y;

                            }
                        }
                        else if (rs.Length == 0)
                        {

                            // A collapsed range has no rectangles, so its start is moved two
                            // characters back to get a visible span. The caret is then taken as
                            // the right edge and top of that span. caretRange is the same object
                            // as range.
                            range.MoveEndpointByUnit(TextPatternRangeEndpoint.Start, TextUnit.Character, -2);
                            TextPatternRange caretRange = range;
                            if (caretRange.GetBoundingRectangles().Length == 1)
                            {
                                UIA.Rect r = caretRange.GetBoundingRectangles()[0];
                                point.X = r.BottomRight.X;
                                point.Y = r.Y;

                                // Moving the start forward by two again undoes the earlier
                                // expansion on the shared range object.
                                range.MoveEndpointByUnit(TextPatternRangeEndpoint.Start, TextUnit.Character, 2);
                            }
                        }

                    }
                }

                return point;

            }
            catch (Exception)
            {
                return point;
            }
        }

        private void penmenuTick(object sender, EventArgs e)
        {
            // The timer is stopped first so each start gives exactly one pen menu display.
            TimerManager.StopTimer(penmenuTimer);

            // A minimized onion-skin window switches the menu to text input mode; otherwise
            // annotation mode is chosen when annotation is enabled, and otherwise the mode is left
            // as it is.
            if (mOnionSkinWindow != null && mOnionSkinWindow.WindowState == System.Windows.WindowState.Minimized)
            {
                ChangePenMenuToTextInputMode();
            }
            else if (isAnnotationEnabled)
            {
                ChangePenMenuToAnnotationMode();
            }

            // A Windows.Foundation.Point in Tag means a two-finger double tap started the timer,
            // so the menu opens at the tap location instead of at the cursor.
            if (penmenuTimer.Tag != null && penmenuTimer.Tag is Windows.Foundation.Point)
            {
                Windows.Foundation.Point pos = (Windows.Foundation.Point)penmenuTimer.Tag;

                #region Metrics Log click button Penmenu
                // The click is logged only when the menu window exists and is hidden, so showing
                // it again while it is already visible is not counted.
                if (this.mPenMenuWindow != null && !this.mPenMenuWindow.IsVisible)
                {
                    if (WRITEitMetricsManager.Instance.IsEnabled)
                    {
                        ConstantsAndEnumerations.Metrics.DeviceMode currentMode = Metrics.GetCurrentDeviceMode();
                        WRITEitMetricsManager.Instance.LogObjectClick(Metrics.ObjectName.PENMENU.ToString(), currentMode);
                    }
                }
                #endregion

                ShowPenMenuWindow(pos.X, pos.Y, true);
            }
            else
            {
                Native.POINT point;
                Native.POINT physicalPoint;
                try
                {
                    // The WPF, DPI-unaware, coordinates.
                    Native.GetCursorPos(out point);
                    // The DPI aware coordinates.
                    Native.GetPhysicalCursorPos(out physicalPoint);
                }
                catch
                {
                }
                double x;
                double y;
                unchecked
                {
                    // DotNet DPI unaware coordinates
                    System.Drawing.Point cursorPos = System.Windows.Forms.Cursor.Position;
                    // The cursor position comes from the Windows Forms cursor, which gives
                    // DPI-unaware screen coordinates that are scaled below.
                    x = (float)cursorPos.X;                                        // Mouse.X
                    y = System.Windows.Forms.Cursor.Position.Y;
                }
                if ((isActiveProcessMetro) || (IsMetroMailApp()))
                {
                    // For Metro Processes change the X and Y values so that they are 
                    // divided by the shared scaling factor.
                    x = ScalingHelper.getInstance().MetroValueConvert(x);
                    // Metro processes and the mail app use the metro scaling conversion, and all
                    // other processes use the desktop DPI conversion, so the menu lines up with
                    // where the user touched.
                    y = ScalingHelper.getInstance().MetroValueConvert(y);
                }
                else
                {
                    // For desktop Processes change the X and Y values so that they are 
                    // divided by the shared scaling factor.

                    x = ScalingHelper.getInstance().DPIValueConvert(x);
                    y = ScalingHelper.getInstance().DPIValueConvert(y);
                }

                #region Metrics Log click button Penmenu
                if (this.mPenMenuWindow != null && !this.mPenMenuWindow.IsVisible)
                {
                    if (WRITEitMetricsManager.Instance.IsEnabled)
                    {
                        ConstantsAndEnumerations.Metrics.DeviceMode currentMode = Metrics.GetCurrentDeviceMode();
                        WRITEitMetricsManager.Instance.LogObjectClick(Metrics.ObjectName.PENMENU.ToString(), currentMode);
                    }
                }
                #endregion

                ShowPenMenuWindow(x, y, true);
            }
            // Clearing Tag makes the next tick fall back to the cursor position unless a new tap
            // stores a point first.
            penmenuTimer.Tag = null;
        }

        /// <summary>
        /// On touch-down, finds the writeable indicator under the touch point and shows only that
        /// indicator. The conversion timeout is refreshed in every case, with a null indicator when
        /// none matched or none exist.
        /// </summary>
        private async Task TouchDownActiveWriteableIndicatorEnablement(com.evritra.utilities.LinearInterpolation.Point point)
        {
            bool allowStandBy = true;
            if (_writeableCanvasIndicators != null && 0 < _writeableCanvasIndicators.Count)
            {
                // The index and the out indicator are both stored in fields, so later code reads
                // the indicator chosen at the last touch-down.
                _writableIndicatorIndex_AutomationElementBased = WriteableIndicator.GetActiveRectangleIndicator(point, _writeableCanvasIndicators, out _lastActiveWriteableIndicator);
                if (_lastActiveWriteableIndicator != null)
                {
                    SIndicatorSingleVisible(RebuildAction.TouchDown);
                }
            }
            else
            {
                _lastActiveWriteableIndicator = null;
            }
            RefreshTextConvertTimeout(_lastActiveWriteableIndicator);
        }

        /// <summary>
        /// Marks overlapping indicators for removal and swaps each marked one for an empty
        /// placeholder instead of removing it. This keeps the list's length and order, so indexes
        /// held elsewhere stay valid.
        /// </summary>
        public async Task RemoveSmallerOverlappedIndicators(List<WriteableIndicator> writeableCanvasIndicators)
        {
            int indexToBeReplaced = -1;
            int count = writeableCanvasIndicators.Count;
            List<int> indicesToBeReplaced = new List<int>();
            int indexI = 0;
            foreach (WriteableIndicator indicator in writeableCanvasIndicators)
            {
                Rect indicatorRect = indicator.Rectangle;
                // Indicators with a negative left or top edge, or with no positive width and
                // height, are skipped and never checked against others.
                if (indicatorRect.Left < 0 || indicatorRect.Top < 0 || indicatorRect.Height <= 0 || indicatorRect.Width <= 0)
                {
                    indexI++;
                    continue;
                }
                // An indicator that was already marked for replacement is not used as a reference
                // for marking others.
                if (indicesToBeReplaced.Contains(indexI))
                {
                    indexI++;
                    continue;
                }
                indexToBeReplaced = WriteableIndicator.IndexOfIndicatorToBeReplaced(indicator, writeableCanvasIndicators, ref indicesToBeReplaced);
                // A return of -99 marks the current indicator itself. Any other in-range index
                // that differs from the current one marks that other indicator.
                if (indexToBeReplaced == -99)
                {
                    indicesToBeReplaced.Add(indexI);
                    indexToBeReplaced = -1;
                }
                else if (indexToBeReplaced >= 0 && indexToBeReplaced < count && indexToBeReplaced != indexI)
                {
                    indicesToBeReplaced.Add(indexToBeReplaced);
                    indexToBeReplaced = -1;
                }
                indexI++;
            }
            foreach (int index in indicesToBeReplaced)
            {
                if (index >= 0 && index < count)
                {
                    // Each placeholder has a zero-size rectangle and an empty label, and the old
                    // indicator is destroyed before it is overwritten in the list.
                    WriteableIndicator replacement = new WriteableIndicator(CanvasHolder, new Rect(0, 0, 0, 0), "");
                    writeableCanvasIndicators[index].Destroy();
                    writeableCanvasIndicators[index] = replacement;
                }
            }
        }

        #region mGlobalGestureDetector_ event handler section
        /// <summary>
        /// Handles taps from the global detector. A one-finger tap makes the indicators active
        /// again only when it lands inside one of them while they are all inactive but some are
        /// visible.
        /// </summary>
        private void mGlobalGestureDetector_onTap(object sender, com.evritra.rallazo.pil.model.TapData tapData)
        {
            DesktopLogger.WriteLine("Tap detector detected " + tapData.TapDegree + "-finger tap, " + tapData.TapCount + " time(s).");

            if (tapData.TapDegree == 1)
            {
                if (WriteableIndicatorCondition.AllInactiveSomeVisible != mWriteableIndicatorCondition) return;
                foreach (WriteableIndicator indicator in _writeableCanvasIndicators)
                {
                    DesktopLogger.WriteLine("Testing for global tap at " + tapData.Location.ToString() +
                                            " is inside field " + indicator.Rectangle.Left + ", " + indicator.Rectangle.Top + ", " + indicator.Rectangle.Right + ", " + indicator.Rectangle.Bottom);
                    if (indicator.Rectangle.Contains(tapData.Location))
                    {
                        // The first matching indicator is enough; the hide timer is restarted so
                        // the indicators stay up for a full period after the tap.
                        SIndicatorAllInactiveVisible(RebuildAction.Unknown);
                        TimerManager.RefreshTimer(mIndicatorHideTimer);
                        break;
                    }
                }
            }

            //Engage Penmenu if double two-finger tap (assuming tap detection did not find any taps and assuming that the penmenuTimer exists)
            if (tapData.TapDegree == 2 && tapData.TapCount == 2 && penmenuTimer != null)
            {
                // The tap location is stored in the timer's Tag for penmenuTick to read, so the
                // menu opens where the user tapped.
                penmenuTimer.Tag = new Windows.Foundation.Point(tapData.Location.X, tapData.Location.Y);
                penmenuTimer.Start();
            }
        }
        #endregion

        #region mGestureDetector_ event handler section
        private void mGestureDetector_onHoldCompleted(object sender, com.evritra.rallazo.pil.model.MotionEvent e)
        {
            DesktopLogger.WriteLine("gesture detector: hold completed");
        }

        private void mGestureDetector_onHold(object sender, com.evritra.rallazo.pil.model.MotionEvent e)
        {
            DesktopLogger.WriteLine("gesture detector: hold");
        }

        /// <summary>
        /// Only single one-finger taps are handled; every other tap is ignored here.
        /// </summary>
        private void mGestureDetector_onTap(object sender, com.evritra.rallazo.pil.model.TapData tapData)
        {
            if (tapData.TapDegree == 1 && tapData.TapCount == 1)
            {
                Point _point = tapData.Location;

                if (!tapData.PenButtonPressed)
                {
                    bool editBubbleVisible = _editBubble != null && _isEditBubbleVisible;

                    // A plain tap is forwarded as a left click only when the page holds no ink and
                    // the edit bubble is closed, so taps made while writing stay on the ink page.
                    if (m_pageController.IsPageEmpty() && !editBubbleVisible)
                    {
                        DesktopLogger.WriteLine("single tap: (" + _point.X + ", " + _point.Y + ")");

                        // On OS for disability, there is a empty OnionSkin window covered above normal windows. Injecting mouse click would stuck on OnionSkinWindow.
                        if (isOnionSkinEnabled())
                        {
                            DesktopLogger.WriteLine("Ignore single tap on OnionSkin");
                        }
                        else
                        {
                            // Coordinates are converted to integers for the simulated click, and
                            // the page is cleared after the click is injected.
                            this.MouseTouchHelper.simulateMouseLeftClick(Util.intConvert(_point.X), Util.intConvert(_point.Y));
                            m_pageController.ClearPage();
                        }
                    }
                }
                else
                {
                    // On OS for disability, there is a empty OnionSkin window covered above normal windows. Injecting mouse click would stuck on OnionSkinWindow.
                    if (isOnionSkinEnabled())
                    {
                        DesktopLogger.WriteLine("Ignore single right tap on OnionSkin");
                    }
                    else
                    {
                        // With the pen button held, the tap becomes a right click whether or not
                        // the page holds ink.
                        this.MouseTouchHelper.simulateMouseRightClick(Util.intConvert(_point.X), Util.intConvert(_point.Y));
                        m_pageController.ClearPage();
                    }
                }
            }
        }
        #endregion

        #region mGestureDetector_onStrokeHold event handler section
        /// <summary>
        /// Marks the current stroke as held. In Lazy mode, a completed hold means the stroke is
        /// taken as a command gesture and added to the page in that form.
        /// </summary>
        private void mGestureDetector_onStrokeHold(object sender, com.evritra.rallazo.pil.model.MotionEvent e)
        {
            DesktopLogger.WriteLine("onStrokeHold");
            if (mGesturesEnabled)
            {
                mStrokeHoldState = StrokeHoldState.Held;

                // If this handler is executed, it means onStrokeHoldCancelled will not taken place, and thus
                // that the gesture currently under consideration must actually be a gesture.
                if (mCommandGestureDisambiguationMode == CommandGestureDisambiguationMode.Lazy)
                {
                    // The true argument asks the stroke builder for the points as a gesture
                    // stroke, matching AddStrokeNodeAsGesture.
                    StrokeNode theCandidateCommandGestureAsStrokeNode = m_strokeBuilder.GetCurrentPointsAsStroke(true);
                    m_pageController.AddStrokeNodeAsGesture(theCandidateCommandGestureAsStrokeNode);
                }
            }
        }

        /// <summary>
        /// When the hold is cancelled in Lazy mode, the candidate stroke and the other strokes of
        /// the pending gesture are turned back into ink. The pending gesture is then cleared.
        /// </summary>
        private void mGestureDetector_onStrokeHoldCanceled(object sender, com.evritra.rallazo.pil.model.MotionEvent e)
        {
            DesktopLogger.WriteLine("onStrokeHoldCanceled");
            if (mGesturesEnabled)
            {
                mStrokeHoldState = StrokeHoldState.None;
                if (mCommandGestureDisambiguationMode == CommandGestureDisambiguationMode.Lazy)
                {
                    if (m_pageController.IsPageEmpty())
                    {
                        // An empty page gets a fresh OCR bubble before the stroke is rendered as
                        // ink.
                        ResetOCRBubble(true);
                    }
                    StrokeNode theCandidateInkAsStrokeNode = m_strokeBuilder.GetCurrentPointsAsStroke(false);
                    // If the update to the rendering about to be triggered by NotifyStrokeIsInterpretedAsInk introduces and error
                    // you may want to consider having this function re-broadcast the gesture penStroke detection mechanism instead.   
                    m_inkCanvas.NotifyStrokeIsInterpretedAsInk(theCandidateInkAsStrokeNode);
                    // Each stroke of the pending gesture other than the candidate is switched to
                    // INK mode, rendered and added to the page. The candidate is skipped by ID
                    // because it was already rendered above.
                    if (mPendingCommandGesture != null)
                    {
                        foreach (StrokeNode strokeAboutToBeIndicatedAsInk in mPendingCommandGesture.StrokeCollection)
                        {
                            if (!(strokeAboutToBeIndicatedAsInk.GetID() == theCandidateInkAsStrokeNode.GetID()))
                            {
                                strokeAboutToBeIndicatedAsInk.GetStroke().InputMode = com.evritra.rallazo.pil.model.InputMode.INK;
                                m_inkCanvas.NotifyStrokeIsInterpretedAsInk(strokeAboutToBeIndicatedAsInk);
                                m_pageController.AddStrokeNode(strokeAboutToBeIndicatedAsInk);
                            }
                        }
                    }
                    mPendingCommandGesture = null;
                }
            }
        }

        /// <summary>
        /// A completed stroke hold in Lazy mode runs the pending command gesture, which may be
        /// null, and then clears it so it cannot be run twice.
        /// </summary>
        private void mGestureDetector_onStrokeHoldCompleted(object sender, com.evritra.rallazo.pil.model.MotionEvent e)
        {
            DesktopLogger.WriteLine("onStrokeHoldCompleted");
            if (mGesturesEnabled)
            {
                mStrokeHoldState = StrokeHoldState.None;
                if (mCommandGestureDisambiguationMode == CommandGestureDisambiguationMode.Lazy)
                {
                    HandleCommand(mPendingCommandGesture);
                    mPendingCommandGesture = null;
                }
            }
        }
        #endregion
    }
}
