namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for Notification message
    /// </summary>
    public enum ENotification
    {
        /// <summary>
        /// Keys used in notification messages.
        /// </summary>
        Redirection,
        Type,
        Default,
        Force,
        NotificationQueueId
    }
}
