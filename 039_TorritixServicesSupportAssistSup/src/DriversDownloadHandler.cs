/*
 * Serves the UI's driver-and-download requests: starting the scan factory, running a driver scan,
 * listing found drivers, downloading and installing them, cancelling, installing one manual
 * driver, restarting and uploading logs. TriggerScan and DownloadAutoInstallDrivers each start a
 * long DriverManager call on a background task. They then poll DriverManager for progress, turning
 * each poll into a response for the UI, and leave the loop on an error or on completion; the scan
 * loop also leaves on a cancel. The install loop and CancelDriversInstallation share two static
 * fields, the cancel flag and the record-id to file-id map, and only an install run fills that
 * map, so a cancel must follow an install run. The DriverInstallInProgress app setting is written
 * as TRUE before installs start and back to FALSE afterwards, and finished runs ask the
 * diagnostics manager to resume its scan when a driver factory or a TechDirect launch is active.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using System;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Services.SupportAssist.DriverManager;
using Torritix.Services.SupportAssist.DriverManager.Core;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler;
using System.Linq;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using System.IO;
using Newtonsoft.Json.Linq;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using ServiceResponse = Torritix.Services.SupportAssist.DriverManager.ServiceResponse;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Request handler whose public methods each take one BaseModel request, wrap their main work
    /// in try/catch and log failures rather than passing them to the caller.
    /// </summary>
    public class DriversDownloadHandler : IRequestHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DriversDownloadHandler));
        /// <summary>
        /// Static, so it is shared by every instance of the handler. CancelDriversInstallation sets
        /// it, and the polling loop in DownloadAutoInstallDrivers reads it on each pass to choose
        /// labels and headers. DownloadAutoInstallDrivers resets it to false at the start of each
        /// run.
        /// </summary>
        private static bool _isCancelAllClicked = false;
        /// <summary>
        /// Maps a driver record id, as a string, to the GUID file id handed to DriverManager for
        /// that driver. A new map is created at the start of each DownloadAutoInstallDrivers run
        /// and filled by SetFileUniqueId. CancelDriversInstallation looks ids up here so the cancel
        /// names the same file ids the install was started with. It is null until the first install
        /// run.
        /// </summary>
        private static Dictionary<string, string> _fileUniqueIds;

        /// <summary>
        /// Unity sets the properties marked [Dependency] after it constructs the handler, so they
        /// are not available inside a constructor and stay null if the handler is created without
        /// the container.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }
        [Dependency]
        public IDataAccess DataAccess { get; set; }
        [Dependency]
        public IDriversDownloadUtility DriversDownloadUtility { get; set; }
        [Dependency]
        public ICommunication Communication { get; set; }
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }
        [Dependency]
        public IDriverManager DriverManager { get; set; }
        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }
        [Dependency]
        public IApplicationErrorHandler AppErrorHandler { get; set; }
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }


        /// <summary>
        /// This method starts drivers and downloads scan flow from UI.
        /// sends acknowledgment to UI when request received from UI.
        /// Sends progress, success and error details to UI.
        /// </summary>
        /// <param name="request"></param>
        public void Start(BaseModel request)
        {
            // Acknowledges the request if asked, then runs the driver-and-download scan factory
            // with the launch context and scan information derived from the request. Any exception
            // is only logged, so the caller gets no error back.
            try
            {
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                //send Ack for the request, if Ack is enabled
                if (request.MetaData.AckRequired)
                {
                    // The ack is sent before any scan work, so the client hears back even when the
                    // factory later fails.
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // The launch context read here is passed to the factory; GetDriverScanType later
                // reads DiagnosticsScanManager.LaunchContext instead of the request.
                LaunchContext launchContext = HandlerUtility.GetLaunchContextFromModel(request);
                Logger.Info("Driver and download scan started for: " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command + " with LaunchContext: "
                   + launchContext.ToString());
                
                DiagnosticScanInformation diagnosticScanInformation = HandlerUtility.TriggerBuildScanInfo(request, DiagnosticFlowType.None, null);
                // The finished message below is logged once this call returns, whatever the
                // factory's result.
                DiagnosticsScanManager.StartAndRunScanFactory(ScanFactoryType.DriverAndDownloadFactory, launchContext, diagnosticScanInformation);
                Logger.Info("Driver and download scan finished for: " + request.MessageHeader.MessageID + " -" + request.MessageHeader.Command + " with LaunchContext: "
                  + launchContext.ToString());
            }
            catch (Exception e)
            {
                // Only e.Message is logged, and nothing is sent back to the UI on failure.
                Logger.Error("Error occurred in while processing Start request for Driver and download Handler. Details: " + e.Message);
            }

        }

        /// <summary>
        /// This method triggers drivers and download scan to persist value.
        /// Sends progress, success and error details to UI.
        /// </summary>
        /// <param name="request"></param>
        public void TriggerScan(BaseModel request)
        {
            // Runs a driver scan, streams its progress to the UI while a driver factory is active,
            // and finally reports the critical, recommended and optional counts stored by the
            // scan. The failure paths record an optimization result code through HandlerUtility.
            try
            {
                // One response object is reused for every progress update and for the final
                // result. Its ids are fixed to DriversDownloadScanStatusHandler whatever command
                // started the scan, and it is addressed to the request's source.
                BaseModel response = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        AckRequired = true,
                        Source = ClientSource.SupportAssistAgent,
                        Target = request.MetaData.Source,
                        Version = request.MetaData.Version,
                        MessageType = MessageType.Response
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Status = true,
                        MessageID = CommandTable.DriversDownloadScanStatusHandler.MessageID,
                        Command = CommandTable.DriversDownloadScanStatusHandler.Command,
                        Message = new Dictionary<string, object>(),
                        Progress = new Dictionary<string,object>()
                    }
                };

                //driver scan type
                EDriverScanType driverScanType = GetDriverScanType();

                // Stays null unless the data layer has a last-scan record, in which case the
                // counts are added to the final response.
                SoftwareScanLastScanTime softwareScanLastScanTime = null;
                
                // With no network the scan is not attempted. The UI gets both flags set to true,
                // and code 1006 is recorded with isScanFailed false. Control then falls through to
                // the tracker removal and count reporting after the branches.
                if (!Communication.IsNetworkConnectionAvailable())
                {
                    response.MessageHeader.Status = false;

                    response.MessageHeader.Message.Add(EDriversDownload.HideSupportedDriverCategorySection.ToString(), true);
                    response.MessageHeader.Message.Add(EDriversDownload.DriversScanFailed.ToString(), true);
                    // This path sends directly through WorkflowEngineManager, whereas the
                    // unsupported-system path goes through CheckUIOpenAndSendResponse.
                    WorkflowEngineManager.SendResponse(response);

                    HandlerUtility.SetOptimizationResultStatus(1006, isScanFailed: false);
                    Logger.Info("No internet for driver scan");
                }
                else if (!DriverManager.CheckSystemSupport(driverScanType, EDriverScanSource.Application))
                {
                    // Unsupported system: DriversScanFailed is false here, unlike the no-network
                    // case where it is true, and code 10 is recorded with isScanFailed true.
                    response.MessageHeader.Status = false;
                    response.MessageHeader.Message.Add(EDriversDownload.DriversScanFailed.ToString(), false);
                    response.MessageHeader.Message.Add(EDriversDownload.HideSupportedDriverCategorySection.ToString(), true);
                    
                    HandlerUtility.CheckUIOpenAndSendResponse(response);

                    HandlerUtility.SetOptimizationResultStatus(10, true);
                    Logger.Info("Driver scan is not enable for this machine");
                }
                else
                {
                    // Replaced by the background task with ScanDrivers' return value. The loop
                    // reads it from another thread to detect a scan error, and until the task
                    // finishes it is the instance created here.
                    ServiceResponse drivers = new ServiceResponse();

                    // isProgress keeps the loop running until progress reaches at least 100, an
                    // error code is seen or the scan is cancelled.
                    int progress = 0;
                    bool isProgress = true;

                    // The token passed to Task.Run only stops the task from starting if it is
                    // cancelled first. Once ScanDrivers is running, stopping it relies on
                    // DriverManager.CancelDriverScan.
                    CancellationTokenSource cancelSource = new CancellationTokenSource();
                    // Registers a timeout under this key with HandleTimeOutMessage as the callback
                    // and 360 as its limit. A path that registers reaches UnRegister either after
                    // the loop or in the catch.
                    MessageTracker.Register(MessageTrackerTimeOutKey.DriversDownload, HandleTimeOutMessage, 360);

                    // The task is not awaited; the do-while polls progress instead and relies on
                    // the closure assigning drivers when the scan returns.
                    Task.Run (() => drivers = DriverManager.ScanDrivers(driverScanType, EDriverScanSource.Application, ICSource.API), cancelSource.Token);
                   
                    do
                    {
                        // Progress is read from DriverManager rather than from the task, so
                        // updates arrive while ScanDrivers is still running.
                        progress = DriverManager.GetDriverScanProgress();
                        // Each pass starts from a fresh Message so earlier entries are dropped,
                        // and Progress carries the current value as a string against a fixed total
                        // of 100.
                        response.MessageHeader.Message = new Dictionary<string, object>();
                        response.MessageHeader.Progress = new Dictionary<string, object>()
                        {
                            {
                                EDriversDownload.CurrentProgress.ToString(), Convert.ToString(progress)
                            },
                            {
                                EDriversDownload.TotalProgress.ToString(), 100
                            }
                        };
                        // A non-empty error code from ScanDrivers ends the loop after this pass
                        // and marks the response failed. The exception type string picks the
                        // result code, compared case-sensitively: IOException gives 1010,
                        // WebException 1011, HttpException 1012, Invalid Operation Exception 1013,
                        // and anything else 1002.
                        if(drivers != null && !string.IsNullOrEmpty(drivers.Exception.Code))
                        {                            
                            response.MessageHeader.Status = false;
                            isProgress = false;
                            if (drivers.Exception.Type == "IOException")
                            {
                                HandlerUtility.SetOptimizationResultStatus(1010, isScanFailed: true);
                            }
                            else if (drivers.Exception.Type == "WebException")
                            {
                                HandlerUtility.SetOptimizationResultStatus(1011, isScanFailed: true);
                            }
                            else if (drivers.Exception.Type == "HttpException")
                            {
                                HandlerUtility.SetOptimizationResultStatus(1012, isScanFailed: true);
                            }
                            else if (drivers.Exception.Type == "Invalid Operation Exception")
                            {
                                HandlerUtility.SetOptimizationResultStatus(1013, isScanFailed: true);
                            }
                            else
                            {
                                HandlerUtility.SetOptimizationResultStatus(1002, isScanFailed: true);
                            }

                            Logger.Error(string.Format("Error found during driver scan {0}", drivers.Exception.Code));
                        }
                        // A cancel from the UI, either cancel clicked or the UI terminating,
                        // cancels the token, tells DriverManager to stop this scan type and leaves
                        // the loop at once. CurrentProgress is forced to 100 for the final
                        // response.
                        if (IsCancelled())
                        {
                            if (cancelSource != null)
                            {
                                cancelSource.Cancel();
                            }
                            // CancelDriverScan receives the same scan type the scan was started
                            // with.
                            DriverManager.CancelDriverScan(driverScanType);
                            isProgress = false;
                            response.MessageHeader.Progress[EDriversDownload.CurrentProgress.ToString()] = "100";
                            Logger.Info("The scan was cancelled by the user.");
                            break;
                        }

                        Logger.Info(string.Format("Scan progress percentage {0}", Convert.ToString(progress)));

                        // Interim progress goes to the UI only for non-silent scans under one of
                        // the driver factories. It is not sent at 100, because the final response
                        // after the loop covers completion.
                        if (driverScanType != EDriverScanType.Silent && progress < 100)
                        {
                            if (IsCurrentFactoryIsDAndD())
                            {
                                HandlerUtility.CheckUIOpenAndSendResponse(response);
                            }
                        }
                        
                        // Example: progress 40 sends an update and waits five seconds before
                        // polling again. Progress 100 clears isProgress with no wait, so the loop
                        // ends and the counts are read.
                        if (progress >= 100)
                        {
                            isProgress = false;
                        }
                        else
                        {
                            Task.Delay(5000).Wait();
                        }

                    } while (isProgress);
                }
                // The no-network and unsupported paths also reach this call, although they
                // registered nothing.
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.DriversDownload);
                // The counts come from the stored last-scan record, so they reflect what the scan
                // persisted, not the ServiceResponse held in drivers.
                softwareScanLastScanTime = DataAccess.GetDnDLastScanRecord();

                if (softwareScanLastScanTime != null)
                {
                    // Result code 5 is recorded only when the scan itself did not fail (Status
                    // still true) yet all three counts are zero. The counts are reported
                    // afterwards either way.
                    if (softwareScanLastScanTime.DriverCritical == 0 && softwareScanLastScanTime.DriverOptional == 0 && softwareScanLastScanTime.DriverRecommended == 0
                        && response.MessageHeader.Status)
                    {
                        Logger.Info("Driver details not found");
                        HandlerUtility.SetOptimizationResultStatus(5, isScanFailed: true);
                    }

                    // Add is used, so these keys must not already be in Message. On the scan path
                    // Message was replaced on each pass, and on the failure paths it holds only
                    // the two flag entries.
                    response.MessageHeader.Message.Add(EDriversDownload.Recommended.ToString(), softwareScanLastScanTime.DriverRecommended);
                    response.MessageHeader.Message.Add(EDriversDownload.Critical.ToString(), softwareScanLastScanTime.DriverCritical);
                    response.MessageHeader.Message.Add(EDriversDownload.Optional.ToString(), softwareScanLastScanTime.DriverOptional);                   
                }

                // Both the final response and the resume depend on a driver factory being current,
                // so outside those factories the scan finishes without telling the UI.
                if (IsCurrentFactoryIsDAndD())
                {
                    Logger.Info("Sending Driver and Download progress to UI");
                    HandlerUtility.CheckUIOpenAndSendResponse(response);

                    ResumeScanFactory();
                }
            }
            catch (Exception e)
            {
                // Any failure records 1002, reports a TechDirect scan error, removes the timeout
                // registration and asks the factory to resume.
                Logger.Error("Error occurred in while processing TriggerScan request. Details: " + e.Message);
                HandlerUtility.SetOptimizationResultStatus(1002, isScanFailed: true);
                HandlerUtility.SetTechDirectScanErrorAndTriggerFailureCallBack(ScanErrorTypes.TDScanFailureErrorType, "Error occurred while running TD scan");
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.DriversDownload);
                ResumeScanFactory();
            }

        }

        /// <summary>
        /// This method gets the details on drivers downloaded and needs to install the drivers.
        /// </summary>
        /// <param name="request"></param>
        public void DNDDetails(BaseModel request)
        {
            // Answers with the stored driver list the UI should show for install. The header codes
            // are chosen by whether the ReturnToASUIFromFixIssue behaviour is available at the
            // current user's privilege level.
            try
            {
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                //send Ack for the request, if Ack is enabled
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }
                
                // Unlike TriggerScan, this response reuses the request's own MessageID and
                // Command.
                BaseModel response = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        AckRequired = true,
                        Source = ClientSource.SupportAssistAgent,
                        Target = request.MetaData.Source,
                        Version = request.MetaData.Version,
                        MessageType = MessageType.Response
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Status = true,
                        MessageID = request.MessageHeader.MessageID,
                        Command = request.MessageHeader.Command,
                        Message = new Dictionary<string, object>()
                    }
                };


                // Drivers with an Unknown filter category and drivers flagged as BSOD-causing are
                // removed. A null list skips the filters and is sent as null.
                List<DriverDetails> driverDetails = DataAccess.GetDriverDetailsInfoList();
                if (driverDetails != null && driverDetails.Any())
                {
                    driverDetails = driverDetails.Where(x => x.FilterCategory != EDriverFilterCategory.Unknown).ToList();

                    driverDetails = driverDetails.Where(x => x.IsBSodCausing == false).ToList();
                }

                bool isBehaviourAvailable = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.ReturnToASUIFromFixIssue, SupportAssistCommonUtility.CheckAdminPrivilegesForCurrentUser());
                
                // Example: when the behaviour is available this gives H1_1001 and H3_1001 with
                // DriverPrimaryButtonState false; otherwise it gives H1_1012 and H3_1002 with the
                // state true.
                string headerMessage = isBehaviourAvailable ? "H1_1001" : "H1_1012";
                string subHeaderMessage= isBehaviourAvailable ? "H3_1001" : "H3_1002";

                DriverHeaderDetails driverDetailsHeader = new DriverHeaderDetails()
                {
                    DriverPrimaryButtonLabel = "Install",
                    DriverSecondaryButtonLabel = "Back",
                    DriverPrimaryButtonState=!isBehaviourAvailable,
                    DriverSecondaryButtonState= false,
                    DriverHeader1 = headerMessage,
                    DriverSubHeader1 = string.Empty,
                    DriverHeader2 = string.Empty,
                    DriverHeader3 = subHeaderMessage,
                    DriverHeader4 = string.Empty
                };

                // Replaces the empty Message set on the response with the header and the filtered
                // list.
                response.MessageHeader.Message = new Dictionary<string, object>
                {
                    { EDriversDownload.DriversOverallProgress.ToString(), driverDetailsHeader },
                    { EDriversDownload.DriversDownloadDetails.ToString(), driverDetails }
                };
                WorkflowEngineManager.SendResponse(response);
                Logger.Info(string.Format("Response sent for  MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }
            catch (Exception e)
            {
                Logger.Error("Exception occurred in while processing DNDDetails request. Details: " + e.Message);
                // A failure records 1002 but sends no response, so the UI gets only the ack.
                HandlerUtility.SetOptimizationResultStatus(1002, isScanFailed: true);
            }
        }

        /// <summary>
        /// This method downloads and installs drivers and send the progress to UI.
        /// Helps to cancel the drivers installation.
        /// </summary>
        /// <param name="request"></param>
        public void DownloadAutoInstallDrivers(BaseModel request)
        {
            // Starts the download and install of the selected drivers on a background task. It
            // then polls DriverManager until every file reaches a terminal status or an error is
            // reported, sending file progress, button labels, button states and header codes to
            // the UI on each poll.
            List<DriverInputFiles> autoDriversList = new List<DriverInputFiles>();

            bool downloadInstallStatus = true; //indicates status of isProgress
            Message driversInstallStatus = new Message();
            ServiceResponse driverInstallResponse = new ServiceResponse();
            // Resets the shared cancel flag and file-id map for this run, so a cancel that arrived
            // before this point is forgotten.
            _isCancelAllClicked = false;
            _fileUniqueIds = new Dictionary<string, string>();
            DriverHeaderDetails driverDetailsHeader = new DriverHeaderDetails();
            // Target is always the UI and no Version is set, unlike the handlers that copy both
            // from the request.
            BaseModel response = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    AckRequired = true,
                    Source = ClientSource.SupportAssistAgent,
                    Target = ClientSource.UI,
                    MessageType = MessageType.Response
                },
                MessageHeader = new MessageHeader()
                {
                    Status = true,
                    MessageID = CommandTable.DriversDownloadInstallationHandler.MessageID,
                    Command = CommandTable.DriversDownloadInstallationHandler.Command,
                    Message = new Dictionary<string, object>(),
                    Progress = new Dictionary<string, object>()
                }
            };
            try
            {
                //Driver record ids
                List<int> driversIds = GetSelectedDriverIdsToInstall(request);

                // With no selection there is nothing to install. The factory is resumed and the
                // method returns before DriverInstallInProgress is set, so the final reset is not
                // needed.
                if (driversIds == null || !driversIds.Any())
                {
                    Logger.Error("No driver RecordIds selected to install.");
                    ResumeScanFactory();
                    return;
                }

                List<DriverDetails> driverDetails = DataAccess.GetDriverDetails(driversIds);

                // Each selected driver gets a fresh GUID file id, recorded in _fileUniqueIds by
                // SetFileUniqueId. A record id appearing twice makes Dictionary.Add throw, and the
                // catch logs it.
                List<DriverInputFiles> driverFileList = driverDetails.Select(x => new DriverInputFiles
                {
                    fileUniqueId = SetFileUniqueId(x.RecordID.ToString()),
                    driverId = x.DriverId,
                    recordId = x.RecordID,
                    isAuto = x.IsManual
                }).ToList();                

                // An empty list here, meaning no stored details for the ids, only resumes a
                // TechDirect scan and not the other driver factories.
                if (!driverFileList.Any())
                {
                    ResumeTechDirectDriverScan();
                    return;
                }

                // Network availability is read once here and is not re-read inside the polling
                // loop.
                bool isNetworkAvailable = Communication.IsNetworkConnectionAvailable();
                // If network is not available then intimate UI
                if (!isNetworkAvailable)
                {
                   // Without a network the UI gets an error response and a TechDirect failure is
                   // reported. As with the earlier returns, this return comes before the
                   // in-progress flag is set.
                   ReportFailureToUIInCaseOfNetworkFailure(response);
                   HandlerUtility.SetTechDirectScanErrorAndTriggerFailureCallBack(ScanErrorTypes.TDScanFailureErrorType, "Error occurred while running TD scan");
                    return;
                }

                // Example: true.ToString() is "True", which is stored upper-cased as "TRUE". The
                // matching "FALSE" is written after the try/catch.
                DataAccess.SaveAppSettingValue(EAppSetting.DriverInstallInProgress, true.ToString().ToUpper());

                // The file list is serialized to JSON for DriverManager. The same JSON is sent to
                // GetDriverInstallationProgress on every poll, so progress refers to these file
                // ids.
                Task.Run(() => driverInstallResponse = DriverManager.DownloadAndInstallDriver(JsonConvert.SerializeObject(driverFileList),
                    GetDriverScanType(), EDriverScanSource.Application, ICSource.API));

                // Each pass first checks the background task's result for an error and then asks
                // for progress. The loop ends when downloadInstallStatus is cleared, either by an
                // error or by completion.
                do
                {
                    // An error code from DownloadAndInstallDriver ends the run. The header is
                    // rebuilt with both button states false, DriversInstallCompleted is set, and
                    // the response is sent once before leaving the loop.
                    if (driverInstallResponse != null && !string.IsNullOrEmpty(driverInstallResponse.Exception.Code))
                    {
                        downloadInstallStatus = false;
                        driverDetailsHeader = new DriverHeaderDetails
                        {
                            DriverPrimaryButtonLabel = "Install",
                            DriverSecondaryButtonLabel = "Back",
                            DriverPrimaryButtonState = false,
                            DriverSecondaryButtonState = false,
                            DriverSubHeader1 = string.Empty,
                            DriverHeader2 = string.Empty,
                            DriverHeader3 = string.Empty,
                            DriverHeader4 = string.Empty,
                        };
                        response.MessageHeader.Message[EDriversDownload.DriversInstallCompleted.ToString()] = true;
                        // This exact code string gets a generic error view: no file list, an
                        // overall progress marked as errored at 100 percent, and header H1_1007.
                        if (driverInstallResponse.Exception.Code == "Invalid Operation Exception")
                        {
                            response.MessageHeader.Message[EDriversDownload.FileProgress.ToString()] = null;
                            response.MessageHeader.Message[EDriversDownload.OverallProgress.ToString()] = new DriverOverallProgress
                            {
                                CurrentItemName = "",
                                CurrentItemNumber = 0,
                                CurrentItemSize = "",
                                CurrentItemStatus = "",
                                CurrentItemVersion = "",
                                OverallErrorStatus = true,
                                PercentCompleted = 100,
                                TotalItemNumber = 0,
                                TotalItemSize = ""
                            };
                            driverDetailsHeader.DriverHeader1 = "H1_1007";
                            response.MessageHeader.Message[EDriversDownload.DriversOverallProgress.ToString()] = driverDetailsHeader;
                        }
                        else if (response.MessageHeader.Message.Count > 0)
                        {
                            // Otherwise, the file list from the previous poll, if one was sent, is
                            // reused with every file marked DPDownload for code DWNLDCLD and
                            // InstallFailed for any other code. The header becomes H1_1008 for
                            // DWNLDCLD, H1_1007 for other codes, or H1_1004 when the network flag
                            // is false. If no poll had returned files yet, Message holds only
                            // DriversInstallCompleted.
                            if (response.MessageHeader.Message.ContainsKey(EDriversDownload.FileProgress.ToString()))
                            {
                                if (response.MessageHeader.Message[EDriversDownload.FileProgress.ToString()] != null)
                                {

                                    List<FileProgress> filesProgress =
                                        response.MessageHeader.Message[EDriversDownload.FileProgress.ToString()] as
                                            List<FileProgress>;
                                    if (filesProgress.Count > 0)
                                    {
                                        filesProgress.ToList().ForEach(x =>
                                        {
                                            x.Status = driverInstallResponse.Exception.Code == "DWNLDCLD" ? EDriverInstallationStatus.DPDownload.ToString() : EDriverInstallationStatus.InstallFailed.ToString();
                                        });
                                        response.MessageHeader.Message[EDriversDownload.FileProgress.ToString()] = filesProgress;
                                        driverDetailsHeader.DriverHeader1 = isNetworkAvailable ? driverInstallResponse.Exception.Code == "DWNLDCLD" ? "H1_1008" : "H1_1007" : "H1_1004";
                                        response.MessageHeader.Message[EDriversDownload.DriversOverallProgress.ToString()] = driverDetailsHeader;
                                    }
                                }
                            }
                        }
                        WorkflowEngineManager.SendResponse(response);
                        Logger.Error(string.Format("Error found during driver download and install {0}", driverInstallResponse.Exception.Code));
                        // This path leaves without generating the install feed or resuming a
                        // TechDirect scan; only the final DriverInstallInProgress reset follows.
                        break;
                    }

                    // Polled on every pass, including the first, which can come before the
                    // background task has produced anything.
                    ServiceResponse installProgress = DriverManager.GetDriverInstallationProgress(JsonConvert.SerializeObject(driverFileList), EDriverScanSource.Application, "Progress", ICSource.API);

                    if (installProgress != null)
                    {
                        // A final response is processed further. A non-final response that lacks
                        // data, overall progress or a current item status is skipped.
                        if (installProgress.FinalResponse)
                        {
                            Logger.Info(string.Format("Driver installation final response received - {0}", installProgress.FinalResponse));
                        }
                        else if (installProgress.data == null || installProgress.OverallProgress == null || string.IsNullOrEmpty(installProgress.OverallProgress.CurrentItemStatus))
                        {
                            // continue in a do-while jumps to the loop test, which is still true
                            // here, so the next poll follows at once without the five-second wait.
                            continue;
                        }
                        
                        // The progress payload is JSON in data and is read as a Message whose
                        // FileProgress holds one entry per file.
                        driversInstallStatus = JsonConvert.DeserializeObject<Message>(installProgress.data.ToString());
                        Logger.Debug(string.Format("Driver installation status {0}", installProgress.data.ToString()));

                        // Only a non-empty file list drives the updates below. Otherwise the pass
                        // ends, and the next poll follows without a wait.
                        if(driversInstallStatus != null && driversInstallStatus.FileProgress != null && driversInstallStatus.FileProgress.Count != 0)
                        {
                            // isAuto splits the entries into automatic and manual ones.
                            // manualDriversCount feeds the button and header rules. Auto entries
                            // reported as DPInstalling are shown as AutoInstalling, which leaves
                            // them out of the terminal count below.
                            int manualDriversCount = driverFileList.Where(x => x.isAuto == false).Count();
                            autoDriversList = driverFileList.Where(x => x.isAuto == true).ToList();

                            if (autoDriversList != null && autoDriversList.Count() > 0)
                            {
                                driversInstallStatus.FileProgress.Where(x => x.Status == EDriverInstallationStatus.DPInstalling.ToString()
                            && autoDriversList.Any(auto => auto.fileUniqueId == x.FileUniqueId))
                            .ToList().ForEach(x =>
                            {
                                x.Status = EDriverInstallationStatus.AutoInstalling.ToString();
                            });
                            }


                            // Entries missing a RecordID get it from the file list by matching
                            // FileUniqueId; with no match, FirstOrDefault gives 0, so the id
                            // becomes "0". Installed and Restart entries are shown at 100 percent.
                            driversInstallStatus.FileProgress.ForEach(x =>
                            {
                                if (string.IsNullOrEmpty(x.RecordID))
                                {
                                    x.RecordID = driverFileList.Where(y => y.fileUniqueId == x.FileUniqueId).Select(m => m.recordId).FirstOrDefault().ToString();
                                }

                                if (x.Status == EDriverInstallationStatus.Installed.ToString() || x.Status == EDriverInstallationStatus.Restart.ToString())
                                {
                                    x.PercentCompleted = 100;
                                }
                            });
                            // These counts by status drive everything that follows. Example with
                            // three files at Installed, Restart and DOWNLOADING: total is 3,
                            // installed is 2 because Restart counts as installed, restart is 1,
                            // downloading is 1 and terminal is 2, so the loop continues.
                            int totalDrivers = driversInstallStatus.FileProgress.Count;
                            int driverInstalledCount = driversInstallStatus.FileProgress.Where(x => x.Status == EDriverInstallationStatus.Installed.ToString() || x.Status == EDriverInstallationStatus.Restart.ToString()).Count();
                            int driversDownloadCount = driversInstallStatus.FileProgress.Where(x => x.Status == EDriverInstallationStatus.DPDownload.ToString()).Count();
                            int driversDownloadFailCount = driversInstallStatus.FileProgress.Where(x => x.Status == EDriverInstallationStatus.InstallFailed.ToString()).Count();
                            int restartCount = driversInstallStatus.FileProgress.Where(x => x.Status == EDriverInstallationStatus.Restart.ToString()).Count();
                            int driverInstalling = driversInstallStatus.FileProgress.Where(x => x.Status == EDriverInstallationStatus.DOWNLOADING.ToString()).Count();
                            // The terminal statuses are DPInstalling, Installed, DownloadFailed,
                            // InstallFailed, DPDownload, Restart and RestoreFail. A file in any
                            // other status, such as DOWNLOADING or AutoInstalling, keeps the run
                            // going.
                            int driversInstalledStatusCount = driversInstallStatus.FileProgress.Where(x => x.Status == EDriverInstallationStatus.DPInstalling.ToString()
                            || x.Status == EDriverInstallationStatus.Installed.ToString() || x.Status == EDriverInstallationStatus.DownloadFailed.ToString()
                            || x.Status == EDriverInstallationStatus.InstallFailed.ToString() || x.Status == EDriverInstallationStatus.DPDownload.ToString()
                            || x.Status == EDriverInstallationStatus.Restart.ToString() || x.Status == EDriverInstallationStatus.RestoreFail.ToString()).Count();
                            // The run ends when every file is terminal, or when the network flag
                            // is false. Continuing the example, once the DOWNLOADING file becomes
                            // InstallFailed the terminal count is 3 of 3, and
                            // downloadInstallStatus turns false.
                            if ((totalDrivers != 0 && totalDrivers == driversInstalledStatusCount) || (_isCancelAllClicked && totalDrivers == 0) || !isNetworkAvailable)
                            {
                                downloadInstallStatus = false;
                                Logger.Info(string.Format("Driver Installtion operation is stoped . Driver count : {0} and Driver completed count : {1} ", totalDrivers, driversInstalledStatusCount));
                                if (restartCount > 0)
                                {
                                    Logger.Info("Restart required for driver");
                                }
                            }

                            Logger.Debug(string.Format("InstalledCount : {0} and InstallingCount : {1}", driverInstalledCount, driverInstalling));

                            // The primary label is Restart only after the run has ended with at
                            // least one file needing a restart; otherwise it is Install.
                            if (!downloadInstallStatus && restartCount > 0)
                            {
                                driverDetailsHeader.DriverPrimaryButtonLabel = "Restart";
                            }
                            else
                            {
                                driverDetailsHeader.DriverPrimaryButtonLabel = "Install";
                            }

                            // For the secondary label the first match wins. It is Back for a
                            // cancelled single-file or ended run with no restart, Cancel for
                            // several files with no restart, RestartLater for an ended run needing
                            // a restart, and Cancel for an uncancelled single-file or ended run
                            // with no restart. Example: three files running without a restart give
                            // Cancel; an ended run with one restart gives RestartLater.
                            if ((totalDrivers == 1 || !downloadInstallStatus) && (restartCount == 0 && _isCancelAllClicked))
                            {
                                driverDetailsHeader.DriverSecondaryButtonLabel = "Back";
                            }
                            else if (totalDrivers > 1 && restartCount == 0)
                            {
                                driverDetailsHeader.DriverSecondaryButtonLabel = "Cancel";
                            }
                            else if (!downloadInstallStatus && restartCount > 0)
                            {
                                driverDetailsHeader.DriverSecondaryButtonLabel = "RestartLater";
                            }
                            else if ((totalDrivers == 1 || !downloadInstallStatus) && (restartCount == 0 && !_isCancelAllClicked))
                            {
                                driverDetailsHeader.DriverSecondaryButtonLabel = "Cancel";
                            }

                            // An ended run with no restart always shows Back, overriding the
                            // choice above.
                            if (!downloadInstallStatus && restartCount == 0)
                            {
                                driverDetailsHeader.DriverSecondaryButtonLabel = "Back";
                            }

                            // The primary state is true while running. After the run ends, it is
                            // also true when every file installed with no manual drivers and no
                            // restart, or when not all files installed, manual drivers exist and
                            // no restart is needed. Any other ended run sets it to false.
                            if (downloadInstallStatus || (!downloadInstallStatus && totalDrivers == driverInstalledCount && manualDriversCount == 0 && restartCount == 0)) //Disable Primary Button
                            {
                                driverDetailsHeader.DriverPrimaryButtonState = true;
                            }
                            else if (!downloadInstallStatus && totalDrivers != driverInstalledCount && manualDriversCount > 0 && restartCount == 0)// extra Scenario
                            {
                                driverDetailsHeader.DriverPrimaryButtonState = true;
                            }
                            else
                            {
                                driverDetailsHeader.DriverPrimaryButtonState = false;
                            }

                            // These two steps leave the secondary state true exactly when at least
                            // one file is DOWNLOADING. While running, it is forced false first and
                            // then raised if a file is downloading.
                            if (downloadInstallStatus) //Disable Secondary Button
                            {
                                driverDetailsHeader.DriverSecondaryButtonState = false;
                            }


                            if (driverDetailsHeader.DriverSecondaryButtonState == false && driverInstalling > 0)
                            {
                                driverDetailsHeader.DriverSecondaryButtonState = true;
                            }
                            else if (!downloadInstallStatus && driverInstalling == 0)
                            {
                                driverDetailsHeader.DriverSecondaryButtonState = false;
                            }
                            driverDetailsHeader.DriverHeader2 = string.Empty;

                            // DriverHeader2 follows the current item's status, compared with the
                            // upper-cased enum name. It is H2_1001 for INSTALLED_RESTART_REQUIRED
                            // and H2_1003 for DOWNLOADING, both only when not cancelled. It is
                            // H2_1002 for INSTALLING when not cancelled, or for DPINSTALLING in
                            // either case. Any other status leaves it empty.
                            if (!_isCancelAllClicked && installProgress.OverallProgress.CurrentItemStatus == EDriverInstallationStatus.INSTALLED_RESTART_REQUIRED.ToString().ToUpper())
                            {
                                driverDetailsHeader.DriverHeader2 = "H2_1001";
                            }                                
                            else if ((!_isCancelAllClicked && installProgress.OverallProgress.CurrentItemStatus == EDriverInstallationStatus.INSTALLING.ToString().ToUpper()) ||
                                installProgress.OverallProgress.CurrentItemStatus == EDriverInstallationStatus.DPInstalling.ToString().ToUpper())
                            {
                                driverDetailsHeader.DriverHeader2 = "H2_1002";
                            }
                            else if ((!_isCancelAllClicked && installProgress.OverallProgress.CurrentItemStatus == EDriverInstallationStatus.DOWNLOADING.ToString().ToUpper()))
                            {
                                driverDetailsHeader.DriverHeader2 = "H2_1003";
                            }

                            // DriverHeader1 is cleared and then set by the first matching rule, so
                            // the order matters. Example: an ended, uncancelled run where all
                            // files installed, with none manual and none restarting, passes over
                            // H1_1008, H1_1006 and H1_1010 and gets H1_1003. The same run with one
                            // Restart file gets H1_1010.
                            driverDetailsHeader.DriverHeader1 = string.Empty;
                            if (!isNetworkAvailable)
                            {
                                driverDetailsHeader.DriverHeader1 = "H1_1004";
                            }
                            else if (downloadInstallStatus && !_isCancelAllClicked)
                            {
                                driverDetailsHeader.DriverHeader1 = "H1_1002";
                            }
                            else if (downloadInstallStatus && _isCancelAllClicked)
                            {
                                driverDetailsHeader.DriverHeader1 = "H1_1011"; //still cancelling
                            }
                            else if (!downloadInstallStatus && _isCancelAllClicked && driversDownloadCount > 0 && driversDownloadCount == totalDrivers)
                            {
                                driverDetailsHeader.DriverHeader1 = "H1_1005";
                            }
                            else if (!downloadInstallStatus && totalDrivers != driverInstalledCount && manualDriversCount == 0 || !downloadInstallStatus && totalDrivers != driverInstalledCount && manualDriversCount > 0 && driversDownloadFailCount > 0)
                            {
                                // Reached when the run ended with some files not installed and no
                                // manual drivers, or with manual drivers and at least one
                                // InstallFailed. In this test and the next, && binds tighter than
                                // ||, so each holds two alternative conditions.
                                driverDetailsHeader.DriverHeader1 = "H1_1008";
                            }
                            else if (!downloadInstallStatus && driversDownloadFailCount == 0 && !_isCancelAllClicked && restartCount == 0 && manualDriversCount > 0 || !downloadInstallStatus && _isCancelAllClicked && driversDownloadCount > 0 && driversDownloadCount != totalDrivers && manualDriversCount > 0)
                            {
                                // Covers an ended run with manual drivers and no failures, no
                                // restarts and no cancel. It also covers a cancelled run where
                                // some but not all files are DPDownload and manual drivers exist.
                                driverDetailsHeader.DriverHeader1 = "H1_1006";
                            }
                            else if (!downloadInstallStatus && driversDownloadFailCount == 0 && !_isCancelAllClicked && restartCount > 0)
                            {
                                // Only this rule sets DriverHeader3. The header object is kept
                                // across polls, so once set the value stays for the rest of the
                                // run.
                                driverDetailsHeader.DriverHeader1 = "H1_1010";
                                driverDetailsHeader.DriverHeader3 = "H3_1003";
                            }
                            else if (!downloadInstallStatus && totalDrivers == driverInstalledCount && manualDriversCount == 0)
                            {
                                driverDetailsHeader.DriverHeader1 = "H1_1003";
                            }
                            else if (!downloadInstallStatus && driverInstalledCount == 0 && driversDownloadFailCount > 0)
                            {
                                driverDetailsHeader.DriverHeader1 = "H1_1009";
                            }


                            // H4_1001 is shown while DriverManagerState reports a restore point.
                            // That static flag is read fresh on every poll.
                            driverDetailsHeader.DriverHeader4 = string.Empty;
                            if (DriverManagerState.IsRestorePointCreated)
                            {
                                driverDetailsHeader.DriverHeader4 = "H4_1001";
                            }

                            // The sub-header is set but never cleared inside the loop, so once
                            // chosen it carries into later responses of this run.
                            if (!downloadInstallStatus && driversDownloadCount > 0 && _isCancelAllClicked)
                            {
                                driverDetailsHeader.DriverSubHeader1 = "H1_S1_1001";
                            }
                            else if (!isNetworkAvailable)
                            {
                                driverDetailsHeader.DriverSubHeader1 = "H1_S1_1002";
                            }

                            // Message is rebuilt on each poll with the file list, the overall
                            // progress, the header, the network flag and DriversInstallCompleted.
                            // DriversInstallCompleted is the inverse of downloadInstallStatus and
                            // is how the UI learns the run has ended.
                            response.MessageHeader.Message = new Dictionary<string, object>
                            {
                                { EDriversDownload.FileProgress.ToString(), driversInstallStatus.FileProgress },
                                { EDriversDownload.OverallProgress.ToString(), installProgress.OverallProgress },
                                { EDriversDownload.DriversOverallProgress.ToString(), driverDetailsHeader },
                                { EDriversDownload.DriversScanProcessCompleted.ToString(), isNetworkAvailable },
                                { EDriversDownload.DriversInstallCompleted.ToString(), !downloadInstallStatus }
                            };
                            WorkflowEngineManager.SendResponse(response);
                            Logger.Info(string.Format("Response sent for  MessageID-{0} and Command-{1}", response.MessageHeader.MessageID, response.MessageHeader.Command));
                            // While running, the thread waits five seconds before the next poll.
                            // Once the run has ended, BSOD-causing drivers may be appended to
                            // driverDetails, the feed file is generated and a TechDirect scan is
                            // resumed; the loop test then exits.
                            if (downloadInstallStatus)
                            {
                                Task.Delay(5000).Wait();
                            }
                            else
                            {
                                AddBsodCausingDriverForInstallFeed(driverDetails, request);
                                DriversDownloadUtility.GenerateDriverInstallFeedFile(driverDetails);
                                ResumeTechDirectDriverScan();
                            }
                        }
                    }

                } while (downloadInstallStatus);
            }
            catch (Exception e)
            {
                Logger.Error("Error occurred in while processing DownloadInstallDrivers request. Details: " + e.Message);
                HandlerUtility.SetTechDirectScanErrorAndTriggerFailureCallBack(ScanErrorTypes.TDScanFailureErrorType, "Error occurred while running TD scan");
            }
            // Written after both the normal exit and a caught exception, but not after the early
            // returns, which all happen before TRUE was written.
            DataAccess.SaveAppSettingValue(EAppSetting.DriverInstallInProgress, false.ToString().ToUpper());
        }

        /// <summary>
        /// Cancels drivers installation and send progress to UI.
        /// </summary>
        /// <param name="request"></param>
		public void CancelDriversInstallation(BaseModel request)
        {
            // Sets the shared cancel flag first so the install loop's next poll sees it. It then
            // asks DriverManager to cancel the listed drivers by the file ids issued for this
            // install run.
            try
            {
                _isCancelAllClicked = true;
                
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                //send Ack for the request, if Ack is enabled
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                //List of driver record ids
                List<int> driversIds = ((JArray)request.MessageHeader.Message[EDriversDownload.DriversListToAction.ToString()]).SelectMany(x => new List<int>() {
                    Convert.ToInt32(x["RecordID"])
                }).ToList();
                // list of driver record id and file unique id
                List<DriverInputFiles> driverFileList = DataAccess.GetDriverDetails(driversIds).Select(x => new DriverInputFiles()
                {
                    fileUniqueId = _fileUniqueIds[x.RecordID.ToString()],
                    driverId = x.DriverId,
                    recordId = x.RecordID,
                }).ToList();
                // Ids are looked up in _fileUniqueIds. A record id not issued by the current
                // install run throws KeyNotFoundException, or NullReferenceException if no install
                // run has happened yet, and the catch logs it. An empty list returns with nothing
                // sent and skips the FALSE reset.
                if (driverFileList == null || driverFileList.Count() == 0)
                {
                    return;
                }

                BaseModel response = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        AckRequired = true,
                        Source = ClientSource.SupportAssistAgent,
                        Target = request.MetaData.Source,
                        Version = request.MetaData.Version,
                        MessageType = MessageType.Response
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Status = true,
                        MessageID = CommandTable.DriversDownloadCancelStatusHandler.MessageID,
                        Command = CommandTable.DriversDownloadCancelStatusHandler.Command,
                        Message = new Dictionary<string, object>(),
                        Progress = new Dictionary<string, object>()
                    }
                };

                // Both button states are true and header H1_1011 is shown while the cancel is in
                // flight. The install loop shows the same code while it keeps running after a
                // cancel.
                response.MessageHeader.Message[EDriversDownload.DriversOverallProgress.ToString()] = new DriverHeaderDetails
                {
                    DriverPrimaryButtonLabel = "Install",
                    DriverSecondaryButtonLabel = "Back",
                    DriverPrimaryButtonState = true,
                    DriverSecondaryButtonState = true,
                    DriverHeader1 = "H1_1011",
                    DriverSubHeader1 = string.Empty,
                    DriverHeader2 = string.Empty,
                    DriverHeader3 = string.Empty,
                    DriverHeader4 = string.Empty
                };

                // The cancel is requested before the UI is answered, so if it throws, no response
                // is sent.
                DriverManager.CancelDriverDownloadAndInstallation(JsonConvert.SerializeObject(driverFileList), EDriverScanSource.Application, ICSource.API);

                WorkflowEngineManager.SendResponse(response);
                Logger.Info(string.Format("Response sent for  MessageID-{0} and Command-{1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
            }
            catch (Exception e)
            {
                Logger.Error("Exception occurred in while processing CancelDriversInstallation request. Details: " + e.Message);
            }

            // Written after success or a caught exception; the early return for an empty list
            // skips it.
            DataAccess.SaveAppSettingValue(EAppSetting.DriverInstallInProgress, false.ToString().ToUpper());

        }

        /// <summary>
        /// Restarts the system based on user response.
        /// </summary>
        /// <param name="request"></param>
        public void ReStart(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));

                //Send Ack
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // The restart happens only when the ReStartSystem behaviour is available at the
                // current user's privilege level; otherwise the request is only logged.
                if (DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.ReStartSystem, SupportAssistCommonUtility.CheckAdminPrivilegesForCurrentUser()))
                {
                    // The in-progress flag is stored before RestartSystem is called, so it is
                    // already saved when the restart begins.
                    DataAccess.SaveAppSettingValue(EAppSetting.IsReStartInProgress, true.ToString().ToUpper());
                    DriverManager.RestartSystem(true);
                }
                else
                {
                    Logger.Info("User is not an Admin.Non Admin users do not have permission to Restart.");
                }
            }
            catch (Exception e)
            {
                Logger.Error("Exception occurred in while processing ReStart request. Details: " + e.Message);
            }
        }

        /// <summary>
        /// Upload log file for esupport automation
        /// </summary>
        /// <param name="request"></param>
        public void UploadForceLogFileForEsupport(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));

                //Send Ack
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // The upload runs on the request thread after the ack, and any failure is only
                // logged.
                SupportAssistProcessor.UploadLogFile(false, true);
            }
            catch (Exception e)
            {
                Logger.Error("Exception occurred in while processing UploadForceLogFileForEsupport request. Details: " + e.Message);
            }
        }

        /// <summary>
        /// Installs manual drivers
        /// </summary>
        /// <param name="request"></param>
        public void InstallManualDrivers(BaseModel request)
        {
            try
            {
                Logger.Info(string.Format("Request received from client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));

                //Send Ack
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Ack message send to client: {0} for : {1}-{2}", request.MetaData.Source, request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // Ids come from the RecordID field of each item in the DriversListToAction JSON
                // array. Convert.ToInt32 throws on a value that is not a number, which ends in the
                // catch.
                List<int> driversIds = ((JArray)request.MessageHeader.Message[EDriversDownload.DriversListToAction.ToString()]).SelectMany(x => new List<int>() {
                        Convert.ToInt32(x["RecordID"])
                    }).ToList();
                // Both empty checks return before DriverInstallInProgress is set, so skipping the
                // final FALSE write leaves the flag unchanged.
                if (driversIds == null || driversIds.Count() == 0)
                {
                    return;
                }
                List<DriverDetails> driverDetails = DataAccess.GetDriverDetails(driversIds);
                if (driverDetails == null || driverDetails.Count == 0)
                {
                    return;
                }
                string fileName = Path.Combine(driverDetails[0].LocalFolder, driverDetails[0].FileName.Split('/').LastOrDefault()).Replace(@"\", @"//");

                DataAccess.SaveAppSettingValue(EAppSetting.DriverInstallInProgress, true.ToString().ToUpper());
                Logger.Info("Installing manual drivers");
                string exitCode = string.Empty;
                // exitCode comes back as text and must be an integer string, because both
                // Convert.ToInt32 and Enum.Parse read it. A non-numeric or empty value throws and
                // ends in the catch before any response is sent or status is stored.
                DriversDownloadUtility.InitializeManualDriversInstallation(fileName, out exitCode);
                Logger.Info(string.Format("Manual installation exitcode {0}", exitCode));
                
                // Status is true only for exit code 0. The response is sent before the driver's
                // stored status is updated.
                BaseModel response = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        AckRequired = true,
                        Source = ClientSource.SupportAssistAgent,
                        Target = ClientSource.UI,
                        Version = request.MetaData.Version,
                        MessageType = MessageType.Response
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Status = Convert.ToInt32(exitCode) == 0 ? true : false,
                        MessageID = CommandTable.DriversManualDownloadInstallationHandler.MessageID,
                        Command = CommandTable.DriversManualDownloadInstallationHandler.Command,
                        Message = new Dictionary<string, object>()
                    }
                };
                WorkflowEngineManager.SendResponse(response);
                Logger.Info(string.Format("Response sent for  MessageID-{0} and Command-{1}", response.MessageHeader.MessageID, response.MessageHeader.Command));

                // Enum.Parse accepts the numeric text, or a member name ignoring case, so the exit
                // code maps to an EDupReturnCodes value even when no member has that number.
                EDupReturnCodes duplog = (EDupReturnCodes)Enum.Parse(typeof(EDupReturnCodes), exitCode, true);

                Logger.Info(string.Format("Manual installation eDupReturnCodes {0} ", duplog));

                // The first selected record is stored as Installed for any of the four success or
                // restart codes, and as InstallFailed for every other code.
                DataAccess.UpdateManualDriverStatus(driversIds[0],
                    duplog == EDupReturnCodes.DUP_UPDATE_SUCCESS ||
                    duplog == EDupReturnCodes.DUP_UPDATE_REBOOT_REQUIRED ||
                    duplog == EDupReturnCodes.DUP_UPDATE_REBOOT_REQUIRED_REGARDLESS_OF_INSTALLATION_RESULTS ||
                    duplog == EDupReturnCodes.DP_E_CATALOG_EXECUTE_RESTART_REQUIRED ? EDriverInstallationStatus.Installed : EDriverInstallationStatus.InstallFailed);

                // The feed file is generated from the same driver details, with true as the extra
                // argument on this manual path.
                DriversDownloadUtility.GenerateDriverInstallFeedFile(driverDetails,true);

            }
            catch (Exception e)
            {
                // Unlike the other handlers, this catch passes the exception object itself to the
                // logger, not just its message.
                Logger.Error("Exception occurred in while processing InstallManualDriver request", e);
            }
            // Reached after success or a caught exception, so the TRUE written before the install
            // is cleared either way.
            DataAccess.SaveAppSettingValue(EAppSetting.DriverInstallInProgress, false.ToString().ToUpper());
        }

        /// <summary>
        /// True while the diagnostics manager's current factory is the driver-and-download factory
        /// or either TechDirect driver factory. It gates interim progress, final responses and
        /// resuming.
        /// </summary>
        private bool IsCurrentFactoryIsDAndD()
        {
            if (DiagnosticsScanManager.CurrentFactoryType == ScanFactoryType.DriverAndDownloadFactory
                 || DiagnosticsScanManager.CurrentFactoryType == ScanFactoryType.TechDirectDriverFixFactory
                 || DiagnosticsScanManager.CurrentFactoryType == ScanFactoryType.TechDirectDriverScanFactory)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Re-checks the factory type itself, so callers may call it without their own check.
        /// </summary>
        private void ResumeScanFactory()
        {
            if (IsCurrentFactoryIsDAndD())
            {               
                DiagnosticsScanManager.ResumeScan();
            }
        }

        /// <summary>
        /// Reads the cancel and UI-terminating flags of the current scan; TriggerScan checks it on
        /// every poll.
        /// </summary>
        private bool IsCancelled()
        {
            Logger.Debug("Is Ui terminating: " + DiagnosticsScanManager.ScanningInfo.BaseInfo.IsUITerminating);
            return DiagnosticsScanManager.ScanningInfo.BaseInfo.IsUITerminating
                 || DiagnosticsScanManager.ScanningInfo.BaseInfo.IsCancelClicked;
        }

        /// <summary>
        /// Returns driver scan type based on launchcontext
        /// </summary>
        /// <returns></returns>
        private EDriverScanType GetDriverScanType()
        {
            // Chooses the scan type from the manager's launch context. User and
            // DriversDownloadUIRefresh give QuickScanWithDriverBackup, Apply and Esupport give
            // DetectInstalled, and TechDirect gives DetectAll. Any other context keeps the
            // QuickScanWithDriverBackup default.
            EDriverScanType driverScanType = EDriverScanType.QuickScanWithDriverBackup;

            switch (DiagnosticsScanManager.LaunchContext)
            {
                case LaunchContext.User:
                case LaunchContext.DriversDownloadUIRefresh:
                    driverScanType = EDriverScanType.QuickScanWithDriverBackup;
                    break;

                case LaunchContext.Apply:
                    driverScanType = EDriverScanType.DetectInstalled;
                    break;
                case LaunchContext.Esupport:
                    driverScanType = EDriverScanType.DetectInstalled;
                    break;
                case LaunchContext.TechDirect:
                    driverScanType = EDriverScanType.DetectAll;
                    break;
            }
            return driverScanType;
        }

        /// <summary>
        /// Resumes only for a TechDirect launch, unlike ResumeScanFactory, which checks the current
        /// factory type.
        /// </summary>
        private void ResumeTechDirectDriverScan()
        {
            if (DiagnosticsScanManager.LaunchContext == LaunchContext.TechDirect)
            {
                DiagnosticsScanManager.ResumeScan();
            }
        }

        /// <summary>
        /// For TechDirect, the request carries driver codes under DriverIds, which are matched
        /// against the last scan's DriverId values to get record ids. Other launches send RecordID
        /// items in the DriversListToAction array.
        /// </summary>
        private List<int> GetSelectedDriverIdsToInstall(BaseModel request)
        {
            List<int> driversIds = new List<int>();

            if (DiagnosticsScanManager.LaunchContext == LaunchContext.TechDirect)
            {
                // The as cast gives null unless the value is already a List<string>, for example
                // when it arrived as a JArray. An empty list is then returned, which the caller
                // treats as no selection.
                List<string> driverCodes = request.MessageHeader.Message["DriverIds"] as List<string>;

                if (driverCodes == null)
                {
                    return driversIds;
                }

                driversIds = DataAccess.GetLastScanAllDriverDetails().Where(x => driverCodes.Contains(x.DriverId))
                    .Select(x => Convert.ToInt32(x.RecordID)).ToList();
            }
            else
            {
                // A missing key throws KeyNotFoundException and a non-array value throws
                // InvalidCastException; DownloadAutoInstallDrivers catches both.
                driversIds = ((JArray)request.MessageHeader.Message[EDriversDownload.DriversListToAction.ToString()]).SelectMany(x => new List<int>() {
                    Convert.ToInt32(x["RecordID"])
                }).ToList();

            }
            return driversIds;
        }

        /// <summary>
        /// Fills the response with an overall progress marked as errored at 100 percent, no file
        /// list, header H1_1004 and DriversScanProcessCompleted false, then sends it. A null
        /// response sends nothing.
        /// </summary>
        private void ReportFailureToUIInCaseOfNetworkFailure(BaseModel response)
        {
            Logger.Debug("No network connectivity detected during drivers install. Hence sending error response to UI");
            DriverHeaderDetails driverDetailsHeader = new DriverHeaderDetails
            {
                DriverPrimaryButtonLabel = "Install",
                DriverPrimaryButtonState = false,
                DriverSecondaryButtonLabel = "Back",
                DriverSecondaryButtonState = false,
                DriverHeader1 = "H1_1004",
            };
            if (response != null)
            {
                response.MessageHeader.Message[EDriversDownload.FileProgress.ToString()] = null;
                response.MessageHeader.Message[EDriversDownload.OverallProgress.ToString()] = new DriverOverallProgress
                {
                    CurrentItemName = "",
                    CurrentItemNumber = 0,
                    CurrentItemSize = "",
                    CurrentItemStatus = "",
                    CurrentItemVersion = "",
                    OverallErrorStatus = true,
                    PercentCompleted = 100,
                    TotalItemNumber = 0,
                    TotalItemSize = ""
                };
                response.MessageHeader.Message[EDriversDownload.DriversOverallProgress.ToString()] = driverDetailsHeader;
                response.MessageHeader.Message[EDriversDownload.DriversScanProcessCompleted.ToString()] = false;
                Logger.Error("No internet connectivity found for installing drivers");
                WorkflowEngineManager.SendResponse(response);
            }
        }

        /// <summary>
        /// Creates a random GUID for the record and stores it in _fileUniqueIds. The map must have
        /// been created first, and a record id already present makes Add throw ArgumentException.
        /// </summary>
        private string SetFileUniqueId(string recordId)
        {
            string uniqueId = Guid.NewGuid().ToString();
            _fileUniqueIds.Add(recordId, uniqueId);
            return uniqueId;
        }
        
        /// <summary>
        /// Callback given to MessageTracker.Register in TriggerScan. It hands error 30001, true and
        /// a new exception to AppErrorHandler.
        /// </summary>
        private void HandleTimeOutMessage()
        {
            AppErrorHandler.HandleError("30001", true, new Exception("Progress Timeout for DND"));
        }

        /// <summary>
        /// When the request says all drivers were selected, appends every stored BSOD-causing
        /// driver not already in the list, so the feed file covers them too, although DNDDetails
        /// hides these drivers from the UI. The list passed in is modified in place.
        /// </summary>
        private void AddBsodCausingDriverForInstallFeed(List<DriverDetails> drivers, BaseModel request)
        {
            try
            {
                // A missing isAllDriversSelected key throws here and is only logged, leaving the
                // list unchanged.
                if (Convert.ToBoolean(request.MessageHeader.Message["isAllDriversSelected"]))
                {
                    List<DriverDetails> driverDetails = DataAccess.GetDriverDetailsInfoList();

                    foreach (DriverDetails driver in driverDetails)
                    {
                        // Contains uses DriverDetails.Equals, so what counts as already present
                        // depends on the equality that type defines.
                        if (!drivers.Contains(driver) && driver.IsBSodCausing)
                        {
                            drivers.Add(driver);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Error("Error occurred in while adding bsod causing driver for install feed. Details: " + ex.Message);
            }
        }
    }
}
