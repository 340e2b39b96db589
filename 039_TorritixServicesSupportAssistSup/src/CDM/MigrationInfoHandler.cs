/*
 * Handles migration-info messages from CDM (status, details, folder-tree details, space
 * recalculation, and the drive-mapping ack) and relays a UI-bound message for each through the
 * workflow engine. The handlers share the tracker's Migration key and MigrationData.JobID, which
 * the status, details and folder-tree replies overwrite whenever their payload carries a JobID.
 * The usual order is: update the tracker, ack if asked, run the error check through
 * ErrorHandlerApi.ProcessErrorDetails, then build the UI message with MigrationInfoApi.
 * FolderTreeDetailsResponse inspects certain error codes itself before the common check.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM
{
    /// <summary>
    /// This class handles Migration.
    /// </summary>
    public class MigrationInfoHandler : IRequestHandler, IAckHandler
    {
        /// <summary>
        /// Gets or sets the Manager object of WorkflowEngine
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
        public IMigrationInfoHandlerApi MigrationInfoApi { get; set; }

        /// <summary>
        /// Gets the implementation object of ErrorHandlerApi
        /// </summary>
        [Dependency]
        public IErrorHandlerApi ErrorHandlerApi { get; set; }

        /// <summary>
        /// Gets or sets the MessageTracker.
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationInfoHandler));

        /// <summary>
        /// Acknowledges the CDM if received.
        /// </summary>
        /// <param name="data">The request.</param>
        public void Ack(BaseModel data)
        {
            try
            {
                // A failed ack only has its error details processed, and nothing is forwarded to
                // the UI.
                if (!data.MessageHeader.Status)
                {
                    ErrorHandlerApi.ProcessErrorDetails(data, true);
                    return;
                }

                // Only the drive-mapping ack produces a UI message. Acks for any other command are
                // accepted silently.
                if (data.MessageHeader.MessageID == CommandTable.MigrationInfoSetDriveMapping.MessageID && data.MessageHeader.Command == CommandTable.MigrationInfoSetDriveMapping.Command)
                {
                    // The UI update is built inline with an empty payload, a true status and no
                    // ack required.
                    BaseModel response = new BaseModel()
                    {
                        MetaData = new MetaData
                        {
                            Source = ClientSource.CDM,
                            Target = ClientSource.UIClient,
                            AckRequired = false,
                            MessageType = MessageType.Response
                        },
                        MessageHeader = new MessageHeader
                        {
                            Command = CommandTable.MigrationSetDriveMappingUpdate.Command,
                            MessageID = CommandTable.MigrationSetDriveMappingUpdate.MessageID,
                            Status = true,
                            Message = new Dictionary<string, object>()
                        },
                    };
                    WorkflowEngineManager.SendResponse(response);
                    Logger.Info("Sucessfully send Migrationinfo setdrivemapping response to UI");
                }
            }
            catch (Exception exception)
            {
                // Unlike the other handlers, the catch runs the error-detail processing on the ack
                // instead of HandleCDMException, and logs only the exception message text.
                Logger.Error(string.Format("Exception occurred in while processing Ack request {0} ", exception.Message.ToString()));
                ErrorHandlerApi.ProcessErrorDetails(data, true);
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
                // Status is intermediate, so the migration timeout is reset rather than
                // unregistered.
                MessageTracker.ResetProgress(MessageTrackerTimeOutKey.Migration);

                if (request.MetaData.AckRequired)
                {
                    BaseModel baseModel = MigrationInfoApi.GetAckMessage(CommandTable.MigrationInfoStatusHandler);
                    WorkflowEngineManager.SendResponse(baseModel);
                    Logger.Info("Acknowledge send for Message: " + request.MessageHeader.MessageID + " and Command: " + request.MessageHeader.Command);
                }

                if (!ErrorHandlerApi.ProcessErrorDetails(request, true))
                    return;

                // The ContainsKey guard keeps the previous JobID when the payload has none.
                if (request.MessageHeader.Message.ContainsKey(ECDMRequestMessage.JobID.ToString()))
                {
                    DiagnosticsScanManager.ScanningInfo.MigrationData.JobID = request.MessageHeader.Message[ECDMRequestMessage.JobID.ToString()].ToString();
                }

                BaseModel messageToUi = MigrationInfoApi.GetMigrationInfoStatusToUIMessage(request);
                WorkflowEngineManager.SendResponse(messageToUi);
            }
            catch (Exception exception)
            {
                Logger.Error("MigrationInfo from CDM failed.", exception);
                ErrorHandlerApi.HandleCDMException();
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.Migration);
            }
        }

        /// <summary>
        /// Receives the details from  and sends to the UI.
        /// </summary>
        /// <param name="request">The request.</param>
        public void Details(BaseModel request)
        {
            try
            {
                // Details is a final reply, so the migration timeout is unregistered before
                // anything else.
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.Migration);
                if (request.MetaData.AckRequired)
                {
                    BaseModel baseModel = MigrationInfoApi.GetAckMessage(CommandTable.MigrationInfoDetailsHandler);
                    WorkflowEngineManager.SendResponse(baseModel);
                    Logger.Info("Acknowledge send for Message: " + request.MessageHeader.MessageID + " and Command: " + request.MessageHeader.Command);
                }

                if (!ErrorHandlerApi.ProcessErrorDetails(request, true))
                    return;

                if (request.MessageHeader.Message.ContainsKey(ECDMRequestMessage.JobID.ToString()))
                {
                    DiagnosticsScanManager.ScanningInfo.MigrationData.JobID = request.MessageHeader.Message[ECDMRequestMessage.JobID.ToString()].ToString();
                }

                BaseModel messageToUi = MigrationInfoApi.GetMigrationInfoDetailsToUIMessage(request);
                WorkflowEngineManager.SendResponse(messageToUi);
            }
            catch (Exception exception)
            {
                Logger.Error("Migration Info Details from CDM failed: ", exception);
                ErrorHandlerApi.HandleCDMException();
            }
        }

        /// <summary>
        /// Receives the folderTreeDetails from CDM and sends to the UI.
        /// </summary>
        /// <param name="request">The request.</param>
        public void FolderTreeDetailsResponse(BaseModel request)
        {
            // The flag lets a DLLDoesNotExists error skip the generic error check below, so the
            // folder tree is still forwarded despite the error.
            bool isErrorReceived = false;
            try
            {
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.Migration);

                // Unlike Status and Details, the JobID is captured before the ack is sent.
                if (request.MessageHeader.Message.ContainsKey(ECDMRequestMessage.JobID.ToString()))
                {
                    DiagnosticsScanManager.ScanningInfo.MigrationData.JobID = request.MessageHeader.Message[ECDMRequestMessage.JobID.ToString()].ToString();
                }

                if (request.MetaData.AckRequired)
                {
                    BaseModel baseModel = MigrationInfoApi.GetAckMessage(CommandTable.MigrationInfoFolderTreeDetailsResponse);
                    WorkflowEngineManager.SendResponse(baseModel);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }


                #region Error Handling

                // Runs only when the status is false and error details are present. The details
                // are cast to a JObject, and any other type throws into the catch below.
                if (!request.MessageHeader.Status && (request.MessageHeader.ErrorDetails != null))
                {
                    var errorDetails = ((Newtonsoft.Json.Linq.JObject)request.MessageHeader.ErrorDetails).ToObject<ErrorDetails>();
                    // Insufficient destination space and an inaccessible destination drive each
                    // get a dedicated error message to the UI. Processing then continues to the
                    // generic error check below.
                    if ((Convert.ToInt32(errorDetails.ErrorNumber) == (int)ECDMErrorCodes.DestinationDoesNotHaveEnoughSpaceToComplete) || (Convert.ToInt32(errorDetails.ErrorNumber) == (int)ECDMErrorCodes.DestinationDriveNotAccessible))
                    {
                        BaseModel folderTreeDetailsErrorResponseToUIMessage = MigrationInfoApi.GetFolderTreeDetailsErrorResponseToUIMessage(errorDetails.ErrorNumber, errorDetails.Description);
                        WorkflowEngineManager.SendResponse(folderTreeDetailsErrorResponseToUIMessage);
                    }
                    // A missing DLL error only sets the flag, with no dedicated UI message.
                    if (Convert.ToInt32(errorDetails.ErrorNumber) == (int)ECDMErrorCodes.DLLDoesNotExists)
                        isErrorReceived = true;
                }

                // Short-circuits: when the flag is set, ProcessErrorDetails is never called and
                // the tree response is sent even though the status is false.
                if (!isErrorReceived && !ErrorHandlerApi.ProcessErrorDetails(request, true))
                    return;
                #endregion


                BaseModel messageToUi = MigrationInfoApi.GetFolderTreeDetailsResponseToUIMessage(request);
                WorkflowEngineManager.SendResponse(messageToUi);
            }
            catch (Exception exception)
            {
                Logger.Error("Failed to receive FolderTreeDetailsResponse from CDM." + exception);
                ErrorHandlerApi.HandleCDMException();
            }

        }
        /// <summary>
        /// Receives the Recalculate Space Information response from CDM and sends to the UI.
        /// </summary>
        /// <param name="request">The request.</param>
        public void RecalculateSpaceInformationResponse(BaseModel request)
        {
            try
            {
                // The recalculated space reply is final, so the migration timeout is unregistered.
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.Migration);

                if (request.MetaData.AckRequired)
                {
                    BaseModel baseModel = MigrationInfoApi.GetAckMessage(CommandTable.MigrationInfoRecalculateSpaceInformationResponse);
                    WorkflowEngineManager.SendResponse(baseModel);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                if (!ErrorHandlerApi.ProcessErrorDetails(request, true))
                    return;

                BaseModel messageToUi = MigrationInfoApi.GetRecalculateSpaceInformationResponseToUi(request);
                WorkflowEngineManager.SendResponse(messageToUi);
            }
            catch (Exception exception)
            {
                Logger.Error("Unable to process MigrationInfo -> RecalculateSpaceInformationResponse command", exception);
                ErrorHandlerApi.HandleCDMException();
            }
        }
    }
}
