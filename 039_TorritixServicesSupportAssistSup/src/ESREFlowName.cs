namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for SRE Flow name
    /// </summary>
    public enum ESREFlowName
    {
        /// <summary>
        /// Names of the SRE flows.
        /// </summary>
        LaunchSRE,
        TerminateSRE,
        StartSREPrepMessage,
        StartScanFlow,
        ResumeScanFlow,
        PrepMessageCompleted,
        StartFixScanFlow
    }
}
