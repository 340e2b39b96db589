namespace Torritix.Services.SupportAssist.Diagnostics.ScanFramework
{
    using System;

    /// <summary>
    /// Reports the end of a diagnostics run's flows to whoever listens (the agent core waits for
    /// "FactoryExecutionCompleted" after it starts a run-all scan).
    /// </summary>
    public static class ScanFlowAdapter
    {
        public static event EventHandler<FlowExecutionInfo> OnFlowExecutionCompleted;

        /// <summary>
        /// Raises OnFlowExecutionCompleted for the flow that ended.
        /// </summary>
        public static void SetFlowExecutionCompletedStatus(string launchContext, string flowName)
        {
            OnFlowExecutionCompleted?.Invoke(launchContext, new FlowExecutionInfo { FlowName = flowName });
        }
    }
}
