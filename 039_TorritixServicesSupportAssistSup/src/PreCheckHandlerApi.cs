/*
 * Builds and sends precheck-stage migration messages: a precheck command to CDM, a precheck result
 * event to the UI, and a network-name event to the UI. Message content is read from
 * DiagnosticsScanManager.ScanningInfo.MigrationData. Sequence numbers, session signatures and the
 * send call come through WorkflowEngineManager; like DiagnosticsScanManager, it is a base-class
 * member. Sending the precheck command first sets IgnoreBatteryNetworkEvents, which BatteryHandler
 * checks, and registers a timeout with MessageTracker. When the UI is sent a categorised error,
 * UpdateProcessedMessages marks the matching entry in the precheck or compatibility error list as
 * PROCESSED.
 */
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using System;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Unity;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// MessageTracker and ErrorHandlerApi are Unity property injections and stay null until the
    /// container has resolved this instance.
    /// </summary>
    public class PreCheckHandlerApi : BaseHandlerApi, IPreCheckHandlerApi
    {
        /// <summary>
        /// Logging object
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(PreCheckHandlerApi));

        /// <summary>
        /// Message tracker Dependency injection
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        /// <summary>
        /// Error Handler dependency injection
        /// </summary>
        [Dependency]
        public IErrorHandlerApi ErrorHandlerApi { get; set; }

        #region "Command Related"
        /// <summary>
        /// Get Precheck message to CDM
        /// </summary>
        /// <returns></returns>
        private BaseModel GetPrecheckMessageToCdm()
        {
            // Any exception while building the command is logged and becomes a null return.
            try
            {
                // Setting this flag before the command is built makes BatteryHandler.Status skip
                // its battery UI event from now on, unless the flag is cleared again.
                DiagnosticsScanManager.ScanningInfo.MigrationData.NetworkBatteryStatusDetails.IgnoreBatteryNetworkEvents = true;
                BaseModel request = new BaseModel();
                // The command is addressed to CDM with an acknowledgement requested, and each
                // build takes a new sequence number from the session manager.
                request.MetaData = new MetaData
                {
                    Source = ClientSource.SupportAssist,
                    Target = ClientSource.ClientDiagnosticManager,
                    Version = "1.0.0",
                    MessageType = MessageType.Command,
                    AckRequired = true,
                    SequenceNumber = WorkflowEngineManager.SessionManager.GetSequenceNumer(ClientSource.SupportAssist),
                    SessionSignature = WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.SupportAssist)
                };

                request.MessageHeader = new MessageHeader
                {
                    MessageID = CommandTable.PreCheckMigrationHandler.MessageID,
                    Command = CommandTable.PreCheckMigrationHandler.Command,
                    Status = true,
                    Message = new Dictionary<string, object>()
                };
                // The component value is passed as stored, while the new-PC flag is sent in its
                // string form, for example "True" or "False".
                request.MessageHeader.Message.Add(ECDMRequestMessage.Component.ToString(),DiagnosticsScanManager.ScanningInfo.MigrationData.Component);
                request.MessageHeader.Message.Add(MigrationPcType.NewPC.ToString(),DiagnosticsScanManager.ScanningInfo.MigrationData.IsNewPCForDataMigration.ToString());
                return request;
            }
            catch (Exception e)
            {
                Logger.Error("Failed to send precheck migration message from Core to CDM :" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends message to CDM for Precheck Migration
        /// </summary>
        public bool SendPrechekMigrationMessageToCdm()
        {
            // The timeout under the Migration key is registered with the value 300 and
            // ErrorHandlerApi.SendTimeoutMessageToUI as its callback before the command is sent.
            // The method returns true whenever no exception escapes.
            BaseModel request = GetPrecheckMessageToCdm();
            MessageTracker.Register(MessageTrackerTimeOutKey.Migration, ErrorHandlerApi.SendTimeoutMessageToUI,
                    300);
            WorkflowEngineManager.SendResponse(request);
            Logger.Info("Sucessfully send Precheck message to CDM");
            return true;
        } 

        /// <summary>
        /// Send unprocessed messages to UI
        /// </summary>
        public void SendUnProcessedMessageToUi()
        {
            try
            {
                // PrecheckStatus is added with IsPreCheckSuccess in both branches below, whether
                // or not errors exist.
                PreCheckDetails preCheckDetails = DiagnosticsScanManager.ScanningInfo.MigrationData.PreCheckDetails;
                BaseModel response = new BaseModel()
                {
                    MetaData = new MetaData
                    {
                        Source = ClientSource.SupportAssist,
                        Target = ClientSource.UI,
                        AckRequired = true,
                        MessageType = MessageType.Event,
                        SequenceNumber = WorkflowEngineManager.SessionManager.GetSequenceNumer(ClientSource.SupportAssist),
                        SessionSignature = WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.SupportAssist)
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = CommandTable.PreCheckUIPrecheckStatusHandler.Command,
                        MessageID = CommandTable.PreCheckUIPrecheckStatusHandler.MessageID,
                        Message = new Dictionary<string, object>()
                    }
                };

                response.MessageHeader.Message.Add(ECDMReqMsg.PrecheckStatus.ToString(), preCheckDetails.IsPreCheckSuccess);
                // With a non-empty error list, SADataMigrationUtilities builds the UI message from
                // the details and the header Status is not set here. With a null or empty list,
                // Status simply carries IsPreCheckSuccess.
                if (preCheckDetails.PreCheckErrorList != null && (preCheckDetails.PreCheckErrorList.Count > 0))
                {
                    // The returned model replaces the response, so the Category check reads
                    // what the utility produced.
                    response = SADataMigrationUtilities.SendResponseToUI(response, preCheckDetails);
                    if (response.MessageHeader.Message != null)
                    {
                        // Only a message that names a Category has that category marked processed
                        // in the precheck list; for example, a Category of DISMISSIBLE_WARNING
                        // marks that entry and also resets WarningList.
                        if (response.MessageHeader.Message.ContainsKey(EErrorDetails.Category.ToString()))
                        {
                            string errorCategory = response.MessageHeader.Message[EErrorDetails.Category.ToString()].ToString();
                            UpdateProcessedMessages(errorCategory, ECDMStage.PRECHECK);
                        }
                    }
                }
                else
                {
                    response.MessageHeader.Status = preCheckDetails.IsPreCheckSuccess;
                }

                // The event is sent in both branches, and failures are only logged, not rethrown.
                WorkflowEngineManager.SendResponse(response);
                Logger.Info("Sucessfully send Precheck error status core to UI.");
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while sending unprocessed message to UI:" + ex.Message);
            }
        }

        /// <summary>
        /// Updating processed messages
        /// </summary>
        /// <param name="errorCategory">error category</param>
        public void UpdateProcessedMessages(string errorCategory, ECDMStage cdmStage)
        {
            try
            {
                // The switch groups each stage's upper-case and mixed-case members into one
                // branch; any other stage falls through and changes nothing.
                object obj = Enum.Parse(typeof(ECDMStage), cdmStage.ToString(), true);
                if (obj is ECDMStage)
                {
                    ECDMStage dMStage = (ECDMStage)obj;
                    switch (dMStage)
                    {
                        case ECDMStage.PRECHECK:
                        case ECDMStage.PreCheck:
                            {
                                // An empty category skips the lookup. Otherwise the first entry
                                // whose enum name matches case-insensitively is used, for example
                                // "battery_status" matches BATTERY_STATUS.
                                if (errorCategory != string.Empty)
                                {
                                    PreCheckErrorList preCheckError = DiagnosticsScanManager.ScanningInfo.MigrationData.PreCheckDetails.PreCheckErrorList.
                                        Find(i => i.ErrorCategory.ToString().ToLower() == errorCategory.ToLower());
                                    if (preCheckError != null)
                                    {
                                        Logger.Debug("Changing the Precheck Error Categories Display Status as Processed");
                                        preCheckError.DisplayStatus = ECDMDisplayStatus.PROCESSED;
                                        // Marking a dismissible warning replaces WarningList with
                                        // a list holding only DISMISSIBLE_WARNING, dropping any
                                        // earlier entries.
                                        if (preCheckError.ErrorCategory == ECDMErrorCategory.DISMISSIBLE_WARNING)
                                            DiagnosticsScanManager.ScanningInfo.MigrationData.WarningList = new List<ECDMErrorCategory>() { ECDMErrorCategory.DISMISSIBLE_WARNING };
                                    }
                                }
                                break;
                            }
                        case ECDMStage.COMPATIBILITY:
                        case ECDMStage.Compatibility:
                            {
                                if (errorCategory != string.Empty)
                                {
                                    // Compatibility errors hold their category as a string, so it
                                    // is compared directly, with both sides lower-cased.
                                    CompatibilityErrorList compatibilityError = DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails.CompatibilityErrorList.
                                        Find(i => i.ErrorCategory.ToLower() == errorCategory.ToLower());
                                    if (compatibilityError != null)
                                    {
                                        Logger.Debug("Changing the Compatibility Status Details Display Status as Processed");
                                        compatibilityError.DisplayStatus = ECDMDisplayStatus.PROCESSED;
                                    }
                                }
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so any display status already changed
                // before the exception stays changed.
                Logger.Error("Error occurred while updating processed message :" + ex.Message);
            }
        }

        /// <summary>
        ///  Sending Network Name to UI
        /// </summary>
        /// <param name="networkName">network name</param>
        public void NetworkNameToUi(string networkName)
        {

            try
            {
                // The name is passed through unchanged in a UI event whose Status is always true;
                // failures are only logged.
                BaseModel response = new BaseModel()
                {
                    MetaData = new MetaData
                    {
                        Source = ClientSource.SupportAssist,
                        Target = ClientSource.UI,
                        AckRequired = true,
                        MessageType = MessageType.Event,
                        SequenceNumber = WorkflowEngineManager.SessionManager.GetSequenceNumer(ClientSource.SupportAssist),
                        SessionSignature = WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.SupportAssist)
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = CommandTable.NetworkNameHandler.Command,
                        MessageID = CommandTable.NetworkNameHandler.MessageID,
                        Message = new Dictionary<string, object>(),
                        Status = true
                    }
                };

                response.MessageHeader.Message.Add(ECDMReqMsg.NetworkName.ToString(), networkName);
                WorkflowEngineManager.SendResponse(response);
                Logger.Info("Sucessfully send Network Name to UI.");

            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while sending network name to UI :" + ex.Message);
            }
        }
        #endregion
    }
}
