namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for the diag message
    /// </summary>
    public enum EDiagList
    {
        /// <summary>
        /// Keys used in diagnostic list messages.
        /// </summary>
        JobId,
        Duration,
        Scripts,
        DiagCategories
    }
}
