namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// This enum defines the Scan Progress Status
    /// </summary>
    public enum ScanProgressStatus
    {
        /// <summary>
        /// Status enum as None
        /// </summary>
        None,
        
        /// <summary>
        /// Status enum as Register 
        /// </summary>
        Register,

        /// <summary>
        /// Status enum as Progress
        /// </summary>
        Progress,

        /// <summary>
        /// Status enum as UnRegister
        /// </summary>
        UnRegister
    }
}
