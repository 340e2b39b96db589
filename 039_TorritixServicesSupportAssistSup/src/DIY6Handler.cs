/*
 * Runs the DIY6 diagnostic flow between the UI, the DIY client and the diagnostics manager. A UI
 * request starts a DIYTroubleShootFactory scan; the client's Troubleshoot, status and completion
 * messages then move the flow along. Troubleshoot arms an SRE timeout that later client messages
 * reset and that a fix-free scan completion or a fix completion unregisters; if it expires, error
 * "20005" goes to the application error handler. Scan and fix results are read from the request's
 * Message dictionary, saved as AntiVirus records with their detail lists, and summarised to the UI
 * as a DIY6ScanUIStatus response. State shared across calls, such as the DIY handler name and
 * current scanning ID, lives in DiagnosticsScanManager.ScanningInfo.BaseInfo.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Diagnostic = Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using ScanType = Torritix.Services.SupportAssist.UtilityFiles.ScanType;
using Utilities = Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Serves both request messages and acknowledgements for DIY6. Each public method wraps its
    /// work in try/catch, so a bad message ends in a log entry and, for the completion handlers, an
    /// error status to the UI rather than a thrown exception.
    /// </summary>
    public class DIY6Handler : IRequestHandler,IAckHandler
    {
        /// <summary>
        /// Static, so one logger is shared by every instance of this handler.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DIY6Handler), "");

        /// <summary>
        /// The [Dependency] properties are set by Unity property injection when the container
        /// resolves this handler; no constructor here assigns them.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Its ScanningInfo.BaseInfo holds the state that links separate messages: the handler
        /// name, the message ID and command, and the scanning ID that saved records are tagged
        /// with.
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        /// <summary>
        /// Tracks the SRE timeout. Troubleshoot registers it, Ack and the status and completion
        /// handlers reset it, and ScanComplete (when no fixes exist) or FixComplete unregisters it.
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        [Dependency]
        public IApplicationErrorHandler AppErrorHandler { get; set; }

        /// <summary>
        /// Treats every acknowledgement as progress. An ack carrying ErrorDetails is passed on to
        /// the UI as a failed status; any other ack updates the current job ID.
        /// </summary>
        public void Ack(BaseModel request)
        {
            try
            {
                // Reset runs before the error check, so an error ack still counts as activity and
                // does not also trigger the timeout error.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                if (request.MessageHeader.ErrorDetails != null)
                {
                    SendCompleteStatusToUi(request);
                }
                else
                {
                    // Only acks without errors reach this step, so a failed ack never replaces the
                    // recorded job ID.
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.UpdateCurrentJobId(request);
                }
            }
            catch (Exception ex)
            {
                // Failures here are only logged; the UI receives nothing and the timeout is not
                // touched.
                Logger.Error("Error occurred in while processing Ack request. Details: " + ex.Message);
            }
        }

        /// <summary>
        /// Starts a DIY6 scan from the UI. It records the command identity and handler name in
        /// shared state, builds scan info for the DIY6 flow type, then runs the troubleshoot scan
        /// factory with a User launch context.
        /// </summary>
        public void UITroubleshoot(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                // The acknowledgement goes out before any scan work, so the client is answered
                // even if the scan later fails.
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }
                // MessageID and Command come from the DIY6TroubleShootHandler command-table entry,
                // not from the incoming request.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.MessageID = Utilities.CommandTable.DIY6TroubleShootHandler.MessageID.ToString();
                DiagnosticsScanManager.ScanningInfo.BaseInfo.Command = Utilities.CommandTable.DIY6TroubleShootHandler.Command.ToString();
                // The handler name is the Message dictionary's Type entry, or an empty string when
                // that key is absent. Later logs, saved AntiVirus records and
                // SerializeMessageDetails all use this value. If Message is not a
                // Dictionary<string, object>, the cast throws and the catch below logs it.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName = ((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(EDIYMessage.Type.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[EDIYMessage.Type.ToString()].ToString() : string.Empty;
                Logger.Info(DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName+" scan started for: " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command + " with LaunchContext: UI");
                // DiagnosticFlowType.DIY6 selects the flow; the third argument is passed as null.
                var diagnosticScanInformation = HandlerUtility.TriggerBuildScanInfo(request, DiagnosticFlowType.DIY6, null);
                DiagnosticsScanManager.StartAndRunScanFactory(Diagnostic.ScanFactoryType.DIYTroubleShootFactory, LaunchContext.User, diagnosticScanInformation);
                // Written once StartAndRunScanFactory returns.
                Logger.Info(DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName + " scan finished for: " + request.MessageHeader.MessageID + " -" + request.MessageHeader.Command + " with LaunchContext: UI");
            }
            catch(Exception ex)
            {
                // Only logged; unlike Troubleshoot, no 20005 error is raised here.
                Logger.Error(string.Format("Exception occurred in while processing {0} UITroubleshoot request: {1} ", DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName, ex));
            }
        }
        /// <summary>
        /// Passes the request on through WorkflowEngineManager.SendResponse and then starts the SRE
        /// timeout that the rest of the flow keeps alive.
        /// </summary>
        public void Troubleshoot(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }
                // The request object itself is sent onward; no new message is built.
                WorkflowEngineManager.SendResponse(request);
                Logger.Info(string.Format("Response sent for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                // The timer starts only after the send succeeds. If no reset or unregister for the
                // SRE key arrives within 300 (units set by MessageTracker), HandleTimeOutMessage
                // runs.
                MessageTracker.Register(MessageTrackerTimeOutKey.SRE, HandleTimeOutMessage, 300);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception occurred in while processing {0} Troubleshoot request: {1} ", DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName, ex));
                // A failure while sending is reported as application error "20005", the same code
                // the timeout uses.
                AppErrorHandler.HandleError("20005", true, ex);
            }
        }

        /// <summary>
        /// Timeout callback. No exception exists when the timer fires, so one is built to carry the
        /// message to the error handler.
        /// </summary>
        private void HandleTimeOutMessage()
        {
            AppErrorHandler.HandleError("20005", true,new Exception("Progress Timeout for DIY6 flow"));
        }

        /// <summary>
        /// Progress message during the scan. It only resets the timeout; the UI hears about it only
        /// when it carries ErrorDetails.
        /// </summary>
        public void ScanStatus(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                if (request.MessageHeader.ErrorDetails != null)
                {
                    SendCompleteStatusToUi(request);
                }
            }
            catch(Exception ex)
            {
                Logger.Error(string.Format("Exception occurred in while processing {0} ScanStatus request: {1} ", DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName, ex));
            }
        }

        /// <summary>
        /// Handles the end of the scan phase. It saves the scan counters and the list of available
        /// fixes. If there are no fixes, it finishes the flow through TroubleshootComplete;
        /// otherwise it leaves the timer running and waits for fix messages.
        /// </summary>
        public void ScanComplete(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                // On error the UI gets a failed status and the method returns before parsing. The
                // timeout stays registered after this return.
                if (request.MessageHeader.ErrorDetails != null)
                {
                    SendCompleteStatusToUi(request);
                    return;
                }
                // FixesAvailable is read without a ContainsKey check. A missing key throws, so the
                // catch block sends DIY005 and ends the session. The value is later cast to
                // JArray.
                var obj = ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.FixesAvailable.ToString()];
                // Each counter falls back to 0 (RebootRequired to false) when its key is absent;
                // Convert.ToInt32 also parses numeric strings, for example "12" becomes 12.
                // ScanType is SCAN and Status is Success whatever the counts are.
                var scanDetail = new AntiVirus
                {
                    FilesScanned = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.FilesScanned.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.FilesScanned.ToString()] : 0),
                    VirusDetected = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.VirusDetected.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.VirusDetected.ToString()] : 0),
                    VirusDeleted = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.VirusDeleted.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.VirusDeleted.ToString()] : 0),
                    SpywareDetected = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.SpywareDetected.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.SpywareDetected.ToString()] : 0),
                    SpywareDeleted = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.SpywareDeleted.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.SpywareDeleted.ToString()] : 0),
                    MarkedForDeletion = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.MarkedForDeletion.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.MarkedForDeletion.ToString()] : 0),
                    TotalUnknowns = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.TotalUnknowns.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.TotalUnknowns.ToString()] : 0),
                    UploadedtoSGS = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.UploadedtoSGS.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.UploadedtoSGS.ToString()] : 0),
                    RebootRequired = Convert.ToBoolean(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.RebootRequired.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.RebootRequired.ToString()] : false),
                    ElapsedTime = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.ElapsedTime.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.ElapsedTime.ToString()] : 0),
                    ScanType = ScanType.SCAN.ToString(),
                    ScanningID =DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID,
                    Status = ScanFinalResult.Success.ToString(),
                    DIY = DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName,
                    LaunchContext = LaunchContext.User.ToString()
                };
                // Each JArray element becomes an AntiVirusDetails with ID, Description and Path. A
                // field that is missing from an element converts to an empty string, because
                // Convert.ToString(null) returns String.Empty.
                var fixesAvailable = ((JArray)obj).Select(x => new AntiVirusDetails
                {
                    ID = Convert.ToString(x["ID"]),
                    Description = Convert.ToString(x["Description"]),
                    Path = Convert.ToString(x["Path"])
                }).ToList();
                // Scan details are saved before message details are serialised, so the database
                // record exists even if serialisation fails.
                DataAccess.SaveAntiVirusScanDetails(scanDetail, fixesAvailable);
                if (request.MessageDetails != null)
                {
                    // Message details are serialised only when present, under ScanType.DIY and the
                    // current handler name.
                    HandlerUtility.SerializeMessageDetails(request, Diagnostic.ScanType.DIY,DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName);
                }
                // With no fixes, the flow finishes here. TroubleshootComplete is called with this
                // same request, which sends the UI status, resumes the scan and sends the ack
                // again if AckRequired is set. The timer is then unregistered.
                if (fixesAvailable.Count <= 0)
                {
                    Logger.Info("No security scan fix available.");
                    TroubleshootComplete(request);
                    MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                }
            }
            catch (Exception ex)
            {
                // On any failure the UI gets error status DIY005 under DIY6ScanUIStatus before the
                // session is terminated. The error is then logged and reported as "20005".
                WorkflowEngineManager.SendResponse(SREMessageProducer.SendDIYErrorStatusToUi(Utilities.CommandTable.DIY6ScanUIStatus.Command, "DIY6", "DIY005"));
                WorkflowEngineManager.TerminateSession(request);
                Logger.Error(string.Format("Exception occurred in while processing {0} ScanComplete request: {1} ", DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName, ex));
                AppErrorHandler.HandleError("20005", true, ex);
            }
        }

        /// <summary>
        /// Same pattern as ScanStatus for the fix phase: reset the timeout, and forward to the UI
        /// only when the message carries ErrorDetails.
        /// </summary>
        public void FixStatus(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                if (request.MessageHeader.ErrorDetails != null)
                {
                    SendCompleteStatusToUi(request);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception occurred in while processing {0} FixStatus request: {1} ", DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName, ex));
            }
        }

        /// <summary>
        /// Ends the fix phase. It saves the fix counters and the list of fixes done, sends the
        /// final UI status and resumes the diagnostics scan.
        /// </summary>
        public void FixComplete(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }
                // Unregistering comes before the error check, so both the error path and the
                // success path stop the timeout.
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);

                if (request.MessageHeader.ErrorDetails != null)
                {
                    SendCompleteStatusToUi(request);
                    // Even a failed fix resumes the scan, so the diagnostics run is not left
                    // paused.
                    DiagnosticsScanManager.ResumeScan();
                    return;
                }
                // FixesDone is required in the same way FixesAvailable is in ScanComplete; a
                // missing key or non-array value goes to the catch block.
                var obj = ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.FixesDone.ToString()];                
                // Same mapping as ScanComplete, plus SpywareMarkedToDelete, with ScanType FIX.
                var scanDetail = new AntiVirus
                {
                    FilesScanned = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.FilesScanned.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.FilesScanned.ToString()] : 0),
                    VirusDetected = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.VirusDetected.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.VirusDetected.ToString()] : 0),
                    VirusDeleted = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.VirusDeleted.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.VirusDeleted.ToString()] : 0),
                    SpywareDetected = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.SpywareDetected.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.SpywareDetected.ToString()] : 0),
                    SpywareDeleted = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.SpywareDeleted.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.SpywareDeleted.ToString()] : 0),
                    SpywareMarkedToDelete = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.SpywareMarkedToDelete.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.SpywareMarkedToDelete.ToString()] : 0),
                    MarkedForDeletion = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.MarkedForDeletion.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.MarkedForDeletion.ToString()] : 0),
                    TotalUnknowns = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.TotalUnknowns.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.TotalUnknowns.ToString()] : 0),
                    UploadedtoSGS = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.UploadedtoSGS.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.UploadedtoSGS.ToString()] : 0),
                    RebootRequired = Convert.ToBoolean(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.RebootRequired.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.RebootRequired.ToString()] : false),
                    ElapsedTime = Convert.ToInt32(((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(ECleanFiles.ElapsedTime.ToString()) ? ((Dictionary<string, object>)request.MessageHeader.Message)[ECleanFiles.ElapsedTime.ToString()] : 0),
                    ScanType = ScanType.FIX.ToString(),
                    ScanningID = DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID,
                    Status = ScanFinalResult.Success.ToString(),
                    DIY = DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName,
                    LaunchContext = LaunchContext.User.ToString()
                };
                // Built from FixesDone despite the variable name. Unlike the scan list, each entry
                // also carries Group.
                var fixesAvailable = ((JArray)obj).Select(x => new AntiVirusDetails
                {
                    ID = Convert.ToString(x["ID"]),
                    Description = Convert.ToString(x["Description"]),
                    Path = Convert.ToString(x["Path"]),
                    Group = Convert.ToString(x["Group"]),
                }).ToList();
                DataAccess.SaveAntiVirusScanDetails(scanDetail, fixesAvailable);
                // Here the UI status is sent directly after saving, before serialisation and
                // resume. ScanComplete sends it only through TroubleshootComplete.
                SendCompleteStatusToUi(request);
                if (request.MessageDetails != null)
                {
                    HandlerUtility.SerializeMessageDetails(request, Diagnostic.ScanType.DIY, DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName);
                }
                DiagnosticsScanManager.ResumeScan();
            }
            catch (Exception ex)
            {
                // Same failure handling as ScanComplete. If the exception came after the
                // unregister above, the timeout is already gone.
                WorkflowEngineManager.SendResponse(SREMessageProducer.SendDIYErrorStatusToUi(Utilities.CommandTable.DIY6ScanUIStatus.Command, "DIY6", "DIY005"));
                WorkflowEngineManager.TerminateSession(request);
                Logger.Error(string.Format("Exception occurred in while processing {0} FixComplete request: {1} ", DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName, ex));
                AppErrorHandler.HandleError("20005", true, ex);
            }
        }

        /// <summary>
        /// Final step of the flow. Besides its own message it is also called by ScanComplete when
        /// no fixes are available. It sends the UI status, serialises the details and resumes the
        /// scan.
        /// </summary>
        public void TroubleshootComplete(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }
                SendCompleteStatusToUi(request);
                if (request.MessageDetails != null)
                {
                    HandlerUtility.SerializeMessageDetails(request, Diagnostic.ScanType.DIY, DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName);
                }
                DiagnosticsScanManager.ResumeScan();
            }
            catch (Exception ex)
            {
                // Unlike the other completion handlers, this catch block does not call
                // AppErrorHandler.
                WorkflowEngineManager.SendResponse(SREMessageProducer.SendDIYErrorStatusToUi(Utilities.CommandTable.DIY6ScanUIStatus.Command, "DIY6", "DIY005"));
                WorkflowEngineManager.TerminateSession(request);
                Logger.Error(string.Format("Exception occurred in while processing {0} TroubleshootComplete request: {1} ", DiagnosticsScanManager.ScanningInfo.BaseInfo.DIYHandlerName, ex));
            }
        }

        /// <summary>
        /// Builds a Response from DIY to UI under the DIY6ScanUIStatus command. It copies the
        /// request's protocol version and Progress, and sets Status to true only when the request
        /// has no ErrorDetails.
        /// </summary>
        private void SendCompleteStatusToUi(BaseModel request)
        {
            // Progress is cast to Dictionary<string, object>: a null value passes, but any other
            // type throws InvalidCastException into the caller's catch block.
            BaseModel response = new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.DIY,
                    Target = ClientSource.UI,
                    AckRequired = false,
                    MessageType = MessageType.Response,
                    Version = request.MetaData.Version
                },
                MessageHeader = new MessageHeader
                {
                    Command = Utilities.CommandTable.DIY6ScanUIStatus.Command,
                    MessageID = Utilities.CommandTable.DIY6ScanUIStatus.MessageID,
                    Status = (request.MessageHeader.ErrorDetails == null),
                    Progress = (Dictionary<string, object>)request.MessageHeader.Progress,
                    Message = new Dictionary<string, object>()
                }
            };
            // The error branch copies ErrorDetails and adds Info "DIY005" with no counters. The
            // success branch copies CurrentTask as a string (empty by default), RebootRequired
            // (false by default) and four virus and spyware counters (0 by default), then adds
            // Info "DIY006". A key that is present with a null value also gets its default.
            if (request.MessageHeader.ErrorDetails != null)
            {
                response.MessageHeader.ErrorDetails = request.MessageHeader.ErrorDetails;
                ((Dictionary<string, object>)response.MessageHeader.Message).Add(EDIYMessage.Info.ToString(), "DIY005");
            }
            else
            {
                ((Dictionary<string, object>)response.MessageHeader.Message).Add(EDIYMessage.CurrentTask.ToString(), (((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(EDIYMessage.CurrentTask.ToString())) && ((Dictionary<string, object>)request.MessageHeader.Message)[EDIYMessage.CurrentTask.ToString()] != null ? ((Dictionary<string, object>)request.MessageHeader.Message)[EDIYMessage.CurrentTask.ToString()].ToString() : string.Empty);
                ((Dictionary<string, object>)response.MessageHeader.Message).Add(EDIYMessage.RebootRequired.ToString(), (((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(EDIYMessage.RebootRequired.ToString()) && ((Dictionary<string, object>)request.MessageHeader.Message)[EDIYMessage.RebootRequired.ToString()] != null ? ((Dictionary<string, object>)request.MessageHeader.Message)[EDIYMessage.RebootRequired.ToString()] : false));
                ((Dictionary<string, object>)response.MessageHeader.Message).Add(EDIYMessage.VirusDetected.ToString(), (((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(EDIYMessage.VirusDetected.ToString())) && ((Dictionary<string, object>)request.MessageHeader.Message)[EDIYMessage.VirusDetected.ToString()] != null ? ((Dictionary<string, object>)request.MessageHeader.Message)[EDIYMessage.VirusDetected.ToString()] : 0);
                ((Dictionary<string, object>)response.MessageHeader.Message).Add(EDIYMessage.VirusDeleted.ToString(), (((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(EDIYMessage.VirusDeleted.ToString())) && ((Dictionary<string, object>)request.MessageHeader.Message)[EDIYMessage.VirusDeleted.ToString()] != null ? ((Dictionary<string, object>)request.MessageHeader.Message)[EDIYMessage.VirusDeleted.ToString()] : 0);
                ((Dictionary<string, object>)response.MessageHeader.Message).Add(EDIYMessage.SpywareDetected.ToString(), (((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(EDIYMessage.SpywareDetected.ToString())) && ((Dictionary<string, object>)request.MessageHeader.Message)[EDIYMessage.SpywareDetected.ToString()] != null ? ((Dictionary<string, object>)request.MessageHeader.Message)[EDIYMessage.SpywareDetected.ToString()] : 0);
                ((Dictionary<string, object>)response.MessageHeader.Message).Add(EDIYMessage.SpywareDeleted.ToString(), (((Dictionary<string, object>)request.MessageHeader.Message).ContainsKey(EDIYMessage.SpywareDeleted.ToString())) && ((Dictionary<string, object>)request.MessageHeader.Message)[EDIYMessage.SpywareDeleted.ToString()] != null ? ((Dictionary<string, object>)request.MessageHeader.Message)[EDIYMessage.SpywareDeleted.ToString()] : 0);
                ((Dictionary<string, object>)response.MessageHeader.Message).Add(EDIYMessage.Info.ToString(), "DIY006");
            }
            // Sent through the same WorkflowEngineManager channel as the other responses.
            WorkflowEngineManager.SendResponse(response);
            // The log shows the incoming request's ID and command, not the DIY6ScanUIStatus values
            // on the response.
            Logger.Info(string.Format("Response sent to UI for MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
        }
    }
}
