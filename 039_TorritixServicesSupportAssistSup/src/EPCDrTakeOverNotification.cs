namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// keys for take over notification
    /// </summary>
    public enum EPCDrTakeOverNotification
    {
        /// <summary>
        /// Keys used in the take over notification message.
        /// </summary>
        JobID,
        Notifications,
        ErrorDetails,
        ID,
        Result,
        ShortText,
        Title,
        Criticality,
        TriggerTime,
        Type
    }
}
