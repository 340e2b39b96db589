using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;
using P = Torritix.Services.SupportAssist.Persistence.Helpers;


namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// This interface is used to process SupportAssist agent operations.
    /// </summary>
    public interface ISupportAssistProcessor
    {
        #region Properties

        /// <summary>
        /// To set take over call request for UI instance else it will be negative
        /// </summary>
        bool isTakeOverCallFromUI { set; get; }

        /// <summary>
        /// This is used accross SA when takeover notification is PcDr notification
        /// </summary>
        bool isLastNotificationPcdr { set;get; }

        #endregion

        #region Methods

        /// <summary>
        /// This method gets pc doctor notifications
        /// </summary>
        /// <param name="isForced">if set to <c>true</c> [is forced].</param>
        /// <returns></returns>
        BaseModel GetPcDrNotifications(bool isForced);

        /// <summary>
        /// This method will call during installation process
        /// </summary>
        void UpdateSupportAssistUI();

        /// <summary>
        /// This method responsible for checking whether appx version SupportAssist installed.
        /// </summary>
        /// <returns>true if either appx version installed and uninstallation is successfull or
        ///          if appx version not installed.otherwise false</returns>
        bool CheckPackageIfInstalledThenUninstall(bool IsFromEsupport = false);

        /// <summary>
        /// This method is used for checking whether the appx uninstallation is required.
        /// </summary>
        /// <returns></returns>
        bool IsAppxUninstallationRequired();

        /// <summary>
        /// This method is used to launch the PC Doctor UI.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="commandKey"></param>
        /// <param name="ApiKey"></param>
        /// <param name="_pcDoctorInstallDir"></param>
        /// <param name="_koalaExe"></param>
        void LaunchPcDrUI(string args, string commandKey, string ApiKey, string _pcDoctorInstallDir, string _koalaExe);

        /// <summary>
        /// Save SupportAssist EULA acceptance status
        /// </summary>
        /// <param name="isEulaAccepted"></param>
        void UpdateSAEula(string isEulaAccepted = null);

        /// <summary>
        /// This method is used to process the driver scan.
        /// </summary>
        void ProcessDriverScan();

        /// <summary>
        /// This method is used to perform the manual upgrade.
        /// </summary>
        /// <returns></returns>
        bool ManualUpgrade();

        /// <summary>
        /// Responsible to trigger LaunchUI process to UI process
        /// </summary>
        /// <param name="arg"></param>
        void LaunchUIProcess(string arg);
        /// <summary>
        /// This method is used to check whether handling space occupied by diagnostics is available in system drive.
        /// </summary>
        /// <param name="filePath">Folder path</param>
        /// <returns>true if space is available else false</returns>
        bool CheckAvailableSpace(string filePath);

        /// <summary>
        /// This method is used for checking hashcode of the file
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <returns>returns hash string</returns>
        string GenerateHashForFile(string fileName);

        /// <summary>
        /// This method is used to save the language.
        /// </summary>
        /// <param name="language"></param>
        void SaveLanguage(string language);

        /// <summary>
        /// This method is used to get the chat url information.
        /// </summary>
        /// <returns></returns>
        string GetChatUrlInformation();

        /// <summary>
        /// This method is used for checking distribution package whether the appx is installed or required to install
        /// </summary>
        /// <returns ></returns>
        bool IsAppxInstalationRequired();

        /// <summary>
        /// This method is used for download diagnostic DNDConfiguration manifest file.
        /// </summary>
        /// <param name="driverType"> type of the content manifest file to be downloaded.</param>
        /// <param name="url"> download url for diagnostic DNDConfiguration manifest file.</param>
        /// <returns> indicates that the manifest file is downloaded if it returns true else return false.</returns>
        bool DownloadDNDConfigurationFileTest1(P.EDriverType driverType, string url);

        /// <summary>
        /// This method is used for checking whether user has elevated previliages and valid warranty.
        /// </summary>
        /// <returns> true if user is elevated user with valid warranty</returns>
        bool IsElevatedAccountWithValidWarranty();

        /// <summary>
        /// This is used for checking whether autoupgrade is in progress
        /// </summary>
        /// <returns></returns>
        bool IsAutoUpgradeInProgress();

        /// <summary>
        /// This method is used to check if Autoupgrade is allowed by user preference.
        /// </summary>
        bool IsAutoUpgradeAllowedByPreference();

        /// <summary>
        /// This method used to save the upload file configuration.
        /// </summary>
        /// 
        void SaveUploadConfiguration();
        /// <summary>
        /// This method is used for download diagnostic DNDConfiguration manifest file.
        /// </summary>
        /// <param name="driverType"> type of the content manifest file to be downloaded.</param>
        /// <param name="url"> download url for diagnostic DNDConfiguration manifest file.</param>
        /// <returns> indicates that the manifest file is downloaded if it returns true else return false.</returns>
        bool DownloadDNDConfigurationFileTest2(P.EDriverType driverType, string url);

        /// <summary>
        /// This method is used for download diagnostic DNDConfiguration manifest file.
        /// </summary>
        /// <param name="driverType"> type of the content manifest file to be downloaded.</param>
        /// <param name="url"> download url for diagnostic DNDConfiguration manifest file.</param>
        /// <returns> indicates that the manifest file is downloaded if it returns true else return false.</returns>
        bool DownloadDNDConfigurationFileTest3(P.EDriverType driverType, string url);

        /// <summary>
        /// This method is used for download diagnostic DNDConfiguration manifest file.
        /// </summary>
        /// <param name="driverType"> type of the content manifest file to be downloaded.</param>
        /// <param name="url"> download url for diagnostic DNDConfiguration manifest file.</param>
        /// <returns> indicates that the manifest file is downloaded if it returns true else return false.</returns>
        bool DownloadDNDConfigurationFileTest4(P.EDriverType driverType, string url);

        /// <summary>
        /// This method is used for download diagnostic DNDConfiguration manifest file.
        /// </summary>
        /// <param name="driverType"> type of the content manifest file to be downloaded.</param>
        /// <param name="url"> download url for diagnostic DNDConfiguration manifest file.</param>
        /// <returns> indicates that the manifest file is downloaded if it returns true else return false.</returns>
        bool DownloadDNDConfigurationFileTest5(P.EDriverType driverType, string url);

        /// <summary>
        /// This method is used for download diagnostic DNDConfiguration manifest file.
        /// </summary>
        /// <param name="driverType"> type of the content manifest file to be downloaded.</param>
        /// <param name="url"> download url for diagnostic DNDConfiguration manifest file.</param>
        /// <returns> indicates that the manifest file is downloaded if it returns true else return false.</returns>
        bool DownloadDNDConfigurationFileTest6(P.EDriverType driverType, string url);

        /// <summary>
        /// This method responsible for checking whether appx version SupportAssist installed.
        /// </summary>
        void CheckIfAppxInstalled();

        /// <summary>
        /// This method is used to check whether the get support tab should be shown.
        /// </summary>
        /// <returns> true if the get support tab is to be shown else false.</returns>
        bool ShowGetSupportTab();

        /// <summary>  
        /// This method is responsible for save AppSettings value.
        /// </summary>
        /// <param name="key">Appsettings key.</param>
        /// <param name="value">value to be saved for the key.</param>
        /// <param name="isEncryptionRequired"> true if we want to encrypt else false (generally only for registration)</param>
        /// <returns>true if value is saved to appsettings else return false</returns>
        bool SaveAppSettingsValue(P.EAppSetting key, string value, bool isEncryptionRequired);
        /// <summary>
        /// This method is responsible to upload support assist log file
        /// </summary>
        void UploadLogFileFirstTime();

        /// <summary>
        /// This method is responsible to create click feed file.
        /// </summary>
        /// <param name="clickFeedLogs">Click feed logs object.</param>
        void GenerateClickFeedFileFromCore(ClickFeedLogs clickFeedLogs);

        /// <summary>
        /// This method gets the pc doctor script mapping.
        /// </summary>
        /// <param name="scriptType">Diagnostic flow type.</param>
        /// <param name="iScriptType">Script type.</param>
        /// <returns></returns>
        string GetPcdrScriptMapping(DiagnosticFlowType scriptType = DiagnosticFlowType.BSOD, string iScriptType = null);

        /// <summary>
        /// This method gets the Notification item from database.
        /// </summary>
        /// <param name="queueId">queueId</param>
        /// <returns>NotificationModel</returns>
        NotificationModel GetNotification(long queueId);

        /// <summary>
        /// This method gets the device details.
        /// </summary>   
        /// <returns>DeviceDetails</returns>
        DeviceDetails GetDeviceDetails();

        /// <summary>
        /// Save System Country based on system details
        /// </summary>
        /// <param name="countryCode"></param>
        void SaveSystemCountry(string countryCode);

        /// <summary>
        /// This method is used to save the configuration properties in to database
        /// </summary>
        /// 
        void SaveConfigurationDetails();

        /// <summary>
        /// This method responsible for getting the PC Doctor language
        /// </summary>
        string GetPcDrLanguage();

        /// <summary>
        /// This method responsible for getting the language
        /// </summary>
        string GetLanguage();
        /// <summary>
        /// This method is used to Get Warranty Timeline-Languange Mapping
        /// </summary>
        void SaveWarrantyFeatureMappings();

        /// <summary>
        /// This method updates warranty info online or locally based on availability of internet.
        /// </summary>
        /// <param name="isInternetAvailable">Plays significant role in both gui and non gui mode.
        ///  It tells availability of internet in CSNotAlive\other error condition.</param>
        /// <returns>warranty>Used for displaying warranty info</returns>
        Warranty ForcilyUpdateWarranty(out bool isInternetAvailable);

        /// <summary>
        /// This method updates warranty info online or locally based on availability of internet.
        /// </summary>
        /// <returns>warranty info</returns>
        Warranty UpdateWarranty();

        /// <summary>
        /// This method responsible for identifying whether system maintenance mode is enabled or not.
        /// </summary>
        /// <returns> true if maintenance mode is enabled </returns>
        bool IsSystemInMaintenanceMode();

        /// <summary>
        /// This method responsible for identifying whether system 10S mode is enabled or not.
        /// </summary>
        /// <returns> true if device is in 10S mode </returns>
        bool Is10SModeEnabled();

        /// <summary>
        /// This method responsible for identifying whether SRE is enabled or not.
        /// </summary>
        /// <returns> true if SRE is enabled </returns>
        bool IsSREEnabled();

        /// <summary>
        /// This method responsible for identifying whether Bradbury is enabled or not.
        /// </summary>
        /// <returns> if device received Bradbury support from server </returns>
        bool IsBradburyEnabled();

        /// <summary>
        /// This method responsible for sending Bradbury support request to server 
        /// </summary>
        void RetryBradburySupport();

        /// <summary>
        /// This method responsible for identifying whether case had ran for more than 24 hours or not.
        /// </summary>
        /// <returns> true if case query ran beyond 24 hours </returns>
        bool IsCaseQueryRunBeyond24Hours();

        /// <summary>
        /// This method creates cases and pushes notifications.
        /// </summary>
        void CreateCaseandPushNotifications();
        /// <summary>
        /// This method is used to do the registration with connected SDK.
        /// </summary>
        bool RegistrationWithServer();
        /// <summary>
        /// This method is used to update connected SDK with different event data.
        /// </summary>
        void UpdateServer();
        /// <summary>
        /// This method is used to deregister from connected SDK based on the input.
        /// </summary>
        bool DeRegisterFromServer();
        /// <summary>
        /// This method is used to check user registration in server.
        /// </summary>
        bool IsUserRegistered();
        /// <summary>
        /// This method responsible for downloading system images
        /// </summary>
        /// <param name="uwpImagePath">Uwp image path for modern UX</param>
        void DownloadSystemImages(string uwpImagePath = "");

        /// <summary>
        /// This method is used to upload the log file.
        /// </summary>
        /// <returns> Indicates the operation has completed or not.</returns>
        bool UploadLogFile(bool isPeriodicUpload, bool forceUpload = false);
        /// <summary>
        /// This method responsible for updating the clickfeed information to server 
        /// </summary>
        /// <param name="IsOnDemand"></param>
        void UploadClickFeedLogFile(bool IsOnDemand);

        /// <summary>
        /// This method is used to integrate hot key with pre launch drivers
        /// </summary>
        bool LaunchTorritixConnectToEnableHotKey(out bool isPasscodeAvailable);

        /// <summary>
        /// This method responsible for validating AgentToolKit status
        /// </summary>
        /// <returns></returns>
        bool IsAgentToolKitRunning();

        /// <summary>
        /// This method responsible for uploading Print Logs file to server for AgentToolKit
        /// </summary>
        void UploadFileForAgentToolKit();

        /// <summary>
        /// This method gets the user language display information.
        /// </summary>
        /// <returns>Language info</returns>
        string GetLanguageInfo();

        /// <summary>
        /// This method is used to get the SA entitlement details.
        /// </summary>
        void GetEntitlementForSupportAssist();

        /// <summary>
        /// This method responsible for saving Toolkit details according to locale
        /// </summary>
        void SaveToolKitDetails();

        /// <summary>
        /// This method responsible for deleting take over notification from Action Center on uninstallation of SupportAssist.
        /// </summary>
        /// 
        void DeleteNotificationsfromActionCenter();

        /// <summary>
        /// This method is used to get the torritix connect Session details.
        /// </summary>
        bool GetTorritixConnectSessionIfActive();

        /// <summary>
        /// This method is to check whether renewable period get enabled by checking control logic related to Sa flow.
        /// </summary>
        /// <param name="renewablePeriodFlow">Renewable Period flow type.</param>
        /// <returns> true if control logic is enabled.</returns>
        bool CheckControlLogic(ERenewablePeriodFlow renewablePeriodFlow);

        /// <summary>
        /// This method is used to get the latest Hash DB path.
        /// </summary>
        string GetLatestHashDbPath();

        /// <summary>
        /// this method is responsible to return the service tag.
        /// </summary>
        /// <returns></returns>
        string GetServiceTag();

        /// <summary>
        /// This method responsible to upload failure files and clear it.
        /// </summary>
        void UploadFailureFiles();
        /// <summary>
        /// This method is to get query Rules Action status.
        /// </summary>
        string GetIfSATCDownAndOpenCaseExists();

        /// <summary>
        /// Get is Hot key Enabled, It will return Setting Value 
        /// if setting value is not available it will return false
        /// </summary>
        /// <returns>True or False</returns>
        bool IsHotKeyEnabled();

        /// <summary>
        /// Checks is Dellconnect already active
        /// </summary>
        /// <returns></returns>
        bool CheckTorritixConnectStatus();

        /// <summary>
        /// Save Dellconnect status
        /// </summary>
        /// <returns></returns>

        void SaveTorritixConnectStatus(string status);


        /// <summary>
        /// This method responsible for generating MetaData which later used to upload file to server.
        /// </summary>
        void CreateMetaDataFile(string path, string batchId, bool customerFilePresent = false);

        /// <summary>
        /// Save SupportAssist EULA accepted time and status
        /// </summary>
        /// <param name="isSAUpdate"></param>
        void UpdateSAEula(bool isSAUpdate);

        /// <summary>
        /// This method is to notify user about sa update notification.
        /// </summary>
        /// <param name="notificationName"></param>
        void NotifyUser(string notificationName);

        /// <summary>
        /// This method is for identifying the country is CHINA or not
        /// </summary>
        /// <returns></returns>
        bool IsChinaCountry();

        /// <summary>
        /// This method is used to perform operation based on toast notification
        /// </summary>
        /// <param name="queueId"></param>
        void PerformUpdateBasedOnToast(int queueId);
        /// <summary>
        /// Save proxy
        /// </summary>
        /// <param name="proxy"></param>
        void SaveProxy(string proxy);
        /// <summary>
        /// This method used to upload manual log files to server.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        bool UploadManualLogs(string path);
        /// <summary>
        /// This method is to Show Post Uninstall Notification.
        /// </summary>
        void ShownNotificationAfterSystemRestart();

        /// <summary>
        /// This method is to push notification for 10S mode.
        /// </summary>
        void PushNotifcationfor10s();

        /// <summary>
        /// This method is to get NotificationQueue of specified queueId.
        /// </summary>
        /// <param name="queueId"></param>
        /// <returns></returns>
        string GetNotificationQueueById(string queueId);

        /// <summary>
        /// This method is to download manifest required for diagnostics.
        /// </summary>
        /// <param name="driverType"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        bool DownloadDNDConfigurationFile(P.EDriverType driverType, string url);
        /// <summary>
        /// This method is to get installed version of CPC Supportassist.
        /// </summary>
        /// <returns></returns>
        string GetInstalledVersion();

        /// <summary>
        /// This method returns true if there is any pending takeover notifications, otherwise returns false
        /// </summary>
        bool CheckTakeOverNotificationPresent();

        /// <summary>
        /// This method prepares and sends a takeover notification for PCDr alone.
        /// </summary>
        void GetPCDrTakeOverNotification();

        /// <summary>
        /// Levarages OS for finding whether UI is running or not
        /// </summary>
        /// <returns></returns>
        bool CheckIfUIIsRunning();

        /// <summary>
        /// To launch UI.
        /// </summary>
        /// <param name="args">Command Line Arguments</param>
        /// <returns></returns>
        bool LaunchUI(CommandLineArgs args);

        /// <summary>
        /// Handles the UI instance for the given page.
        /// </summary>
        /// <param name="Page">Page to be handled</param>
        void HandleUIInstance(string Page);

        /// <summary>
        /// This method is to save system country information.
        /// </summary>
        void SaveSystemCountryInformation();

        /// <summary>
        /// This method is used to encrypt and store regID
        /// </summary>
        /// <param name="registrationId"></param>
        /// <param name="isUpdate">we are saving this for future recovery of regID when upgrading from version 4.x to 4.y </param>
        void EncryptAndWriteRegistrationID(string registrationId, bool isUpdate);

        /// <summary>
        /// This method responsible updating the notification status in notificationqueue table and if any delay in saving, it will retry based upon retry count setting
        /// </summary>
        /// <param name="notificationModel">NotificationModel</param>
        void UpdateNotificationStatus(NotificationModel notificationModel);

        /// <summary>
        /// This method checks for open cases.
        /// </summary>
        /// <returns></returns>
        bool CheckForOpenCases();

        /// <summary>
        /// This method creates push notification for open case.
        /// </summary>
        void CheckCaseStatusandPushNotification(List<CaseDetails> lstPhCaseDetails);

        /// <summary>
        /// This method used to upload FORCE files to server.
        /// </summary>
        /// <returns></returns>
        bool UploadForceLogFile();

        /// <summary>
        /// This method is to optimize takeover notifications.
        /// </summary>
        void OptimizeSystemTakeOverNotification(bool isFromDailyTask = false);

        /// <summary>
        /// This method is used to launch toolkit.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        string LaunchToolKit(List<string> args);

        /// <summary>
        /// This method pushes take over notification to Server.
        /// </summary>
        void PushTakeOverNotification(bool isNotificationPresent);

        /// <summary>
        /// To set flag upon receinving InitiAgentTakeOver with isForced =true
        /// </summary>
        bool isPcDrForced { set; get; }


        /// <summary>
        /// To avoid force ignored flag is false being cleared while performing CheckForWarranty during install
        /// </summary>
        bool isTakeOverNotificationEvaluationDone { set; get; }
        /// <summary>
        /// To avoid extension not registered in chrome browser
        /// </summary>
        bool isInitExtensionSent { set; get; }
        /// <summary>
        /// To wait UI when event occur
        /// </summary>
        bool isUIWait { set; get; }

        /// <summary>
        /// This boolean is used to handle the case when core is killed in the middle of new warranty list 
        /// in the next run it needs to be called.
        /// </summary>
        bool isWarrantyListCallRequired { get; set; }

        /// <summary>
        /// To wait until UI warranty check response come back
        /// </summary>
        AutoResetEvent warrantyCheckEvent { get; set; }

        /// <summary>
        /// Session change event
        /// </summary>
        /// <param name="sessionChangeReason"></param>
        void OnSessionChange(SessionChangeReason sessionChangeReason);

        /// <summary>
        /// This method is to launch the UWP app.
        /// </summary>
        void AutoLaunchUWPApp();

        /// <summary>
        /// For Checking take over notification and save it in localdatabase
        /// </summary>
        void ChekForTakeOverNotification();

        /// <summary>
        /// To know whether is it going to launch for first time only or already ui has been launched
        /// </summary>
        bool isUILaunch { set; get; }

        /// <summary>
        /// To handle toast click for normal takeover case and pcdr toast to perform normal or paralleltakeover
        /// </summary>
        bool isToasterClickForPcDr { set; get; }

        /// <summary>
        /// To check whether takeover notification is present or not
        /// </summary>
        bool isNotificationPresent { set; get; }

        /// <summary>
        /// This will be used for passing queueid near UI side for processing toaster internally
        /// </summary>
        long ToasterQueueId { set; get; }

        /// <summary>
        /// To Keep hold of launch arguments from toast popup menu
        /// </summary>
        string launchArguments { set; get; }

        /// <summary>
        /// To launch UI based on arguments received
        /// </summary>
        /// <param name="args"></param>
        void FormArgumentsAndLaunchUI(CommandLineArgs args);

        /// <summary>
        /// Gets the Agent ToolKit Installation Path.
        /// </summary>
        /// <returns></returns>
        string GetAgentToolKitPath();

        /// <summary>
        /// Closes the UI for the given flow type.
        /// </summary>
        /// <param name="flowType"></param>
        /// <returns></returns>
        bool CloseUI(string flowType);

        /// <summary>
        /// Gets the browser Proxy User Credentials.
        /// </summary>
        /// <returns></returns>
        string GetUserProxyAsString();

        /// <summary>
        /// This method is used to Get Feature Dependency Mapping
        /// </summary>
        void SaveFeatureMappings();

        /// <summary>
        /// This method check if the feature is availbale based on configuration logic
        /// </summary>
        /// <param name="feature">Feature to be checked</param>
        /// <returns>returns true or false</returns>
        bool IsFeatureAvailable(ESupportAssistFeatures feature);

        /// <summary>
        /// This method used to get takeover notification bypass value based on notification type
        /// </summary>
        /// <param name="takeOverNotificationCategory">takeOverNotificationCategory</param>
        /// <param name="takeOverNotificationType">takeOverNotificationType</param>
        /// <returns>returns true or false</returns>
        bool IsTakeOverNotificationAllowedForNonAdmin(string takeOverNotificationCategory, string takeOverNotificationType = null);

        /// <summary>
        /// This method is to save system details
        /// </summary>
        void SaveSystemDetails();

        /// <summary>
        /// This method is used to save the behaviour mapping.
        /// </summary>
        void SaveBehaviourMapping();

        /// <summary>
        /// This method is used to save the constants mapping.
        /// </summary>
        void SaveConstantsMapping();

        /// <summary>
        /// This method is used to update the Takeover notification file path.
        /// </summary>
        /// <param name="takeOverNotificationUpdate">Enum identifier to specify the fetch logic</param>
        void UpdateTakeOverNotificationFilePath(ETakeOverNotification takeOverNotificationUpdate);
        /// <summary>
        /// This method is to ValidateWarranty
        /// </summary>
        /// <returns></returns>
        Warranty ValidateWarranty();

        /// <summary>
        /// This method reads the data from json file for remediation software scan.
        /// </summary>
        /// <param name="fileName">The name of the file to read.</param>
        /// <returns>Returns the software scan log activity.</returns>
        List<SoftwareScanActivityLogs> ReadFromJsonFile(string fileName);


        /// <summary>
        /// Create softwarescan logs file name.
        /// </summary>
        /// <param name="scanFileName">scanFile name.</param>
        /// <param name="scanFolderName">scanfolder name.</param>
        /// <returns>file name as string.</returns>
        string CreateFileNameForSoftwareScan(string scanFileName, string scanFolderName);

        /// <summary>
        /// This method prepares software scan for outgoing message
        /// </summary>
        /// <param name="softwareScan">softwareScan object.</param>
        SoftwareScan SoftwareScanMetaDataPreparation(SoftwareScan softwareScan);

        /// <summary>
        /// This method prepares software scan activity logs for outgoing message.
        /// </summary>
        /// <param name="request">Request object.</param>
        void SoftwareScanActivityLogPreparation(BaseModel request = null);

        /// <summary>
        /// This method initiates the flow for auto upgrade from diagnostics volume success or failure.
        /// </summary>
        /// <param name="processArgument"> Telemetry related argument for diagnostics status.</param>
        void InitiateAutoUpgrade(EProcessArgument processArgument);
        /// <summary>
        /// Launches updated Migration UI from AgentToolKit Location
        /// </summary>
        void AutoLaunchMigrationHomePage();

        /// <summary>
        /// This method is used to help retry warranty request based on the parameter passed to identify the request type.
        /// </summary>
        /// <param name="type">Enum params identifing the warranty request type</param>
        /// <returns>returns true/false for iterative checks</returns>
        bool RetryWarrantyCall(System.Enum type);

        /// <summary>
        /// Method to find whether tech direct scan is inprogress.
        /// </summary>
        /// <returns></returns>
        bool IsTechDirectScanInProgress();

        /// <summary>
        ///  Check is UI enabled to display or not from policy, if UI Is disabled rest of the ScheduleScan feature will not work.
        /// </summary>
        /// <returns></returns>
        bool IsShowUserInterface();

        /// <summary>
        ///  This function is to check ScheduleScanUserInterface feature enabled or not from policy.
        /// </summary>
        /// <returns></returns>
        bool IsScheduleScanUIEnabled();
        /// <summary>
        /// Trigger RunAllScan
        /// </summary>
        void TriggerRunAllScan();

        /// <summary>
        /// To save error code information depend on url and end point details
        /// </summary>
        /// <returns></returns>
        bool SaveErrorCodeInfo();

        /// <summary>
        /// Method to find whether schedule scan is inprogress.
        /// </summary>
        /// <returns></returns>
        bool IsScheduleScanInProgress();

        /// <summary>
        /// Save the default value n database for schedule scan user interface.
        /// </summary>
        void SaveScheduleScanUserInterfaceDefaultValue();

        /// <summary>Update Schedule Scan status with respect to SupportAssistUI process is
        /// running or not.
        /// If SupportAssistUI is running that mean TechDirect job is in progress,
        /// otherwise we can start a new scan.
        /// </summary>
        void UpdateScheduleScanStatus();

        /// <summary>
        /// This module is used to check SupportAssistUI process is running or not.
        /// </summary>
        bool IsUIRunning();

        /// <summary>
        /// Signals the Excalibur reset event.
        /// </summary>
        void SignalExcalburResetEvent();

        /// <summary>
        /// Initializes Excalibur with the given request.
        /// </summary>
        /// <param name="request">Request object.</param>
        /// <returns></returns>
        bool InitializeExcalibur(BaseModel request);

        /// <summary>
        /// Forms the basic Excalibur request.
        /// </summary>
        /// <param name="Command">Command name.</param>
        /// <param name="MessageId">Message id.</param>
        /// <returns></returns>
        BaseModel FormExcaliburBasicRequest(string Command, string MessageId);

        /// <summary>
        /// Processes the device asset details.
        /// </summary>
        void ProcessDeviceAssetDetails();

        /// <summary>
        /// Processes the Excalibur takeover notification.
        /// </summary>
        void ProcessExcaliburTakeOverNotification();

        /// <summary>
        /// Saves the device details.
        /// </summary>
        void SaveDeviceDetails();
    }
        #endregion
}
