/*
 * Builds the compatibility-status message that the core sends to the UI and sends it through the
 * workflow engine. Its contents come from the compatibility result already stored in the scan's
 * migration data. When that result carries errors, SADataMigrationUtilities rewrites the message.
 * A category the utility places in the body is then handed to the pre-check API as a processed
 * Compatibility-stage message. The UI sequence number and session signature are read from the
 * session manager for the UI client when the message is built.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API
{
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.SupportAssistUtilities;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Unity;
    using System.Collections.Generic;
    using Utilities = Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;

    public class CompatibilityHandlerApi : BaseHandlerApi, ICompatibilityHandlerApi
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CompatibilityHandlerApi));

        #region Dependencies

        [Dependency]
        public IPreCheckHandlerApi PreCheckApi { get; set; }

        #endregion

        /// <summary>
        /// NOTE: This method is for The Flat Serviceability
        /// </summary>
        /// <returns></returns>
        public BaseModel SendCompatibilityStatusDetailsToUI()
        {
            try
            {
                // Reads the shared compatibility result. If MigrationData or
                // CompatibilityStatusDetails is null, a NullReferenceException is raised before
                // anything is sent, and the catch below logs it and returns null.
                CompatibilityStatusDetails compatibilityStatusDetails = DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails;
                BaseModel compatibilityMessageToUI = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        Source = ClientSource.Core,
                        Target = ClientSource.UI,
                        AckRequired = true,
                        MessageType = MessageType.FireAndForget,
                        Version = "1.0.0",
                        SequenceNumber = WorkflowEngineManager.SessionManager.GetSequenceNumer(ClientSource.UI),
                        SessionSignature = WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.UI),
                    },
                    MessageHeader = new MessageHeader
                    {
                        MessageID = Utilities.CommandTable.CompatibilityUIStatusDetails.MessageID,
                        Command = Utilities.CommandTable.CompatibilityUIStatusDetails.Command,
                        Message = new Dictionary<string, object>()
                    }
                };

                // The header status mirrors the stored success flag whether or not errors exist,
                // so a message with no errors still goes out with the recorded status.
                compatibilityMessageToUI.MessageHeader.Status = compatibilityStatusDetails.IsCompatibilityStatusSuccess;

                // A null or empty error list skips the utility, which leaves the body as the empty
                // dictionary created above.
                if (compatibilityStatusDetails.CompatibilityErrorList != null && compatibilityStatusDetails.CompatibilityErrorList.Count > 0)
                {
                    // The utility returns the model to send and replaces the local reference, so
                    // every step after this works on whatever object it gave back.
                    compatibilityMessageToUI = SADataMigrationUtilities.SendCompatibilityResponseToUI(compatibilityMessageToUI, compatibilityStatusDetails);
                    if (compatibilityMessageToUI.MessageHeader.Message != null)
                    {
                        // The category is recorded as processed only when the utility put one into
                        // the body; a successful result with no errors records nothing.
                        if (compatibilityMessageToUI.MessageHeader.Message.ContainsKey(EErrorDetails.Category.ToString()))
                        {
                            string messageId = compatibilityMessageToUI.MessageHeader.Message[EErrorDetails.Category.ToString()].ToString();
                            PreCheckApi.UpdateProcessedMessages(messageId, ECDMStage.Compatibility);

                        }
                    }
                }

                // This send runs on every path that does not throw, with or without errors, and
                // the same object is also returned to the caller.
                WorkflowEngineManager.SendResponse(compatibilityMessageToUI);

                Logger.Info("Sucessfully send Compatibility Status Details to UI.");
                Logger.Debug(compatibilityMessageToUI.ToString());
                return compatibilityMessageToUI;
            }
            catch (System.Exception ex)
            {
                // Callers get null only when an exception was thrown. Because SendResponse sits
                // inside the try, the message may already have gone out by then.
                Logger.Error("Failed to send Compatibility Status message from Core to UI: " + ex.StackTrace.ToString());
                return null;
            }
        }
    }
}
