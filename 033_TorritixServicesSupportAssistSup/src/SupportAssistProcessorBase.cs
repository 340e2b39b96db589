/*
 * Holds the shared core of the agent's processor. The constructor keeps only the key provider;
 * Unity fills the [Dependency] properties after construction, so methods that use them work only
 * once the container has injected them. Edition-specific behaviour comes from the abstract hooks,
 * which the shared methods of this partial class call. Mutable flags, warrantyCheckEvent and
 * launchArguments hold the running agent's state between calls. _excaliburResetEvent and
 * _excaliburLock work with InitializeExcalibur so that one blocking exchange runs at a time, and
 * the small queries turn absent values into false or empty strings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DriverManager;
using Torritix.Services.SupportAssist.LormeNo;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Notification;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.SystemDetailsProvider;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// The agent's business operations shared by the editions (ISupportAssistProcessor): warranty and
    /// registration, uploads, UI launch and notifications, rule-set imports, device details. The
    /// edition's processor supplies the hooks declared abstract here. Split over the files
    /// SupportAssistProcessorBase*.cs.
    /// </summary>
    public abstract partial class SupportAssistProcessorBase : ISupportAssistProcessor
    {
        /// <summary>
        /// The name has no .exe, as GetProcessesByName expects, and any process with this name
        /// counts as the UI.
        /// </summary>
        internal const string UIProcessName = "SupportAssistUI";

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SupportAssistProcessorBase), string.Empty);

        /// <summary>
        /// Released when the backup service (Excalibur) answered the request InitializeExcalibur sent.
        /// </summary>
        private readonly AutoResetEvent _excaliburResetEvent = new AutoResetEvent(false);

        /// <summary>
        /// Held by InitializeExcalibur for the whole send-and-wait, so only one request waits on
        /// the event.
        /// </summary>
        private readonly object _excaliburLock = new object();

        protected SupportAssistProcessorBase(IKeyProvider supportAssistKeyProvider)
        {
            SupportAssistKeyProvider = supportAssistKeyProvider;
        }

        #region Dependencies

        internal IKeyProvider SupportAssistKeyProvider { get; }

        /// <summary>
        /// These properties are injected by Unity after the constructor, so they are still null
        /// inside it.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public IRepository Repository { get; set; }

        [Dependency]
        public ICommunication Communication { get; set; }

        [Dependency]
        public IAnonymousRegistration anonymousRegistration { get; set; }

        [Dependency]
        public ISupportAssistProcessorUtility supportAssistProcessorUtility { get; set; }

        [Dependency]
        public INotificationManager NotificationManager { get; set; }

        [Dependency]
        public IServiceWindowLauncher ServiceWindowLauncher { get; set; }

        [Dependency]
        public ILaunchProcessArguments LaunchProcessArguments { get; set; }

        [Dependency]
        public ISupportAssistPackage SupportAssistPackage { get; set; }

        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public IDeviceDetailsProvider DeviceDetailsProvider { get; set; }

        [Dependency]
        public ILanguageProvider LanguageProvider { get; set; }

        [Dependency]
        public IPrivacySettingsCheck PrivacySettingsCheck { get; set; }

        [Dependency]
        public IEncryptionDecryption Encrypter { get; set; }

        [Dependency]
        public IDDVSummaryInfo DDVSummaryInfo { get; set; }

        [Dependency]
        public IDDVSettings DDVSettings { get; set; }

        [Dependency]
        public IDriverManager DriverManager { get; set; }

        [Dependency]
        public IFeatureMappingFileReader FeatureMappingFileReader { get; set; }

        [Dependency]
        public IWarrantyFeatureMappingFileReader WarrantyFeatureMappingFileReader { get; set; }

        [Dependency]
        public IBehaviourMappingFileReader BehaviourMappingFileReader { get; set; }

        [Dependency]
        public IConstantsMappingFileReader ConstantsMappingFileReader { get; set; }

        [Dependency]
        public IPCDRScriptMappingFileReader PCDRScriptMappingFileReader { get; set; }

        #endregion

        #region State of the running agent

        public bool isTakeOverCallFromUI { get; set; }

        public bool isLastNotificationPcdr { get; set; }

        public bool isPcDrForced { get; set; }

        public bool isTakeOverNotificationEvaluationDone { get; set; }

        public bool isInitExtensionSent { get; set; }

        public bool isUIWait { get; set; }

        public bool isWarrantyListCallRequired { get; set; }

        /// <summary>
        /// Created unsignalled. Each Set releases one waiter, and the event then resets itself.
        /// </summary>
        public AutoResetEvent warrantyCheckEvent { get; set; } = new AutoResetEvent(false);

        public bool isUILaunch { get; set; }

        public bool isToasterClickForPcDr { get; set; }

        public bool isNotificationPresent { get; set; }

        public long ToasterQueueId { get; set; }

        /// <summary>
        /// The last argument string FormArgumentsAndLaunchUI handed to LaunchUIProcess.
        /// </summary>
        public string launchArguments { get; set; }

        /// <summary>
        /// How long InitializeExcalibur waits for the backup service's answer.
        /// </summary>
        public TimeSpan ExcaliburReplyTimeout { get; set; } = TimeSpan.FromSeconds(30);

        #endregion

        #region Edition hooks

        public abstract bool SaveAppSettingsValue(EAppSetting key, string value, bool isEncryptionRequired);

        public abstract Warranty ValidateWarranty();

        public abstract bool CheckControlLogic(ERenewablePeriodFlow renewablePeriodFlow);

        public abstract void InitiateAutoUpgrade(EProcessArgument processArgument);

        public abstract void AutoLaunchMigrationHomePage();

        public abstract void AutoLaunchUWPApp();

        public abstract bool RetryWarrantyCall(Enum type);

        public abstract bool DeRegisterFromServer();

        public abstract bool IsTechDirectScanInProgress();

        /// <summary>
        /// Receives the text built by FormArgumentsAndLaunchUI, trimmed or not as
        /// CheckStatusToFormArguments decided.
        /// </summary>
        public abstract void LaunchUIProcess(string arg);

        public abstract void OptimizeSystemTakeOverNotification(bool isFromDailyTask = false);

        public abstract bool CheckForOpenCases();

        public abstract void CheckCaseStatusandPushNotification(List<CaseDetails> lstPhCaseDetails);

        public abstract bool IsShowUserInterface();

        public abstract bool IsScheduleScanUIEnabled();

        public abstract bool ManualUpgrade();

        public abstract bool IsCaseQueryRunBeyond24Hours();

        public abstract void CreateCaseandPushNotifications();

        /// <summary>
        /// A folder of the edition: InstallDIR, DNDConfig, TechnicianToolkit, ClickFeed, Driver.
        /// </summary>
        internal abstract string GetFolderPath(string key);

        internal abstract SupportAssistAgentConfiguration GetSupportAssistAgentConfiguration(Dictionary<string, List<RenewablePeriodConfig>> renewablePeriodConfig);

        internal abstract string GetVersion();

        /// <summary>
        /// Writes the metadata file of the technician toolkit's logs.
        /// </summary>
        internal abstract void SoftwareScanMetaDataPreparation();

        internal abstract void SetUserConsent(Warranty warranty);

        internal abstract bool SaveFailureUploads(Uploads uploads, bool isPeriodicUpload);

        internal abstract FusDetails UploadFile(string logFileUploadPackage, CustomerContact customerContact, bool isPeriodicUpload, string accessToken, DeviceDetails deviceDetails, bool isAzureUploadAvailable, bool isClickFeedUpload = false);

        internal abstract void CheckRegistrationAndUploadFiles(IEnumerable<Uploads> pendingUploads, CustomerContact customerContact, string accessToken, DeviceDetails deviceDetails);

        internal abstract string GetSourceType();

        /// <summary>
        /// Gets the full argument text, leading space included, before any trim.
        /// </summary>
        internal abstract bool IsValidCommandLineArgs(string commandLineArgs);

        internal abstract bool CheckNotificationStatus(CommandLineArgs args);

        internal abstract bool CheckActionStatus(CommandLineArgs args);

        internal abstract bool CheckStatusToFormArguments(CommandLineArgs args);

        internal abstract bool CheckAdminPrivilege();

        internal abstract string CheckSRECertificate();

        /// <summary>
        /// GetNotification calls this with a non-null notification and uses the filled object it
        /// gets back through ref.
        /// </summary>
        internal abstract void SetNotificationDetails(ref NotificationModel notification);

        internal abstract void TriggerServiceTagChangeActions(DeviceDetails device);

        #endregion

        #region Small queries

        public DeviceDetails GetDeviceDetails()
        {
            return DataAccess.GetDeviceDetails();
        }

        public string GetServiceTag()
        {
            // A missing device record gives an empty string.
            return DataAccess.GetDeviceDetails()?.ServiceTag ?? string.Empty;
        }

        public string GetInstalledVersion()
        {
            return DataAccess.GetInstalledVersion();
        }

        public bool IsUserRegistered()
        {
            return DataAccess.IsUserRegistered();
        }

        public bool Is10SModeEnabled()
        {
            return DataAccess.IsWin10S;
        }

        public bool IsSREEnabled()
        {
            return Communication.IsSREEnabled();
        }

        public bool IsBradburyEnabled()
        {
            return Communication.IsBradburyEnabled();
        }

        public bool IsFeatureAvailable(ESupportAssistFeatures feature)
        {
            return DataAccess.IsSAFeatureAvailable(feature);
        }

        public bool IsHotKeyEnabled()
        {
            // Only a case-insensitive "True" enables the hot key; a missing or any other setting
            // counts as off.
            return string.Equals(ApplicationConfiguration.AppSettings.EnableHotKey, bool.TrueString, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True while the maintenance mode that started at MAINTENANCE_MODE_START_TIME (Unix seconds)
        /// lasts: 24 hours.
        /// </summary>
        public bool IsSystemInMaintenanceMode()
        {
            string startTime = DataAccess.GetAppSettingValue(EAppSetting.MAINTENANCE_MODE_START_TIME);
            // A missing or non-numeric start time gives false. A start 23 hours ago gives true,
            // while 25 hours ago gives false.
            return long.TryParse(startTime, out long seconds) && seconds.ConvertToSystemDateTimeFromUnixTimeStamp().AddHours(24) > DateTime.Now;
        }

        public bool IsChinaCountry()
        {
            string country = DataAccess.GetAppSettingValue(EAppSetting.SystemCountry);
            // The stored country wins, and only when it is empty does the machine's current region
            // decide. The comparison ignores case, so "cn" gives true.
            return string.Equals(string.IsNullOrEmpty(country) ? System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName : country, "CN", StringComparison.OrdinalIgnoreCase);
        }

        public bool ShowGetSupportTab()
        {
            // The feature must be present and also allowed for the current entitlement.
            return DataAccess.IsSAFeatureAvailable(ESupportAssistFeatures.GetSupport) && DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.GetSupport);
        }

        public string GetChatUrlInformation()
        {
            // Empty unless chat is allowed. A missing ChatUrl constant also gives empty.
            return DataAccess.ShowChatUrl() ? DataAccess.GetConstantValue("ChatUrl") ?? string.Empty : string.Empty;
        }

        /// <summary>
        /// "TRUE" while the network is down and a case is open (the user is sent to the open case).
        /// </summary>
        public string GetIfSATCDownAndOpenCaseExists()
        {
            // bool.ToString gives "True" or "False", upper-cased here to "TRUE" or "FALSE".
            return (!Communication.IsNetworkConnectionAvailable() && DataAccess.IsCaseExist()).ToString().ToUpper();
        }

        public bool CheckAvailableSpace(string filePath)
        {
            // 1 GiB. The test is strictly greater, so exactly 1,073,741,824 free bytes fails.
            const long requiredBytes = 1024L * 1024 * 1024;
            try
            {
                // Uses the root of the full path, so a relative path resolves against the current
                // directory. A bad path or a drive that can't be read lands in the catch and gives
                // false.
                var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(filePath)));
                return drive.AvailableFreeSpace > requiredBytes;
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to read the free space of " + filePath + ": " + ex.Message);
                return false;
            }
        }

        public string GenerateHashForFile(string fileName)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
            using (FileStream stream = File.OpenRead(fileName))
            {
                // Returns the upper-case hex of the SHA-256 hash without dashes, 64 characters. A
                // missing file throws out of this method.
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }

        public bool IsAutoUpgradeInProgress()
        {
            // Either the stored flag or any running SupportAssistInstaller process counts as an
            // upgrade in progress.
            return string.Equals(DataAccess.GetAppSettingValue(EAppSetting.IsAutoUpgradeInitialized), bool.TrueString, StringComparison.OrdinalIgnoreCase)
                || Process.GetProcessesByName("SupportAssistInstaller").Length > 0;
        }

        public bool IsAutoUpgradeAllowedByPreference()
        {
            // Only an explicit "False" turns auto-upgrade off; a missing preference allows it.
            return !string.Equals(DataAccess.GetPreferenceValue(EPreference.SaAutoUpdate), bool.FalseString, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsElevatedAccountWithValidWarranty()
        {
            Warranty warranty = DataAccess.GetWarranty();
            // Needs admin, a Valid or FailSafe status and an expiry not yet passed by local time.
            // A missing warranty gives false.
            return CheckAdminPrivilege() && warranty != null
                && (warranty.Status == EWarrantyStatus.Valid || warranty.Status == EWarrantyStatus.FailSafe)
                && warranty.ExpiryDate >= DateTime.Now;
        }

        public bool IsScheduleScanInProgress()
        {
            // Stored as text, and only "TRUE" in any case counts.
            return string.Equals(DataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.IsScheduleScanInProgress), "TRUE", StringComparison.OrdinalIgnoreCase);
        }

        public void SaveScheduleScanUserInterfaceDefaultValue()
        {
            // Stored as "TRUE" or "FALSE", the form IsScheduleScanInProgress reads.
            DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.IsScheduleScanUIEnabled, IsScheduleScanUIEnabled().ToString().ToUpper(), false);
        }

        /// <summary>
        /// A scheduled scan marked in progress while no UI runs can't be running: the mark is cleared, so a
        /// new scan may start.
        /// </summary>
        public void UpdateScheduleScanStatus()
        {
            if (IsScheduleScanInProgress() && !IsUIRunning())
            {
                DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.IsScheduleScanInProgress, "FALSE", false);
            }
        }

        public bool IsUIRunning()
        {
            return CheckIfUIIsRunning();
        }

        public bool CheckIfUIIsRunning()
        {
            return Process.GetProcessesByName(UIProcessName).Length > 0;
        }

        public bool IsAgentToolKitRunning()
        {
            // The process name is the toolkit path's file name without its extension, so a path
            // ending in Toolkit.exe looks for Toolkit.
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(GetAgentToolKitPath())).Length > 0;
        }

        public string GetAgentToolKitPath()
        {
            return GetFolderPath("TechnicianToolkit");
        }

        public string GetUserProxyAsString()
        {
            // Serializes whatever DataAccess returns, so a null proxy becomes the text "null".
            return Newtonsoft.Json.JsonConvert.SerializeObject(DataAccess.GetProxy());
        }

        public void SaveProxy(string proxy)
        {
            // Text that isn't valid JSON makes DeserializeObject throw before anything is saved.
            DataAccess.SaveProxyDetails(Newtonsoft.Json.JsonConvert.DeserializeObject<Proxy>(proxy), false);
        }

        public string GetLatestHashDbPath()
        {
            var hashDb = DataAccess.GetLatestHashDbDetails();
            if (hashDb == null)
            {
                return string.Empty;
            }
            // The hash db is marked as shared before its path is returned, and only when a record
            // exists.
            DataAccess.UpdateIsSRESharedHashDbDetails(true);
            return hashDb.Path ?? string.Empty;
        }

        #endregion
    }
}

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    public abstract partial class SupportAssistProcessorBase
    {
        /// <summary>
        /// Asks the DDV collector for a new summary file at once (after its services restarted).
        /// </summary>
        internal void GenerateDDVSummaryFileimmediately()
        {
            try
            {
                // Any exception is logged and swallowed, so the caller continues either way.
                new DDVPerformanceMode().GenerateSummary();
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to have the DDV summary generated", ex);
            }
        }
    }
}
