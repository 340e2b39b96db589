/*
 * A flow step that builds the TechDirect spyware command and runs it through the workflow engine.
 * The message producer also returns, through an out list, the files found affected. When that list
 * is non-empty, the names are saved as one comma-separated string through DataAccess. Failures are
 * logged, recorded as a system scan error and flagged on the shared BaseInfo, without being
 * rethrown, so the base class still marks the step Completed.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanFlow;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.TechDirectScan.FlowRunners
{
    public sealed class TechDirectSpywareCommandScanFlow : FlowRunnerAbstract, ITechDirectSpywareCommandScanFlow
    {
        public TechDirectSpywareCommandScanFlow()
        {
            FlowStatus = FlowExecutionStatus.New;
            FlowName = StepType.TechDirectSpywareCommandScanFlow;
        }

        public override void ExecuteFlowStepAction()
        {
            try
            {
                IList<string> spywareAffectedFiles;
                BaseModel requestedCommand = new SREMessageProducer().GetTechDirectSpywareCommandScanMessage(out spywareAffectedFiles);
                // The command runs before anything is saved. If Execute throws, the affected-file
                // list is not stored.
                WorkflowEngineManager.Execute(requestedCommand);

                // A null or empty list skips the save, so earlier fix details are left untouched.
                if(spywareAffectedFiles != null && spywareAffectedFiles.Any())
                {
                    // Joins with commas, replaces each double quote with a space, then trims only
                    // the ends. For example, ["\"a.exe\"", "b.dll"] becomes " a.exe ,b.dll " and
                    // then "a.exe ,b.dll"; the inner space stays.
                    DataAccess.SaveAntiVirusFixDetails(string.Join(",", spywareAffectedFiles).Replace('\"', ' ').Trim());
                }
            }
            catch (Exception ex)
            {
                LogInfo("Error occurred while executing TechDirectSpywareCommandScanFlow " + ex.Message);
                HandlerUtilityWrapper.PopulateScanErrorDetails(ScanErrorTypes.SystemError, "Error occurred while running TD scan", true);
                if (ScanningInfo?.BaseInfo != null)
                {
                    ScanningInfo.BaseInfo.TechDirectScanErrorOccurred = true;
                }
            }
        }
    }
}
