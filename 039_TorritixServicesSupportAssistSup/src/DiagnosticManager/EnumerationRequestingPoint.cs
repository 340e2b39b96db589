namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// Defines points where Enumeration can be requested
    /// </summary>
    public enum EnumerationRequestingPoint : int
    {
        /// <summary>
        /// Enumeration Triggered on client connection / session open
        /// </summary>
        OnSessionConnected = 0,

        /// <summary>
        /// Enumeration Triggered on Schedule Scan
        /// </summary>
        OnScheduleScan,

        /// <summary>
        /// Enumeration Triggered on Service Upgrade
        /// </summary>
        OnServiceUpgrade,

        /// <summary>
        /// Enumeration Triggered on System Notifications
        /// </summary>
        OnNotification,

        /// <summary>
        /// Enumeration required to be called 
        /// </summary>
        ForceCall,

        /// <summary>
        /// Enumerated Triggered on ESupport Diagnostics
        /// </summary>
        ESupportDiagnostics,

         /// <summary>
        /// Enumerated Triggered on service start
        /// </summary>
        OnServiceStart,
        
        /// <summary>
        /// Enumeration Triggered on FromScanFactory
        /// </summary>
        FromScanFactory
    }
}
