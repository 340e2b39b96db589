namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// The numbers are set explicitly, so they must stay the same if these values are stored or
    /// sent elsewhere.
    /// </summary>
    public enum AlertTypes
    {
        Scheduled = 0,
        OnDemand = 1,
        RealTime = 2
    }

    public enum BradburyDriverTypeNames
    {
        Bundle,
        Firmware,
        Bios,
        Application,
        Application2,
        Driver,
        IsvDriver
    }

    public enum CDMMetaDataJson
    {
        ServiceTag,
        SessionId,
        Date_UTC,
        Rating,
        Migration_Feedback
    }

    /// <summary>
    /// Only Unknown has a set value; UI is 1, and the members after it count up from there in
    /// order, so a new member must go at the end.
    /// </summary>
    public enum ClientSource
    {
        Unknown = 0,
        UI,
        SRE,
        WPF,
        PcDr,
        CDM,
        Core,
        SA,
        Excalibur
    }

    public enum ClientStatus
    {
        ACTIVE = 0,
        REGISTERED = 1,
        DEREGISTERED = 2
    }

    public enum ClientSubType
    {
        COMMERCIALWINDOWS = 0,
        COMMERCIAL = 1,
        CONSUMER = 2
    }

    public enum ClientType
    {
        SACProManage = 0,
        SAAGENT = 1,
        SAComm = 2
    }

    /// <summary>
    /// set of commercial models mentioned in config.xml
    /// </summary>
    public enum CommercialModels
    {
        Latitude = 0,
        OptiPlex = 1,
        Precision = 2,
        Vostro = 3
    }


    /// <summary>
    /// Diagnostic flows
    /// </summary>
    public enum DiagnosticFlowType
    {
        DefaultScan = 0,
        IndividualScan = 1,
        FullScan = 2,
        EsupportDefaultScan = 3,
        EsupportIndividualScan = 4,
        EsupportFullScan = 5,
        Enumeration = 6,
        RunAll = 7,
        TTK = 8,
        Scheduled = 9,
        BSOD = 10,
        DDV = 11,
        ManualCaseScan = 12,
        TTK_BSOD = 13
    }

    /// <summary>
    /// The values are implicit from Open = 0; reordering members changes every stored number.
    /// </summary>
    public enum EActionTaken
    {
        Open = 0,
        RemindMeLater,
        NeverRemindMe,
        DoAction,
        Completed,
        NA
    }


    public enum EAlertFlowSource
    {
        RunNow = 0,
        RunAll,
        DDV,
        IndivisualScan,
        ScheduledScan,
        StressScan,
        Bsod,
        Enqueue,
        ManualCase
    }

    public enum EAlertResolutionType
    {
        None = 0,
        FA = 1,
        TDP = 2,
        PDP = 3
    }

    public enum EAlertStatus
    {
        None = 0,
        ReadyToProcess = 1,
        Processed = 2,
        NeverRemindMe = 3
    }

    public enum EAuthenticationCode
    {
        UserDoesNotExist,
        UserNotAdminUser,
        UserAuthSuccess,
        UserPasswordIsWrong,
        AuthServiceError
    }

    public enum EBDBNotification
    {
        UpdatesApplied = 0,
        UpdatesAppliedReboot = 1,
        BIOSUpdatedReboot = 2
    }
    /// <summary>
    /// Together these members make up 10.0.10240, kept as separate enum values rather than a
    /// Version.
    /// </summary>
    public enum ECDMBaseVersion
    {
        BaseMajor = 10,
        BaseMinor = 0,
        BaseBuild = 10240
    }
    public enum ECDMCompatibility
    {
        ProfileCompatibility = 0,
        CompatibilityStatus = 1,
        LocaleCompatibility = 2
    }

    public enum ECDMComponentType
    {
        Migration = 0,
        BackUp = 1,
        Wipe = 2
    }

    public enum ECDMMigrationStatus
    {
        NotStarted = 0,
        Completed,
        Cancelled,
        Paused,
        InProgress,
        ReportSaved,
        Failed
    }

    /// <summary>
    /// HIGH is 0, so sorting by the numeric value puts high severity first.
    /// </summary>
    public enum ECaseSeverity
    {
        HIGH = 0,
        LOW = 1,
    }

    /// <summary>
    /// There are two naming styles here, for example CaseServiceUnavailable and
    /// CASE_SERVICE_UNAVAILABLE; they are separate values with different numbers and are not
    /// aliases.
    /// </summary>
    public enum ECaseStatus
    {
        CaseServiceUnavailable = 0,
        CaseAccessException,
        NoCaseUpdated,
        NoCaseDiagnosticsOnly,
        CaseCreated,
        CaseAppended,
        CaseExists,
        NoCaseExists,
        CaseInvalidData,
        InProgress,
        CaseAppendedDispatchAddressUpdateFailed,
        Submitted,
        Open,
        CustomerDeferred,
        Resolved,
        Unavailable,
        Closed,
        CASE_SERVICE_UNAVAILABLE,
        CASE_ACCESS_EXCEPTION,
        NO_CASE_UPDATED,
        FORWARDED_SERVICENOW,
        POLICY_UNDEFINED,
        POLICY_THRESHHOLD_NOTREACHED,
        POLICY_DISABLED,
        POLICY_ANALYTICS
    }

    public enum EConfigType
    {
        Create = 0,
        Modify = 1
    }

    public enum EContactType
    {
        Primary = 0,
        Secondary = 1
    }

    public enum EDLMCommand
    {
        Cancel = 0,
        Progress = 1
    }

    /// <summary>
    /// Each value names a range of days relative to a target date; negative day counts are written
    /// as "Minus".
    /// </summary>
    public enum EDSSNotificationRange
    {
        NA = 0,
        Day30To11 = 1,
        Day10To1 = 2,
        Day0 = 3,
        DayMinus1To9 = 4,
        DayMinus10To29 = 5,
        DayMinus30To179 = 6,
        DayMinus180 = 7,
        DayMinus180To364 = 8,
        DayMinus365To546 = 9,
        DayMinus547To729 = 10,
        DayMinus730To912 = 11,
        DayMinus913 = 12,
        DayMinus913To1094 = 13,
        DayMinus1095To1274 = 14,
        DayMinus1275 = 15
    }


    /// <summary>
    /// How a component is deployed
    /// </summary>
    public enum EDeploymentType
    {
        None = 0,
        WindowsInstaller
    }

    public enum EDiagHistorySourceType
    {
        ScheduledScan = 0,
        UserDriven = 1,
        DDV = 2
    }

    public enum EDiagHistoryStatus
    {
        Passed = 0,
        Failed = 1,
        Cancelled = 2
    }

    public enum EDriverDownloadAndInstallation
    {
        DownloadAndAutoInstall = 0,
        DownloadManualInstall
    }

    public enum EDriverFilterCategory
    {
        Normal = 0,
        Black = 1,
        Grey = 2,
        Hot = 3,
        Silent = 4
    }

    public enum EDriverImportanceLevel
    {
        Recommended = 0,
        Urgent = 1,
        Optional = 2
    }

    public enum EDriverInstallType
    {
        UI = 0,
        WAC = 1,
        Silent = 2,
        ESupport = 3,
        TechDirect = 4
    }

    /// <summary>
    /// The numbers are spelled out so status codes can be matched between components; do not
    /// renumber them.
    /// </summary>
    public enum EDriverInstallationErrorCode
    {
        //DLLTypes.DriverIODownApp.T_DriverInstallationErrorCode
        //This is helping SA-FI-CDM to identify drivers which failed to install

        /// <summary>
        /// The update cabinet package has been download, but not yet installed.
        /// </summary>
        Pending = 0,

        /// <summary>
        /// SDR is processed succenssfully.
        /// </summary>
        Succeeded = 1,

        /// <summary>
        /// Update exited with errors.
        /// </summary>
        ExitedWithErrors = 2,

        /// <summary>
        /// Update has failed to install the drivers.
        /// </summary>
        Failed = 3,

        /// <summary>
        /// Update is processed successfully and is rebooting the system.
        /// </summary>
        RebootingSystem = 4,

        /// <summary>
        /// Update has been successfully installed and a reboot is required.
        /// </summary>
        RequiresReboot = 5,

        /// <summary>
        /// One of the update is not applicable for the system.
        /// </summary>
        NotApplicable = 6,

        /// <summary>
        /// Missing dependence.
        /// </summary>
        MissingDependency = 7,

        /// <summary>
        /// Update cabinent not found.
        /// </summary>
        FileNotFound = 8,

        /// <summary>
        /// Invalid Digital Signature.
        /// </summary>
        InvalidDigitalSignature = 9,

        /// <summary>
        /// Invalid Checksum.
        /// </summary>
        InvalidChecksum = 10,

        /// <summary>
        /// Power is not connected.
        /// </summary>
        PowerAdapterRequired = 11,

        /// <summary>
        /// BitLocker and TPM are in use, need manual intervention.
        /// </summary>
        BitLockerAndTpmInUse = 12,

        /// <summary>
        /// User cancelled
        /// </summary>
        Cancelled = 13,

        /// <summary>
        /// Self update is pending
        /// </summary>
        PendingSelfUpdate = 14,

        /// <summary>
        /// Sac defined None Status
        /// </summary>
        None = 15
    }

    /// <summary>
    /// The numbers are explicit; both Done and Complete exist as separate states.
    /// </summary>
    public enum EDriverInstallationStatus
    {
        NotStarted = 0,
        Starting = 1,
        Cancelled = 2,
        Cancelling = 3,
        Downloading = 4,
        Downloaded = 5,
        Error = 6,
        Installing = 7,
        Installed = 8,
        InstallError = 9,
        Paused = 10,
        Done = 11,
        Complete = 12,
        RestartRequired = 13,
        Pending = 14,
        Scanning = 15,
        Validating = 16
    }

    public enum EDriverScanSource
    {
        SAC = 0,
        ESupport
    }

    public enum EDriverScanStatus
    {
        Complete = 0,
        Error = 1,
        Cancelled = 2
    }

    public enum EDriverScanSupport
    {
        None = 0,
        DND = 1,
        BDB = 2,
        NotSupported = 3
    }

    public enum EDriverScanType
    {
        Manual = 0,
        Schedule,
        Hidden,
        TechDirect
    }

    public enum EDriversDownload
    {
        Drivers = 0,
        DriverId,
        ProductScanEnabled,
        ProductCode,
        ServiceTag,
        OSLocale,
        OSCode,
        Status,
        Error,
        Message,
        UpdatesFound,
        Updates,
        DriverRecommended,
        DriverCritical,
        DriverOptional,
        FileProgress,
        OperationCompleted,
        ErrorDetails,
        ScanProgress,
        MaxValue,
        CurrValue,
        InternetStatus,
        DriverDetails,
        RecoredID,
        RestorePointCreated,
        InternetFailure,
        DNDSystemSupport,
        OverallProgress,
        DriverScanType,
        RestartRequired,
        HeaderDetails
    }


    /// <summary>
    /// These are process exit codes, so the values have to match the codes the installer really
    /// returns; that is why there are gaps such as 100 and 1608.
    /// </summary>
    public enum EDupReturnCodes
    {
        ERROR = -1,
        SUCCESSFUL = 0,
        UNSUCCESSFUL = 1,
        REBOOT_REQUIRED = 2,
        DEP_SOFT_ERROR = 3,
        DEP_HARD_ERROR = 4,
        ERROR_INSTALL_PLATFORM_UNSUPPORTED = 5,
        REBOOTING_SYSTEM = 6,
        PASSWORD_REQUIRED = 7,
        NO_DOWNGRADE = 8,
        REBOOT_UPDATE_PENDING = 9,
        NOT_APPLICABLE = 100,
        UNKNOWN_OPTION = 1608,
        APPLICATION_EXIT = 1073807364
    }

    public enum EEnvironmentType
    {
        QA = 0,
        DIT,
        SIT,
        UAT,
        PROD,
        PERF,
        DEMO
    }

    public enum EErrorCode
    {
        None = 0,
        TempDirectoryCreationFailed,
        CatalogFileDownloadFailed,
        CatalogFileCertificateValidationFailed,
        CatalogDecompressionFailed,
        SupportAssistAgentHigherVersionNotAvailable,
        SupportAsssitDownloadFailed,
        SupportAssistCertificateValidationFailed,
        SupportAssistHashValidationFailed,
        SupportAssistUpgradeFailed,
        SupportAssistInstallationFailed,
        PeriodicUpdateFileDownloadFailed,
        PeriodicUpdateFileCertificateValidationFailed,
        DotNetUpdateFailed,
        SupportAssistPatchUpdateFailed,
        UnKnownErrorOccurred,
        NoNetworkConnection,
        SupportAssistBusy,
        FrameworkInstallationFailed,
        FrameworkDownloadFailed
    }

    public enum EErrorDetails
    {
        ErrorCategory = 0,
        ApplicationsList
    }

    public enum EErrorType
    {
        Error = 0,
        Warning = 1
    }

    public enum EExcaliburMessage
    {
        IsInstantRestoreEnabled = 0,
        SpaceNotAvailable,
        HardwareFailureStatus,
        HasBackupExists,
        SpaceUsed,
        UserOptedSpace,
        MinimumSpace,
        RecommendedSpace,
        MaximumSpace,
        SystemRepairOption,
        ExcaliburStatus,
        Action,
        IsEnable,
        SnapShotStatus,
        SnapShotCount,
        JobID,
        HardDriveSpaceStatus,
        RequiredSpaceAvailable,
        RequiredSpace,
        HardDriveSpace,
        RecoveryStatus,
        MinimumSpaceEnabled,
        RecommendedSpaceEnabled,
        MaximumSpaceEnabled,
        IsValidServiceVersion,
        RepairStatus,
        AppliedSnapshotID,
        TroubleShoot,
        IsAllOptionsEnabled,
        RequiredDriveInfo
    }




    public enum EFeatureCollectionType
    {
        APOS = 0,
        DSS,
        DataMigration,
        SprinklrChatBot,
        SDU
    }

    public enum EFeatureSettingsType
    {
        RegionName = 0,
        ModelName,
        EntitlementName
    }

    public enum EFileType
    {
        Periodic = 0,
        OnDemand,
        OnAlert
    }

    public enum EHardwareStatus
    {
        Normal = 0,
        Warning,
        Error
    }

    public enum EHashEbType
    {
        Base,
        Update
    }

    /// <summary>
    /// This one starts at 1, so default(EMigrationStatus) is 0 and matches no named member.
    /// </summary>
    public enum EMigrationStatus
    {
        NotStarted = 1,
        Completed = 2,
        Cancelled = 3,
        Error = 4
    }

    public enum EModels
    {
        Cyberel = 0,
        Inspiron = 1,
        G3 = 2,
        G5 = 3,
        G7 = 4,
        XPS = 5,
    }

    public enum ENotificationName
    {
        HardwareFailure = 0,
        SoftwareRemediation,
        Pcdr,
        DriversUpdate,
        MSPInstalled,
        FullPackageInstalledRestart,
        UpgradeError,
        OptimizeSystem,
        PUP,
        CaseCreated,
        CaseStatus,
        Virus,
        LaunchReady,
        BDB,
        BDBReboot,
        WarrantyStatus,
        WarrantyExpired,
        SetupMyPC,
        Registration,
        MigrationAssistRemindMeLater,
        Win7SystemNotSupported,
        SystemRepairSuccess,
        FirstSystemRepairBackup,
        DSSXPS,
        DSSInspiron,
        DSSGSeriesOrCyberel,
        FreeBackupSpace
    }

    public enum ENotificationStatus
    {
        Valid = 0,
        Expired,
        Completed,
        InValid
    }

    public enum EOS
    {
        Win7Or8 = 0,
        PreWin10 = 1,
        Win10S = 2,
        Win10 = 3,
        WinTH = 4,
    }


    public enum EPCDriveType
    {
        Removable = 0,
        Network = 1,
        Fixed = 2
    }

    public enum EPage
    {
        Home = 0,
        Issue,
        Summary,
        TroubleShoot,
        ManualCase
    }

    public enum EPreferredContact
    {
        Email = 0,
        telephone,
        None
    }

    /// <summary>
    /// primary button usage in HTML pages
    /// </summary>
    public enum EPrimaryButton
    {
        None = 0,
        RunAll,
        RunNow,
        HwFixNow,
        Skip,
        ManualCase,
        UpdateAvilable,
        InternetFiXNow,
        VirusFixNow,
        Ok
    }

    public enum EProcessArgument
    {
        Silent,
        Silentwithui,
        Noargument,
        Autoupdate,
        Showui,
        Esupport
    }

    public enum EProjectType
    {
        none = 0,
        Consumer,
        Commercial,
        ProManage
    }

    public enum EProviderType
    {
        None = 0,
        Anonymous,
        UnifiedLoginData,
        UserVoluntarilyRegistered,
        UserRegisteredAfterAlertPopup,
        Customer,
        Others
    }

    public enum EProxyOption
    {
        Dummy = 0,
        Default = 1,
        Manual = 2,
        Direct = 3,
    }

    /// <summary>
    /// Enum for proxy types.
    /// </summary>
    public enum EProxyType
    {
        none = 0,
        manual = 1,
        userproxy = 2
    }

    /// <summary>
    /// RenewablePeriodFlow Source.
    /// </summary>
    public enum ERenewablePeriodFlow
    {
        AnonymousRegistration = 0,
        PeriodicUpload,
        AlertUpload,
        HeartBeatUpload,
        ClickFeedUpload
    }

    public enum EReplacebleUnitType
    {
        CRU,
        FRU
    }

    /// <summary>
    /// The members are not in numeric order; Success is 0, so it is the default value.
    /// </summary>
    public enum EReturnCode
    {
        Unknown = -1,
        SignFailed = 1,
        AccessDenied = 5,
        Success = 0
    }

    public enum EScanResult
    {
        ScannedFiles = 0,
        DeletedFiles,
        ScannedSpace,
        SpaceRecovered,
        RecoveredStorageInMB,
        PotentialRecoveryInMB,
        OptimizationsAvailable,
        OptimizationsDone,
        FinalResult,
        Type,
        Triggered,
        Time,
        VirusDetected,
        VirusDeleted,
        SpywareDetected,
        SpywareDeleted,
        FixStatus,
        FilesScanned,
        TotalUnknowns,
        UploadedtoSGS,
        CancelOptimization,
        StartDate,
        EndDate
    }

    public enum EScanScheduled
    {
        None = 0,
        Monthly,
        Weekly,
        Quarterly
    }

    public enum EScheduleScanName
    {
        DriversDownloads = 0,
        SystemOptimization,
        HardwareScan
    }

    /// <summary>
    /// Secondary button usage in html pages
    /// </summary>
    public enum ESecondaryButton
    {
        None = 0,
        AllowOptimization,
        Skip,
        NotNow,
        Ok
    }

    public enum EServiceRequestType
    {
        Case = 0,
        Dispatch
    }

    /// <summary>
    /// SupportAssist Agent
    /// </summary>
    public enum EServiceType
    {
        PartsOnly = 0,
        PartsandLabor,
        MailIn,
        CarryIn,
        CollectandReturn,
        LaborOnly,
        Other,
        ReturnToBase,
        Depot
    }

    public enum ESeverity
    {
        CRITICAL = 0,
        MAJOR = 1,
        LOW = 2
    }

    public enum EShowUI
    {
        None = 0,
        admin = 1,
        AllUsers = 2
    }

    public enum ESourceType
    {
        Torritix = 0,
        ImageAssist = 1,
        TechDirect = 2,
        Factory = 3,
        eSupport = 4
    }

    /// <summary>
    /// Enum for Support Assist features enum value list
    /// </summary>
    public enum ESupportAssistFeatures
    {
        CleanFileScanUserContext = 0,
        CleanFileScanSystemContext = 1,
        CleanFileFixUserContext = 2,
        CleanFileFixSystemContext = 3,
        PcTuneUpScanUserContext = 4,
        PcTuneUpScanSystemContext = 5,
        PcTuneUpFixUserContext = 6,
        PcTuneUpFixSystemContext = 7,
        NetworkOptimizationScanUserContext = 8,
        NetworkOptimizationScanSystemContext = 9,
        NetworkOptimizationFixUserContext = 10,
        NetworkOptimizationFixSystemContext = 11,
        AntiVirusScanUserContext = 12,
        AntiVirusScanSystemContext = 13,
        AntiVirusFixUserContext = 14,
        AntiVirusFixSystemContext = 15,
        Security = 16,
        SoftwareMaintainanceManual = 17,
        SoftwareMaintainanceScheduled = 18,
        DriverManagement = 19,
        HardwareDiagnosticManual = 20,
        HardwareDiagnosticScheduled = 21,
        HardwareDiagnosticProactiveNotification = 22,
        DdvHardwareMonitoringProactiveNotification = 23,
        SoftwareMonitoring = 24,
        CaseCreationManual = 25,
        CaseCreationAutomatic = 26,
        ContactSupport = 27,
        Troubleshooting = 28,
        DataTransmission = 29,
        CheckforLatestDB = 30,
        HideAntiVirus = 31,
        DisableAntiVirus = 32,
        EnableAntiVirus = 33,
        PrefferedTimeToContact = 34,
        ShowChat = 35,
        RenewablePeriodControlLogicCheck = 36,
        EnqueueAlert = 37,
        SendOutOfEntitlementOrWarrantyAlerts = 38,
        GetWarrantyTillExpiryDate = 39,
        GetWarrantyAfter24Hours = 40,
        CreateAutoCase = 41,
        HideUserConsent = 42,
        DisableUserConsent = 43,
        EnableUserConsent = 44,
        RunPcdrAfterDDV = 45,
        UploadLogForPcDr = 46,
        PcDrNotificationCheck = 47,
        PcDrConnection = 48,
        ScanDuringManualCase = 49,
        TTK = 50,
        TroubleShootTab = 51,
        ManualUpgrade = 52,
        DriverScheduleScan = 53,
        RegistrationTakeOverNotification = 54,
        OpenCaseTakeOverNotification = 55,
        HardwareFailureTakeOverNotification = 56,
        OptimizeSystemTakeOverNotification = 57,
        FromPcDrTakeOverNotification = 58,
        OutOfPlanTakeOverNotification = 59,
        WarrantyValidityTakeOverNotification = 60,
        HardwareFailureNotification = 61,
        PcdrNotification = 62,
        DriversUpdateNotification = 63,
        MSPInstalledNotification = 64,
        OptimizeSystemNotification = 65,
        PUPNotification = 66,
        CaseCreatedNotification = 67,
        CaseStatusNotification = 68,
        VirusNotification = 69,
        LaunchReadyNotification = 70,
        WarrantyStatusNotification = 71,
        WarrantyExpiredNotification = 72,
        MigrationAssistRemindMeLaterNotification = 73,
        FirstSystemRepairBackupNotification = 74,
        SystemRepairSuccessNotification = 75,
        DSSXPSNotification = 76,
        DSSGSeriesOrCyberelNotification = 77,
        DSSInspironNotification = 78,
        FreeBackupSpaceNotification = 79,
        ScheduleScan = 80,
        PrivacyDownload = 81,
        BitLockerEncryptionEnabled = 82,
        NotificationSetting = 83,
        History90DaysSummary = 84,
        HistoryFilter = 85,
        TorritixConnect = 86,
        SreOptimization = 87,
        StressScan = 88,
        ComponentScan = 89,
        BSOD = 90,
        InternetIssues = 91,
        StorageSpace = 92,
        SystemActivityHistory = 93,
        ContactOption = 94,
        OpenSupportRequest = 95,
        UploadLogFiles = 96,
        SendFilestoTechSupport = 97,
        Registration = 98,
        Settings = 99,
        ScheduleScanProgressView = 100,
        PushWACNotification = 101,
        DDVPerformanceMode = 102,
        TechDirectRemoteCommandExecution = 103,
        ScheduleScanImmediateFileUpload = 104,
        ScheduleScanFirstRun = 105,
        RestorePointUsed = 106,
        WarrantyStatusTakeOverNotification = 107,
        WarrantyExpiredTakeOverNotification = 108,
        SetupMyPCNotification = 109,
        DriverInstallation = 110,
        UILaunchVersionCheck = 111,
        DataMigration = 112,
        Restart = 113,
        SetScheduleScanSystemOptimizationWeekly = 114,
        AzureFileUpload = 115,
        SprinklrChatBot = 116,
        Excalibur = 117
    }

    public enum ESupportClientType
    {
        SACProManage = 0,
        SAConsumer = 1,
        SAComm = 2
    }

    public enum ETakeOverNotification
    {
        Registration = 0,
        OpenCase,
        OptimizeSystem,
        OutOfPlan,
        FromPcDr,
        HardwareFailure,
        WarrantyStatus,
        WarrantyExpired,
        Win7SystemNotSupported,
        SystemRepairAvailable,
        DSSXPS,
        DSSInspiron,
        DSSGSeriesOrCyberel
    }

    /// <summary>
    /// High is 1, so default 0 is not a named criticality.
    /// </summary>
    public enum ETakeoverNotificationCriticality
    {
        High = 1,
        Medium = 2,
        Low = 3
    }

    public enum ETechDirectMyAccountType
    {
        Previous = 0,
        Different
    }

    public enum ETileButton
    {
        HwRunNow = 0,
        HwFixNow,
        Skip,
        Ok
    }

    public enum ETitleStatus
    {
        Normal = 0,
        Error,
        Warning
    }


    public enum EUIWizardFlow
    {
        Renewal = 0,
        Registration,
        Remediation,
        CorpIt,
    }

    public enum EWarrantyCallSource
    {
        ProcessWorkFlowTask = 0,
        DailyWorkFlowTask
    }

    /// <summary>
    /// The member names carry a day count, but the values are sequential indexes: Warranty5 is 2,
    /// not 5.
    /// </summary>
    public enum EWarrantyExpireTakeoverNotification
    {
        Warranty0 = 0,
        Warranty1 = 1,
        Warranty5 = 2,
        Warranty10 = 3,
        Warranty30 = 4,
        Warranty60 = 5,
        Warranty90 = 6
    }

    /// <summary>
    /// The values are in declaration order, not in day order; Day45To31 is 4 and comes after Day0.
    /// </summary>
    public enum EWarrantyNotificationRange
    {
        NA = 0,
        Day30To11 = 1,
        Day10To1 = 2,
        Day0 = 3,
        Day45To31 = 4,
        Day10To6 = 5,
        Day5To1 = 6,
        Day1 = 7,
        DayMinus1To4 = 8,
        DayMinus5To9 = 9,
        DayMinus10 = 10
    }



    /// <summary>
    /// Upper-case members such as UNKNOWN_WARRANTY are separate values from the PascalCase ones
    /// like UnknownWarranty.
    /// </summary>
    public enum EWarrantyStatus
    {
        ExpiredWarranty = 0,
        Basic,
        ProSupport,
        ProSupportPlus,
        Premium,
        PremiumPlus,
        ProSupportFlexForClient,
        UnknownWarranty,
        TDUser,
        InvalidServiceTag,
        WarrantyAccessException,
        DiagnosticWarranty,
        CaseWarranty,
        ExpiredWarrantyPlus,
        NoWarranty,
        ProManage,
        UNKNOWN_WARRANTY,
        WARRANTY_ACCESS_EXCEPTION,
        INVALID_SERVICE_TAG,
        NO_WARRANTY,
        EXPIRED_WARRANTY,
        DIAGNOSTIC_WARRANTY,
        CASE_WARRANTY,
        TorritixSoftwareSupport
    }

    public enum EnumerationType
    {
        Default = 0,
        Force = 1,
    }

    public enum ExclusiveEntitlementType
    {
        N5 = 0,
        DSS = 1
    }
}
