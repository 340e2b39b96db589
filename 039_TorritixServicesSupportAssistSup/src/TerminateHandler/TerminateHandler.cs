/*
 * Handles terminate, close and restart traffic between the UI and its helper clients PcDr, SRE and
 * CDM through the workflow engine. Public handlers receive BaseModel requests, log them,
 * optionally acknowledge, and then either forward responses or change shared scan state held by
 * the injected diagnostics manager. Closing the UI runs a fixed sequence: mark the UI as
 * terminating, send terminate messages to running CDM and SRE processes, cancel driver downloads,
 * cancel or end the PcDr session, and flush scan data. It then either runs a pending callback or
 * starts log uploads on a background task. Restart reuses that sequence and relaunches the UI
 * afterwards, and AppWire processes launched by the UI are killed at the end of each pass through
 * the close sequence.
 */
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DriverManager;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Notification;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistDTO;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.TerminateHandler
{
    /// <summary>
    /// This class is to handle all operation related to Terminate.
    /// </summary>
    public class TerminateHandler : BaseHandler, IRequestHandler, IAckHandler
    {
        #region Variable

        /// <summary>
        /// Instance of <see cref="ILogger"/>
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(TerminateHandler), "");
        /// <summary>
        /// Name of the CDM Executalble.
        /// </summary>
        private static string CDMEXENAME = "TorritixDataManager";

        #endregion Variable
        #region Properties

        /// <summary>
        /// Provides instance of <see cref="IWorkflowEngineManager"/>
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Gets or Sets the Interface of IDataAccess
        /// 
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }
        /// <summary>
        /// Gets or Sets the Interface of ISupportAssistProcessor
        /// </summary>
        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }
        /// <summary>
        /// Gets or sets provides instance of <see cref="IDiagnosticsManager"/>
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        /// <summary>
        /// Gets or sets provides instance of <see cref="IHandlerUtilityWrapper"/>
        /// </summary>
        [Dependency]
        public IHandlerUtilityWrapper HandlerUtilityWrapper { get; set; }

        /// <summary>
        /// Gets or sets provides instance of <see cref="IHandlerUtilityHelper"/>
        /// </summary>
        [Dependency]
        public IHandlerUtilityHelper HandlerUtilityHelper { get; set; }
        #endregion
        #region public API

        /// <summary>
        /// This function handle the Acknowledgment for CloseUI event
        /// 
        /// <param name="baseModel">Provides instance of <see cref="BaseModel"/></param>
        public void Ack(BaseModel baseModel)
        {
            // Reacts only to messages whose MessageType is Ack; other message types, and sources
            // other than PcDr, SRE and CDM, fall through without action. Any exception, such as a
            // missing MetaData, is logged and swallowed, so the caller never sees an error.
            try
            {
                switch (baseModel.MetaData.Source)
                {
                    case ClientSource.PcDr:
                        if (baseModel.MetaData.MessageType == MessageType.Ack)
                        {
                            // For PcDr the ack is the signal to end the session:
                            // TerminatePcDrSession ends it in the workflow engine, clears
                            // enumeration data and may resume a held scan.
                            TerminatePcDrSession(baseModel);
                            Logger.Info("PcDr session terminated Sucessfully.");
                        }
                        break;
                    case ClientSource.Sre:
                        if (baseModel.MetaData.MessageType == MessageType.Ack)
                        {
                            Logger.Info("SRE session terminated Sucessfully.");
                        }
                        break;
                    case ClientSource.CDM:
                        if (baseModel.MetaData.MessageType == MessageType.Ack)
                        {
                            // The CDM ack carries its outcome in MessageHeader.Status, which is
                            // only logged here.
                            Logger.Info("CDM session terminated Sucessfully: " + baseModel.MessageHeader.Status);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured in Terminate-Ack call. Details: " + ex.Message);
            }
        }

        /// <summary>
        /// This API handles the restart UI call
        /// </summary>
        /// <param name="request"></param>
        public void RestartUI(BaseModel request)
        {
            // Restart runs the same close sequence as CloseUI, with isRestart true, so the
            // background upload sends only the click-feed log and keeps
            // ApplicationConstant.SessionId; it then relaunches the UI.
            try
            {
                // Log the Message received.
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));

                // Send Ack message
                if (request.MetaData.AckRequired)
                {
                    // The acknowledgement goes out before the close sequence starts, and that
                    // sequence can block, for example for up to 30 seconds while a PcDr job is
                    // being cancelled.
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                CloseUI(request, true);

                // Without a message dictionary there is no mode or session to pass on, so the UI
                // is closed but not relaunched.
                if (request.MessageHeader.Message == null)
                {
                    return;
                }
                // Retrieve the window state and launch information.
                string windowState = request.MessageHeader.Message.ContainsKey("Mode") ? Convert.ToString(request.MessageHeader.Message["Mode"]) : "Normal";
                // Missing keys fall back to defaults. For example, Mode "Minimized" with SessionId
                // "abc" builds "Action=Restart Mode=Minimized SessionId=abc", while a message with
                // neither key builds "Action=Restart Mode=Normal SessionId=".
                string launchArgument = request.MessageHeader.Message.ContainsKey("SessionId") ? Convert.ToString(request.MessageHeader.Message["SessionId"]) : string.Empty;
                Logger.Info(string.Format("Application Restart requested with WindowState : {0}", windowState));

                // Blocks this thread for three seconds between the close sequence and the
                // relaunch; the upload task started by the close may still be running at this
                // point.
                Thread.Sleep(3000);
                Logger.Info("Launching UI initiated");
                SupportAssistProcessor.LaunchUIProcess("Action=Restart Mode=" + windowState + " SessionId=" + launchArgument);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while restarting UI. Details: " + ex.Message);
            }
        }

        /// <summary>
        /// This API handles the CloseUI call
        /// </summary>
        /// <param name="request">Provides instance of <see cref="BaseModel"/></param>
        public void CloseUI(BaseModel request)
        {
            // Log the Message received.
            Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));

            // Send Ack message
            if (request.MetaData.AckRequired)
            {
                // Unlike the other handlers, this method has no try/catch, so an exception from
                // logging or the acknowledgement reaches the caller; failures inside the close
                // sequence itself are caught there.
                WorkflowEngineManager.SendAcknowledgementAsync(request);
                Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
            }

            // false marks a plain close: the background upload also clears the session id and
            // uploads the software-scan, toolkit and general log files.
            CloseUI(request, false);
        }

        /// <summary>
        /// Process request meant to close the DDA
        /// </summary>
        /// <param name="request"></param>
        public void CDM(BaseModel request)
        {
            try
            {
                // Log the Message received.
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                // The received request is forwarded unchanged through SendResponse; any failure is
                // only logged.
                WorkflowEngineManager.SendResponse(request);
                Logger.Info("Terminate message send to CDM. ShutDownCDM");

            }
            catch (Exception e)
            {
                Logger.Error("Exception occurred in while processing ShutDownSRE request. Detials: " + e.Message);
            }
        }
        /// <summary>
        /// Executes the given request and terminate the sre session
        /// </summary>
        /// <param name="request">Provides instance of <see cref="BaseModel"/></param>
        public void ShutDownSRE(BaseModel request)
        {
            try
            {
                // Log the Message received.
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                WorkflowEngineManager.SendResponse(request);
                Logger.Info("Terminate message send to SRE.");
                // After forwarding, the scan is resumed when the running factory is TD; otherwise
                // it is flagged as cancelled through IsCancelClicked on the shared scanning info.
                if (HandlerUtilityWrapper.CheckIfCurrentRunningFactoryIsTD())
                {
                    DiagnosticsScanManager.ResumeScan();
                }
                else
                {
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.IsCancelClicked = true;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Exception occurred in while processing ShutDownSRE request. Detials: " + e.Message);
                // A failure here marks the scan with TERMINATE_JOB_FAILED and triggers the failure
                // callback, besides logging.
                HandlerUtility.SetTechDirectScanErrorAndTriggerFailureCallBack(ScanErrorTypes.TERMINATE_JOB_FAILED, "Error occurred while running TD scan");
            }
        }
        /// <summary>
        /// Executes the given request and terminate the cdm session
        /// </summary>
        /// <param name="request">Provides instance of <see cref="BaseModel"/></param>
        public void ShutDownCDM(BaseModel request)
        {
            try
            {
                // Log the Message received.
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                // Only forwards the request; no shared state changes, and errors are logged and
                // swallowed.
                WorkflowEngineManager.SendResponse(request);
            }
            catch (Exception e)
            {
                Logger.Error("Exception occurred in while processing ShutDownSRE request. Detials: " + e.Message);
            }
        }
        /// <summary>
        /// Prepares the software scan activity log (the detect service's log upload)
        /// </summary>
        /// <param name="request">Provides instance of <see cref="BaseModel"/></param>
        public void SoftwareScanActivityLogPreparation(BaseModel request)
        {
            // Pass-through to the processor; the plain-close upload path calls the same processor
            // method with a null request.
            SupportAssistProcessor.SoftwareScanActivityLogPreparation(request);
        }
        /// <summary>
        /// Handles the notification that a client session was terminated
        /// </summary>
        /// <param name="request">Provides instance of <see cref="BaseModel"/></param>
        public void SessionTerminated(BaseModel request)
        {
            // The WSClient entry names which client's session ended, and each of the three clients
            // gets a different reaction.
            try
            {
                // Log the Message received.
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));

                // Check if message is empty
                if (request.MessageHeader.Message == null)
                {
                    Logger.Error("Error in SessionTerminated message call");
                    return;
                }

                ClientSource wsClient = default(ClientSource);
                if (request.MessageHeader.Message.ContainsKey("WSClient"))
                {
                    // If WSClient is absent or does not parse, wsClient keeps
                    // default(ClientSource), and the switch acts only if that default equals one
                    // of the three cases.
                    Enum.TryParse(request.MessageHeader.Message["WSClient"].ToString(), out wsClient);
                }
                switch (wsClient)
                {
                    case ClientSource.PcDr:
                        // For PcDr the session is only marked closed on the connection manager;
                        // nothing is sent.
                        DiagnosticsScanManager.PcDrConnManager.SessionClosed = true;
                        break;
                    case ClientSource.CDM:
                        // A CDM session ending sends the UI to the error page.
                        DiagnosticsScanManager.RedirectToErrorPage();
                        Logger.Debug("DDA crashed");
                        break;
                    case ClientSource.Sre:
                        // An SRE session ending is reported to the application error handler with
                        // code "20010" and a new exception describing it.
                        AppErrorHandler.HandleError("20010", true, new Exception("SRE Session closed"));
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing SessionTerminated request. Detials: " + ex.Message);
            }
        }

        /// <summary>
        /// This API sends terminate message to PcDr
        /// </summary>
        /// <param name="requestData">Provides instance of <see cref="BaseModel"/></param>
        public void Session(BaseModel requestData)
        {
            try
            {
                Logger.Info("Termination message send to PcDr");
                // requestData is ignored, which is why CancelJobAndTerminatePcDr can call this
                // with null; a freshly built terminate request from UI to PcDr is sent instead.
                WorkflowEngineManager.SendResponse(SendTerminateMessage());
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while processing Session Closure of PCDR. Detials: " + ex.Message);
                // A send failure marks the scan with TERMINATE_JOB_FAILED and triggers the failure
                // callback.
                HandlerUtility.SetTechDirectScanErrorAndTriggerFailureCallBack(ScanErrorTypes.TERMINATE_JOB_FAILED, "Error occurred while running TD scan");
            }
        }
        #endregion
        #region private API

        /// <summary>
        /// This function terminate the PcDr Session.
        /// </summary>
        /// <param name="baseModel"></param>
        private void TerminatePcDrSession(BaseModel baseModel)
        {
            // Shared end of a PcDr session, reached from a real PcDr ack in Ack and from the close
            // path when PcDr is not connected. It ends the session in the engine first, then
            // discards enumeration data.
            WorkflowEngineManager.TerminateSession(baseModel);
            DiagnosticsScanManager.PcDrConnManager.FlushEnumerationData();
            // The scan resumes when the trigger info exists and is the automatic health-check
            // flow, or when the running factory is TD whatever the flow; a null TriggerScanInfo
            // does not block the TD case.
            if((DiagnosticsScanManager.TriggerScanInfo!=null && 
                DiagnosticsScanManager.TriggerScanInfo.DiagnosticFlowType ==  DiagnosticFlowType.AutomaticHealthCheckFlow)
                || HandlerUtilityWrapper.CheckIfCurrentRunningFactoryIsTD())
            {
                DiagnosticsScanManager.ResumeScan();
            }
        }

        /// <summary>
        /// This function prepares the PcDrSessionTerminate Message
        /// </summary>
        /// <returns>returns instance of basemodel with PcDr session termination message.</returns>
        private BaseModel GetPcDrSessionTerminateMessage()
        {
            // Builds a message shaped as a PcDr ack to the UI, carrying PcDr's own session
            // signature, so the not-connected path can pass it to TerminatePcDrSession as if PcDr
            // had acknowledged.
            BaseModel _PcDrTerminateMessage = SREMessageProducer.GetCancelScanAckMessage("Terminate", "Ack");
            _PcDrTerminateMessage.MetaData.Source = ClientSource.PcDr;
            _PcDrTerminateMessage.MetaData.Target = ClientSource.UI;
            _PcDrTerminateMessage.MetaData.MessageType = MessageType.Ack;
            _PcDrTerminateMessage.MetaData.AckRequired = false;
            _PcDrTerminateMessage.MetaData.SessionSignature = WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.PcDr);
            return _PcDrTerminateMessage;
        }

        /// <summary>
        /// This function helps to terminate the application
        /// </summary>
        /// <param name="request">Provides instance of <see cref="BaseModel"/></param>
        ///<param name="isRestart">Flag to detect restart</param>
        private void CloseUI(BaseModel request, bool isRestart)
        {
            try
            {
                // IsUITerminating is set and the abruptly-terminated factory type is reset before
                // any terminate message goes out, so the shared scan state reflects the close for
                // the rest of the sequence.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.IsUITerminating = true;
                DiagnosticsScanManager.ResetAbruptlyTerminatedScanFactoryType();
                // Send Terminate to CDM
                if (Process.GetProcessesByName(CDMEXENAME).Length != 0)
                {
                    // Sent only when a TorritixDataManager process exists, so no terminate is sent
                    // to a CDM that is not running.
                    WorkflowEngineManager.Execute(GetCDMTerminateModel());
                    Logger.Info("Terminate message send to CDM");
                }

                // IsDownloadManagerCloseTriggered is stored as "FALSE" on every close, whether or
                // not a CDM process was running.
                DataAccess.SaveAppSettingValue(EAppSetting.IsDownloadManagerCloseTriggered, "FALSE", false);


                // Send Terminate to SRE
                if (Process.GetProcessesByName("Sre").Length != 0)
                {
                    // IsPupFixValid is cleared only when an Sre process is running, right before
                    // SRE gets its terminate message.
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.IsPupFixValid = false;
                    WorkflowEngineManager.Execute(SREMessageProducer.GetSreTerminateModel());
                    Logger.Info("Terminate message send to SRE");
                }
                if (!DataAccess.IsWin10S)
                {
                    // Driver downloads are cancelled on close except when DataAccess reports
                    // Win10S; the driver manager is resolved from the Unity container at this
                    // point.
                    Logger.Info("Terminating the driver download for BDB flow");
                    IDriverManager driverManager = UnityResolver.Container.Resolve<IDriverManager>();
                    driverManager.CancelDriverDownloadOnUIClose();
                }
                // Send Termination request to PcDr
                CancelJobAndTerminatePcDr(request);

                // Send Terminate to PcDr
                WorkflowEngineManager.TerminateSession(request);

                // Each null level is checked before FlowType is read. The match is a
                // case-insensitive substring test, so values such as "ESupportFlow" or
                // "ScheduleScanProgress" both qualify once lowercased.
                if (request.MessageHeader != null && request.MessageHeader.Message != null
                    && request.MessageHeader.Message.ContainsKey("FlowType"))
                {
                    if (request.MessageHeader.Message["FlowType"].ToString().ToLower().Contains("esupport")
                        || request.MessageHeader.Message["FlowType"].ToString().ToLower().Contains("schedulescanprogress"))
                    {
                        // A saved launchArguments value is used at most once: the UI is relaunched
                        // with it and it is then cleared, so a later close does not relaunch
                        // again.
                        if (!String.IsNullOrEmpty(SupportAssistProcessor.launchArguments))
                        {
                            Logger.Info("Launching ESupport SAC UI");
                            SupportAssistProcessor.LaunchUIProcess(SupportAssistProcessor.launchArguments);
                            SupportAssistProcessor.launchArguments = string.Empty;
                        }
                    }
                }
                // Scan data is flushed after every client has been told to terminate and before
                // the callback or upload decision.
                DiagnosticsScanManager.FlushScanDataOnCloseUI();

                // After UI close we need to send call-back for TechDirect
                if (DiagnosticsScanManager.ScanningInfo.BaseInfo.CallBackModelAfterUiClose != null)
                {
                    // The pending callback model is taken and cleared before it runs, so it
                    // executes at most once. The return below skips the log upload, while the
                    // finally block still kills AppWire processes.
                    BaseModel callBackModel = DiagnosticsScanManager.ScanningInfo.BaseInfo.CallBackModelAfterUiClose;
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.CallBackModelAfterUiClose = null;
                    WorkflowEngineManager.Execute(callBackModel);
                    return;
                }

                string launchContext = request.MessageHeader != null && request.MessageHeader.Message != null &&
                    request.MessageHeader.Message.ContainsKey("LaunchContext") ?request.MessageHeader.Message["LaunchContext"].ToString() : string.Empty;

                // A missing LaunchContext gives LaunchContext.Default. Any other text must parse
                // as a LaunchContext member; if it does not, Enum.Parse throws, control lands in
                // the catch, and no upload starts.
                LaunchContext launchContextValue = !String.IsNullOrEmpty(launchContext) ? (LaunchContext)Enum.Parse(typeof(LaunchContext), launchContext) : LaunchContext.Default;

                if (HandlerUtilityHelper.IsUploadLogActivityAvailable(launchContextValue))
                {
                    Logger.Info("Starting upload activity");
                    // The upload runs on a thread-pool task, so CloseUI returns without waiting;
                    // exceptions thrown inside DoUploadActivity are not seen by this method's
                    // catch.
                    Task.Run(() =>
                    {
                        DoUploadActivity(isRestart);
                    });
                }

                return;
            }
            catch (Exception ex)
            {
                // Every failure ends in a log line only; the caller is not told, and the finally
                // block still runs CloseProcess.
                Logger.Error("Exception occurred in while processing CloseUI request. Details: " + ex.Message);
                return;
            }
            finally
            {
                // Close process
                CloseProcess();
            }
        }

        /// <summary>
        /// This functions Kills the UWP App wire process.
        /// </summary>
        private void CloseProcess()
        {
            try
            {
                //Kill the APP wire process
                IProcessUtil processUtil = UnityResolver.Container.Resolve<IProcessUtil>();
                // GetProcessesByName takes names without the extension, hence the stripping. Only
                // AppWire processes whose parent process name contains "SupportAssistClientUI" are
                // killed; a null parent or any other parent leaves the process running.
                foreach (Process AppWireProcess in Process.GetProcessesByName(Path.GetFileNameWithoutExtension("SupportAssistAppWire.exe")))
                {
                    Process parentProcess = processUtil.GetParentProcess(AppWireProcess.Handle);
                    if (parentProcess != null && parentProcess.ProcessName.Contains(Path.GetFileNameWithoutExtension("SupportAssistClientUI.exe")))
                    {
                        if (!AppWireProcess.HasExited)
                        {
                            Logger.Info("Killing existing AppWire processes launched by UWP UI.");
                            AppWireProcess.Kill();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A single exception, for example while reading a process Handle, ends the loop,
                // so the remaining AppWire processes are not examined.
                Logger.Error("Error occured while closing UWP app. Details: " + ex.Message);
            }
        }

        /// <summary>
        /// Generate the terminate model for CDM
        /// </summary>
        /// <returns> Instance of the basemodel <see cref="BaseModel"/></returns>
        private BaseModel GetCDMTerminateModel()
        {
            BaseModel model = new BaseModel();
            // The request goes from UI to CDM and requires an acknowledgement, which arrives in
            // Ack under the CDM case.
            model.MetaData = new MetaData() { Source = ClientSource.UI, Target = ClientSource.CDM, Version = "1.0.0", MessageType = MessageType.Request, AckRequired = true };
            model.MessageHeader = new MessageHeader()
            {
                Command = CommandTable.CDMTerminateHanlder.Command,
                MessageID = CommandTable.CDMTerminateHanlder.MessageID,
                Message = new Dictionary<string, object>()
            };
            // The reason is keyed by the ETerminate.Reason name, with the value "ClientClosing".
            model.MessageHeader.Message.Add(ETerminate.Reason.ToString(), "ClientClosing");

            return model;
        }
        /// <summary>
        /// Does the upload activity
        /// </summary>
        /// <param name="isRestart">IsRestart</param>
        private void DoUploadActivity(bool isRestart)
        {
            // The click-feed log is uploaded on both close and restart; the remaining steps run
            // only for a plain close.
            SupportAssistProcessor.UploadClickFeedLogFile(true);
            Logger.Info("ClickFeed Uploaded to Torritix backend");
            if (!isRestart)
            {
                // Order matters here: the global session id is cleared, the software-scan log is
                // prepared with a null request, the toolkit log is written, and only then does
                // UploadLogFile send the logs.
                ApplicationConstant.SessionId = string.Empty;
                // This instance is filled by metadata preparation inside
                // CreateToolKitActivityLogs; reassigning the parameter there does not change this
                // local reference.
                SoftwareScan softwareScan = new SoftwareScan();
                SupportAssistProcessor.SoftwareScanActivityLogPreparation(null);
                CreateToolKitActivityLogs(softwareScan);
                SupportAssistProcessor.UploadLogFile(false, false);
            }
        }
        /// <summary>
        /// Will upload the toolkit data
        /// </summary>
        /// <param name="softwareScan">Taking the software Scan values.</param>
        private void CreateToolKitActivityLogs(SoftwareScan softwareScan)
        {

            // Nothing is written when the toolkit folder is missing or holds no .json file;
            // otherwise the newest .json by CreationTime is the one used.
            string toolkitFilePath = HandlerUtilityHelper.GetToolKitPath();
            if (!Directory.Exists(toolkitFilePath))
            {
                return;
            }
            // The output "Toolkit" folder under the software activity log path is created on
            // demand.
            string softwareActivityPath = Path.Combine(HandlerUtilityHelper.GetSoftwareActivityLogPath(), "Toolkit");
            if (!Directory.Exists(softwareActivityPath))
            {
                Directory.CreateDirectory(softwareActivityPath);
            }
            DirectoryInfo samplesDirectory = new DirectoryInfo(toolkitFilePath);
            FileInfo toolKitLaunchFile = (from file in samplesDirectory.GetFiles("*.json") orderby file.CreationTime descending select file).FirstOrDefault();
            if (toolKitLaunchFile == null)
            {
                return;
            }
            // Without connect details, StartTime and EndTime are empty strings; with them, both
            // come from the single ToolKitTimeStamp and are always equal.
            TorritixConnectDetails torritixConnectDetails = DataAccess.GetTorritixConnectDetails();
            softwareScan = SupportAssistProcessor.SoftwareScanMetaDataPreparation(softwareScan);
            // softwareScan now holds the prepared metadata, whose Version, ServiceTag, consent,
            // EULA, entitlement and registration values are copied into the toolkit record.
            ToolKitMetaData toolKitMetaData = new ToolKitMetaData
            {
                LogType = "Toolkit",
                Version = softwareScan.Version,
                Mode = "Manual",
                StartTime = (torritixConnectDetails != null) ? (torritixConnectDetails.ToolKitTimeStamp.ToString("yyyy/MM/dd HH:mm:ss zzz", CultureInfo.InvariantCulture)) : string.Empty,
                EndTime = (torritixConnectDetails != null) ? (torritixConnectDetails.ToolKitTimeStamp.ToString("yyyy/MM/dd HH:mm:ss zzz", CultureInfo.InvariantCulture)) : string.Empty,
                ServiceTag = softwareScan.ServiceTag,
                UserConsent = softwareScan.UserConsent,
                EULA = softwareScan.EULA,
                Entitlement = softwareScan.Entitlement,
                Registered = softwareScan.Registered
            };
            try
            {
                using (var toolKitDetails = new StreamReader(toolKitLaunchFile.FullName.ToString()))
                {
                    // The file's JSON is deserialized into an untyped object and stored whole as
                    // Details. Malformed JSON or a write failure is logged with any inner
                    // exception and the file is skipped.
                    toolKitMetaData.Details = Newtonsoft.Json.JsonConvert.DeserializeObject(toolKitDetails.ReadToEnd());
                    toolKitDetails.Close();
                }
                // The file name is "Toolkit_" followed by 20 digits, year through seconds plus six
                // fractional-second digits, so each run writes a new file.
                JsonFileWriter.WriteJsonFileData(Path.Combine(softwareActivityPath, "Toolkit_" + DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".json"), toolKitMetaData);
            }
            catch (Exception e)
            {
                Logger.Error(e.ToString() + Environment.NewLine + (e.InnerException != null ? e.InnerException.ToString() : string.Empty));
            }
        }

        /// <summary>
        /// This function sends the cancel message to cancel the scanning if pcdr is connected.
        /// If not send the termination message.
        /// </summary>
        /// <param name="request">Provides instance of <see cref="BaseModel"/></param>
        private void CancelJobAndTerminatePcDr(BaseModel request)
        {
            // Three outcomes: PcDr not connected ends the session locally, connected with no job
            // sends a terminate request, and a running job is cancelled and awaited.
            Logger.Info("Checking PcDr to terminate");
            // Check if PcDr is connected.
            if (DiagnosticsScanManager.ScanningInfo.BaseInfo.PcDrConnState != PcDrConnectionState.Connected)
            {
                // No live PcDr link, so a locally built ack drives the same termination path as a
                // real PcDr ack.
                TerminatePcDrSession(GetPcDrSessionTerminateMessage());
                Logger.Info("PcDr not connected, termination not required");
                return;
            }
            // Check if scanning job (Query,Readinessjob or cancellation id) is ongoing.
            string cancelSquid = DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.GetJobID(ClientSource.PcDr);
            if (String.IsNullOrEmpty(cancelSquid))
            {
                // Connected but idle: a terminate request is sent and the method returns without
                // waiting for PcDr's answer.
                Session(null);
                return;
            }
            if ((DiagnosticsScanManager.ScanningInfo.BaseInfo) != null && (DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID != null))
            {
                // The current scanning id is cleared before the cancel request goes out.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID = string.Empty;
            }

            if (!String.IsNullOrEmpty(cancelSquid))
            {
                Logger.Info("Cancelling PcDr Job on UI closing.");
                // Cancel scanning job if it's in progress.         
                BaseModel cancelRequestModel = SREMessageProducer.GetSRECancelScanOnErrorMessage("CancelJob", "Stop");
                WorkflowEngineManager.Execute(cancelRequestModel);
                // The cancel is recorded as automatic rather than user-triggered.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.CancelTriggerPoint = CancelTriggerPoint.Auto;
                //wait till temination session closed callback comes 
                DiagnosticsScanManager.ScanningInfo.BaseInfo.AutoCancelScanCompleted.Reset();
                // Blocks up to 30 seconds; the close continues the same way whether the event was
                // signalled or the wait timed out.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.AutoCancelScanCompleted.WaitOne(new TimeSpan(0, 0, 30));
                // A fresh unsignalled event replaces the old one, so a late Set on the old
                // instance cannot affect the next wait.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.AutoCancelScanCompleted = new AutoResetEvent(false);
                Logger.Info("Done cancelling the scan for Hardware.");
            }
        }

        /// <summary>
        /// Prepares the terminate message to be send to PcDr
        /// </summary>
        /// <returns>Instance of class BaseModel <see cref="BaseModel"/></returns>
        private BaseModel SendTerminateMessage()
        {
            BaseModel sessionTerminateMessageModel = new BaseModel();
            // The request goes from UI to PcDr with the UI session's signature and requires an
            // acknowledgement.
            sessionTerminateMessageModel.MetaData = new MetaData()
            {
                Source = ClientSource.UI,
                Target = ClientSource.PcDr,
                Version = "1.0.0.0",
                MessageType = MessageType.Request,
                AckRequired = true,
                SessionSignature = WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.UI)
            };
            sessionTerminateMessageModel.MessageHeader = new MessageHeader()
            {
                Command = CommandTable.TerminateHandler.Command,
                MessageID = CommandTable.TerminateHandler.MessageID,
                Status = true,
                Message = new Dictionary<string, object>()
            };
            // The "Reason" entry carries a fixed text, and Status is set to true for every
            // terminate message built here.
            sessionTerminateMessageModel.MessageHeader.Message.Add("Reason", "Setting information received from PcDr sucessfully");
            return sessionTerminateMessageModel;
        }
        #endregion

    }
}
