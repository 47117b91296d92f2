/*
 * Turns a stream of per-pointer down, move and up events into tap, hold and stroke-hold events.
 * Callers send ProcessDown first, then any number of ProcessMove calls, then ProcessUp for each
 * pointer ID. Moves and ups for an ID with no recorded down are ignored. Dictionaries keyed by
 * pointer ID hold the down, up, previous and current events, the path length so far, a hold state
 * and a DispatcherTimer. The timer's tick moves a pointer into a hold, and later moves or the up
 * cancel or complete it. On each up, checkForTaps judges the whole contact by its duration and
 * movement and links it to the previous tap to count taps; once every pointer is up, all
 * per-pointer data is cleared.
 */
using com.evritra.rallazo.pil.model;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace com.evritra.rallazo.pil.gesture
{
    public class MotionGestureDetector
    {
        /// <summary>
        /// Pairs a value with a time. The one-argument constructor stamps DateTime.Now, so
        /// durations measure when the detector processed an event, not a time carried by the event.
        /// </summary>
        private class Timestamped<T>
        {
            public T Value;
            public DateTime Timestamp;

            public Timestamped(T value)
            {
                Value = value;
                Timestamp = DateTime.Now;
            }

            public Timestamped(T value, DateTime timestamp)
            {
                Value = value;
                Timestamp = timestamp;
            }
        }

        /// <summary>
        /// A flags set that selects which events are raised. SingleTap, DoubleTap and TAP_GESTURE
        /// share Tap's bit, so HasFlag on any of them tests the same gesture.
        /// </summary>
        [Flags]
        public enum GestureType 
        { 
            None        = 0, 
            Tap         = 1 << 0, 
            Hold        = 1 << 1,
            StrokeHold  = 1 << 2,
            All         = Tap | Hold | StrokeHold,
            // Names WRITEit uses: a single or double tap is one onTap with its TapCount.
            SingleTap   = Tap,
            DoubleTap   = Tap,
            TAP_GESTURE = Tap
        };

        /// <summary>
        /// Per-pointer hold machine. The timer tick moves Initial to HoldingWithoutStroking and
        /// Stroking to HoldingAfterStroke. Enough movement sends either holding state back to
        /// Stroking, and ProcessUp resets the pointer to Initial.
        /// </summary>
        private enum HoldState { Initial, HoldingWithoutStroking, Stroking, HoldingAfterStroke };

        /// <summary>
        /// Clone of each pointer's down event. An ID is removed only when every pointer is up, so
        /// down count minus up count is the number of pointers still touching.
        /// </summary>
        private Dictionary<uint, Timestamped<MotionEvent>> m_downMotionEvent;
        /// <summary>
        /// Up events of pointers that have lifted. ProcessDown removes a pointer's entry, so a
        /// pointer that touches again counts as touching.
        /// </summary>
        private Dictionary<uint, Timestamped<MotionEvent>> m_upMotionEvent;

        /// <summary>
        /// Event that the next move measures its step from. It is replaced by the current event at
        /// the end of each ProcessMove.
        /// </summary>
        private Dictionary<uint, Timestamped<MotionEvent>> m_previousMotionEvent;
        private Dictionary<uint, Timestamped<MotionEvent>> m_currentMotionEvent;
        /// <summary>
        /// Where each pointer's hold started. The timer tick sets it, and a cancel removes it. Hold
        /// events are raised with this event, not the latest one.
        /// </summary>
        private Dictionary<uint, Timestamped<MotionEvent>> m_holdMotionEvent;
        /// <summary>
        /// Path length travelled since down, as a sum of the straight-line steps between events, so
        /// a back-and-forth wiggle adds up even if the pointer ends where it began.
        /// </summary>
        private Dictionary<uint, double> m_cumulativeMovement;

        /// <summary>
        /// The last tap that passed the time and movement checks, stamped with its up time. Taps
        /// that fail return before it is replaced.
        /// </summary>
        private Timestamped<TapData> m_previousTapData = null;

        private double mTapThresholdMilliseconds;
        private double mMultiTapThresholdMilliseconds;
        private double mStrokeHoldThresholdMilliseconds;
        private double mHoldThresholdMilliseconds;
        /// <summary>
        /// Squared distance below which a pointer counts as still, which lets the hold timer run.
        /// </summary>
        private double mNoMotionDistanceSquaredThresh;
        /// <summary>
        /// Squared distance beyond which movement counts as a stroke. checkForTaps also compares
        /// the squared path length against it.
        /// </summary>
        private double mYesMotionDistanceSquaredThresh;
        private double mMultiTapMovementThreshold;

        // Hold state holds hold state and timer for each pointer ID.
        //
        private Dictionary<uint, DispatcherTimer> mHoldTimer;
        private Dictionary<uint, HoldState> mHoldState;


        public event EventHandler<TapData> onTap;
        public event EventHandler<MotionEvent> onHold;
        public event EventHandler<MotionEvent> onHoldCompleted;
        public event EventHandler<MotionEvent> onHoldCanceled;
        public event EventHandler<MotionEvent> onStrokeHold;
        public event EventHandler<MotionEvent> onStrokeHoldCanceled;
        public event EventHandler<MotionEvent> onStrokeHoldCompleted;

        /// <summary>
        /// Gates only which events are raised. State changes and timers run the same whatever flags
        /// are set.
        /// </summary>
        public GestureType EnabledGestures;

        public MotionGestureDetector()
        {
            m_downMotionEvent = new Dictionary<uint, Timestamped<MotionEvent>>();
            m_upMotionEvent = new Dictionary<uint, Timestamped<MotionEvent>>();

            m_previousMotionEvent = new Dictionary<uint, Timestamped<MotionEvent>>();
            m_currentMotionEvent = new Dictionary<uint, Timestamped<MotionEvent>>();
            m_holdMotionEvent = new Dictionary<uint, Timestamped<MotionEvent>>();
            m_cumulativeMovement = new Dictionary<uint, double>();

            mHoldState = new Dictionary<uint, HoldState>();
            mHoldTimer = new Dictionary<uint, DispatcherTimer>();

            Settings settings = Settings.GetInstance();
            // The singleton's event keeps a reference to this detector while the subscription
            // stands.
            settings.OnSettingChanged += new OnSettingChangedDelegate(settings_OnSettingChanged);

            mHoldThresholdMilliseconds = settings.HoldTimerThresholdMilliseconds;
            mTapThresholdMilliseconds = settings.TapTimerThresholdMilliseconds;
            mMultiTapThresholdMilliseconds = settings.MultiTapTimerThresholdMilliseconds;
            mStrokeHoldThresholdMilliseconds = settings.StrokeHoldTimerThresholdMilliseconds;
            mNoMotionDistanceSquaredThresh = settings.StrokeHoldDistanceSquaredThreshold;
            mYesMotionDistanceSquaredThresh = settings.StrokeHoldStrokeLengthSquaredMinimum;
            mMultiTapMovementThreshold = settings.MultiTapMovementThreshold;
            EnabledGestures = GestureType.All;
        }

        /// <summary>
        /// Copies the named setting into its cached field. Names that match no branch are ignored.
        /// For the two timer settings it also updates live timers, so a running countdown picks up
        /// the new length.
        /// </summary>
        void settings_OnSettingChanged(string settingname)
        {
            Settings settings = Settings.GetInstance();
            if (settingname == "TapTimerThresholdMilliseconds")
            {
                mTapThresholdMilliseconds = settings.TapTimerThresholdMilliseconds;
            }
            else if (settingname == "MultiTapMovementThreshold")
            {
                mMultiTapMovementThreshold = settings.MultiTapMovementThreshold;
            }
            else if (settingname == "MultiTapTimerThresholdMilliseconds")
            {
                mMultiTapThresholdMilliseconds = settings.MultiTapTimerThresholdMilliseconds;
            }
            else if (settingname == "HoldTimerThresholdMilliseconds")
            {
                mHoldThresholdMilliseconds = settings.HoldTimerThresholdMilliseconds;
                // mHoldState and mHoldTimer gain keys together in ProcessDown and are cleared
                // together, so every timer key has a state. A pointer not yet holding or stroking
                // gets the plain hold interval.
                foreach (uint pid in mHoldTimer.Keys)
                {
                    if (mHoldState[pid] == HoldState.Initial || mHoldState[pid] == HoldState.HoldingWithoutStroking)
                    {
                        mHoldTimer[pid].Interval = TimeSpan.FromMilliseconds(mHoldThresholdMilliseconds);
                    }
                }
            }
            else if (settingname == "StrokeHoldTimerThresholdMilliseconds")
            {
                mStrokeHoldThresholdMilliseconds = settings.StrokeHoldTimerThresholdMilliseconds;
                foreach (DispatcherTimer timer in mHoldTimer.Values)
                {
                    // Pointers in Stroking or either holding state use the stroke-hold interval.
                    foreach (uint pid in mHoldTimer.Keys)
                    {
                        if (mHoldState[pid] != HoldState.Initial && mHoldState[pid] != HoldState.HoldingWithoutStroking)
                        {
                            mHoldTimer[pid].Interval = TimeSpan.FromMilliseconds(mStrokeHoldThresholdMilliseconds);
                        }
                    }
                }
            }
            else if (settingname == "StrokeHoldDistanceSquaredThreshold")
            {
                mNoMotionDistanceSquaredThresh = settings.StrokeHoldDistanceSquaredThreshold;
            }
            else if (settingname == "StrokeHoldStrokeLengthSquaredMinimum")
            {
                mYesMotionDistanceSquaredThresh = settings.StrokeHoldStrokeLengthSquaredMinimum;
            }
        }
    

        /// <summary>
        /// Records the pointer's starting point, resets its path length and hold state, and makes
        /// sure it has a hold timer. The timer is not started here: ProcessMove starts it once the
        /// pointer is reported near its down point.
        /// </summary>
        public void ProcessDown(MotionEvent e)
        {
            m_downMotionEvent[e.PointerID] = new Timestamped<MotionEvent>(e.Clone());
            // A new down for an ID that lifted earlier makes it touching again, which keeps the
            // down/up count comparison right.
            m_upMotionEvent.Remove(e.PointerID);
            m_previousMotionEvent[e.PointerID] = new Timestamped<MotionEvent>(e.Clone());
            m_cumulativeMovement[e.PointerID] = 0.0;
            mHoldState[e.PointerID] = HoldState.Initial;
            // A pointer ID that touches again before all pointers lift reuses its timer and only
            // gets its interval reset.
            if (mHoldTimer.ContainsKey(e.PointerID))
            {
                mHoldTimer[e.PointerID].Interval = TimeSpan.FromMilliseconds(mHoldThresholdMilliseconds);
                return;
            }
            DispatcherTimer t = new DispatcherTimer();
            // The lambda captures the pointer ID, so one tick handler serves every pointer's
            // timer.
            t.Tick += (sender, args) => mHoldTimer_Tick(sender, args, e.PointerID); ;
            t.Interval = TimeSpan.FromMilliseconds(mHoldThresholdMilliseconds);
            mHoldTimer.Add(e.PointerID, t);
        }

        /// <summary>
        /// Adds the step length to the path, then advances the hold machine by state, and finally
        /// makes this event the previous one for the next step.
        /// </summary>
        public void ProcessMove(MotionEvent e)
        {
            // Moves for a pointer with no processed down, such as after a full reset, are dropped.
            if (!m_downMotionEvent.ContainsKey(e.PointerID)
                || !m_previousMotionEvent.ContainsKey(e.PointerID)
                || !m_cumulativeMovement.ContainsKey(e.PointerID)
                || !mHoldState.ContainsKey(e.PointerID)
                || !mHoldTimer.ContainsKey(e.PointerID))
            {
                return;
            }

            m_currentMotionEvent[e.PointerID] = new Timestamped<MotionEvent>(e.Clone());
            m_cumulativeMovement[e.PointerID] += Math.Sqrt(squaredDistance(e, m_previousMotionEvent[e.PointerID].Value));

            switch (mHoldState[e.PointerID])
            {
                case HoldState.Initial:
                    // Measured from the down point. Example: a pointer 3 px right and 4 px down
                    // from where it touched gives 25, which is compared against both squared
                    // thresholds.
                    double distSinceDown = squaredDistance(e, m_downMotionEvent[e.PointerID].Value);
                    // Passing the stroke threshold switches the pointer to Stroking and arms the
                    // longer stroke-hold interval. The timer checks below still use the distance
                    // from down in this same call.
                    if (distSinceDown > mYesMotionDistanceSquaredThresh)
                    {
                        mHoldState[e.PointerID] = HoldState.Stroking;
                        mHoldTimer[e.PointerID].Interval = TimeSpan.FromMilliseconds(mStrokeHoldThresholdMilliseconds);
                    }

                    // The timer runs only while the pointer stays within the still radius of its
                    // down point. At exactly the threshold neither branch applies and the timer
                    // keeps its state.
                    if (mHoldTimer[e.PointerID].IsEnabled
                        && distSinceDown > mNoMotionDistanceSquaredThresh)
                    {
                        mHoldTimer[e.PointerID].Stop();
                    }
                    else if (!mHoldTimer[e.PointerID].IsEnabled
                        && distSinceDown < mNoMotionDistanceSquaredThresh)
                    {
                        mHoldTimer[e.PointerID].Start();
                    }
                    break;
                case HoldState.Stroking:
                    double distSincePrevious = squaredDistance(e, m_previousMotionEvent[e.PointerID].Value);

                    // While stroking, stillness is judged per step. A small step since the
                    // previous event starts the countdown, a larger one stops it.
                    // DispatcherTimer.Start begins a fresh countdown.
                    if (mHoldTimer[e.PointerID].IsEnabled
                        && distSincePrevious > mNoMotionDistanceSquaredThresh)
                    {
                        mHoldTimer[e.PointerID].Stop();
                    }
                    else if (!mHoldTimer[e.PointerID].IsEnabled
                        && distSincePrevious < mNoMotionDistanceSquaredThresh)
                    {
                        mHoldTimer[e.PointerID].Start();
                    }
                    break;
                case HoldState.HoldingWithoutStroking:
                    // Moving past the stroke threshold from the hold point cancels the hold. The
                    // pointer keeps stroking and can reach a stroke-hold later.
                    if (squaredDistance(e, m_holdMotionEvent[e.PointerID].Value) > mYesMotionDistanceSquaredThresh)
                    {
                        mHoldState[e.PointerID] = HoldState.Stroking;
                        if(EnabledGestures.HasFlag(GestureType.Hold))
                        {
                            RaiseEvent(onHoldCanceled, m_holdMotionEvent[e.PointerID].Value);
                        }
                        m_holdMotionEvent.Remove(e.PointerID);
                        mHoldTimer[e.PointerID].Interval = TimeSpan.FromMilliseconds(mStrokeHoldThresholdMilliseconds);
                    }
                    break;
                case HoldState.HoldingAfterStroke:
                    // Leaving the stroke-hold point by more than a bound scaled by the path length
                    // cancels the stroke-hold. The stroke-hold interval stays set.
                    if (Math.Sqrt(squaredDistance(e, m_holdMotionEvent[e.PointerID].Value)) > mYesMotionDistanceSquaredThresh * m_cumulativeMovement[e.PointerID])
                    {
                        mHoldState[e.PointerID] = HoldState.Stroking;
                        if (EnabledGestures.HasFlag(GestureType.StrokeHold))
                        {
                            RaiseEvent(onStrokeHoldCanceled, m_holdMotionEvent[e.PointerID].Value);
                        }
                        m_holdMotionEvent.Remove(e.PointerID);
                    }
                    break;
                default:
                    break;
            }

            // The stored event becomes the previous one, so the next step is measured from here.
            m_previousMotionEvent[e.PointerID] = m_currentMotionEvent[e.PointerID];
        }

        /// <summary>
        /// Stops the pointer's timer, adds the final step, and raises onTap on every up when taps
        /// are enabled, including failed attempts that carry a failure reason. It then completes
        /// any hold in progress and resets the pointer. The last pointer to lift clears all
        /// per-pointer data.
        /// </summary>
        public void ProcessUp(MotionEvent e)
        {
            // Unlike ProcessMove, the previous event is not checked. ProcessDown always sets it
            // together with the down event.
            if (!m_downMotionEvent.ContainsKey(e.PointerID)
                || !m_cumulativeMovement.ContainsKey(e.PointerID)
                || !mHoldState.ContainsKey(e.PointerID)
                || !mHoldTimer.ContainsKey(e.PointerID))
            {
                return;
            }
            m_upMotionEvent[e.PointerID] = new Timestamped<MotionEvent>(e.Clone());
            // Stops the timer first, so no tick can fire for this pointer while it is being
            // resolved.
            mHoldTimer[e.PointerID].Stop();
            m_cumulativeMovement[e.PointerID] += Math.Sqrt(squaredDistance(e, m_previousMotionEvent[e.PointerID].Value));

            if (EnabledGestures.HasFlag(GestureType.Tap))
            {
                TapData taps = checkForTaps(e);
                RaiseEvent(onTap, taps);
            }
            // At most one completion is raised, and only for a hold that is still standing. Holds
            // that a move already canceled raise nothing here.
            if (EnabledGestures.HasFlag(GestureType.Hold) && mHoldState[e.PointerID] == HoldState.HoldingWithoutStroking)
            {
                RaiseEvent(onHoldCompleted, m_holdMotionEvent[e.PointerID].Value);
            }
            else if (EnabledGestures.HasFlag(GestureType.StrokeHold) && mHoldState[e.PointerID] == HoldState.HoldingAfterStroke)
            {
                RaiseEvent(onStrokeHoldCompleted, m_holdMotionEvent[e.PointerID].Value);
            }

            // Puts the timer back on the plain hold interval, ready for the pointer's next down
            // before the full reset.
            mHoldState[e.PointerID] = HoldState.Initial;
            mHoldTimer[e.PointerID].Interval = TimeSpan.FromMilliseconds(mHoldThresholdMilliseconds);

            // If no fingers are touching, reset data.
            if (m_downMotionEvent.Count == m_upMotionEvent.Count)
            {
                // The timers were stopped when each pointer lifted. Clearing mHoldTimer means the
                // next ProcessDown builds a new timer.
                m_downMotionEvent.Clear();
                m_upMotionEvent.Clear();
                m_previousMotionEvent.Clear();
                m_currentMotionEvent.Clear();
                m_cumulativeMovement.Clear();
                m_holdMotionEvent.Clear();
                mHoldState.Clear();
                mHoldTimer.Clear();
            }
        }

        /// <summary>
        /// Treats every pointer of one contact as a single tap. It fails while any pointer is still
        /// down, when the contact lasted too long, or when any pointer moved too far. On success it
        /// sets the pointer count, the centroid, the source and the pen button, then links the tap
        /// to the previous one for a tap count.
        /// </summary>
        private TapData checkForTaps(MotionEvent e)
        {
            TapData tapData = new TapData();
            // Only the last pointer to lift is judged. Earlier lifts return StillTouching without
            // touching the previous tap.
            if (m_downMotionEvent.Count > m_upMotionEvent.Count)
            {
                tapData.FailureReasonTap = TapData.TapFailure.StillTouching;
                return tapData;
            }

            DateTime timestampUpMotionEvent = m_upMotionEvent[e.PointerID].Timestamp;
            DateTime timestampDownMotionEvent = m_downMotionEvent[e.PointerID].Timestamp;

            Dictionary<uint, Timestamped<MotionEvent>> m_upMotionEventRelevant = new Dictionary<uint, Timestamped<MotionEvent>>();
            foreach (uint key in m_upMotionEvent.Keys)
            {
                // Keeps only pointers whose up came after their down.
                if (m_upMotionEvent[key].Timestamp >= m_downMotionEvent[key].Timestamp)
                    m_upMotionEventRelevant[key] = m_upMotionEvent[key];
            }

            Dictionary<uint, Timestamped<MotionEvent>> m_downMotionEventRelevant = new Dictionary<uint, Timestamped<MotionEvent>>();
            foreach (uint key in m_upMotionEventRelevant.Keys)
            {
                m_downMotionEventRelevant[key] = m_downMotionEvent[key];
            }

            // The duration runs from the first pointer's down to this up. Example: downs at 0 and
            // 40 ms and the last up at 180 ms give 180 ms, which is compared with the tap
            // threshold.
            DateTime earliestDownTime = m_downMotionEventRelevant.Values.OrderBy(x => x.Timestamp).First().Timestamp;
            double totalElapsedMillimiliseconds = (timestampUpMotionEvent - earliestDownTime).TotalMilliseconds;

            // While a debugger is attached the duration limit is not applied.
            if (!Debugger.IsAttached && totalElapsedMillimiliseconds > mTapThresholdMilliseconds)
            {
                tapData.FailureReasonTap = TapData.TapFailure.Time;
                return tapData;
            }

            foreach (uint key in m_downMotionEventRelevant.Keys)
            {
                // Each pointer's path length is squared before comparison. Example: 3 px of travel
                // gives 9 against the stroke threshold. Any one pointer over the limit fails the
                // whole tap.
                double distanceSq = m_cumulativeMovement[key] * m_cumulativeMovement[key];
                if (distanceSq > mYesMotionDistanceSquaredThresh)
                {
                    tapData.FailureReasonTap = TapData.TapFailure.Movement;
                    return tapData;
                }
                else
                    tapData.FailureReasonTap = TapData.TapFailure.Success;
            }

            // The number of pointers in the contact, such as 2 for a two-finger tap.
            tapData.TapDegree = m_downMotionEventRelevant.Count;
            // The tap location is the mean of the pointers' up positions.
            tapData.Location = new Point(
                m_upMotionEventRelevant.Values.Average(x => x.Value.X),
                m_upMotionEventRelevant.Values.Average(x => x.Value.Y)
                );
            // If anything sourced from a finger, pure, then call it a finger tap.
            // If no fingers sourced it, but anything sourced from pen, call it a pen tap.
            // This way, the only way to get a Touch tap is all touches are touch. No drift!
            tapData.SourceType = MotionEvent.SourceType.Pen;
            // Any finger among the pointers makes the tap a finger tap. Otherwise the source comes
            // from the non-finger pointers.
            // The pen button counts as pressed when it was pressed on every pointer.
            tapData.PenButtonPressed = true;
            foreach (uint pid in m_downMotionEventRelevant.Keys)
            {
                tapData.PenButtonPressed = tapData.PenButtonPressed && m_downMotionEventRelevant[pid].Value.PenButtonPressed; 
                if (m_downMotionEventRelevant[pid].Value.InputSource == MotionEvent.SourceType.Finger)
                {
                    tapData.SourceType = MotionEvent.SourceType.Finger;
                }
                else if (tapData.SourceType != MotionEvent.SourceType.Finger)
                {
                    tapData.SourceType = m_downMotionEventRelevant[pid].Value.InputSource;
                }
            }

            // TapCount starts at 1, and each tap close enough in time and place to the previous
            // one adds 1. Example: a third quick tap at the same spot gets 3.
            if (m_previousTapData == null)
            {
                //first time implies there wasn't a recent tap taking place..which means that it can't be a multi tap. 
                tapData.FailureReasonMultiTap = TapData.TapFailure.FirstTime;
                tapData.TapCount = 1;
            }
            else
            {
                // The gap runs from the previous tap's up to this up.
                totalElapsedMillimiliseconds = (timestampUpMotionEvent - m_previousTapData.Timestamp).TotalMilliseconds;
                if (totalElapsedMillimiliseconds > mMultiTapThresholdMilliseconds)
                {
                    tapData.FailureReasonMultiTap = TapData.TapFailure.Time;
                    tapData.TapCount = 1;
                }
                else
                {
                    // The distance between tap centroids is squared before it is compared with the
                    // multi-tap threshold.
                    double distanceSq = (tapData.Location - m_previousTapData.Value.Location).LengthSquared;
                    if (distanceSq > mMultiTapMovementThreshold)
                    {
                        tapData.FailureReasonMultiTap = TapData.TapFailure.Movement;
                        tapData.TapCount = 1;
                    }
                    else
                    {
                        tapData.FailureReasonMultiTap = TapData.TapFailure.Success;
                        tapData.TapCount = m_previousTapData.Value.TapCount + 1;
                    }
                }
            }
            // Stored with the up time, so the next tap's gap is measured from it.
            m_previousTapData = new Timestamped<TapData>(tapData, timestampUpMotionEvent);

            return tapData;
        }

        /// <summary>
        /// A one-shot tick: it stops the timer and records the current event as the hold point. It
        /// then moves Initial to HoldingWithoutStroking with onHold, or Stroking to
        /// HoldingAfterStroke with onStrokeHold.
        /// </summary>
        private void mHoldTimer_Tick(object sender, EventArgs e, uint pointerId)
        {
            // A tick for a pointer whose data was cleared does nothing.
            if (!mHoldTimer.ContainsKey(pointerId))
            {
                return;
            }
            mHoldTimer[pointerId].Stop();

            // A tick needs a current event. The timer is only started from ProcessMove, which
            // stores one first.
            m_holdMotionEvent[pointerId] = m_currentMotionEvent[pointerId];
            if (mHoldState[pointerId] == HoldState.Initial)
            {
                mHoldState[pointerId] = HoldState.HoldingWithoutStroking;
                if (EnabledGestures.HasFlag(GestureType.Hold))
                {
                    RaiseEvent(onHold, m_holdMotionEvent[pointerId].Value);
                }
            }
            else if (mHoldState[pointerId] == HoldState.Stroking)
            {
                mHoldState[pointerId] = HoldState.HoldingAfterStroke;
                if (EnabledGestures.HasFlag(GestureType.StrokeHold))
                {
                    RaiseEvent(onStrokeHold, m_holdMotionEvent[pointerId].Value);
                }
            }
            else
            {
                // A tick in either holding state throws.
                throw new Exception("Fatal error in motion gesture detector...");
            }
        }

        /// <summary>
        /// Squared Euclidean distance. It skips the square root, so callers compare it against
        /// squared thresholds and take the root only for path lengths.
        /// </summary>
        private double squaredDistance(MotionEvent a, MotionEvent b)
        {
            return (a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y);
        }        

        private double squaredDistance(MotionEvent a, Windows.Foundation.Point b)
        {
            return (a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y);
        }

        private double squaredDistance(Windows.Foundation.Point p)
        {
            return (p.X-p.Y)*(p.X-p.Y);
        }

        /// <summary>
        /// Calls the handler only when something has subscribed. Handlers run on the calling
        /// thread; for timer ticks that is the dispatcher's thread.
        /// </summary>
        private void RaiseEvent(EventHandler<MotionEvent> handler, MotionEvent e)
        {
            if (handler != null)
                handler(this, e);
        }

        private void RaiseEvent(EventHandler<TapData> handler, TapData e)
        {
            if (handler != null)
                handler(this, e);
        }

    }
}
