namespace Torritix.Services.SupportAssist.SupportAssistUI.Notification
{
    /// <summary>
    /// State all the commands for notification
    /// </summary>
    public interface INotificationCommand
    {
        /// <summary>
        /// Shows notification
        /// </summary>
        void ShowNotification(string[] arg);

        /// <summary>
        /// dispose notificaion icon from tray
        /// </summary>
        void DisposeNotificationFromTray();
    }
}
