namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// PCDR Enumeration Status
    /// </summary>
    public enum PcDrEnumerationStatus
    {
        /// <summary>
        /// YetToRun - Initial State
        /// </summary>
        YetToRun = 0,

        /// <summary>
        /// Running
        /// </summary>
        Running = 1,

        /// <summary>
        /// Completed
        /// </summary>
        Completed = 2
    }
}
