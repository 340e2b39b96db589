using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// Launch prep step flow runner.
    /// </summary>
    public class PrepStepFlow : BaseFlowRunner, IPrepStepFlow
    {
        /// <summary>
        /// Static, so it is shared by every PrepStepFlow instance in the process. Once set, the
        /// prep step is skipped for later scheduled scans in the same web socket session.
        /// </summary>
        private static string SRESessionID = string.Empty;

        /// <summary>
        /// PrepStepFlow constructor
        /// </summary>
        public PrepStepFlow()
        {
            FlowStatus = FlowExecutionStatus.New;
            FlowName = StepType.PrepStep;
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
        /// Function to execute prep step flow
        /// </summary>
        public void ExecuteFlowStep()
        {
            // On cancel the flow still marks itself completed and hands control to its successor,
            // so later steps can run their own cancel handling.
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

            // The prep step only applies to scheduled scans; in any other context it passes
            // straight through to the next step.
            if (!HandlerUtility.IsScheduleScanContext(LaunchContext))
            {
                LogInfo(string.Format("Prepstep not required in this context:{0}, running the next flow step.", LaunchContext.ToString()));
                FlowStatus = FlowExecutionStatus.Completed;
                if (Sucessor != null)
                {
                    Sucessor.ExecuteFlowStep();
                }
                return;
            }

            // Skips the step if it has already run in the current session or if a manual case started the
            // scheduled scan.
            if ((!string.IsNullOrEmpty(SRESessionID) && SRESessionID == WorkflowEngineManager.SessionManager.GetWebSocketSessionId(ClientSource.UI)) || (ScanningInfo.BaseInfo.IsScheduleScanTriggerFromManualCase))
            {
                if (ScanningInfo.BaseInfo.IsScheduleScanTriggerFromManualCase)
                {
                    LogInfo("Prepestep execution skipped, Reason: Schedule scan triggered from Manual case creation.");
                }
                else
                {
                    LogInfo("Prepestep already executed.");
                }
                FlowStatus = FlowExecutionStatus.Completed;
                if (Sucessor != null)
                {
                    Sucessor.ExecuteFlowStep();
                }
                return;
            }
            // The session ID is saved before the prep message is sent, so a later call skips the
            // step even if this send fails.
            SRESessionID = WorkflowEngineManager.SessionManager.GetWebSocketSessionId(ClientSource.UI);

            LogInfo(string.Format("Running flow started for: {0}", FlowName));

            var prepModel = SREMessageProducer.GetPrepStepMessage();
            // Unlike the skip paths, this path does not call the successor after the prep message
            // is sent.
            WorkflowEngineManager.Execute(prepModel);

            FlowStatus = FlowExecutionStatus.Completed;
            LogInfo(string.Format("Running flow finished for: {0}", FlowName));
        }        
    }
}
