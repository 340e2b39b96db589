using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// Launch tune performance scan flow runner.
    /// </summary>
    public class TunePerformanceScanFlow : BaseFlowRunner, ITunePerformanceScanFlow
    {
        /// <summary>
        /// TunePerformanceScanFlow constructor.
        /// </summary>
        public TunePerformanceScanFlow()
        {
            FlowStatus = FlowExecutionStatus.New;
            FlowName = StepType.TunePerformanceScanFlow;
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
        /// Function to execute tune performance scan flow
        /// </summary>
        public void ExecuteFlowStep()
        {
            // This flow has no cancel check, so it sends the scan request even after the user has
            // cancelled.
            LogInfo(string.Format("Running flow started for: {0}", FlowName));

            // There is no entitlement check here; the caller is responsible for it.
            var tpScanModel = SREMessageProducer.GetScanStepModel(CommandTable.TunePerformanceScanHandler.MessageID.ToString(),
                                                                    CommandTable.TunePerformanceScanHandler.Command.ToString());
            WorkflowEngineManager.Execute(tpScanModel);

            // Completed means the request was handed to the engine. The successor is never called
            // from this flow.
            FlowStatus = FlowExecutionStatus.Completed;
            LogInfo(string.Format("Running flow finished for: {0}", FlowName));
        }
    }
}
