namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// This enum defines the current exection state
    /// </summary>
    public enum FlowExecutionStatus
    {
        /// <summary>
        /// This enum defines the new state of flow
        /// </summary>
        New,

        /// <summary>
        /// This enum defines the intermediate state of flow
        /// </summary>
        Running,

        /// <summary>
        /// This enum defines the complete state of flow
        /// </summary>
        Completed
    }
}
