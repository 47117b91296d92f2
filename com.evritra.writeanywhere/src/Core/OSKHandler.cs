/*
 * Controls the Windows on-screen keyboard service ("TabletInputService") through one shared
 * instance that is built on the main thread. Three DispatcherTimers drive disabling and enabling.
 * An 800 ms disable window swallows repeated disable requests. An 800 ms delay comes before a
 * requested enable runs. A 50 ms poll watches a requested start until the service reports running
 * or the tick count runs out. Requests are written as entries to a custom event log, and the
 * service state read when the instance is built is the baseline that RevertOSKToInitialStatus
 * compares against at exit.
 */
using com.evritra.utilities;
using com.evritra.utilities.WindowsServiceManagement;
using com.evritra.writeanywhere.Core;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;

namespace com.evritra.writeanywhere.Core
{
    public class OSKHandler
    {
        #region OSK Members
        /// <summary>
        /// Every status read in this class queries this service through
        /// CustomServiceControlManager.
        /// </summary>
        private const string OnScreenKeyboardServiceName = "TabletInputService";
        /// <summary>
        /// Created on the first getInstance call; all callers share its timers and its captured
        /// initial state.
        /// </summary>
        private static OSKHandler _OSKHandler;
        #endregion

        #region OSKCache Members
        public const string OskEventLogName = "Evritra-OSK_Management";
        public const string ApplicationName = "WRITEit";
        /// <summary>
        /// Stays null when InitializeOSKEventLog fails; every WriteEntry on it runs inside a try,
        /// so such a failure is logged instead of escaping the public methods.
        /// </summary>
        private EventLog _oskLog;
        #endregion

        #region Timer Members
        /// <summary>
        /// Polls every 50 ms after a start request; its Tag holds the int tick count and is reset
        /// to 0 whenever the poll is stopped.
        /// </summary>
        DispatcherTimer EnableOSKPendingTimer;
        /// <summary>
        /// Delays an enable by 800 ms, so a disable that arrives in between can cancel it.
        /// </summary>
        DispatcherTimer EnableOSKTimer;
        /// <summary>
        /// Runs for 800 ms after a disable; while it is enabled, further DisableOSKIfRunning calls
        /// do nothing.
        /// </summary>
        DispatcherTimer DisableOSKTimer;
        #endregion

        #region Handler List
        public event EventHandler<EventArgs> OSKDisabled;
        #endregion

        /// <summary>
        /// Retrieves the Singleton instance of the OSK Handler Class.
        /// Expected calling thread: AppThread (main)
        /// </summary>
        /// <returns>instance of the OSKHandler Class</returns>
        public static OSKHandler getInstance()
        {
            // The first call builds the instance, and the DispatcherTimers created in the
            // constructor bind to the calling thread's dispatcher, which is why the summary
            // expects the main thread.
            if (_OSKHandler == null)
            {
                _OSKHandler = new OSKHandler();
            }
            return _OSKHandler;
        }

        /// <summary>
        /// Service state at first construction, taken before this class has made any request;
        /// RevertOSKToInitialStatus compares the current state with it.
        /// </summary>
        ServiceState _initialStatus;

        #region Constructor
        private OSKHandler()
        {
            InitializeOSKEventLog();
            _initialStatus = GetOSKServiceStatus();

            EnableOSKTimer = new DispatcherTimer();
            EnableOSKTimer.Tag = null;
            EnableOSKTimer.Tick += EnableOSKTimer_Tick;
            EnableOSKTimer.Interval = TimeSpan.FromMilliseconds(800);

            DisableOSKTimer = new DispatcherTimer();
            DisableOSKTimer.Tag = null;
            DisableOSKTimer.Tick += DisableOSKTimer_Tick;
            // Reuses the enable interval (800 ms), so the disable window and the enable delay stay
            // the same length.
            DisableOSKTimer.Interval = EnableOSKTimer.Interval;

            EnableOSKPendingTimer = new DispatcherTimer();
            // Tag starts at 0 as the tick counter read by EnableOSKPendingTimer_Tick; it must stay
            // an int, or the tick handler ends the poll.
            EnableOSKPendingTimer.Tag = 0;
            EnableOSKPendingTimer.Tick += EnableOSKPendingTimer_Tick;
            EnableOSKPendingTimer.Interval = TimeSpan.FromMilliseconds(50);
        }
        #endregion

        private void InitializeOSKEventLog()
        {
            try
            {
                // Opens the custom log on the local machine with the application name as the event
                // source; if this throws, _oskLog stays null.
                _oskLog = new EventLog(OskEventLogName, Environment.MachineName, ApplicationName);
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Cannot create EventLog source: ", ex);
            }
        }

        /// <summary>
        /// This function is used for disabling the OSK service if its
        /// enabled or running.
        /// It is primarily intended for starting the disable process when
        /// WRITEit creates a writing window which is visible to the User
        /// and could be used for writing into.
        /// 
        /// Must only be called when a user visible writing window was created.
        /// </summary>
        public void DisableOSKIfRunning()
        {
            // Skips the whole disable while the 800 ms window from an earlier call is still
            // running, so a burst of calls issues one request.
            if (null != DisableOSKTimer && !DisableOSKTimer.IsEnabled)
            {
                // Cancels a queued delayed enable, so it cannot fire after this disable.
                TimerManager.StopTimer(EnableOSKTimer);
                DisableOSKNowIfRunning();   // invoke directly 
                // Opens the 800 ms window; its tick only stops the timer, and EnableOSKIfStopped
                // closes the window early.
                TimerManager.StartTimerIfNotEnabled(DisableOSKTimer);
            }
        }

        private void DisableOSKNowIfRunning()
        {
            try
            {
                ServiceState status = ServiceState.SERVICE_STATE_UNKNOWN;

                // A running poll means a start was just requested, so the service is treated as
                // running without querying it, and the poll is halted.
                if (EnableOSKPendingTimer.IsEnabled)
                {
                    EnableOSKPendingTimer_Stop();
                    status = ServiceState.SERVICE_RUNNING;
                }
                else
                {
                    status = GetOSKServiceStatus();
                }

                // Any state other than stopped, including pending or unknown states, leads to an
                // information entry recording the stop request.
                if(ServiceState.SERVICE_STOPPED != status )
                {
                    try
                    {
                        _oskLog.WriteEntry("Stopping OSK via EventLog", EventLogEntryType.Information, 1072);                        
                    }
                    catch (Exception ex)
                    {
                        DesktopLogger.WriteLine("getting service status threw an exception: ", ex);
                    }
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("getting service status threw an exception: ", e);
            }
        }

        /// <summary>
        /// This function is used for setting the OSK service settings
        /// back to its initial values before WRITEanywhere has changed 
        /// these settings.
        /// It is primarily intended to be used at exit time.
        /// 
        /// The function will NOT modfiy any settings if the OSK has 
        /// not been modified by WRITEanywhere itself!
        /// </summary>
        public void RevertOSKToInitialStatus()
        {
            try
            {
                ServiceState status = GetOSKServiceStatus();

                // Nothing changes when the current state already matches the baseline, e.g.
                // stopped at start and stopped now.
                if (status != _initialStatus)
                {
                    // Only stopped and running baselines are restored; any other baseline falls to
                    // default and leaves the service as it is.
                    switch (_initialStatus)
                    {
                        case ServiceState.SERVICE_STOPPED:
                            // OnScreenKeyboardManagement is called directly first, and the log
                            // entry is written only if that call throws; e.g. a stopped baseline
                            // with the service now running ends in DisableOSK.
                            try
                            {
                                OnScreenKeyboardManagement.DisableOSK();
                            }
                            catch  (Exception e)
                            {
                                _oskLog.WriteEntry("Reverting OSK via EventLog to Stopped State", EventLogEntryType.Information, 1072);
                            }
                            break;
                        case ServiceState.SERVICE_RUNNING:
                            try
                            {
                                OnScreenKeyboardManagement.EnableOSK();
                            }
                            catch
                            {
                                _oskLog.WriteEntry("Reverting OSK via EventLog to Started State", EventLogEntryType.Information, 1077);
                            }
                            
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Win32Exception w)
            {
                // For Win32 failures only the innermost exception's message is logged; all other
                // exceptions go to the general handler below.
                Exception exception1 = w.GetBaseException();

                DesktopLogger.WriteLine("e.Message " + exception1.Message);
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("Unhandled Exception in RevertOSK: ", e);
            }
        }

        /// <summary>
        /// This function is used for enabling the OSK service if it is
        /// currently disabled or stopped.
        /// 
        /// Intended to be used when the HandWritingCollector Window has been closed.
        /// If you want to enable the OSK for use in another Writing Window application
        /// 
        /// it must only be called in response to the closing of a user visible
        /// writing window that used the DisableOSKIfRunning function before!
        /// </summary>
        public void EnableOSK()
        {
            try
            {
                ServiceState status = GetOSKServiceStatus();

                // Unlike EnableOSKNowIfStopped, this writes the start entry whatever state the
                // service is in, then starts the 50 ms poll.
                _oskLog.WriteEntry("Starting OSK via EventLog", EventLogEntryType.Information, 1077);

                // The poll counts up from the Tag, which is left at 0 by the constructor or by the
                // last stop.
                EnableOSKPendingTimer.Start();

            }
            catch (Win32Exception we)
            {
                DesktopLogger.WriteLine("w.Message: " + we.Message);
                DesktopLogger.WriteLine("w.ErrorCode " + we.ErrorCode.ToString());
                DesktopLogger.WriteLine("w.NativeErrorCode " + we.NativeErrorCode.ToString());
                DesktopLogger.WriteLine("w.StackTrace " + we.StackTrace);
                DesktopLogger.WriteLine("w.Source " + we.Source);

                Exception exception1 = we.GetBaseException();

                DesktopLogger.WriteLine("e.Message " + exception1.Message);
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("Unhandled Exception in EnableOSK: ", e);
            }
        }

        /// <summary>
        /// Queues an enable instead of running it. The disable window is closed first, then
        /// EnableOSKTimer runs EnableOSKNowIfStopped after 800 ms unless a DisableOSKIfRunning call
        /// cancels it first.
        /// </summary>
        public void EnableOSKIfStopped()
        {
            TimerManager.StopTimer(DisableOSKTimer);

            if (null != EnableOSKTimer)
            {
                EnableOSKTimer.Start();
            }
            else
            {
                EnableOSKNowIfStopped();
            }
        }

        public void EnableOSKNowIfStopped()
        {
            try
            {
                ServiceState status = GetOSKServiceStatus();

                // Running and start-pending both count as already started, so no second start
                // entry is written while the service comes up; stopped, stop-pending and unknown
                // states go on.
                if (status != ServiceState.SERVICE_RUNNING && status != ServiceState.SERVICE_START_PENDING)
                {
                    try
                    {
                        _oskLog.WriteEntry("Starting OSK via EventLog", EventLogEntryType.Information, 1077);

                        // The poll starts only if the entry was written without an exception.
                        EnableOSKPendingTimer.Start();
                    }
                    catch (Exception ex)
                    {
                        DesktopLogger.WriteLine("getting service status threw an exception: ", ex);
                    }
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("getting service status threw an exception: ", e);
            }
        }

        /// <summary>
        /// Gets the status of the OSK service
        /// </summary>
        /// <returns>service status</returns>
        public ServiceState GetOSKServiceStatus()
        {
            ServiceState status = ServiceState.SERVICE_STATE_UNKNOWN;

            // Returns unknown when the service name is blank; otherwise returns whatever
            // CustomServiceControlManager reports.
            if (!String.IsNullOrWhiteSpace(OnScreenKeyboardServiceName))
            {
                status = CustomServiceControlManager.GetServiceStatus(OnScreenKeyboardServiceName);                
            }

            return status;
        }

        /// <summary>
        /// Runs the same query without touching the singleton, so callers can read the state
        /// without building the instance, its event log or its timers.
        /// </summary>
        public static ServiceState GetOSKServiceStatusStatic()
        {
            ServiceState status = ServiceState.SERVICE_STATE_UNKNOWN;

            if (!String.IsNullOrWhiteSpace(OnScreenKeyboardServiceName))
            {
                status = CustomServiceControlManager.GetServiceStatus(OnScreenKeyboardServiceName);
            }

            return status;
        }

        #region Timer Functions

        /// <summary>
        /// Ends the disable window; nothing else happens when it elapses.
        /// </summary>
        private void DisableOSKTimer_Tick(object sender, EventArgs e)
        {
            TimerManager.StopTimer(DisableOSKTimer);
        }

        private void EnableOSKTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped before the work, so the delayed enable runs once per
            // EnableOSKIfStopped call.
            TimerManager.StopTimer(EnableOSKTimer);
            EnableOSKNowIfStopped();
        }

        private void EnableOSKPendingTimer_Tick(object sender, EventArgs e)
        {
            // Polling stops as soon as the service reports running.
            if (ServiceState.SERVICE_RUNNING == GetOSKServiceStatus())
            {
                EnableOSKPendingTimer_Stop();
                return;
            }
            else if (null != EnableOSKPendingTimer && null != EnableOSKPendingTimer.Tag && (EnableOSKPendingTimer.Tag is int))
            {
                // Trace: the first 13 ticks raise the Tag from 0 to 13, and the 14th tick sees 13
                // > 12 and stops, about 700 ms after the start if the service never reports
                // running.
                if (12 < (int)EnableOSKPendingTimer.Tag)
                {
                    EnableOSKPendingTimer_Stop();
                    return;
                }
                else
                {
                    EnableOSKPendingTimer.Tag = (int)EnableOSKPendingTimer.Tag + 1;
                }
            }
            else
            {
                // A missing or non-int Tag ends the poll instead of counting from a bad value.
                EnableOSKPendingTimer_Stop();
                return;
            }
        }



        /// <summary>
        /// Shared by the tick handler and DisableOSKNowIfRunning; resetting the Tag to 0 lets the
        /// next Start count from the beginning.
        /// </summary>
        private void EnableOSKPendingTimer_Stop()
        {
            if (null != EnableOSKPendingTimer)
            {
                if (EnableOSKPendingTimer.IsEnabled)
                {
                    EnableOSKPendingTimer.Stop();
                }
                EnableOSKPendingTimer.Tag = 0;
            }
        }

        #endregion
    }
}
