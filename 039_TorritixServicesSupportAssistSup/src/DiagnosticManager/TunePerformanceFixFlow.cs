using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// Launch tune performance fix flow runner.
    /// </summary>
    public class TunePerformanceFixFlow : BaseFlowRunner, ITunePerformanceFixFlow
    {
        /// <summary>
        /// TunePerformanceFixFlow constructor.
        /// </summary>
        public TunePerformanceFixFlow()
        {
            FlowStatus = FlowExecutionStatus.New;
            FlowName = StepType.TunePerformanceFixFlow;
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
        /// Function to execute tune performance fix flow
        /// </summary>
        public void ExecuteFlowStep()
        {
            // This flow has no cancel check, so it sends the fix request even after the user has
            // cancelled.
            LogInfo(string.Format("Running flow started for: {0}", FlowName));
            // There is no entitlement check here, and the successor is never called from this
            // flow.
            var tpScanModel = SREMessageProducer.GetFixStepModel(CommandTable.TunePerformanceFixSREHandler.MessageID.ToString(),
                                                                    CommandTable.TunePerformanceFixSREHandler.Command.ToString());
            WorkflowEngineManager.Execute(tpScanModel);

            // Completed means the request was handed to the engine, not that the fix has finished.
            FlowStatus = FlowExecutionStatus.Completed;
            LogInfo(string.Format("Running flow finished for: {0}", FlowName));
        }
    }
}
