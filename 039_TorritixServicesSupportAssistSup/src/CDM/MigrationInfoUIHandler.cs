/*
 * Passes migration-setup commands from the UI on to CDM. Init, SetDriveMapping, FolderTreeDetails
 * and RecalculateSpaceInformation follow one pattern: acknowledge the UI request if it asks for
 * that, have MigrationInfoHandlerApi build the outgoing message, and send it through
 * WorkflowEngineManager. All of these except SetDriveMapping first register a Migration timeout
 * (value 300) that calls SendTimeoutMessageToUI. GetEstimatedTime builds its message in this class
 * from the shared migration data. Exceptions in the four relays end in HandleCDMException, while
 * GetEstimatedTime only logs them.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM
{
    public class MigrationInfoUIHandler : IRequestHandler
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
        /// Injecting IMigrationInfoHandlerApi
        /// </summary>
        [Dependency]
        public IMigrationInfoHandlerApi MigrationInfoHandlerApi { get; set; }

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
        #endregion dependency injection

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationInfoUIHandler));

        /// <summary>
        /// Handles the Migration Init command from UI: CheckMigration
        /// Processes Migration Init commands and sends GetMigrationInfo command to CDM
        /// </summary>
        /// <param name="request">The request.</param>
        public void Init(BaseModel request)
        {
            // Any exception, including one from a null request or null metadata, is caught below
            // and passed to HandleCDMException.
            try
            {
                // The acknowledgement goes out before the outgoing message is built, so the UI
                // hears back even if building or sending fails afterwards.
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // Init builds its message without using the request; the other relays pass the
                // request to the API.
                BaseModel cdmRequest = MigrationInfoHandlerApi.GetMigrationInfoInitMessage();
                // The timeout is registered before SendResponse, so it is already running when the
                // message leaves.
                MessageTracker.Register(MessageTrackerTimeOutKey.Migration, this.ErrorHandlerApi.SendTimeoutMessageToUI, 300);

                WorkflowEngineManager.SendResponse(cdmRequest);
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to process MigrationInfoUIHandler -> SetDriveMapping command:", ex);
                ErrorHandlerApi.HandleCDMException();
            }
        }

        /// <summary>
        /// Handles the Migration Mapping Drive to CDM command from UI: StoreDriveMapping
        /// Processes Migration Init commands and sends MigrationDriveMapping command to CDM
        /// </summary>
        /// <param name="request">The request.</param>
        public void SetDriveMapping(BaseModel request)
        {
            try
            {
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // Drive mapping registers no timeout, so a lost reply to this message produces no
                // UI timeout from this method.
                BaseModel cdmRequest = MigrationInfoHandlerApi.SetDriveMappingMessage(request);

                WorkflowEngineManager.SendResponse(cdmRequest);
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to process MigrationInfoUIHandler -> SetDriveMapping command : ", ex);
                ErrorHandlerApi.HandleCDMException();
            }
        }

        /// <summary>
        /// Handles the FolderTreeDetails command from UI: GetFolderTreeDetail
        /// Processes Migration FolderTreeDetails commands from UI and sends MigrationFolderTreeDetails command to CDM
        /// </summary>
        /// <param name="request">The request.</param>
        public void FolderTreeDetails(BaseModel request)
        {
            // Same sequence as Init, except that the request is passed on so the API can build the
            // folder-tree message from it.
            try
            {
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                BaseModel cdmRequest = MigrationInfoHandlerApi.GetFolderTreeDetailMessageToCDM(request);

                MessageTracker.Register(MessageTrackerTimeOutKey.Migration, this.ErrorHandlerApi.SendTimeoutMessageToUI, 300);

                WorkflowEngineManager.SendResponse(cdmRequest);
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Exception occurred while processing request: {0}", e.Message));
                ErrorHandlerApi.HandleCDMException();
            }
        }

        /// <summary>
        /// Handles the Recalculate Space Information command from UI: CalculateSelectedFolders
        /// Processes Migration Init commands and sends SpaceInformation command to CDM
        /// </summary>
        /// <param name="request">The request.</param>
        public void RecalculateSpaceInformation(BaseModel request)
        {
            // Same sequence as FolderTreeDetails, with the space-information message built from
            // the request by GetRecalculateSpaceInfoMessageToCDM.
            try
            {
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                BaseModel cdmRequest = MigrationInfoHandlerApi.GetRecalculateSpaceInfoMessageToCDM(request);

                MessageTracker.Register(MessageTrackerTimeOutKey.Migration, this.ErrorHandlerApi.SendTimeoutMessageToUI, 300);

                WorkflowEngineManager.SendResponse(cdmRequest);
            }
            catch (Exception e)
            {
                Logger.Error("Unable to process MigrationInfoUIHandler -> RecalculateSpaceInformation command : ", e);
                ErrorHandlerApi.HandleCDMException();
            }
        }

        /// <summary>
        /// Handles the Migration EstimatedTime command from UI: GetMigrationInfo
        /// Processes Migration EstimatedTime commands from Core and sends MigrationEstimatedTime command to CDM
        /// </summary>
        /// <param name="request">The request.</param>
        public void GetEstimatedTime(BaseModel request)
        {
            try
            {
                // The message is built here, not by the API, and takes nothing from the incoming
                // request. It has no sequence number or session signature, and it asks the
                // receiver for an acknowledgement. The incoming request itself is never
                // acknowledged.
                BaseModel cdmRequest = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        Source = ClientSource.SACore,
                        Target = ClientSource.MigrationUI,
                        AckRequired = true,
                        MessageType = MessageType.Response
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = CommandTable.MigrationEstimatedTime.Command,
                        MessageID = CommandTable.MigrationEstimatedTime.MessageID,
                        Message = new Dictionary<string, object>()
                    }
                };
                // Component and NewPC come from the shared migration data set by
                // LaunchCDMUIHandler.Start or StartCDM. If neither has run, the message carries
                // whatever values that data already holds.
                cdmRequest.MessageHeader.Message.Add(ECDMRequestMessage.Component.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.Component.ToString());
                cdmRequest.MessageHeader.Message.Add(ECDMRequestMessage.NewPC.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.IsNewPCForDataMigration);

                WorkflowEngineManager.SendResponse(cdmRequest);
                Logger.Info("Sucessfully send Migration EstimatedTime message from Core to CDM");
            }
            catch (Exception e)
            {
                // A failure here is only logged. No timeout is registered and HandleCDMException
                // is not called, so the UI gets no error from this path.
                Logger.Error("Failed to send MigrationEstimatedTime message to CDM:" + e.Message);
            }
        }
    }
}
