/*
 * Builds the outgoing messages for a data migration flow. Most public methods take an incoming
 * BaseModel, copy chosen keys from its message dictionary into a new BaseModel with fixed metadata
 * and a command taken from CommandTable, and return it. If any step throws, the method logs the
 * error and returns null. Messages aimed at ECDM also carry the migration component and a NewPC
 * flag of true, while the other messages target Core. Calls share state through
 * diagManager.ScanningInfo.MigrationData: the start message stores the chosen category that the
 * start acknowledgement reads later, and the summary report stores summaries that the detailed
 * report reads back. DataAccess saves per-migration counts, which the history dashboard reads
 * back.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DomainModel.CDM.MigrationReportSummary;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;

using CDMModel = Torritix.Services.SupportAssist.DomainModel.CDM;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities.CDM.DriveDetails;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// This class contains implementation for Migration Handler interaction point
    /// </summary>
    public class MigrationHandlerApi : BaseHandlerApi, IMigrationHandlerApi
    {
        // Logger object to handle logging for this class
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(MigrationHandlerApi), "");
        #region Public Members
        /// <summary>
        ///  Diagnostics manager object to access diagnostic functionalities
        /// </summary>
        [Dependency]
        public IDiagnosticsManager diagManager { get; set; }

        /// <summary>
        /// Injected store. GenerateReportResponseToUI writes settings and common-file counts
        /// through it, keyed by migration id, and GenerateHistoryDashboard reads migration records
        /// and those counts back through it.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }
        #endregion Public Members

        /// <summary>
        /// Hours, minutes and seconds, each padded to at least two digits. The live report and the
        /// history dashboard both use it, so elapsed time looks the same in both.
        /// </summary>
        private const string timeElapsedFormat = "{0:D2}:{1:D2}:{2:D2}";
        /// <summary>
        /// Converts the migration report response from CDM to the format expected by UI(From Core to UI)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public BaseModel GenerateReportResponseToUI(BaseModel request)
        {
            // A missing dictionary key, a failed cast or a failed parse below is caught at the
            // end, and the caller gets null. Work already done before the failure is not undone,
            // such as the summaries stored on diagManager or rows saved through DataAccess.
            try
            {
                // The response status is copied from the request, so a failed migration report
                // stays marked as failed. The message dictionary starts empty and is filled key by
                // key below.
                BaseModel response = new BaseModel
                {
                    MetaData = new MetaData { Source = ClientSource.CMD, Target = ClientSource.Core, AckRequired = false, MessageType = MessageType.RESPONSE },
                    MessageHeader = new MessageHeader
                    {
                        Command = CommandTable.MigrationReportResponse.Command,
                        MessageID = CommandTable.MigrationReportResponse.MessageID,
                        Status = request.MessageHeader.Status,
                        Message = new Dictionary<string, object> { }
                    }
                };

                // RebootRequired is always copied, so the request must contain this key. If it is
                // missing, the indexer throws and the whole method returns null.
                response.MessageHeader.Message[ECDMRequestMessage.RebootRequired.ToString()] = request.MessageHeader.Message[ECDMRequestMessage.RebootRequired.ToString()];

                // Convert.ToBoolean accepts a bool or the strings "true"/"false". The reason key
                // and value are copied only when it is true, so a response without a reboot has no
                // reason entries at all.
                if (Convert.ToBoolean(request.MessageHeader.Message[ECDMRequestMessage.RebootRequired.ToString()]))
                {
                    // When a reboot is required, the request must carry both reason entries, or
                    // the lookup throws and the method returns null.
                    response.MessageHeader.Message[ECDMRequestMessage.ReasonForRebootKey.ToString()] = request.MessageHeader.Message[ECDMRequestMessage.ReasonForRebootKey.ToString()];
                    response.MessageHeader.Message[ECDMRequestMessage.ReasonForRebootValue.ToString()] = request.MessageHeader.Message[ECDMRequestMessage.ReasonForRebootValue.ToString()];
                }

                // Uses the default convertToLocalTime of true, so the incoming timestamp is moved
                // to local time before formatting. The raw MigrationOccured value is not
                // forwarded; only its date and time parts are.
                string[] dataTime = SplitDateAndTime(request.MessageHeader.Message[ECDMRequestMessage.MigrationOccured.ToString()].ToString());
                // Index 0 holds the formatted date and index 1 the formatted time, in the order
                // SplitDateAndTime returns them.
                response.MessageHeader.Message[ECDMRequestMessage.MigrationOccuredDate.ToString()] = dataTime[0];
                response.MessageHeader.Message[ECDMRequestMessage.MigrationOccuredTime.ToString()] = dataTime[1];

                // Forwarded unchanged; the history dashboard fills this same key from the stored
                // SourcePC instead.
                response.MessageHeader.Message[ECDMRequestMessage.MigratedFrom.ToString()] = request.MessageHeader.Message[ECDMRequestMessage.MigratedFrom.ToString()];

                // The incoming value is in seconds and converted with Convert.ToInt32, so it must
                // fit in an int or this throws and the method returns null. Example: 3723 gives
                // 1 h 2 min 3 s.
                TimeSpan ts = TimeSpan.FromSeconds(Convert.ToInt32(request.MessageHeader.Message[ECDMRequestMessage.TimeElapsedInSeconds.ToString()]));
                // Hours come from TotalHours cast to int, so they can go past 24 rather than
                // wrapping into days. Example: 90000 s gives "25:00:00". D2 pads to two digits
                // but never truncates, so 100 hours prints as "100:00:00".
                string timeElapsed = string.Format(timeElapsedFormat, (int)ts.TotalHours, ts.Minutes, ts.Seconds);
                // The raw seconds value is not forwarded; the UI gets only this formatted string.
                response.MessageHeader.Message[ECDMRequestMessage.TimeElapsed.ToString()] = timeElapsed;

                // Each value's ToString must yield JSON text for these objects. A JSON null gives
                // a null object here, which the null checks below then skip.
                CDMModel.MigrationReportSummary.UserSettings userSettings = JsonConvert.DeserializeObject<CDMModel.MigrationReportSummary.UserSettings>(request.MessageHeader.Message[ECDMMigrationDetails.UserSettings.ToString()].ToString());
                CDMModel.MigrationReportSummary.CommonFolder commonFolder = JsonConvert.DeserializeObject<CDMModel.MigrationReportSummary.CommonFolder>(request.MessageHeader.Message[ECDMRequestMessage.CommonFiles.ToString()].ToString());
                // Stored so that GenerateDetailedReportResponseToUI can put these summaries into
                // its SummaryData. If this method has not run first, that later response carries
                // whatever was stored before, possibly null.
                diagManager.ScanningInfo.MigrationData.ReportUserSettingsSummary = userSettings;
                diagManager.ScanningInfo.MigrationData.ReportCommonFolderSummary = commonFolder;

                // The response carries the deserialized objects, not the incoming JSON strings.
                response.MessageHeader.Message[ECDMMigrationDetails.UserSettings.ToString()] = userSettings;
                response.MessageHeader.Message[ECDMRequestMessage.CommonFolder.ToString()] = commonFolder;
                
                // Settings counts are persisted only when a summary was present. This is what
                // GenerateHistoryDashboard later reads by migration id.
                if (userSettings != null)
                {
                    // The migration id comes from DiagnosticsScanManager.ScanningInfo, not from
                    // the request. Convert.ToInt32 throws OverflowException for counts above
                    // int.MaxValue, which ends the method with null after the summaries were
                    // already stored.
                    var dataMigrationSettings = new CDMModel.DataMigrationSettings
                    {
                        DataMigrationId = DiagnosticsScanManager.ScanningInfo.MigrationData.MigrationId,
                        SuccessSettingsCount = Convert.ToInt32(userSettings.SuccessSettingsCount),
                        SkippedSettingsCount = Convert.ToInt32(userSettings.SkippedSettingsCount),
                        DataTransferredInBytes=userSettings.DataTransferredInBytes
                       
                    };
                    // A row is written every time a report arrives with settings data, so the same
                    // migration id can be saved more than once.
                    DataAccess.SaveDataMigrationSettings(dataMigrationSettings);
                }

                // Common-file counts are handled the same way as the settings, on their own null
                // check, so one can be saved without the other.
                if (commonFolder != null)
                {
                    // Three counts go through Convert.ToInt32 and can overflow just like the
                    // settings counts. The byte total is copied as is.
                    var dataMigrationCommonFiles = new CDMModel.DataMigrationCommonFiles
                    {
                        DataMigrationId = DiagnosticsScanManager.ScanningInfo.MigrationData.MigrationId,
                        SuccessFileCount = Convert.ToInt32(commonFolder.SuccessFileCount),
                        SkippedFileCount = Convert.ToInt32(commonFolder.SkippedFileCount),
                        DataTransferredInBytes= commonFolder.DataTransferredInBytes,
                        FileBackedUpOrReplacedCount =Convert.ToInt32(commonFolder.FileBackedUpOrReplacedCount)
                    };
                    // If this save throws, the settings row from the block above has already been
                    // written and the caller still gets null.
                    DataAccess.SaveDataMigrationCommonFiles(dataMigrationCommonFiles);
                }


                // Reached only when every lookup, parse and save above succeeded.
                Logger.Info("Sucessfully construct Migration ReportResponse message.");
                return response;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace.
                Logger.Error("Failed to  construct Migration ReportResponse message :" + ex.Message);
                // Callers must handle null as the failure result; no partial response is returned.
                return null;
            }
        }
        /// <summary>
        /// Converts the acknowledgement message from CDM for  status message to the format expected by UI(From Core to UI)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public BaseModel GenerateStatusResponseToUI(BaseModel request)
        {
            // Any missing key below is caught and turns into a null result.
            try
            {
                // Built step by step rather than with a single initializer; the result has the
                // same shape as the other Core-bound responses.
                BaseModel responseModel = new DomainModel.BaseModel();
                responseModel.MetaData = new MetaData
                {
                    Source = ClientSource.CMD,
                    Target = ClientSource.Core,
                    AckRequired = false,
                    MessageType = MessageType.RESPONSE
                };
                responseModel.MessageHeader = new MessageHeader
                {
                    Command = CommandTable.MigrationStatus.Command,
                    MessageID = CommandTable.MigrationStatus.MessageID,
                    Status = request.MessageHeader.Status,
                    Message = new Dictionary<string, object>()
                };
                // Progress is carried on the header itself, not inside the message dictionary.
                responseModel.MessageHeader.Progress = request.MessageHeader.Progress;
                // The indexer read throws when the request lacks a key, so MigrationId and both
                // progress keys must all be present. Add would also throw on a repeated key, but
                // the dictionary starts empty.
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.MigrationId.ToString(), request.MessageHeader.Message[ECDMRequestMessage.MigrationId.ToString()]);
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.SettingMigrationProgress.ToString(), request.MessageHeader.Message[ECDMRequestMessage.SettingMigrationProgress.ToString()]);
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.CommonFileProgress.ToString(), request.MessageHeader.Message[ECDMRequestMessage.CommonFileProgress.ToString()]);

                return responseModel;
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to  construct Migration status message to UI:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Generates the migration start message to be sent to CDM (From Core to CDM)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public BaseModel GetMigrationStartMessage(BaseModel request)
        {
            try
            {
                // AckRequired is true because this message goes to ECDM. The empty dictionary set
                // here is replaced below by the request's own dictionary.
                BaseModel responseModel = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        Source = ClientSource.CMD,
                        Target = ClientSource.ECDM,
                        AckRequired = true,
                        MessageType = MessageType.RESPONSE
                    },
                    MessageHeader = new MessageHeader
                    {
                        Command = CommandTable.MigrationStartHandler.Command,
                        MessageID = CommandTable.MigrationStartHandler.MessageID,
                        Message = new Dictionary<string, object>()
                    }
                };

                // Worked out before the message is reused. GetSelectedCategoryForMigration
                // deserializes the UserSettings and CommonFolder entries of the request, so both
                // must be present, and GenerateMessageForStartAckToUi reads the stored value
                // later.
                diagManager.ScanningInfo.MigrationData.CurrentCategoryForMigration = GetSelectedCategoryForMigration(request);
                // This assigns the request's own dictionary rather than a copy, so the Adds below
                // also change the request. Add throws if the request already holds a Component or
                // NewPC key, and the method then returns null.
                responseModel.MessageHeader.Message = request.MessageHeader.Message;
                // The component comes from the shared scan state, not from the request.
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.Component.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.Component);
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.NewPC.ToString(), true);

                return responseModel;
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to  construct Migration start message to CDM:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Converts a request message to get the migration summary and details
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public BaseModel GetRequestMessageForSummary(BaseModel request)
        {
            try
            {
                // Status is fixed to true because this is an outgoing request for the report, not
                // a relayed result.
                BaseModel responseModel = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        Source = ClientSource.CMD,
                        Target = ClientSource.ECDM,
                        AckRequired = true,
                        MessageType = MessageType.RESPONSE
                    },
                    MessageHeader = new MessageHeader
                    {
                        Status = true,
                        Command = CommandTable.MigrationReport.Command,
                        MessageID = CommandTable.MigrationReport.MessageID,
                        Message = new Dictionary<string, object>()
                    }
                };

                // The same component and NewPC pair is sent with every message to ECDM in this
                // class.
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.Component.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.Component);
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.NewPC.ToString(), true);
                // Only MigrationId is taken from the request, and it must be present or the method
                // returns null.
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.MigrationId.ToString(), request.MessageHeader.Message[ECDMRequestMessage.MigrationId.ToString()]);

                return responseModel;
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to  construct Migration Report message :" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Converts the acknowledgement message from CDM for  Detailed Report message to the format expected by UI(From Core to UI)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public BaseModel GenerateDetailedReportResponseToUI(BaseModel request)
        {
            try
            {
                // Unlike the summary response, this Core-bound message asks for an
                // acknowledgement.
                BaseModel response = new BaseModel
                {
                    MetaData = new MetaData { Source = ClientSource.CMD, Target = ClientSource.Core, AckRequired = true, MessageType = MessageType.RESPONSE },
                    MessageHeader = new MessageHeader
                    {
                        Command = CommandTable.MigrationDetailedReport.Command,
                        MessageID = CommandTable.MigrationDetailedReport.MessageID,
                        Status = request.MessageHeader.Status,
                        Message = new Dictionary<string, object> { }
                    }
                };

                // MigrationId must be present in the request; it is echoed back so the UI can
                // match the report to its migration.
                response.MessageHeader.Message[ECDMRequestMessage.MigrationId.ToString()] = request.MessageHeader.Message[ECDMRequestMessage.MigrationId.ToString()];
                // The summary is rebuilt from what GenerateReportResponseToUI stored, not from
                // this request. Either entry is null if that method has not stored it.
                Dictionary<string, object> summaryData = new Dictionary<string, object>();
                summaryData.Add(ECDMMigrationDetails.UserSettings.ToString(), diagManager.ScanningInfo.MigrationData.ReportUserSettingsSummary);
                summaryData.Add(ECDMRequestMessage.CommonFolder.ToString(), diagManager.ScanningInfo.MigrationData.ReportCommonFolderSummary);
                response.MessageHeader.Message[ECDMRequestMessage.SummaryData.ToString()] = summaryData;

                // When the request has no accounts entry, an empty list is sent instead, so the UI
                // always gets the UserAccounts key.
                if (request.MessageHeader.Message.ContainsKey(ECDMMigrationDetails.UserAccounts.ToString()))
                {
                    response.MessageHeader.Message[ECDMMigrationDetails.UserAccounts.ToString()] = request.MessageHeader.Message[ECDMMigrationDetails.UserAccounts.ToString()];

                }
                else
                {
                    response.MessageHeader.Message[ECDMMigrationDetails.UserAccounts.ToString()] = new List<string>();

                }
                // UserSettings follows the same rule: forwarded when present, otherwise replaced
                // by an empty list.
                if (request.MessageHeader.Message.ContainsKey(ECDMMigrationDetails.UserSettings.ToString()))
                {
                    response.MessageHeader.Message[ECDMMigrationDetails.UserSettings.ToString()] = request.MessageHeader.Message[ECDMMigrationDetails.UserSettings.ToString()];

                }
                else
                {
                    response.MessageHeader.Message[ECDMMigrationDetails.UserSettings.ToString()] = new List<string>();

                }
                // The folder tree entry is required. A JSON null yields a null list, and the
                // ForEach below then throws, so the method returns null.
                List<CDMModel.MigrationReportSummary.ReportFolderTreeDetails> reportFolderTreeDetailsList = JsonConvert.DeserializeObject<List<CDMModel.MigrationReportSummary.ReportFolderTreeDetails>>(request.MessageHeader.Message[ECDMRequestMessage.ReportFolderTreeDetails.ToString()].ToString());

                // Holds two parallel lists, skipped and backed-up, each with one entry per root
                // directory in the same order.
                CDMModel.ReportFolderTreeDetailsCoreToUI reportFolderTreeDetailsCoreToUI = new CDMModel.ReportFolderTreeDetailsCoreToUI();
                List<CDMModel.SkippedFilesDetails> skippedFilesDetailsList = new List<CDMModel.SkippedFilesDetails>();
                List<CDMModel.BackedUpFilesDetails> backedUpListFilesDetailsList = new List<CDMModel.BackedUpFilesDetails>();

                // Adds one skipped-files entry per folder tree, even when that tree has no skipped
                // files, in which case its list is empty and its size is 0.
                reportFolderTreeDetailsList.ForEach(folderTree =>
                {
                    CDMModel.SkippedFilesDetails skippedFilesDetails = new CDMModel.SkippedFilesDetails();
                    long rootDirSizeInBytesSkipped = 0;
                    skippedFilesDetails.RootDirectory = folderTree.RootDirectory;
                    var skippedFilesList = new List<CDMModel.SkippedFiles>();

                    // A null SkippedFiles list is treated as empty instead of throwing.
                    if (folderTree.SkippedFiles != null)
                    {
                        folderTree.SkippedFiles.ForEach(file =>
                        {
                            CDMModel.SkippedFiles skippedFiles = new CDMModel.SkippedFiles();

                            // An entry with no File value is taken to be a folder, and its Folder
                            // value becomes the path. IsFile tells the UI which case applies.
                            if (file.File == null)
                            {
                                skippedFiles.FullPath = file.Folder;
                                skippedFiles.IsFile = false;
                            }
                            else
                            {
                                skippedFiles.FullPath = file.File;
                                skippedFiles.IsFile = true;
                            }
                            // The display name is derived from the full path chosen above, so it
                            // depends on whether the entry was a file or a folder.
                            skippedFiles.DisplayName = DriveInformation.DirectoryInfo(skippedFiles.FullPath);
                            skippedFiles.Hidden = file.Hidden;
                            skippedFiles.Details = file.Details;
                            skippedFiles.FailureCode = file.FailureCode;
                            skippedFiles.ActualSizeInBytes = file.SizeInBytes;
                            // Running total for this root only. For example, skipped entries of
                            // 100 and 250 bytes give the root an ActualSizeInBytes of 350.
                            rootDirSizeInBytesSkipped = rootDirSizeInBytesSkipped + skippedFiles.ActualSizeInBytes;
                            skippedFilesList.Add(skippedFiles);
                        });
                    }
                    // Assigned after the inner loop, so the list and the total always describe the
                    // same entries.
                    skippedFilesDetails.SkippedFiles = skippedFilesList;
                    skippedFilesDetails.ActualSizeInBytes = rootDirSizeInBytesSkipped;
                    skippedFilesDetailsList.Add(skippedFilesDetails);
                });

                // The skipped side is complete before the backed-up pass starts, and neither pass
                // depends on the other.
                reportFolderTreeDetailsCoreToUI.SkippedFilesDetails = skippedFilesDetailsList;

                // A second pass over the same folder trees builds the backed-up side, so both
                // lists keep the root directory order of the incoming data.
                reportFolderTreeDetailsList.ForEach(folderTree =>
                {
                    // A fresh entry and a fresh total for each root, so sizes from one root never
                    // carry into the next.
                    CDMModel.BackedUpFilesDetails backedUpFilesDetails = new CDMModel.BackedUpFilesDetails();

                    backedUpFilesDetails.RootDirectory = folderTree.RootDirectory;
                    long rootDirSizeInBytesBackedUp = 0;
                    var backedUpFilesList = new List<CDMModel.BackedUpFiles>();

                    // A null BackedUpFiles list is treated as empty, the same way as on the
                    // skipped side.
                    if (folderTree.BackedUpFiles != null)
                    {
                        folderTree.BackedUpFiles.ForEach(file =>
                        {
                            // Despite the variable name, this holds a backed-up entry. The fields
                            // are filled exactly as on the skipped side.
                            CDMModel.BackedUpFiles skippedFiles = new CDMModel.BackedUpFiles();

                            // The same file-or-folder rule as the skipped side: no File value
                            // means a folder path.
                            if (file.File == null)
                            {
                                skippedFiles.FullPath = file.Folder;
                                skippedFiles.IsFile = false;
                            }
                            else
                            {
                                skippedFiles.FullPath = file.File;
                                skippedFiles.IsFile = true;
                            }
                            // Same display-name derivation as for skipped entries.
                            skippedFiles.DisplayName = DriveInformation.DirectoryInfo(skippedFiles.FullPath);
                            skippedFiles.Hidden = file.Hidden;
                            skippedFiles.Details = file.Details;
                            skippedFiles.FailureCode = file.FailureCode;
                            skippedFiles.ActualSizeInBytes = file.SizeInBytes;
                            // Per-root total of backed-up bytes, summed the same way as the
                            // skipped total.
                            rootDirSizeInBytesBackedUp = rootDirSizeInBytesBackedUp + skippedFiles.ActualSizeInBytes;
                            backedUpFilesList.Add(skippedFiles);
                        });
                    }
                    // The list and its total are set together once the inner loop is done.
                    backedUpFilesDetails.BackedUpFiles = backedUpFilesList;
                    backedUpFilesDetails.ActualSizeInBytes = rootDirSizeInBytesBackedUp;
                    // Added even when empty, so this list has exactly as many entries as the
                    // skipped list.
                    backedUpListFilesDetailsList.Add(backedUpFilesDetails);
                });

                // Both halves are attached before the object is placed in the response.
                reportFolderTreeDetailsCoreToUI.BackedUpFilesDetails = backedUpListFilesDetailsList;

                // The UI gets the restructured object, not the raw folder tree list from the
                // request.
                response.MessageHeader.Message[ECDMRequestMessage.ReportFolderTreeDetails.ToString()] = reportFolderTreeDetailsCoreToUI;
                
                // The whole response, including every file entry, is serialized just to log it.
                // This can be large for big migrations.
                Logger.Debug("Core to UI Detailed Report -> " + JsonConvert.SerializeObject(response));
                Logger.Info("Sucessfully  constructed Migration DetailedReport message.");
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to  construct Migration DetailedReport message:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Converts the request message for  Detailed Report message to the format expected by CMD(From Core to CMD)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public BaseModel GenerateDetailedReportToCDM(BaseModel request)
        {
            try
            {
                // Status is fixed to true because this is an outgoing request to ECDM.
                BaseModel responseModel = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        Source = ClientSource.CMD,
                        Target = ClientSource.ECDM,
                        AckRequired = true,
                        MessageType = MessageType.RESPONSE
                    },
                    MessageHeader = new MessageHeader
                    {
                        Status = true,
                        Command = CommandTable.MigrationDetailedReport.Command,
                        MessageID = CommandTable.MigrationDetailedReport.MessageID,
                        Message = new Dictionary<string, object>()
                    }
                };

                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.Component.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.Component);
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.NewPC.ToString(), true);
                // Uses the indexer, so no exception is raised for a repeated key. A missing
                // MigrationId in the request still throws.
                responseModel.MessageHeader.Message[ECDMRequestMessage.MigrationId.ToString()] = request.MessageHeader.Message[ECDMRequestMessage.MigrationId.ToString()];

                // Asks ECDM for the settings and account details, which
                // GenerateDetailedReportResponseToUI then forwards or defaults to empty lists.
                List<string> detailsList = new List<string>() {
                    ECDMMigrationDetails.UserSettings.ToString(),
                    ECDMMigrationDetails.UserAccounts.ToString()
                };

                // ExpandDetailReportTreeToCDM sends an empty list under this key instead, asking
                // only for tree data.
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.Details.ToString(), detailsList);

                // An empty root list with all three categories is the top-level tree request.
                // ExpandDetailReportTreeToCDM sends exactly one root and one category to open a
                // single branch.
                CDMModel.MigrationReportSummary.ReportFolderTreeDetailsToCdm reportFolderTreeDetails = new CDMModel.MigrationReportSummary.ReportFolderTreeDetailsToCdm()
                {
                    RootDirectory = new List<string>(),
                    Category = new List<string> { FolderTreeCategory.SkippedFiles.ToString(), FolderTreeCategory.SuccessFiles.ToString(), FolderTreeCategory.BackedUpFiles.ToString() }
                };

                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.ReportFolderTreeDetails.ToString(), reportFolderTreeDetails);
                
                return responseModel;
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to  construct Migration DetailedReport message:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        ///  Generates the message for 'MigrationCompleteOnTarget' request
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public BaseModel GetMigrationCompleteOnTarget(BaseModel request)
        {
            try
            {
                // Command, MessageID and Status are echoed from the request. Result is the current
                // migration state turned into a string by ToString, taken from shared scan state
                // and not from the request.
                BaseModel responseModel = new BaseModel
                {
                    MetaData = new MetaData { Source = ClientSource.CMD, Target = ClientSource.Core, AckRequired = true, MessageType = MessageType.RESPONSE },
                    MessageHeader = new MessageHeader
                    {
                        Command = request.MessageHeader.Command,
                        MessageID = request.MessageHeader.MessageID,
                        Status = request.MessageHeader.Status,
                        Message = new Dictionary<string, object>
                        {
                            { ECDMRequestMessage.Result.ToString(),  DiagnosticsScanManager.ScanningInfo.MigrationData.CurrentMigrationState.ToString() }
                        }
                    }
                };
                return responseModel;
                
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to  construct Migration CompleteOnTarget message:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Generates a message to be sent to UI for acknowledging the start message recevied from CDM
        /// </summary>
        /// <param name="ackReceivedFromCDM"></param>
        /// <returns></returns>
        public BaseModel GenerateMessageForStartAckToUi(BaseModel ackReceivedFromCDM)
        {
            try
            {
                // This one is typed REQUEST, not RESPONSE, and it carries over the sequence
                // number, version and session signature of the acknowledgement it relays.
                BaseModel responseModel = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        SequenceNumber = ackReceivedFromCDM.MetaData.SequenceNumber,
                        Source = ClientSource.CMD,
                        Target = ClientSource.Core,
                        AckRequired = false,
                        MessageType = MessageType.REQUEST,
                        Version = ackReceivedFromCDM.MetaData.Version,
                        SessionSignature = ackReceivedFromCDM.MetaData.SessionSignature
                    },
                    MessageHeader = new MessageHeader
                    {
                        Command = CommandTable.MigrationUIStart.Command,
                        MessageID = CommandTable.MigrationUIStart.MessageID,
                        Status = ackReceivedFromCDM.MessageHeader.Status,
                        Message = new Dictionary<string, object>()
                    }
                };

                // Error details are passed on only when the acknowledgement reports failure. On
                // success the header's ErrorDetails is left unset.
                if(!ackReceivedFromCDM.MessageHeader.Status)
                {
                    responseModel.MessageHeader.ErrorDetails = ackReceivedFromCDM.MessageHeader.ErrorDetails;
                }

                // Sends the category that GetMigrationStartMessage stored, so that method must
                // have run earlier in the same session.
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.MigrationCategory.ToString(), diagManager.ScanningInfo.MigrationData.CurrentCategoryForMigration);

                return responseModel;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while processing MigrationUI Start message:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Generates a response message for the MigrationHistoryViewDashboard message
        /// </summary>
        /// <param name="request"></param>
        /// <returns>BaseModel</returns>
        public BaseModel GenerateHistoryDashboard(BaseModel request)
        {
            try
            {
                // Status is always true here. Missing history data leads to default values below,
                // not a failed status.
                BaseModel responseModel = new BaseModel
                {
                    MetaData = new MetaData { Source = ClientSource.CMD, Target = ClientSource.Core, AckRequired = false, MessageType = MessageType.RESPONSE },
                    MessageHeader = new MessageHeader
                    {
                        MessageID = CommandTable.MigrationHistoryViewDashboard.MessageID,
                        Command = CommandTable.MigrationHistoryViewDashboard.Command,
                        Status = true,
                        Message = new Dictionary<string, object>()
                    }
                };

                //Get the migration details from the stored migration history
                string migrationId = request.MessageHeader.Message.ContainsKey(ECDMRequestMessage.MigrationId.ToString()) ? request.MessageHeader.Message[ECDMRequestMessage.MigrationId.ToString()].ToString() : string.Empty;
                // All migration records are loaded, and then the one matching the requested id is
                // picked in memory.
                List<CDMModel.CDMDataMigration> migrationLogDetailList = DataAccess.GetMigrationDetails();

                // When the store returns null, an empty record is used. When the list exists but
                // no record matches the id, the result is null, and each later step checks for
                // that.
                CDMModel.CDMDataMigration migrationOccured = migrationLogDetailList != null ? migrationLogDetailList.Where(x => x.Id == migrationId).FirstOrDefault() : new CDMModel.CDMDataMigration();

                // Seconds are used directly here, without the Convert.ToInt32 step of the live
                // report. When there is no record, the span falls back to TimeSpan.MinValue and
                // not to zero.
                TimeSpan ts = migrationOccured != null ? TimeSpan.FromSeconds(migrationOccured.TimeElapsedInSeconds) : TimeSpan.MinValue;

                // Fixed values give the dashboard the same reboot keys as the live report
                // response, with no reboot shown.
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.RebootRequired.ToString(), false);
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.ReasonForRebootKey.ToString(), string.Empty);
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.ReasonForRebootValue.ToString(), string.Empty);

                // Passes false, so the stored StartDate is formatted without conversion to local
                // time. The value goes through ToString and then DateTime.Parse in the current
                // culture. With no record, DateTime.MinValue is formatted instead.
                string[] dataTime = SplitDateAndTime(migrationOccured == null ? DateTime.MinValue.ToString() : migrationOccured.StartDate.ToString(), false);
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.MigrationOccuredDate.ToString(), dataTime[0].ToString());
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.MigrationOccuredTime.ToString(), dataTime[1].ToString());
                // With no record this is an empty string rather than a missing key, so the key set
                // matches the live report.
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.MigratedFrom.ToString(), migrationOccured != null ? migrationOccured.SourcePC.ToString() : string.Empty);
                // Same hours-minutes-seconds format as the live report, using total hours so
                // values past 24 hours do not wrap.
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.TimeElapsed.ToString(), string.Format(timeElapsedFormat, (int)ts.TotalHours, ts.Minutes, ts.Seconds));

                //Get the details of the common files and the user settings
                CDMModel.DataMigrationCommonFiles commonFiles = DataAccess.GetMigrationCommonFilesByMigrationId(migrationId) ?? new CDMModel.DataMigrationCommonFiles();
                // The ?? fallbacks give default objects when nothing was saved for this id, so the
                // counts below come from a new, default-constructed object.
                CDMModel.DataMigrationSettings userSettings = DataAccess.GetMigrationSettingsByMigrationId(migrationId) ?? new CDMModel.DataMigrationSettings();


                // Rebuilds the summary shape the live report sent, turning the stored counts back
                // into longs.
                var userSettingsDetails = new CDMModel.MigrationReportSummary.UserSettings
                {
                    SuccessSettingsCount = (long)userSettings.SuccessSettingsCount,
                    SkippedSettingsCount = (long)userSettings.SkippedSettingsCount,
                    DataTransferredInBytes = userSettings.DataTransferredInBytes
                };

                // Same conversion for common files, including the backed-up-or-replaced count.
                var commonFilesDetails = new CDMModel.MigrationReportSummary.CommonFolder
                {
                    SuccessFileCount = (long)commonFiles.SuccessFileCount,
                    SkippedFileCount = (long)commonFiles.SkippedFileCount,
                    FileBackedUpOrReplacedCount = (long)commonFiles.FileBackedUpOrReplacedCount,
                    DataTransferredInBytes = commonFiles.DataTransferredInBytes
                };

                // Uses the same keys as the live report, so the dashboard can render both
                // responses the same way.
                responseModel.MessageHeader.Message.Add(ECDMMigrationDetails.UserSettings.ToString(), userSettingsDetails);
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.CommonFolder.ToString(), commonFilesDetails);


                return responseModel;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while processing MigrationUI ViewDashboard message:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Creates a message for the 'MigrationDetaledRepor' message to expand the details in the tree structuer 
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public BaseModel ExpandDetailReportTreeToCDM(BaseModel request)
        {
            try
            {
                // Same header and metadata as GenerateDetailedReportToCDM, but Status is not set
                // here.
                BaseModel responseModel = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        Source = ClientSource.CMD,
                        Target = ClientSource.ECDM,
                        AckRequired = true,
                        MessageType = MessageType.RESPONSE
                    },
                    MessageHeader = new MessageHeader
                    {
                        Command = CommandTable.MigrationDetailedReport.Command,
                        MessageID = CommandTable.MigrationDetailedReport.MessageID,
                        Message = new Dictionary<string, object>()
                    }
                };

                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.Component.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.Component);
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.NewPC.ToString(), true);
                // MigrationId must be in the request, or the indexer throws and the method returns
                // null.
                responseModel.MessageHeader.Message[ECDMRequestMessage.MigrationId.ToString()] = request.MessageHeader.Message[ECDMRequestMessage.MigrationId.ToString()];

                // No settings or account details are asked for when expanding one branch.
                List<string> detailsList = new List<string>();

                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.Details.ToString(), detailsList);

                // RootDirectory and Category are looked up by the names in the
                // ReportFolderTreeDetails enum. Both keys must be in the request, and each becomes
                // a one-item list.
                CDMModel.MigrationReportSummary.ReportFolderTreeDetailsToCdm reportFolderTreeDetails = new CDMModel.MigrationReportSummary.ReportFolderTreeDetailsToCdm()
                {
                    RootDirectory = new List<string> { request.MessageHeader.Message[ReportFolderTreeDetails.RootDirectory.ToString()].ToString() },
                    Category = new List<string> { request.MessageHeader.Message[ReportFolderTreeDetails.Category.ToString()].ToString() }
                };

                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.ReportFolderTreeDetails.ToString(), reportFolderTreeDetails);

                return responseModel;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while processing Migration DetailedReport message:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Generates the response message for the Migration EstimatedTimeResponse message
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public BaseModel GenerateEstimatedTimeResponseToUI(BaseModel request)
        {
            try
            {
                // Status is copied from the request, and an acknowledgement is requested.
                BaseModel responseModel = new BaseModel
                {
                    MetaData = new MetaData { Source = ClientSource.CMD, Target = ClientSource.Core, AckRequired = true, MessageType = MessageType.RESPONSE },
                    MessageHeader = new MessageHeader
                    {
                        Command = CommandTable.MigrationEstimatedTimeResponse.Command,
                        MessageID = CommandTable.MigrationEstimatedTimeResponse.MessageID,
                        Status = request.MessageHeader.Status,
                        Message = new Dictionary<string, object> { }
                    }
                };

                // Only the average transfer speed is forwarded. A missing key leads to a null
                // result.
                responseModel.MessageHeader.Message[ECDMRequestMessage.AverageTransferSpeed.ToString()] = request.MessageHeader.Message[ECDMRequestMessage.AverageTransferSpeed.ToString()];

                return responseModel;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while processing Migration EstimatedTimeResponse message:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Generates the request message for the Migration Stop
        /// </summary>
        /// <returns></returns>
        public BaseModel GenerateStopResponeToCDM()
        {
            try
            {
                // Needs no input. Everything comes from constants and the shared scan state.
                BaseModel responseModel = new BaseModel
                {
                    MetaData = new MetaData
                    {
                        Source = ClientSource.CMD,
                        Target = ClientSource.ECDM,
                        AckRequired = true,
                        MessageType = MessageType.RESPONSE
                    },
                    MessageHeader = new MessageHeader
                    {
                        Status = true,
                        Command = CommandTable.MigrationStop.Command,
                        MessageID = CommandTable.MigrationStop.MessageID,
                        Message = new Dictionary<string, object>()
                    }
                };

                // Carries only the component and the NewPC flag, with no migration id.
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.Component.ToString(), DiagnosticsScanManager.ScanningInfo.MigrationData.Component);
                responseModel.MessageHeader.Message.Add(ECDMRequestMessage.NewPC.ToString(), true);

                return responseModel;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while processing Migration stop message:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// To split DateTime to {0} date and {1} time.
        /// </summary>
        /// <param name="migrationOccured"></param>
        /// <param name="convertToLocalTime">Boolean value to convert the UTC time to local time. Default value will be 'True'</param>
        /// <returns></returns>
        private string[] SplitDateAndTime(string migrationOccured, bool convertToLocalTime = true)
        {
            // DateTime.Parse reads the string in the current culture and throws FormatException on
            // text it cannot read. That exception is caught by the calling method.
            DateTime migrationOccuredTime = DateTime.Parse(migrationOccured);
            if (convertToLocalTime)
            {
                // ToLocalTime treats an Unspecified kind as UTC and leaves a Local kind unchanged,
                // so the result depends on how the parsed string was marked.
                migrationOccuredTime = migrationOccuredTime.ToLocalTime();
            }

            // Full month name, two-digit day and four-digit year, with month names from the
            // current culture.
            string date = migrationOccuredTime.ToString("MMMM dd, yyyy");
            // 12-hour clock with an AM/PM designator. Uppercase HH would give 24-hour time
            // instead.
            string time = migrationOccuredTime.ToString("hh:mm tt");

            // Callers read index 0 as the date and index 1 as the time.
            return new string[] { date, time };
        }

        /// <summary>
        /// Check and return the desired category for migration
        /// </summary>
        /// <param name="request">Start request holding the user settings and the common folder</param>
        /// <returns></returns>
        private int GetSelectedCategoryForMigration(BaseModel request)
        {
            // Starts as None, which is also the result when both groups or neither group is
            // selected.
            int selectedCategory = (int)UI.Core.MigrationCategoryForMigration.None;
            // Both keys must be present. A JSON null gives a null list or object, which the two
            // checks below read as nothing selected.
            var settingsList = JsonConvert.DeserializeObject<List<CDMModel.UserSettings>>(request.MessageHeader.Message[ECDMMigrationDetails.UserSettings.ToString()].ToString());
            var commonFolderFilesAndFolderList = JsonConvert.DeserializeObject<CDMModel.CDMMigrationCommonFolder>(request.MessageHeader.Message[ECDMRequestMessage.CommonFolder.ToString()].ToString());


            bool isSettingsSelected = IsSettingsSelected(settingsList);
            bool isCommonFilesSelected = IsFilesSelected(commonFolderFilesAndFolderList);

            // Only an exclusive choice changes the result. Settings plus files falls through and
            // stays None.
            if (isSettingsSelected && !isCommonFilesSelected)
            {
                selectedCategory = (int)UI.Core.MigrationCategoryForMigration.OnlySettings;
            }
            else if (!isSettingsSelected && isCommonFilesSelected)
            {
                selectedCategory = (int)UI.Core.MigrationCategoryForMigration.OnlyFiles;
            }
            // Returned as an int, which GetMigrationStartMessage stores on the shared migration
            // data.
            return selectedCategory;
        }

        /// <summary>
        ///  check for any user settings is selected in the user setting list
        /// </summary>
        /// <param name="userSettings"></param>
        /// <returns></returns>
        private bool IsSettingsSelected(List<CDMModel.UserSettings> userSettings)
        {
            // Reading stops at the first selected top-level setting or sub-setting.
            bool isSelected = false;
            // A null list is treated as no selection.
            userSettings?.ForEach(userSetting =>
            {
                // ForEach cannot break out early, so once a match is found this return skips the
                // remaining items.
                if (isSelected)
                {
                    return;
                }
                // Checks the top-level group entries first, and looks at sub-settings only if none
                // of them is selected.
                isSelected = userSetting.Settings.Any(groupSetting => groupSetting.Selected);
                if (isSelected)
                {
                    return;
                }
                else
                {
                    // Scans each group's sub-settings. For example, groups A and B with only a
                    // sub-setting of B selected: A gives false, B gives true.
                    userSetting.Settings.ForEach(groupSetting => {
                        // Without this early return, a later group with no selected sub-settings
                        // would reset isSelected to false.
                        if (isSelected)
                        {
                            return;
                        }
                        // A null SubSettings list here would throw, and the calling method would
                        // return null.
                        isSelected = groupSetting.SubSettings.Any(subSetting => subSetting.Selected);
                    });
                }
            });
            // True as soon as any setting or sub-setting anywhere in the list is selected.
            return isSelected;
        }

        /// <summary>
        /// check for any files are selected in the file list
        /// </summary>
        /// <param name="commonFolder"></param>
        /// <returns></returns>
        private bool IsFilesSelected(CDMModel.CDMMigrationCommonFolder commonFolder)
        {
            // A null folder or a null SelectedPath makes the comparison null, which counts as
            // false, so only a list with at least one path returns true.
            return commonFolder?.SelectedPath?.Count > 0;
        }
    }
}
