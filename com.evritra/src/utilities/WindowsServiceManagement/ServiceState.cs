namespace com.evritra.utilities.WindowsServiceManagement
{
    /// <summary>
    /// State of a Windows service as the service control manager reports it (the Win32
    /// SERVICE_* values); SERVICE_STATE_UNKNOWN when no state could be read.
    /// </summary>
    public enum ServiceState
    {
        SERVICE_STATE_UNKNOWN = 0,
        SERVICE_STOPPED = 1,
        SERVICE_START_PENDING = 2,
        SERVICE_STOP_PENDING = 3,
        SERVICE_RUNNING = 4,
        SERVICE_CONTINUE_PENDING = 5,
        SERVICE_PAUSE_PENDING = 6,
        SERVICE_PAUSED = 7,
    }
}
