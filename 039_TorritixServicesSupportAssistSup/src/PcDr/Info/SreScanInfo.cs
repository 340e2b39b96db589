namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info
{
    /// <summary>
    /// This is class to update SRE parameter for support assist scan flow
    /// </summary>
    public class SreScanInfo
    {
        /// <summary>
        /// Unique Security Scan Id
        /// </summary>
        public string SecurityScanID { get; set; }
    }
}
