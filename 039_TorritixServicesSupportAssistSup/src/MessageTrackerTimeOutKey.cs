namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Message tunet type used in message tracker for time out initialization
    /// </summary>
    public enum MessageTrackerTimeOutKey
    {
        /// <summary>
        /// Keys for timeout tracking; each key has at most one timer at a time in the message
        /// tracker.
        /// </summary>
        CDMInit,
        Migration,
        SREInit,
        SRE,
        RunDiags,
        DriversDownload,
        ExcaliburInit,
        ExcaliburInitialization,
        JobStatusForCDM,
        JobStatusForPcDr
    }
}
