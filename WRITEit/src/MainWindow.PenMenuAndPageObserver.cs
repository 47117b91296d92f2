/*
 * Drives the pen menu, the writeable indicators and the page observer callbacks. It also runs the
 * first-start opt-in check. The page controller reports node additions, updates and removals
 * through the PageUpdateObserver methods. Those handlers update the OCR bubble, check whether the
 * text ends in an open quote, and detect a small one-stroke dismissal mark. They also convert the
 * oldest words to text once a paragraph holds more than maxWordsViewedInPreview words. Batch ink
 * mode defers conversion to the end-stroke timer. Onion-skin mode stops the UI updates early. The
 * pen menu handlers toggle eraser mode, set the current pen, send clipboard commands, and keep the
 * pen menu and settings windows inside ApplicationWindowRectangle.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

// WinRT projections (for ApplicationView.BoundsInScreen)
using Windows.Foundation;
using Windows.UI.ViewManagement;
using Windows.Graphics.Display;

// for Trace
using System.Diagnostics;
using com.evritra.utilities;
using Windows.UI.Input.Preview.Injection;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.nodes;
using com.evritra.writeanywhere.Core;
using System.Windows.Automation;
using System.Windows.Threading;
using Windows.UI.Input.Inking;
using com.evritra.rallazo.pil.model;
using com.evritra.OCRPreviewControl;
using System.Windows.Controls.Primitives;

using com.evritra.writeanywhere.view;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using Settings = com.evritra.rallazo.pil.model.Settings;
using System.Windows.Forms;
using System.Drawing;
using com.evritra.utilities.writeit.metrics;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, PageUpdateObserver
    {
        /// <summary>
        /// Sets the canvas indicators and the last active indicator to ActiveVisible and draws any
        /// whose state changed. This happens only when the edit bubble is hidden or was just
        /// destroyed, and the About window is not shown. Afterwards it may close the on-screen
        /// keyboard. Nothing here is awaited, so the whole method runs synchronously on the
        /// caller's thread.
        /// </summary>
        private async void SIndicatorSingleVisible(RebuildAction rebuildAction = RebuildAction.Unknown)
        {
            bool bindicatorDrawn = false;
            if ((false == _isEditBubbleVisible) || (_editBubbleJustDestroyed))
            {
                if (false == IsAboutWindowShown())
                {
                    if ((_writeableCanvasIndicators != null) && (_writeableCanvasIndicators.Count > 0))
                    {
                        foreach (WriteableIndicator windicator in _writeableCanvasIndicators)
                        {
                            // Marked for every indicator in the list, even one already
                            // ActiveVisible, so any non-empty list reaches the keyboard-closing
                            // step below.
                            bindicatorDrawn = true;
                            if (windicator.State != WriteableIndicator.IndicatorState.ActiveVisible)
                            {
                                windicator.State = WriteableIndicator.IndicatorState.ActiveVisible;
                                _currentState = WriteableIndicator.IndicatorState.ActiveVisible;
                                windicator.DrawIndicatorRectangle();
                                _indicatorsVisible = true;
                            }
                        }
                    }
                    // The last active indicator is redrawn only when its state differs. The OCR
                    // bubble is refreshed whenever this indicator exists and the page holds ink,
                    // even if it was already visible.
                    if (null != _lastActiveWriteableIndicator)
                    {
                        if (_lastActiveWriteableIndicator.State != WriteableIndicator.IndicatorState.ActiveVisible)
                        {
                            bindicatorDrawn = true;
                            _lastActiveWriteableIndicator.State = WriteableIndicator.IndicatorState.ActiveVisible;
                            _currentState = WriteableIndicator.IndicatorState.ActiveVisible;
                            _lastActiveWriteableIndicator.DrawIndicatorRectangle();
                            _indicatorsVisible = true;
                        }
                        if (!m_pageController.IsPageEmpty())
                        {
                            UpdateOCRBubble();
                        }
                    }
                }
            }  // if EditBuble true do nothing

            // A FocusChange action reaches the keyboard check even when no indicator was drawn.
            if (bindicatorDrawn || RebuildAction.FocusChange == rebuildAction)
            {
                // LocationMove, OSKisShowing, OSKJumpiness and TouchDown leave the on-screen
                // keyboard running; every other action stops and closes it.
                if(rebuildAction != RebuildAction.LocationMove && rebuildAction != RebuildAction.OSKisShowing && rebuildAction != RebuildAction.OSKJumpiness && rebuildAction != RebuildAction.TouchDown)
                    StopAndCloseOSKInAnyCase();
            }
        }

        /// <summary>
        /// Picks the indicator state when hovering stops. A visible edit bubble hides all
        /// indicators. WriteablesAlwaysVisible shows them all as inactive. Conditions ordered at or
        /// after OnlyWhenGloballyHovering depend on global hover and the single-focus setting. Any
        /// other condition changes nothing.
        /// </summary>
        private void HoverLeaveStatsChange()
        {
            if (_isEditBubbleVisible)
            {
                SIndicatorHidden("HoverLeave, Edit Bubble is visible"); // approved
            }
            else
            {
                if (WriteableIndicatorCondition.WriteablesAlwaysVisible == mWriteableIndicatorCondition)
                {
                    SIndicatorAllInactiveVisible();
                }
                else if (mWriteableIndicatorCondition >= WriteableIndicatorCondition.OnlyWhenGloballyHovering)
                {
                    // With global hover, pen range is read from peneventlib_hover_inrange. Out of
                    // range hides everything, and in range gets the same choice as the non-global
                    // branch.
                    if (m_globalHoverEnabled)
                    {
                        if (peneventlib_hover_inrange)
                        {
                            if (ShowSingleFocusedIndicatorOnly)
                            {
                                SIndicatorAllInactiveVisible();
                            }
                            else
                            {
                                SIndicatorAwareHidden();
                            }
                        }
                        else // Global, but peneventlib_hover_inrange = false
                        {
                            SIndicatorHidden("HoverLeaveStats, Global Enabled, peneventlib, not in range"); // approved
                        }
                    }
                    else // Mouse/Touch/Stylus to get in range
                    {
                        if (ShowSingleFocusedIndicatorOnly)
                        {
                            SIndicatorAllInactiveVisible();
                        }
                        else
                        {
                            SIndicatorAwareHidden();
                        }
                    }
                }
            }
        }
        
         /// <summary>
         /// Does nothing in onion-skin mode. Otherwise it closes the pen menu flyouts and opens the
         /// settings window at the pen menu's position, clamped into ApplicationWindowRectangle.
         /// Then it hides the indicators and stops the final text conversion timer.
         /// </summary>
         private void penmenu_SettingsItemClick(object sender, RoutedEventArgs e)
        {
             if (isOnionSkinEnabled())
             {
                 return;
             }

            mPenMenuWindow.CloseFlyouts();
            if (mSettingsWindow != null)
            {
                mSettingsWindow.Left = mPenMenuWindow.Left;
                mSettingsWindow.Top = mPenMenuWindow.Top;
                // Top and left are clamped to 0 first and the far edges second, so the far-edge
                // clamp wins. Example: a 600-high window in a 500-high rectangle ends with Top =
                // 500 - 600 = -100.
                if (mSettingsWindow.Top < 0)
                {
                    mSettingsWindow.Top = 0;
                }
                if (mSettingsWindow.Left < 0)
                {
                    mSettingsWindow.Left = 0;
                }
                // Example: rectangle height 1000, window height 400, Top 800: bottom 1200 exceeds
                // 1000, so Top becomes 600.
                if (mSettingsWindow.Top+mSettingsWindow.Height > ApplicationWindowRectangle.Height)
                {
                    mSettingsWindow.Top = ApplicationWindowRectangle.Height - mSettingsWindow.Height;
                }
                if (mSettingsWindow.Left + mSettingsWindow.Width > ApplicationWindowRectangle.Width)
                {
                    mSettingsWindow.Left = ApplicationWindowRectangle.Width - mSettingsWindow.Width;
                }
                // When ShowSettingsWindowMenu returns false, the window is not activated,
                // indicators stay as they are and the conversion timer keeps running.
                if(false == ShowSettingsWindowMenu(false,mPenMenuWindow))
                {
                    return; // let's make absolutely certain this logic doesn't happen if for some reason ShowSettingsMenu is false
                }
                mSettingsWindow.Activate();
                SIndicatorHidden(""); // approved
                TimerManager.StopTimer(finalTextConvertTimer);
                // Set last, after the indicators are hidden and the timer stopped, and only when
                // the settings menu actually opened.
                _freezeIndicatorOnSettingsMenu = true;
            }
        }

        /// <summary>
        /// The eraser item switches the ink canvas into eraser mode. The inking and text editor
        /// tools below both switch it back.
        /// </summary>
        private void penmenu_EraserItemClick(object sender, RoutedEventArgs e)
        {
            if (m_inkCanvas != null)
            {
                m_inkCanvas.EraserMode = true;
            }
        }

        private void penmenu_InkingToolClick(object sender, RoutedEventArgs e)
        {
            if (m_inkCanvas != null)
            {
                m_inkCanvas.EraserMode = false;
            }
        }
        private void penmenu_TextEditorToolClick(object sender, RoutedEventArgs e)
        {
            if (m_inkCanvas != null)
            {
                m_inkCanvas.EraserMode = false;
            }
        }

        /// <summary>
        /// Copies the pen menu's WPF colour channel by channel into a WinRT colour. It stores that
        /// colour and the current thickness as the model's current pen under the name "Default".
        /// </summary>
        private void penmenu_InkChange(object sender, RoutedEventArgs e)
        {
            System.Windows.Media.Color c = mPenMenuWindow._penMenu.CurrentInkColor;
            double th = mPenMenuWindow._penMenu.CurrentThickness;

            Windows.UI.Color color = Windows.UI.Color.FromArgb(c.A, c.R, c.G, c.B);

            Windows.UI.Color color2 =
                color;
                SettingsManager.Instance.Get<double>(
                       SettingsKey.process_gap_seconds);
                com.evritra.rallazo.pil.model.Settings.GetInstance().SetCurrentPen(color2,
                    th,
                    "Default");
        }

        /// <summary>
        /// Cut, copy and paste each send the keystroke command through ActionControl and then reset
        /// the canvas state with resetAll.
        /// </summary>
        private void mPenMenuWindow_Cut(object sender, RoutedEventArgs e)
        {
            ActionControl.SendCut();
            resetAll();
        }

        private void mPenMenuWindow_Copy(object sender, RoutedEventArgs e)
        {
            ActionControl.SendCopy();
            resetAll();
        }
    
        private void mPenMenuWindow_Paste(object sender, RoutedEventArgs e)
        {
            ActionControl.SendPaste();
            resetAll();
        }


        /// <summary>
        /// Positions the window before Show so it opens at the requested point. Then
        /// MovePenMenuWindowIfOffscreen pulls it back on screen. The tray menu's pen menu item is
        /// disabled while the window is shown. HidePenMenuWindow enables it again.
        /// </summary>
        private void ShowPenMenuWindow(double xCoordinate, double yCoordinate, bool userOpenedPenMenu=false)
        {
            if (mPenMenuWindow != null)
            {
                mPenMenuWindow.Left = xCoordinate;
                mPenMenuWindow.Top = yCoordinate;

                mPenMenuWindow.Show(userOpenedPenMenu);

                // Now make sure this window fits on the screen
                MovePenMenuWindowIfOffscreen(xCoordinate, yCoordinate);

                if (Menu_Item_PenMenu != null)
                {
                    Menu_Item_PenMenu.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Runs only when the pen menu exists and is hidden. It logs a tray click metric when
        /// metrics are on and keeps the window's last position.
        /// </summary>
        private void ShowPenMenuWindowFromSysTrayMenu(bool userOpenedPenMenu = false)
        {
            if ((mPenMenuWindow != null) && !mPenMenuWindow.IsVisible)
            {
                if (WRITEitMetricsManager.Instance.IsEnabled)
                {
                    ConstantsAndEnumerations.Metrics.DeviceMode deviceMode = ConstantsAndEnumerations.Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogObjectClick(ConstantsAndEnumerations.Metrics.ObjectName.PenMenuSysTray.ToString(), deviceMode);
                }

                mPenMenuWindow.Show(userOpenedPenMenu);

                if (Menu_Item_PenMenu != null)
                {
                    Menu_Item_PenMenu.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Hides only a visible pen menu and re-enables the tray item that ShowPenMenuWindow
        /// disabled.
        /// </summary>
        private void HidePenMenuWindow(bool userClosedPenMenu = false)
        {
            if ((mPenMenuWindow != null) && mPenMenuWindow.IsVisible)
            {
                mPenMenuWindow.Hide(userClosedPenMenu);

                if (Menu_Item_PenMenu != null)
                {
                    Menu_Item_PenMenu.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Returns a top coordinate that keeps the pen menu inside the app window vertically.
        /// Example: app top 0, height 1000, menu height 300, y 800: bottom 1100 exceeds by 100, so
        /// 700 is returned. For y -50 the result is 0. The top check comes first, so a menu taller
        /// than the app window is aligned to the top and still overhangs the bottom.
        /// </summary>
        private double AdjustPenMenuTopForApplicationWindow(double yCoordinate)
        {
            double penMenuWindowTop = yCoordinate;
            double appWindowTop = ApplicationWindowRectangle.Top;
            double penMenuWindowHeight = mPenMenuWindow.Height;
            double appWindowBottom = appWindowTop + ApplicationWindowRectangle.Height;
            double penMenuWindowBottom = penMenuWindowTop + penMenuWindowHeight;

            // compute amount penMenu exceeds bottom of app window, if any
            double exceedsBy = penMenuWindowBottom - appWindowBottom;

            // If pen menu top is off top(left) of app window, move it to be at the left(top) of window.
            if (yCoordinate < appWindowTop)
            {
                penMenuWindowTop = appWindowTop;
            }
            // If pen menu extends off bottom(right) of app window, move it up(left) enough to stay on window.
            else if (exceedsBy > 0)
            {
                penMenuWindowTop -= exceedsBy;
            }
            return penMenuWindowTop;
        }

        /// <summary>
        /// Horizontal counterpart of the top adjustment. Example: app left 0, width 1920, menu
        /// width 400, x 1700: right edge 2100 exceeds by 180, so 1520 is returned. An x left of the
        /// app window returns the window's left edge.
        /// </summary>
        private double AdjustPenMenuLeftForApplicationWindow(double xCoordinate)
        {
            double appWindowLeft = ApplicationWindowRectangle.Left;
            double appWindowRight = appWindowLeft + ApplicationWindowRectangle.Width;

            double penMenuWindowWidth = mPenMenuWindow.Width;
           
            double penMenuWindowRight = xCoordinate + penMenuWindowWidth;

            // compute amount penMenu exceeds right of app window, if any
            double exceedsBy = penMenuWindowRight - appWindowRight;

            // If pen menu left is off left of app window, move it to be at the left of window.
            if (xCoordinate < appWindowLeft)
            {
                xCoordinate = appWindowLeft;
            }
            // If pen menu extends off right of app window, move it left enough to stay on window.
            else if (exceedsBy > 0)
            {
                xCoordinate -= exceedsBy;
            }
            return xCoordinate;

        }

        /// <summary>
        /// True once UserOptIn has shown the opt-in dialog in this run, whether the user accepted
        /// or not.
        /// </summary>
        public bool FirstRun
        {
            get { return firstRun; }
        }

        /// <summary>
        /// Returns true only when both InitWASettings checks pass and then one of two things holds.
        /// Either an opt-in date is already stored, or the user accepts the modal opt-in dialog. A
        /// declined or closed dialog, a failed check or any exception gives false; exceptions are
        /// logged.
        /// </summary>
        private bool UserOptIn(bool? AppRestarted)
        {
            bool? retVal = null;

            try
            {
                // Created on first use and kept in the field for later calls.
                if (null == systeminfo)
                {
                    systeminfo = new SystemInfo();
                }

                // 1st check for Evritra System
                if (InitWASettings.CheckEvritraSystem(this, systeminfo))
                {
                    // 2nd Default Pointer for Writing
                    if (InitWASettings.CheckDefaultPointerWriting(this, AppRestarted.HasValue && AppRestarted.HasValue && AppRestarted.Value && true))
                    {
                        // No stored date (empty or whitespace) means the user has never opted in,
                        // so the dialog is shown.
                        if (string.IsNullOrWhiteSpace(OptInWindow.GetOptInDate()))
                        {
                            bool languageChangeApplied = false;
                            OptInWindow optInWindow;
                            // When neither a configured nor a supported language is loaded, the
                            // system culture is used for the dialog only and restored below.
                            if (!LanguageManager.Instance.IsLanguageLoadedFromConfiguration &&
                                !LanguageManager.Instance.IsLanguageSupported)
                            {
                                // impersonate to the OS system culture
                                LanguageManager.Instance.SetSystemCulture();
                                languageChangeApplied = true;
                            }

                            optInWindow = new OptInWindow();
                            optInWindow.Owner = Window.GetWindow(this);
                            // ShowDialog blocks until the dialog closes; its bool? result is null
                            // or false when the user did not accept.
                            retVal = optInWindow.ShowDialog();

                            if (retVal.HasValue && retVal.Value)
                            {
                                // The opt-in date is recorded only on acceptance, so a declined
                                // user sees the dialog again on the next start.
                                optInWindow.RecordOptInDate(null);
                            }

                            firstRun = true;

                            if (languageChangeApplied)
                            {
                                // impersonate to the default culture
                                LanguageManager.Instance.SetDefaultCulture();
                            }
                        }
                        else
                        {
                            retVal = true;
                        }
                    }
                }

                // Only logs a warning; the pointer check does not affect the returned value.
                if (false == InitWASettings.PrimaryScreenContainsPointer(false))
                {
                    DesktopLogger.WriteLine("WARNING - PrimaryScreen does NOT seem to contain a pen or touch pointer!", new Exception("WARNING - PrimaryScreen"));
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Error running optin", ex);
            }

            // A null result, from a failed check or an exception, counts as not opted in.
            return (retVal.HasValue && retVal.Value);
        }

        /// <summary>
        /// Handles node updates from the page controller. A non-empty list while the OCR bubble is
        /// hidden clears and resets the page. An empty or null list only restarts the UI timer.
        /// Otherwise the quote check and bubble update run, and in batch mode the end-stroke timer
        /// is set up.
        /// </summary>
        public async void NodeUpdated(List<Node> nodelist)
        {
             //if we removed the entire page (due to page limit), we will also hide OCR; otherwise, dismissal detection logic will ensure OCR doesn't appear again prior to a new stroke being made
            if (ThereExistsAtLeastOneNode(nodelist))
            {
                if (!_isOCRBubbleVisible)
                {
                    // The page is wiped and the method returns before any quote detection,
                    // conversion or bubble update.
                    m_pageController.GetCurrentPage().ClearAndReset();
                    return;
                }
            }
            else
            {
                // The timer reset is awaited before returning; nothing else runs for an empty
                // update.
                await ResetUITimer();
                return;
            }
            
            // only if OCR is visible should you determine "still showing" and update OCR Items
            
             List<Node> pageNodes = m_pageController.GetCurrentPage().GetNodeList();
             // Must run before the next call, which reads _textEndsWithQuote to decide on
             // dismissal and conversion.
             DetermineIfTheLastWordIsAQuote(pageNodes);
             UpdateItemsAndDetermineIfThisIsADismissal(m_pageController.GetCurrentPage().GetTextLineNodes());
            if (m_inkBatchMode)
            {
                SetupEndStrokeTimer();
                
            }

        }

        /// <summary>
        /// Null-tolerant emptiness test: false for a null list or one with no elements.
        /// </summary>
        static bool ThereExistsAtLeastOneNode(List<Node> nodelist)
        {
            return ((null != nodelist) && (nodelist.Count > 0));
        }

        /// <summary>
        /// Handles new nodes: it enables the eraser, updates the bubble and marks it visible before
        /// the onion-skin check, so the flag is set even in onion-skin mode. Outside batch mode the
        /// first text line is passed to DeleteAndConvert(Node) to convert overflow words. Batch
        /// mode defers to the end-stroke timer instead.
        /// </summary>
        public async void NodeAdded(List<Node> nodelist)
        {
            mPenMenuWindow?.EnableEraser();
            NodeAddedUpdateBubble(nodelist);
            _isOCRBubbleVisible = true;
            if (isOnionSkinEnabled())
            {
                return;
            }

            List<TextLine> textlineList = m_pageController.GetCurrentPage().GetTextLineNodes();

            // When the controller reports the buffer size exceeded, no conversion is started here.
            if (m_pageController.IsWAReachOutOfBufferSize())
            {
            }
            else if (textlineList.Count > 0)
            {
                if (!(m_inkBatchMode))
                {
                    // DeleteAndConvert(Node) works on the line's parent paragraph, so any line of
                    // that paragraph gives the same result.
                    DeleteAndConvert(textlineList[0]);  // uses textline, but we don't care  which one
                }
            }

            if(m_inkBatchMode)
            {
                SetupEndStrokeTimer();
            }
            

        }

        /// <summary>
        /// Updates _textEndsWithQuote and the model's DoesNotHaveLeadingQuote from the current
        /// nodes. A null result (no words) leaves both unchanged. An active strike-through then
        /// forces DoesNotHaveLeadingQuote to false, overriding the quote result.
        /// </summary>
        private void DetermineIfTheLastWordIsAQuote(List<Node> nodelist)
        {
            System.Nullable<bool> newval = TextEndsWithQuote(nodelist);
            bool strkthrutrigger = m_pageController.IsStrikingThrough;
            if (newval.HasValue == true)
            {
                _textEndsWithQuote = newval.Value;

                com.evritra.rallazo.pil.model.Settings.GetInstance().DoesNotHaveLeadingQuote = !_textEndsWithQuote;
            }

            if(strkthrutrigger == true)
            {
                com.evritra.rallazo.pil.model.Settings.GetInstance().DoesNotHaveLeadingQuote = false;
            }
        }

        /// <summary>
        /// Tests the last text line for a dismissal mark and converts pending words outside batch
        /// mode. Then it either clicks away at the mark or refreshes the OCR bubble from the newest
        /// line. An empty list makes the index of the last element -1. The resulting exception is
        /// logged by the outer catch.
        /// </summary>
        private void UpdateItemsAndDetermineIfThisIsADismissal(List<TextLine> textlineList)
        {
            try
            {
                // update ui only
                if (isOnionSkinEnabled())
                {
                    return;
                }

                double tapPointX;
                double tapPointY;
                bool thisIsADismissal;

                int lastElementIndex = textlineList.Count - 1;
                TextLine dismissLine = textlineList[lastElementIndex];
                tapPointX = 0;
                tapPointY = 0;
                thisIsADismissal = IsThisADismissalTap(dismissLine, ref tapPointX, ref tapPointY);

                if (m_inkBatchMode == false)
                {
                    // Passing true skips single-line conversion; only a paragraph with more than
                    // one line has its earlier line converted.
                    DeleteAndConvert(true);
                }
                // When the text ends in an open quote, a small mark is not treated as a dismissal
                // and the bubble is updated instead.
                if (thisIsADismissal && !(true == _textEndsWithQuote))
                {
                    ClickOffSettingsMenu(tapPointX, tapPointY);
                }
                else
                {
                    if ((ocrBubble != null))
                    {
                        try
                        {
                            // locate the latest textededitor node from the whole node list of texteditor, as the textlineList still contain different history line 

                            TextLine currentLine = null;

                            // Picks the line with the largest timestamp. Example: timestamps 5, 9
                            // and 7 select the line stamped 9.
                            if (textlineList.Count > 1)
                            {
                                long highestTimeStamp = 0;
                                foreach (TextLine textline in textlineList)
                                {
                                    if (textline.GetTimeStamp() > highestTimeStamp)
                                    {
                                        highestTimeStamp = textline.GetTimeStamp();
                                        currentLine = textline;
                                    }
                                }
                                // If no timestamp exceeds 0, no line was picked, so the last line
                                // in the list is used.
                                if (null == currentLine)
                                {
                                    currentLine = textlineList[(textlineList.Count)-1];
                                }
                            } else
                            {
                                currentLine = textlineList[0];
                            }

                            ocrBubble.UpdateItemsUsingLine(currentLine, enableOCRPreview, (true == _textEndsWithQuote));
                        }
                        catch (System.InvalidOperationException invEx)
                        {
                            DesktopLogger.WriteLine("Caught InvalidOperationException from UpdateItemsAndDetermineIfThisIsADismissal: ", invEx);
                        }
                    }

                }
            }
            catch (Exception Ex)
            {
                DesktopLogger.WriteLine("Caught Unhandled exception from UpdateItemsAndDetermineIfThisIsADismissal: ", Ex);
            }
        }

        /// <summary>
        /// Returns null when the nodes hold no words. Otherwise it returns true only when the last
        /// word is a quote and the quote toggle is still open. Any exception is logged and false
        /// returned.
        /// </summary>
        private System.Nullable<bool> TextEndsWithQuote(List<Node> nodelist)
        {

            // From nodelist, find out how many words are there
            // count < 1, error, return null
            // count == 1, check single word, if it ends with quote, true, else, false
            // count > 1, check last word, if it is quote, check previous word, until not quote or reach buffer, if if it reaches buffer, check does it end with quote

            bool endsWithQuote = false;
            bool hasQuote = false;
            InkWord nodeWord = null;

            int sumQuote = 0;
            int totalCount = 0;
            try
            {
                List<InkWord> nodeWordList = new List<InkWord>();
                string mWordSet = "";
                int wordIndex = 0;
                bool isSingleQuote = false;
                bool isQuote = false;
                bool isQuoteCombo = false;
                bool isDoubleSingle = false;
                bool previousWasQuote = false;
                bool lastWasQuote = false;
                string mString = "";
                // Words are gathered from every NodeLayout in list order; other node types
                // contribute nothing.
                foreach (Node n in nodelist)
                {
                    if (n is NodeLayout)
                    {
                        nodeWordList.AddRange(((NodeLayout)n).GetWords());
                    }
                }
                if (nodeWordList.Count > 0)
                {
                    foreach (InkWord mWord in nodeWordList)
                    {
                        totalCount++;
                        nodeWord = nodeWordList[wordIndex];

                        mString = nodeWord.GetText();
                        mWordSet = mWordSet + " " + nodeWord.GetText();
                        // A word is a lone quote if it is exactly a single or double quote
                        // character. It is a double-single if it is two single quotes. It is a
                        // combo if it is any other word ending in a quote character.
                        isSingleQuote = string.Equals(mString, "'") || string.Equals(mString, "\"");
                        isDoubleSingle = string.Equals(mString, "''");
                        isQuoteCombo = !isSingleQuote && !isDoubleSingle && (mString.EndsWith("'") || mString.EndsWith("\""));

                    // For each quote word, the index of a double-single is added to
                    // _doubleSinglesList once, and sumQuote is incremented.
                    if (isSingleQuote || isDoubleSingle || isQuoteCombo) //easier to just check if ends with ' or "
                    {
                        // Each index is recorded once.
                        if(isDoubleSingle && _doubleSinglesList.FindIndex(location => (wordIndex)== location) < 0)
                        {
                            _doubleSinglesList.Add(wordIndex);                            
                        }
                        sumQuote++;
                        // A lone quote directly after another quote sets isQuote. Combos never do.
                        isQuote = isQuoteCombo ? false : previousWasQuote;
                        // hasQuote flips on a quote that does not follow a quote, and turns off on
                        // one that does. Example: ["hello", "\""] sets hasQuote true and returns
                        // true. For ["\"", "hi", "\""] the third word flips it back to false. For
                        // ["hi", "'", "'"] the second quote follows a quote, so false.
                        hasQuote = !isQuote && !hasQuote;
                        previousWasQuote = true;
                        lastWasQuote = true;
                    }
                    else
                    {
                        lastWasQuote = false;
                        isQuote = false;
                        previousWasQuote = false;
                    }

                        wordIndex++;
                    }

                    // Both conditions are needed: an open quote somewhere earlier, followed by a
                    // non-quote word, gives false.
                    if (hasQuote)
                    {
                        if (lastWasQuote)
                        {
                            endsWithQuote = true;
                        }
                    }
            }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("This exception was caught safely in TextEndsWithAQuote; False was returned: ", e);
            }

            return endsWithQuote;
        }

        /// <summary>
        /// A dismissal is a line of exactly one word drawn with exactly one stroke whose bounding
        /// region has an area below 25. For such a word the tap point is set to the bounding centre
        /// even when the area is too large. For any other shape the ref values are left untouched.
        /// </summary>
        private bool IsThisADismissalTap(TextLine dismissLine, ref double tapPointX, ref double tapPointY)
        {
            bool thisIsADismissal = false;
            int numWords = dismissLine.getWords().Count;
            if (numWords == 1)
            {
                InkWord lastWord = dismissLine.getWords()[0];
                if (null != lastWord)
                {
                    List<StrokeNode> strokelist = lastWord.GetStrokeNodeList();
                    //strokeWord should only have 1 stroke
                    if ((null != strokelist) && (strokelist.Count == 1))
                    {
                        //get center of the word
                        RectF lastWordBR = (RectF)lastWord.GetBoundingRegion();
                        tapPointX = lastWordBR.getCenterX();
                        tapPointY = lastWordBR.getCenterY();
                        double[] lastWordBounds = lastWordBR.getDimensions();
                        if ((null != lastWordBounds) && (lastWordBounds.Length > 1))
                        {
                            // Area is the product of the first two dimensions. Example: 4 by 5
                            // gives 20, a dismissal; 5 by 5 gives 25, not one.
                            double area = lastWordBounds[0] * lastWordBounds[1];
                            //dismiss line should have a very small BR
                            if (area < 25)
                            {
                                thisIsADismissal = true;
                            }
                        }
                    }
                }
            }
            return thisIsADismissal;
        }

        /// <summary>
        /// Does nothing while the edit bubble exists and is visible. Otherwise all UI is reset and
        /// hidden before a left click is simulated at the tap point. The point is converted to
        /// integer screen coordinates.
        /// </summary>
        private void ClickOffSettingsMenu(double tapPointX, double tapPointY)
        {
            bool isAEditBubble = (null != _editBubble) && (_isEditBubbleVisible);
            if (false == isAEditBubble)
            {
                ResetAndHideAll("ClickOffSettingsMenu");
                MouseTouchHelper.simulateMouseLeftClick(Util.intConvert(tapPointX), Util.intConvert(tapPointY)); // a tap on main interface will cause focus shift
            } 

        }

        /// <summary>
        /// Returns at once while the text ends in an open quote, so no ink is converted. A page
        /// counts as single-line only if no NodeLayout has more than one child. A multi-line page
        /// converts the earlier of the first two lines of each multi-line paragraph. A single-line
        /// page converts its overflow words only when noSingleLineConvert is false.
        /// </summary>
        private async void DeleteAndConvert(bool noSingleLineConvert)
        {
            if(_textEndsWithQuote == true)
            {
                return;
            }
            DesktopLogger.WriteLine("DeleteAndConvert() entry");

            // Create a word set with words from the the set of NLs
            List<Node> nll = m_pageController.GetCurrentPage().GetNodeList();
            List<InkWord> originalwordlist = new List<InkWord>();
            List<InkWord> removewordlist = new List<InkWord>();
            bool singleline = true;
            foreach (Node n in nll)
            {
                if (n is NodeLayout)
                {
                    originalwordlist.AddRange(((NodeLayout)n).GetWords());
                    if (n.GetChildren().Count > 1)
                    {
                        singleline = false;
                    }
                }
            }

            DesktopLogger.WriteLine("Determined singleline to be " + singleline);
            DesktopLogger.WriteLine("originalwordlist has " + originalwordlist.Count + " items");
            if (singleline)
            {
                if (!noSingleLineConvert)
                {
                    //Converting words that are part of this line but outside the buffer, if any
                    int convertCount = (originalwordlist.Count - maxWordsViewedInPreview);
                    DesktopLogger.WriteLine("convertCount = " + convertCount);

                    // Example: with maxWordsViewedInPreview at 10, a line of 12 words gives
                    // convertCount 2, so words 0 and 1 are converted; 10 words or fewer convert
                    // nothing.
                    if (convertCount > 0)
                    {
                        // The union of the oldest words' bounding regions gives one rectangle.
                        // Delete takes its coordinates in the order left, bottom, top, right.
                        RectF convertBR = new RectF();
                        for (int i = 0; i < convertCount; i++)
                        {
                            InkWord deleteWord = originalwordlist[i];
                            convertBR.union((RectF)deleteWord.GetBoundingRegion());
                            removewordlist.Add(deleteWord);
                        }

                        m_pageController.Delete(convertBR.getLeft(), convertBR.getBottom(), convertBR.getTop(), convertBR.getRight());
                        DesktopLogger.WriteLine("Converting " + removewordlist.Count + " items because they fell out of the buffer");
                        ConvertText(removewordlist);
                        LogMetrics_InsertInkStrokes(ConstantsAndEnumerations.Metrics.InsertType.ScrolledOutOfBuffer, removewordlist.Count, BubbleStatus);
                    }
                }
            }
            else //Converting the first line if more than one exists (the first line must have scrolled out of the buffer)
            {
                foreach (Node n in nll)
                {
                    if (n is NodeLayout)
                    {
                        originalwordlist.AddRange(((NodeLayout)n).GetWords());
                        if (n.GetChildren().Count > 1)
                        {
                            // Determine which line is the first line
                            TextLine firstline;
                            if (((NodeLayout)n).GetLines()[0].GetTimeStamp() < ((NodeLayout)n).GetLines()[1].GetTimeStamp())
                            {
                                firstline = ((NodeLayout)n).GetLines()[0];
                            }
                            else
                            {
                                firstline = ((NodeLayout)n).GetLines()[1];
                            }
                            RectF convertBR = firstline.GetBoundingRegion();
                            m_pageController.Delete(convertBR.getLeft(), convertBR.getBottom(), convertBR.getTop(), convertBR.getRight());
                            removewordlist = firstline.getWords();
                            DesktopLogger.WriteLine("Converting " + removewordlist.Count + " items because they were on the first line");
                            // Convert first line, remove from page incomplete stack
                            ConvertText(removewordlist);
                            LogMetrics_InsertInkStrokes(ConstantsAndEnumerations.Metrics.InsertType.ScrolledOutOfBufferNotFirstLine, removewordlist.Count, BubbleStatus);
                        }
                    }
                }
            }
            // Cleared after every call that gets past the quote check, including calls that
            // converted nothing.
            _doubleSinglesList = new List<int>();
            // All singleton recogntion results produce the NL, no need to manually tell the PIL to convert the strokes/words
        }

        /// <summary>
        /// Converts the oldest words of the paragraph containing n beyond maxWordsViewedInPreview.
        /// It uses the same bounding-union delete and conversion as the single-line branch above,
        /// and returns early on an open quote.
        /// </summary>
        private async void DeleteAndConvert(Node n)
        {
            if(_textEndsWithQuote == true)
            {
            return;
            }
            DesktopLogger.WriteLine("DeleteAndConvert(" + n.ToString() + ") entry");

            // The caller passes a text line; its parent is the paragraph (NodeLayout) it is in.
            List<InkWord> originalwordlist = ((NodeLayout)n.GetParent()).GetWords();
            List<InkWord> removewordlist = new List<InkWord>();

            // The parent cast requires n to sit inside a NodeLayout; any other parent makes the
            // cast throw.
            int convertCount = (originalwordlist.Count - maxWordsViewedInPreview);

            DesktopLogger.WriteLine("originalwordlist has " + originalwordlist.Count + " items");
            DesktopLogger.WriteLine("convertCount = " + convertCount);
            if (convertCount > 0)
            {
                RectF convertBR = new RectF();
                for (int i = 0; i < convertCount; i++)
                {
                    InkWord deleteWord = originalwordlist[i];
                    convertBR.union((RectF)deleteWord.GetBoundingRegion());
                    removewordlist.Add(deleteWord);
                }

                m_pageController.Delete(convertBR.getLeft(), convertBR.getBottom(), convertBR.getTop(), convertBR.getRight());
                DesktopLogger.WriteLine("Converting " + removewordlist.Count + " items");
                ConvertText(removewordlist);
                LogMetrics_InsertInkStrokes(ConstantsAndEnumerations.Metrics.InsertType.ScrolledOutOfBuffer, removewordlist.Count, BubbleStatus);
            }
            _doubleSinglesList = new List<int>();
            // All singleton recogntion results produce the NL, no need to manually tell the PIL to convert the strokes/words
        }

        /// <summary>
        /// Outside batch mode, pending multi-line conversion runs first, then the bubble is told
        /// about the removal. For a non-empty list the indicators are redrawn.
        /// </summary>
        public async void NodeRemoved(List<Node> nodelist)
        {
            //The batch mode doesnt reset the canvas for a NWR.  Instead let the NWR get added back and convert and it all works out correctly
            if (m_inkBatchMode == false)
            {
                DeleteAndConvert(true);
            }
            NodeRemovedUpdateBubble(nodelist);

            // The count is checked after conversion and the bubble update, so an empty removal
            // still performs both.
            if (nodelist.Count <= 0)
           {
                return;
            }

            if (_writeableCanvasIndicators != null)
            {
                foreach (WriteableIndicator writeableCanvasIndicator in _writeableCanvasIndicators)
                {
                    // Called once per indicator in the list; each call already makes every
                    // indicator visible.
                    SIndicatorSingleVisible();
                }
            }
        }

        public async void PageCleared()
        {
            // The page it was told about stays: SetPage also reports PageCleared for a loaded page.
            ResetAndHideAll("PageCleared", false); // This action is NOT user initiated, no need to log to metrics.

            await ResetUITimer();
        }

        /// <summary>
        /// This callback and the two lock callbacks below are part of PageUpdateObserver and take
        /// no action here.
        /// </summary>
        public void SetPageComplete()
        {
            
        }

        public void PageLocked()
        {
            
        }

        public void PageUnLocked()
        {
        }

        /// <summary>
        /// Flips the tray item's check mark first, then enables or disables using the new checked
        /// state.
        /// </summary>
        private void Menu_Item_Enabled_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.ToolStripMenuItem menuitem = sender as System.Windows.Forms.ToolStripMenuItem;

            menuitem.Checked = !(menuitem.Checked);

            EnableWRITEit(menuitem.Checked);
        }

        /// <summary>
        /// Enabling sets the tray icon, refreshes the focus-change timer, disables the on-screen
        /// keyboard and may start the tutorial. Disabling resets state, removes the OCR bubble and
        /// indicators, and re-enables the keyboard. Outside onion-skin mode it also hides the
        /// canvas, pen menu and settings window. The final flag is stored in WASettings in both
        /// cases.
        /// </summary>
        private void EnableWRITEit(bool enable, bool resetcanvas = true)
        {
            if (enable)
            {
                TrayIcon.Icon = Properties.Resources.WriteAnywhere;

                // refresh focus change timer
                TimerManager.RefreshTimer(focuschangeTimer);

                DisabledInTray = false;

                // While enabled, a running system on-screen keyboard is disabled; the disable
                // branch turns it back on.
                OSKHandler.getInstance().DisableOSKIfRunning();

                LogMetrics_Object(ConstantsAndEnumerations.Metrics.ObjectName.Enabled);
                
            // The tutorial starts on the first enable or while the user has not opted out of it.
            if (IsFirstTimeEnabled() || DidNotOptOutOfTutorial())
                {
                    StartShowTutorial(true);
                }
            }
            else
            {
                resetAll();

                TrayIcon.Icon = Properties.Resources.WriteAnywhere_Disabled;
                DisabledInTray = true;
                ResetOCRBubble(true);
                SIndicatorHidden("");
                WriteableIndicator.DestroyAll(_writeableCanvasIndicators);
                // Cleared after DestroyAll so that SIndicatorSingleVisible finds no last active
                // indicator to redraw.
                _lastActiveWriteableIndicator = null;

                // In onion-skin mode the canvas, pen menu and settings window are left as they
                // are.
                if (!isOnionSkinEnabled())
                {
                    // Passing resetcanvas as false keeps the ink canvas visible while disabled.
                    if (resetcanvas && m_inkCanvas != null)
                    {
                        m_inkCanvas.Visibility = Visibility.Hidden;
                    }

                    HidePenMenuWindow();

                    if ((mSettingsWindow != null) && mSettingsWindow.IsVisible)
                    {
                        mSettingsWindow.HideSettings(true); // disables global hover indicators as well
                    }

                }


                OSKHandler.getInstance().EnableOSKIfStopped();

                LogMetrics_Object(ConstantsAndEnumerations.Metrics.ObjectName.Disabled);
            }


            // Written last in both branches, after the UI has been switched.
            WASettings.getInstance().EnableWriteIt = enable;
        }


    }
}
