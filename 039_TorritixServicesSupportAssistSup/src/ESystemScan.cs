namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for keys used in System Scan
    /// </summary>
    public enum ESystemScan
    {
        /// <summary>
        /// Keys used in system scan results.
        /// </summary>
        SystemScans,
        SystemEvents,
        SystemChanges
    }
}
