/*
 * Routes pointer and hover input for the main window and turns recognized gestures and text into
 * output. Touch and pen events go to the canvas gesture detector and, for the one pointer that
 * holds the writing role, to the ink canvas; m_writingPointerId equal to uint.MaxValue means no
 * pointer holds that role, a Down claims it and the same pointer's Up frees it. Recognized command
 * gestures are either run at once or, under timer-delayed disambiguation, held in
 * mPendingCommandGesture until the next writing pen-down cancels them. Commands run by
 * HandleCommand go to the page controller when ink is on the page, or else become simulated
 * keyboard and mouse input for the target window. PushOCRWordToTypeset rebuilds the recognized
 * text from the page nodes and outputs it when mSendText allows. finalTextConvertTimer and
 * mIndicatorHideTimer are stopped by contact and restarted by pen-up, out-of-range and new text.
 */
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.controller_engine;

using com.evritra.utilities;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.view;
using static com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Application = System.Windows.Application;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.Runtime;


using MessageBox = System.Windows.MessageBox;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, PageUpdateObserver
    {
        /// <summary>
        /// Handles one motion event. Only touch and pen sources are processed; other sources leave
        /// everything untouched. Any exception that escapes the switch is caught below, where
        /// resetAll and ResetOCRBubble(true) run before it is logged, so a failure in the middle of
        /// a stroke does not propagate into the input pipeline.
        /// </summary>
        private void OnTouchHandler(MotionEvent e)
        {
            try
            {
                /// handle touch or pen input
                if (e.InputSource == MotionEvent.SourceType.Touch || e.InputSource == MotionEvent.SourceType.Pen)
                {
                    // p is a local struct holding the event position; Down passes it to indicator
                    // enablement and Move passes it to StretchEditBubble. Its fields are set one
                    // by one because the struct is declared without an initializer and must be
                    // assigned before use.
                    LinearInterpolation.Point p;
                    p.X = e.X;
                    p.Y = e.Y;

                    if (enableStrokeAutoConversion)
                    {
                        // Any contact, from any pointer and for any action, stops the
                        // auto-conversion countdown, so conversion does not fire while input
                        // continues. It is restarted by a pen Up of the writing pointer, by the
                        // pen going out of range, or by newly recognized text.
                        TimerManager.StopTimer(finalTextConvertTimer);
                    }

                    switch (e.InputAction)
                    {
                        case MotionEvent.Action.Down:
                            #region Down
                            // A pen-down while the pen menu window is visible closes all of its
                            // flyouts.
                            if (mPenMenuWindow != null)
                            {
                                if (mPenMenuWindow.IsVisible == true)
                                {
                                    mPenMenuWindow._penMenu.CloseAllFlyouts();
                                }
                            }
                            if (ocrBubble != null)
                            {
                                // PenOnMove marks on the OCR bubble that a contact is active; the
                                // Up case clears it for any pointer.
                                ocrBubble.PenOnMove = true;
                            }

                            // The gesture detector only sees plain writing input: eraser mode,
                            // crop mode or a pressed barrel button excludes the event. The same
                            // three-part check guards Move and Up, so the detector gets a matching
                            // down, move and up sequence. Each detector call has its own try so a
                            // detector failure is logged without stopping the ink handling that
                            // follows.
                            if (!m_inkCanvas.EraserMode && !e.PenButtonPressed && !m_inkCanvas.CropMode)
                            {
                                try
                                {
                                    mCanvasGestureDetector.ProcessDown(e);
                                }
                                catch (Exception ex)
                                {
                                    DesktopLogger.WriteLine("Exception in canvas gesture detector process down", ex);
                                }
                            }

                            //no other pointer can acquire this role
                            if (m_writingPointerId == uint.MaxValue)
                            {
                                //first pendown
                                mPenTipIsDown = true;
                                // The writing role goes to the first pointer that presses while
                                // the id holds the uint.MaxValue sentinel. For example, a second
                                // finger landing during a stroke keeps its own id, fails the check
                                // below, and only reaches the gesture detector. The role is given
                                // up only in that pointer's Up.
                                m_writingPointerId = e.PointerID;
                            }

                            // Everything below runs only for the pointer that holds the writing
                            // role, including a repeated Down from that same pointer.
                            if (m_writingPointerId == e.PointerID)
                            {
                                //FIRST SCENARIO:
                                //  0. We get a touch Down event
                                //  1. We check if the prev active writing indicator is null 
                                //  2. We check if the writing indicator list is null
                                //  3. If step 1 and step 2 (detailed below) are true, then we have created the full boundary list and we evaluate touch down if necessary and proceed to touch up

                                //IF INK CANVAS NOT VISIBLE DISPLAY IT
                                if (m_inkCanvas != null && m_inkCanvas.Visibility != Visibility.Visible)
                                {
                                    m_inkCanvas.Visibility = Visibility.Visible;
                                    // A z-index of 1 lifts the canvas above sibling elements left
                                    // at the default z-index of 0.
                                    Panel.SetZIndex(m_inkCanvas, 1);
                                }

                                // The canvas starts its stroke from this event before timers and
                                // pending commands are handled.
                                m_inkCanvas.processDown(e);
                                // The indicator hide timer is stopped so indicators are not hidden
                                // while the stroke is being drawn.
                                TimerManager.StopTimer(mIndicatorHideTimer);

                                // A running delay timer means a command gesture recognized under
                                // timer-delayed disambiguation is still waiting. A new writing
                                // stroke cancels it, and HandleCommandCanceled removes its strokes
                                // from the canvas; clearing the field afterwards keeps the same
                                // packet from being cancelled a second time.
                                if (mCommandProcessingDelayTimer.IsEnabled)
                                {
                                    mCommandProcessingDelayTimer.Stop();
                                    if (mPendingCommandGesture != null)
                                    {
                                        HandleCommandCanceled(mPendingCommandGesture);
                                        mPendingCommandGesture = null;
                                    }
                                }

                                // Only when no writable indicator is active does the pen-down pick
                                // one from point p; otherwise the active indicator is kept.
                                if (_lastActiveWriteableIndicator == null)
                                {
                                    //  2. _writeableCanvasIndicators is null

                                    if (_writeableCanvasIndicators == null || _writeableCanvasIndicators.Count <= 0)
                                    {
                                        string logentry = "";

                                        if (_writeableCanvasIndicators == null)
                                        {
                                            logentry += "_writeableCanvasIndicators List is NULL!";
                                        }
                                        else if (_writeableCanvasIndicators.Count <= 0)
                                        {
                                            logentry = logentry + "_writeableCanvasIndicators has " +
                                                                   _writeableCanvasIndicators.Count + " items. ";
                                        }

                                        //This is step 3
                                        isReadyToBuildLayout = true;
                                    }// end if _writeableCanvasIndicators was null
                                    // Called for both empty and non-empty indicator lists.
                                    // isReadyToBuildLayout is true during this call only when the
                                    // list is null or empty, and it is set back to false a few
                                    // lines later in every case.
                                    TouchDownActiveWriteableIndicatorEnablement(p);
                                } //end if last writable indicator was null                                

                                //   FINAL STEP:    
                                string currActiveRect = "Last Active Rect?- " +
                                                    ((_lastActiveWriteableIndicator == null)
                                                    ? "Is Null"
                                                    : _lastActiveWriteableIndicator.Rectangle.ToString());
                                // Logs the rectangle of the active indicator as it stands after
                                // enablement, or that none is active.
                                DesktopLogger.WriteLine(string.Format("Is _lastWriteable null? {0}",currActiveRect));
                                //proceed to touch up
                                isReadyToBuildLayout = false;
                                // mSendText true allows PushOCRWordToTypeset to output text once
                                // recognition finishes. HandleCommand sets it to false before
                                // running commands off the page, and the Return and Tab branches
                                // over ink set it back to true.
                                mSendText = true;
                            }
                            #endregion
                            break;

                        case MotionEvent.Action.Move:
                            #region Move
                            // Movement stops the rebuild callback timer and the indicator hide
                            // timer so neither fires in the middle of a stroke.
                            TimerManager.StopTimer(callbackRebuildTimer);
                            TimerManager.StopTimer(mIndicatorHideTimer);

                            if (!m_inkCanvas.EraserMode && !e.PenButtonPressed && !m_inkCanvas.CropMode)
                            {
                                try
                                {
                                    mCanvasGestureDetector.ProcessMove(e);
                                }
                                catch (Exception ex)
                                {
                                    DesktopLogger.WriteLine("Exception in canvas gesture detector process move", ex);
                                }
                            }

                            // Only the writing pointer adds points to the ink; moves from other
                            // pointers reach only the gesture detector above.
                            if (e.PointerID == m_writingPointerId)
                            {
                                m_inkCanvas.processMove(e);
                                isReadyToBuildLayout = false;
                                // StretchEditBubble receives every point of the writing stroke,
                                // not just its end.
                                StretchEditBubble(p);
                            }
                            #endregion
                            break;

                        case MotionEvent.Action.Up:
                            #region Up
                            // PenOnMove is cleared on the Up of any pointer, not only the writing
                            // one.
                            if (ocrBubble != null)
                            {
                                ocrBubble.PenOnMove = false;
                            }

                            if (!m_inkCanvas.EraserMode && !e.PenButtonPressed && !m_inkCanvas.CropMode)
                            {
                                try
                                {
                                    mCanvasGestureDetector.ProcessUp(e);
                                }
                                catch (Exception ex)
                                {
                                    DesktopLogger.WriteLine("Exception in canvas gesture detector process up", ex);
                                }
                            }

                            // Only the writing pointer's Up finishes the stroke, frees the role
                            // and may restart conversion.
                            if (e.PointerID == m_writingPointerId)
                            {
                                mPenTipIsDown = false;

                                //    FIRST STEP:
                                //what state are we in?
                                bool cropMode = m_inkCanvas.CropMode;

                                // cropMode is captured before processUp runs, so the check below
                                // reflects the mode the stroke was drawn in rather than the mode
                                // after the canvas handles the Up.
                                m_inkCanvas.processUp(e);

                                if (cropMode)// cropMode just ended so switch back to top bar
                                {
                                    // PostMessage queues the message to m_hWnd and returns without
                                    // waiting for it to be handled.
                                    Native.PostMessage(m_hWnd, 1126, System.IntPtr.Zero, System.IntPtr.Zero);
                                }
                                // Resets to the sentinel so the next Down from any pointer can
                                // take the writing role.
                                m_writingPointerId = uint.MaxValue;

                                if (e.InputSource == MotionEvent.SourceType.Pen) // Auto conversion only for Pen
                                {                                    
                                    // The countdown restarts only when auto-conversion is on and
                                    // the settings menu has not frozen the indicators. A touch Up
                                    // never reaches this, so after a touch stroke the timer stays
                                    // stopped from the start of the handler.
                                    if (enableStrokeAutoConversion && _freezeIndicatorOnSettingsMenu == false)
                                    {
                                        TimerManager.RefreshTimer(finalTextConvertTimer);
                                    }                                    
                                }                                
                            }
                            #endregion
                            break;

                        default:
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                resetAll();
                ResetOCRBubble(true);
                DesktopLogger.WriteLine("On Touch Handler: ", ex);
            }
        }

        /// <summary>
        /// Hover changes drive the two timers. Leaving hover stops auto-conversion; going out of
        /// range restarts the indicator hide timer and conversion; entering hover stops both and
        /// decides which indicators show. Actions not listed in the switch do nothing.
        /// </summary>
        private void OnHoverHandler(MotionEvent.Action action)
        {
            switch (action)
            {
                case MotionEvent.Action.HoverExit:
                    #region Hover ends
                    // stop stroke-to-text timer
                    TimerManager.StopTimer(finalTextConvertTimer);
                    #endregion
                    break;
                case MotionEvent.Action.OutOfRange:
                    #region Pen Out of Range
                    // While indicators are frozen for the settings menu, going out of range leaves
                    // both timers as they are.
                    if (_freezeIndicatorOnSettingsMenu == false)
                    {
                        //we timerRefresh it and not timer_Stop it, as we want deskew/rebinarize/cleartips to be hidden/not shown
                        TimerManager.RefreshTimer(mIndicatorHideTimer);

                        if (enableStrokeAutoConversion)
                        {
                            TimerManager.RefreshTimer(finalTextConvertTimer);
                        }

                        DesktopLogger.WriteLine("HoverLeave- Pen out of range");

                    }
                    #endregion
                    break;

                case MotionEvent.Action.HoverEnter:
                    #region Hover Begins
                    // here we are just making sure no indicators are showing
                    // when the pen enters hover mode, before the user can draw
                    TimerManager.StopTimer(mIndicatorHideTimer);                    

                    if (enableStrokeAutoConversion)
                    {
                        TimerManager.StopTimer(finalTextConvertTimer);
                    }
                   

                    // peneventlib_hover_inrange is set here and no branch of this method clears
                    // it.
                    peneventlib_hover_inrange = true;
                    DesktopLogger.WriteLine("HoverEnter- Pen in range");

                    // if the edit bubble or about window is visible
                    // we do not want to show writable boxes when the pen goes in range as
                    // it is very distracting
                    if (_isEditBubbleVisible || IsAboutWindowShown())
                    {
                        // With the edit bubble or the about window shown, the indicators are
                        // hidden and the case ends early, skipping the empty-page check below.
                        SIndicatorHidden("");
                        break;
                    }

                    // On an empty page every indicator is shown inactive; with ink on the page the
                    // indicators are left as they are.
                    if (m_pageController.IsPageEmpty())
                    {
                        SIndicatorAllInactiveVisible(MainWindow.RebuildAction.Unknown);
                    }
                    #endregion                        
                    break;
            }
        }

       

        #region delegate    

        /// <summary>
        /// Each recognized chunk of text restarts the auto-conversion countdown, so conversion
        /// keeps being pushed back while recognition produces text, unless auto-conversion is off
        /// or the settings menu has frozen the indicators.
        /// </summary>
        private void m_pageController_OnNewTextRecognized()
        {
            //this gets called when ocrbubble has text to put in tray

            if (enableStrokeAutoConversion && _freezeIndicatorOnSettingsMenu == false)
            {
                TimerManager.RefreshTimer(finalTextConvertTimer);
            }
        }

        /// <summary>
        /// Under timer-delayed disambiguation with a stroke hold state other than None, a real
        /// gesture is held rather than run; in any other mode or hold state it is handled at once.
        /// A packet of type None in the delayed mode is neither held nor handled.
        /// </summary>
        private void m_pageController_OnNewCommandRecognized(InkGesturePacket packet)
        {
            if (this.mCommandGestureDisambiguationMode == CommandGestureDisambiguationMode.TimerDelayed && this.mStrokeHoldState != StrokeHoldState.None)
            {
                if (packet.GestureType != GestureType.None)
                {
                    // check whether the stroke currently being built belongs to the gesture
                    bool isCurrentStrokeInGesture = false;
                    // Packet strokes are matched by id against the stroke the builder is currently
                    // collecting. For example, if the packet contains the stroke still under the
                    // pen, that stroke's input mode changes so it is not treated as ink.
                    foreach (StrokeNode stroke in packet.StrokeCollection)
                    {
                        if (stroke.GetID() == m_strokeBuilder.GetCurrentPointsAsStroke(false).GetID())
                        {
                            isCurrentStrokeInGesture = true;
                            break;
                        }
                    }
                    if (isCurrentStrokeInGesture)
                    {
                        // The stroke in progress is no longer ink. Its held points were already
                        // sent as the gesture (onStrokeHold), which runs at hold completion, so the
                        // finished stroke is not sent as a gesture again.
                        m_strokeBuilder.InputMode = InputMode.InkConvertedToCommand;
                    }

                    // delay processing since some gestures may later be identified as strokes with
                    // hold to insert text
                    this.mPendingCommandGesture = packet;
                    // align the layout with the strokes
                    this.m_inkCanvas.NotifyStrokesAreInterpretedAsCommand(packet.StrokeCollection, packet.GestureType);
                    // Returning here skips the immediate HandleCommand call used in the other
                    // modes.
                    return;
                }
                m_strokeBuilder.GetCurrentPointsAsStroke(false);
            }
            else
            {
                HandleCommand(packet);
                return;
            }

        }

        /// <summary>
        /// Called when a held gesture is abandoned. The empty-page check runs first, even for a
        /// null packet, so the OCR bubble is reset whenever the page has no content; after that the
        /// gesture's strokes, if any, are removed from the canvas.
        /// </summary>
        private void HandleCommandCanceled(InkGesturePacket packet)
        {
            if (m_pageController.IsPageEmpty())
            {
                ResetOCRBubble(true);
            }
            if (packet == null)
            {
                return;
            }
            List<StrokeNode> strokeCollection = packet.StrokeCollection;
            if (strokeCollection == null || strokeCollection.Count <= 0)
            {
                return;
            }
            // The list is sized to the stroke count up front; each StrokeNode is added as a Node
            // so NodeRemoved can take the whole list.
            List<Node> nodes = new List<Node>(strokeCollection.Count);
            foreach (StrokeNode current in strokeCollection)
            {
                nodes.Add(current);
            }
            this.m_inkCanvas.NodeRemoved(nodes);
        }
                                                                                        
#endregion

        /// <summary>
        /// Runs a recognized command. Null packets, packets without strokes and gestures of type
        /// None are ignored. The gesture's strokes are removed from the canvas first. With ink on
        /// the page, any gesture other than Return and Tab goes to the page controller; otherwise
        /// it becomes simulated input for the target window, after which the finally block resets
        /// state.
        /// </summary>
        private void HandleCommand(InkGesturePacket packet)
        {
            if (packet == null)
            {
                return;
            }
            List<StrokeNode> strokeCollection = packet.StrokeCollection;
            if (strokeCollection == null || strokeCollection.Count <= 0)
            {
                return;
            }
            if (packet.GestureType == GestureType.None)
            {
                return;
            }
            List<Node> nodes = new List<Node>();
            foreach (StrokeNode current in strokeCollection)
            {
                nodes.Add(current);
            }
            if (this.m_inkCanvas != null)
            {
                this.m_inkCanvas.NodeRemoved(nodes);
            }

            // mCurrentGesture is a parameter used across all gestures as a means of keeping track
            // of the type of gesture currently being processed.  We are currently in a newRecognizer
            // event for a gesture so we set mCurrentGesture to that gesture type so all code which needs
            // to know the gesture it is working with can check it and find out.
            this.mCurrentGesture = packet.GestureType;
            
            // For example, a strikethrough over ink is passed to ProcessGesture, while a Return
            // over ink skips it and reaches the Return branch below, which sends the ink first.
            if (!m_pageController.IsPageEmpty() && packet.GestureType != GestureType.Return && packet.GestureType != GestureType.Tab)
            {
                m_pageController.ProcessGesture(packet);
            }
            else
            {
                // With onion skin enabled the method returns before the try, so the finally block
                // with resetAll does not run for this command.
                if (isOnionSkinEnabled())
                {
                    return;
                }

                try
                {
                    DesktopLogger.WriteLine("new command recognized");

                    // re-initialize flag to assure that
                    // OnNewChunkConverted will send contents to recipient (Non-Speech Recognition)
                    mSendText = false;
                    // Strikethroughs act only when the gesture is a single stroke; its bounds give
                    // the horizontal span and its center of gravity gives the height. An average Y
                    // of 0 skips sending the key.
                    if (mCurrentGesture == GestureType.Strikethrough
                        || mCurrentGesture == GestureType.DoubleStrikethrough)
                    {
                                                
                        /// simulate back space command
                        if (strokeCollection.Count == 1)
                        {
                            BoundingRegion rect = strokeCollection[0].GetBoundingRegion();
                            double avgY = strokeCollection[0].GetStroke().getCOG().Y;

                            if (GestureType.DoubleStrikethrough == mCurrentGesture)
                            {
                                DesktopLogger.WriteLine("strikethrough to RIGHT found: bounds = " + rect + ", avgy = " + avgY);
                            }
                            else
                            {
                                DesktopLogger.WriteLine("strikethrough to LEFT found: bounds = " + rect + ", avgy = " + avgY);
                            }

                            //calculate coordinates
                            if (avgY != 0)
                            {

                                // The flag stays false when no target window is known; otherwise
                                // it is true when any of the tested window properties holds, with
                                // the universal-app case excluded when the mail-app property is
                                // also set.
                                bool bIsNoAccessibilityApp = false;
                                if (_targetWindow != null)
                                {
                                    bIsNoAccessibilityApp = (_targetWindow.IsBrowser || _targetWindow.IsMetroApp || ((_targetWindow.IsUniversalApp) && !_targetWindow.IsWin10MailApp) || _targetWindow.IsWordpad || _targetWindow.IsReachItApp);
                                }

                                // A Back key is sent across the stroke's horizontal span at its
                                // average height.
                                MouseTouchHelper.sendTextToMouseRect(rect.getLeft(), rect.getRight(), avgY, System.Windows.Forms.Keys.Back, bIsNoAccessibilityApp);
                                LogMetrics_InsertGesture(Metrics.GestureType.Backspace);
                            }
                        }

                    }                   
                    else if (mCurrentGesture == GestureType.SelectionStroke)
                    {
                        // Selection needs a single stroke, no drawing mode and no visible edit
                        // bubble. y is the vertical midpoint of the bounds: top 100 and bottom 140
                        // give 100 + 40 / 2 = 120.
                        if (!m_isDrawing && strokeCollection.Count == 1 && !_isEditBubbleVisible)
                        {
                            DesktopLogger.WriteLine("lasso found");
                          
                            //calculate coordinates
                            BoundingRegion rect = strokeCollection[0].GetBoundingRegion();
                            double left = rect.getLeft();
                            double right = rect.getRight();
                            double y = rect.getTop() + (rect.getBottom() - rect.getTop()) / 2;

                            SetupEditBubble(rect, mCurrentGesture);
                            // isNeedToBuildEditBubble true keeps the finally block from dismissing
                            // the OCR and edit bubbles after this command.
                            isNeedToBuildEditBubble = true;
                            
                            bool bIsNoAccessibilityApp = false;
                            if (_targetWindow != null)
                            {
                                bIsNoAccessibilityApp = (_targetWindow.IsBrowser || _targetWindow.IsMetroApp || ((_targetWindow.IsUniversalApp) && !_targetWindow.IsWin10MailApp) || _targetWindow.IsWordpad || _targetWindow.IsReachItApp);
                            }

                            MouseTouchHelper.Select(left, right, y, bIsNoAccessibilityApp);
                            LogMetrics_InsertGesture(Metrics.GestureType.Selection);
                        }

                    }                   
                    else if (mCurrentGesture == GestureType.Space)
                    {
                        // Space needs a single stroke and no drawing mode, and uses the stroke's
                        // insertion point; a zero x or y skips sending the key.
                        if (!m_isDrawing && strokeCollection.Count == 1)
                        {
                            DesktopLogger.WriteLine("vertical line found");
                            BoundingRegion rect = strokeCollection[0].GetBoundingRegion();

                            double x = strokeCollection[0].GetStroke().getInsertionPoint().X;
                            double y = strokeCollection[0].GetStroke().getInsertionPoint().Y;

                            //calculate coordinates
                            if (x != 0 && y != 0)
                            {
                                MouseTouchHelper.sendTextToMousePosition(Util.intConvert(x), Util.intConvert(y), System.Windows.Forms.Keys.Space);
                                LogMetrics_InsertGesture(Metrics.GestureType.Space);
                            }
                        }

                    }                  
                    else if (mCurrentGesture == GestureType.BigX)
                    {
                        DesktopLogger.WriteLine("big X found");
                        mCurrentGesture = GestureType.None; //we don't want gesture info passed to delete all
                        // The current language and the active app decide which character is passed
                        // to DeleteAll.
                        if (InitWASettings.IsCurrentLanguageSpanish() && IsActiveAppNotepadOrWordpad())
                        {
                            MouseTouchHelper.DeleteAll('e');
                        }
                        else
                        {
                            MouseTouchHelper.DeleteAll('a');
                        }

                        LogMetrics_InsertGesture(Metrics.GestureType.BigX);
                    }

                    else if (mCurrentGesture == GestureType.Return)
                    {
                        // A Return can arrive here with ink on the page because Return is kept
                        // away from ProcessGesture. mSendText and _textCommandIsGesture are then
                        // set so the ink is output: in drawing mode as an image command followed
                        // by an Enter key, otherwise as a text command of type Return_Word. On an
                        // empty page only Enter is sent.
                        if (!m_pageController.IsPageEmpty())
                        {
                            DesktopLogger.WriteLine("return found over ink");
                            mSendText = true;
                            _textCommandIsGesture = true;
                            if (m_isDrawing)
                            {
                                ocrBubble_ImageCommand(Metrics.InsertTextType.Return);
                                ActionControl.SendEnter();
                            }
                            else
                            {
                                ocrBubble_TextCommand(Metrics.InsertTextType.Return_Word);
                            }
                        }
                        else
                        {
                            DesktopLogger.WriteLine("return found");
                            ActionControl.SendEnter();
                            LogMetrics_InsertGesture(Metrics.GestureType.Enter);
                        }
                    }

                    else if (mCurrentGesture == GestureType.ChevronDown)
                    {
                        if (!m_isDrawing && strokeCollection.Count == 1 && !_isEditBubbleVisible)
                        {
                            DesktopLogger.WriteLine("Chevron down found");

                            BoundingRegion rect = strokeCollection[0].GetBoundingRegion();
                            // The click lands on the horizontal center of the bottom edge: left
                            // 200 and right 260 give clickX = 200 + 60 / 2 = 230, and clickY is
                            // the bottom.
                            double clickX = rect.getLeft() + (rect.getRight() - rect.getLeft()) / 2;
                            double clickY = rect.getBottom();
                            // A zero coordinate on either axis skips the click and the edit bubble
                            // setup.
                            if (clickX != 0 && clickY != 0)
                            {

                                SetupEditBubble(rect, mCurrentGesture);
                                isNeedToBuildEditBubble = true;
                                MouseTouchHelper.simulateMouseLeftClick(Util.intConvert(clickX), Util.intConvert(clickY));
                                LogMetrics_InsertGesture(Metrics.GestureType.LeftClick);
                            }
                        }
                    }

                    else if (mCurrentGesture == GestureType.ChevronUp)
                    {
                        if (!m_isDrawing && strokeCollection.Count == 1 && !_isEditBubbleVisible)
                        {
                            DesktopLogger.WriteLine("Chevron up found");

                            BoundingRegion rect = strokeCollection[0].GetBoundingRegion();
                            // Same center calculation as chevron down, but the click is on the top
                            // edge of the bounds.
                            double clickX = rect.getLeft() + (rect.getRight() - rect.getLeft()) / 2;
                            double clickY = rect.getTop();
                            if (clickX != 0 && clickY != 0)
                            {

                                SetupEditBubble(rect, mCurrentGesture);
                                isNeedToBuildEditBubble = true;
                                MouseTouchHelper.simulateMouseLeftClick(Util.intConvert(clickX), Util.intConvert(clickY));
                                LogMetrics_InsertGesture(Metrics.GestureType.LeftClick);
                            }
                        }
                    }
                    else if (mCurrentGesture == GestureType.Tab)
                    {
                        // Tab follows the same pattern as Return: over ink the ink is output
                        // first, on an empty page only the Tab key is sent.
                        if (!m_pageController.IsPageEmpty())
                        {
                            DesktopLogger.WriteLine("Tab found over ink");
                            mSendText = true;
                            _textCommandIsGesture = true;
                            if (m_isDrawing)
                            {
                                ocrBubble_ImageCommand(Metrics.InsertTextType.Return);
                                ActionControl.SendTab();

                            }
                            else
                            {
                                ocrBubble_TextCommand(Metrics.InsertTextType.Tab_Word);
                            }
                        }
                        else
                        {
                            DesktopLogger.WriteLine("Tab found");
                            LogMetrics_InsertGesture(Metrics.GestureType.Tab);
                            ActionControl.SendTab();
                        }
                    }
                    else if (mCurrentGesture == GestureType.Backspace)
                    {
                        // The Backspace gesture sends a key only outside drawing mode.
                        if (!m_isDrawing)
                        {
                            DesktopLogger.WriteLine("Backspace found");
                            ActionControl.SendBackspace();
                            LogMetrics_InsertGesture(Metrics.GestureType.BackspaceFromGesture);

                        }
                    }

                    DesktopLogger.WriteLine("Calling resetAll() from onNewCommandRecognized");
                    // The canvas is hidden after the command unless the edit bubble is visible, in
                    // which case the canvas stays shown with it.
                    if (m_inkCanvas != null)
                    {
                        if (_editBubble == null || _editBubble.Visibility != System.Windows.Visibility.Visible)
                        {
                            m_inkCanvas.Visibility = System.Windows.Visibility.Hidden;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the simulated input are logged here, and the finally block
                    // still runs.
                    DesktopLogger.WriteLine("_OnNewCommandRecognized exception handler", ex);
                }
                finally
                {
#region Change for edit bubble eraser common actions
                    // _editBubbleJustDestroyed is set when the edit bubble is visible as the
                    // command ends; PushOCRWordToTypeset reads it to keep the canvas visible and
                    // show a single indicator.
                    if ((_editBubble != null) && (_editBubble.Visibility == System.Windows.Visibility.Visible))
                    {
                        _editBubbleJustDestroyed = true;
                    }
#endregion

                    // resetAll runs on every path out of the try, including after an exception.
                    resetAll();

                    // if we did have an OCR bubble prior to processing the command,
                    // and no new OCR bubble was needed, dismiss the old OCR bubble
                    if (!isNeedToBuildEditBubble && m_pageController.IsPageEmpty())
                    {
                        // The bubbles are dismissed only when the page is empty and this command
                        // did not ask for an edit bubble.
                        ResetOCRBubbleAndEditBubble("HandleCommand, finally");
                    }
                }
            }
        }

        /// <summary>
        /// Outputs the page's recognized ink. It sorts the page nodes into strokes and text lines,
        /// rebuilds textStr from them, and outputs it only when mSendText is set; for automatic
        /// stroke-to-text conversion it first renders the ink as an image onto the clipboard and
        /// restores the clipboard after output. resetAll runs at the end on every path, including
        /// the early return when there are no strokes. numWords is only passed to metrics logging.
        /// </summary>
        private async void PushOCRWordToTypeset(int numWords, Metrics.InsertType insertReason,
            Metrics.InsertTextType finalChar = Metrics.InsertTextType.Return)
        {
            DesktopLogger.WriteLine("\tmSendText flag is " + mSendText + " and reason is " + insertReason);

            // Canvas visibility is set before anything else: shown when the edit bubble was just
            // destroyed, hidden otherwise.
            if (m_inkCanvas != null)
            {
                if (_editBubbleJustDestroyed)
                {
                    m_inkCanvas.Visibility = Visibility.Visible;
                }
                else
                {
                    m_inkCanvas.Visibility = Visibility.Hidden;
                }
            }

            try
            {
                if (enableStrokeAutoConversion)
                {
                    // The countdown is stopped so it cannot start another conversion while this
                    // one runs.
                    TimerManager.StopTimer(finalTextConvertTimer);
                }

                //split nodes by ink vs text
                List<Node> allNodesInPage = m_pageController.GetAllNodes();
                List<StrokeNode> strokeNodescollection = new List<StrokeNode>();
                List<TextLine> textNodeCollection = new List<TextLine>();
                // Nodes that are neither a StrokeNode nor a TextLine are left out of both lists.
                foreach (Node node in allNodesInPage)
                {
                    if (node is StrokeNode)
                    {
                        strokeNodescollection.Add((StrokeNode)node);
                    }
                    else if (node is TextLine)
                    {
                        textNodeCollection.Add((TextLine)node);
                    }
                }

                DesktopLogger.WriteLine("strokeNodescollection has " + strokeNodescollection.Count + " items.");

                // With no strokes nothing is output, and the finally block still calls resetAll.
                if (strokeNodescollection.Count == 0)
                {
                    DesktopLogger.WriteLine("Calling resetAll() from PushOCRWordToTypeset");
                    if (_editBubbleJustDestroyed)
                    {
                        SIndicatorSingleVisible(RebuildAction.Unknown);
                    }
                    return;
                }

                // With more than one text line, each line's result is appended with a trailing
                // space, even when the result is empty: lines giving "ab", "" and "cd" build "ab
                // cd ". With zero or one text line, the result of all page nodes is used instead.
                if (textNodeCollection.Count > 1)
                {
                    StringBuilder sb = new StringBuilder();

                    //re-construct text
                    foreach (var textNode in textNodeCollection)
                    {
                        string tempResult = GetRecognitionResult(textNode.GetChildren());
                        if (!string.IsNullOrEmpty(tempResult))
                        {
                            sb.Append(tempResult);
                        }
                        sb.Append(" ");
                    }
                    textStr = sb.ToString();
                }
                else
                {
                    textStr = GetRecognitionResult(m_pageController.GetAllNodes());
                }

                DesktopLogger.WriteLine("new TEXT recognized: " + textStr);

                // Without mSendText the text is only logged and kept in textStr.
                if (mSendText)
                {

                    if (insertReason == Metrics.InsertType.AutostrokeToTextConversion)
                    {
                        #region New OCR Image Insertion

                        // size is the ink's bounding size and sets the bitmap dimensions. The
                        // bitmap DPI is the system DPI divided by the system scale factor, for
                        // example 144 / 1.5 = 96.
                        System.Windows.Size size = ClipboardFormatter.GetInkStrokeBoundingRegion(strokeNodescollection);

                        // When a window with this title exists, SendMessage waits until it has
                        // handled the message, which carries the ink width in lParam; the cast
                        // truncates, so a width of 123.7 is sent as 123.
                        IntPtr hwndTutorialWin = Native.FindWindow(null, "TutorialWindow");
                        IntPtr wpam = IntPtr.Zero;
                        IntPtr lpam = new IntPtr((int)size.Width);

                        if (hwndTutorialWin != IntPtr.Zero)
                            Native.SendMessage(hwndTutorialWin, 1098, wpam, lpam);

                        /// render widht and height needs to be bigger to fit the whole canvas
                        /// if the widht and hieight is weird, e.g. of 1 line stroke, this will cause an exception
                        /// in the final call to CopyImageToClipboard
                        if ((size.Width > 0) && (size.Height > 0))
                        {
                            //this is a 32bit per-pixel color                                
                            RenderTargetBitmap bitmap = new RenderTargetBitmap(
                                        Convert.ToInt32(size.Width), Convert.ToInt32(size.Height),
                                        ScalingHelper.getInstance().SystemXDPI / ScalingHelper.getInstance().SystemWideDPIScaleFactor,
                                        ScalingHelper.getInstance().SystemYDPI / ScalingHelper.getInstance().SystemWideDPIScaleFactor,
                                        PixelFormats.Pbgra32);

                            // Only children whose type is exactly WAVisualHost are drawn. Each one
                            // is measured and arranged to the ink size, then painted through a
                            // VisualBrush into a rectangle of that size at the origin, and the
                            // result is rendered onto the same bitmap, so several hosts are
                            // layered into one image.
                            foreach (UIElement uiElement in m_inkCanvas.Children)
                            {
                                if (uiElement.GetType() == typeof(WAVisualHost))
                                {
                                    uiElement.Measure(size);
                                    uiElement.Arrange(new Rect(size));

                                    DrawingVisual dv = new DrawingVisual();
                                    using (DrawingContext dc = dv.RenderOpen())
                                    {
                                        VisualBrush vbViualFit = new VisualBrush(uiElement);
                                        dc.DrawRectangle(vbViualFit, null, new Rect(new System.Windows.Point(), size));
                                    }// end using drawing context
                                    bitmap.Render(dv);
                                }
                            }//end foreach childimage loop on the canvas children  

                            // The user's clipboard is kept and comes back after the paste.
                            saveClipboardData();
                            // The bitmap is placed on the clipboard before outputResult runs, and
                            // RestoreClipboardAfterPaste runs after it, only for this insert
                            // reason.
                            ClipboardFormatter.CopyImageToClipboard(bitmap);
                        }
                        else
                        {
                            // This exception is caught below, so nothing is output for a
                            // zero-sized ink area and resetAll still runs.
                            throw new Exception("size must be non-null and > 0.0 to render ink strokes!");
                        }
                        #endregion
                    }

                    DesktopLogger.WriteLine("calling output result.");
                    // finalChar defaults to Return when the caller gives none.
                    outputResult(insertReason, finalChar); // send OCR results
                    if (insertReason == Metrics.InsertType.AutostrokeToTextConversion)
                    {
                        RestoreClipboardAfterPaste();
                    }


                    #region changes for Logging
                    // Metrics record the insert reason, the word count and the bubble status.
                    LogMetrics_InsertInkStrokes(insertReason, numWords, BubbleStatus);
#endregion
                    // After output a single indicator is shown again.
                    SIndicatorSingleVisible(RebuildAction.Unknown); 

                }             

            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Exception from within PushOCRWordToTypeset: ", ex);
            }
            finally
            {

                DesktopLogger.WriteLine("Calling resetAll() from PushOCRWordToTypeset after sending converted text");
                // resetAll runs after every path, including the no-stroke return and any caught
                // exception.
                resetAll();
            }
        }
    }
}
