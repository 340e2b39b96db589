/*
 * Shuts down the SRE session as a flow step. ExecuteFlowStepAction gets the terminate model from
 * SREMessageProducer and sends it through WorkflowEngineManager.Execute every time. This differs
 * from TerminatePcDrFlowRunner, which first checks the flow type and whether the UI is connected.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanFlow
{
    using Torritix.Services.SupportAssist.WorkflowEngine;
    using DiagnosticManager;
    using UtilityFiles;

    /// <summary>
    /// Terminate PCDR flow runner class
    /// </summary>
    public sealed class TerminateSREFlowRunner : FlowRunnerAbstract, ITerminateSREFlowRunner
    {
        public TerminateSREFlowRunner()
        {
            this.FlowStatus = FlowExecutionStatus.New;
            FlowName = StepType.TerminateSRE;
        }

        /// <summary>
        /// Executes flow execution
        /// </summary>
        public override void ExecuteFlowStepAction()
        {
            var pcdrAvailabilityMessage = SREMessageProducer.GetSreTerminateModel();
            WorkflowEngineManager.Execute(pcdrAvailabilityMessage);
        }
    }
}
