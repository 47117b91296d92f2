/*
 * Keeps the overlay window's writing indicators and recognition bubbles in step with whichever
 * foreground window and focused text field the user is in. Focus and size changes go through
 * HandleFocusChangeEvent or RebuildLayoutIfRectsHaveChanged, which compare the current rectangles
 * with the last ones stored in fields. When a rebuild is needed, existing indicators are torn down
 * before buildUI creates new ones from the fields that TargetWindow reports. The node handlers
 * take ink-model changes and either mark the OCR bubble as drawing or send it the newest text
 * line. They share m_isDrawing, the quote flag and NodeRemoveTimer, which removals restart and
 * additions stop.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO;
using System.Xml.Serialization;

using System.Windows.Ink;
using UIA;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.model;

using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using com.evritra.writeanywhere.Core;
using com.evritra.utilities;
using System.Threading;
using System.Threading.Tasks;
using com.evritra.utilities.Utility;
using com.evritra.penmenu;
using System.ServiceProcess;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using System.Diagnostics.PerformanceData;


namespace com.evritra.writeanywhere.app
{
    public partial class MainWindow : Window, PageUpdateObserver
    {
        /// <summary>
        /// Runs a cheap check on focus changes: indicators are torn down only when the foreground
        /// window's size differs from the stored lastForegroundWindowRect, and nothing is rebuilt
        /// here.
        /// </summary>
        private async void HandleFocusChangeEvent(object sender, EventArgs e)
        {
            // Brings the overlay to the front first, so later layout work happens on an activated
            // window.
            if (!isMainWindowActivated)
            {
                this.Activate();
            }
            {
                try
                {
                    var timerChangedRect = Native.GetForegroundWindowRect();
                    var processHandle = Native.GetForegroundWindow();

                    // Only a size difference counts here. A window that keeps its size leaves the
                    // stored rectangle and handle untouched, so the next call compares against the
                    // same values.
                    var ForegroundWindowRectSizeHasChanged = RectangleUtility.TheseRectanglesAreSizedDifferently(timerChangedRect, this.lastForegroundWindowRect);
                    if (ForegroundWindowRectSizeHasChanged)
                    {
                        this.HideAndDestroyCurrentIndicator("DestroyTheCanvasAndInkIfWindowChanges");
                        this.DestroyAllIndicators();
                        // All indicators are dropped on any size change. A full ResetAndHideAll
                        // happens only when the size change comes with a different foreground
                        // window handle from the one stored last time.
                        if (processHandle != this.foregroundWindowPtr)
                        {
                            this.ResetAndHideAll("DestroyTheCanvasAndInkIfWindowChanges");
                        }
                        this.foregroundWindowPtr = Native.GetForegroundWindow();
                        UpdateLayout();
                        // The new rectangle is stored only after the teardown, so a failure above
                        // leaves the old rectangle in place and the next event compares again.
                        this.lastForegroundWindowRect = timerChangedRect;
                    }
                }
                catch(Exception ex)
                {
                    // Errors are logged and swallowed, so the event handler itself never throws.
                    DesktopLogger.WriteLine("Focus Change Timer Tick: ", ex);
                }
            }
        }

        #region Layout

        /// <summary>
        /// Decides whether the indicator layout must be rebuilt for the given trigger and, if so,
        /// tears it down and calls buildUI. It has three outcomes: a visible edit bubble on focus
        /// change only destroys the canvas and ink; with onion skin enabled nothing happens but the
        /// finally block; otherwise the focused field and window are compared with the last stored
        /// rectangles. Every failure path, including the RerouteLogicException cases, ends in the
        /// same full teardown.
        /// </summary>
        private async void RebuildLayoutIfRectsHaveChanged(RebuildAction rebuildAction)
        {

            bool rebuildInitiated = false;
            string reason = "";

            try
            {

                // A focus change while the edit bubble is open discards canvas and ink instead of
                // rebuilding, so the bubble cannot remain attached to a field that lost focus.
                if (this._editBubble != null && this._isEditBubbleVisible && rebuildAction == RebuildAction.FocusChange)
                {
                    this.DestroyTheCanvasAndInkIfWindowChanges();
                }
                else if (this.isOnionSkinEnabled() == false)
                {
                    // An empty page with no edit bubble means the OCR bubble has nothing to show,
                    // so it is reset before the new field is examined.
                    if (this.m_pageController.IsPageEmpty() && this._isEditBubbleVisible == false)
                    {
                        ResetOCRBubble(false);
                    }

                    // The foreground handle and the UI Automation focused element are read once
                    // and used for the whole decision below.
                    var activeProcess = Native.GetForegroundWindow();
                    var focusedElementFromUia = AutomationElementWrapper.FocusedElement;

                    if (focusedElementFromUia != null)
                    {
                        this.activeWrappedElement = focusedElementFromUia;

                        // Inside a window that TargetWindow.IsChromeApp reports, a rebuild is
                        // skipped while the pen is down or the page holds ink, so focus moves
                        // during writing do not wipe the current strokes. The finally block still
                        // runs.
                        if (TargetWindow.IsChromeApp(focusedElementFromUia))
                        {
                            if (this.mPenTipIsDown || !m_pageController.IsPageEmpty())
                            {
                                return;
                            }
                        }
                        // If construction throws, the error is ignored and _targetWindow keeps
                        // whatever it held before, which may belong to an earlier window.
                        try
                        {
                            this._targetWindow = new TargetWindow(activeProcess, this.m_hWnd);
                        }
                        catch { }


                        bool isSupportedWindow = true;
                        if (this._targetWindow != null)
                        {

                            // Support is only checked for focus changes and moves. Other triggers
                            // such as OSKisShowing or ChangedOrientation are treated as supported
                            // and leave isReadyToBuildLayout as it was.
                            if (rebuildAction == RebuildAction.FocusChange ||
                                rebuildAction == RebuildAction.LocationMove)
                            {
                                // in the middle of a draw, a node for a difrerent window can become active and invalidate _targetWindow in such a way that it won't work for WriteIndicator.
                                isSupportedWindow = this._targetWindow.IsSupported;
                                isReadyToBuildLayout = isSupportedWindow;
                            }

                            if (isSupportedWindow)
                            {
                                var worksWindowRect = Native.GetForegroundWindowRect();
                                var eRect = focusedElementFromUia.BoundingRectangle;

                                var ForegroundWindowRectSizeHasChanged = RectangleUtility.TheseRectanglesAreSizedDifferently(worksWindowRect, this.lastForegroundWindowRect);
                                var EBubRectSizeHasChanged = AutomationWrapper.TheseRectanglesAreSizedDifferently(eRect, this.lastFocusedElementRect);
                                // A redraw for the on-screen keyboard counts only when the page is
                                // empty, so the keyboard appearing mid-writing does not clear ink.
                                var isRedrawForOSK = (RebuildAction.OSKisShowing == rebuildAction);
                                var isPageEmpty = this.m_pageController.IsPageEmpty();
                                // In pen mode with no indicators showing, every call rebuilds, so
                                // indicators reappear even when nothing has moved.
                                var isPenModeWithoutIndicators = this.m_touchMode == TouchMode.PenOrDisabled && !this._indicatorsVisible;
                                isRedrawForOSK = isRedrawForOSK && isPageEmpty;

                                // A keyboard-triggered redraw (when _oskCausedRedrawing is set) or
                                // a move during a running focus timer is promoted to FocusChange
                                // if either rectangle changed size. Promotion means the full
                                // ResetAndHideAll below is no longer skipped.
                                if ((RebuildAction.OSKisShowing == rebuildAction && this._oskCausedRedrawing)
                                    || ((RebuildAction.LocationMove == rebuildAction) && this.focuschangeTimer.IsEnabled))
                                {
                                    if (ForegroundWindowRectSizeHasChanged || EBubRectSizeHasChanged)
                                        rebuildAction = RebuildAction.FocusChange;
                                }

                                // Rebuild happens if either size changed, for an empty-page
                                // keyboard redraw, in pen mode without indicators, in an
                                // IsChromeApp window, or right after the edit bubble was
                                // destroyed. Example: LocationMove, same sizes, indicators
                                // visible, not IsChromeApp, so rebuildInitiated is false and the
                                // stored rectangles stay unchanged.
                                rebuildInitiated = ((EBubRectSizeHasChanged || ForegroundWindowRectSizeHasChanged) || isRedrawForOSK || isPenModeWithoutIndicators || TargetWindow.IsChromeApp(focusedElementFromUia) || (RebuildAction.EditBubbleJustDestroyed == rebuildAction));

                                if (rebuildInitiated)
                                {
                                    // The reason text lists which rectangles moved, for example
                                    // "Field Moved; ParentWindow Moved; " followed by the trigger
                                    // name.
                                    reason = (EBubRectSizeHasChanged == true ? "Field Moved; " : "")
                                              + (ForegroundWindowRectSizeHasChanged == true ? "ParentWindow Moved; " : "")
                                              + (isRedrawForOSK == true ? "Redraw For OSK" : "");

                                    reason = reason + "  Reason for rebuild: " + rebuildAction.ToString();


                                    // Old indicators are removed before any new ones are built, so
                                    // two sets never exist at once.
                                    this.HideAndDestroyCurrentIndicator("RebuildLayoutIfRectsHaveChanged, startRedraw");
                                    this.DestroyAllIndicators();
                                    // A keyboard-only redraw keeps the rest of the UI state and
                                    // drops only the indicators.
                                    if (RebuildAction.OSKisShowing != rebuildAction)
                                    {
                                        this.ResetAndHideAll("RebuildLayoutIfRectsHaveChanged, supported");
                                    }
                                    this.foregroundWindowPtr = Native.GetForegroundWindow();

                                    // buildUI does nothing for Unknown, so an unspecified trigger
                                    // is mapped to FocusChange to make the rebuild take effect.
                                    if (rebuildAction == RebuildAction.Unknown)
                                    {
                                        rebuildAction = RebuildAction.FocusChange;
                                    }

                                    // A hidden overlay (Opacity 0) does not turn on readiness
                                    // itself, except for an orientation change. Otherwise the
                                    // value set by the support check above stays in force.
                                    if (this.Opacity > 0 || rebuildAction == RebuildAction.ChangedOrientation)
                                    {
                                        this.isReadyToBuildLayout = true;
                                    }

                                    if (this._targetWindow != null)
                                    {
                                        this._browserAddressBarHasFocus = this._targetWindow.IsBrowserAddressBar;
                                    }

                                    this.buildUI(rebuildAction);
                                    this.RemoveSmallerOverlappedIndicators(this._writeableCanvasIndicators);

                                    // An empty element rectangle is not stored, so the next
                                    // comparison still uses the last real field bounds.
                                    if (!AutomationWrapper.IsAnEmptyRectangle(eRect))
                                    {
                                        this.lastFocusedElementRect = eRect;
                                    }

                                    // The window rectangle is stored only after a rebuild, so
                                    // skipped calls keep comparing against the bounds of the last
                                    // rebuild.
                                    this.lastForegroundWindowRect = worksWindowRect;
                                }
                            }
                            else
                            {
                                throw new RerouteLogicException("Window not supported: ");
                            }
                        }
                        else
                        {
                            throw new RerouteLogicException("No Target Window: ");
                        }
                    }
                    else
                    {
                        this.activeWrappedElement = null;

                        // Clearing activeWrappedElement first means later code cannot act on a
                        // field that no longer has focus.
                        throw new RerouteLogicException("No Element: ");
                    }
                }
            }
            catch (RerouteLogicException)
            {
                // Unsupported window, missing target or missing element all lead here and remove
                // every overlay element, so no stale indicator stays over a window that cannot be
                // written into.
                this.ResetAndHideAll("RebuildLayoutIfRectsHaveChanged, not supported");
                this.HideAndDestroyCurrentIndicator("RebuildLayoutIfRectsHaveChanged, window not supported");
                this.DestroyAllIndicators();
                this.DestroyTheCanvasAndInkIfWindowChanges();
            }
            catch (Exception)
            {
                // Any other error gets the same teardown without logging, so a failed rebuild
                // always leaves a blank overlay rather than a half-built one.
                this.ResetAndHideAll("RebuildLayoutIfRectsHaveChanged, not supported");
                this.HideAndDestroyCurrentIndicator("RebuildLayoutIfRectsHaveChanged, window not supported");
                this.DestroyAllIndicators();
                this.DestroyTheCanvasAndInkIfWindowChanges();
            }
            finally
            {
                // Runs on every path, including the early return. Clearing
                // _editBubbleJustDestroyed makes that trigger count for a single rebuild only.
                this.UpdateLayout();
                this._editBubbleJustDestroyed = false;
                reason += "Rebuild Event: " + rebuildAction + ", Indicators Visible: " + this._indicatorsVisible + ", and rebuild was initiated: " + rebuildInitiated.ToString();
            }
        }

        /// <summary>
        /// Builds writing indicators for the text fields of _targetWindow. It does nothing when
        /// disabled from the tray, for an Unknown trigger, or before isReadyToBuildLayout is set.
        /// No fields, no window element or zero indicators all raise RerouteLogicException, which
        /// tears the overlay down. Other errors are only logged and leave the overlay as it was.
        /// </summary>
        private async void buildUI(RebuildAction rebuildAction)
        {
            try
            {
                // Returning here still runs the finally block, so the stored trigger parameter is
                // reset even when nothing is built.
                if (this.DisabledInTray)
                {
                    return;
                }
                if (RebuildAction.Unknown != rebuildAction)
                {

                    // Covers a call made while the stored target is null. An exception from this
                    // constructor reaches the general catch and is only logged.
                    if (this._targetWindow == null)
                    {
                        var activeProcess = Native.GetForegroundWindow();
                        this._targetWindow = new TargetWindow(activeProcess, this.m_hWnd);
                    }
                    
                    if (this.isReadyToBuildLayout && this._targetWindow != null)
                    {
                        {

                            this.isActiveProcessMetro = this._targetWindow.IsMetroApp;
                            this.isActiveProcessChrome = this._targetWindow.IsChromeBrowser;

                            DesktopLogger.WriteLine("ready to rebuild UI");
                            // In single-field mode only the focused field is gathered. Its bounds
                            // position the password notice, which is shown on entering a password
                            // field and faded out when a visible notice is left behind on a
                            // non-password field.
                            if (this.ShowSingleFocusedIndicatorOnly)
                            {
                                var contextualCloudButtonAutomationElement = _targetWindow.GetOnlyFocussedTextField();

                                // The notification is shown only when it is not already visible,
                                // so repeated rebuilds on the same password field do not stack it.
                                // No notice window exists once the user opted out of it.
                                if (this._targetWindow.IsCurrentFieldPassword &&
                                    this.mPasswordNotificationWindow != null &&
                                    this.mPasswordNotificationWindow.IsVisible == false)
                                {
                                    var rect = contextualCloudButtonAutomationElement.BoundingRectangle;
                                    this.ShowPasswordFieldNotification(rect);
                                }
                                else
                                {
                                    if (this._targetWindow.IsCurrentFieldPassword == false &&
                                        this.mPasswordNotificationWindow != null &&
                                        this.mPasswordNotificationWindow.IsVisible == true)
                                    {
                                        this.InitiateFadeOutOnPasswordNotification();
                                    }
                                }

                                if (this.ocrBubble != null)
                                {
                                    // The OCR bubble's image button is enabled only when the
                                    // target's IsNotepad is false.
                                    bool theIsBrowser1 = this._targetWindow.IsNotepad;

                                    this.ocrBubble.UpdateImageButton(theIsBrowser1 == false);
                                }
                            }
                            else
                            {
                                // The call fills _targetWindow before HasTextInputFields and
                                // getTextFieldsCollection are read.
                                _targetWindow.GetAllTextFields();
                            }

                            // Without text input fields no indicators can be placed, so the
                            // overlay is torn down through the reroute path.
                            if (this._targetWindow.HasTextInputFields)
                            {
                                

                                var awElementsCollection = this._targetWindow.getTextFieldsCollection();
                                if (this._targetWindow.CurrentWindowAutomationElement != null)
                                {
                                    var theIsBrowser = this._targetWindow.IsBrowser;

                                    // Mouse and touch handling is set up from the target before
                                    // any indicator exists, so input routing matches the new
                                    // window.
                                    this.MouseTouchHelper.Actions = this.GetActionFlags(this._targetWindow);

                                    var ForegundWindowRect = this._targetWindow.CurrentWindowAutomationElement.BoundingRectangle;

                                    var awParentElement = this._targetWindow.FacebookFirefoxSearchSiblingButton;
                                    
                                    // The keyboard check returns a nullable result, and null is
                                    // treated as not visible. _oskRect is filled as an out value
                                    // and passed to indicator placement along with it.
                                    var isOSKVisble = Native.IsOSKVisible(this.ApplicationWindowRectangle, out _oskRect) ?? false;
                                    var rcd = default(System.Windows.Rect);
                                    // When the settings window is not shown, default(Rect) is
                                    // passed, so indicators are placed without a settings window
                                    // area.
                                    if (this.IsSettingsWindowShown())
                                    {
                                        rcd = new System.Windows.Rect(this.mSettingsWindow.Left, this.mSettingsWindow.Top, this.mSettingsWindow.Width, this.mSettingsWindow.Height);
                                    }

                                    DesktopLogger.WriteLine("settingsWindowRect: " + rcd.ToString());

                                    // Replaces the whole indicator list in one step. The next
                                    // rebuild's DestroyAllIndicators and
                                    // RemoveSmallerOverlappedIndicators act on this list.
                                    this._writeableCanvasIndicators = WriteableIndicator.GetAllWriteableIndicators(this.CanvasHolder, awElementsCollection, ForegundWindowRect, isOSKVisble, this._oskRect, rcd, theIsBrowser, this.isActiveProcessMetro, this.isActiveProcessChrome, awParentElement);
                                    DesktopLogger.WriteLine(string.Format("buildLayout. Get all indicators. Count: {0}; AE Count: {1}", this._writeableCanvasIndicators.Count, awElementsCollection.Count));

                                    // Finding fields but producing no indicators is treated like
                                    // having no fields and leads to a full teardown.
                                    if (this._writeableCanvasIndicators.Count > 0)
                                    {
                                        // VISIBLE_ALLTEXTBOXES_ACTIVATEONLY always shows all
                                        // indicators as inactive, and HIDDEN shows none. For any
                                        // other condition, hover mode shows them only while the
                                        // pen hovers in range, and also closes the keyboard in
                                        // single-field mode when not disabled from the tray.
                                        if (this.mWriteableIndicatorCondition == WriteableIndicatorCondition.VISIBLE_ALLTEXTBOXES_ACTIVATEONLY)
                                        {
                                            SIndicatorAllInactiveVisible(rebuildAction);
                                        }
                                        else if (this.mWriteableIndicatorCondition != WriteableIndicatorCondition.HIDDEN)
                                        {
                                            // With hover enabled but the pen out of range, nothing
                                            // is shown here, and the indicators exist without
                                            // being made visible.
                                            if (this.m_globalHoverEnabled)
                                            {
                                                if (this.peneventlib_hover_inrange)
                                                {
                                                    SIndicatorAllInactiveVisible(rebuildAction);
                                                    if (ShowSingleFocusedIndicatorOnly && this.DisabledInTray == false)
                                                    {
                                                        this.StopAndCloseOSKInAnyCase();
                                                    }
                                                }
                                            }
                                            else if (this.ShowSingleFocusedIndicatorOnly)
                                            {
                                                SIndicatorAllInactiveVisible(rebuildAction);
                                            }
                                            else
                                            {
                                                // With hover off and multi-field mode,
                                                // SIndicatorAwareHidden is used instead of the
                                                // all-visible call.
                                                SIndicatorAwareHidden();
                                            }
                                        }                                        
                                    }
                                    else
                                    {
                                        // Zero indicators ends in the same teardown as having no
                                        // target.
                                        throw new RerouteLogicException();
                                    }
                                    this.UpdateLayout();
                                }
                                else
                                {
                                    throw new RerouteLogicException();
                                }
                            }
                            else
                            {
                                throw new RerouteLogicException();
                            }
                        }
                    }
                }
            }
            catch (RerouteLogicException)
            {
                // Teardown order matches the rebuild path: current indicator, then all indicators,
                // then the remaining UI state.
                this.HideAndDestroyCurrentIndicator("RebuildLayoutIfRectsHaveChanged, startRedraw");
                this.DestroyAllIndicators();
                this.ResetAndHideAll("RebuildLayoutIfRectsHaveChanged, supported");
                this.UpdateLayout();
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Problem in Building UI: ", ex);
            }
            finally
            {
                // The pending rebuild parameter is cleared on every exit, so a stale trigger
                // cannot be reused by a later build.
                this._tempRebuildActionParameter = RebuildAction.Unknown;
            }
        }

        #endregion



        #region Match & Update word bubbles

        /// <summary>
        /// Reacts to ink nodes being added or updated by either marking the OCR bubble as drawing
        /// or sending it the newest text line. It does nothing while recognition for drawing is in
        /// progress.
        /// </summary>
        private async void NodeAddedUpdateBubble(List<Node> nodelist)
        {
            try
            {
                // Stopping the removal timer first keeps a pending removal tick from running after
                // this addition.
                TimerManager.StopTimer(this.NodeRemoveTimer);
                this.DetermineIfTheLastWordIsAQuote(nodelist);                

                // Quote detection above still runs when recognition for drawing is in progress.
                // Bubble updates are skipped in that case.
                if (!m_isDrawing_recognitionInProgress)
                {
                    List<TextLine> textLineList = new List<TextLine>();
                    List<InkWord> inkWordList = new List<InkWord>();
                    // first we get the textlines here.
                    foreach (Node node in nodelist)
                    {
                        if (node is TextLine)
                        {
                            try
                            {
                                TextLine textLine = node as TextLine;
                                textLineList.Add(textLine);
                                // Once drawing is known, the first text line is enough to mark the
                                // bubble, and the scan stops there. A line that throws is skipped.
                                if (this.m_isDrawing && this.ocrBubble != null)
                                {
                                    this.ocrBubble.IndicateDrawingInProgress(textLine);
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }
                    }                    

                    if(!this.m_isDrawing)
                    {
                        // The drawing decision is made once and not recomputed while m_isDrawing
                        // is true. It can only become true with the SvrV3 engine, and recognition
                        // is switched off for as long as the ink counts as drawing.
                        this.m_isDrawing = (com.evritra.rallazo.pil.model.Settings.GetInstance().RecoEngine == RecoEngine.SvrV3) && PILUtil.IsDrawing(textLineList);
                        try
                        {
                            com.evritra.rallazo.pil.model.Settings.GetInstance().RecognitionEnalbed = !this.m_isDrawing;
                        }
                        catch { }
                    }

                    if (this.m_isDrawing && this.ocrBubble != null && this.ocrBubble.IsDrawingInProgress)
                    {

                    }
                    else if (!this.m_isDrawing)
                    { 
                        if (textLineList.Count > 0 && this.ocrBubble != null)
                        {
                            try
                            {
                                TextLine textline = null;
                                if (textLineList.Count > 1)
                                {
                                    // Picks the line with the largest timestamp. Example:
                                    // timestamps 5, 9, 7 select the second line.
                                    long timestamp = 0;
                                    foreach (TextLine line in textLineList)
                                    {
                                        if (line.GetTimeStamp() > timestamp)
                                        {
                                            timestamp = line.GetTimeStamp();
                                            textline = line;
                                        }
                                    }
                                    // If no timestamp is above zero, no line was selected, and the
                                    // last line in the list is used instead.
                                    if (textline == null)
                                    {
                                        textline = textLineList[textLineList.Count - 1];
                                    }
                                }
                                else
                                {
                                    textline = textLineList[0];
                                }
                                // The quote flag set by DetermineIfTheLastWordIsAQuote is passed
                                // through so the bubble can treat a trailing quote.
                                this.ocrBubble.UpdateItemsUsingLine(textline, this.enableOCRPreview, this._textEndsWithQuote);
                            }
                            catch (System.InvalidOperationException e)
                            {
                                DesktopLogger.WriteLine("Caught InvalidOperationException from NodeUpdated: ", e);
                                e.Message.Contains("The calling thread cannot access this object because a different thread owns it.");
                            }
                        }
                    }
                }
            }
            catch (Exception e)//	the calling thread cannot access this object because a different thread owns it
            {
                DesktopLogger.WriteLine("Caught Unhandled exception from NodeUpdated: ", e);
            }
            finally
            {
                // On every exit, onion skin mode re-enables the new-note button that Evt_OnPenMenu
                // disables, and hides the action center.
                if (this.isOnionSkinEnabled())
                {
                    this.mOnionSkinWindow.OnionSkinNewNote.IsEnabled = true;
                    OnionSkin_HideActionCenter();
                }
            }
        }

        /// <summary>
        /// Handles a list of added nodes. Unlike NodeAddedUpdateBubble it re-enables the eraser,
        /// remembers the node list while drawing, and passes all collected text lines to
        /// UpdateItemsAndDetermineIfThisIsADismissal instead of only the newest.
        /// </summary>
        private async void NodeAddedList(List<Node> nodelist)
        {
            List<TextLine> textLineList = new List<TextLine>();
            List<InkWord> inkWordList = new List<InkWord>();
            int count = 0;////text line count

            TimerManager.StopTimer(this.NodeRemoveTimer);
            try
            {
                // New ink means there is something to erase, so the eraser that Evt_OnPenMenu
                // disables is turned back on.
                if (this.mPenMenuWindow != null)
                {
                    this.mPenMenuWindow.EnableEraser();
                }

                this.DetermineIfTheLastWordIsAQuote(nodelist);

                if (!m_isDrawing_recognitionInProgress)
                {
                    // first we get the textlines here.
                    foreach (Node node in nodelist)
                    {
                        if (node is TextLine)
                        {
                            try
                            {
                                TextLine textline = node as TextLine;
                                textLineList.Add(textline);

                                // Middle of Drawing code
                                if (this.m_isDrawing && this.ocrBubble != null)
                                {
                                    this.ocrBubble.IndicateDrawingInProgress(textline);

                                    // The node list is kept so the drawing can be handled later,
                                    // and the scan stops at the first text line.
                                    this._drawingNodeList = nodelist;
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }
                    }
                    // A list with no text lines leaves drawing state and bubble untouched.
                    count = textLineList.Count;
                    if (count > 0)
                    {
                        // if m_isDrawing is false, we use PIL to decide if it's the start of writing, if it is, then we don't update the OCR bubble ui at all.
                        if (!m_isDrawing)
                        {
                            m_isDrawing = (com.evritra.rallazo.pil.model.Settings.GetInstance().RecoEngine == RecoEngine.SvrV3) && PILUtil.IsDrawing(textLineList);
                            try
                            {
                                com.evritra.rallazo.pil.model.Settings.GetInstance().RecognitionEnalbed = !m_isDrawing;
                            }
                            catch { }
                        }

                        // During drawing in onion skin mode, recognition is forced off again in
                        // case something switched it back on.
                        if (m_isDrawing && this.ocrBubble != null && this.ocrBubble.IsDrawingInProgress)
                        {
                            try
                            {
                                if (this.isOnionSkinEnabled())
                                {
                                    // The flag is written only when it is currently true.
                                    if (com.evritra.rallazo.pil.model.Settings.GetInstance().RecognitionEnalbed)
                                        com.evritra.rallazo.pil.model.Settings.GetInstance().RecognitionEnalbed = false;
                                }
                            }
                            catch { }
                        }
                        else
                        {
                            // This branch is also reached when drawing is true but the bubble is
                            // missing or not in drawing state. The check keeps that case from
                            // updating items.
                            if (!m_isDrawing)
                                UpdateItemsAndDetermineIfThisIsADismissal(textLineList);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Caught Unhandled exception from NodeAdded: ", ex);
            }
            finally
            {
                if (this.isOnionSkinEnabled())
                {
                    this.mOnionSkinWindow.OnionSkinNewNote.IsEnabled = true;
                    OnionSkin_HideActionCenter();
                }
            }
        }

        /// <summary>
        /// Handles removed nodes by passing deleted ink words to the OCR bubble and re-evaluating
        /// each removed text line. Then it restarts a short timer that the node-added handlers
        /// stop.
        /// </summary>
        private async void NodeRemovedUpdateBubble(List<Node> nodelist)
        {
            try
            {
                this.DetermineIfTheLastWordIsAQuote(nodelist);
                // A trailing quote skips all bubble changes, but the finally block still restarts
                // the removal timer.
                if (this._textEndsWithQuote)
                {
                    return;
                }

                List<TextLine> removedTextLineList = new List<TextLine>();
                List<InkWord> removedInkWordList = new List<InkWord>();

                // Nodes that are neither ink words nor text lines are ignored.
                foreach (Node node in nodelist)
                {
                    if (node is InkWord)
                    {
                        removedInkWordList.Add(node as InkWord);
                    }
                    else if (node is TextLine)
                    {
                        TextLine textLine = node as TextLine;
                        removedTextLineList.Add(textLine);
                    }
                }

                if (this.ocrBubble != null)
                {
                    if (removedInkWordList.Count > 0)
                    {
                        this.ocrBubble.UpdateDeletedWord(removedInkWordList);
                    }

                    if (removedTextLineList.Count > 0)
                    {
                        // Once the page holds no ink, the bubble is cleared before the removed
                        // lines are processed.
                        if (this.m_pageController.IsPageEmpty() && this.ocrBubble != null)
                        {
                            this.ocrBubble.Clear();
                        }

                        // Each removed line is passed as its own single-item list.
                        Parallel.ForEach(removedTextLineList, (line) => this.UpdateItemsAndDetermineIfThisIsADismissal(new List<TextLine> { line }));
                    }
                }
            }
            catch(Exception ex)
            {
                DesktopLogger.WriteLine("Caught Unhandled exception from NodeRemoved: ", ex);
            }
            finally
            {
                // The timer is created on first use with a 200 ms interval and its tick handler
                // attached once, so repeated removals never attach the handler twice.
                if (this.NodeRemoveTimer == null)
                {
                    this.NodeRemoveTimer = new DispatcherTimer();
                    this.NodeRemoveTimer.Tag = null;
                    this.NodeRemoveTimer.Interval = TimeSpan.FromMilliseconds(200);
                    this.NodeRemoveTimer.Tick += this.NodeRemoveTimer_Tick;
                }
                // Called on every exit path, including errors and the quote return, so a burst of
                // removals ends with one pending timer.
                TimerManager.RefreshTimer(this.NodeRemoveTimer);
            }
        }
        #endregion


        /// <summary>
        /// Resets the writing state when the pen menu is opened. It disables the eraser with a
        /// delete-all action, leaves rectangle gesture mode, clears bubbles outside onion skin mode
        /// and turns eraser mode off.
        /// </summary>
        private async void Evt_OnPenMenu(object sender, RoutedEventArgs e)
        {
            if (this.mPenMenuWindow != null)
            {
                this.mPenMenuWindow.DisableEraser(PenMenu.CLEAR_ACTION.DELETE_ALL);
            }
            var onionSkinIsActive = this.isOnionSkinEnabled();
            // Leaving the rectangle gesture returns to the selector and also resets drawing mode.
            // Outside onion skin, the OCR and edit bubbles are cleared on both paths.
            if (GestureType.RECT == mCurrentGesture)
            {
                mCurrentGesture = GestureType.SELECTOR;
                if (onionSkinIsActive == false)
                {
                    this.ResetDrawingMode();
                    if (this.ocrBubble != null)
                        this.ocrBubble.Clear();
                    this.ResetEditBubble();
                }
            }
            else
            {
                if (onionSkinIsActive == false)
                    this.ResetOCRBubbleAndEditBubble("");
            }
            // The system cursor is switched together with the eraser flag so the pointer does not
            // keep showing the eraser.
            if (this.m_inkCanvas.EraserMode == true)
            {
                this.m_inkCanvas.EraserMode = false;
                this.MouseTouchHelper.ChangeSystemCursor(this.m_inkCanvas.EraserMode);
            }
            // In onion skin mode the new-note button stays disabled until a node-added handler
            // re-enables it in its finally block.
            if (onionSkinIsActive == true)
            {
                this.mOnionSkinWindow.OnionSkinNewNote.IsEnabled = false;
            }
        }
    }
}
