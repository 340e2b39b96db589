/*
 * Requests a TechDirect driver scan: on each call, ExecuteFlowStepAction builds the scan model
 * with a new TechDirectDriverScanMessageProducer and sends it through
 * WorkflowEngineManager.Execute.
 */
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanFlow
{
    public sealed class TechDirectDriverScanFlowRunner : FlowRunnerAbstract, ITechDirectDriverScanFlowRunner
    {
        public TechDirectDriverScanFlowRunner()
        {
            this.FlowStatus = FlowExecutionStatus.New;
            // DriversAndDownloadScanFlow is shared with the driver fix runner and with
            // DriversAndDownloadFlowRunner.
            this.FlowName = StepType.DriversAndDownloadScanFlow;
        }

        public override void ExecuteFlowStepAction()
        {
            TechDirectDriverScanMessageProducer TdDriverMsg = new TechDirectDriverScanMessageProducer();
            var message = TdDriverMsg.GetModelForTechDirectDriverScan();
            this.WorkflowEngineManager.Execute(message);
        }
    }
}
