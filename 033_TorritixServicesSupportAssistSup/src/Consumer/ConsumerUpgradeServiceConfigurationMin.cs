/*
 * Consumer upgrade steps for the minimal configuration: removing shortcuts, naming the data folder
 * and leaving the system support check empty.
 */
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.IO;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Consumer
{
    public class ConsumerUpgradeServiceConfigurationMin : UpgradeServiceConfigurationMin
    {
        internal override void DeleteIconOnFirstServiceStartForUpgrade()
        {
            try
            {
                // Shortcuts are removed only when the text of IsFullPackageInstalled is exactly
                // "False" and the OS is not UWP-capable.
                if (ApplicationConstant.IsFullPackageInstalled.ToString() == "False" && !SystemUtility.IsUWPOS())
                {
                    BootstrapperUtility.DeleteStartMenuIconFromTorritixFolder();
                    BootstrapperUtility.DeleteDesktopShortcutIcon();
                }
            }
            catch (Exception ex)
            {
                // A failure is logged, not rethrown, so the upgrade goes on; if the start menu
                // deletion throws, the desktop shortcut is left.
                Logger.Error($"Error occured while deleting desktop icon: {ex.Message}");
            }
        }

        /// <summary>
        /// Gets the application data path
        /// </summary>
        internal override string GetDataPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist", "Client");
        }

        internal override void CheckSystemSupport()
        {
            // skip testing for consumer as we still want to register with TD even if it is unsupported
        }
    }
}
