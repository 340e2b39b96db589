namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for the notification queue wrapper
    /// </summary>
    public enum EWrapper
    {
        /// <summary>
        /// Keys used in the notification queue wrapper.
        /// </summary>
        QueueID,
        NotificationQueue
    }
}
