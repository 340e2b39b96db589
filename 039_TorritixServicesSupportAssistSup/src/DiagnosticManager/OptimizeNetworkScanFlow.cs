using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// OptimizeNetworkScan flow runner.
    /// </summary>
    public class OptimizeNetworkScanFlow : BaseFlowRunner, IOptimizeNetworkScanFlow
    {
        /// <summary>
        /// OptimizeNetworkScanFlow constructor.
        /// </summary>
        public OptimizeNetworkScanFlow()
        {
            FlowStatus = FlowExecutionStatus.New;
            FlowName = StepType.OptimizeNetworkScanFlow;
        }

        /// <summary>
        /// Flow Name
        /// </summary>
        public StepType FlowName { set; get; }

        /// <summary>
        /// Flow status
        /// </summary>
        public FlowExecutionStatus FlowStatus { set; get; }

        /// <summary>
        /// Sucessor flow
        /// </summary>
        public IFlowRunner Sucessor { set; get; }

        /// <summary>
        /// Launch context
        /// </summary>
        public LaunchContext LaunchContext { set; get; }

        /// <summary>
        /// Function to execute optimize network scan flow
        /// </summary>
        public void ExecuteFlowStep()
        {
            // This flow has no cancel check, so it sends the scan request even after the user has
            // cancelled.
            LogInfo(string.Format("Running flow started for: {0}", FlowName));

            // There is no entitlement check here, and the successor is not called from this flow.
            var model = SREMessageProducer.GetScanStepModel(CommandTable.OptimizeNetworkScanHandler.MessageID.ToString(),
                                                                    CommandTable.OptimizeNetworkScanHandler.Command.ToString());
            WorkflowEngineManager.Execute(model);

            // Completed means the request was handed to the engine, not that the scan has
            // finished.
            FlowStatus = FlowExecutionStatus.Completed;
            LogInfo(string.Format("Running flow finished for: {0}", FlowName));
        }
    }
}
