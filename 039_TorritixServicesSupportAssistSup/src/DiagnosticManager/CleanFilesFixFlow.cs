using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// Launch clean garbage utility fix pcdr flow runner.
    /// </summary>
    public class CleanFilesFixFlow : BaseFlowRunner, ICleanFilesFixFlow
    {
        /// <summary>
        /// CleanFilesFixFlow constructor.
        /// </summary>
        public CleanFilesFixFlow()
        {
            FlowStatus = FlowExecutionStatus.New;
            FlowName = StepType.CleanFilesFixFlow;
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
        /// Function to execute clean garbage utility fix flow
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

            // Sends the fix command from the command table, not the scan command. The flow does
            // not check entitlement itself.
            var cfScanModel = SREMessageProducer.GetFixStepModel(CommandTable.CleanFilesFixSREHandler.MessageID.ToString(),
                                                                    CommandTable.CleanFilesFixSREHandler.Command.ToString());
            WorkflowEngineManager.Execute(cfScanModel);

            // Marked completed once the fix request is handed to the engine; the successor is not
            // called on this path.
            FlowStatus = FlowExecutionStatus.Completed;
            LogInfo(string.Format("Running flow finished for: {0}", FlowName));
        }
    }
}
