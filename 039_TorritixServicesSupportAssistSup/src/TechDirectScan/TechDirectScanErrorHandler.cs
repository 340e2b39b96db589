/*
 * Reacts to a failed TechDirect scan by reporting a remote-command workflow status and, when the
 * error asks for it, tearing the scan down. The status is the enum member whose name matches the
 * scan error type, or FAILED when none matches. Teardown sends the workflow engine a terminate
 * request when PcDr is connected, then asks SRE to terminate when a process named SRE is running,
 * and finally marks factory execution as complete. The status is reported whether or not teardown
 * ran. Dependencies are injected by Unity through the [Dependency] properties.
 */
using System;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Unity;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure.RemoteCommandExecution;
using System.Diagnostics;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.TechDirectScan
{
    public class TechDirectScanErrorHandler : ITechDirectScanErrorHandler, IScanErrorHandler
    {
        #region Dependency Properties
        /// <summary>
		/// WorkflowEngine Manager property
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// ScanManager property
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        /// <summary>
        /// Data Access property
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// SupportAssist remote command processor.
        /// </summary>
        [Dependency]
        public ISupportAssistRemoteCommandProcessor SupportAssistRemoteCommandProcessor { get; set; }
        #endregion

        #region Public methods
        /// <summary>
        /// Error Hanlder for TechDirect during scan failure
        /// </summary>
        /// <param name="scanError"></param>
        public void HandleError(ScanError scanError)
        {
            // Any failure is logged and not rethrown, so a scan error never propagates to the
            // caller.
            try
            {
                logger.Debug("Inside HandleError");
                // Without an error or scan state, the call returns before any status is reported.
                if (scanError == null || DiagnosticsScanManager == null || DiagnosticsScanManager.ScanningInfo == null || DiagnosticsScanManager.ScanningInfo.BaseInfo == null)
                    return;

                //TD Session Errors to Remote command WorkflowExecution status
                RemoteCommandWorkflowExecutionStatusEnum workflowExecStatus = Enum.TryParse(scanError.ErrorTypes.ToString(), out RemoteCommandWorkflowExecutionStatusEnum result) ? result : RemoteCommandWorkflowExecutionStatusEnum.FAILED;

                logger.Info("Sending error response during TechDirect scan with errorReason : " + scanError.ErrorReason);
                
                // Teardown order is the PcDr session first, then SRE, then the completion flag.
                if (scanError.IsTerminateScanRequired == true)
                {
                    TerminatePcDrSession();
                    TerminateExistingSreProcess();
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.FactoryExecutionCompleted = true;
                }                

                // This runs on both paths, with or without termination.
                SupportAssistRemoteCommandProcessor.NotifyCurrentRemoteCommandExecutionStatus(workflowExecStatus);

            }
            catch (Exception scanErrorHandlerException)
            {
                logger.Error("Exception while sending TDErrorResponse: {0}", scanErrorHandlerException);
            }
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Counts running processes named "SRE" through Process.GetProcessesByName, returning 0
        /// when none are found.
        /// </summary>
        private int GetSREProcessCount()
        {
            int processCount = 0;
            Process[] sreProcess = Process.GetProcessesByName("SRE");
            if (sreProcess != null)
            {
                processCount = sreProcess.Length;
            }
            return processCount;
        }
        /// <summary>
        /// Builds the SRE terminate request: ack required, signed with the workflow engine's
        /// session signature, and carrying the reason "TD scan failure".
        /// </summary>
        private BaseModel GetTerminateSREMessage()
        {
            BaseModel baseModel = new BaseModel();
            baseModel.MetaData = new MetaData()
            {
                Source = ClientSource.WorkFlowEngine,
                Target = ClientSource.SRE,
                Version = "1.0.0",
                MessageType = MessageType.Request,
                AckRequired = true,
                SessionSignature = WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.WorkFlowEngine)
            };
            baseModel.MessageHeader = new MessageHeader()
            {
                Command = CommandTable.SRETerminateHandler.Command,
                MessageID = CommandTable.SRETerminateHandler.MessageID,
                Message = new System.Collections.Generic.Dictionary<string, dynamic>()
            };
            baseModel.MessageHeader.Message.Add(ETerminate.Reason.ToString(), "TD scan failure");
            return baseModel;
        }
        
        /// <summary>
        /// Terminate SRE Process
        /// </summary>
        private void TerminateExistingSreProcess()
        {
            // Nothing is sent when the workflow engine manager is not injected or when no SRE
            // process is running.
            if (WorkflowEngineManager != null)
            {
                //Terminate SRE if exist
                if (GetSREProcessCount() > 0)
                {
                    var terminateSREMessage = GetTerminateSREMessage();
                    if (terminateSREMessage != null)
                    {
                        WorkflowEngineManager.Execute(terminateSREMessage);
                    }
                }
            }
        }

        private void TerminatePcDrSession()
        {
            //Terminate PCDR
            if (WorkflowEngineManager != null)
            {
                // The terminate request is sent only when the connection state is Connected.
                // A session that is not connected is left as it is.
                if (DiagnosticsScanManager.ScanningInfo.BaseInfo.PcDrConnState == PcDrConnectionState.Connected)
                {
                    // The terminate request goes back to the workflow engine itself, with no ack
                    // and no message dictionary.
                    var message = new BaseModel
                    {
                        MetaData = new MetaData
                        {
                            Source = ClientSource.WorkFlowEngine,
                            Target = ClientSource.WorkFlowEngine,
                            Version = "1.0.0",
                            MessageType = MessageType.Request,
                            AckRequired = false,
                        },

                        MessageHeader = new MessageHeader()
                        {
                            MessageID = CommandTable.TerminateHandler.MessageID,
                            Command = CommandTable.TerminateHandler.Command,
                        }
                    };
                    WorkflowEngineManager.Execute(message);
                }
            }
        }
        #endregion
        #region Private variables
        /// <summary>
        /// One static logger is shared by every instance of the handler.
        /// </summary>
        private static readonly ILogger logger = LogManager.GetLogger(typeof(TechDirectScanErrorHandler));        
        #endregion
    }
}
