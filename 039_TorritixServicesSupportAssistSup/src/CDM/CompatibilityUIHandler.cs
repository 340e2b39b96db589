/*
 * Drives the UI side of the compatibility stage of data migration. CompatibilityStatusDetails
 * marks the stage InProgress, acknowledges, and calls CompatibilityMigrationCDM, which sends a
 * compatibility request to the CDM interface and starts the Migration timeout that
 * CompatibilityHandler.MigrationResponse later cancels. ContinueCompatibility marks the stage
 * processed for a component and resends the stored compatibility status to the UI while errors
 * remain to show. CancelCompatibility sets the migration data to ignore further battery and
 * network events. All state lives on DiagnosticsScanManager.ScanningInfo.MigrationData, shared
 * with the other CDM handlers, and each method logs its exceptions without rethrowing.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM
{
    using Torritix.Services.SupportAssist.DataAccessLayer;
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.Persistence.Helpers;
    using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;
    using Torritix.Services.SupportAssist.SupportAssistUtilities;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Torritix.Services.SupportAssist.WorkflowEngine;
    using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
    using Unity;
    using Newtonsoft.Json;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
    using Torritix.Services.SupportAssist.SupportAssistUtilities;

    /// <summary>
    /// Implements inbound message handler methods for CDM Interface messages.
    /// </summary>
    public class CompatibilityUIHandler : IRequestHandler
    {
        /// <summary>
        /// Holds the instance of ILogger.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CompatibilityUIHandler));

        #region Properties

        /// <summary>
        /// Gets or sets the WorkflowEngineManager. Initialized by the DI.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Gets or sets the DiagnosticsManager. Initialized by the DI.
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        /// <summary>
        /// Gets or sets the PreCheckApi. Initialized by the DI.
        /// </summary>
        [Dependency]
        public IPreCheckHandlerApi PreCheckApi { get; set; }

        /// <summary>
        /// Gets or sets the CompatibilityApi. Initialized by the DI.
        /// </summary>
        [Dependency]
        public ICompatibilityHandlerApi CompatibilityApi { get; set; }

        /// <summary>
        /// Gets or sets the MessageTracker. Initialized by the DI.
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        /// <summary>
        /// Gets or sets the ErrorHandlerApi. Initialized by the DI.
        /// </summary>
        [Dependency]
        public IErrorHandlerApi ErrorHandlerApi { get; set; }
        #endregion

        #region All Methods

        /// <summary>
        /// Migration CDM message.
        /// </summary>
        private void CompatibilityMigrationCDM()
        {
            // Builds an outgoing request, not a reply: source SupportAssist, target the CDM
            // interface, with a new sequence number and session signature from the session manager
            // instead of values copied from the triggering message.
            try
            {
                // Constructing Response Message
                BaseModel compatibilityMigrationResponse = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        Source = ClientSource.SupportAssist,
                        Target = ClientSource.CDMInterface,
                        MessageType = MessageType.Request,
                        AckRequired = true,
                        Version = "1.0.0",
                        SequenceNumber = this.WorkflowEngineManager.SessionManager.GetSequenceNumer(ClientSource.SupportAssist),
                        SessionSignature = this.WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.SupportAssist),
                    },
                    MessageHeader = new MessageHeader
                    {
                        MessageID = SupportAssistUtilities.Utilities.CommandTable.CompatibilityMigrationHandler.MessageID,
                        Command = SupportAssistUtilities.Utilities.CommandTable.CompatibilityMigrationHandler.Command,
                        Message = new Dictionary<string, object>()
                    },
                };

                // Assigning Body of the Response Message
                compatibilityMigrationResponse.MessageHeader.Message.Add(ECDMRequestMessage.Component.ToString(),
                    this.DiagnosticsScanManager.ScanningInfo.MigrationData.Component.ToString());

                // The body carries the component being migrated and whether this machine is the
                // new PC, both read from the shared migration data.
                compatibilityMigrationResponse.MessageHeader.Message.Add(ECDMRequestMessage.NewPC.ToString(),
                    this.DiagnosticsScanManager.ScanningInfo.MigrationData.IsNewPCForDataMigration);

                // The timeout is registered before the send, so a reply that arrives at once still
                // finds it for CompatibilityHandler.MigrationResponse to unregister; without a
                // reply within 600, SendTimeoutMessageToUI is called. An exception while sending
                // leaves the registration in place.
                this.MessageTracker.Register(MessageTrackerTimeOutKey.Migration, this.ErrorHandlerApi.SendTimeoutMessageToUI, 600);

                // Sending the Compatibility to CDM
                this.WorkflowEngineManager.SendResponse(compatibilityMigrationResponse);
                Logger.Info("Compatibility Migration Check is Initiated.");
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the InProgress stage set by
                // CompatibilityStatusDetails stays as it is.
                Logger.Error("Error occurred while sending CompatibiltyMigartion message to CDM :" + ex.Message);
            }
        }

        /// <summary>
        /// Handles Compatibility Status .
        /// </summary>
        /// <param name="request">request of type BaseModel.</param>
        public void CompatibilityStatusDetails(BaseModel request)
        {
            try
            {
                // The stage is marked InProgress first, which lets
                // MigrationEventUIHandler.ContinueEventStatus resend a stored status response
                // while the check runs.
                this.DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails.IsCompatabiltyStageCompleted = ECDMCompatibilityStatus.InProgress;
                Logger.Debug("CompatibilityStatusDetails: " + request.MessageHeader.MessageID + " " + request.MessageHeader.Command);
                if (request.MetaData.AckRequired == true)
                {
                    this.WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));

                }
                // Sends the check request to CDM; failures there are caught inside
                // CompatibilityMigrationCDM and do not reach the catch below.
                this.CompatibilityMigrationCDM();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while sending CompatibiltyStatus details message  to CDM :" + ex.Message);
            }
        }

        /// <summary>
        /// Handles the continue of the compatibility error .
        /// </summary>
        /// <param name="request">request of type BaseModel.</param>
        public void ContinueCompatibility(BaseModel request)
        {
            try
            {
                Logger.Info("ContinueCompatibility: " + request.MessageHeader.MessageID + " " + request.MessageHeader.Command);
                if (request.MetaData.AckRequired == true)
                {
                    this.WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // The body must hold a Component entry; its value names the component whose
                // compatibility stage is recorded as processed.
                string componentName = request.MessageHeader.Message[EErrorDetails.Component.ToString()].ToString();
                this.PreCheckApi.UpdateProcessedMessages(componentName, ECDMStage.Compatibility);

                // The stored status is resent only when at least one error still has DisplayStatus
                // Actual, which every entry built by CompatibilityHandler starts with; with a null
                // or empty list, or no such errors, nothing goes to the UI here.
                if (this.DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails.CompatibilityErrorList != null &&
                    this.DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails.CompatibilityErrorList.Count > 0)
                {
                    List<CompatibilityErrorList> compatibilityErrors = this.DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails.CompatibilityErrorList.Where(k => k.DisplayStatus == ECDMDisplayStatus.Actual).ToList();

                    if (compatibilityErrors.Count > 0)
                    {
                        // The returned response is not stored back on the shared details, unlike
                        // in CompatibilityHandler.MigrationResponse.
                        this.CompatibilityApi.SendCompatibilityStatusDetailsToUI();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while sending CompatibiltyStatus message  to UI :" + ex.Message);
            }
        }

        /// <summary>
        /// Handles the cancelling of the compatibility error.
        /// </summary>
        /// <param name="request">request of type BaseModel.</param>
        public void CancelCompatibility(BaseModel request)
        {
            try
            {
                // Cancelling only acknowledges and sets the ignore flag; no message goes to CDM
                // and the compatibility details are left as they are.
                if (request.MetaData.AckRequired == true)
                {
                    this.WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // Ignoring further events 
                this.DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.IgnoreBatteryNetworkEvents = true;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while canceling Compatibilty :" + ex.Message);
            }
        }
        #endregion
    }
}
