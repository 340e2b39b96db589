/*
 * Decides whether the PcDr session must be shut down, and sends the terminate request when it
 * must. Unlike the other runners, it has no cancel check, so it runs even after a cancel, and it
 * never calls Sucessor. FlowStatus goes to Running and then Completed around the decision.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    public class TerminatePcDrFlowRunner : BaseFlowRunner, ITerminatePcDrFlowRunner
    {
        public TerminatePcDrFlowRunner()
        {
            this.FlowStatus = FlowExecutionStatus.New;
            this.FlowName = StepType.TerminatePcDr;
        }

        /// <summary>
        /// Flow Name
        /// </summary>
        public StepType FlowName { get; set; }

        /// <summary>
        /// FLow Execution status
        /// </summary>
        public FlowExecutionStatus FlowStatus { get; set; }

        /// <summary>
        /// Successor flow
        /// </summary>
        public IFlowRunner Sucessor { get; set; }

        /// <summary>
        /// LaunchContext
        /// </summary>
        public LaunchContext LaunchContext { get; set; }

        /// <summary>
        /// Executes the Flow Step.
        /// </summary>
        public void ExecuteFlowStep()
        {
            this.LogInfo(string.Format("Running flow started for: {0}", this.FlowName));

            this.FlowStatus = FlowExecutionStatus.Running;

            //Curr support to terminate PCDR on UI close(only for legacy or TechDirect HwFactoryDiags launched scan).
            if ((TriggerScanInfo.DiagnosticFlowType == DiagnosticFlowType.SREScan || SREMessageProducer.GetCurrentFactoryType() == ScanFactoryType.TechDirectHardwareTestFactory)
                && !WorkflowEngineManager.SessionManager.IsClientConnected(ClientSource.SupportAssistUI))
            {
                LogInfo(string.Format("PcDr termination is required as either TD scan is in progress or Current DiagnosticFlowType = {0} and IsUIOpenState = False", TriggerScanInfo.DiagnosticFlowType.ToString()));

                // The terminate request reuses the cancel-on-error builder, passing the
                // "Terminate" and "Session" arguments.
                BaseModel pcDrTerminateModel = SREMessageProducer.GetSRECancelScanOnErrorMessage("Terminate", "Session");
                this.WorkflowEngineManager.Execute(pcDrTerminateModel);
            }
            else
            {
                LogInfo(string.Format("PcDr termination is not required as Current DiagnosticFlowType = {0} and IsUIOpenState = True", TriggerScanInfo.DiagnosticFlowType.ToString()));
            }

            // Execute is not wrapped in a try/catch, so if it throws, FlowStatus stays at Running.
            this.FlowStatus = FlowExecutionStatus.Completed;

            this.LogInfo(string.Format("Running flow finished for: {0}", this.FlowName));
        }
    }
}
