namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// This enum defines the types of scans
    /// </summary>
    public enum ScanType
    {
        /// <summary>
        /// None
        /// </summary>
        None,

        /// <summary>
        /// RUnall
        /// </summary>
        RunAll,

        /// <summary>
        /// Clean Files
        /// </summary>
        CleanFiles,

        /// <summary>
        /// Tune Performance
        /// </summary>
        TunePerformance,

        /// <summary>
        /// Optimize Network
        /// </summary>
        OptizeNetwork,

        /// <summary>
        /// VIRUS SCAN
        /// </summary>
        VirusScan,

        /// <summary>
        ///DIY Troubleshoot
        /// </summary>
        DIY,

        /// <summary>
        /// DIY device 1 troubleshoot
        /// </summary>
        DIY1,

        /// <summary>
        /// DIY device 2 troubleshoot
        /// </summary>
        DIY2,

        /// <summary>
        /// TECHDIRECT Hardware Scan
        /// </summary>
        DIY13
    }
}
