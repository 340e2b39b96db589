/*
 * Reports a TechDirect scan as successful: ExecuteFlowStepAction fetches the success response from
 * SREMessageProducer and passes it to WorkflowEngineManager.Execute, with no check of scan results
 * here.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanFlow
{
    using Torritix.Services.SupportAssist.WorkflowEngine;
    using DiagnosticManager;
    public sealed class TechDirectResponseFlowRunner : FlowRunnerAbstract, ITechDirectResponseFlowRunner
    {
        public TechDirectResponseFlowRunner()
        {
            this.FlowStatus = FlowExecutionStatus.New;
            FlowName = StepType.TechDirectResponseFlow;
        }

        public override void ExecuteFlowStepAction()
        {
            // get the requied message
            var sucessmessage = SREMessageProducer.GetTechDirectScanSendSuccessResponse();

            WorkflowEngineManager.Execute(sucessmessage);
        }
    }
}
