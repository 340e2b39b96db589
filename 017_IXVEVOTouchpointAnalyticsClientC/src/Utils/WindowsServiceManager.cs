/*
 * Tells whether a Windows service is registered, by asking the service control manager for its
 * status through ServiceController.
 */
using System;
using System.ServiceProcess;
using IXVEVO.TouchpointAnalyticsClient.Commons.Service;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class WindowsServiceManager
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(WindowsServiceManager));

        /// <summary>
        /// Whether the service control manager knows the service; Unknown when it can't be asked.
        /// </summary>
        public static ServiceInstallStatus ServiceInstalled(string serviceName)
        {
            try
            {
                using (var controller = new ServiceController(serviceName))
                {
                    // Reading Status is what contacts the service control manager. The value is
                    // only logged, because any answer at all means the service is registered.
                    ServiceControllerStatus status = controller.Status;
                    LOG.Debug($"[{serviceName}] status :: [{status}]");
                    return ServiceInstallStatus.Installed;
                }
            }
            catch (InvalidOperationException)
            {
                // A failed status read surfaces as InvalidOperationException, including for a name
                // the manager does not know; each such case is reported as NotInstalled.
                return ServiceInstallStatus.NotInstalled;
            }
            catch (Exception ex)
            {
                LOG.Debug($"Unable to ask for service [{serviceName}] :: {ex.Message}");
                return ServiceInstallStatus.Unknown;
            }
        }
    }
}
