namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    /// <summary>
    /// Enum for Handling the creating unattended scan - Vulnerability Issue
    /// </summary>
    public enum EWSSSRetryStatus
    {
        /// <summary>
        /// None is the default value, which means no retry is pending.
        /// </summary>
        None,
        Restart,
        Completed,
        /// <summary>
        /// Starting state of a connection that has had no error yet (the pop-ups' error handlers move it on).
        /// </summary>
        Init,
    }
}
