/*
 * Sends the result of the TechDirect scan antivirus precondition check: ExecuteFlowStepAction gets
 * that message from SREMessageProducer and hands it to WorkflowEngineManager.Execute, and nothing
 * here inspects or alters the message before it is sent.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanFlow
{
    using Torritix.Services.SupportAssist.WorkflowEngine;
    using DiagnosticManager;
    public sealed class TechDirectScanAntiVirusPreConditionsMetFlowRunner : FlowRunnerAbstract, ITechDirectScanAntiVirusPreConditionsMetFlowRunner
    {
        public TechDirectScanAntiVirusPreConditionsMetFlowRunner()
        {
            this.FlowStatus = FlowExecutionStatus.New;
            FlowName = StepType.IsTechDirectScanAntiVirusPreConditionsMet;
        }

        public override void ExecuteFlowStepAction()
        {
            // get the required message
            var resultMessage = SREMessageProducer.GetTechDirectScanAntiVirusPreConditionsMet();

            WorkflowEngineManager.Execute(resultMessage);
        }
    }
}
