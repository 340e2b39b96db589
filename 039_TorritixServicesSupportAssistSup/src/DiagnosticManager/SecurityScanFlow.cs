/*
 * Runs the security scan step after a cancel check and an entitlement check. When entitlement is
 * missing or any exception occurs, it sets a TechDirect scan error, sends a scan-complete response
 * to the UI handler and sets FactoryExecutionCompleted. The step never calls Sucessor.
 */
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// Launch Security Scan flow runner.
    /// </summary>
    public class SecurityScanFlow : BaseFlowRunner, ISecurityScanFlow
    {
        /// <summary>
        /// SecurityScanFlow constructor.
        /// </summary>
        public SecurityScanFlow()
        {
            FlowStatus = FlowExecutionStatus.New;
            FlowName = StepType.SecurityScanFlow;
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
        /// Function to execute security scan
        /// </summary>
        public void ExecuteFlowStep()
        {
            // The try covers the cancel check, the entitlement check and Execute, so an exception
            // from any of them reaches the failure path below.
            try
            {
                if (ScanningInfo.BaseInfo.IsCancelClicked)
                {
                    LogInfo("Scan cancelled exiting SecurityScanFlow.");
                    // On cancel the step returns at once: FlowStatus keeps its current value and
                    // no response is sent.
                    return;
                }
                LogInfo(string.Format("Running flow started for: {0}", FlowName));

                // Entitlement depends on the launch context: scheduled-scan contexts need
                // SecurityScan, and all others need SecuritySupportTabScan.
                if (!IsServiceEntitled(this))
                {
                    FlowStatus = FlowExecutionStatus.Completed;
                    LogInfo(string.Format("Scan is not entiteld for : {0}", FlowName));
                    HandlerUtility.SetTechDirectScanErrorAndTriggerFailureCallBack(ScanErrorTypes.ScanDirectoryNotFoundInRegistry, 
                        "Entitlement not available for the requested scan");                    
                    // The completion message is built from the SecurityFixUIStatusHandler IDs, the
                    // same as on the exception path.
                    WorkflowEngineManager.SendResponse(SREMessageProducer.GetScanCompleteMessage(CommandTable.SecurityFixUIStatusHandler.MessageID,
                        CommandTable.SecurityFixUIStatusHandler.Command));
                    LogInfo(string.Format("Running flow finished for: {0}", FlowName));
                    // Set on this failure path and in the catch block; the success path below does
                    // not set it.
                    ScanningInfo.BaseInfo.FactoryExecutionCompleted = true;
                    return;
                }

                // Unlike the DIY flow, this passes the workflow engine manager as the third
                // argument to the message builder.
                var scanModel = SREMessageProducer.GetSecurityScanMessage(CommandTable.SecurityScanHandler.MessageID.ToString(),
                                                                       CommandTable.SecurityScanHandler.Command.ToString(), 
                                                                       WorkflowEngineManager);
                // Completed is set only after Execute returns; if Execute throws, the catch block
                // sets it instead.
                WorkflowEngineManager.Execute(scanModel);      
                
                FlowStatus = FlowExecutionStatus.Completed;
                LogInfo(string.Format("Running flow finished for: {0}", FlowName));
            }
            catch(System.Exception ex)
            {
                // Any exception is logged, the flow is marked completed and the failure is
                // reported to callers waiting on the scan.
                LogInfo("Error occurred while executing security scan " + ex.Message);
                FlowStatus = FlowExecutionStatus.Completed;
                HandlerUtility.SetTechDirectScanErrorAndTriggerFailureCallBack(ScanErrorTypes.UnExpectedException,
                    "Error occurred while executing security scan");
                WorkflowEngineManager.SendResponse(SREMessageProducer.GetScanCompleteMessage(CommandTable.SecurityFixUIStatusHandler.MessageID,
                    CommandTable.SecurityFixUIStatusHandler.Command));
                ScanningInfo.BaseInfo.FactoryExecutionCompleted = true;
            }
        }
    }
}
