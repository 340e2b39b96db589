/*
 * Performs one uninstall from a root path: records a start event, builds UninstallerInfo, returns
 * false if the top-level directory check fails, and otherwise runs custom actions and file
 * deletion.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Security.Principal;
using System.ServiceProcess;
using NLog;
using Uninstaller.CustomActions;
using Uninstaller.Telemetry;
using Uninstaller.Util;

namespace Uninstaller
{
    class RunUninstall
    {
        static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public static bool DoUninstall(string uninstallPath)
        {
            TelemetryHelper.PushUninstallRecord(TelemetryEvent.RunUninstall, "Started");

            var info = new UninstallerInfo(uninstallPath);
            Log.Debug("Uninstaller info:\r\n{0}", info);

            // Sanity check to make sure we don't nuke the user's hard drive.
            if (!PathHelper.VerifyTopLevelDir(info.TopLevelDir))
            {
                return false;
            }

            // The non-short-circuit & runs deletion even when custom actions fail; the result is
            // true only if both succeed.
            return CustomActionManager.RunCustomActions(info) & FileDeletor.DeleteAll(info);
        }
    }
}
