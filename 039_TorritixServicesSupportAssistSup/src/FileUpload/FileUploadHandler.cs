/*
 * Handles file-upload requests that arrive during a scan. ScheduleScanFileUpload first clears a
 * stored scan-in-progress flag, then checks the request and the scan state and sends an
 * acknowledgement when one is asked for. Only in a schedule-scan launch context does it upload the
 * force log and the click-feed log through the processor. A persisted setting records the first
 * such upload, and later schedule scans upload again only if the entitlement includes additional
 * log files or the processor reports an elevated account with valid warranty. Every exit,
 * including an exception, calls DiagnosticsScanManager.ResumeScan.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using System;
using Unity;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Torritix.Services.SupportAssist.Logger;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.FileUpload
{
    public class FileUploadHandler : IRequestHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(FileUploadHandler), "");

        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public IHandlerUtilityWrapper HandlerUtilityWrapper { get; set; }

        /// <summary>
        /// This method is used for uploading forcelog  and clickfeed log
        /// </summary>
        /// <param name="request"></param>
        public void ScheduleScanFileUpload(BaseModel request)
        {
            try
            {
                // This runs before the checks, so the flag is cleared even for a request that is
                // then rejected.
                UpdateScheduleScanStatus();
                Logger.Info($"File Upload Handler - Start invoked at {DateTime.UtcNow}");

                // The scan manager must also hold base info; without it nothing is uploaded and
                // the scan resumes at once.
                if (request?.MessageHeader?.Message == null || request.MessageHeader.MessageID == null || request.MessageHeader.Command == null || DiagnosticsScanManager.ScanningInfo?.BaseInfo == null)
                {
                    Logger.Warn("Cannot process ScheduleScanFileUpload due to invalid request");
                    DiagnosticsScanManager.ResumeScan();
                    return;
                }

                if (request.MetaData.AckRequired)
                {
                    // The result of the acknowledgement call is not awaited, so processing
                    // continues immediately.
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info($"Acknowledge send for Message: {request.MessageHeader.MessageID} and Command: {request.MessageHeader.Command}");
                }
                var launchContext = this.HandlerUtilityWrapper.GetLaunchContextFromModel(request);
                Logger.Info($"LaunchContext: {launchContext}");
                if (HandlerUtility.IsScheduleScanContext(launchContext))
                {
                    // The value is null when the setting is absent, and GetValueOrDefault then
                    // gives false, so a missing setting counts as not yet uploaded. Only "TRUE",
                    // compared case-insensitively, counts as done.
                    bool? isScheduleScanForAdditionalLogFilesUploadAlreadyDone = DataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.IsScheduleScanAdditionalLogFilesUploaded)?.Equals("TRUE", StringComparison.OrdinalIgnoreCase);
                    var isUploadSupported = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.AdditionalLogFiles) || SupportAssistProcessor.IsElevatedAccountWithValidWarranty();
                    // Example: on the first schedule scan done is false, so the upload runs
                    // whatever isUploadSupported says and the flag is saved. On later scans done
                    // is true, so the upload runs only if isUploadSupported is true.
                    if (!isScheduleScanForAdditionalLogFilesUploadAlreadyDone.GetValueOrDefault() || isUploadSupported)
                    {
                        Logger.Info("Schedule Scan Immediate File Upload Initiated");
                        this.SupportAssistProcessor.UploadForceLogFile();
                        this.SupportAssistProcessor.UploadClickFeedLogFile(true);
                        if (!isScheduleScanForAdditionalLogFilesUploadAlreadyDone.GetValueOrDefault())
                        {
                            // The flag is saved only after both uploads return. If an upload
                            // throws, the catch skips this save, so the next schedule scan counts
                            // as a first upload again.
                            DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.IsScheduleScanAdditionalLogFilesUploaded, "TRUE", false);

                        }
                    }

                }
                DiagnosticsScanManager.ResumeScan();
            }
            catch (Exception ex)
            {
                Logger.Error("Error in ScheduleScanFileUpload", ex);
                DiagnosticsScanManager.ResumeScan();
            }
        }

        /// <summary>
        /// Sets ScanInProgress to False only when it currently reads True, compared
        /// case-insensitively. Any other value, including a missing one, is left unchanged.
        /// </summary>
        private void UpdateScheduleScanStatus()
        {
            if (string.Equals(this.DataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.ScanInProgress), Boolean.TrueString, StringComparison.OrdinalIgnoreCase))
            {
                Logger.Info("Updating value of IsScheduleScanInProgress flag to False");
                this.DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.ScanInProgress, Boolean.FalseString, false);
            }
        }
    }
}
