using System;

namespace Torritix.Services.SupportAssist.Persistence.Helpers
{
    /// <summary>
    /// Setting keys are likely stored by name or ordinal, so renaming or reordering members can
    /// orphan saved values.
    /// </summary>
    public enum EAppExtensionSetting
    {
        PassiveMaintenanceScanScheduledTime,
        IsFirstScheduleScanFileUploaded,
        PassiveDriverScanDeferCount,
        PassiveDriverScanNextRunTimeStamp,
        PassiveDriverScanRetryCount,
        IsRestartNeededPostActiveSession,
        IsAcPowerRequiredInActiveSession,
        IsRecommendationScanFirstInstance,
        DeviceGroupName,
        BradburyExceptionRetryCount,
		IsScheduleScanInProgress
    }
    /// <summary>
    /// Members are referenced as stable keys; append new keys at the end and keep existing
    /// misspellings, since changing a name changes the stored key.
    /// </summary>
    public enum EAppSetting
    {
       RegistrationId,
	   Privacy,
	   DisplayLaungage,
	   LastQueryTimeStamp,
	   LogfileUpdatedDate,
	   MaintanceModeTimeStamp,
	   DDVArchiveDays,
	   NotificationIdleTime,
	   UploadMinValue,
	   UploadMaxValue,
	   UploadRegex,
	   RegistrationPath,
	   LastEnquedTimeStamp,
	   FirstTimeServiceStart,
       ApplicationDataPath,
        IsAutoUpdate,
        IsSoftwareCollection,
        IsServerUpdated,
        DeploymentContent,
        IsCommercial,
        CertificateFilePath,
        IsAnonymousRegistration,
        IsUserDeRegisteredEver,
		Language,
	  	SystemCountry,
        LastHardwareScanTime,
        Notification,
        DDVLastTimeStamp,
        IsCleanFileScaned,
		IsTunePerformanceScaned,
		IsOptimizeNetworkScaned,
        IsPcDrLaunched,
        LastSoftwareNotificationSet,
        UserConsent,
        LastSoftwareScanRunTimeStamp,
        LastPcdrScanRunTimeStamp,
        PrivacyDownload,
        PrivacyUpload,
        BitLockerEncryptionEnabled,
		AutoCaseCreation,
		IsFreshInstall,
		IsLogUploadedForFirstTime,
		LastHBTimeStamp,
		IsSreEnabled,
		EnableSreLastSyncTime,
		IsPreferred,
        IsRegisteredUsingKickStart,
		EProxyType,
		IsOldMyAccountUsed,
		IsManualCaseTriggered,
		IsFirstWorkflowJob,
        IsUpdateVersionRegistrationSuccess,
		PremiumPlusEnabledCheckedTime,
		IsNotificationsEnabled,
		IsPcDrMigrationRequired,
		CurrentNotificatonQueueID,
		DailyWorkFlowTimeStamp,
		WeeklyWorkFlowTimeStamp,
		LastScheduledTimeStamp,
        IsUIBusy,
		IsFirstServiceStart,
		IsUpgrade,
		HardwareStatus,
		DBExist,
		ScheduledScanSkipCount,
		LastBSODScanTime,
		SixHoursWorkFlowTimeStamp,
        FourHoursWorkFlowTimeStamp,
        LatestSysInfoFilePath,
        LatestDiagsInfoFilePath,
        NextPeriodicUploadTimeStamp,
        FailurePreiodicUploadMaxRetryCount,
        NextPeriodicFailureUploadTimeStamp,
        RetryCountLeftForPeriodicUpload,
        TotalRetryCountForPeriodicUpload,
        ClickFeedNextUploadTime,
        ClickFeedUploadWeeklyInterval,
        PcdrNotificationPortNumber,
        ProxyServerPortNumber,
        AutoUpgradeChecksum,
        SetupDdv,
		Is10S,
        OsVersion,
        OsLanguage,
        ProductScanEnabled,
        SystemArchitecture,
        HBProcessNextDate,
		IsBradburyEnabled,
		EnableBradburyLastSyncTime,
        WarrantyCheckCurrentRange,
        ScheduleScanSessionId,
        IsPromanage,
		IsProductScanEnabled,
		DeploymentType,
		RegistrationTime,
		IsConfigured,
		CommercialOrgin,
        ServiceStartWorkFlowJob,
		InsightEnabled,
		IsAutoUpgrade,
        insightUtilizationData,
        IsAutoScanEnabled,
        FirstBootDate,
        DnDScheduleScanDeferCount,
		SREScheduleScanDeferCount,
        IsMigrationRemindLaterClicked,
        MigrationRemindLaterTime,
		IsDataMigrationHomePageShown,
		IsMigrationBannerClicked,
        WarrantyCallCount,
        IsNewMachineFrequentHBUpdate,
        IsUpdateAvailable,
        AzureFileUpload,
        IsSAAutoLaunch,
		IsExcaliburFirstBackupCreated,
		LastAppliedSnapshotID,
		DSSCheckCurrentRange,
		FreeupSpaceNotificationLastShown,
		SystemEndOfLifeTimeStamp,
		UpgradeDateTimeStamp,
		CurrentDDVVersion,
		HasDDVUpdated
    }
    public enum EConstants
    {
        ApplicationlogsPath,
        SoftwareActivityLogs,
        HardwareActivityLogs,
        ManualDriverLocalFolder,
        DriverScanBlackListManifestPath,
        DriverScanHotListManifestPath,
        DriverScanSilentListManifestPath,
        ToolKitFolderPath,
        SREFolderPath,
        ClickFeedLogFilePath,
        DriverLogFilePath,
        ConfigFilesPath,
        BradburyDownloadFolderPath,
        CsvLogFilePath
    }
    public enum ETorritixConnect
    {
        GoToAssist,
        RemoteAssist
    }
    /// <summary>
    /// Driver list kinds; values are implicit, so order matters wherever they are persisted as
    /// numbers.
    /// </summary>
    public enum EDriverType
    {
        BlackListDriver,
        HotListDriver,
        GreyListDriver,
        CatalogListDriver,
        AutoUpgrade
    }
    /// <summary>
    /// Keys for installation facts; UpgradedFrom pairs with Version to record an upgrade path.
    /// </summary>
    public enum EInstallSetting
    {
        InstallDateTime,
        Version,
        UpgradedFrom,
        InstallDir
    }
    /// <summary>
    /// Only Drivers has an explicit value; the rest follow in order from 1, e.g. TunePerformance is
    /// 2 and DnD is 10, so inserting a member shifts later values.
    /// </summary>
    public enum EOptimizationType
    {
        Drivers=0,
        Hardaware,
        TunePerformance,
        CleanFiles,
        NetworkOptimization,
        AntiVirus,
        Spyware,
        Canceled,
        DriverScan,
        DriverFix,
        DnD
    }

    /// <summary>
    /// Preference keys follow the same rule as settings: add at the end and keep names unchanged.
    /// </summary>
    public enum EPreference
    {
        AcceptInstallUpdate,
        SwInfoCollection,
        IdentificationInformation,
        ShowNotification,
        ShowUserInterface,
        ManageDriver,
        ScheduleScan,
        CleanFiles,
        TunePerformance,
        NetworkOptimization,
        VirusDetection,
        Role,
		ShowScheduleScanUserInterface,
        FileUpload
    }

    public enum ECommodities
    {
        HardDrive
    }

    public enum ESecurityID
    {
        Spyware,
        Threat,
        Folder,
        Registry
    }
    public enum ESystemHistory
    {
        SystemHistory,
        GetAppCrashInfo,
        GetHardwareScansInfo,
        GetSystemChangesInfo
    }
    /// <summary>
    /// None is first and so is the default value 0 for an unset field.
    /// </summary>
    public enum EServerSettingUpdated
    {
        None,
        UpdateRegistration,
        RenewRefreshToken
    }    
    public enum ESystemChanges
    {
        Added,
        Removed,
        Changed,
        Program,
        Service
    }
}
