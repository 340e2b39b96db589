namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// for the security scan type
    /// </summary>
    public enum ESecurityScanType
    {
        /// <summary>
        /// Security scan depths.
        /// </summary>
        Flash,
        Quick,
        Complete
    }
}
