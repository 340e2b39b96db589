/*
 * Starts the hardware test step of a chained scan by sending a device-list request through the
 * workflow engine. ExecuteFlowStep skips the work and runs Sucessor when the shared cancel flag is
 * already set. Otherwise SendHardwareTestRequest builds the request and tags it with the parent
 * process ID and window handle. It then picks which script, if any, to attach, based on the flow
 * type in TriggerScanInfo. Failures are swallowed there, so the step still ends Completed;
 * instead, the catch either records a scan error or sets the cancel flag that later steps read.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using System;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Utilities = Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    public class HardwareTestFlowRunner : BaseFlowRunner, IHardwareTestFlowRunner
    {
        public HardwareTestFlowRunner()
        {
            this.FlowStatus = FlowExecutionStatus.New;
            this.FlowName = StepType.HardwareTestFlow;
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
        /// Launch Context
        /// </summary>
        public LaunchContext LaunchContext { get; set; }

        /// <summary>
        /// Executes the Flow Step.
        /// </summary>
        public void ExecuteFlowStep()
        {
            if (ScanningInfo.BaseInfo.IsCancelClicked)
            {
                this.LogInfo("Scan cancelled exiting HardwareTest message.");
                this.FlowStatus = FlowExecutionStatus.Completed;
                if (this.Sucessor != null)
                {
                    this.Sucessor.ExecuteFlowStep();
                }
                return;
            }
            this.LogInfo(string.Format("Running flow started for: {0}", this.FlowName));

            this.FlowStatus = FlowExecutionStatus.Running;
            this.SendHardwareTestRequest();
            this.FlowStatus = FlowExecutionStatus.Completed;

            this.LogInfo(string.Format("Running flow finished for: {0}", this.FlowName));
        }

        /// <summary>
        /// Sends HarwareTest Request
        /// </summary>
        private void SendHardwareTestRequest()
        {
            try
            {
                // Both values are read once from the shared TriggerScanInfo, so every branch below
                // sees the same flow type and request.
                BaseModel diagsRunToCompleteModelCopy = TriggerScanInfo.CurrentProcessingRequest;
                DiagnosticFlowType currentDiagsFlowType = TriggerScanInfo.DiagnosticFlowType;
                LogInfo(string.Format("diagnosticScanFlow in SendHardwareTestRequest set to {0}", currentDiagsFlowType.ToString()));

                BaseModel hardwareTestRequestMessage = PcDrMessageProducer.GetHardwareTestRunDiagsMessage(Utilities.CommandTable.PcDrHwDeviceListHandler.MessageID, Utilities.CommandTable.PcDrHwDeviceListHandler.Command);

                // Dictionary Add throws on a key that is already present, and that would land in
                // the catch below. The null-conditional reads store null when BaseInfo or its
                // values are missing.
                hardwareTestRequestMessage.MessageHeader.Message.Add(ERunDiags.ParentPID.ToString(), ScanningInfo?.BaseInfo?.PID);
                hardwareTestRequestMessage.MessageHeader.Message.Add(ERunDiags.ParentWindowHandle.ToString(), ScanningInfo?.BaseInfo?.ParentWindowHandle);

                // For Express, Script and DeviceID are copied from the current request as strings,
                // but only when that request carries Script; a DeviceID on its own is dropped.
                // Example: a payload of Script "S" and DeviceID 7 yields Script "S" and DeviceID
                // "7".
                if (currentDiagsFlowType == DiagnosticFlowType.Express && diagsRunToCompleteModelCopy != null
                    && diagsRunToCompleteModelCopy.MessageHeader != null && diagsRunToCompleteModelCopy.MessageHeader.Message != null)
                {
                    if (diagsRunToCompleteModelCopy.MessageHeader.Message.ContainsKey(ERunDiags.Script.ToString()))
                    {
                        if (diagsRunToCompleteModelCopy.MessageHeader.Message.ContainsKey(ERunDiags.Script.ToString()))
                        {
                            hardwareTestRequestMessage.MessageHeader.Message.Add(ERunDiags.Script.ToString(), diagsRunToCompleteModelCopy.MessageHeader.Message[ERunDiags.Script.ToString()].ToString());
                        }

                        if (diagsRunToCompleteModelCopy.MessageHeader.Message.ContainsKey(ERunDiags.DeviceID.ToString()))
                        {
                            hardwareTestRequestMessage.MessageHeader.Message.Add(ERunDiags.DeviceID.ToString(), diagsRunToCompleteModelCopy.MessageHeader.Message[ERunDiags.DeviceID.ToString()].ToString());
                        }
                    }
                }
                else if (currentDiagsFlowType == DiagnosticFlowType.QuickDiags || currentDiagsFlowType == DiagnosticFlowType.DiagNow)
                {
                    hardwareTestRequestMessage.MessageHeader.Message.Add(ERunDiags.Script.ToString(), TriggerScanInfo.ScriptList[0]);
                }
                else if (currentDiagsFlowType != DiagnosticFlowType.Handphantom && currentDiagsFlowType != DiagnosticFlowType.QuickDiags
                   && currentDiagsFlowType != DiagnosticFlowType.DiagNow && currentDiagsFlowType != DiagnosticFlowType.DriverScan)
                {
                    string pcd = SupportAssistProcessor.GetPcdrScriptMapping(currentDiagsFlowType);
                    LogInfo("PcdrScriptMapping value fetched as " + pcd);
                    hardwareTestRequestMessage.MessageHeader.Message.Add(ERunDiags.Script.ToString(), pcd);
                }

                this.WorkflowEngineManager.Execute(hardwareTestRequestMessage);
            }
            catch (Exception ex)
            {
                this.LogInfo("Exception occurred in SendHardwareTestRequest : " + ex.Message + " - " + ex.StackTrace);
                // For a TechDirect scan, the failure is recorded as FailedToLaunchSRE and flagged.
                // Any other scan is turned into a cancel, so later steps that test IsCancelClicked
                // take their skip path.
                if (ScanningInfo.BaseInfo.IsTechDirectScanInProgress)
                {
                    this.HandlerUtilityWrapper.PopulateScanErrorDetails(ScanErrorTypes.FailedToLaunchSRE, "Failed to launch SRE", true);
                    ScanningInfo.BaseInfo.TechDirectScanErrorOccurred = true;
                }
                else
                {
                    ScanningInfo.BaseInfo.IsCancelClicked = true;
                }
            }

        }
    }
}
