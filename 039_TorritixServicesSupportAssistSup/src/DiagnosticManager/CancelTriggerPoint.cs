namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// This enum specifies the point at which cancellation is triggered
    /// </summary>
    public enum CancelTriggerPoint
    {
        /// <summary>
        /// This enum specifies the point at which cancellation is not set
        /// </summary>
        NotSet,

        /// <summary>
        /// Cancel scan initiated by user
        /// </summary>
        UICancelClick,

        /// <summary>
        /// Cancel Scan is called when No clicked for CleanFiles promotion in background
        /// </summary>
        ForBackgroundNotification,

        /// <summary>
        /// Cancel scan initiated during continue on error
        /// </summary>
        OnError,

        /// <summary>
        /// Cancel scan initiated as automatic case
        /// </summary>
        Auto
    }
}
