/*
 * Handles the user's actions on the migration entitlement panel. MigrationBanner and RemindMeLater
 * record the action as app settings through DataAccess, with RemindMeLater also storing when it
 * happened. Entitlement and ViewSummary both reply through InitiateEntitlementResponse, which
 * sends the migration entitlement bundle from HandlerUtility to the UI client; Entitlement can
 * first start a background warranty check. Each public handler acknowledges when the sender asks,
 * and exceptions are logged and not rethrown.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM
{
    using Torritix.Services.SupportAssist.DataAccessLayer;
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.DomainModel.CDM;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.Persistence.Helpers;
    using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;
    using Torritix.Services.SupportAssist.SupportAssistUtilities;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Torritix.Services.SupportAssist.WorkflowEngine;
    using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
    using Unity;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
    using Torritix.Services.SupportAssist.SupportAssistUtilities;
    using System.Threading;
    using Torritix.Services.SupportAssist.SupportAssistAgentCore;
    using SupportAssistHandlers.Models;

    /// <summary>
    /// Implements inbound message handler methods for CDM Interface messages.
    /// </summary>
    public class MigrationEntitlementUIHandler : IRequestHandler
    {
        /// <summary>
        /// Holds the instance of ILogger.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationEntitlementUIHandler));

        #region Properties

        /// <summary>
        /// Gets or sets the WorkflowEngineManager. Initialized by the DI.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Gets or sets the DataAccess. Initialized by the DI.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Gets or sets the DiagnosticsManager. Initialized by the DI.
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        /// <summary>
        /// Gets or sets the IBaseHandlerApi. Initialized by the DI.
        /// </summary>
        [Dependency]
        public IBaseHandlerApi BaseApi { get; set; }

        /// <summary>
        /// Gets or sets SupportAssistProcessor
        /// </summary>
        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        #endregion

        #region Event Handlers
        /// <summary>
        /// MigrationBanner of right task panel.
        /// </summary>
        /// <param name="request">request of type BaseModel.</param>
        public void MigrationBanner(BaseModel request)
        {
            try
            {
                Logger.Info("Migration Entitlement:  Migration banner notification has been clicked by user: " + request.MetaData.Source.ToString());
                if (request.MetaData.AckRequired == true)
                {
                    this.WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info("Ack request message send for Message:" + request.MessageHeader.MessageID + " and Command:" + request.MessageHeader.Command);
                }
                // The flag is saved as the string "TRUE", with false passed as the third argument,
                // as in every setting saved in this class.
                this.DataAccess.SaveAppSettingValue(EAppSetting.IsMigrationBannerClicked, "TRUE", false);
                Logger.Info("Saved IsMigrationBannerClicked in Appsettings in DB");
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Migration Entitlement: Exception occurred while processing Migration banner notification click request: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Go Now to proceed on Entitlement of right task panel.
        /// </summary>
        /// <param name="request">request of type BaseModel.</param>
        public void Entitlement(BaseModel request)
        {
            try
            {
                Logger.Info("Migration Entitlement:  Go Now Message request received from Non Entitlement tile source: " + request.MetaData.Source.ToString());
                if (request.MetaData.AckRequired == true)
                {
                    this.WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info("Ack request message send for Message:" + request.MessageHeader.MessageID + " and Command:" + request.MessageHeader.Command);
                }

                // The warranty check runs only when the body has a WarrantyCall entry that
                // converts to true; a missing body, a missing entry or a false value skips it.
                if (request != null && request.MessageHeader?.Message?.ContainsKey("WarrantyCall") == true && Convert.ToBoolean(request.MessageHeader.Message["WarrantyCall"]))
                {
                    // CheckForWarranty runs on its own thread so the entitlement reply below is
                    // sent without waiting for it; as a background thread it does not keep the
                    // process alive on shutdown.
                    Thread backWorker = new Thread(() =>
                    {
                        HandlerUtility.CheckForWarranty(false);
                    });
                    backWorker.IsBackground = true;
                    backWorker.Start();
                }

                // The reply is sent whether or not the warranty check was started.
                this.InitiateEntitlementResponse(request);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Migration Entitlement: Exception occurred while processing Entitlement request: {0}", ex.Message));
            }
        }

        /// <summary>
        /// View Summary of right task panel.
        /// </summary>
        /// <param name="request">request of type BaseModel.</param>
        public void ViewSummary(BaseModel request)
        {
            try
            {
                Logger.Info("Migration Entitlement:  View Summary Message request received from source: " + request.MetaData.Source.ToString());
                if (request.MetaData.AckRequired == true)
                {
                    this.WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info("Ack request message send for Message:" + request.MessageHeader.MessageID + " and Command:" + request.MessageHeader.Command);
                }

                // View Summary sends the same entitlement reply as Entitlement, without the
                // warranty check.
                this.InitiateEntitlementResponse(request);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Migration Entitlement: Exception occurred while processing View Summary request: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Remind me later of right task panel.
        /// </summary>
        /// <param name="request">request of type BaseModel.</param>
        public void RemindMeLater(BaseModel request)
        {
            try
            {
                Logger.Info("Migration Entitlement: Remind me later Message request received from source: " + request.MetaData.Source.ToString());
                if (request.MetaData.AckRequired == true)
                {
                    this.WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info("Ack request message send for Message:" + request.MessageHeader.MessageID + " and Command:" + request.MessageHeader.Command);
                }
                // The clicked flag is written before the click time, so an exception while saving
                // the time leaves the flag saved with no time beside it.
                this.DataAccess.SaveAppSettingValue(EAppSetting.IsMigrationRemindMeLaterClicked, "TRUE", false);
                Logger.Debug("Saved IsMigrationRemindMeLaterClicked value in appsettings as TRUE");
                // The time is DateTime.Now converted by ToUnixTimeStamp and stored as its string
                // form.
                this.DataAccess.SaveAppSettingValue(EAppSetting.MigrationRemindMeLaterTime, DateTime.Now.ToUnixTimeStamp().ToString(), false);
                Logger.Info("Sucessfully scheduled notification for Data Migration: Remind me later");
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Migration Entitlement: Exception occurred while processing Remind me later request: {0} ", ex.Message));
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Fetches entitlement details and sends to UI
        /// </summary>
        /// <param name="request">request of type BaseModel.</param>
        private void InitiateEntitlementResponse(BaseModel request)
        {
            // The reply reuses the incoming request's sequence number, version and session
            // signature instead of taking new ones from the session manager as
            // CompatibilityUIHandler does, and it goes to the UI client with an acknowledgement
            // required.
            try
            {
                // Constructing Response Message
                BaseModel InitiateEntitlementResponse = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        SequenceNumber = request.MetaData.SequenceNumber,
                        Source = ClientSource.SupportAssist,
                        Target = ClientSource.UIClient,
                        AckRequired = true,
                        MessageType = MessageType.Request,
                        Version = request.MetaData.Version,
                        SessionSignature = request.MetaData.SessionSignature
                    },
                    MessageHeader = new MessageHeader
                    {
                        Command = SupportAssistUtilities.Utilities.CommandTable.CDMEntitlementResponse.Command,
                        MessageID = SupportAssistUtilities.Utilities.CommandTable.CDMEntitlementResponse.MessageID,
                        Message = new Dictionary<string, object>()
                    },
                };

                // Assigning Body of the Response Message
                MigrationEntitlementDetails cdmEntitlementBundle = HandlerUtility.ConstructCDMEntitlementDetails();

                // The whole bundle from ConstructCDMEntitlementDetails becomes the single body
                // entry, keyed by the Migration name.
                InitiateEntitlementResponse.MessageHeader.Message.Add(EInitExtensionDetails.Migration.ToString(), cdmEntitlementBundle);
                // The full outgoing message is logged before it is sent.
                Logger.Info(InitiateEntitlementResponse);
                this.WorkflowEngineManager.SendResponse(InitiateEntitlementResponse);
                Logger.Info("Entitlement details sent from Core to UI");
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged and nothing is rethrown, so the UI receives no
                // entitlement reply for this request.
                Logger.Error("Failed to fetch CDM Entitlement details from DB: " + ex.StackTrace.ToString());
            }
        }
        #endregion
    }
}
