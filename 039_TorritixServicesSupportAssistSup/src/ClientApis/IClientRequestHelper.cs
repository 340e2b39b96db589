using System.Collections.Generic;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;


namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ClientApis
{
    /// <summary>
    /// Client API Interface
    /// </summary>
    public interface IClientRequestHelper
    {
        /// <summary>
        /// Lauches the UWP UI.
        /// </summary>
        void LaunchUWPUI();
        /// <summary>
        ///  Used to check whether SRE is enabled or not
        /// </summary>
        List<Arguments> IsSREEnabled();

        /// <summary>
        /// Gets the latest hash database path.
        /// </summary>
        /// <returns>Hash database path arguments</returns>
        List<Arguments> GetLatestHashDbPath();

        /// <summary>
        /// It will save the toolkit details in settings 
        /// </summary>
        void SaveToolKitDetails();

        /// <summary>
        /// It will Upload the toolkit log file to SA
        /// </summary>
        void UploadToolKitLogFile();

        /// <summary>
        /// Stores the schedule scan user confirmation.
        /// </summary>
        /// <param name="request">The request.</param>
        void StoreScheduleScanConfirmation(BaseModel request);

        /// <summary>
        /// DeRegisters with server.
        /// </summary>
        void DeRegisterWithPhomeServer();

        /// <summary>
        /// Checks the torritix connect status.
        /// </summary>
        /// <returns>Torritix Connect Status</returns>
        List<Arguments> CheckTorritixConnectStatus();

        /// <summary>
        /// Handles the UI instance and closing.
        /// </summary>
        /// <param name="request">The request.</param>
        void HandleUIInstance(BaseModel request);

        /// <summary>
        /// Determines whether this instance is hot key enabled.
        /// </summary>
        /// <returns></returns>
        List<Arguments> IsHotKeyEnabled();

        /// <summary>
        /// Saves the torritix connect status.
        /// </summary>
        /// <param name="request">The request.</param>
        void SaveTorritixConnectStatus(BaseModel request);

        /// <summary>
        /// Called for triggering scheduled scan
        /// </summary>
        void RunScheduleScan();

        /// <summary>
        /// Saves the toolkit details and uploads the file.
        /// </summary>
        void SaveToolKitDetailsAndUploadFile();

        /// <summary>
        /// Saves the proxy server port.
        /// </summary>
        /// <param name="request">The request.</param>
        void SaveProxyServerPort(BaseModel request);

        /// <summary>
        /// Checking whether UI is running or not by upgrade product while applying ECP
        /// </summary>
        /// <returns></returns>
        List<Arguments> IsUIRunningAutoupdateCheck();

        /// <summary>
        /// Launches the computer performance dianostics.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>Active UI information (SRE / Toolkit)</returns>
        string LaunchToolKitUWP(BaseModel request);

        /// <summary>
        /// Defers the schedule scan.
        /// </summary>
        /// <param name="request">The request.</param>
        void DeferScheduleScan(BaseModel request);

        /// <summary>
        /// Gets the session information.
        /// </summary>
        /// <returns></returns>
        List<Arguments> GetSessionInfo();

        /// <summary>
        /// The launch arguments of the UI that the agent launched.
        /// </summary>
        List<Arguments> GetLaunchArguments();

        /// <summary>
        /// Gets the notification data.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        List<Arguments> GetNotificationData(BaseModel request);

        /// <summary>
        /// Gets the PCDR notification port number.
        /// </summary>
        List<Arguments> GetPcdrNotificationPortNumber();

        /// <summary>
        /// Launches the tool kit.
        /// </summary>
        List<Arguments> LaunchToolKit();

        /// <summary>
        /// Restarts the system.
        /// </summary>
        void RestartSystem();

        /// <summary>
        /// Gets the preference value.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>Preference Value</returns>
        string GetPreferenceValue(BaseModel request);

        /// <summary>
        /// Runs the passive maintenance scan. It'll check the scan criteria evaluation and scehdule Recommendation Scan.
        /// </summary>
        void RunPassiveMaintenanceScan();

        /// <summary>
        /// Gets the passive maintenance scan remaining deferral count.
        /// </summary>
        /// <returns></returns>
        string GetPassiveMaintenanceScanRemainingDeferralCount();

        /// <summary>
        /// Defers the passive maintenance scan.
        /// </summary>
        void DeferPassiveMaintenanceScan();

        /// <summary>
        /// Defers the passive driver scan notification.
        /// </summary>
        void DeferPassiveDriverScanNotification();

        /// <summary>
        /// Retries the passive driver scan.
        /// </summary>
        void RetryPassiveDriverScan();

        /// <summary>
        /// Gets the last executed driver scan notification status.
        /// </summary>
        /// <returns></returns>
        string GetLastExecutedDriverScanNotificationStatus();

        /// <summary>
        /// Determines whether Direct Internet Connection Successful or not
        /// </summary>
        /// <returns>true - Connection Alive / false</returns>
        bool IsDirectInternetConnectionSuccessful();
        
        /// <summary>
        /// Click the feeds
        /// </summary>
        /// <returns>Service Tag</returns>
        string ClickFeedPath();

        /// <summary>
        /// Test Exception Logger and GetGaurantee.Test() methods
        /// </summary>
        /// <returns></returns>
        string TestService();

        /// <summary>
        /// Used to disable scan buttons in Recommendation Scan
        /// </summary>
        /// <returns>String representing whether Recommendation Scan's buttons are disabled or not</returns>
        string GetRecommendationScanButtonsDisableStatus();

        /// <summary>
        /// Provide AutoUpdate / USFT is in progress
        /// </summary>
        /// <returns></returns>
        bool IsAutoUpgradeInProgress();

        /// <summary>
        /// Provides the ESupport and CDM scan is in progress
        /// </summary>
        /// <returns></returns>
        bool IsTechDirectScanInProgress();

        /// <summary>
        /// Gets the device details.
        /// </summary>
        /// <returns>Device Details</returns>
        string GetDeviceDetails();
    }
}
