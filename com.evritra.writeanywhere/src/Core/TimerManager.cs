using System.Windows.Threading;

namespace com.evritra.writeanywhere.Core
{
    /// <summary>
    /// Start, stop and restart of the program's DispatcherTimers; a null timer is ignored.
    /// </summary>
    public static class TimerManager
    {
        /// <summary>Starts the timer unless it is already running (a running timer keeps its countdown).</summary>
        public static void StartTimerIfNotEnabled(DispatcherTimer timer)
        {
            if (timer != null && !timer.IsEnabled)
            {
                timer.Start();
            }
        }

        public static void StopTimer(DispatcherTimer timer)
        {
            if (timer != null && timer.IsEnabled)
            {
                timer.Stop();
            }
        }

        /// <summary>Starts the full interval again, whether or not the timer was running.</summary>
        public static void RefreshTimer(DispatcherTimer timer)
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Start();
            }
        }
    }
}
