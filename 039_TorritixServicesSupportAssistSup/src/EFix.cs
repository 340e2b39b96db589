namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// This enum for Fix message
    /// </summary>
    public enum EFix
    {
        /// <summary>
        /// Keys used in fix messages.
        /// </summary>
        ScanJobId,
        JobId,
        Users,
        FixParam
    }
}
