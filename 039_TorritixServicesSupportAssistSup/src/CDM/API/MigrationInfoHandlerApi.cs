/*
 * Builds the request and response messages that pass between the data manager process and the base
 * UI during migration setup. Every message carries Source CDMUI and MessageType PUT. Those bound
 * for the data manager ask for an acknowledgement; most bound for the UI do not. Several builders
 * read Component and IsNewPCForDataMigration from the shared
 * DiagnosticsScanManager.ScanningInfo.MigrationData, and the UI-bound builders copy payload
 * entries out of the incoming request. Every method catches any exception, logs it and returns
 * null, so a missing key, null request or null shared data yields null, and callers must check for
 * null before sending.
 */
using System;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API
{
    #region Doxygen comments
    /// @file "MigrationInfoHandlerApi.cs"
    #endregion "Doxygen comments"
    /// <summary>
    /// This class is the request/response implimentaion class between CDM and UI
    /// </summary>
    public class MigrationInfoHandlerApi : BaseHandlerApi, IMigrationInfoHandlerApi
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationInfoHandlerApi));

        /// <summary>
        /// Opens the migration exchange with the data manager. It is the only builder here that
        /// writes to the shared scan state.
        /// </summary>
        public BaseModel GetMigrationInfoInitMessage()
        {
            try
            {
                // Marks the compatibility stage as in progress before the message is built, so the
                // flag stays set even if construction later fails.
                DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails.IsCompatabiltyStageCompleted = ECDMCompatibilityStatus.Progress;
                BaseModel migrationInfoMessage = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        Source = ClientSource.CDMUI,
                        Target = ClientSource.DELLDATAMANAGER,
                        AckRequired = true,
                        MessageType = MessageType.PUT
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = CommandTable.MigrationInfoInitHandler.Command,
                        MessageID = CommandTable.MigrationInfoInitHandler.MessageID,
                        Status = true,
                        Message = new Dictionary<string, object>()
                    }
                };

                // Enum names form the requested task list in the order UserAccounts, UserSettings,
                // DriveSpaceInfo, DriveMapping. These are the same names
                // GetMigrationInfoDetailsToUIMessage reads as keys from its request.
                List<string> MigrationTaskSelectionList = new List<string>();
                MigrationTaskSelectionList.Add(ECDMMigrationDetails.UserAccounts.ToString());
                MigrationTaskSelectionList.Add(ECDMMigrationDetails.UserSettings.ToString());
                MigrationTaskSelectionList.Add(ECDMMigrationDetails.DriveSpaceInfo.ToString());
                MigrationTaskSelectionList.Add(ECDMMigrationDetails.DriveMapping.ToString());

                // Component goes as its name string and NewPC as a boxed bool. SendPairingMessage
                // does the reverse, sending Component as the enum value and NewPC as a string.
                migrationInfoMessage.MessageHeader.Message.Add(ECDMRequestMessage.Component.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.Component.ToString());
                migrationInfoMessage.MessageHeader.Message.Add(ECDMRequestMessage.NewPC.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.IsNewPCForDataMigration);
                migrationInfoMessage.MessageHeader.Message.Add(ECDMRequestMessage.Details.ToString(), MigrationTaskSelectionList);
                Logger.Info("Sucessfully constructed migrationinfo init  message");
                return migrationInfoMessage;
            }
            catch (Exception exception)
            {
                Logger.Error("Failed to construct migrationinfo init message :" + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Forwards only the progress value from the data manager's request to the UI. Status is
        /// forced to true and no payload entries are copied.
        /// </summary>
        public BaseModel GetMigrationInfoStatusToUIMessage(BaseModel request)
        {
            try
            {
                BaseModel messageToNotifyUI = new BaseModel();
                messageToNotifyUI.MetaData = new MetaData()
                {
                    Source = ClientSource.CDMUI,
                    Target = ClientSource.BASEUI,
                    AckRequired = false,
                    MessageType = MessageType.PUT
                };
                messageToNotifyUI.MessageHeader = new MessageHeader()
                {
                    Command = CommandTable.MigrationInfoUIStatusHandler.Command,
                    MessageID = CommandTable.MigrationInfoUIStatusHandler.MessageID,
                    Progress = request.MessageHeader.Progress,
                    Status = true,
                };
                Logger.Info("Sucessfully constructed migrationinfo initstatus  message.");
                return messageToNotifyUI;
            }
            catch (Exception exception)
            {
                Logger.Error("Failed to construct migrationinfo initstatus  message :" + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Relays migration details to the UI, keeping the request's Status and ErrorDetails so
        /// that a failure reported by the data manager reaches the UI unchanged.
        /// </summary>
        public BaseModel GetMigrationInfoDetailsToUIMessage(BaseModel request)
        {
            try
            {
                // Despite its variable name, this message targets the base UI.
                BaseModel messageToNotifyCDM = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        Source = ClientSource.CDMUI,
                        Target = ClientSource.BASEUI,
                        AckRequired = false,
                        MessageType = MessageType.PUT
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = CommandTable.MigrationInfoUIDetailsHandler.Command,
                        MessageID = CommandTable.MigrationInfoUIDetailsHandler.MessageID,
                        Status = request.MessageHeader.Status,
                        ErrorDetails = request.MessageHeader.ErrorDetails,
                        Message = new Dictionary<string, object>()
                    }
                };

                // UserSettings and UserAccounts are optional and copied only when present.
                // DriveMapping and DriveSpaceInfo below are read with the indexer, so if either is
                // absent a KeyNotFoundException is thrown and the method returns null.
                if (request.MessageHeader.Message.ContainsKey(ECDMMigrationDetails.UserSettings.ToString()))
                {
                    messageToNotifyCDM.MessageHeader.Message[ECDMMigrationDetails.UserSettings.ToString()] = request.MessageHeader.Message[ECDMMigrationDetails.UserSettings.ToString()];
                }

                if (request.MessageHeader.Message.ContainsKey(ECDMMigrationDetails.UserAccounts.ToString()))
                {
                    messageToNotifyCDM.MessageHeader.Message[ECDMMigrationDetails.UserAccounts.ToString()] = request.MessageHeader.Message[ECDMMigrationDetails.UserAccounts.ToString()];
                }

                // Adds the logged-in user's picture as a Base64 string and the profile name, both
                // from shared migration data. A null LoggedUserInfoResults throws into the catch.
                Dictionary<string, string> loggedInUserInfo = new Dictionary<string, string>();
                string accountImage = SADataMigrationUtilities.ImageToBase64String(DiagnosticsScanManager.ScanningInfo.MigrationData.LoggedUserInfoResults.AccountPicture);
                loggedInUserInfo.Add(@"AccountPicture", accountImage);
                loggedInUserInfo.Add(@"ProfileName", DiagnosticsScanManager.ScanningInfo.MigrationData.LoggedUserInfoResults.ProfileName);

                messageToNotifyCDM.MessageHeader.Message.Add(ECDMRequestMessage.LoggedInUserInfo.ToString(), loggedInUserInfo);
                // These Add calls cannot collide, because the only keys written before them are
                // UserSettings, UserAccounts and LoggedInUserInfo.
                messageToNotifyCDM.MessageHeader.Message.Add(ECDMMigrationDetails.DriveMapping.ToString(), request.MessageHeader.Message[ECDMMigrationDetails.DriveMapping.ToString()]);
                messageToNotifyCDM.MessageHeader.Message.Add(ECDMMigrationDetails.DriveSpaceInfo.ToString(), request.MessageHeader.Message[ECDMMigrationDetails.DriveSpaceInfo.ToString()]);

                Logger.Info("Sucessfully constructed migrationinfo Details  message");
                return messageToNotifyCDM;
            }
            catch (Exception exception)
            {
                Logger.Error("Failed to construct migrationinfo Details  message:" + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Answers a folder-tree request to the UI. Status is true whether or not the data manager
        /// supplied a tree.
        /// </summary>
        public BaseModel GetFolderTreeDetailsResponseToUIMessage(BaseModel request)
        {
            try
            {
                BaseModel messageToNotifyUI = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        Source = ClientSource.CDMUI,
                        Target = ClientSource.BASEUI,
                        AckRequired = false,
                        MessageType = MessageType.PUT
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = CommandTable.FolderTreeDetailsResponse.Command,
                        MessageID = CommandTable.FolderTreeDetailsResponse.MessageID,
                        Message = new Dictionary<string, object>(),
                        Status = true,
                    }
                };

                // When the request carries FolderTreeInfo, its value is passed through untouched,
                // whatever its type.
                if (request.MessageHeader.Message.ContainsKey(ECDMRequestMessage.FolderTreeInfo.ToString()))
                {
                    //FolderTreeInfo is folder tree information
                    messageToNotifyUI.MessageHeader.Message.Add(ECDMRequestMessage.FolderTreeInfo.ToString(), request.MessageHeader.Message[ECDMRequestMessage.FolderTreeInfo.ToString()]);
                }
                //Send Directory node always in the folder display
                else
                {
                    // The fallback is a list holding only the FolderDetails enum name as a string,
                    // so FolderTreeInfo is never absent from this response.
                    messageToNotifyUI.MessageHeader.Message.Add(ECDMRequestMessage.FolderTreeInfo.ToString(), new List<string>() { ECDMRequestMessage.FolderDetails.ToString() });
                }

                Logger.Info("Sucessfully constructed migrationinfo FolderTreeDetailsResponse  message");
                return messageToNotifyUI;
            }
            catch (Exception exception)
            {
                Logger.Error("Failed to construct migrationinfo FolderTreeDetailsResponse  message :" + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds the failure form of the folder-tree response. It uses the same command and
        /// message ID as the success form, so the UI can tell them apart only by Status false and
        /// the error entries.
        /// </summary>
        public BaseModel GetFolderTreeDetailsErrorResponseToUIMessage(string errorNumber, string Description)
        {
            try
            {
                BaseModel messageToNotifyUI = new BaseModel();
                messageToNotifyUI.MetaData = new MetaData()
                {
                    Source = ClientSource.CDMUI,
                    Target = ClientSource.BASEUI,
                    AckRequired = false,
                    MessageType = MessageType.PUT
                };
                messageToNotifyUI.MessageHeader = new MessageHeader()
                {
                    Command = CommandTable.FolderTreeDetailsResponse.Command,
                    MessageID = CommandTable.FolderTreeDetailsResponse.MessageID,
                    Message = new Dictionary<string, object>(),
                    Status = false
                };
                // Indexer assignments on a fresh dictionary. ErrorCategory is stored as the
                // InvalidSource enum value itself, not its name, while the two strings are stored
                // as given, null included.
                messageToNotifyUI.MessageHeader.Message[ECDMRequestMessage.FailureCode.ToString()] = errorNumber;
                messageToNotifyUI.MessageHeader.Message[ECDMRequestMessage.Description.ToString()] = Description;
                messageToNotifyUI.MessageHeader.Message[EErrorDetails.ErrorCategory.ToString()] = ECDMErrorCategory.InvalidSource;
                Logger.Info("Sucessfully constructed MigrationInfoUI FolderTreeDetailsResponse for error message .");
                return messageToNotifyUI;
            }
            catch (Exception exception)
            {
                Logger.Error("Failed to construct MigrationInfoUI FolderTreeDetailsResponse  message :" + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns recalculated drive space and mapping to the UI. Unlike the other UI-bound
        /// builders here, it asks for an acknowledgement.
        /// </summary>
        public BaseModel GetRecalculateSpaceInformationResponseToUi(BaseModel request)
        {
            try
            {
                BaseModel messageToNotifyUI = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        Source = ClientSource.CDMUI,
                        Target = ClientSource.BASEUI,
                        AckRequired = true,
                        MessageType = MessageType.PUT,
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Status = true,
                        Command = CommandTable.MigrationInfoRecalculateSpaceInformationResponse.Command,
                        MessageID = CommandTable.MigrationInfoRecalculateSpaceInformationResponse.MessageID,
                        Message = new Dictionary<string, object>()
                    }
                };
                // ErrorDetails is copied only when present, so a null in the request leaves
                // whatever the new header already holds.
                if (request.MessageHeader.ErrorDetails != null)
                {
                    messageToNotifyUI.MessageHeader.ErrorDetails = request.MessageHeader.ErrorDetails;
                }
                // Both keys are required. A missing one throws and the method returns null, so a
                // partial result is never built.
                messageToNotifyUI.MessageHeader.Message.Add(ECDMMigrationDetails.DriveSpaceInfo.ToString(), request.MessageHeader.Message[ECDMMigrationDetails.DriveSpaceInfo.ToString()]);
                messageToNotifyUI.MessageHeader.Message.Add(ECDMMigrationDetails.DriveMapping.ToString(), request.MessageHeader.Message[ECDMMigrationDetails.DriveMapping.ToString()]);
                Logger.Info("Sucessfully constructed MigrationInfo RecalculateSpaceInformationResponse message.");
                return messageToNotifyUI;
            }
            catch (Exception exception)
            {
                Logger.Error("Failed to construct MigrationInfo RecalculateSpaceInformationResponse  message :" + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends the drive mapping from the UI to the data manager, tagged with the current
        /// component and new-PC flag from shared migration data.
        /// </summary>
        public BaseModel SetDriveMappingMessage(BaseModel request)
        {
            try
            {
                BaseModel messageToNotifyCDM = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        Source = ClientSource.CDMUI,
                        Target = ClientSource.DELLDATAMANAGER,
                        AckRequired = true,
                        MessageType = MessageType.PUT
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Status = true,
                        Command = CommandTable.MigrationInfoSetDriveMapping.Command,
                        MessageID = CommandTable.MigrationInfoSetDriveMapping.MessageID,
                        Message = new Dictionary<string, object>()
                    }
                };
                messageToNotifyCDM.MessageHeader.Message.Add(ECDMRequestMessage.Component.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.Component.ToString());
                messageToNotifyCDM.MessageHeader.Message.Add(ECDMRequestMessage.NewPC.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.IsNewPCForDataMigration);
                // The request must contain DriveMapping; otherwise the indexer throws and null is
                // returned.
                messageToNotifyCDM.MessageHeader.Message.Add(ECDMMigrationDetails.DriveMapping.ToString(), request.MessageHeader.Message[ECDMMigrationDetails.DriveMapping.ToString()]);
                Logger.Info("Sucessfully constructed MigrationInfo SetDriveMapping message.");
                return messageToNotifyCDM;
            }
            catch(Exception exception)
            {
                Logger.Error("Failed to construct MigrationInfo SetDriveMapping message:" + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Forwards a recalculation request to the data manager with the component and new-PC flag
        /// added.
        /// </summary>
        public BaseModel GetRecalculateSpaceInfoMessageToCDM(BaseModel request)
        {
            try
            {
                BaseModel messageToNotifyCDM = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        Source = ClientSource.CDMUI,
                        Target = ClientSource.DELLDATAMANAGER,
                        AckRequired = true,
                        MessageType = MessageType.PUT,
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Status = true,
                        Command = CommandTable.MigrationInfoRecalculateSpaceInformation.Command,
                        MessageID = CommandTable.MigrationInfoRecalculateSpaceInformation.MessageID,
                        Message = new Dictionary<string, object>()
                    }
                };
                // The request's own dictionary replaces the fresh one, so the next two Add calls
                // also change the caller's request. If that dictionary already holds Component or
                // NewPC, Add throws ArgumentException and the method returns null.
                messageToNotifyCDM.MessageHeader.Message = request.MessageHeader.Message;
                messageToNotifyCDM.MessageHeader.Message.Add(ECDMRequestMessage.Component.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.Component.ToString());
                messageToNotifyCDM.MessageHeader.Message.Add(ECDMRequestMessage.NewPC.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.IsNewPCForDataMigration);
                return messageToNotifyCDM;
            }
            catch (Exception exception)
            {
                Logger.Error("Failed to construct MigrationInfo RecalculateSpaceInformation message:" + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Asks the data manager for the folder tree below the root directory taken from the
        /// request. Unlike the other builders, this one leaves Status unset.
        /// </summary>
        public BaseModel GetFolderTreeDetailMessageToCDM(BaseModel request)
        {
            try
            {
                BaseModel messageToNotifyCDM = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        Source = ClientSource.CDMUI,
                        Target = ClientSource.DELLDATAMANAGER,
                        AckRequired = true,
                        MessageType = MessageType.PUT
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = CommandTable.MigrationInfoFolderTreeDetails.Command,
                        MessageID = CommandTable.MigrationInfoFolderTreeDetails.MessageID,
                        Message = new Dictionary<string, object>()
                    }
                };
                messageToNotifyCDM.MessageHeader.Message.Add(ECDMRequestMessage.Component.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.Component.ToString());
                messageToNotifyCDM.MessageHeader.Message.Add(ECDMRequestMessage.NewPC.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.IsNewPCForDataMigration);
                // RootDirectory is required, and its value passes through in whatever form the
                // request carried it.
                messageToNotifyCDM.MessageHeader.Message.Add(ECDMRequestMessage.RootDirectory.ToString(), request.MessageHeader.Message[ECDMRequestMessage.RootDirectory.ToString()]);
                return messageToNotifyCDM;
            }
            catch (Exception exception)
            {
                Logger.Error("Failed to construct MigrationInfo FolderTreeDetails message:" + exception.Message);
                return null;
            }
        }
    }
}
