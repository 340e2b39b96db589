/*
 * Asks for the system readiness check: ExecuteFlowStepAction takes the PcDr check model from
 * SREMessageProducer and sends it through WorkflowEngineManager.Execute.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanFlow
{
    using Torritix.Services.SupportAssist.WorkflowEngine;
    using DiagnosticManager;
    using UtilityFiles;

    public sealed class SystemReadinessFlowRunner : FlowRunnerAbstract, ISystemReadinessFlowRunner
    {
        public SystemReadinessFlowRunner()
        {
            this.FlowStatus = FlowExecutionStatus.New;
            FlowName = StepType.IsSystemReady;
        }

        public override void ExecuteFlowStepAction()
        {
            // get the requied message
            var securityMessage = SREMessageProducer.GetPcDrCheckModel();
            // Sets IsTDScan to true in the payload; Add throws if the model already holds that
            // key.
            securityMessage.MessageHeader.Message.Add("IsTDScan", true);
            WorkflowEngineManager.Execute(securityMessage);
        }
    }
}
