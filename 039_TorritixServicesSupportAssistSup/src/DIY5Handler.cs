using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;
using System.Collections.Generic;
using DomainModel = Torritix.Services.SupportAssist.DomainModel;
using ScanType = Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager.ScanType;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Handles the network DIY troubleshoot step. It starts the guided scan from the UI, forwards
    /// wireless troubleshoot requests under a progress timeout, stores the analysis result and
    /// reports status or error to the UI.
    /// </summary>
    public class DIY5Handler : IRequestHandler, IAckHandler
    {
        #region "Loging property"
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DIY5Handler), string.Empty);
        #endregion

        #region "Dependencies"
        /// <summary>
        /// Dependency class to notify the workflow engine from core agent
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; } // This will not be null after constructor is called and WorkflowEngineManager will be initialized by unity.

        /// <summary>
        /// this class will hold the reference of dataaccess.
        /// NOTE : DO NOT CACHE THIS VALUE. SERVICE AGENT WILL CLOSE THE DB CONNECTION ON REQUEST COMPLETION.
        /// FOR EVERY REQUEST WE NEED TO GET THE REFERENCE BY DERIVING.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; } // This will not be null after constructor is called and DataAccess Manager will be initialized by unity.

        /// <summary>
        /// Dependency class for reference of diagnostic manager
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; } // This will not be null after constructor is called and DiagnosticsManager will be initialized by unity.

        [Dependency]
        public IMessageTracker MessageTracker { get; set; }
        
        /// <summary>
        /// this class will hold the reference of ApplicationErrorHandler.
        /// </summary>
        [Dependency]
        public IApplicationErrorHandler AppErrorHandler { get; set; }

        #endregion

        #region"Handler response"

        /// <summary>
        /// This method acts as response handler to all the Acks
        /// </summary>
        /// <param name="request"></param>
        public void Ack(DomainModel.BaseModel request)
        {
            try
            {
                // Any ack, including one carrying error details, counts as progress and restarts
                // the SRE timeout. That is why the reset comes before the error check.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);
                if(request.MessageHeader.ErrorDetails != null)
                {
                    SendErrorStatusToUi(request);
                    // An error ack is reported to the UI and leaves the current job id unchanged.
                    return;
                }
                //needed to check current id if it is not qualified with agent, else will cause flow issue
                DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.UpdateCurrentJobId(request);
            }
            catch(Exception e)
            {
                // Ack failures are only logged. The UI gets no message and the scan is not
                // stopped.
                Logger.Error("Error occurred in while processing Ack request. Details: " + e.Message);
            }
        }
        #endregion

        #region "Handler request"

        /// <summary>
        /// This is where the core agent handles the diagnostic request from the ui
        /// </summary>
        /// <param name="request"></param>
        public void UITroubleshoot(DomainModel.BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // Scan info is pointed at the DIY5 SRE troubleshoot command before the scan
                // starts, so later messages of this scan use it.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.MessageID = CommandTable.DIY5SRETroubleShootHandler.MessageID;
                DiagnosticsScanManager.ScanningInfo.BaseInfo.Command = CommandTable.DIY5SRETroubleShootHandler.Command;
                // The message must be a Dictionary<string, object> holding the Type key. Otherwise
                // the cast or the lookup throws and the scan is not started.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName = ((Dictionary<string, object>)request.MessageHeader.Message)[EDIYMessage.Type.ToString()].ToString();
                Logger.Info(DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName + " scan started for: " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command + " with LaunchContext: UI");
                //Starts the diagnostic request from ui
                DiagnosticScanInformation diagnosticScanInformation = HandlerUtility.TriggerBuildScanInfo(request, DiagnosticFlowType.NetworkAdapterDIYScans, null);              
                // The "finished" line below is written only after this call returns.
                DiagnosticsScanManager.StartAndRunScanFactory(ScanFactoryType.DIYTroubleShootFactory, LaunchContext.UI, diagnosticScanInformation);
                
                Logger.Info(DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName + " scan finished for: " + request.MessageHeader.MessageID + " -" + request.MessageHeader.Command + " with LaunchContext: UI");
            }
            catch (Exception e)
            {
                Logger.Error("Exception occurred in while processing UITroubleshoot request. Details: " + e.Message);
            }
        }
        public void TroubleshootWirelessComplete(DomainModel.BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }
                // Unregister before handling the result so the timeout callback cannot fire while
                // the completion is processed. This holds whether the completion carries an error
                // or not.
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                if (request.MessageHeader.ErrorDetails != null)
                {
                    SendErrorStatusToUi(request);

                    //Resume the scan
                    DiagnosticsScanManager.ResumeScan();
                }
                else
                {
                    // ProcessComplete resumes the scan itself, or terminates the session on failure.
                    ProcessComplete(request);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error occured in TroubleshootWirelessComplete. Details: " + e.Message);
                // If an exception is thrown before ResumeScan, it goes to the application error
                // handler and the scan is not resumed.
                AppErrorHandler.HandleError("20005", true, e);
            }
        }

        /// <summary>
        /// Method to handle troubleshoot wireless request
        /// </summary>
        /// <param name="request"></param>
        public void TroubleshootWireless(DomainModel.BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // The timeout is registered before the request is forwarded, so a reply or
                // progress ack that comes back quickly already finds the SRE key. If nothing
                // arrives within the limit, HandleTimeOutMessage raises the error.
                MessageTracker.Register(MessageTrackerTimeOutKey.SRE, HandleTimeOutMessage, 300);
                WorkflowEngineManager.SendResponse(request);
                Logger.Info(string.Format("Formed message for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }
            catch (Exception e)
            {
                Logger.Error("Error occured in TroubleshootWireless. Details: " + e.Message);
                AppErrorHandler.HandleError("20005", true, e);
            }
        }
        #endregion
        private void HandleTimeOutMessage()
        {
            // The timeout is reported through the same error handler and code as failures in the
            // wireless handlers.
            AppErrorHandler.HandleError("20005", true,new Exception("Progress Timeout for DIY5 flow"));
        }


        /// <summary>
        /// Sends ui message for troubleshoot status
        /// </summary>
        /// <param name="request">Request model</param>
        private void SendTroubleShootStatusToUi(DomainModel.BaseModel request)
        {
            // This is an event to the UI that asks for an ack. The request's version is copied so
            // the UI reads the reply in the same message version.
            DomainModel.BaseModel response = new DomainModel.BaseModel
            {
                MetaData = new DomainModel.MetaData
                {
                    Source = ClientSource.CoreAgent,
                    Target = ClientSource.UI,
                    AckRequired = true,
                    MessageType = MessageType.Event,
                    Version = request.MetaData.Version
                },
                MessageHeader = new DomainModel.MessageHeader
                {
                    Command = SREMessageProducer.GetCommandMessageID(request),
                    MessageID = CommandTable.DIY1UIErrorHandler.MessageID,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };

            ((Dictionary<string, object>)response.MessageHeader.Message).Add(EDIYMessage.Info.ToString(), SREMessageProducer.GetInfoReceived(request));
            WorkflowEngineManager.SendResponse(response);
            Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
        }

        /// <summary>
        /// Sends ui message for error status
        /// </summary>
        /// <param name="request">Request model</param>
        private void SendErrorStatusToUi(DomainModel.BaseModel request)
        {
            DomainModel.BaseModel response = new DomainModel.BaseModel
            {
                MetaData = new DomainModel.MetaData
                {
                    Source = ClientSource.CoreAgent,
                    Target = ClientSource.UI,
                    AckRequired = true,
                    MessageType = MessageType.Event,
                    Version = request.MetaData.Version
                },
                MessageHeader = new DomainModel.MessageHeader
                {
                    Command = SREMessageProducer.GetCommandMessageID(request),
                    MessageID = CommandTable.DIY1UIErrorHandler.MessageID,
                    Status = (request.MessageHeader.ErrorDetails==null),
                    Message = new Dictionary<string, object>()
                }
            };
            // The error details of the request are passed on to the UI unchanged.
            response.MessageHeader.ErrorDetails = request.MessageHeader.ErrorDetails;
            ((Dictionary<string, object>)response.MessageHeader.Message).Add(EDIYMessage.Info.ToString(), "DIY005");
            WorkflowEngineManager.SendResponse(response);
            Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
        }
        /// <summary>
        /// Method for Process Complete
        /// </summary>
        /// <param name="request"></param>
        public void ProcessComplete(DomainModel.BaseModel request)
        {
            try
            {
                // SaveDIYNetworkAnalysis takes these four values by position: handler name,
                // analysis status, current scanning id, info text.
                string[] parameter = new string[4];
                //need to update the current job id in scan info to eliminate flow issue if it is not agent qualified guid
                DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.UpdateCurrentJobId(request);
                parameter[0] = DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName;
                parameter[1] = SREMessageProducer.GetAnalysisStatus(request);
                parameter[2] = DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID;
                // Info is optional in the message. When the key is absent, an empty string is
                // stored.
                parameter[3] =  ((Dictionary<string,object>)request.MessageHeader.Message).ContainsKey(EDIYMessage.Info.ToString()) ?((Dictionary<string, object>)request.MessageHeader.Message)[EDIYMessage.Info.ToString()].ToString(): string.Empty;

                // The result is saved before the UI is told. If the save fails, no status message
                // is sent, the scan is not resumed here, and the catch ends the session.
                DataAccess.SaveDIYNetworkAnalysis(parameter);
                //Create message details for send to server and save json comand details 
                if (request.MessageDetails != null)
                {
                    HandlerUtility.SerializeMessageDetails(request, ScanType.DIY, DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName);
                }

                // Return aync message back to ui
                SendTroubleShootStatusToUi(request);

                //Resume the scan
                DiagnosticsScanManager.ResumeScan();
            }
            catch (Exception e)
            {
                // On any failure the UI gets a DIY error event and the session is terminated
                // instead of resumed.
                WorkflowEngineManager.SendResponse(SREMessageProducer.SendDIYErrorStatusToUi(CommandTable.DIY1UIErrorHandler.Command, "DIY5", "DIY005"));
                WorkflowEngineManager.TerminateSession(request);
                Logger.Error("Error occurred in while processing ProcessComplete. Details: " + e.Message);
            }
        }
    }
}
