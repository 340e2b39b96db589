/*
 * Handles the pre-check requests that arrive from the UI and from CDM during a migration. Each
 * public handler logs the request and sends an acknowledgement when the metadata asks for one,
 * then acts on the pre-check state held in DiagnosticsScanManager's migration data. Continuing
 * records the UI's message as processed and then, depending on the stored pre-check errors, either
 * asks CDM to proceed or asks the UI for unprocessed requests. Cancelling clears the errors, stops
 * a started pairing and sets cancellation flags. The firewall and close-applications handlers
 * forward a new request to CDM that copies the incoming metadata, and closing applications also
 * registers a tracker callback.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM
{
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;
    using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
    using Torritix.Services.SupportAssist.SupportAssistUtilities;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Torritix.Services.SupportAssist.WorkflowEngine;
    using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
    using Unity;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Utilities = Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;

    /// <summary>
    /// PreCheck Handler 
    /// </summary>
    public class PreCheckUIHandler : IRequestHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(PreCheckUIHandler), "");

        /// <summary>
        /// Unity injects all dependencies as properties, and they must be set before any handler
        /// runs. An unset one surfaces as a NullReferenceException inside the handler and is caught
        /// by its catch.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        [Dependency]
        public IPreCheckHandlerApi PreCheckApi { get; set; }

        [Dependency]
        public IPairingHandlerApi PairingApi { get; set; }

        [Dependency]
        public IMigrationHandlerApi MigrationApi { get; set; }

        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        [Dependency]
        public IErrorHandlerApi ErrorHandlerApi { get; set; }

        /// <summary>
        /// NOTE: This method is for the flat serviceability
        /// </summary>
        /// <param name="request"></param>
        public void ContinuePreCheck(BaseModel request)
        {
            try
            {
                Logger.Info("ContinuePreCheck: " + request.MessageHeader.MessageID + " " + request.MessageHeader.Command);

                // The acknowledgement is sent before any state is read, so the sender is
                // acknowledged even if the work below then fails.
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // Message must be a Dictionary<string, object> holding a MessageId entry.
                // Otherwise the cast or lookup throws, and everything after the acknowledgement is
                // skipped.
                string messageId = ((Dictionary<string, object>)request.MessageHeader.Message)[EErrorDetails.MessageId.ToString()].ToString();
                // Recording happens before the error checks, so the message counts as processed in
                // the PreCheck stage whichever branch follows.
                PreCheckApi.UpdateProcessedMessages(messageId, ECDMStage.PreCheck);

                // Check for PreCheck Error
                if (DiagnosticsScanManager.ScanningInfo.MigrationData.PreCheckDetails.PreCheckErrorList != null && DiagnosticsScanManager.ScanningInfo.MigrationData.PreCheckDetails.PreCheckErrorList.Count > 0)
                {
                    // With a non-empty error list, the branch depends on whether any entry has
                    // DisplayStatus Error. With none, a failed pre-check sends the migration
                    // message to CDM, while a successful one asks the UI for pending requests; at
                    // least one Error entry also asks the UI. A null or empty list does neither.
                    // For example, two non-Error entries with IsPreCheckSuccess false reach CDM.
                    if (DiagnosticsScanManager.ScanningInfo.MigrationData.PreCheckDetails.PreCheckErrorList
                                                                        .Where(k => k.DisplayStatus == ECDMDisplayStatus.Error).ToList().Count <= 0)
                    {
                        if (!DiagnosticsScanManager.ScanningInfo.MigrationData.PreCheckDetails.IsPreCheckSuccess)
                        {
                            PreCheckApi.SendPrechekMigrationMessageToCdm();
                        }
                        else
                        {
                            //Send message to UI to get back the requests which are not yet processed.
                            PreCheckApi.SendUnProcessedMessageToUi();
                        }
                    }
                    else
                    {
                        //Send message to UI to get back the requests which are not yet processed.
                        PreCheckApi.SendUnProcessedMessageToUi();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while sending PreheckContinue message to CDM:" + ex.Message);
            }
        }

        /// <summary>
        /// NOTE: This method is for the flat serviceability
        /// </summary>
        /// <param name="request"></param>
        public void CancelPreCheck(BaseModel request)
        {
            try
            {
                Logger.Info("CancelPreCheck: " + request.MessageHeader.MessageID + " " + request.MessageHeader.Command);

                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                //Clear PreCheck Error List
                if (DiagnosticsScanManager.ScanningInfo.MigrationData.PreCheckDetails.PreCheckErrorList != null && DiagnosticsScanManager.ScanningInfo.MigrationData.PreCheckDetails.PreCheckErrorList.Count > 0)
                {
                    // Cleared in place, so any other reference to this shared list also sees it
                    // empty.
                    DiagnosticsScanManager.ScanningInfo.MigrationData.PreCheckDetails.PreCheckErrorList.Clear();
                }

                // CDM receives the stop response only once pairing has started; otherwise
                // cancelling changes local state alone.
                if (DiagnosticsScanManager.ScanningInfo.MigrationData.IsPairingStarted)
                {
                    var messageToCDM = MigrationApi.GenerateStopResponeToCDM();
                    WorkflowEngineManager.SendResponse(messageToCDM);
                    Logger.Info("Sucessfully send stop migration message to CDM");
                }

                // These flags are set last, after the optional stop message, and only if nothing
                // above threw.
                DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.IgnoreBatteryNetworkEvents = true;
                DiagnosticsScanManager.ScanningInfo.MigrationData.IsPreCheckCancelledInUI = true;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while canceling precheck:" + ex.Message);
            }
        }

        /// <summary>
        /// NOTE: This method is for the flat serviceability
        /// </summary>
        /// <param name="request"></param>
        public void CloseApplications(BaseModel request)
        {
            try
            {
                Logger.Info("CloseApplications: " + request.MessageHeader.MessageID + " " + request.MessageHeader.Command);

                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                    // Closing is started only inside the AckRequired branch, so a request with
                    // AckRequired false is neither acknowledged nor forwarded to CDM.
                    InitiateClosingApplications(request);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to process PreCheck->CloseApplications Response command form UI:" + ex.Message);
            }
        }

        /// <summary>
        /// Method to communicate FireWall request to CDM
        /// </summary>
        /// <param name="request"></param>
        public void SetFirewallRuleRequest(BaseModel request)
        {
            try
            {
                Logger.Info("FirewallApplications: " + request.MessageHeader.MessageID + " " + request.MessageHeader.Command);
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // Unlike closing applications, the firewall request is forwarded whether or not an
                // acknowledgement was required.
                SetFirewallRuleRequestToCDM(request);
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to process PreCheck->SetFirewallRuleRequest command " + ex.Message);
            }
        }

        /// <summary>
        /// Acknowledge the close applications response from CDM
        /// </summary>
        /// <param name="request"></param>
        public void CloseApplicationsResponse(BaseModel request)
        {
            try
            {
                // The CDM response is only acknowledged here; its body is not read and no state
                // changes.
                Logger.Info("CloseApplicationsResponse from CDM: " + request.MessageHeader.MessageID + " " + request.MessageHeader.Command);
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to process PreCheck->CloseApplicationsResponse command from UI:" + ex.Message);
            }
        }

        /// <summary>
        /// This method will create firewall rule request message to CDM and send it
        /// </summary>
        private void SetFirewallRuleRequestToCDM(BaseModel request)
        {
            try
            {
                // SequenceNumber, Version and SessionSignature are copied from the incoming
                // request rather than read from the session manager, so the CDM request carries
                // the same values as the request that triggered it.
                BaseModel requestToCDM = new BaseModel
                {
                    MetaData = new MetaData()
                    {
                        SequenceNumber = request.MetaData.SequenceNumber,
                        Source = ClientSource.Core,
                        Target = ClientSource.CDM,
                        AckRequired = true,
                        MessageType = MessageType.FireAndForget,
                        Version = request.MetaData.Version,
                        SessionSignature = request.MetaData.SessionSignature
                    },
                    MessageHeader = new MessageHeader
                    {
                        Command = Utilities.CommandTable.PreCheckFireWallApplications.Command,
                        MessageID = Utilities.CommandTable.PreCheckFireWallApplications.MessageID,
                        Message = new Dictionary<string, object>()
                    }
                };
                // The body holds only the migration component and whether this machine is the new
                // PC for data migration.
                requestToCDM.MessageHeader.Message.Add(ECDMRequestMessage.Component.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.Component);
                requestToCDM.MessageHeader.Message.Add(ECDMRequestMessage.NewPC.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.IsNewPCForDataMigration);

                // Send the response to CDM
                WorkflowEngineManager.SendResponse(requestToCDM);
                Logger.Info("Firewallrequest message  Send to CDM");
            }
            catch (Exception ex)
            {
                // Failures are logged here and do not reach SetFirewallRuleRequest's catch, and
                // the UI is not informed.
                Logger.Error("unable to send Firewallrequest to CDM : " + ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// This method will create close applications request message to CDM and send it
        /// </summary>
        private void InitiateClosingApplications(BaseModel request)
        {
            try
            {
                // Built with the same copied metadata as the firewall request, but sent only when
                // there are applications to close.
                BaseModel requestToCDM = new BaseModel
                {
                    MetaData = new MetaData()
                    {
                        SequenceNumber = request.MetaData.SequenceNumber,
                        Source = ClientSource.Core,
                        Target = ClientSource.CDM,
                        AckRequired = true,
                        MessageType = MessageType.FireAndForget,
                        Version = request.MetaData.Version,
                        SessionSignature = request.MetaData.SessionSignature
                    },
                    MessageHeader = new MessageHeader
                    {
                        Command = Utilities.CommandTable.PreCheckCloseApplicationsHandler.Command,
                        MessageID = Utilities.CommandTable.PreCheckCloseApplicationsHandler.MessageID,
                        Message = new Dictionary<string, object>()
                    }
                };

                //Get the Applications from recipie
                List<string> applications = DiagnosticsScanManager.ScanningInfo.MigrationData.PreCheckDetails.ApplicationsList;
                // A null or empty applications list sends nothing and registers no tracker entry,
                // so CDM is never asked and no timeout callback can fire.
                if (applications != null && applications.Count > 0)
                {
                    requestToCDM.MessageHeader.Message.Add(ECDMRequestMessage.Component.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.Component);
                    requestToCDM.MessageHeader.Message.Add(ECDMRequestMessage.NewPC.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.IsNewPCForDataMigration);
                    requestToCDM.MessageHeader.Message.Add(ECDMRequestMessage.Applications.ToString(), applications);

                    Logger.Debug(requestToCDM);
                    // Registered under the Migration key with the value 300 before the request is
                    // sent. ErrorHandlerApi.SendTimeoutMessageToUI is the callback, so a generic
                    // error reaches the UI when the tracker invokes it.
                    MessageTracker.Register(MessageTrackerTimeOutKey.Migration, ErrorHandlerApi.SendTimeoutMessageToUI, 300);
                    WorkflowEngineManager.SendResponse(requestToCDM);
                    Logger.Info("Close applications by CDM inittiated.");
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one during tracker registration, is only logged. If it
                // happened before SendResponse, nothing reaches CDM.
                Logger.Error("Close applications by CDM failed: " + ex.StackTrace.ToString());
            }
        }
    }
}
