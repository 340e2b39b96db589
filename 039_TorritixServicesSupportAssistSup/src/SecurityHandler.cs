/*
 * Runs the security scan flow and turns its messages into UI status messages and saved antivirus
 * records. Start and FixPup launch the security scan factory through the diagnostics manager. Scan
 * and Fix forward requests to their target client, and the status, complete and Ack messages that
 * come back are relayed to the registration UI and saved through the data access layer. A message
 * tracker entry under the SRE key acts as a watchdog: Scan registers it with a timeout callback,
 * and most later messages reset it. It is unregistered on an ack error, at fix completion, when
 * the final progress message goes out, or when a remote-assist scan has nothing to fix.
 * ScanComplete chooses by launch context whether to finish at once, push notifications or leave
 * the flow open for a fix, and the paths that finish call ResumeScan to return control to the
 * diagnostics manager.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Notification;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using SAUtils = Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Torritix.Services.SupportAssist.DomainModel;
using Unity;
using System.Linq;
using System.Data;
using Torritix.Services.SupportAssist.DiagnosticDataProvider;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using System.IO;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Request and ack handler for the security scan flow. Its collaborators are public properties
    /// marked [Dependency], so Unity fills them by property injection when the container builds the
    /// instance. A handler created without the container has them all null.
    /// </summary>
    public class SecurityHandler : IRequestHandler, IAckHandler
    {
        /// <summary>
        /// Static, so one logger is shared by every instance of the handler.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SecurityHandler));
        /// <summary>
        /// File name handed to HandlerUtility.SerializeMessageDetails when a completed scan carries
        /// message details. FixCleanFileName plays the same role for a completed fix, which keeps
        /// the two outputs apart.
        /// </summary>
        private const string ScanCleanFileName = "VirusScanScan";
        private const string FixCleanFileName = "VirusScanFix";

        /// <summary>
        /// ISupportAssistProcessor interface which uses SreManager, CommandLineRunner
        /// </summary>
        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        /// <summary>
        /// Workflow Engine manager
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Interface for SARepository
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Gets or sets DiagnosticsScanManager
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        /// <summary>
        /// Interface for Notification manager
        /// </summary>
        [Dependency]
        public INotificationManager NotificationManager { get; set; }

        /// <summary>
        /// Interface for ScheduleScanHandler
        /// </summary>
        [Dependency]
        public IScheduleScanHandler ScheduleScanHandler { get; set; }

        /// <summary>
        /// Gets or sets the message tracker instance
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        /// <summary>
        /// Interface to handle Application error
        /// </summary>
        [Dependency]
        public IApplicationErrorHandler AppErrorHandler { get; set; }

        /// <summary>
        /// Handles Ack
        /// </summary>
        /// <param name="request">Request need to be handled</param>
        public void Ack(BaseModel request)
        {
            // The tracker is reset first, so any ack counts as progress, even one that reports an
            // error and is unregistered just below.
            try
            {
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                // if error occurred send error details to UI
                if (request.MessageHeader.ErrorDetails != null)
                {
                    // An ack carrying error details goes out as a fix-status message with
                    // CurrentTask set to SCANERROR and the same error details. The SRE tracker
                    // entry is then unregistered and the method returns, so the job id below is
                    // not updated for a failed ack.
                    SendFixStatusToUi(request);

                    MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                    return;
                }

                // The job id is updated from this ack before it is read back for the SRE source.
                // This way the value stored as SecurityScanID reflects this ack rather than an
                // earlier one.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.UpdateCurrentJobId(request);
                string jobId = DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.GetJobID(ClientSource.SRE);
                DiagnosticsScanManager.ScanningInfo.BaseInfo.SreScanInfo.SecurityScanID = jobId;

                // ToUpper makes the match ignore case, so "scan", "Scan" and "SCAN" all send the
                // ack message to the UI. Any other command only updates the job id.
                if (request.MessageHeader.Command.ToUpper() == "SCAN")
                {
                    GetAckMessageForUI(request);
                }
            }
            catch (Exception exception)
            {
                // Failures are only logged here. Unlike Start and Scan, no application error is
                // raised and the tracker entry is left as it is.
                Logger.Error("Exception occurred in while processing Ack request", exception);
            }
        }

        /// <summary>
        /// Handles Security requests
        /// </summary>
        /// <param name="request">Request need to be handled</param>
        public void Start(BaseModel request)
        {
            try
            {
                // Entry point for a security scan request: it acknowledges the client when asked,
                // then runs the security scan factory for the launch context read from the
                // request.
                Logger.Info("Request received from client: " + request.MetaData.Source + " for : " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);

                //Acknowledge client
                if (request.MetaData.AckRequired)
                {
                    // The acknowledgement is sent before the scan factory runs, so the client
                    // hears back before the scan begins.
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info("Ack message send to client: " + request.MetaData.Source + " for : " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
                }
                               
                // The launch context is read from the request here, while ScanComplete and
                // FixComplete later read DiagnosticsScanManager.LaunchContext instead.
                LaunchContext lauchContext = HandlerUtility.GetLaunchContextFromModel(request);
                var diagnosticScanInfo = HandlerUtility.TriggerBuildScanInfo(request, DiagnosticFlowType.Regular);
                Logger.Info("Security scan started for: " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command+" with LaunchContext: "+lauchContext);
                // SecurityFactory selects the security scan. The "finished" log line below is
                // written only after this call returns.
                DiagnosticsScanManager.StartAndRunScanFactory(ScanFactoryType.SecurityFactory, lauchContext, diagnosticScanInfo);
                Logger.Info("Security scan finished for: " + request.MessageHeader.MessageID + " -" + request.MessageHeader.Command + " with LaunchContext: " + lauchContext);
            }
            catch (Exception exception)
            {
                Logger.Error("Error occurred in while processing Start request for Security Handler. Details: " + exception.Message);
                // Error code 20011 is used only by Start in this handler; Scan, Fix, ScanComplete
                // and FixComplete report 20013. The log line keeps only the exception message,
                // while the full exception goes to the error handler.
                AppErrorHandler.HandleError("20011", true, exception);
            }
        }

        /// <summary>
        /// Handles Security Scan Request
        /// </summary>
        /// <param name="request">Request need to be handled</param>
        public void Scan(BaseModel request)
        {
            try
            {
                // Registers the SRE watchdog with HandleTimeOutErrorForAntivirus as its callback
                // and a value of 600, then forwards the request to its target client. The later
                // status, complete and fix handlers reset this entry so that the callback stays
                // tied to a stalled flow.
                MessageTracker.Register(MessageTrackerTimeOutKey.SRE, HandleTimeOutErrorForAntivirus, 600);
                WorkflowEngineManager.SendResponse(request);
                Logger.Info("Request sent to Client: " + request.MetaData.Target + " for : " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
            }
            catch (Exception exception)
            {
                Logger.Error("Error occurred in while processing Security Scan request. Details: " + exception.Message);
                AppErrorHandler.HandleError("20013", true, exception);
            }
        }

        /// <summary>
        /// Handle timeout error for virus scan
        /// </summary>
        private void HandleTimeOutErrorForAntivirus()
        {
            // Timeout callback registered by Scan. It raises error 20004 with a newly built
            // exception, because no exception exists when the tracker times out.
            AppErrorHandler.HandleError("20004", true, new Exception("Progress Timeout for security flow"));
        }

        /// <summary>
        /// Handles Security Fix Request
        /// </summary>
        /// <param name="request">Request need to be handled</param>
        public void Fix(BaseModel request)
        {
            try
            {
                // Fix keeps the watchdog registered by Scan alive with a reset instead of
                // registering a new entry, then forwards the fix request to the client.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);
                WorkflowEngineManager.SendResponse(request);
                Logger.Info("Request inititated for : " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
            }
            catch (Exception exception)
            {
                Logger.Error("Error occurred in while processing Security Fix request. Details: " + exception.Message);
                AppErrorHandler.HandleError("20013", true, exception);
            }
        }


        /// <summary>
        /// Handles Scan Status Request
        /// </summary>
        /// <param name="request">Request need to be handled</param>
        public void ScanStatus(BaseModel request)
        {
            try
            {
                // Progress message from the scanning client: it resets the watchdog, acks if asked
                // and relays the progress to the UI through SendScanStatusToUi.
                Logger.Info("Security scan progress received from client: " + request.MetaData.Source + " for " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info("Ack message send to client: " + request.MetaData.Source + " for :" + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
                }

                SendScanStatusToUi(request);
                Logger.Info("Response sent to UI for :" + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
            }
            catch (Exception exception)
            {
                Logger.Error("Error occurred while processing Security ScanStatus request. Details: " + exception.Message);
                // Failures here go to the TechDirect failure callback with ProcessFailure rather
                // than to AppErrorHandler, and no cancel message is executed.
                HandlerUtility.SetTechDirectScanErrorAndTriggerFailureCallBack(ScanErrorTypes.ProcessFailure,
                    "Error occurred while running TD scan");
            }
        }

        /// <summary>
        /// Handles Scan Complete Request
        /// </summary>
        /// <param name="request">Request need to be handled</param>
        public void ScanComplete(BaseModel request)
        {
            try
            {
                // Handles the end of a scan. It relays the final status, saves the counters and
                // detected items, serializes any message details, and then chooses by launch
                // context how the flow ends.
                Logger.Info("Security scan complete received from client: " + request.MetaData.Source + " for : " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info("Ack message send to client: " + request.MetaData.Source + " for :" + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
                }

                SendScanStatusToUi(request);
                Logger.Info("Progress send to UI for : " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);

                // FixesAvailable is read directly, unlike the counters below. Each counter falls
                // back to 0 when its key is missing, and RebootRequired falls back to false. A
                // present value goes through Convert.ToInt32, so "12" or a long 12 both give 12. A
                // non-numeric string throws FormatException, and the catch block then cancels the
                // scan and raises 20013.
                var antivirusFixesAvailable = request.MessageHeader.Message[ECleanFiles.FixesAvailable.ToString()];
                //SAVE CLEAN SCAN DETAILS TO DB
                AntiVirus antivirusDto = new AntiVirus
                {
                    FilesScanned = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.FilesScanned.ToString()) ? request.MessageHeader.Message[ECleanFiles.FilesScanned.ToString()] : 0),
                    VirusDetected = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.VirusDetected.ToString()) ? request.MessageHeader.Message[ECleanFiles.VirusDetected.ToString()] : 0),
                    VirusDeleted = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.VirusDeleted.ToString()) ? request.MessageHeader.Message[ECleanFiles.VirusDeleted.ToString()] : 0),
                    SpywareDetected = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.SpywareDetected.ToString()) ? request.MessageHeader.Message[ECleanFiles.SpywareDetected.ToString()] : 0),
                    SpywareDeleted = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.SpywareDeleted.ToString()) ? request.MessageHeader.Message[ECleanFiles.SpywareDeleted.ToString()] : 0),
                    SpywareMarkedToDelete = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.SpywareMarkedToDelete.ToString()) ? request.MessageHeader.Message[ECleanFiles.SpywareMarkedToDelete.ToString()] : 0),
                    MarkedForDeletion = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.MarkedForDeletion.ToString()) ? request.MessageHeader.Message[ECleanFiles.MarkedForDeletion.ToString()] : 0),
                    TotalUnknowns = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.TotalUnknowns.ToString()) ? request.MessageHeader.Message[ECleanFiles.TotalUnknowns.ToString()] : 0),
                    UploadedtoSGS = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.UploadedtoSGS.ToString()) ? request.MessageHeader.Message[ECleanFiles.UploadedtoSGS.ToString()] : 0),
                    RebootRequired = Convert.ToBoolean(request.MessageHeader.Message.ContainsKey(ECleanFiles.RebootRequired.ToString()) ? request.MessageHeader.Message[ECleanFiles.RebootRequired.ToString()] : false),
                    ElapsedTime = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.ElapsedTime.ToString()) ? request.MessageHeader.Message[ECleanFiles.ElapsedTime.ToString()] : 0),
                    ScanType = UtilityFiles.ScanType.Scan.ToString(),
                    ScanningID = DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID,
                    Status = ScanFinalResult.Completed.ToString(),
                    DIY = String.Empty,
                    LaunchContext = DiagnosticsScanManager.LaunchContext.ToString()
                };


                // Stays empty when the message has no FixesAvailable value, so the Count checks in
                // the switch treat that case as no fix available. Each array element maps ID,
                // Description, Path and Group through Convert.ToString, which turns a missing
                // property into an empty string.
                List<AntiVirusDetails> antivirusDetailsDto = new List<AntiVirusDetails>();

                if (antivirusFixesAvailable != null)
                    antivirusDetailsDto = (antivirusFixesAvailable as JArray).Select(x => new AntiVirusDetails()
                    {
                        ID = Convert.ToString(x["ID"]),
                        Description = Convert.ToString(x["Description"]),
                        Path = Convert.ToString(x["Path"]),
                        Group = Convert.ToString(x["Group"])

                    }).ToList();
                // Saves the summary, tagged ScanType Scan and Status Completed, together with the
                // detail rows. Both carry the current scanning id and the manager's launch
                // context.
                DataAccess.SaveAntiVirusScanDetails(antivirusDto, antivirusDetailsDto);

                if (request.MessageDetails != null)
                {
                    // Written only when the client sent message details. The scan file name keeps
                    // this output apart from the fix output that FixComplete writes.
                    HandlerUtility.SerializeMessageDetails(request, DiagnosticManager.ScanType.VirusScan, ScanCleanFileName);
                }

                DataAccess.GetAppSettingValue(EAppSetting.IsUserConsentValidated);
                // Result status 9 is recorded before the entitlement check, so it is set on every
                // completion that gets this far, whichever branch follows.
                HandlerUtility.SetOptimizationResultStatus(9, true, EOptimizationType.SecurityScan);
                // The flow ends here only when all three conditions hold: the entitlement lacks
                // SecurityScanOnConsumerMachine, the account is not elevated with valid warranty,
                // and the launch is not RemoteAssist. For example, a machine without the feature
                // launched from AgentUI stops here after the final progress message, even when
                // viruses were found. The same machine under RemoteAssist goes on to the switch.
                if (!DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.SecurityScanOnConsumerMachine) && !SupportAssistProcessor.IsElevatedAccountWithValidWarranty() && DiagnosticsScanManager.LaunchContext != LaunchContext.RemoteAssist)
                {
                    SendFinalProgressMessageToUI(request);
                    return;
                }

                LaunchContext context = DiagnosticsScanManager.LaunchContext;
                // A launch context not listed in the cases leaves the switch with no final
                // message, no unregister and no ResumeScan.
                switch (context)
                {
                    case LaunchContext.AgentUI:
                    case LaunchContext.RegUI:
                    case LaunchContext.OnDemand:
                    case LaunchContext.LiveConnect:
                        // With at least one fix row and VirusDetected above 0, nothing is sent
                        // here, which leaves the flow open for a fix; FixComplete later
                        // unregisters the watchdog and resumes the scan. For example, 2 rows with
                        // VirusDetected 0 still ends the flow, and so do 0 rows with VirusDetected
                        // 5.
                        if (antivirusDetailsDto.Count <= 0 || antivirusDto.VirusDetected <= 0)
                        {
                            Logger.Info("No security scan fix available.");
                            SendFinalProgressMessageToUI(request);
                        }

                        break;

                    case LaunchContext.PCDRSchedulerScan:
                    case LaunchContext.PcDrProactiveScan:

                        // Scheduler and proactive scans report through notifications. The PUP
                        // notification depends only on the spyware count and the scheduler
                        // preference, and is independent of the virus branch below.
                        if (antivirusDto.SpywareDetected > 0 && ScheduleScanHandler.IsValidSchedulerPreference())
                        {
                            Logger.Info("Showing schedule scan PUP notification");
                            NotificationManager.PushNotification(ENotificationName.SecurityScanPupNotification.ToString(), String.Empty);
                        }

                        // The else pairs with this whole condition. For example, SpywareDetected
                        // 3, VirusDetected 0 and a valid preference pushes the PUP notification,
                        // then takes the else and finishes. With viruses found and a valid
                        // preference, the notification and final message go out only when
                        // IsUserConsent returns true. When it returns false, neither branch sends
                        // the final message or resumes the scan.
                        if (antivirusDto.VirusDetected > 0 && ScheduleScanHandler.IsValidSchedulerPreference())
                        {
                            Logger.Info("Virus detected count is :" + antivirusDto.VirusDetected);
                            if (IsUserConsent())
                            {
                                Logger.Info("Showing schedule scan AntiVirus notification");
                                NotificationManager.PushNotification(ENotificationName.ScanCleanVirusNotification.ToString(), String.Empty);
                                SendFinalProgressMessageToUI(request);
                            }
                        }
                        else
                        {
                            SendFinalProgressMessageToUI(request);
                        }

                        break;

                    case LaunchContext.RemoteAssist:
                        // A remote-assist scan with nothing to fix skips the UI final message and
                        // only drops the watchdog and resumes. When there are fix rows and
                        // viruses, nothing happens here.
                        if (antivirusDetailsDto.Count <= 0 || antivirusDto.VirusDetected <= 0)
                        {
                            Logger.Info("No security scan fix available in TechDirect remote scan.");
                            MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
                            DiagnosticsScanManager.ResumeScan();
                        }
                        break;
                }
            }
            catch (Exception exception)
            {
                // On any failure, result status 1002 is recorded, and a cancel-scan-on-error
                // message built from the SoftwareScanHanlder message id and command is executed.
                // Error 20013 is then raised.
                HandlerUtility.SetOptimizationResultStatus(1002, false, EOptimizationType.SecurityScan);
                Logger.Error("Exception occurred in while processing ScanCompleted request", exception);
                WorkflowEngineManager.Execute(SREMessageProducer.GetSRECancelScanOnErrorMessage(SAUtils.CommandTable.SoftwareScanHanlder.MessageID,
                    SAUtils.CommandTable.SoftwareScanHanlder.Command));
                AppErrorHandler.HandleError("20013", true, exception);
            }
        }

        /// <summary>
        /// Handles Fix Status Request
        /// </summary>
        /// <param name="request">Request need to be handled</param>
        public void FixStatus(BaseModel request)
        {
            try
            {
                // Relays fix progress to the UI after resetting the watchdog and acking if asked.
                // Unlike ScanStatus, it uses the fix status message, which copies only MaxValue
                // and CurrValue of the progress.
                Logger.Info("Fix status progress received from client: " + request.MetaData.Source + " for : " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.SRE);

                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info("Ack message send to client: " + request.MetaData.Source + " for : " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
                }

                SendFixStatusToUi(request);
                Logger.Info("Progress send to UI for : " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
            }
            catch (Exception exception)
            {
                Logger.Error("Error occurred in while processing Security FixStatus request. Details: " + exception.Message);
                // Same TechDirect failure path as ScanStatus, with no error-code report and no
                // cancel message.
                HandlerUtility.SetTechDirectScanErrorAndTriggerFailureCallBack(ScanErrorTypes.ProcessFailure,
                    "Error occurred while running TD scan");
            }
        }

        /// <summary>
        /// Handles Fix Complete Request
        /// </summary>
        /// <param name="request">Request need to be handled</param>
        public void FixComplete(BaseModel request)
        {
            try
            {
                Logger.Info("Fix complete progress received from client: " + request.MetaData.Source + " for : " + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
                // Unregisters rather than resets, because a completed fix ends the watched part of
                // the flow. The timeout callback is therefore not tied to the saving work that
                // follows.
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);

                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info("Ack message send to client: " + request.MetaData.Source + " for :" + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);
                }

                SendFixStatusToUi(request);
                Logger.Info("Response sent to UI for :" + request.MessageHeader.MessageID + "-" + request.MessageHeader.Command);

                // FixesDone is read without a ContainsKey check and then taken as a JArray to
                // build the detail rows. The message therefore has to carry it as a JSON array;
                // otherwise the catch block cancels the scan and raises 20013.
                var tasks = request.MessageHeader.Message[ECleanFiles.FixesDone.ToString()];
                //SAVE FIX SCAN DETAILS TO DB
                AntiVirus antivirusDto = new AntiVirus
                {
                    FilesScanned = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.FilesScanned.ToString()) ? request.MessageHeader.Message[ECleanFiles.FilesScanned.ToString()] : 0),
                    VirusDetected = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.VirusDetected.ToString()) ? request.MessageHeader.Message[ECleanFiles.VirusDetected.ToString()] : 0),
                    VirusDeleted = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.VirusDeleted.ToString()) ? request.MessageHeader.Message[ECleanFiles.VirusDeleted.ToString()] : 0),
                    SpywareDetected = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.SpywareDetected.ToString()) ? request.MessageHeader.Message[ECleanFiles.SpywareDetected.ToString()] : 0),
                    SpywareDeleted = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.SpywareDeleted.ToString()) ? request.MessageHeader.Message[ECleanFiles.SpywareDeleted.ToString()] : 0),
                    SpywareMarkedToDelete = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.SpywareMarkedToDelete.ToString()) ? request.MessageHeader.Message[ECleanFiles.SpywareMarkedToDelete.ToString()] : 0),
                    MarkedForDeletion = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.MarkedForDeletion.ToString()) ? request.MessageHeader.Message[ECleanFiles.MarkedForDeletion.ToString()] : 0),
                    TotalUnknowns = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.TotalUnknowns.ToString()) ? request.MessageHeader.Message[ECleanFiles.TotalUnknowns.ToString()] : 0),
                    UploadedtoSGS = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.UploadedtoSGS.ToString()) ? request.MessageHeader.Message[ECleanFiles.UploadedtoSGS.ToString()] : 0),
                    RebootRequired = Convert.ToBoolean(request.MessageHeader.Message.ContainsKey(ECleanFiles.RebootRequired.ToString()) ? request.MessageHeader.Message[ECleanFiles.RebootRequired.ToString()] : false),
                    ElapsedTime = Convert.ToInt32(request.MessageHeader.Message.ContainsKey(ECleanFiles.ElapsedTime.ToString()) ? request.MessageHeader.Message[ECleanFiles.ElapsedTime.ToString()] : 0),
                    ScanType = UtilityFiles.ScanType.Fix.ToString(),
                    ScanningID = DiagnosticsScanManager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID,
                    Status = ScanFinalResult.Success.ToString(),
                    DIY = String.Empty,
                    LaunchContext = DiagnosticsScanManager.LaunchContext.ToString()
                };


                // Unlike ScanComplete, the rows here always come from the array. The summary above
                // uses the same counter defaults but is tagged ScanType Fix and Status Success.
                List<AntiVirusDetails> antivirusFixDetailsDto = (tasks as JArray).Select(x => new AntiVirusDetails()
                {
                    ID = Convert.ToString(x["ID"]),
                    Description = Convert.ToString(x["Description"]),
                    Path = Convert.ToString(x["Path"]),
                    Group = Convert.ToString(x["Group"])

                }).ToList();
                // Fix results go through the same save call as scan results and are told apart by
                // ScanType and Status.
                DataAccess.SaveAntiVirusScanDetails(antivirusDto, antivirusFixDetailsDto);

                if (request.MessageDetails != null)
                {
                    // Uses FixCleanFileName so this output stays apart from the scan output.
                    HandlerUtility.SerializeMessageDetails(request, DiagnosticManager.ScanType.VirusScan, FixCleanFileName);
                }

                //OPTIMIZATION EVENTS
                HandlerUtility.SetOptimizationResultStatus(9, true, EOptimizationType.SecurityScan);
                // A fix that needs a reboot adds status 1009 on top of 9, and both are recorded
                // before ResumeScan.
                if (antivirusDto.RebootRequired)
                {
                    HandlerUtility.SetOptimizationResultStatus(1009, true, EOptimizationType.SecurityScan);
                }

                // Resuming comes last, so the diagnostics manager continues only after the fix
                // results are stored and the statuses recorded.
                DiagnosticsScanManager.ResumeScan();
            }
            catch (Exception exception)
            {
                // Same failure handling as ScanComplete: status 1002, the cancel-scan-on-error
                // message and error 20013.
                HandlerUtility.SetOptimizationResultStatus(1002, false, EOptimizationType.SecurityScan);
                Logger.Error("Error occurred in while processing Security FixComplete request. Details: " + exception.Message);
                WorkflowEngineManager.Execute(SREMessageProducer.GetSRECancelScanOnErrorMessage(SAUtils.CommandTable.SoftwareScanHanlder.MessageID, SAUtils.CommandTable.SoftwareScanHanlder.Command));
                AppErrorHandler.HandleError("20013", true, exception);
            }
        }

        /// <summary>
        /// Handles Get Pup Request
        /// </summary>
        /// <param name="request">Request need to be handled</param>
        public void GetPup(BaseModel request)
        {
            try
            {
                // A request missing MetaData or MessageHeader is dropped with no reply and no log
                // entry.
                if (request.MetaData == null || request.MessageHeader == null) return;

                // The reply mirrors the request's version, sequence number, session signature and
                // ack flag, and targets the sender, so the client can match it to its request.
                BaseModel response = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        MessageType = MessageType.Response,
                        Source = ClientSource.SACore,
                        Target = request.MetaData.Source,
                        Version = request.MetaData.Version,
                        SequenceNumber = request.MetaData.SequenceNumber,
                        SessionSignature = request.MetaData.SessionSignature,
                        AckRequired = request.MetaData.AckRequired
                    },
                    MessageHeader = new MessageHeader
                    {
                        Status = true,
                        MessageID = request.MessageHeader.MessageID,
                        Command = request.MessageHeader.Command,
                        Message = new Dictionary<string, object>()
                    }
                };

                // The PUP details are read from the database and returned under the FixesAvailable
                // key. No scan runs for this request.
                var response1 = DataAccess.GetAntiVirusPupDetails();

                response.MessageHeader.Message.Add(ESecurityScan.FixesAvailable.ToString(), response1);
                WorkflowEngineManager.SendResponse(response);
                Logger.Info($"Response sent for  MessageID-{response.MessageHeader.MessageID} and Command-{response.MessageHeader.Command}");
            }
            catch (Exception exception)
            {
                // Errors are only logged, so the client gets no reply.
                Logger.Error("Exception occurred in while processing GetPup request", exception);
            }
        }

        /// <summary>
        /// Handles Fix Pup Request
        /// </summary>
        /// <param name="request">Request need to be handled</param>
        public void FixPup(BaseModel request)
        {
            try
            {
                // Same early exit as GetPup. The ack, when requested, is sent before the scan
                // runs.
                if (request.MetaData == null || request.MessageHeader == null) return;
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info($"Acknowledge send for Message: {request.MessageHeader.MessageID} and Command: {request.MessageHeader.Command}");
                }

                var pupId = Convert.ToString(request.MessageHeader.Message.ContainsKey(ESecurityScan.Fix.ToString()) ?
                request.MessageHeader.Message[ESecurityScan.Fix.ToString()] : string.Empty);
                LaunchContext lauchContext = HandlerUtility.GetLaunchContextFromModel(request);
                // The shared scanning info gets the SecurityPupMessage message id and command
                // before the scan info is built and the factory started. State read later from
                // ScanningInfo therefore carries these ids rather than the request's own.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.MessageID = SAUtils.CommandTable.SecurityPupMessage.MessageID;
                DiagnosticsScanManager.ScanningInfo.BaseInfo.Command = SAUtils.CommandTable.SecurityPupMessage.Command;
                var diagnosticScanInfo = HandlerUtility.TriggerBuildScanInfo(request, DiagnosticFlowType.Regular);
                Logger.Info($"PUP Security scan started for Message: {request.MessageHeader.MessageID} and Command: {request.MessageHeader.Command}, LaunchContext: {lauchContext}");
                DiagnosticsScanManager.StartAndRunScanFactory(ScanFactoryType.SecurityFactory, lauchContext, diagnosticScanInfo);
                Logger.Info($"PUP Security scan finished for Message: {request.MessageHeader.MessageID} and Command: {request.MessageHeader.Command}, LaunchContext: {lauchContext}");
                // After the factory call returns, a queued SecurityScanPupNotification entry, if
                // there is one, is marked ExecutionCompleted. When none exists, nothing is
                // updated.
                var notification = DataAccess.GetNotificationDataByName(ENotificationName.SecurityScanPupNotification.ToString());
                if (notification != null)
                {
                    DataAccess.UpdateNotificatinQueueStatus(notification.QueueId, ENotificationStatus.ExecutionCompleted, true, true);
                }

            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred in while processing FixPup request", exception);
            }
        }

        /// <summary>
        /// Sends scan status to UI
        /// </summary>
        /// <param name="request">Base model received from clients</param>
        private void SendScanStatusToUi(BaseModel request)
        {
            // Status message for the registration UI under the SecurityScanUIStatusHandler ids,
            // used by ScanStatus and ScanComplete. It is skipped silently when the request lacks
            // MetaData or MessageHeader.
            if (request.MetaData == null || request.MessageHeader == null) return;

            // Keeps the request's sequence number and session signature, and assigns the request's
            // Progress dictionary itself, so the same object is sent on.
            BaseModel response = new BaseModel
            {
                MetaData = new MetaData
                {
                    SequenceNumber = request.MetaData.SequenceNumber,
                    Source = ClientSource.SACore,
                    Target = ClientSource.RegUI,
                    AckRequired = false,
                    MessageType = MessageType.Status,
                    Version = request.MetaData.Version,
                    SessionSignature = request.MetaData.SessionSignature
                },
                MessageHeader = new MessageHeader
                {
                    Command = SAUtils.CommandTable.SecurityScanUIStatusHandler.Command,
                    MessageID = SAUtils.CommandTable.SecurityScanUIStatusHandler.MessageID,
                    Status = request.MessageHeader.ErrorDetails == null,
                    Progress = request.MessageHeader.Progress,
                    Message = new Dictionary<string, object>()
                }
            };

            // Status is false exactly when error details are present. In that case CurrentTask is
            // the fixed SCANERROR marker, and no stage fields are added.
            if (request.MessageHeader.ErrorDetails != null)
            {
                response.MessageHeader.ErrorDetails = request.MessageHeader.ErrorDetails;
                response.MessageHeader.Message.Add(ESecurityScan.CurrentTask.ToString(), "SCANERROR");
            }
            else
            {
                // CurrentTask is turned into a string, and RebootRequired falls back to false when
                // missing or null. ScanStage and StageStatus fall back to an empty string only
                // when missing, so a present null is passed on as null.
                response.MessageHeader.Message.Add(ESecurityScan.CurrentTask.ToString(),
                    request.MessageHeader.Message.ContainsKey(ESecurityScan.CurrentTask.ToString()) && request.MessageHeader.Message[ESecurityScan.CurrentTask.ToString()] != null
                        ? request.MessageHeader.Message[ESecurityScan.CurrentTask.ToString()].ToString()
                        : string.Empty);
                response.MessageHeader.Message.Add(ESecurityScan.RebootRequired.ToString(),
                    request.MessageHeader.Message.ContainsKey(ESecurityScan.RebootRequired.ToString()) && request.MessageHeader.Message[ESecurityScan.RebootRequired.ToString()] != null
                        ? request.MessageHeader.Message[ESecurityScan.RebootRequired.ToString()]
                        : false);
                response.MessageHeader.Message.Add(ESecurityScan.ScanStage.ToString(),
                    request.MessageHeader.Message.ContainsKey(ESecurityScan.ScanStage.ToString()) ? request.MessageHeader.Message[ESecurityScan.ScanStage.ToString()] : string.Empty);
                response.MessageHeader.Message.Add(ESecurityScan.StageStatus.ToString(),
                    request.MessageHeader.Message.ContainsKey(ESecurityScan.StageStatus.ToString()) ? request.MessageHeader.Message[ESecurityScan.StageStatus.ToString()] : string.Empty);

            }

            // ScanName is added on both paths. The message goes out through
            // HandlerUtility.CheckUIOpenAndSendResponse, unlike GetAckMessageForUI, which sends
            // directly.
            response.MessageHeader.Message.Add(ESecurityScan.ScanName.ToString(), ScanName.SecurityScan.ToString());
            HandlerUtility.CheckUIOpenAndSendResponse(response);
        }

        /// <summary>
        /// Sends fix status to UI
        /// </summary>
        /// <param name="request">Base model received from clients</param>
        private void SendFixStatusToUi(BaseModel request)
        {
            if (request.MetaData == null || request.MessageHeader == null) return;

            // Fix status message under the SecurityFixUIStatusHandler ids. Unlike the scan status,
            // it carries no sequence number or session signature and starts with a new Progress
            // dictionary.
            BaseModel response = new BaseModel
            {
                MetaData = new MetaData
                {
                    AckRequired = false,
                    MessageType = MessageType.Status,
                    Target = ClientSource.RegUI,
                    Source = ClientSource.SACore,
                    Version = request.MetaData.Version
                },
                MessageHeader = new MessageHeader
                {
                    Command = SAUtils.CommandTable.SecurityFixUIStatusHandler.Command,
                    MessageID = SAUtils.CommandTable.SecurityFixUIStatusHandler.MessageID,
                    Status = request.MessageHeader.ErrorDetails == null,
                    Progress = new Dictionary<string, object>(),
                    Message = new Dictionary<string, object>()
                }
            };

            if (request.MessageHeader.ErrorDetails != null)
            {
                response.MessageHeader.ErrorDetails = request.MessageHeader.ErrorDetails;
                response.MessageHeader.Message.Add(ECleanFiles.CurrentTask.ToString(), "SCANERROR");
            }
            else
            {
                response.MessageHeader.Message.Add(ECleanFiles.CurrentTask.ToString(),
                    request.MessageHeader.Message.ContainsKey(ECleanFiles.CurrentTask.ToString()) && request.MessageHeader.Message[ECleanFiles.CurrentTask.ToString()] != null
                        ? request.MessageHeader.Message[ECleanFiles.CurrentTask.ToString()].ToString()
                        : string.Empty);
                response.MessageHeader.Message.Add(ECleanFiles.RebootRequired.ToString(),
                    request.MessageHeader.Message.ContainsKey(ECleanFiles.RebootRequired.ToString()) && request.MessageHeader.Message[ECleanFiles.RebootRequired.ToString()] != null
                        ? request.MessageHeader.Message[ECleanFiles.RebootRequired.ToString()]
                        : false);

                // Only MaxValue and CurrValue are copied from the request's progress, each as an
                // empty string when missing. For example, {MaxValue:100, CurrValue:40, Extra:1}
                // becomes {MaxValue:100, CurrValue:40}. Without request progress the dictionary
                // stays empty.
                if (response.MessageHeader.Progress != null && request.MessageHeader.Progress != null)
                {
                    response.MessageHeader.Progress.Add(ECleanFiles.MaxValue.ToString(), request.MessageHeader.Progress.ContainsKey(ECleanFiles.MaxValue.ToString()) ? request.MessageHeader.Progress[ECleanFiles.MaxValue.ToString()] : string.Empty);
                    response.MessageHeader.Progress.Add(ECleanFiles.CurrValue.ToString(), request.MessageHeader.Progress.ContainsKey(ECleanFiles.CurrValue.ToString()) ? request.MessageHeader.Progress[ECleanFiles.CurrValue.ToString()] : string.Empty);
                }

            }
            HandlerUtility.CheckUIOpenAndSendResponse(response);
        }

        /// <summary>
        /// Sends ScanStatus acknowledgement message to UI
        /// </summary>
        /// <param name="request">BaseModel received from clients</param>
        private void GetAckMessageForUI(BaseModel request)
        {
            // Used only from Ack for SCAN commands, and it reports under the same scan status ids
            // as SendScanStatusToUi.
            if (request.MetaData == null || request.MessageHeader == null) return;

            BaseModel response = new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.SACore,
                    Target = ClientSource.RegUI,
                    AckRequired = false,
                    MessageType = MessageType.Status,
                    Version = request.MetaData.Version
                },
                MessageHeader = new MessageHeader
                {
                    Command = SAUtils.CommandTable.SecurityScanUIStatusHandler.Command,
                    MessageID = SAUtils.CommandTable.SecurityScanUIStatusHandler.MessageID,
                    Status = request.MessageHeader.ErrorDetails == null,
                    Progress = request.MessageHeader.Progress,
                    Message = new Dictionary<string, object>()
                }
            };
            if (request.MessageHeader.ErrorDetails != null)
            {
                response.MessageHeader.ErrorDetails = request.MessageHeader.ErrorDetails;
                response.MessageHeader.Message.Add(ESecurityScan.CurrentTask.ToString(), "SCANERROR");
            }
            else
            {
                // On success, CurrentTask is the LogEntry of the first message detail, or an empty
                // string when there are no details.
                response.MessageHeader.Message.Add(ESecurityScan.CurrentTask.ToString(),
                    request.MessageDetails != null && request.MessageDetails.Count > 0 ? request.MessageDetails[0].LogEntry.ToString() : string.Empty);
            }
            // Sent straight through the workflow engine rather than through
            // CheckUIOpenAndSendResponse.
            WorkflowEngineManager.SendResponse(response);
        }

        /// <summary>
        /// Validates user consent for notification
        /// </summary>
        /// <returns>true if the stored user consent setting is empty or false</returns>
        private bool IsUserConsent()
        {
            var userConsent = DataAccess.GetAppSettingValue(EAppSetting.IsUserConsentValidated);
            Logger.Info($"UserConsent from DB:{userConsent}");
            // Convert.ToBoolean accepts "true" or "false" in any case and ignores surrounding
            // spaces. So an empty setting or "False" gives true, and "True" gives false. Any other
            // non-empty text throws FormatException, which surfaces in ScanComplete's catch block.
            return (string.IsNullOrEmpty(userConsent)) || !Convert.ToBoolean(userConsent);
        }

        /// <summary>
        /// Sends final progress message to UI
        /// </summary> 
        /// <param name="request">Base model received from clients</param>

        private void SendFinalProgressMessageToUI(BaseModel request)
        {
            // The completion message uses the fix status ids even after a scan with nothing to
            // fix. It adds RebootRequired from the request through Convert.ToBoolean, or false
            // when the key is missing.
            BaseModel response = SREMessageProducer.GetScanCompleteMessage(SAUtils.CommandTable.SecurityFixUIStatusHandler.MessageID,
                SAUtils.CommandTable.SecurityFixUIStatusHandler.Command
              );
            response.MessageHeader.Message.Add(ECleanFiles.RebootRequired.ToString(),
                Convert.ToBoolean(request.MessageHeader.Message.ContainsKey(ECleanFiles.RebootRequired.ToString()) ? request.MessageHeader.Message[ECleanFiles.RebootRequired.ToString()] : false));
            WorkflowEngineManager.SendResponse(response);
            // The watchdog is unregistered only after the completion message is sent and before
            // the scan resumes, so no timeout stays registered for the finished flow.
            MessageTracker.UnRegister(MessageTrackerTimeOutKey.SRE);
            //Resume the scan only after SRE response is sent to UI.
            DiagnosticsScanManager.ResumeScan();
        }
    }
}
