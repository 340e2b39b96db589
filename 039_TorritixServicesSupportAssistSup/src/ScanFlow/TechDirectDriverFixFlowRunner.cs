/*
 * Requests a TechDirect driver fix: ExecuteFlowStepAction builds the fix model with a fresh
 * TechDirectDriverScanMessageProducer and sends it through WorkflowEngineManager.Execute.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanFlow
{
    using Torritix.Services.SupportAssist.WorkflowEngine;
    using DiagnosticManager;
    public sealed class TechDirectDriverFixFlowRunner: FlowRunnerAbstract, ITechDirectDriverFixFlowRunner
    {
        public TechDirectDriverFixFlowRunner()
        {
            this.FlowStatus = FlowExecutionStatus.New;
            // This runner uses the same FlowName as the driver scan runners, so FlowName alone
            // does not tell this step apart from them.
            this.FlowName = StepType.DriversAndDownloadScanFlow;
        }

        public override void ExecuteFlowStepAction()
        {
            TechDirectDriverScanMessageProducer TdDriverMsg = new TechDirectDriverScanMessageProducer();
            var message = TdDriverMsg.GetModelForTechDirectDriverFix();
            this.WorkflowEngineManager.Execute(message);
        }
    }
}
