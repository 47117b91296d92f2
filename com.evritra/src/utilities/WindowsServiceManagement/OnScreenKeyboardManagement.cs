using System.ServiceProcess;

namespace com.evritra.utilities.WindowsServiceManagement
{
    /// <summary>
    /// Turns the touch keyboard and handwriting panel service (the on-screen keyboard) on and off.
    /// Needs administrator rights and Windows' service manager; a failure throws to the caller.
    /// </summary>
    public static class OnScreenKeyboardManagement
    {
        private const string OnScreenKeyboardServiceName = "TabletInputService";

        /// <summary>Sets the service to start automatically and starts it.</summary>
        public static void EnableOSK()
        {
            using (ServiceController service = new ServiceController(OnScreenKeyboardServiceName))
            {
                CustomServiceControlManager.SetStartMode(service, ServiceStartMode.Automatic);

                if (service.Status != ServiceControllerStatus.Running && service.Status != ServiceControllerStatus.StartPending)
                {
                    service.Start();
                }
            }
        }

        /// <summary>Stops the service and disables it.</summary>
        public static void DisableOSK()
        {
            using (ServiceController service = new ServiceController(OnScreenKeyboardServiceName))
            {
                if (service.Status != ServiceControllerStatus.Stopped && service.Status != ServiceControllerStatus.StopPending)
                {
                    service.Stop();
                }

                CustomServiceControlManager.SetStartMode(service, ServiceStartMode.Disabled);
            }
        }
    }
}
