namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// PCDR Connection State
    /// </summary>
    public enum PcDrConnectionState
    {
        /// <summary>
        /// Connection establishment in progress.
        /// </summary>
        Connecting = 0,

        /// <summary>
        /// Connection established
        /// </summary>
        Connected,

        /// <summary>
        /// Previous session closed
        /// </summary>
        SessionClosed,

        /// <summary>
        /// Connection failed.
        /// </summary>
        NotConnected,

        NewConnectionRequired
    }
}
