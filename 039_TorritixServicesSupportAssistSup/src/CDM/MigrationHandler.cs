/*
 * Handles migration messages from CDM and forwards a UI-bound message for each through the
 * workflow engine. The messages are acknowledgements of start and stop, progress status,
 * completion on target, overall and detailed reports, and estimated time. The handlers share the
 * migration state in DiagnosticsScanManager.ScanningInfo.MigrationData (current state, migration
 * id, source PC, stop signal) and persist records through DataAccess.SaveCDMDataMigration. Most
 * request handlers follow one order: update the message tracker, send an ack if asked, stop when
 * ErrorHandlerApi.ProcessErrorDetails returns false, then update state and notify the UI. State is
 * set to MigrationStarted in Ack, may become Stopped in CompleteOnTarget, and becomes
 * OverallReportReceived in ReportResponse.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DomainModel.CDM;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM
{
    /// <summary>
    /// This class handles Migration.
    /// </summary>
    public class MigrationHandler : IRequestHandler, IAckHandler
    {
        /// <summary>
        /// Gets the Manager object of WorkflowEngine
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Gets or sets the DiagnosticsScan manager.
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the implementation object of MigrationApi
        /// </summary>
        [Dependency]
        public IMigrationHandlerApi MigrationApi { get; set; }

        /// <summary>
        /// Data Access interface 
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess
        {
            get; set;
        }

        /// <summary>
        /// Gets the implementation object of ErrorHandlerApi
        /// </summary>
        [Dependency]
        public IErrorHandlerApi ErrorHandlerApi { get; set; }

        /// <summary>
        /// Gets the implementation object of MessageTracker
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        /// <summary>
        /// Variable that holds the Logger
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationHandler));

        /// <summary>
        /// Acknowledges the CDM if received.
        /// </summary>
        /// <param name="request">The request.</param>
        public void Ack(BaseModel request)
        {
            // The two command checks are independent, so an ack matching neither command is
            // ignored without any reply.
            try
            {
                // Start ack: the job id and the MigrationStarted state are recorded before the UI
                // is told. CompleteOnTarget later relies on this state to decide whether to save
                // and send a stop reply.
                if (request.MessageHeader.Command == CommandTable.MigrationStartHandler.Command && request.MessageHeader.MessageID == CommandTable.MigrationStartHandler.MessageID)
                {
                    Logger.Info("Ack received for Migration -> Start from CDM");
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.UpdateCurrentJobId(request);
                    DiagnosticsScanManager.ScanningInfo.MigrationData.CurrentMigrationState = ECDMMigrationStatus.MigrationStarted;
                    BaseModel baseModel = MigrationApi.GenerateMessageForStartAckToUi(request);
                    WorkflowEngineManager.SendResponse(baseModel);
                }

                if (request.MessageHeader.Command == CommandTable.MigrationStop.Command && request.MessageHeader.MessageID == CommandTable.MigrationStop.MessageID)
                {
                    Logger.Info("Ack received for Migration -> Stop from CDM");

                    // The signal is set before the state check, so whatever waits on the stop
                    // acknowledgement is released even when the method returns early below.
                    DiagnosticsScanManager.ScanningInfo.MigrationData.StopAckReceivedSignal.Set();
                    //PartiallyMigrated
                    if (DiagnosticsScanManager.ScanningInfo.MigrationData.CurrentMigrationState != ECDMMigrationStatus.PartiallyMigrated)
                        return;

                    // Reached only when the state is PartiallyMigrated. The incoming request is
                    // reused as the UI reply: source and target are swapped to CDM to UI, the
                    // command becomes MigrationUIStop, status is forced true and the payload is
                    // cleared, so none of CDM's data reaches the UI.
                    request.MetaData.Source = ClientSource.CDM;
                    request.MetaData.Target = ClientSource.UIClient;
                    request.MessageHeader.Command = CommandTable.MigrationUIStop.Command;
                    request.MessageHeader.MessageID = CommandTable.MigrationUIStop.MessageID;
                    request.MessageHeader.Status = true;
                    request.MessageHeader.Message = null;
                    WorkflowEngineManager.SendResponse(request);

                    // The record is saved only when a migration id exists, which Status captures
                    // on the first status message. The save stamps EndDate with the current time
                    // and marks the migration PartiallyMigrated.
                    if (!string.IsNullOrEmpty(DiagnosticsScanManager.ScanningInfo.MigrationData.MigrationId))
                        DataAccess.SaveCDMDataMigration(new CDMDataMigration { Id = DiagnosticsScanManager.ScanningInfo.MigrationData.MigrationId, SourcePC = DiagnosticsScanManager.ScanningInfo.MigrationData.SourcePC, EndDate = DateTime.Now, MigrationStatus = ECDMMigrationStatus.PartiallyMigrated });
                }
            }
            catch (Exception exception)
            {
                // Exceptions are logged and handed to the CDM error handler instead of propagating
                // to the caller.
                Logger.Error("Exception occurred in while processing Ack request in Migration Handler", exception);
                ErrorHandlerApi.HandleCDMException();
            }
        }

        /// <summary>
        /// Receives the status and sends to the UI.
        /// </summary>
        /// <param name="request">The request.</param>
        public void Status(BaseModel request)
        {
            try
            {
                // Status is an intermediate message, so the migration timeout is only reset here,
                // while the final-reply handlers unregister it.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.Migration);

                DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.UpdateCurrentJobId(request);

                // The ack is sent before the error check, so CDM gets an acknowledgement even for
                // a status that reports an error.
                if (request.MetaData.AckRequired)
                {
                    BaseModel baseModel = MigrationApi.GetAckMessage(CommandTable.MigrationStatus);
                    WorkflowEngineManager.SendResponse(baseModel);
                    Logger.Info("Acknowledge send for Message: " + request.MessageHeader.MessageID + " and Command: " + request.MessageHeader.Command);
                }

                // When the error check returns false, no status is forwarded to the UI and no
                // migration record is created.
                if (!ErrorHandlerApi.ProcessErrorDetails(request, true))
                    return;

                // Only the first status of a migration has an empty MigrationId. It takes the id
                // from the payload and saves the start record, and later status messages skip this
                // block and keep that id.
                if (string.IsNullOrEmpty(DiagnosticsScanManager.ScanningInfo.MigrationData.MigrationId))
                {
                    DiagnosticsScanManager.ScanningInfo.MigrationData.MigrationId = request.MessageHeader.Message[ECDMRequestMessage.MigrationId.ToString()].ToString();
                    // The component name is parsed case-insensitively. StartDate and EndDate both
                    // get the current time and elapsed time starts at 0, to be updated by later
                    // saves. A missing key or an unparsable component raises an exception that the
                    // catch below handles.
                    DataAccess.SaveCDMDataMigration(new CDMDataMigration { Id = DiagnosticsScanManager.ScanningInfo.MigrationData.MigrationId, ComponentType = (ECDMComponentType)Enum.Parse(typeof(ECDMComponentType), request.MessageHeader.Message[ECDMRequestMessage.Component.ToString()].ToString(), true), SourcePC = DiagnosticsScanManager.ScanningInfo.MigrationData.SourcePC, StartDate = DateTime.Now, EndDate = DateTime.Now, MigrationStatus = ECDMMigrationStatus.MigrationStarted, TimeElapsedInSeconds = 0 });
                }

                BaseModel messageToUi = MigrationApi.GenerateStatusResponseToUI(request);
                WorkflowEngineManager.SendResponse(messageToUi);
                Logger.Info("Successfully send Migration status message from Core to UI ");
            }
            catch (Exception exception)
            {
                // On failure the tracker entry is removed, whereas the success path only resets
                // it.
                Logger.Error("Unable to process Migration -> Status command", exception);
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.Migration);
                ErrorHandlerApi.HandleCDMException();
            }
        }


        /// <summary>
        /// Receives the completed on target response and sends to the UI
        /// </summary>
        /// <param name="request">request object</param>
        public void CompleteOnTarget(BaseModel request)
        {

            // Set before the try block, so battery and network events are flagged as ignored even
            // if the rest of the handler fails.
            DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.IgnoreBatteryNetworkEvents = true;
            try
            {
                // Completion on target is a final reply, so the migration timeout is unregistered.
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.Migration);
                if (request.MetaData.AckRequired)
                {
                    BaseModel baseModel = MigrationApi.GetAckMessage(CommandTable.MigrationCompleteOnTarget);
                    WorkflowEngineManager.SendResponse(baseModel);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                if (!ErrorHandlerApi.ProcessErrorDetails(request, true))
                    return;

                // Only MigrationStarted or MigrationCompleted leads to a save. Any other state,
                // such as PartiallyMigrated or OverallReportReceived, skips the save and the stop
                // reply and only forwards the message to the UI.
                if (DiagnosticsScanManager.ScanningInfo.MigrationData.CurrentMigrationState == ECDMMigrationStatus.MigrationStarted
                    || DiagnosticsScanManager.ScanningInfo.MigrationData.CurrentMigrationState == ECDMMigrationStatus.MigrationCompleted)
                {
                    // Example: if the state is still MigrationStarted, it is saved as Stopped and
                    // the stop branch below runs. If the state is MigrationCompleted, it is saved
                    // unchanged and no stop reply is sent.
                    if (DiagnosticsScanManager.ScanningInfo.MigrationData.CurrentMigrationState == ECDMMigrationStatus.MigrationStarted)
                        DiagnosticsScanManager.ScanningInfo.MigrationData.CurrentMigrationState = ECDMMigrationStatus.Stopped;

                    DataAccess.SaveCDMDataMigration(new CDMDataMigration { Id = DiagnosticsScanManager.ScanningInfo.MigrationData.MigrationId, SourcePC = DiagnosticsScanManager.ScanningInfo.MigrationData.SourcePC, EndDate = DateTime.Now, MigrationStatus = DiagnosticsScanManager.ScanningInfo.MigrationData.CurrentMigrationState });
                    if (DiagnosticsScanManager.ScanningInfo.MigrationData.CurrentMigrationState == ECDMMigrationStatus.Stopped)
                    {
                        // Stop path: records that the status was notified to CDM and resets the
                        // stop signal before the stop reply goes out, so the next stop ack sets a
                        // fresh signal. It also stores IsMigrationCompletedOnTarget as false, then
                        // sends the stop response to CDM.
                        DataAccess.SaveAppSettingValue(EAppSetting.MigrationStatusNotifiedToCDM, "TRUE", false);
                        DiagnosticsScanManager.ScanningInfo.MigrationData.StopAckReceivedSignal.Reset();
                        DataAccess.SaveAppSettingValue(EAppSetting.IsMigrationCompletedOnTarget, bool.FalseString, false);
                        BaseModel responseMessage = MigrationApi.GenerateStopResponeToCDM();
                        WorkflowEngineManager.SendResponse(responseMessage);
                    }
                }

                // Whenever the error check passes, the UI is informed, whatever branch ran above.
                BaseModel messageToUi = MigrationApi.GetMigrationCompleteOnTarget(request);
                WorkflowEngineManager.SendResponse(messageToUi);
                Logger.Info("Successfully send Migration CompleteOnTarget message from Core to UI ");
            }
            catch (Exception exception)
            {
                Logger.Error("Unable to process Migration -> CompletedOnTarget command", exception);
                ErrorHandlerApi.HandleCDMException();
            }
        }

        /// <summary>
        /// Receives the report response and sends to the UI .
        /// </summary>
        /// <param name="request">The request.</param>
        public void ReportResponse(BaseModel request)
        {
            try
            {
                // A report is a final reply, so the migration timeout is unregistered.
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.Migration);
                if (request.MetaData.AckRequired)
                {
                    BaseModel baseModel = MigrationApi.GetAckMessage(CommandTable.MigrationReportResponse);
                    WorkflowEngineManager.SendResponse(baseModel);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                if (!ErrorHandlerApi.ProcessErrorDetails(request, true))
                    return;

                // TryParse turns a non-numeric value into a stored elapsed time of 0. For example
                // "125" is saved as 125 and "abc" as 0.
                bool result = long.TryParse(request.MessageHeader.Message[ECDMRequestMessage.TimeElapsedInSeconds.ToString()].ToString(), out long timeElapsedInSeconds);

                // Only the first report is saved, because the state becomes OverallReportReceived
                // at the end. The source PC comes from the payload's MigratedFrom value, not from
                // MigrationData.
                if (DiagnosticsScanManager.ScanningInfo.MigrationData.CurrentMigrationState != ECDMMigrationStatus.OverallReportReceived)
                    DataAccess.SaveCDMDataMigration(new CDMDataMigration { Id = DiagnosticsScanManager.ScanningInfo.MigrationData.MigrationId, MigrationStatus = DiagnosticsScanManager.ScanningInfo.MigrationData.CurrentMigrationState, SourcePC = request.MessageHeader.Message[ECDMRequestMessage.MigratedFrom.ToString()].ToString(), TimeElapsedInSeconds = result ? timeElapsedInSeconds : 0 });

                BaseModel messageToUi = MigrationApi.GenerateReportResponseToUI(request);
                WorkflowEngineManager.SendResponse(messageToUi);
                Logger.Info("Successfully send Migration ReportResponse message from Core to UI ");
                // The state is set only after the UI message is sent. If sending throws, the state
                // is unchanged and the next report is saved again.
                DiagnosticsScanManager.ScanningInfo.MigrationData.CurrentMigrationState = ECDMMigrationStatus.OverallReportReceived;
            }
            catch (Exception exception)
            {
                Logger.Error("Unable to process Migration -> ReportResponse command", exception);
                ErrorHandlerApi.HandleCDMException();
            }
        }

        /// <summary>
        /// Receives the detail report response and sends to the UI .
        /// </summary>
        /// <param name="request">The request.</param>
        public void DetailedReportResponse(BaseModel request)
        {
            try
            {
                // A detailed report is also a final reply and unregisters the timeout. It only
                // relays data and changes no migration state.
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.Migration);
                if (request.MetaData.AckRequired)
                {
                    BaseModel baseModel = MigrationApi.GetAckMessage(CommandTable.MigrationDetailedReportResponse);
                    WorkflowEngineManager.SendResponse(baseModel);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                if (!ErrorHandlerApi.ProcessErrorDetails(request, true))
                    return;
                BaseModel messageToUi = MigrationApi.GenerateDetailedReportResponseToUI(request);
                WorkflowEngineManager.SendResponse(messageToUi);
                Logger.Info("Successfully send Migration DetailedReport message from Core to UI ");

            }
            catch (Exception exception)
            {
                Logger.Error("Unable to process Migration -> DetailedReportResponse command", exception);
                ErrorHandlerApi.HandleCDMException();
            }
        }
        /// <summary>
        /// Receives the estimated time response and sends to the UI .
        /// </summary>
        /// <param name="request">The request.</param>
        public void EstimatedTimeResponse(BaseModel request)
        {
            // Unlike the other handlers, this one leaves the message tracker untouched, so an
            // estimated-time reply neither resets nor ends the migration timeout.
            try
            {                
                if (request.MetaData.AckRequired)
                {
                    BaseModel baseModel = MigrationApi.GetAckMessage(CommandTable.MigrationEstimatedTimeResponse);
                    WorkflowEngineManager.SendResponse(baseModel);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                if (!ErrorHandlerApi.ProcessErrorDetails(request, true))
                    return;
                BaseModel messageToUi = MigrationApi.GenerateEstimatedTimeResponseToUI(request);
                WorkflowEngineManager.SendResponse(messageToUi);
                Logger.Info("Successfully send Migration EstimatedTimeResponse message from Core to UI ");

            }
            catch (Exception exception)
            {
                Logger.Error("Unable to process EstimatedTimeResponse -> EstimatedTimeResponse command", exception);
                ErrorHandlerApi.HandleCDMException();
            }
        }    
                 

    }
}
