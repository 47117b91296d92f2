using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace com.evritra.utilities.WindowsServiceManagement
{
    /// <summary>
    /// Reads and changes Windows services through the service control manager. Every call needs
    /// Windows' service manager; elsewhere it throws.
    /// </summary>
    public static class CustomServiceControlManager
    {
        private const uint SERVICE_NO_CHANGE = 0xFFFFFFFF;

        [DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfigW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool ChangeServiceConfig(SafeHandle hService, uint dwServiceType, uint dwStartType,
            uint dwErrorControl, string lpBinaryPathName, string lpLoadOrderGroup, IntPtr lpdwTagId,
            string lpDependencies, string lpServiceStartName, string lpPassword, string lpDisplayName);

        /// <summary>
        /// Current state of the named service. Throws when the service or the service manager
        /// cannot be reached.
        /// </summary>
        public static ServiceState GetServiceStatus(string serviceName)
        {
            using (ServiceController service = new ServiceController(serviceName))
            {
                return ToServiceState(service.Status);
            }
        }

        /// <summary>The ServiceState for a state the service controller reports.</summary>
        private static ServiceState ToServiceState(ServiceControllerStatus status)
        {
            switch (status)
            {
                case ServiceControllerStatus.Stopped:
                    return ServiceState.SERVICE_STOPPED;
                case ServiceControllerStatus.StartPending:
                    return ServiceState.SERVICE_START_PENDING;
                case ServiceControllerStatus.StopPending:
                    return ServiceState.SERVICE_STOP_PENDING;
                case ServiceControllerStatus.Running:
                    return ServiceState.SERVICE_RUNNING;
                case ServiceControllerStatus.ContinuePending:
                    return ServiceState.SERVICE_CONTINUE_PENDING;
                case ServiceControllerStatus.PausePending:
                    return ServiceState.SERVICE_PAUSE_PENDING;
                case ServiceControllerStatus.Paused:
                    return ServiceState.SERVICE_PAUSED;
                default:
                    return ServiceState.SERVICE_STATE_UNKNOWN;
            }
        }

        /// <summary>Sets how the service starts (automatically, on demand, disabled).</summary>
        public static void SetStartMode(ServiceController service, ServiceStartMode startMode)
        {
            if (!ChangeServiceConfig(service.ServiceHandle, SERVICE_NO_CHANGE, (uint)startMode, SERVICE_NO_CHANGE,
                null, null, IntPtr.Zero, null, null, null, null))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
    }
}
