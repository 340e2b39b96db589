/*
 * Declares IDataAccess, the single contract through which the agent reads and writes its stored
 * state: feature, behaviour and constants mappings, settings and preferences, tokens and proxy,
 * warranty, device and contact records, alerts, cases, scan results, drivers, restore points,
 * notifications, migrations and backed-up reference tables. Most write and delete members return
 * bool, read members return domain-model objects or lists, and history queries take a start and
 * end DateTime. A string batch id ties alert work together across SaveBatchDetails,
 * SaveAlertDetails, SaveFusDetails, GetFusId, UpdateEnqueBatches, UpdateAlertStatus and
 * DeleteFailureUploads. Purge members take an int frequency.
 */
#region Using Directives

using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using System;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.AutoUpgradeHelper;


#endregion Using Directives

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    /// <summary>
    /// Callers depend on this interface rather than a concrete class, so any new member added here
    /// must be implemented by every class that implements it, or the build fails.
    /// </summary>
    public interface IDataAccess
    {
        bool IsCriticalAlertExists();
        /// <summary>
        /// Three feature checks exist side by side: this one takes only the feature,
        /// IsBehaviourAvailable also takes the admin flag, and IsFeatureAvailableForEntitlement
        /// checks against entitlement, so pick the one matching the rule being enforced.
        /// </summary>
        bool IsSAFeatureAvailable(ESupportAssistFeatures feature);
        bool SaveFeatureAvailbilityMapping(FeatureMapping featureMapping);
        FeatureMappingEntity GetFeatureDetials(ESupportAssistFeatures feature);
        void SaveSystemInfo();
        /// <summary>
        /// Because isUserAdmin is an argument, the same feature can give different answers for
        /// admin and non-admin callers.
        /// </summary>
        bool IsBehaviourAvailable(ESupportAssistFeatures feature, bool isUserAdmin);
        bool SaveBehaviourMapping(BehaviourMappings behaviourMappings);
        /// <summary>
        /// Constants mappings are saved together with an EProjectType, so the same mapping set can
        /// be stored for different project types.
        /// </summary>
        bool SaveConstantsMapping(ConstantsMappings constantsMappings, EProjectType projectType);
        bool IsFeatureAvailableForEntitlement(ESupportAssistFeatures feature);
        void RemoveAllWarrantyFeatureMapping();
        /// <summary>
        /// GetAppSettingValue returns only the string value, while GetAppSetting returns the whole
        /// AppSettings entity for the same key.
        /// </summary>
        string GetAppSettingValue(EAppSetting appSetting);
        AppSettings GetAppSetting(EAppSetting appSetting);
        bool IsBatchProcessed(string batchId);
        DomainModel.Proxy GetProxy();
        /// <summary>
        /// isPasswordEncrypted defaults to false, so a caller that omits it is treated as passing
        /// false.
        /// </summary>
        bool SaveProxyDetails(DomainModel.Proxy proxy, bool isPasswordEncrypted = false);
        /// <summary>
        /// Unlike the proxy and app-setting save members, the encryption flag here has no default
        /// and every caller must pass it.
        /// </summary>
        bool SaveTokens(DomainModel.MyAccountToken tokens, bool isencrypted);
        /// <summary>
        /// Saving and reading the DDV timestamp form a pair; GetDDVLastTimeStamp returns a
        /// DateTime, not a nullable, so the implementation decides what is returned when nothing
        /// was saved.
        /// </summary>
        void SaveDDVLastTimeStamp(DateTime ddvLastTimeStamp);
        DateTime GetDDVLastTimeStamp();
        bool DeleteTokens();
        string GetInstalledVersion();
        bool SaveContactDetails(DomainModel.CustomerContact primaryContact, DomainModel.CustomerContact secondaryContact);
        bool SaveFeatureAvailablityBasedOnWarrenty(WarrantyFeatureMappings warrantyFeatureMapping);
        bool SaveErrorCodeInfo(DomainModel.ErrorCode.ErrorInfoList errorInfoList);
        DomainModel.ErrorCode.ErrorInfo GetErrorCodeInfo(string errorCode);
        List<DomainModel.CustomerContact> GetContactDetails();
        DomainModel.Warranty GetWarranty();
        List<DomainModel.Warranty> GetWarrantyList();
        /// <summary>
        /// isElevatedFlagUpdateNeeded defaults to false; UpdateElevatedStatus offers a separate way
        /// to change the elevated state alone.
        /// </summary>
        bool SaveWarranty(DomainModel.Warranty warranty, bool isElevatedFlagUpdateNeeded = false);
        void SaveWarrantyList(List<DomainModel.Warranty> warrantyList);
        /// <summary>
        /// isEncrypted defaults to false, matching the default of needsEncryption in
        /// SaveAppSettingExtensionValue.
        /// </summary>
        bool SaveAppSettingValue(EAppSetting appSetting, string value, bool isEncrypted = false);
        bool SaveProfileId(string profileId);
        string GetProfileId();
        DomainModel.MyAccountToken GetTokens();
        DomainModel.DeviceDetails GetDeviceDetails();
        /// <summary>
        /// System image source can be written here when isSystemImageSrcUpdateNeeded is true, or on
        /// its own through UpdateSystemImageSrc.
        /// </summary>
        bool SaveDeviceDetails(DomainModel.DeviceDetails deviceDetails, bool isSystemImageSrcUpdateNeeded = false);
        bool UpdateSystemImageSrc(string systemImageSrc);
        List<DomainModel.CaseDetails> GetCaseDetails();
        bool SaveCaseDetails(List<DomainModel.CaseDetails> caseDetails);
        /// <summary>
        /// Only the first three arguments are required; isSkip is a nullable bool, so it has three
        /// states and null is what a caller that omits it passes.
        /// </summary>
        bool SaveAlertDetails(IEnumerable<DomainModel.Alert> alertDetails, bool isAlertProcessedToServer, string batchId, bool isEnqued = false, bool isManualAlert = false, bool? isSkip = null, bool isExpiredWarranty = false);
        List<DomainModel.Alert> GetAlertDetails();
        List<DomainModel.BSoDAlert> GetBSoDDetailsHistory(DateTime startDate, DateTime endDate);
        bool SaveFusDetails(DomainModel.FusDetails fusDetails, string batchId);
        string GetFusId(string batchId);
        /// <summary>
        /// The frequency is a double here, while the purge members take an int frequency.
        /// </summary>
        IEnumerable<string> GetEnquedBatches(double alertProcessingFrequency);
        bool UpdateEnqueBatches(bool isEnqued, string batchId);
        /// <summary>
        /// This overload narrows the alerts to one batch id, whereas the parameterless
        /// GetAlertDetails takes no batch.
        /// </summary>
        List<DomainModel.Alert> GetAlertDetails(string batchId);
        void SaveInstallationDetails(bool isUpgrade);
        DateTime GetInstallationDate();
        string GetInstallationDir();
        string GetUpgradedFromVersion();
        bool SaveBatchDetails(string batchId);
        DomainModel.FusDetails GetLastFusDetails();
        /// <summary>
        /// The alert, case, batch, failure-upload and FUS purges return bool, while the later
        /// purges for scans, diagnostic histories and BSoD records return void, so only the former
        /// report an outcome to the caller.
        /// </summary>
        bool DeleteAlertDetails(int frequency);
        bool DeleteCaseDetails(int frequency);
        bool DeleteBatchDetails(int frequency);
        bool DeleteFailureUploadsForPurgeDB(int frequency);
        bool DeleteFusDetails(int frequency);
        bool SavePreferenceValue(EPreference preference, string value);
        /// <summary>
        /// Despite deleting, this returns a NotificationModel; its queue id is an int while the
        /// other queue-id members take a long.
        /// </summary>
        DomainModel.NotificationModel DeleteNotificationFromQueue(int queueId);
        string GetPreferenceValue(EPreference preference);
        int GetAlertsCountInMaintenanceMode();
        IEnumerable<UniqueAlert> GetAlertsInMaintenanceMode();
        bool DeleteContact(EContactType type);
        bool SaveTdUser(bool isTdUser);
        bool DeleteShippingDetails();
        bool SaveTorritixConnectDetails(DomainModel.TorritixConnectDetails torritixConnectDetails);
        DomainModel.TorritixConnectDetails GetTorritixConnectDetails();
        List<DomainModel.PrepDetails> GetPrepDetails();
        DomainModel.SoftwareScanLastScanTime GetLastTimesOfScans();
        DomainModel.SoftwareScanLastScanTime GetLastUnformattedTimesOfScans();
        DomainModel.SoftwareScanLastScanTime GetDnDLastScanRecord();
        DomainModel.SoftwareScanLastScanTime GetAntivirusLastScanRecord();
        bool SavePrepDetails(List<DomainModel.PrepDetails> prepDetails);
        bool SaveDriverDetails(DomainModel.DriverScanDetails driverScanDetails, List<DomainModel.DriverDetails> driverDetailsList);
        bool SaveCheckSumDetails(DomainModel.CheckSumDetails driverType);
        string GetCheckSumDetails(EDriverType heartBeatdata);
        bool UpdateManualDriverStatus(int recordId, EDriverInstallationStatus eDriverInstallationStatus);
        List<DomainModel.DriverDetails> GetDriverDetailsInfoList();
        DriverScanDetails GetLastDriverScanDetails();
        /// <summary>
        /// source defaults to null, so callers can ask for the last scan's drivers without naming a
        /// source.
        /// </summary>
        List<DomainModel.DriverDetails> GetLastScanAllDriverDetails(string source = null);
        /// <summary>
        /// recordIdList defaults to null, letting the call be made with no list at all.
        /// </summary>
        List<DomainModel.DriverDetails> GetDriverDetails(List<int> recordIdList = null);
        /// <summary>
        /// Install records are produced from a list of DriverDetails, typically one returned by the
        /// driver-details reads above.
        /// </summary>
        List<DomainModel.DriverInstallDetails> GetInstallDrivers(List<DomainModel.DriverDetails> driverDetailList);
        /// <summary>
        /// Installation progress is saved together with the RestorePoint and the EDriverInstallType
        /// in a single call.
        /// </summary>
        bool SaveDriverInstallDetails(List<DomainModel.FileProgress> fileProgress, DomainModel.RestorePoint restorePoint, EDriverInstallType DriverInstallType);
        bool SaveRestorPoint();
        bool UpdateRestorePoint(DomainModel.RestorePoint restorePoint);
        /// <summary>
        /// restoreId defaults to 0, which is what callers that pass no id send.
        /// </summary>
        List<DomainModel.RestorePoint> GetRestorePointDetails(int restoreId = 0);
        /// <summary>
        /// deleteAllIfMatched lets a single call remove more than the one given restore point.
        /// </summary>
        bool DeleteRestorePoint(DomainModel.RestorePoint restorePoint, bool deleteAllIfMatched);
        bool SaveCleanFile(DomainModel.CleanFile cleanFile, List<DomainModel.CleanFileDetails> cleanFileList);
        bool SaveAppCrash(DomainModel.AppCrash appCrash);
        bool SaveHardwareScan(List<DomainModel.SystemScanInfo> systemScanInfo);
        bool SaveHardwareChange(DomainModel.SystemChangeInfo systemChangeInfo);
        bool SaveOptimizeNetwork(DomainModel.OptimizeNetwork optimizeNetwork, List<DomainModel.OptimizeNetworkDetails> fixesAvailable);
        bool SaveTunePerformance(DomainModel.TunePerformance tunePerformance, List<DomainModel.TunePerformanceDetails> fixesAvailable);
        bool SaveAntiVirusScanDetails(DomainModel.AntiVirus antiVirus, List<DomainModel.AntiVirusDetails> antiVirusDetails);
        IEnumerable<DomainModel.NotificationModel> GetAllValidAndNotShownNotificationQueue();
        bool SaveAntiVirusFixDetails(string group);
        bool IsCaseExist();
        /// <summary>
        /// isExpiredWarranty defaults to false, the same default used by SaveAlertDetails.
        /// </summary>
        void UpdateAlertStatus(string batchId, EAlertStatus alertStatus, bool isExpiredWarranty = false);
        /// <summary>
        /// Result and detail reads for clean files, tune performance, antivirus and DIY network
        /// take both scanningID and diy, but the optimize-network result and details take
        /// scanningID only.
        /// </summary>
        DomainModel.ScanResult GetCleanFileResult(string scanningID, string diy);
        DomainModel.ScanResult GetTunePerformanceResult(string scanningID, string diy);
        DomainModel.ScanResult GetOptimizeNetworkResult(string scanningID);
        DomainModel.ScanResult GetAntiVirusResult(string scanningID, string diy);
        List<DomainModel.SoftwareScanCleanFilesDetails> GetCleanFilesDetails(string scanningID, string diy);
        List<DomainModel.SoftwareScanDetails> GetTunePerformanceDetails(string scanningID, string diy);
        List<DomainModel.SoftwareScanAntiVirusDetails> GetAntiVirusDetails(string scanningID, string diy);
        DomainModel.PupFixesAvailable GetAntiVirusPupDetails();
        List<DomainModel.SoftwareScanDetails> GetOptimizeNetworkDetails(string scanningID);
        /// <summary>
        /// Each history read takes an inclusive-or-exclusive range decided by the implementation;
        /// callers supply startDate before endDate.
        /// </summary>
        List<DomainModel.ScanResult> GetCleanFilesHistory(DateTime startDate, DateTime endDate);
        List<DomainModel.ScanResult> GetOptimizeNetworkHistory(DateTime startDate, DateTime endDate);
        List<DomainModel.ScanResult> GetTunePerformanceHistory(DateTime startDate, DateTime endDate);
        List<DomainModel.ScanResult> GetAntiVirusScanHistory(DateTime startDate, DateTime endDate);
        List<DomainModel.ScanResult> GetDIYNetworkHistory(DateTime startDate, DateTime endDate);
        List<DomainModel.DNDHistory> GetDNDScanDetails(DateTime startDate, DateTime endDate);
        List<DomainModel.DNDHistory> GetDNDInstallationDetails(DateTime startDate, DateTime endDate, bool isInstall = false);
        List<DomainModel.SoftwareScanDetails> GetDIYNetworkDetails(string scanningID, string diy);
        DomainModel.ScanResult GetDIYNetworkResult(string scanningID, string diy);
        string GetLatestBatchIdToProcess();
        /// <summary>
        /// Besides the returned EHardwareStatus, two bools come back through out parameters, which
        /// every implementation must assign before returning.
        /// </summary>
        EHardwareStatus GetHardWareStatus(out bool isValidAlertToProcess, out bool isAnyBatteryAlert);
        bool IsValidAlertToProcess();
        List<DomainModel.CaseDetails> GetUniqueCaseDetails();
        /// <summary>
        /// showSkip defaults to false, and IsShowSkip and UpdateUserSkipInfo read and write the
        /// related skip state.
        /// </summary>
        List<DomainModel.Alert> GetAlertDetailsForProcess(bool showSkip = false);
        bool SaveDIYNetworkAnalysis(string[] diyDetails);
        bool UpdateDIYNetworkAnalysis(string[] diyDetails);
        List<DomainModel.Alert> GetAlertDetailsForCaseCreation();
        /// <summary>
        /// isManual defaults to false, matching the manual-alert flag accepted by SaveAlertDetails.
        /// </summary>
        void UpdateAlertStatusToProcessed(bool isManual = false);
        void UpdateCaseDetailsInAlerts(string caseId, IEnumerable<DomainModel.Alert> filteredAlerts);
        bool UpdateCaseDetails(List<DomainModel.CaseDetails> caseDetails);
        void UpdateLastSevenDaysCaseDetails();
        bool ShowChatUrl();
        List<DomainModel.Alert> GetAllDroppedAlerts();
        /// <summary>
        /// The base, update and latest hash-database reads pair with UpdateHashDbDetails, which
        /// takes the base and update records together.
        /// </summary>
        AntiVirusHashDb GetBaseHashDbDetails();
        AntiVirusHashDb GetUpdateHashDbDetails();
        void UpdateHashDbDetails(AntiVirusHashDb baseDbDetials, AntiVirusHashDb updateDbDetials);
        AntiVirusHashDb GetLatestHashDbDetails();
        void UpdateIsSRESharedHashDbDetails(bool IsSREShared);
        /// <summary>
        /// Configuration is written with SaveConfigurationDetails and read back through
        /// GetConfigurationDetails as the same SupportAssistAgentConfiguration type.
        /// </summary>
        bool SaveConfigurationDetails(SupportAssistAgentConfiguration configuration);

        SupportAssistAgentConfiguration GetConfigurationDetails();
        void UpdateAlertSentTimestamp(DomainModel.Alert alert);
        List<DomainModel.CaseDetails> GetCaseDetailsForCaseId(string caseId);
        void DeleteCleanFiles(int frequency);
        void DeleteTunePerformance(int frequency);
        void DeleteOptimizeNetwork(int frequency);
        void DeleteDiyNetwork(int frequency);
        void DeleteAntiVirus(int frequency);
        List<DomainModel.Alert> GetAlertInformationforHB();
        List<DomainModel.ScanResult> GetAntiVirusScanHistoryForHB();
        bool UpdateScanStatus(string scanningID, ScanFinalResult scanFinalResult);
        bool ShowManualCase();
        bool SaveFailureUploads(DomainModel.Uploads fileUploads);
        IEnumerable<DomainModel.Uploads> GetFailureUploads();
        bool DeleteFailureUploads(string batchId);
        List<DomainModel.ScheduleScan> GetScheduledScanDetails();
        void SaveScheduleScanDetails(List<DomainModel.ScheduleScan> scanDetails);
        bool SaveNotificationDefinations(List<Notification> notificationList);
        /// <summary>
        /// Queuing a notification returns the NotificationModel, and reminderAlerts defaults to
        /// false.
        /// </summary>
        DomainModel.NotificationModel SaveNotificationQueue(string type, bool reminderAlerts = false);
        bool SavePCdrNotification(DomainModel.TakeOverNotification notificationDetails);
        void SaveCaseStatusNotification(DomainModel.TakeOverNotification notificationDetails);
        bool IsLastPcdrTakeOverNotificationAvailable();
        /// <summary>
        /// Only queueId is required; the status defaults to ENotificationStatus.ToBeShown and both
        /// flags to false.
        /// </summary>
        bool UpdateNotificatinQueueStatus(long queueId, ENotificationStatus newStatus = ENotificationStatus.ToBeShown, bool isClicked = false, bool isShowToUser = false);
        DomainModel.NotificationModel GetNotificationDataByName(string name);
        IEnumerable<DomainModel.NotificationModel> GetAllValidNotificationQueue();
        DomainModel.NotificationModel GetNotificationQueueById(long queueId);
        DomainModel.NotificationModel GetNotificationByCurrentQueueId();
        DomainModel.NotificationModel GetNotificationData();
        bool SaveDiagHistoryDetails(DomainModel.DiagHistory diagsHistory);
        DomainModel.DiagHistory GetDiagHistoryDetails(DateTime startDate, DateTime endDate);
        List<DomainModel.HardwareTestHistory> GetHardwareTestHistoryDetails(DateTime startDate, DateTime endDate);
        /// <summary>
        /// This takes a DiagHistories entity rather than a DomainModel type, so callers need the
        /// persistence entity in hand.
        /// </summary>
        List<DomainModel.DeviceTestDetails> GetDeviceTestStatusDetails(DiagHistories diagHistoryItem);
        List<DomainModel.CaseDetails> GetCaseDetailsHistory(DateTime startDate, DateTime endDate);
        bool IsShowSkip();
        bool UpdateTakeOverNotification(DomainModel.TakeOverNotification takeOverNotification);
        bool SaveTakeoverNotification(DomainModel.TakeOverNotification takeoverNotificationList);
        /// <summary>
        /// queueId defaults to 0, which is what callers that pass no queue id send.
        /// </summary>
        DomainModel.TakeOverNotification GetTakeoverNotifiactionTobeShown(bool isAdminUser, long queueId = 0);
        bool UpdatePurchaseDetailsForAlert(string eventId, string trapId, bool isNeverReminMe = false);
        bool DeleteTakeOverNotification(string notificationID);
        List<DomainModel.TakeOverNotification> GetPCDRNotificationDataFromDb(DateTime startDate, DateTime endDate);
        DomainModel.TakeOverNotification CheckTakeOverNotificationEntry(string notificationId);
        bool CheckOpenPcDrTakeOverNotification();
        bool UpdateUserSkipInfo(bool val);
        void UpdateAlertSkipStatus(string batchId);
        long GetNotificationQueueIdByName(string name);
        List<DomainModel.CaseDetails> GetOpenCaseDetails();
        void DeleteDiagHistories(int frequency);
        void DeleteBsodDetails(int frequency);
        List<DomainModel.Alert> GetAlertDetailsForTakeOverNotificationProcess();
        int GetAppCrashBsodCountInLast24Hours();
        List<DomainModel.CaseDetails> GetLatestCaseDetail();
        bool CheckAndRemovePcDrTakeOverNotification();
        /// <summary>
        /// Both migration members take no arguments and return void, so callers cannot tell from
        /// the call whether any rows were converted.
        /// </summary>
        void MigrateStringDateToUnixTimeStamp();
        void MigrateDateTimeToUnixTimeStamp();
        bool UpdatePcDrTakeOverNotificationStatus();
        /// <summary>
        /// Returns NotificationQueue persistence entities, not DomainModel notifications.
        /// </summary>
        List<NotificationQueue> UpdateCaseTakeOverNotificationStatus(List<DomainModel.CaseDetails> lstCaseDetails);
        void UpdateTakeOverNotificationForOpenCase(List<DomainModel.CaseDetails> lstCaseDetails, EActionTaken action);
        List<string> GetPcDrTakeoverNotifiactionName();
        List<DomainModel.ScanResult> GetAggregatedOptimizeNetworkHistory(DateTime startDate, DateTime endDate);
        bool SaveOutOfPlanDetailsDetails(SupportAssistOutofPlanConfiguration outofPlanConfiguration);
        SupportAssistOutofPlanConfiguration GetOutofPlanConfiguration();
        List<DomainModel.NotificationModel> GetPcDrNotifications();
        bool SaveSupportAssistFeatureSettings(XmlSchemaDefinition.Generated.SupportAssistFeatureSettings supportAssistFeatureSettings);
        IEnumerable<string> GetSupportAssistFeatureSettings(EFeatureCollectionType eFeatureCollectionType, EFeatureSettingsType eFeatureSettingsType);
        EProjectType GetProduct();
        List<DomainModel.Alert> GetAlertInformationforWMI();
        List<DomainModel.CaseDetails> GetCaseInformationforWMI();
        List<DomainModel.Alert> GetAlertDetailsforWMICase(string caseID);
        bool UpdateDeviceDetails(string macAddress);
        bool IsUserRegistered();
        /// <summary>
        /// IsWin10S is the only property in the contract and is get-only.
        /// </summary>
        bool IsWin10S { get; }
        List<DomainModel.Alert> GetAlertsForSupportDashboard();
        string GetConstantValue(string key);
        DomainModel.UpdateDependency GetDependencyDetails(long recordId);
        bool SaveDDVPerfSettings(DomainModel.DDVPerfSettings ddvPerfSettings);
        DomainModel.DDVPerfSettings GetDDVPerfSettings();
        bool IsAnyFusUpload();
        /// <summary>
        /// Each TechDirect member returns one ScanResult for the last scan of its kind.
        /// </summary>
        DomainModel.ScanResult GetLastTechDirectAntiVirusScanRecord();
        DomainModel.ScanResult GetLastTechDirectDriversAndDownloadsScanRecord();
        DomainModel.ScanResult GetTechDirectHardwareTestLastScanRecord();
        DomainModel.ScanResult GetTechDirectOptimizeNetworkLastScanRecord();
        DomainModel.ScanResult GetTechDirectTunePerformanceLastScanRecord();
        DomainModel.ScanResult GetTechDirectCleanFilesLastScanRecord();
        List<AlertDetails> GetCriticalAlerts();
        string GetAppSettingExtensionValue(EAppExtensionSetting appExtensionSetting);
        /// <summary>
        /// needsEncryption defaults to false; the extension settings are keyed by
        /// EAppExtensionSetting, a separate enum from EAppSetting.
        /// </summary>
        bool SaveAppSettingExtensionValue(EAppExtensionSetting appExtensionSetting, string value, bool needsEncryption = false);
        bool DeleteAppSettingExtensionValue(EAppExtensionSetting appExtensionSetting);
        IList<DomainModel.AntiVirusDetails> GetPupsAvailableToFix();
        bool UpdateElevatedStatus(bool isElevated);
        bool DeleteScheduleScanDetails();
        List<DomainModel.DriverDetails> GetDriverDetailsForDriverScanId(int driverScanID);
        DomainModel.CDMSubscription GetCDMSubscriptionDetails();
        bool SaveCDMSubscriptionDetails(DomainModel.ExclusiveEntitlementDetail cdmSubscriptionDetails);
        List<DomainModel.CDM.CDMDataMigration> GetCDMActivityDetails();
        bool SaveDataMigrationSettings(DomainModel.CDM.DataMigrationSettings dataMigrationSettings);
        bool SaveDataMigrationCommonFiles(DomainModel.CDM.DataMigrationCommonFiles dataMigrationSettings);
        bool SaveCDMDataMigration(DomainModel.CDM.CDMDataMigration cdmDataMigration);
        List<DomainModel.CDM.CDMDataMigration> GetMigrationDetails();
        List<DomainModel.MigrationResult> GetDataMigrationHistory(DateTime startDate, DateTime endDate);
        DomainModel.CDM.DataMigrationCommonFiles GetMigrationCommonFilesByMigrationId(string migrationId);
        DomainModel.CDM.DataMigrationSettings GetMigrationSettingsByMigrationId(string migrationId);
        /// <summary>
        /// Run times are read back one scan name at a time but saved as a list of names in one
        /// call.
        /// </summary>
        DateTime GetScheduleScanRunTime(string scanName);
        bool SaveScheduleScanRunTime(List<string> scanName);
        void DeleteExixtingScheduleScanDetailsForUpgrade();
        List<DomainModel.ExclusiveEntitlementDetail> GetAllExclusiveEntitlements();
        void SaveAssetDetails(DomainModel.AssetDetails assetDetails);
        DomainModel.AssetDetails GetAssetDetails();
        string GetNotificationQueueStatusById(long id);
        EOS GetSystemOSDetail(string osVersion);
        /// <summary>
        /// All four values come back through out parameters, which every implementation must assign
        /// before returning.
        /// </summary>
        void GetSystemInfo(out string language, out string countryCode, out string architecture, out string osVersion);

        /// <summary>
        /// Returns six entity collections plus a bool as the seventh tuple item.
        /// </summary>
        Tuple<IEnumerable<Notification>,
            IEnumerable<WarrantyFeatureMappingEntity>,
            IEnumerable<FeatureMappingEntity>,
            IEnumerable<BehaviourMappingEntity>,
            IEnumerable<Constants>, IEnumerable<ErrorCodeInformation>, bool> GetBackedupEntities();

        /// <summary>
        /// The seventh item is a string here and a bool in GetBackedupEntities, so the two tuple
        /// types differ and the read result must be rebuilt before it can be passed to this member.
        /// </summary>
        bool SaveBackedupEntities(
                    Tuple<
                        IEnumerable<Notification>,
                        IEnumerable<WarrantyFeatureMappingEntity>,
                        IEnumerable<FeatureMappingEntity>,
                        IEnumerable<BehaviourMappingEntity>,
                        IEnumerable<Constants>,
                        IEnumerable<ErrorCodeInformation>,
                        string
                    > backedupEntities
                );
    }
}
