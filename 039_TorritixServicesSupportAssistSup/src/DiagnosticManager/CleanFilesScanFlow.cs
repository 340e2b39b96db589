using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// Launch clean garbage utility optimization pcdr flow runner.
    /// </summary>
    public class CleanFilesScanFlow : BaseFlowRunner, ICleanFilesScanFlow
    {
        /// <summary>
        /// CleanFilesScanFlow constructor.
        /// </summary>
        public CleanFilesScanFlow()
        {
            FlowStatus = FlowExecutionStatus.New;
            FlowName = StepType.CleanFilesScanFlow;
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
        /// Function to execute clean garbage utility opt flow
        /// </summary>
        public void ExecuteFlowStep()
        {
            // On cancel the flow still calls its successor, so the rest of the chain can finish.
            if (ScanningInfo.BaseInfo.IsCancelClicked)
            {
                LogInfo("Scan cancelled exiting LaunchSRE.");
                FlowStatus = FlowExecutionStatus.Completed;
                if (Sucessor != null)
                {
                    Sucessor.ExecuteFlowStep();
                }
                return;
            }            

            LogInfo(string.Format("Running flow started for: {0}", FlowName));

            // No entitlement check is made here; if one is needed, the caller must call
            // IsServiceEntitled first.
            var cfScanModel = SREMessageProducer.GetScanStepModel(CommandTable.CleanFilesScanHandler.MessageID.ToString(),
                                                                    CommandTable.CleanFilesScanHandler.Command.ToString());
            WorkflowEngineManager.Execute(cfScanModel);

            // Marked completed as soon as the scan request has been handed to the workflow engine,
            // and the successor is not called here.
            FlowStatus = FlowExecutionStatus.Completed;
            LogInfo(string.Format("Running flow finished for: {0}", FlowName));
        }
    }
}
