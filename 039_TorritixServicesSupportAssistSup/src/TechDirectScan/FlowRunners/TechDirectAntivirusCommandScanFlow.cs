/*
 * A flow step that builds the TechDirect antivirus command through SREMessageProducer and runs it
 * through the workflow engine. Any failure is logged, recorded as a system scan error and flagged
 * on the shared BaseInfo, without being rethrown. Because of that, the base ExecuteFlowStep still
 * marks the step Completed.
 */
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanFlow;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.TechDirectScan.FlowRunners
{
    public sealed class TechDirectAntivirusCommandScanFlow : FlowRunnerAbstract, ITechDirectAntivirusCommandScanFlow
    {
        public TechDirectAntivirusCommandScanFlow()
        {
            // The step starts as New, so ScanFactory.GetNextFlowStep will choose it.
            FlowStatus = FlowExecutionStatus.New;
            FlowName = StepType.TechDirectAntivirusCommandScanFlow;
        }

        public override void ExecuteFlowStepAction()
        {
            try
            {
                var requestedCommand = new SREMessageProducer().GetTechDirectAntiVirusCommandScanMessage();
                WorkflowEngineManager.Execute(requestedCommand);
            }
            catch(Exception ex)
            {
                LogInfo("Error occurred while executing TechDirectAntivirusCommandScanFlow " + ex.Message);
                HandlerUtilityWrapper.PopulateScanErrorDetails(ScanErrorTypes.SystemError, "Error occurred while running TD scan", true);
                // The error flag is set only when the shared scanning info exists, so a missing
                // BaseInfo does not raise a second exception inside the catch.
                if (ScanningInfo?.BaseInfo != null)
                {
                    ScanningInfo.BaseInfo.TechDirectScanErrorOccurred = true;
                }
            }
        }

    }
}
