/*
 * Custom action, picked up through its CustomAction attribute with priority 0, that removes a
 * Windows service. It searches all installed services for the exact name and uninstalls that
 * service with a ServiceInstaller if it is present. If the service is absent, it logs this and
 * pushes a telemetry record. Any exception is logged, sent to telemetry and turned into a false
 * result.
 */
using System;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using NLog;
using Uninstaller.Telemetry;
using Uninstaller.Util;

namespace Uninstaller.CustomActions
{
    class ZenrilinUninstaller
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        
        private const string ZenrilinServiceName = "Torritix Hardware Support";

        [CustomAction(priority: 0)]
        public static bool UninstallZenrilin(UninstallerInfo unusedArg)
        {
            try
            {
                Log.Info("Uninstalling '{0}' service", ZenrilinServiceName);

                // Query for a service called 'Torritix Hardware Support'
                bool serviceExists = ServiceController.GetServices().Any(sc => sc.ServiceName.Equals(ZenrilinServiceName));
                // string.Equals here is ordinal and case-sensitive, so a service whose name
                // differs only in case counts as absent.
                if (serviceExists)
                {
                    // If that service exists, uninstall it
                    var svcInstaller = new ServiceInstaller
                    {
                        Context = new InstallContext(),
                        ServiceName = ZenrilinServiceName
                    };

                    svcInstaller.Uninstall(null);
                }
                else
                {
                    Log.Info("ZENRILIN service already uninstalled");
                    TelemetryHelper.PushUninstallRecord(TelemetryEvent.RunUninstall, "ZENRILIN service already uninstalled");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An exception occured while trying to uninstall the service");
                TelemetryHelper.PushExceptionRecord(ex, "Exception during ZENRILIN service uninstall");
                // False makes RunCustomActions report failure, and because All stops at the first
                // false, actions ordered after this one do not run.
                return false;
            }

            return true;
        }
    }
}
