/*
 * Starts a notification from command-line arguments by resolving IWebApiClient from the Unity
 * container and passing the arguments to a new PreWin10NotificationCommand. The command is kept so
 * its tray icon can be removed later.
 */
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.SupportAssistUI.UnityConfiguration;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Notification
{
    public class NotifyMessageHandler
    {
        IWebApiClient webApiClient { get; set; }
        INotificationCommand notificationCommand;

        /// <summary>
        /// Entry point to show notification
        /// </summary>
        /// <param name="arg"></param>
        public void ShowNotification(string[] arg)
        {
            webApiClient = UnityContainerExtensions.Resolve<IWebApiClient>(DependencyConfiguration.UnityContainer);
            notificationCommand = new PreWin10NotificationCommand(webApiClient);
            notificationCommand.ShowNotification(arg);
        }

        /// <summary>
        /// Method to dispose notification from tray
        /// </summary>
        public void DisposeNotificationFromTray()
        {
            // Null until ShowNotification has run, in which case there is nothing to dispose.
            if (notificationCommand == null)
                return;

            notificationCommand.DisposeNotificationFromTray();
        }
    }
}
