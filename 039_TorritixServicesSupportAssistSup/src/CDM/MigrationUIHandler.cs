/*
 * Runs a migration from the UI. Start and Stop change the shared state in
 * DiagnosticsScanManager.ScanningInfo.MigrationData, and the report and dashboard methods send UI
 * requests onward as messages built by MigrationApi. Timeouts go through MessageTracker under the
 * Migration key. Start uses its own callback, which passes a code to the application error
 * handler, while the report methods call SendTimeoutMessageToUI. Stop resets StopAckReceivedSignal
 * and ViewSummary waits on it, so ViewSummary waits up to 20 seconds after a Stop. Start also
 * clears the remind-me-later state in a separate step whose failure does not affect the migration
 * start.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM;
using System;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM
{
    public class MigrationUIHandler : IRequestHandler
    {
        #region dependency injection

        /// <summary>
        /// Dependency injection for WorkflowEngineManager.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager
        {
            get; set;
        }

        /// <summary>
        /// Dependency injection for DiagnosticsManager.
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager
        {
            get; set;
        }

        /// <summary>
        /// Dependency Iinjection for IMigrationHandlerApi
        /// </summary>
        [Dependency]
        public IMigrationHandlerApi MigrationApi { get; set; }

        /// <summary>
        /// Dependency injection for IDataAccess.
        /// </summary>
        [Dependency]
        public DataAccessLayer.IDataAccess DataAccess
        {
            get; set;
        }

        /// <summary>
        /// Dependency injection for IErrorHandlerApi.
        /// </summary>
        [Dependency]
        public IErrorHandlerApi ErrorHandlerApi
        {
            get; set;
        }

        /// <summary>
        /// Dependency injection for IMessageTracker.
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker
        {
            get; set;
        }

        /// <summary>
        /// Dependency injection for IApplicationErrorHandler.
        /// </summary>
        [Dependency]
        public IApplicationErrorHandler AppErrorHandler
        {
            get; set;
        }

        [Dependency]
        public ApplicationSettings.IAppSettings AppSettings
        {
            get; set;
        }

        #endregion dependency injection

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationUIHandler));

        /// <summary>
        /// Handles the Migration UI Start command from UI :StartMigration
        /// Processes Migration start command from UI and send MigrationStart command to CDM
        /// </summary>
        /// <param name="request">The request.</param>
        public void Start(BaseModel request)
        {
            try
            {
                // The state is set before the message is built, so it reads MigrationInitiated
                // even if building or sending fails afterwards. Start sends no acknowledgement to
                // the UI.
                DiagnosticsScanManager.ScanningInfo.MigrationData.CurrentMigrationState = ECDMMigrationStatus.MigrationInitiated;

                BaseModel cdmRequest = MigrationApi.GetMigrationStartMessage(request);

                // Unlike the other commands, a timeout during start goes to
                // TimeoutExceptionForMigrationFlow instead of the UI timeout message.
                MessageTracker.Register(MessageTrackerTimeOutKey.Migration, this.TimeoutExceptionForMigrationFlow, 300);

                WorkflowEngineManager.SendResponse(cdmRequest);

                Logger.Info("Sucessfully send Migration Start Message from Core to CDM");
            }
            catch (Exception e)
            {
                Logger.Error("Unable to process MigrationUI -> Start command", e);
                ErrorHandlerApi.HandleCDMException();
            }

            #region Scenario - Remind me Later

            // This block runs whether or not the start above succeeded. Its own failures are
            // logged and never reach HandleCDMException.
            try
            {
                // Starting a migration cancels any pending remind-me-later: the flag is set to
                // FALSE and the stored reminder time is cleared to null.
                DataAccess.SaveAppSettingValue(Persistence.Helpers.EAppSetting.IsMigrationRemindMeLaterClicked, "FALSE");
                Logger.Debug("Saved IsMigrationRemindMeLaterClicked value in appsettings as FALSE");

                DataAccess.SaveAppSettingValue(Persistence.Helpers.EAppSetting.MigrationRemindMeLaterCurrentTime, null);
                Logger.Info("Sucessfully scheduled notification for Data Migration: Remind me later");

                // Only a positive ID counts as an existing queue entry. Zero or below skips the
                // update, so a missing notification is not treated as an error.
                long notificationQueueId = DataAccess.GetNotificationQueueIdByName(ENotificationName.DataMigrationRemindMeLaterNotification.ToString());

                if (notificationQueueId > 0)
                {
                    DataAccess.UpdateNotificatinQueueStatus(notificationQueueId, ENotificationStatus.RecordCompleted);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Unable to update Data Migration Remind Me Later Notification ", e);
            }
            #endregion Scenario - Remind me Later
        }

        /// <summary>
        /// Passes the code "40001" and true to the application error handler, along with an
        /// exception that names the timeout. What those values trigger is decided inside
        /// IApplicationErrorHandler.
        /// </summary>
        private void TimeoutExceptionForMigrationFlow()
        {
            this.AppErrorHandler.HandleError("40001", true, new Exception("Progress Timeout for CDM"));
        }

        /// <summary>
        /// Handles the Migration Stop command from UI: StopMigration
        /// Processes Migration Stop commands from UI and sends MigrationStop command to CDM
        /// </summary>
        /// <param name="request">The request.</param>
        public void Stop(BaseModel request)
        {
            try
            {
                // Stop sends the cancel message first and sends no acknowledgement to the UI.
                BaseModel cdmRequest = MigrationApi.GenerateStopResponeToCDM();

                WorkflowEngineManager.SendResponse(cdmRequest);

                Logger.Info("Sent Migration Cancel message to CDM");

                // The tracked timers are cleared after the cancel is sent, so an earlier wait does
                // not report a timeout once the user has cancelled.
                MessageTracker.UnregisterAll();

                // This reset is what makes ViewSummary wait: WaitOne there blocks until the handle
                // is set again or 20000 ms pass.
                DiagnosticsScanManager.ScanningInfo.MigrationData.StopAckReceivedSignal.Reset();

                // The value is written as "False" here and as "TRUE" in LaunchCDMUIHandler.Start,
                // so its letter case depends on which method wrote it.
                DataAccess.SaveAppSettingValue(Persistence.Helpers.EAppSetting.IsCDMRunning, "False");

                // After a cancel, battery and network events are ignored and the state becomes
                // MigrationCanceled.
                DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.IgnoreBatteryNetworkEvents = true;
                DiagnosticsScanManager.ScanningInfo.MigrationData.CurrentMigrationState = ECDMMigrationStatus.MigrationCanceled;
            }
            catch (Exception e)
            {
                Logger.Error("Unable to process MigrationUI -> Stop command", e);
                ErrorHandlerApi.HandleCDMException();
            }
        }

        /// <summary>
        /// Handles the Migration ViewSummary command from UI: ViewMigrationReport
        /// Processes Migration ViewSummary commands from UI and sends MigrationReport command to CDM
        /// </summary>
        /// <param name="request">The request.</param>
        public void ViewSummary(BaseModel request)
        {
            try
            {
                Logger.Debug("Waiting for the Stop Ack message from CDM before initiating Report command to CDM.");
                // WaitOne(20000) blocks the calling thread for up to 20 seconds. A false return
                // only skips the log line, so the report request goes ahead whether or not the
                // stop acknowledgement arrived.
                if (DiagnosticsScanManager.ScanningInfo.MigrationData.StopAckReceivedSignal.WaitOne(20000))
                {
                    Logger.Debug("Stop ack message wait completed.");
                }

                // The UI acknowledgement is sent only after the wait, so it can be delayed by up
                // to those 20 seconds.
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                BaseModel cdmRequest = MigrationApi.GetRequestMessageForSummary(request);

                // The timeout is registered before sending, so it is already running when the
                // report request leaves.
                MessageTracker.Register(MessageTrackerTimeOutKey.Migration, this.ErrorHandlerApi.SendTimeoutMessageToUI, 300);

                WorkflowEngineManager.SendResponse(cdmRequest);

                Logger.Info("Sucessfully sent Migration Report message from Core to CDM");
            }
            catch (Exception e)
            {
                Logger.Error("Unable to process MigrationUI -> ViewSummary command", e);
                ErrorHandlerApi.HandleCDMException();
            }
        }

        /// <summary>
        /// Handles the Migration ViewDetailReport command from UI: GetDetailedMigrationSummaryReport
        /// Processes Migration ViewDetailReport commands from UI and sends MigrationDetailedReport command to CDM
        /// </summary>
        /// <param name="request">The request.</param>
        public void ViewDetailReport(BaseModel request)
        {
            // Same sequence as ViewSummary without the stop wait: acknowledge, build the
            // detailed-report message from the request, register the Migration timeout (value
            // 300), then send.
            try
            {
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                BaseModel cdmRequest = MigrationApi.GenerateDetailedReportToCDM(request);

                MessageTracker.Register(MessageTrackerTimeOutKey.Migration, this.ErrorHandlerApi.SendTimeoutMessageToUI, 300);

                WorkflowEngineManager.SendResponse(cdmRequest);

                Logger.Info("Sucessfully sent Migration DetailedReport message from Core to CDM");
            }
            catch (Exception e)
            {
                Logger.Error("Unable to process MigrationUI -> ViewDetailReport command", e);
                ErrorHandlerApi.HandleCDMException();
            }
        }

        /// <summary>
        /// Handles the Migration ExpandDetailReportTree command from UI: ExpandDetailReportTree
        /// Processes Migration ExpandDetailReportTree commands from UI and sends MigrationDetailedReport command to CDM
        /// </summary>
        /// <param name="request">The request.</param>
        public void ExpandDetailReportTree(BaseModel request)
        {
            // Same flow as ViewDetailReport, with the message built by
            // ExpandDetailReportTreeToCDM.
            try
            {
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                BaseModel cdmRequest = MigrationApi.ExpandDetailReportTreeToCDM(request);

                MessageTracker.Register(MessageTrackerTimeOutKey.Migration, this.ErrorHandlerApi.SendTimeoutMessageToUI, 300);

                WorkflowEngineManager.SendResponse(cdmRequest);

                Logger.Info("Sucessfully sent Migration ExpandDetailedReport message from Core to CDM");
            }
            catch (Exception e)
            {
                Logger.Error("Unable to process MigrationUI -> ExpandDetailReportTree command", e);
                ErrorHandlerApi.HandleCDMException();
            }
        }

        /// <summary>
        /// Handles the Migration ViewDashboard command from UI: ViewHistory
        /// Processes Migration ViewDashboard commands from UI and sends MigrationViewDashboard command to SA
        /// </summary>
        /// <param name="request">The request.</param>
        public void ViewDashboard(BaseModel request)
        {
            // Unlike the report methods, ViewDashboard registers no timeout, so a lost reply
            // produces no timeout message from here.
            try
            {
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                BaseModel cdmRequest = MigrationApi.GenerateHistoryDashboard(request);

                WorkflowEngineManager.SendResponse(cdmRequest);

                Logger.Info("Sucessfully sent Migration ViewDashboard message from Core to UI");
            }
            catch (Exception e)
            {
                Logger.Error("Unable to process MigrationUI -> ViewDetailReport command", e);
                ErrorHandlerApi.HandleCDMException();
            }
        }
    }
}
