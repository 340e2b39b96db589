namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for the status of the system scan
    /// </summary>
    public enum ESysInfoStatus
    {
        /// <summary>
        /// Keys used in system scan status messages.
        /// </summary>
        Message,
        FullResultsLocation,
        FilteredResultsLocation,
        CurrValue,
        MaxValue,
        Type
    }
}
