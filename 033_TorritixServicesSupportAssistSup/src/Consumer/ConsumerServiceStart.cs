/*
 * Refreshes the store app at service start: only on a UWP-capable OS and outside an upgrade is the
 * app updated for the current user and install and uninstall events subscribed.
 */
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Consumer
{
    public class ConsumerServiceStart : ServiceStart
    {
        /// <summary>
        /// Update Appx store app
        /// </summary>
        internal override void UpdateAppx()
        {
            if (SystemUtility.IsUWPOS() && !IsUpgrade())
            {
                this.AppxHelper.CheckAppxVersionAndUpdateForCurrentUser(false);
                this.AppxHelper.SubscribeToAppxInstallUninstall();
            }

            // Runs whether or not the branch above ran, including during an upgrade.
            SupportAssistProcessor.AutoLaunchUWPApp();
        }
    }
}
