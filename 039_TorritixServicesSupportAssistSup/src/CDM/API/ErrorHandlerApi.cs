/*
 * Turns failure reports on incoming migration messages into a response chosen by category.
 * ProcessErrorDetails takes a failure code either from the header's status and error details or
 * from the body's FailureCode entry. GetErrorCategory maps that code to a category, and the
 * category decides whether the migration is stopped, a compatibility failure is recorded, or the
 * UI is told. SendErrorDetailsToUI builds the UI error message for every reporting path in this
 * file, including the fixed generic code used by HandleCDMException and by the timeout callback.
 * SendJobStatusMessageForCDM asks CDM for the job status and registers SendTimeoutMessageToUI with
 * the message tracker under the JobStatusForCDM key.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API
{
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.SupportAssistUtilities;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Unity;
    using System;
    using System.Collections.Generic;
    using Utilities = Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;

    public class ErrorHandlerApi : BaseHandlerApi, IErrorHandlerApi
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ErrorHandlerApi));

        #region Dependencies

        [Dependency]
        public IMigrationHandlerApi MigrationApi { get; set; }

        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        #endregion

        /// <summary>
        /// NOTE : This method is for the scenarios where basemodel contains the metadata
        /// </summary>
        /// <param name="request"></param>
        /// <param name="checkForFailureCode">Bool is used for validate failure code in message body or not</param>
        /// <returns>Flag by which CDM decides whether to process the message forward</returns>
        public bool ProcessErrorDetails(BaseModel request, bool checkForFailureCode = true)
        {
            // This stays null when the message is healthy, and only a non-null value is
            // classified. A request with header Status true and no nonzero body FailureCode
            // therefore returns true without any category work.
            Utilities.FailureCodeDetails failureCode = null;
            bool isMsgSuccessful = true;
            // NotApplicable survives only while failureCode stays null, and that also keeps the
            // UI-notification step at the end from running.
            ECDMErrorCategory errorCategory = ECDMErrorCategory.NotApplicable;

            //Check the flag status in Messageheader
            if (!request.MessageHeader.Status)
            {
                isMsgSuccessful = false;
                Logger.Error($" Status message is false MessageID:{request.MessageHeader.MessageID}Command:{request.MessageHeader.Command}");
                if (request.MessageHeader.ErrorDetails != null)
                {
                    // ErrorDetails must hold a JObject, or the cast throws. ErrorNumber must
                    // convert to an Int32. This method has no catch, so either exception reaches
                    // the caller.
                    var errorDetails = ((Newtonsoft.Json.Linq.JObject)request.MessageHeader.ErrorDetails).ToObject<ErrorDetails>();
                    failureCode = new Utilities.FailureCodeDetails
                    {
                        FailureCode = Convert.ToInt32(errorDetails.ErrorNumber),
                        ErrorDetails = errorDetails.Description
                    };
                }
                else //Send Generic error details
                {
                    // When Status is false but no ErrorDetails are present, the fixed code 2100 is
                    // classified in place of a reported one.
                    failureCode = new Utilities.FailureCodeDetails
                    {
                        FailureCode = 2100,
                        ErrorDetails = "Generic Error"
                    };
                }
            }

            // When enabled, a nonzero body FailureCode replaces any code taken from the header,
            // because it is assigned later. For example, header Status false with ErrorNumber 5
            // and body FailureCode 7 classifies 7.
            if (checkForFailureCode)
            {
                //Check the failure code in MessageHeader - Message
                if (request.MessageHeader.Message.ContainsKey(ECDMRequestMessage.FailureCode.ToString()))
                {
                    // A FailureCode of zero, or a numeric string such as "0", counts as success
                    // and leaves isMsgSuccessful and failureCode as they were.
                    if (Convert.ToInt64(request.MessageHeader.Message[ECDMRequestMessage.FailureCode.ToString()]) != 0)
                    {
                        isMsgSuccessful = false;
                        string errorCode = request.MessageHeader.Message[ECDMRequestMessage.FailureCode.ToString()].ToString();
                        Logger.Debug("Failure Code:" + errorCode);
                        // A nonzero code requires a Description entry in the body too; without one
                        // the lookup throws KeyNotFoundException out of this method.
                        failureCode = new Utilities.FailureCodeDetails()
                        {
                            Status = true,
                            FailureCode = Convert.ToInt32(errorCode),
                            ErrorDetails = request.MessageHeader.Message[ECDMRequestMessage.Description.ToString()].ToString()
                        };
                    }
                }
            }

            if (failureCode != null)
            {
                errorCategory = GetErrorCategory(failureCode.FailureCode);
                // StopMigration shows the error page and sends MigrationApi's stop response
                // through the workflow engine. The UI error message below is not sent for this
                // category.
                if (errorCategory == ECDMErrorCategory.StopMigration) //Terminal Error - redirect to Errorpage
                {
                    DiagnosticsScanManager.RedirectToErrorPage();
                    //Send stop message to device
                    BaseModel messageToPeerDevice = MigrationApi.GenerateStopResponeToCDM();
                    WorkflowEngineManager.SendResponse(messageToPeerDevice);
                    isMsgSuccessful = false;
                }
                // Warning overrides every earlier false, so even a header Status of false yields
                // true when its code is classified as a warning.
                if (errorCategory == ECDMErrorCategory.Warning) //Warning - continue the migration
                {
                    isMsgSuccessful = true;
                }
                // ModalError marks the shared compatibility stage as failed before the UI is told
                // below.
                if (errorCategory == ECDMErrorCategory.ModalError) //Compatability error
                {
                    DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails.IsCompatabiltyStageCompleted =
                                                                        ECDMCompatibilityStatus.CompatibilityFailed;
                    isMsgSuccessful = false;
                }
            }

            // errorCategory changes only inside the failureCode block above, so failureCode is
            // non-null whenever this branch runs. InlineError keeps the result false and informs
            // only the UI; no stop is sent.
            if (errorCategory == ECDMErrorCategory.ModalError || errorCategory == ECDMErrorCategory.InlineError)
            {
                Logger.Debug("Send Error Details to UI");
                SendErrorDetailsToUI(failureCode);
            }

            return isMsgSuccessful;
        }

        /// <summary>
        /// Handles the CDM based command specific exceptions
        /// </summary>
        public void HandleCDMException()
        {
            // Reports the same fixed code 2100 as the missing-ErrorDetails path, so it is
            // classified and shown like any reported failure.
            Utilities.FailureCodeDetails failureCode = new Utilities.FailureCodeDetails
            {
                FailureCode = 2100,
                ErrorDetails = "Generic Error"
            };

            SendErrorDetailsToUI(failureCode);
        }

        /// <summary>
        /// This method will generate error response message and send back to UI
        /// </summary>
        public void SendErrorDetailsToUI(Utilities.FailureCodeDetails failureCodeDetails)
        {
            try
            {
                // The category is recomputed from the code rather than passed in, so callers
                // supply only the code and text.
                ECDMErrorCategory errorCategory = GetErrorCategory(failureCodeDetails.FailureCode);
                // Only ModalError is reported as unrecoverable. InlineError, Warning and
                // StopMigration all go out with Recoverable true.
                bool isErrorRecoverable = errorCategory == ECDMErrorCategory.ModalError ? false : true;

                // The header Status of this message is always false, whatever the category, and
                // the details travel in the body.
                BaseModel messageToUI = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        Source = ClientSource.Core,
                        Target = ClientSource.UI,
                        AckRequired = true,
                        MessageType = MessageType.FireAndForget,
                        Version = "1.0.0"
                    },
                    MessageHeader = new MessageHeader()
                    {
                        MessageID = Utilities.CommandTable.MigrationEventUIHandler.MessageID,
                        Command = Utilities.CommandTable.MigrationEventUIHandler.Command,
                        Status = false,
                        Message = new Dictionary<string, object>()
                    }
                };

                messageToUI.MessageHeader.Message[ECDMRequestMessage.FailureCode.ToString()] = failureCodeDetails.FailureCode;
                messageToUI.MessageHeader.Message[ECDMRequestMessage.Description.ToString()] = failureCodeDetails.ErrorDetails;
                messageToUI.MessageHeader.Message[ECDMRequestMessage.SourcePCModel.ToString()] = DiagnosticsScanManager.ScanningInfo.MigrationData.SourcePCModel;
                // The category enum value is stored under the MessageId key, so the UI receives
                // the category there rather than a message identifier.
                messageToUI.MessageHeader.Message[EErrorDetails.MessageId.ToString()] = errorCategory;
                messageToUI.MessageHeader.Message[ECDMRequestMessage.Recoverable.ToString()] = isErrorRecoverable;

                WorkflowEngineManager.SendResponse(messageToUI);
            }
            catch (Exception ex)
            {
                // Any failure, such as null shared migration data, is logged and swallowed, so
                // callers cannot tell whether the UI was informed.
                Logger.Error("Failed to send error details to UI." + ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Send the response to UI saying that job status has not been updated from CDM.
        /// </summary>
        public void SendTimeoutMessageToUI()
        {
            Logger.Error("Send Error message to UI after Timeout Expired");
            // Passed to the message tracker as a callback. It reports the fixed code 2100 through
            // the normal UI error path.
            SendErrorDetailsToUI(new Utilities.FailureCodeDetails()
            {
                ErrorDetails = "Generic Error",
                FailureCode = 2100,
                Status = false
            });
        }

        /// <summary>
        /// This method will send the message to CDM to get the job status.
        /// </summary>
        public void SendJobStatusMessageForCDM()
        {
            try
            {
                Logger.Info("Sending message to CDM to get the current job status");

                //Create the message payload
                BaseModel jobStatusMessageForCDM = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        AckRequired = true,
                        MessageType = MessageType.FireAndForget,
                        Target = ClientSource.CDM,
                        Source = ClientSource.Core,
                        Version = "1.0.0"
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = "Get",
                        MessageID = "CDMJobStatus",
                        Status = true,
                        Message = new Dictionary<string, object>()
                    }
                };
                // The JobID comes from the CDM client's job information. The tracker entry is
                // registered under JobStatusForCDM with the value 60 before the request is sent.
                // An exception at any point is logged, and the send is skipped if it was not yet
                // reached.
                jobStatusMessageForCDM.MessageHeader.Message.Add("JobID", DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation.GetJobID(ClientSource.CDM));

                //Register the message sent to CDM with the message tracker
                MessageTracker.Register(MessageTrackerTimeOutKey.JobStatusForCDM, SendTimeoutMessageToUI, 60);

                //Send the response to CDM
                WorkflowEngineManager.SendResponse(jobStatusMessageForCDM);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while Sending CDM  job status message: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps a failure code to its category. Codes not defined in MigrationFailureCodes are
        /// replaced with 9999 before the switch, and any value matching no case keeps the Warning
        /// default. For example, a defined code outside every listed case lets the migration
        /// continue as a warning.
        /// </summary>
        private ECDMErrorCategory GetErrorCategory(int failureCode)
        {
            var enumFailureCode = typeof(MigrationFailureCodes).IsEnumDefined(failureCode) ? failureCode : 9999;
            ECDMErrorCategory errorCategory = ECDMErrorCategory.Warning;
            switch ((MigrationFailureCodes)enumFailureCode)
            {
                // Every code in this group becomes a modal, unrecoverable UI error and, through
                // ProcessErrorDetails, marks compatibility as failed.
                case MigrationFailureCodes.DefaultError:
                case MigrationFailureCodes.Migration_Stopped_On_Old_Pc:
                case MigrationFailureCodes.Unable_To_Bind_Network_Interface:
                case MigrationFailureCodes.Discovery_Port_In_Use:
                case MigrationFailureCodes.Default_Catch_For_Unexpected_Errors:
                case MigrationFailureCodes.Could_Not_Fetch_Locale_Information:
                case MigrationFailureCodes.Firewall_Inbound_Connections_have_been_blocked:
                case MigrationFailureCodes.Connection_To_Peer_Device_Lost:
                case MigrationFailureCodes.Pairing_Canceled:
                case MigrationFailureCodes.Could_Not_Close_Applications:
                case MigrationFailureCodes.Unable_To_Fetch_User_Settings_Information:
                case MigrationFailureCodes.Fetching_Migration_Information_Failed:
                case MigrationFailureCodes.Drive_Mapping_Failed:
                case MigrationFailureCodes.Unable_To_Gather_Information_From_OldPC:
                case MigrationFailureCodes.Unable_To_Fetch_Recalculate_Space_Information:
                case MigrationFailureCodes.Attempt_To_Use_Unsigned_rcloneexe:
                case MigrationFailureCodes.Attempt_To_use_unsigned_Everything_Utility:
                case MigrationFailureCodes.Attempt_To_Use_Unsignedexe:
                case MigrationFailureCodes.Attempt_To_Use_File_With_Invalidhash:
                case MigrationFailureCodes.Failed_To_Create_Remote_Configuration:
                case MigrationFailureCodes.Start_FileChannelServer_Failed:
                case MigrationFailureCodes.Unknown_Error_Occurred:
                case MigrationFailureCodes.File_Doesnt_Exist:
                case MigrationFailureCodes.Failed_To_Initialize_The_LocalDB:
                case MigrationFailureCodes.Version_Table_Of_LocalDB_Is_Corrupted:
                case MigrationFailureCodes.Failed_To_Add_Entry_In_MigrationStatus_Table:
                case MigrationFailureCodes.Failed_To_Audit_MigrationStatus_For_MigrationId:
                case MigrationFailureCodes.Failed_To_Update_MigrationStatus_For_MigrationId:
                case MigrationFailureCodes.System_Specific_key_Changed:
                    errorCategory = ECDMErrorCategory.ModalError;
                    break;
                // Inline errors reach the UI as recoverable and trigger no stop message and no
                // compatibility change.
                case MigrationFailureCodes.Unable_To_Fetch_FolderTreeDetails:
                case MigrationFailureCodes.Access_Deined_Error:
                case MigrationFailureCodes.Unable_To_Gather_Folder_Contents:
                    errorCategory = ECDMErrorCategory.InlineError;
                    break;
                // Listed explicitly, though Warning is already the starting value.
                case MigrationFailureCodes.Failed_To_Fetch_User_Accounts:
                case MigrationFailureCodes.Unable_To_Calculate_Estimated_Transfer_Time:
                    errorCategory = ECDMErrorCategory.Warning;
                    break;
                // Only Undefined leads to the stop path in ProcessErrorDetails.
                case MigrationFailureCodes.Undefined:
                    errorCategory = ECDMErrorCategory.StopMigration;
                    break;
            }
            return errorCategory;
        }
    }
}
