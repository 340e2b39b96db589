using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// Contract for the commercial processor that Unity injects into CommercialServiceStart. That
    /// class calls WMIStartTime and compares the result with local time minus five minutes. It may
    /// call VerifyDDVProcess more than once for a single WMI start, so repeat calls must be
    /// harmless. Per its summary, CheckAvailableSpace returns false for files larger than 2 GB.
    /// TestService and UpdateSiteConfiguration report extra results through out parameters
    /// alongside the bool they return. RunTechDirectDiagnostics makes commandData optional, so
    /// callers may run diagnostics without a command. IsSytemReadyForTDExecution returns its
    /// failure reason as a string through an out parameter.
    /// </summary>
    public interface ISupportAssistCommercialProcessor
    {
        /// <summary>
        /// Check Available Space
        /// </summary>
        /// <param name="filePath">File Path</param>
        /// <returns>true if available space is more than the file size and its not more than 2 GB, otherwise false</returns>
        bool CheckAvailableSpace(string filePath);

        /// <summary>
        /// Save MST settings.
        /// </summary>
        /// <param name="mstDeploymentSettings">Deployment Setting which is decoded from SC2.</param>
        /// <returns></returns>
        bool SaveMstSettings(DeploymentSettings mstDeploymentSettings);

        /// <summary>
        /// Test Service.
        /// </summary>
        /// <param name="isRegistered">Out parameter indicates service registration status.</param>
        /// <param name="isNetworkConnection">out parameter indicates network connection availability.</param>
        /// <returns></returns>
        bool TestService(out bool isRegistered, out bool isNetworkConnection);

        /// <summary>
        /// Check and sync Site configuration
        /// </summary>
        /// <param name="isScheduled">Is triggered flow Scheduled or Not</param>
        void CheckAndSycSiteConfigurations(bool isScheduled);

        /// <summary>
        /// To update Edge Server if Edge Server and kvp differs
        /// </summary>
        /// <param name="isUpdateServer">When value is true site server should be updated</param>
        /// <returns></returns>
        bool UpdateSiteConfiguration(out bool isUpdateServer);

        /// <summary>
        /// To get command to be executed and return the latest policy
        /// </summary>
        /// <returns></returns>
        void DDVPerformanceMode();

        /// <summary>
        /// To Run TechDiagnostics
        /// </summary>
        /// <param name="eOptimizationType">Option parameter to be paased to TD.</param>
        /// <param name="commandData">cms command to be executed.</param>
        /// <param name="mode">Source requesting TD.</param>
        void RunTechDirectDiagnostics(EOptimizationType eOptimizationType, RemoteCommandExecutionModeEnum mode, CommandData commandData = null);

        /// <summary>
        /// Locks/Releases the Remote Execution based on the mode in which Remote execution is called against the reason for failure.
        /// </summary>
        /// <param name="mode">Source for remote execution.</param>
        /// <param name="responseReason">NONE when response is true, appropriate reason id in case of false.</param>
        /// <returns></returns>
        bool IsSytemReadyForTDExecution(RemoteCommandExecutionModeEnum mode, out string responseReason);

        /// <summary>
        /// To Read software Activity files and send it to TD
        /// </summary>
        /// 
        void UploadSoftwareActivityFiles();

        /// <summary>
        /// verify ddv process
        /// </summary>
        void VerifyDDVProcess();

        /// <summary>
        /// To  Get WMIStart time 
        /// </summary>
        /// <returns></returns>
        DateTime WMIStartTime();

        /// <summary>
        /// To Get Recommendation Scan Buttons Disable Status 
        /// </summary>
        /// <returns></returns>
        bool GetRecommendationScanButtonsDisableStatus();

        /// <summary>
        /// Set the values in GPO, if passed mst is with configuration
        /// </summary>
        /// <param name="content">Decoded mst content</param>
        /// <returns></returns>
        bool SetMstConfiguration(DeploymentEncodedContent content);
    }

    /// <summary>
    /// Download and upload settings are checked separately. A true result means the matching
    /// privacy setting is enabled.
    /// </summary>
    public interface IPrivacySettingsCheck
    {
        /// <summary>
        /// Check Privacy Settings
        /// </summary>
        /// <returns>True if Privacy Settings are enabled.</returns>
        bool GetDownloadSettings();

        /// <summary>
        /// Check Privacy Settings
        /// </summary>
        /// <returns>True if Privacy Settings are enabled.</returns>
        bool GetUploadSettings();
    }

    /// <summary>
    /// The daily entry point returns nothing, so a failure cannot be reported through a return
    /// value.
    /// </summary>
    public interface IDailyWorkflowTask
    {
        /// <summary>
        /// Process Daily Tasks
        /// </summary>
        void ProcessDailyTask();
    }

    /// <summary>
    /// The scan status is passed as a plain string. Per its summary, PROCEED and DEFER drive the
    /// MST, SC2 and analytics updates.
    /// </summary>
    public interface IScheduledWorkflowTask
    {
        /// <summary>
        /// Process Scheduled Tasks
        /// </summary>
        void ProcessScheduledTask();

        /// <summary>
        /// Update Status In MST, SC2 and send a event to Analytics
        /// depending upon PROCEED or DEFER
        /// </summary>
        /// <param name="scanStatus"></param>
        void ScheduleScanProceedorDefer(string scanStatus);
    }
}
