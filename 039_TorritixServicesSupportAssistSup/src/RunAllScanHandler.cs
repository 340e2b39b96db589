/*
 * Starts a manual run-all diagnostics scan from a UI request, or hands a scheduled request to
 * ScheduleScanHandler. UIScan acks first when the sender asks, and records the caller's PID and
 * window handle in DiagnosticsScanManager.ScanningInfo.BaseInfo. It then maps ScanType to a
 * DiagnosticFlowType, builds the scan request through HandlerUtility, and runs the RunAll scan
 * factory with a Manual launch context.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public class RunAllScanHandler : IRequestHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(RunAllScanHandler));

        #region Properties
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        [Dependency]
        public IScheduleScanHandler ScheduleScanHandler { get; set; }

        #endregion

        /// <summary>
        /// Passes the request on without a try block, so exceptions from RunAllScheduleScan reach
        /// the caller.
        /// </summary>
        public void ScheduleScan(BaseModel request)
        {
            this.ScheduleScanHandler.RunAllScheduleScan(request);
        }

        public void UIScan(BaseModel request)
        {
            try
            {
                Logger.Info($"Request received from cient:{request.MetaData.Source.ToString()} with MessageID: {request.MessageHeader.MessageID} and Command:{request.MessageHeader.Command}");
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info($"Ack message send with MessageID - {request.MessageHeader.MessageID} and Command - {request.MessageHeader.Command}");
                }

                this.ParesePIDAndHandle(request);
                // A null Message or a missing ScanType key gives "Default". A ScanType key holding
                // null throws here, and the catch below logs it.
                string scanType = request.MessageHeader.Message != null && request.MessageHeader.Message.ContainsKey("ScanType") ? request.MessageHeader.Message["ScanType"].ToString() : "Default";

                UtilityFiles.DiagnosticFlowType diagnosticFlowType;
                // Matching ignores case: "BSOD" selects BsodScan, "ManualCase" selects
                // ManualCaseFlow, and any other text, including "Default", selects the default
                // flow.
                if(scanType.ToLower().Equals("bsod"))
                {                    
                    diagnosticFlowType = UtilityFiles.DiagnosticFlowType.BsodScan;
                }
                else if (scanType.ToLower().Equals("manualcase"))
                {
                    diagnosticFlowType = UtilityFiles.DiagnosticFlowType.ManualCaseFlow;
                }
                else
                {
                    diagnosticFlowType = UtilityFiles.DiagnosticFlowType.Default;
                }

                var defaultScanRequest = HandlerUtility.TriggerBuildScanInfo(request, diagnosticFlowType, null);
                Logger.Info($"Run-All call started with scan type :{scanType.ToString()} and launch context : {LaunchContext.Manual.ToString()}");
                DiagnosticsScanManager.StartAndRunScanFactory(DiagnosticManager.ScanFactoryType.RunAll, LaunchContext.Manual, defaultScanRequest);
                Logger.Info($"Run-All call finished with scan type :{scanType.ToString()} and launch context : {LaunchContext.Manual.ToString()}");

            }
            catch (Exception ex)
            {
                
                Logger.Error($"Error occured while running RunALL UI scan. Details: {ex.Message}");
            }
        }

        /// <summary>
        /// Both fields are written on every call, so values left from an earlier request are
        /// cleared when the new one lacks them. A null Message clears both. Values that are present
        /// are stored as their ToString text.
        /// </summary>
        private void ParesePIDAndHandle(BaseModel request)
        {
            if (request.MessageHeader.Message == null)
            {
                DiagnosticsScanManager.ScanningInfo.BaseInfo.PID = string.Empty;
                DiagnosticsScanManager.ScanningInfo.BaseInfo.ParentWindowHandle = string.Empty;
                return;
            }

            DiagnosticsScanManager.ScanningInfo.BaseInfo.PID = request.MessageHeader.Message.ContainsKey("ParentPID") ? request.MessageHeader.Message["ParentPID"].ToString() : string.Empty;
            DiagnosticsScanManager.ScanningInfo.BaseInfo.ParentWindowHandle = request.MessageHeader.Message.ContainsKey("ParentWindowHandle") ? request.MessageHeader.Message["ParentWindowHandle"].ToString() : string.Empty;
        }
    }
}
