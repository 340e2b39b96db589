/*
 * Uploads logs on request and reports the outcome to the sender in an upload-status event.
 * UploadLogs reads Path and Action from the message and acks first if asked. An empty Action, or
 * one containing "default", uploads the standard log file. An Action containing "custom" uploads
 * the file at Path, after IfValidFileFormat makes sure it is a zip and IfFileSizeExceeded checks
 * it against the size limit. The outcome goes into UploadStatus, with ErrorDetails added on
 * failure.
 */
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Utilities = Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public class UploadHandler : IRequestHandler
    {
        /// <summary>
        /// Limit in megabytes for a custom upload; IfFileSizeExceeded compares it with the byte
        /// length divided by 1024 twice.
        /// </summary>
        private const int allowedCustomerFilesize = 4;
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(UploadHandler));

        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        [Dependency]
        public IHandlerHelper HandlerHelper { get; set; }

        /// <summary>
        /// A request without MetaData or MessageHeader gets no reply. A null Message dictionary
        /// throws at the first lookup and is only logged, so no response is sent then either.
        /// </summary>
        public void UploadLogs(BaseModel request)
        {
            try
            {
                if (request.MetaData == null || request.MessageHeader == null)
                    return;

                string messagePath = request.MessageHeader.Message.ContainsKey(EUpload.Path.ToString()) && request.MessageHeader.Message[EUpload.Path.ToString()] != null ?
                                request.MessageHeader.Message[EUpload.Path.ToString()].ToString() : string.Empty;

                string messageAction = request.MessageHeader.Message.ContainsKey(EUpload.Action.ToString()) && request.MessageHeader.Message[EUpload.Action.ToString()] != null ?
                                request.MessageHeader.Message[EUpload.Action.ToString()].ToString() : string.Empty;


                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info($"Sending Ack for  MessageID-{request.MessageHeader.MessageID} and Command-{request.MessageHeader.Command}");
                }

                // Built before the action is known and used by every outcome. ErrorDetails starts
                // as an empty list and is replaced only on failure.
                BaseModel response = new BaseModel()
                {
                    MetaData = new MetaData()
                    {
                        AckRequired = false,
                        MessageType = MessageType.Event,
                        Target = request.MetaData.Source,
                        Source = ClientSource.CoreSupportAgent,
                        Version = request.MetaData.Version
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = Utilities.CommandTable.UploadHandlerStatus.Command,
                        MessageID = Utilities.CommandTable.UploadHandlerStatus.MessageID,
                        Message = new Dictionary<string, object>(),
                        ErrorDetails = new List<object>()
                    }
                };

                // Action matching is a case-insensitive substring test, so "Default",
                // "uploaddefault" or an empty action all take this path. The result of
                // UploadLogFile goes straight into UploadStatus.
                if (string.IsNullOrEmpty(messageAction) || messageAction.IndexOf("default", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    bool status = SupportAssistProcessor.UploadLogFile(false, true);
                    response.MessageHeader.Message.Add(EManualUpload.UploadStatus.ToString(), status);
                    if (!status)
                    {
                        response.MessageHeader.ErrorDetails = new ErrorDetails()
                        {
                            ErrorNumber = Convert.ToInt32(ErrorStatus.UploadFailed).ToString(),
                            Description = "Upload Failed"
                        };
                    }
                }

                // Each failure below sends the response itself and returns at once, so the final
                // SendResponse in this path is reached only after a successful upload.
                if (!string.IsNullOrEmpty(messageAction) && messageAction.IndexOf("custom", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    #region Upload ZIP file

                    string path;
                    // path receives the file to upload: the given path for a zip, or the newly
                    // compressed file otherwise. The size check and the upload both use this path,
                    // not the one the request named.
                    if (!this.IfValidFileFormat(messagePath, out path))//condition for invalid file
                    {
                        response.MessageHeader.Message.Add(EManualUpload.UploadStatus.ToString(), false);
                        response.MessageHeader.ErrorDetails = new ErrorDetails()
                        {
                            ErrorNumber = Convert.ToInt32(ErrorStatus.InvalidFileFormat).ToString(),
                            Description = "File Format not Proper."
                        };
                        this.WorkflowEngineManager.SendResponse(response);
                        return;
                    }
                    else if (this.IfFileSizeExceeded(path, allowedCustomerFilesize))
                    {
                        response.MessageHeader.Message.Add(EManualUpload.UploadStatus.ToString(), false);
                        response.MessageHeader.ErrorDetails = new ErrorDetails()
                        {
                            ErrorNumber = Convert.ToInt32(ErrorStatus.FileSizeExceeded).ToString(),
                            Description = "File Size Exceeded."
                        };
                        this.WorkflowEngineManager.SendResponse(response);
                        return;
                    }

                    if (!SupportAssistProcessor.UploadManualLogs(path))
                    {
                        response.MessageHeader.Message.Add(EManualUpload.UploadStatus.ToString(), false);
                        response.MessageHeader.ErrorDetails = new ErrorDetails()
                        {
                            ErrorNumber = Convert.ToInt32(ErrorStatus.UploadFailed).ToString(),
                            Description = "Upload Failed"
                        };
                        this.WorkflowEngineManager.SendResponse(response);
                        return;
                    }
                    else
                        response.MessageHeader.Message.Add(EManualUpload.UploadStatus.ToString(), true);

                    #endregion


                }


                // Reached for the default path and for a successful custom upload. An action that
                // matches neither word also ends here, with an empty Message.
                WorkflowEngineManager.SendResponse(response);
                Logger.Info($"Response sent for MessageID-{request.MessageHeader.MessageID} and Command-{request.MessageHeader.Command}");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in while processing ManualUpload request", ex);
            }
        }

        /// <summary>
        /// Returns true with newPath set to the file to upload. A ".zip" extension is compared
        /// case-sensitively, so ".ZIP" is compressed instead. A zip is checked by opening it as an
        /// archive, which throws on a damaged file. Any other file is compressed into the handler's
        /// root directory. Any exception, including one from a null path, gives false with newPath
        /// left as the original path.
        /// </summary>
        private bool IfValidFileFormat(string path, out string newPath)
        {
            newPath = path;

            try
            {
                if (Path.GetExtension(path).Equals(".zip"))
                {
                    using (ZipArchive packageFiles = ZipFile.OpenRead(path))
                    {
                        var dictionaryFiles = packageFiles.Entries;
                        return true;
                    }
                }
                else
                {

                    string destinationPath = this.HandlerHelper.GetRootDirectoryPath();
                    newPath = ZipUtility.CompressFile(path, destinationPath);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while validating Zip File", ex);
                return false;
            }
        }

        /// <summary>
        /// Converts the byte length to megabytes with float division and reports exceeded only when
        /// the result is strictly above size. With size 4, a file of 4,194,304 bytes is exactly 4.0
        /// and passes, while 5,242,880 bytes is 5.0 and fails. A missing file, or any other error,
        /// counts as exceeded.
        /// </summary>
        private bool IfFileSizeExceeded(string path, int size)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(path);
                //Size calculation MB = bytes/(1024*1024)

                if (((fileInfo.Length / 1024f) / 1024f) > size)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured while validating zip file : " + ex);
                return true;
            }
        }


    }
}
