/*
 * Declares the int-backed enums that the SupportAssist utility code uses for alert, driver,
 * diagnostic, case, notification, warranty and feature values; none of them has any behaviour.
 * Some enums let the compiler number their members, counting up by one from zero or from the last
 * explicit value. Others fix every value explicitly, so a stored number keeps its meaning even if
 * members are moved. Many enums hold two or more names that differ only in case or spelling but
 * carry different numbers, so code that compares one of them never matches the other. A
 * zero-initialised field of any of these types reads as whichever member has value 0, and where no
 * member is 0 it reads as an unnamed 0.
 */
namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// The values are fixed explicitly from 0 to 5, so reordering the members leaves stored numbers
    /// bound to the same names; casting an int outside 0–5 still succeeds but yields a value that
    /// Enum.IsDefined rejects and ToString prints as digits.
    /// </summary>
    public enum AlertTypes
    {
        Scheduled = 0,
        OnDemand = 1,
        RealTime = 2,
        RUNA = 3,
        SCSD = 4,
        SELFDIAGNOSIS = 5
    }

    /// <summary>
    /// Members are numbered implicitly in declaration order, so Bundle is 0 and VGADriver is 17,
    /// and inserting a member anywhere shifts every later number. Bios (2) and BIOS (7) are
    /// separate values, and Application2 is a member name whose value is 4, not 2.
    /// </summary>
    public enum BradburyDriverTypeNames
    {
        Bundle,
        Firmware,
        Bios,
        Application,
        Application2,
        Driver,
        IsvDriver,
        BIOS,
        Chipset,
        ChipsetDriver,
        DISPLAY,
        MISEL,
        NETWORK,
        NICDriver,
        RE,
        REL,
        REV,
        VGADriver
    }

    /// <summary>
    /// Implicit numbering runs from ServiceTag 0 to Rate 7; Rating (3) and Rate (7) are separate
    /// members, and FeedbackDate (5) is separate from Date_UTC (2).
    /// </summary>
    public enum CDMMetaDataJson
    {
        ServiceTag,
        SessionId,
        Date_UTC,
        Rating,
        Migration_Feedback,
        FeedbackDate,
        FreeText,
        Rate
    }

    /// <summary>
    /// The first nine members are numbered implicitly from Unknown 0 to Excalibur 8, and the
    /// explicit run continues from Agent = 9, so the two runs meet without a gap or overlap. A
    /// zero-initialised field reads as Unknown, not as None.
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
        Excalibur,
        Agent = 9,
        AntiVirusScanSubmission = 10,
        BACKUPANDRECOVERYSERVICE = 11,
        BASEUI = 12,
        CDMInterface = 13,
        CDMUI = 14,
        CMD = 15,
        CUI = 16,
        /// <summary>
        /// Cdm (17), CDM (5) and CDMUI (14) are distinct values; a case-sensitive Enum.Parse of
        /// "Cdm" gives 17 and of "CDM" gives 5.
        /// </summary>
        Cdm = 17,
        ClientDiagnosticManager = 18,
        ConnectedDevice = 19,
        Consumer = 20,
        CoreAgent = 21,
        CoreSupportAgent = 22,
        DELLDATAMANAGER = 23,
        DESktop = 24,
        DIY = 25,
        Dce = 26,
        DiagnosticClient = 27,
        DiagnosticHandler = 28,
        DriverAgent = 29,
        ECDM = 30,
        ESupportDiagnostics = 31,
        EcdmPlugin = 32,
        HANDLERS = 33,
        HTML = 34,
        HardwareTest = 35,
        InitializationClient = 36,
        InterfaceClient = 37,
        LocalSupportAssistSREService = 38,
        LocalSupportAssistUIService = 39,
        Manageability = 40,
        MigrationEngine = 41,
        MigrationUI = 42,
        NativeWorkflowProvider = 43,
        /// <summary>
        /// None is 44, not 0, so an unset ClientSource field does not equal None.
        /// </summary>
        None = 44,
        OPENMANAGE = 45,
        PCDR = 46,
        PCDRPlugIn = 47,
        PCDrHandler = 48,
        Pipe = 49,
        Pulse = 50,
        RegUI = 51,
        SACore = 52,
        SREService = 53,
        SUPPORTASSIST = 54,
        SUPPORTASSISTUI = 55,
        /// <summary>
        /// SUPPORTASSISTUI (55), SUPPORT_ASSIST_UI (56) and SupportAssistUI (69) are three separate
        /// values despite naming the same thing in different spellings.
        /// </summary>
        SUPPORT_ASSIST_UI = 56,
        Server = 57,
        Service = 58,
        ServiceAgent = 59,
        Shell = 60,
        Sre = 61,
        SupportAssist = 62,
        SupportAssistAgent = 63,
        SupportAssistAgentCore = 64,
        SupportAssistClient = 65,
        SupportAssistCore = 66,
        SupportAssistLite = 67,
        SupportAssistService = 68,
        SupportAssistUI = 69,
        SupportContentService = 70,
        TakeOverNotificationHandler = 71,
        Torritix = 72,
        TrayApp = 73,
        UIClient = 74,
        UIInstance = 75,
        UIProcess = 76,
        UISA = 77,
        UI_Application = 78,
        UWP = 79,
        UWPApp = 80,
        Ui = 81,
        WMIBasedMonitoringService = 82,
        WebUI = 83,
        WorkFlowEngine = 84,
        UI_CLIENT = 85,
        SUPPORTASSIST_CLIENT = 86
    }

    /// <summary>
    /// ACTIVE is 0, so a zero-initialised status reads as ACTIVE rather than as one of the
    /// registration states.
    /// </summary>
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

    /// <summary>
    /// ClientType shares names and values with ESupportClientType for 0 (SACProManage) and 2
    /// (SAComm), but 1 is SAAGENT here and SAConsumer there, so casting 1 from one type to the
    /// other changes the meaning.
    /// </summary>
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
        /// <summary>
        /// Values are explicit from 0 to 3; an unset field reads as Latitude.
        /// </summary>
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
        /// <summary>
        /// Every value is explicit; DefaultScan (0) is what a zero-initialised field holds, while
        /// Default (26) is a separate member. Scheduled (9), ScheduleScan (56) and ScheduledScan
        /// (58) are three different values, as are Esupport (33) and ESUPPORT (32).
        /// </summary>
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
        /// <summary>
        /// TTK_BSOD (13) is its own value and does not combine TTK (8) and BSOD (10); the enum has
        /// no Flags attribute, so members are not meant to be OR-ed.
        /// </summary>
        TTK_BSOD = 13,
        Alert = 14,
        AlertScan = 15,
        All = 16,
        Automatic = 17,
        AutomaticHealthCheckFlow = 18,
        BsodScan = 19,
        CleanFilesScan = 20,
        Custom = 21,
        DIRECTDEVICEDIAG = 22,
        DIY6 = 23,
        DIYStartDiagnosticFlow = 24,
        DdvScan = 25,
        Default = 26,
        DeviceCheck = 27,
        DiagNow = 28,
        Diagnostic = 29,
        Diagnostics = 30,
        DriverScan = 31,
        ESUPPORT = 32,
        Esupport = 33,
        Express = 34,
        Handphantom = 35,
        Individual = 36,
        IndividualScanTask = 37,
        InitExtensionFlow = 38,
        LaunchTechDirect = 39,
        ManualCaseFlow = 40,
        MultipleDeviceTestRun = 41,
        MultipleIndividualScan = 42,
        NetworkAdapterDIYScans = 43,
        NoDeviceTask = 44,
        None = 45,
        OnDemand = 46,
        OutboundScan = 47,
        PreBoot = 48,
        QuickDiags = 49,
        RUNDIAGS = 50,
        RedirectToManualPageFlow = 51,
        Regular = 52,
        SREFlow = 53,
        SREScan = 54,
        START_BOOT = 55,
        ScheduleScan = 56,
        ScheduledCollectLog = 57,
        ScheduledScan = 58,
        Silent = 59,
        SimpleCancel = 60,
        SimpleValidation = 61,
        SingleDeviceScan = 62,
        SingleDeviceTestRun = 63,
        SupportAssist = 64,
        TechDirectScanFlow = 65,
        TtkScan = 66
    }

    /// <summary>
    /// Open through NA are numbered implicitly as 0 to 5, and the explicit values resume at Accept
    /// = 6 without a gap.
    /// </summary>
    public enum EActionTaken
    {
        Open = 0,
        RemindMeLater,
        NeverRemindMe,
        DoAction,
        Completed,
        NA,
        Accept = 6,
        Clicked = 7,
        Missed = 8,
        NEVERREMINDILLLATER = 9,
        /// <summary>
        /// NA (5), NONE (10), None (13) and NoActionTaken (12) are four separate values, so a check
        /// against one of them does not catch the others.
        /// </summary>
        NONE = 10,
        NORATIONALETAKEOVERVISIBLE = 11,
        NoActionTaken = 12,
        None = 13,
        Not_Performed = 14,
        Redirect = 15,
        Redirected = 16,
        ScanSuccessful = 17,
        TriggerNotification = 18
    }


    /// <summary>
    /// RunNow through ManualCase take implicit values 0 to 8, and AutoUpgradeExecution = 9
    /// continues the sequence. IndivisualScan (3) and IndividualDiagScan (15) are different
    /// members.
    /// </summary>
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
        ManualCase,
        AutoUpgradeExecution = 9,
        ClickFeed = 10,
        DdvAgentSource = 11,
        Default = 12,
        DeviceCheck = 13,
        DismissAlert = 14,
        IndividualDiagScan = 15,
        PcdrAgentSource = 16,
        QueueProcess = 17,
        TaskBar = 18
    }

    /// <summary>
    /// None is 0, so a zero-initialised resolution type reads as None.
    /// </summary>
    public enum EAlertResolutionType
    {
        None = 0,
        FA = 1,
        TDP = 2,
        PDP = 3,
        Predictive = 4,
        Proactive = 5
    }

    /// <summary>
    /// None is 0 and is the value of an unset field; Completed (6), Processed (2) and Synced (18)
    /// are separate end states.
    /// </summary>
    public enum EAlertStatus
    {
        None = 0,
        ReadyToProcess = 1,
        Processed = 2,
        NeverRemindMe = 3,
        Active = 4,
        CaseCreated = 5,
        Completed = 6,
        HIT = 7,
        New = 8,
        NotProcessed = 9,
        NotSent = 10,
        Open = 11,
        Published = 12,
        PurchaseAccepted = 13,
        PurchaseNeverRemindMe = 14,
        Recommended = 15,
        Sent = 16,
        Skip = 17,
        Synced = 18,
        Unread = 19
    }

    /// <summary>
    /// Numbered implicitly from 0, so UserAuthSuccess is 2 rather than 0 and a zero-initialised
    /// result reads as UserDoesNotExist; a success test has to compare against the member, not
    /// against zero.
    /// </summary>
    public enum EAuthenticationCode
    {
        UserDoesNotExist,
        UserNotAdminUser,
        UserAuthSuccess,
        UserPasswordIsWrong,
        AuthServiceError
    }

    /// <summary>
    /// Values are explicit from 0 to 2; an unset field reads as UpdatesApplied.
    /// </summary>
    public enum EBDBNotification
    {
        UpdatesApplied = 0,
        UpdatesAppliedReboot = 1,
        BIOSUpdatedReboot = 2
    }
    /// <summary>
    /// The members carry numbers rather than states: cast to int they give 10, 0 and 10240, which
    /// read together as the version triple 10.0.10240. Because BaseMinor is 0, ToString on a
    /// zero-initialised value prints BaseMinor.
    /// </summary>
    public enum ECDMBaseVersion
    {
        BaseMajor = 10,
        BaseMinor = 0,
        BaseBuild = 10240
    }
    /// <summary>
    /// Values are explicit from 0 to 2; an unset field reads as ProfileCompatibility.
    /// </summary>
    public enum ECDMCompatibility
    {
        ProfileCompatibility = 0,
        CompatibilityStatus = 1,
        LocaleCompatibility = 2
    }

    /// <summary>
    /// Values are explicit from 0 to 2; an unset field reads as Migration.
    /// </summary>
    public enum ECDMComponentType
    {
        Migration = 0,
        BackUp = 1,
        Wipe = 2
    }

    /// <summary>
    /// NotStarted through Failed are implicit 0 to 6, and DownloadItems_Completed = 7 continues
    /// them. Completed (1), MigrationComplete (10) and MigrationCompleted (11) differ, as do
    /// Cancelled (2) and MigrationCanceled (9).
    /// </summary>
    public enum ECDMMigrationStatus
    {
        NotStarted = 0,
        Completed,
        Cancelled,
        Paused,
        InProgress,
        ReportSaved,
        Failed,
        DownloadItems_Completed = 7,
        Idle = 8,
        MigrationCanceled = 9,
        MigrationComplete = 10,
        MigrationCompleted = 11,
        MigrationInitiated = 12,
        MigrationStarted = 13,
        OverallReportReceived = 14,
        PartiallyMigrated = 15,
        ProcessItems_Started = 16,
        Started = 17,
        Stopped = 18
    }

    /// <summary>
    /// HIGH is 0, so an unset severity reads as HIGH, not as NotDefined (2).
    /// </summary>
    public enum ECaseSeverity
    {
        HIGH = 0,
        LOW = 1,
        NotDefined = 2,
        SSPRequest = 3
    }

    /// <summary>
    /// The first 25 members take implicit values 0 to 24, ending with POLICY_ANALYTICS = 24, and
    /// the explicit block resumes at 25. The upper-case names do not alias the Pascal-case ones:
    /// CaseServiceUnavailable is 0 while CASE_SERVICE_UNAVAILABLE is 17.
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
        /// <summary>
        /// These upper-case members get implicit values 17, 18 and 19, so moving or inserting any
        /// member above them renumbers them.
        /// </summary>
        CASE_SERVICE_UNAVAILABLE,
        CASE_ACCESS_EXCEPTION,
        NO_CASE_UPDATED,
        FORWARDED_SERVICENOW,
        POLICY_UNDEFINED,
        POLICY_THRESHHOLD_NOTREACHED,
        POLICY_DISABLED,
        POLICY_ANALYTICS,
        /// <summary>
        /// Explicit numbering starts where the implicit run stopped at 24; Created (27) is not
        /// CaseCreated (4), and Cancelled (26) and Started (29) have no earlier counterpart.
        /// </summary>
        AwaitingDispatchPending = 25,
        Cancelled = 26,
        Created = 27,
        Monitoring = 28,
        Started = 29,
        Unknown = 30
    }

    /// <summary>
    /// An unset config type reads as Create.
    /// </summary>
    public enum EConfigType
    {
        Create = 0,
        Modify = 1
    }

    /// <summary>
    /// Primary (0) and PRIMARY (2) are distinct, as are Secondary (1) and SECONDARY (3).
    /// </summary>
    public enum EContactType
    {
        Primary = 0,
        Secondary = 1,
        PRIMARY = 2,
        SECONDARY = 3
    }

    /// <summary>
    /// Cancel (0), CANCEL (2) and CancelInstall (3) are separate commands; Progress (1) and
    /// GetProgress (4) are separate too.
    /// </summary>
    public enum EDLMCommand
    {
        Cancel = 0,
        Progress = 1,
        CANCEL = 2,
        CancelInstall = 3,
        GetProgress = 4
    }

    /// <summary>
    /// The first four names and values (NA 0, Day30To11 1, Day10To1 2, Day0 3) match
    /// EWarrantyNotificationRange, so a cast between the two keeps its meaning only for 0–3; value
    /// 4 is DayMinus1To9 here and Day45To31 there.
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
        /// <summary>
        /// DayMinus180 (7) is a separate member from DayMinus180To364 (8), and likewise DayMinus913
        /// (12) and DayMinus1275 (15) stand apart from the ranges next to them.
        /// </summary>
        DayMinus180 = 7,
        DayMinus180To364 = 8,
        DayMinus365To546 = 9,
        DayMinus547To729 = 10,
        DayMinus730To912 = 11,
        DayMinus913 = 12,
        DayMinus913To1094 = 13,
        DayMinus1095To1274 = 14,
        DayMinus1275 = 15,
        AlienwareMinusTwoAndHalfYears = 16,
        Default = 17,
        MinusOneAndHalfYears = 18,
        MinusOneDays = 19,
        MinusOneYear = 20,
        MinusSixMonths = 21,
        MinusTenDays = 22,
        MinusThirtyDays = 23,
        MinusThreeAndHalfYears = 24,
        MinusThreeYears = 25,
        MinusTwoAndHalfYears = 26,
        MinusTwoYears = 27,
        SixMonths = 28,
        TenDays = 29,
        ThirtyDays = 30,
        ZeroDays = 31
    }


    /// <summary>
    /// How a component is deployed
    /// </summary>
    public enum EDeploymentType
    {
        /// <summary>
        /// WindowsInstaller gets the implicit value 1; None is 0 and is what an unset field holds.
        /// </summary>
        None = 0,
        WindowsInstaller
    }

    /// <summary>
    /// Values are explicit from 0 to 2; an unset source reads as ScheduledScan.
    /// </summary>
    public enum EDiagHistorySourceType
    {
        ScheduledScan = 0,
        UserDriven = 1,
        DDV = 2
    }

    /// <summary>
    /// Failed (1) and Failure (3) are separate values; Passed is 0, so a zero-initialised entry
    /// reads as passed.
    /// </summary>
    public enum EDiagHistoryStatus
    {
        Passed = 0,
        Failed = 1,
        Cancelled = 2,
        Failure = 3
    }

    /// <summary>
    /// DownloadManualInstall takes the implicit value 1; AUTO (2) and MANUAL (3) are separate from
    /// the first two.
    /// </summary>
    public enum EDriverDownloadAndInstallation
    {
        DownloadAndAutoInstall = 0,
        DownloadManualInstall,
        AUTO = 2,
        MANUAL = 3
    }

    /// <summary>
    /// BSOD (6) and BSoD (7) are distinct, as are Grey (2) and Gray (9); a case-sensitive parse
    /// keeps them apart.
    /// </summary>
    public enum EDriverFilterCategory
    {
        Normal = 0,
        Black = 1,
        Grey = 2,
        Hot = 3,
        Silent = 4,
        Amber = 5,
        BSOD = 6,
        BSoD = 7,
        DriverDatabase = 8,
        Gray = 9,
        GrayInstall = 10,
        OHTER_UPDATES = 11,
        Red = 12,
        Unknown = 13
    }

    /// <summary>
    /// The numbers follow declaration order, not rank: Optional is 2 and Urgent is 1, so a
    /// comparison by value does not order these by importance.
    /// </summary>
    public enum EDriverImportanceLevel
    {
        Recommended = 0,
        Urgent = 1,
        Optional = 2,
        Critical = 3
    }

    /// <summary>
    /// AUTO (5) and AUTOMATIC (6) are distinct, and MANUAL (9) has no Pascal-case twin; an unset
    /// field reads as UI.
    /// </summary>
    public enum EDriverInstallType
    {
        UI = 0,
        WAC = 1,
        Silent = 2,
        ESupport = 3,
        TechDirect = 4,
        AUTO = 5,
        AUTOMATIC = 6,
        FixItNow = 7,
        InstallDownloadablePackages = 8,
        MANUAL = 9,
        Normal = 10,
        REMOTE = 11,
        SCHEDULED = 12,
        WEB = 13
    }

    /// <summary>
    /// Pending is 0, so a zero-initialised code reads as Pending, while None is 15.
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
        None = 15,
        /// <summary>
        /// AcPowerAdapter (16) is separate from PowerAdapterRequired (11), so code that tests for
        /// one will not see the other.
        /// </summary>
        AcPowerAdapter = 16,
        /// <summary>
        /// RebootRequired (17) differs from RequiresReboot (5) and from RebootingSystem (4).
        /// </summary>
        RebootRequired = 17,
        SourceExecutableLaunchnFailedwithouterrorcode = 18,
        // The update service's apply results that the driver manager (015) stores as a driver's BradburyStatus,
        // besides RebootRequired and NotApplicable above; the data layer reads them back as this enum.
        Success = 19,
        /// <summary>
        /// Cancellation (20) differs from Cancelled (13), and Failure (26) from Failed (3), so a
        /// single check against the older names misses these results.
        /// </summary>
        Cancellation = 20,
        PreconditionFailure = 21,
        PrerequisiteUpdateFailures = 22,
        VerificationFailure = 23,
        ArgumentError = 24,
        InternalServiceError = 25,
        Failure = 26,
        FileError = 27,
        ExecutionFailure = 28
    }

    /// <summary>
    /// All values are explicit; NotStarted is 0 and is the value of an unset status. Several states
    /// appear under two or three names with different numbers, such as Cancelled 2 and CANCELLED
    /// 20, or Installed 8 and InstalledSuccesfully 47.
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
        Validating = 16,
        /// <summary>
        /// From here the upper-case members such as FAILED (31) and INSTALLING (41) are separate
        /// values from their Pascal-case counterparts Error (6) and Installing (7).
        /// </summary>
        ABORTED = 17,
        Acknowledged = 18,
        AutoInstalling = 19,
        CANCELLED = 20,
        COMPLETED = 21,
        DOWNLOADED = 22,
        DOWNLOADING = 23,
        DOWNLOAD_CANCELLED = 24,
        DOWNLOAD_FAILED = 25,
        DPDownload = 26,
        DPInstalling = 27,
        DownloadCancelled = 28,
        DownloadFailed = 29,
        DriverNotFound = 30,
        FAILED = 31,
        INITIATED = 32,
        INPROGRESS = 33,
        INSTALLATION_CANCELLED = 34,
        INSTALLATION_COMPLETE = 35,
        INSTALLATION_COMPLETE_REBOOT = 36,
        INSTALLATION_EFFECTIVE = 37,
        INSTALLATION_FAILED = 38,
        INSTALLATION_TRIGGERED = 39,
        INSTALLED_RESTART_REQUIRED = 40,
        INSTALLING = 41,
        INSTALL_FAILED = 42,
        InProgress = 43,
        Incomplete = 44,
        InstallFailed = 45,
        InstallationFailed = 46,
        InstalledSuccesfully = 47,
        InstalledWithRebootFailure = 48,
        InstalledWithout2ndIteration = 49,
        JustInstalled = 50,
        NOT_INITIATED = 51,
        NotInstalled = 52,
        READY_TO_INSTALL = 53,
        REBOOTED = 54,
        REBOOT_REQUIRED = 55,
        ROLLED_BACK = 56,
        /// <summary>
        /// RestartRequired (13), REBOOT_REQUIRED (55), RebootRequired (57) and
        /// INSTALLED_RESTART_REQUIRED (40) are four distinct values for reboot states.
        /// </summary>
        RebootRequired = 57,
        Restart = 58,
        RestoreFail = 59,
        SUCCESS = 60,
        /// <summary>
        /// Success (61) and SUCCESS (60) differ only in case and value; a check for success has to
        /// include both.
        /// </summary>
        Success = 61,
        TIMED_OUT = 62,
        TorritixInstallerMessage = 63,
        UpdateRecommended = 64,
        UserInstallerMessage = 65,
        Verifying = 66
    }

    /// <summary>
    /// ESupport takes the implicit value 1, which the explicit run continues from at Application =
    /// 2; an unset source reads as SAC.
    /// </summary>
    public enum EDriverScanSource
    {
        SAC = 0,
        ESupport,
        Application = 2,
        CUI = 3,
        DXUI = 4,
        IE = 5,
        Lite = 6,
        Manual = 7,
        OnlineScan = 8,
        SoftwareScan = 9,
        UiClient = 10,
        WebPage = 11
    }

    /// <summary>
    /// Complete is 0, so a zero-initialised scan status reads as complete; Completed (4) is a
    /// separate member, as are Cancelled (2), Cancel (3) and SCAN_CANCELLED (8).
    /// </summary>
    public enum EDriverScanStatus
    {
        Complete = 0,
        Error = 1,
        Cancelled = 2,
        Cancel = 3,
        Completed = 4,
        CriticalFailure = 5,
        Failed = 6,
        Failure = 7,
        SCAN_CANCELLED = 8,
        Start = 9
    }

    /// <summary>
    /// None (0), NONE (4) and Undefined (9) are separate values; only None matches an unset field.
    /// </summary>
    public enum EDriverScanSupport
    {
        None = 0,
        DND = 1,
        BDB = 2,
        NotSupported = 3,
        NONE = 4,
        NotFound = 5,
        Supported = 6,
        SupportedByDND = 7,
        UPDATECLIENT = 8,
        Undefined = 9
    }

    /// <summary>
    /// Manual through TechDirect are implicit 0 to 3, and DRDCANARY = 4 continues the sequence.
    /// </summary>
    public enum EDriverScanType
    {
        Manual = 0,
        Schedule,
        Hidden,
        TechDirect,
        DRDCANARY = 4,
        DetectAll = 5,
        DetectInstalled = 6,
        Device = 7,
        DownloadAndRemediate = 8,
        DriverFail = 9,
        InstallAllDrivers = 10,
        LAUNCH_STELLANT_UI = 11,
        QuickScanWithDriverBackup = 12,
        Silent = 13,
        Undefined = 14
    }

    /// <summary>
    /// Drivers through HeaderDetails take implicit values 0 to 30, and Critical = 31 resumes right
    /// after. Critical (31) is separate from DriverCritical (13), and likewise Optional (40) and
    /// Recommended (41) from DriverOptional (14) and DriverRecommended (12).
    /// </summary>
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
        HeaderDetails,
        Critical = 31,
        CurrentProgress = 32,
        DriversDownloadDetails = 33,
        DriversInstallCompleted = 34,
        DriversListToAction = 35,
        DriversOverallProgress = 36,
        DriversScanFailed = 37,
        DriversScanProcessCompleted = 38,
        HideSupportedDriverCategorySection = 39,
        Optional = 40,
        Recommended = 41,
        TotalProgress = 42
    }


    /// <summary>
    /// Values include a negative ERROR (-1) and SUCCESSFUL at 0, so an unset field reads as
    /// success. An int cast to this type names a member only for the exact values listed; any other
    /// number stays a bare number.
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
        /// <summary>
        /// These four values are large but still within the int range of the backing type (up to
        /// 2147483647), so they need no wider underlying type.
        /// </summary>
        APPLICATION_EXIT = 1073807364,
        DP_E_CATALOG_EXECUTE_RESTART_REQUIRED = 1073807365,
        DUP_UPDATE_REBOOT_REQUIRED = 1073807366,
        DUP_UPDATE_REBOOT_REQUIRED_REGARDLESS_OF_INSTALLATION_RESULTS = 1073807367,
        DUP_UPDATE_SUCCESS = 1073807368
    }

    /// <summary>
    /// QA through DEMO are implicit 0 to 6, and DEV = 7 is the value the implicit count would have
    /// given anyway; an unset field reads as QA.
    /// </summary>
    public enum EEnvironmentType
    {
        QA = 0,
        DIT,
        SIT,
        UAT,
        PROD,
        PERF,
        DEMO,
        DEV = 7
    }

    /// <summary>
    /// Every member is numbered implicitly, from None 0 to FrameworkDownloadFailed 19, so inserting
    /// a member anywhere renumbers all those below it and changes stored codes.
    /// </summary>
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

    /// <summary>
    /// ApplicationsList takes the implicit value 1, filling the gap before Category = 2.
    /// </summary>
    public enum EErrorDetails
    {
        ErrorCategory = 0,
        ApplicationsList,
        Category = 2,
        Component = 3,
        Details = 4,
        Message = 5,
        MessageId = 6,
        Status = 7
    }

    /// <summary>
    /// An unset error type reads as Error.
    /// </summary>
    public enum EErrorType
    {
        Error = 0,
        Warning = 1,
        Dialog = 2,
        Page = 3
    }

    /// <summary>
    /// The first thirty members are implicit 0 to 29, ending with RequiredDriveInfo, and the
    /// explicit run starts at 30. Several names repeat with different case and value:
    /// AppliedSnapshotID 26 and AppliedSnapshotId 30, JobID 15 and JobId 41, SnapShotStatus 13 and
    /// SnapshotStatus 46.
    /// </summary>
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
        RequiredDriveInfo,
        AppliedSnapshotId = 30,
        ApplyOnlyCurrentVersion = 31,
        ExcaliburRequiredDriveInfo = 32,
        HasBackupCreated = 33,
        IsBackupCreationRequired = 34,
        IsMaximumSpaceRequiredEnabled = 35,
        IsMinimumSpaceRequiredEnabled = 36,
        IsRebootRequired = 37,
        IsRecommendedSpaceRequiredEnabled = 38,
        IsServiceExists = 39,
        IsSpaceNotEnoughForExcalibur = 40,
        JobId = 41,
        MaximumSpaceRequired = 42,
        MinimumSpaceRequired = 43,
        RecommendedSpaceRequired = 44,
        ServiceExists = 45,
        SnapshotStatus = 46,
        SystemReservedSpace = 47,
        TakeOver = 48,
        TakeOverAllOptionsEnabled = 49
    }




    /// <summary>
    /// APOS through SDU are implicit 0 to 4, and APOSNotification = 5 carries on from there.
    /// </summary>
    public enum EFeatureCollectionType
    {
        APOS = 0,
        DSS,
        DataMigration,
        SprinklrChatBot,
        SDU,
        APOSNotification = 5,
        CollectionsForAPOS = 6,
        CollectionsForDSS = 7,
        CollectionsForDataMigration = 8,
        CollectionsForSDU = 9,
        CollectionsForSprinklr = 10,
        Consumer = 11,
        HardwareScanFeature = 12,
        ServerUpdateUtility = 13,
        Warranty = 14
    }

    /// <summary>
    /// RegionName and ModelName are implicit 0 and 1, with EntitlementName implicitly 2 before
    /// EntitlementInclude = 3; LOB (5) and LoB (6) are distinct.
    /// </summary>
    public enum EFeatureSettingsType
    {
        RegionName = 0,
        ModelName,
        EntitlementName,
        EntitlementInclude = 3,
        Entitlements = 4,
        LOB = 5,
        LoB = 6,
        Model = 7,
        Region = 8,
        RegionInclude = 9,
        ServiceTypeId = 10
    }

    /// <summary>
    /// OnDemand and OnAlert take implicit values 1 and 2, before Bsod = 3.
    /// </summary>
    public enum EFileType
    {
        Periodic = 0,
        OnDemand,
        OnAlert,
        Bsod = 3,
        Fus = 4,
        Logzip = 5,
        PcDr = 6
    }

    /// <summary>
    /// Warning and Error are implicit 1 and 2, while WARNING (12) and ERROR (5) are separate
    /// upper-case members; Normal is 0 and is what an unset field holds.
    /// </summary>
    public enum EHardwareStatus
    {
        Normal = 0,
        Warning,
        Error,
        AlertAvailable = 3,
        Completed = 4,
        ERROR = 5,
        NoAlert = 6,
        NoHardWarePartAffected = 7,
        Null = 8,
        OK = 9,
        Pass = 10,
        Skipped = 11,
        WARNING = 12
    }

    /// <summary>
    /// All four members are implicit, from Base 0 to Hourly 3.
    /// </summary>
    public enum EHashEbType
    {
        Base,
        Update,
        Differential,
        Hourly
    }

    /// <summary>
    /// Numbering starts at 1, so no member has value 0 and a zero-initialised field matches none of
    /// them: Enum.IsDefined returns false and ToString prints "0". ECDMMigrationStatus, by
    /// contrast, uses 0 for NotStarted.
    /// </summary>
    public enum EMigrationStatus
    {
        NotStarted = 1,
        Completed = 2,
        Cancelled = 3,
        Error = 4
    }

    /// <summary>
    /// Values are explicit from 0 to 6; an unset field reads as Cyberel.
    /// </summary>
    public enum EModels
    {
        Cyberel = 0,
        Inspiron = 1,
        G3 = 2,
        G5 = 3,
        G7 = 4,
        XPS = 5,
        Alienware = 6
    }

    /// <summary>
    /// HardwareFailure through FreeBackupSpace are implicit 0 to 26, and AutoTorritixPromo = 27
    /// continues. Several names repeat in other forms with new values, such as CaseCreated (9) and
    /// CaseCreationNotification (30), or DSSInspiron (24) and DSSINSPIRON (36).
    /// </summary>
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
        FreeBackupSpace,
        AutoTorritixPromo = 27,
        BIOSUpdate = 28,
        CASE = 29,
        CaseCreationNotification = 30,
        CaseStatusNotification = 31,
        ConnectionError = 32,
        CriticalBattery = 33,
        CriticalDisk = 34,
        CriticalHardware = 35,
        DSSINSPIRON = 36,
        DSSNONXPS = 37,
        DataMigrationRemindMeLaterNotification = 38,
        DeviceInfoUpload = 39,
        Drivers = 40,
        EEXALIBERREPAIRSUCCESS = 41,
        FreeUpSpace = 42,
        Hardware = 43,
        MIGRATIONREMINDERLATER = 44,
        NoAlertChatType = 45,
        NoConnectionReminder = 46,
        OptimizeSystemNotification = 47,
        PcDrNotification = 48,
        PromoNotification = 49,
        REGISTRATION_EVENT = 50,
        RenewExpiryNotification = 51,
        SETUPMYPCLATER = 52,
        SOLUTION_CARD_REFRESH = 53,
        ScanCleanVirusNotification = 54,
        Security = 55,
        SecurityScanPupNotification = 56,
        Take_Over_Initial_Ownership = 57,
        Toast = 58,
        UIActionPending = 59,
        UPGRADE_EVENT = 60,
        WARRANTYEXPIRED_EVENT = 61,
        WARRANTYEXPIRING_EVENT = 62,
        WARRANTYRENEW14055 = 63,
        WARRANTYRENEW14056 = 64,
        WARRANTYSTATUS_EVENT = 65,
        Warranty = 66
    }

    /// <summary>
    /// Valid through InValid are implicit 0 to 3; Completed (2) and COMPLETED (4) are separate
    /// values.
    /// </summary>
    public enum ENotificationStatus
    {
        Valid = 0,
        Expired,
        Completed,
        InValid,
        COMPLETED = 4,
        DidNotShow = 5,
        Displayed = 6,
        DisplayedForOneTime = 7,
        ExecutionCompleted = 8,
        InActive = 9,
        Initiated = 10,
        NEW = 11,
        NotFired = 12,
        Played = 13,
        RecordCompleted = 14,
        Shown = 15,
        ToBeShown = 16
    }

    /// <summary>
    /// Values are explicit from 0 to 8; an unset field reads as Win7Or8.
    /// </summary>
    public enum EOS
    {
        Win7Or8 = 0,
        PreWin10 = 1,
        Win10S = 2,
        Win10 = 3,
        WinTH = 4,
        Win10RS3Plus = 5,
        Win7 = 6,
        WinLegacy = 7,
        WinRS1RS2 = 8
    }


    public enum EPCDriveType
    {
        Removable = 0,
        Network = 1,
        Fixed = 2
    }

    /// <summary>
    /// Home through ManualCase are implicit 0 to 4, and DefaultPage = 5 continues; Home, not
    /// DefaultPage or None, is what an unset field holds.
    /// </summary>
    public enum EPage
    {
        Home = 0,
        Issue,
        Summary,
        TroubleShoot,
        ManualCase,
        DefaultPage = 5,
        HardwareCachedInformation = 6,
        HardwareInformation = 7,
        LogUpload = 8,
        Manual = 9,
        None = 10,
        Warranty = 11,
        YourSolutionsPage = 12
    }

    /// <summary>
    /// None takes the implicit value 2, so an unset preference reads as Email, not None.
    /// </summary>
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
        /// <summary>
        /// None through Ok are implicit 0 to 9, and BrowseForCase = 10 continues from there.
        /// </summary>
        None = 0,
        RunAll,
        RunNow,
        HwFixNow,
        Skip,
        ManualCase,
        UpdateAvilable,
        InternetFiXNow,
        VirusFixNow,
        Ok,
        BrowseForCase = 10,
        ContactSupport = 11,
        FirstScan = 12,
        MicrosoftButton = 13,
        RanSFLonce = 14,
        SkipState = 15
    }

    /// <summary>
    /// All members are implicit from Silent 0 to None 8, so an unset argument reads as Silent;
    /// Autoupdate (3) and AUTOUPDATE (6) are distinct.
    /// </summary>
    public enum EProcessArgument
    {
        Silent,
        Silentwithui,
        Noargument,
        Autoupdate,
        Showui,
        Esupport,
        AUTOUPDATE,
        HeartBeatAutoUpgrade,
        None
    }

    /// <summary>
    /// none through ProManage are implicit 0 to 3; Consumer (1) and CONSUMER (8), and Commercial
    /// (2) and COMMERCIAL (7), are separate values.
    /// </summary>
    public enum EProjectType
    {
        none = 0,
        Consumer,
        Commercial,
        ProManage,
        Abeona = 4,
        BSA = 5,
        CDM = 6,
        COMMERCIAL = 7,
        CONSUMER = 8,
        Premium = 9,
        PremiumPlus = 10,
        ProSupport = 11,
        ProSupportFlex = 12,
        ProSupportPlus = 13,
        SupportAssistPCTool = 14,
        Toast = 15
    }

    /// <summary>
    /// Anonymous through Others are implicit 1 to 6, and AuthService = 7 continues; None is 0.
    /// </summary>
    public enum EProviderType
    {
        None = 0,
        Anonymous,
        UnifiedLoginData,
        UserVoluntarilyRegistered,
        UserRegisteredAfterAlertPopup,
        Customer,
        Others,
        AuthService = 7,
        KickStart = 8,
        My = 9,
        ProManageExeUI = 10,
        Utils = 11
    }

    /// <summary>
    /// Dummy is 0, so an unset proxy option reads as Dummy rather than Default (1).
    /// </summary>
    public enum EProxyOption
    {
        Dummy = 0,
        Default = 1,
        Manual = 2,
        Direct = 3,
        ConfigIE = 4,
        Custom_Proxy = 5,
        SystemDefault = 6,
        UseCredentialsBelow = 7,
        UseProxy = 8
    }

    /// <summary>
    /// Enum for proxy types.
    /// </summary>
    public enum EProxyType
    {
        /// <summary>
        /// manual (1) and Manual (3) differ only in case; a case-sensitive parse of "Manual"
        /// returns 3.
        /// </summary>
        none = 0,
        manual = 1,
        userproxy = 2,
        Manual = 3
    }

    /// <summary>
    /// RenewablePeriodFlow Source.
    /// </summary>
    public enum ERenewablePeriodFlow
    {
        /// <summary>
        /// PeriodicUpload through ClickFeedUpload are implicit 1 to 4; HB (8) and HeartBeat (9) are
        /// separate, as are AnonymousRegistration (0) and Anonymous (6).
        /// </summary>
        AnonymousRegistration = 0,
        PeriodicUpload,
        AlertUpload,
        HeartBeatUpload,
        ClickFeedUpload,
        AlertConfig = 5,
        Anonymous = 6,
        ClickStreamUpload = 7,
        HB = 8,
        HeartBeat = 9,
        Periodic = 10,
        ProactiveScans = 11,
        SendOutOfEntitlementAlerts = 12
    }

    /// <summary>
    /// All four members are implicit, from CRU 0 to Torritix 3.
    /// </summary>
    public enum EReplacebleUnitType
    {
        CRU,
        FRU,
        Microsoft,
        Torritix
    }

    /// <summary>
    /// Success is listed last but is 0, because explicit values do not depend on declaration order;
    /// an unset field therefore reads as Success.
    /// </summary>
    public enum EReturnCode
    {
        Unknown = -1,
        SignFailed = 1,
        AccessDenied = 5,
        Success = 0
    }

    /// <summary>
    /// ScannedFiles through EndDate are implicit 0 to 22, and FromDate = 23 continues; FromDate and
    /// ToDate are separate from StartDate (21) and EndDate (22).
    /// </summary>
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
        EndDate,
        FromDate = 23,
        ToDate = 24
    }

    /// <summary>
    /// DAYS (4) and Daily (5) are distinct members.
    /// </summary>
    public enum EScanScheduled
    {
        None = 0,
        Monthly,
        Weekly,
        Quarterly,
        DAYS = 4,
        Daily = 5
    }

    /// <summary>
    /// SystemOptimization and HardwareScan take implicit values 1 and 2 before DriverAgent = 3.
    /// </summary>
    public enum EScheduleScanName
    {
        DriversDownloads = 0,
        SystemOptimization,
        HardwareScan,
        DriverAgent = 3,
        DriverDownloadScheduleScan = 4,
        DriverMode = 5,
        HardwareInformationScheduleScan = 6,
        HardwareMode = 7,
        HealthScan = 8,
        SoftwareOptimizationScheduleScan = 9,
        SoftwareScan = 10,
        SupportRequest = 11,
        SystemCheckScan = 12,
        SystemPerformance = 13
    }

    /// <summary>
    /// Secondary button usage in html pages
    /// </summary>
    public enum ESecondaryButton
    {
        /// <summary>
        /// AllowOptimization through Ok are implicit 1 to 4, and OptionalHardwareSkip = 5
        /// continues.
        /// </summary>
        None = 0,
        AllowOptimization,
        Skip,
        NotNow,
        Ok,
        OptionalHardwareSkip = 5,
        TroubleShootByDIY = 6
    }

    /// <summary>
    /// Dispatch takes the implicit value 1.
    /// </summary>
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
        /// <summary>
        /// PartsandLabor through Depot are implicit 1 to 8, and DeviceRepairOnly = 9 continues from
        /// there.
        /// </summary>
        PartsOnly = 0,
        PartsandLabor,
        MailIn,
        CarryIn,
        CollectandReturn,
        LaborOnly,
        Other,
        ReturnToBase,
        Depot,
        DeviceRepairOnly = 9,
        HwBattery = 10,
        HwDisk = 11,
        HwFru = 12,
        HwMemory = 13,
        Onsite = 14,
        Required = 15,
        SwManual = 16,
        SwSfl = 17,
        SwTorritix = 18
    }

    /// <summary>
    /// Values rise from CRITICAL (0) to Normal (4), so CRITICAL is both the lowest number and the
    /// value of an unset field.
    /// </summary>
    public enum ESeverity
    {
        CRITICAL = 0,
        MAJOR = 1,
        LOW = 2,
        Informational = 3,
        Normal = 4
    }

    /// <summary>
    /// None is 0; admin and AllUsers are separate levels at 1 and 2.
    /// </summary>
    public enum EShowUI
    {
        None = 0,
        admin = 1,
        AllUsers = 2
    }

    /// <summary>
    /// Torritix is 0 and Unknown is 5, so an unset source reads as Torritix rather than Unknown.
    /// </summary>
    public enum ESourceType
    {
        Torritix = 0,
        ImageAssist = 1,
        TechDirect = 2,
        Factory = 3,
        eSupport = 4,
        Unknown = 5
    }

    /// <summary>
    /// Enum for Support Assist features enum value list
    /// </summary>
    public enum ESupportAssistFeatures
    {
        /// <summary>
        /// Every member carries an explicit value, numbered in declaration order up to 233, so
        /// stored numbers stay stable when names are added at the end. Many features appear under
        /// more than one name with different numbers, such as Troubleshooting (28), TroubleShootTab
        /// (51), TroubleShoot (216) and TroubleShooting (217).
        /// </summary>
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
        Excalibur = 117,
        /// <summary>
        /// AUTO_CASE_CREATION (118), AutoCaseCreation (127), CreateAutoCase (41) and
        /// CaseCreationAutomatic (26) are four distinct values.
        /// </summary>
        AUTO_CASE_CREATION = 118,
        AV = 119,
        AdditionalLogFiles = 120,
        AnalyticAlertOutofWarrantyNotification = 121,
        AnonymousRegistration = 122,
        AntiMalwareStatus = 123,
        AntiMalwareStatusInstallLatest = 124,
        AntiMalwareStatusInstallStable = 125,
        ArtemisStressScan = 126,
        AutoCaseCreation = 127,
        AutoUpdateSelfHeal = 128,
        AutomaticOptimization = 129,
        BackupRestoreDrivers = 130,
        BackupRestoreGpo = 131,
        BreadCrumbSupport = 132,
        CleanFiles = 133,
        CleanFilesFix = 134,
        CleanFilesScan = 135,
        CleanFilesSupportTabFix = 136,
        CleanFilesSupportTabScan = 137,
        ComsMcAfeeEntitled = 138,
        ComsMcAfeeExpiry = 139,
        ConnectToExpert = 140,
        ConsumerAdvanced = 141,
        ConsumerPremium = 142,
        DATA_SAFETY_OPERATION = 143,
        DCM = 144,
        DdvPcdrDiagnostic = 145,
        DiagnosticFeature = 146,
        EAutoUpdateProcess = 147,
        EDSSAvailableNotification = 148,
        EDSSEntitlementExpiredNotification = 149,
        EDSSExpiredNotification = 150,
        EProcessMachineStatusNotification = 151,
        EWarrantyAvailableNotification = 152,
        EWarrantyExpiredNotification = 153,
        ExprimentalEnableMonitorSystem = 154,
        Feature_VIRUS_SCAN = 155,
        FileGuard = 156,
        FixInternetIssues = 157,
        GetDriversAndDownloads = 158,
        GetSupport = 159,
        HardwareDetectionAlert = 160,
        HardwareScanNotification = 161,
        HeartBeatRe = 162,
        ManualCase = 163,
        McAfeeEntitled = 164,
        MigrationInsightsCloneAndTransfer = 165,
        OptimizeNetwork = 166,
        OptimizeNetworkAutomaticallyLaunched = 167,
        OptimizeNetworkFix = 168,
        OptimizeNetworkScan = 169,
        OptimizeNetworkSupportTabFix = 170,
        OptimizeNetworkSupportTabScan = 171,
        OptimizeNetworkUserLaunched = 172,
        PREFERRED_CONTACT = 173,
        PhoneHome = 174,
        ProSupportOrProSupportPlus = 175,
        RSTePSALogCollection = 176,
        ReStartSystem = 177,
        RecommendedAutoFirstScanAfterInstall = 178,
        RegisterSoftware = 179,
        RemoteOptimizations = 180,
        ReportPcOutofWarrantyNotification = 181,
        ResolveBluescreenError = 182,
        ResolveInternetIssues = 183,
        ReturnToASUIFromFixIssue = 184,
        RunBSODRepair = 185,
        RunStandardHWDiagnostics = 186,
        RunSystemScan = 187,
        SAPCDROptimizeEntitlement = 188,
        SATelemetry = 189,
        SCAP = 190,
        SCHEDULESCAN = 191,
        ScanAndClean = 192,
        ScanForHardwareOnlyInUI = 193,
        ScheduledCleanFilesFix = 194,
        ScheduledCleanFilesScan = 195,
        ScheduledOptimizeNetworkFix = 196,
        ScheduledOptimizeNetworkScan = 197,
        ScheduledSecurityFix = 198,
        ScheduledSecurityScan = 199,
        ScheduledTunePerformanceFix = 200,
        ScheduledTunePerformanceScan = 201,
        SecurityFix = 202,
        SecurityScan = 203,
        SecurityScanOnConsumerMachine = 204,
        SecuritySupportTabFix = 205,
        SecuritySupportTabScan = 206,
        SelectSystemActivityHistory = 207,
        SetupMyPCPage = 208,
        ShareScanResultWithTorritix = 209,
        SoftwareDetectionAlert = 210,
        SprinklrChat = 211,
        StartTorritixConnectSession = 212,
        SupportAssistAntivirus = 213,
        TTKInHardware = 214,
        TechnicalDirectResponseScan = 215,
        TroubleShoot = 216,
        TroubleShooting = 217,
        TunePerformance = 218,
        TunePerformanceAutomaticallyLaunched = 219,
        TunePerformanceFix = 220,
        TunePerformanceScan = 221,
        TunePerformanceSupportTabFix = 222,
        TunePerformanceSupportTabScan = 223,
        TunePerformanceUserLaunched = 224,
        UPLOADLOGS = 225,
        UiLaunchWarrantyCheck = 226,
        UserConsent = 227,
        UserConsentOptIn = 228,
        UserConsentOptOut = 229,
        ViewPreviousScans = 230,
        VirusMalware = 231,
        VirusThreatProtection = 232,
        WarrantyDateFormRenewableWarranty = 233
    }

    /// <summary>
    /// Shares 0 (SACProManage) and 2 (SAComm) with ClientType but names 1 SAConsumer, so the two
    /// types differ only at that value.
    /// </summary>
    public enum ESupportClientType
    {
        SACProManage = 0,
        SAConsumer = 1,
        SAComm = 2
    }

    /// <summary>
    /// Registration through DSSGSeriesOrCyberel are implicit 0 to 12, and Case = 13 continues. PCDR
    /// (25), PCDr (26) and Pcdr (28) differ only in case and are all distinct values.
    /// </summary>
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
        DSSGSeriesOrCyberel,
        Case = 13,
        CaseAssigned = 14,
        CaseClosed = 15,
        CaseCreated = 16,
        CaseUpdated = 17,
        DSSALIENWARETAKEOVER = 18,
        DSSINSPIRONTAKEOVER = 19,
        DSSXPSTAKEOVER = 20,
        Hardware = 21,
        OpenCaseTakeOver = 22,
        OpenPCDr = 23,
        OptimizeTakeOverNotification = 24,
        PCDR = 25,
        PCDr = 26,
        PcDrSupplied = 27,
        Pcdr = 28,
        SolutionUpdate = 29,
        TakeOverNotificationExcaliburClient = 30,
        TakeOverNotificationRemovingOFBCL = 31,
        WARRANTYTAKEOVER14288 = 32,
        WARRANTYTAKEOVER14290 = 33
    }

    /// <summary>
    /// Numbering starts at 1 with High, so ascending order puts High first and a zero-initialised
    /// value matches no member.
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
        Ok,
        BrowseForCase = 4,
        None = 5,
        OperationalHwButton = 6
    }

    public enum ETitleStatus
    {
        Normal = 0,
        Error,
        Warning,
        Critical = 3,
        Recommended = 4
    }


    /// <summary>
    /// CorpIt takes the implicit value 3, and the trailing comma after it is allowed by the
    /// language.
    /// </summary>
    public enum EUIWizardFlow
    {
        Renewal = 0,
        Registration,
        Remediation,
        CorpIt,
    }

    public enum EWarrantyCallSource
    {
        /// <summary>
        /// DailyWorkFlowTask is implicitly 1; DailyWorkFlow (2) and Workflow (5) are separate.
        /// </summary>
        ProcessWorkFlowTask = 0,
        DailyWorkFlowTask,
        DailyWorkFlow = 2,
        FirstTime = 3,
        SAStartup = 4,
        Workflow = 5
    }

    /// <summary>
    /// The digits in a name are not its value: Warranty30 is 4 and Warranty90 is 6, so casting a
    /// day count to this type gives the wrong member.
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
    /// Shares NA to Day0 (0–3) with EDSSNotificationRange, then diverges from 4 onward; Day10To1
    /// (2) and Day10To6 (5) are separate.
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
        DayMinus10 = 10,
        ExpiredMinusFiveDays = 11,
        ExpiredMinusOneDays = 12,
        ExpiredMinusTenDays = 13,
        ExpiredWithLAN = 14,
        FiveDaysLeft = 15,
        FourtyFivedays = 16,
        OneDayLeft = 17,
        TenDays = 18,
        ThirtyDays = 19,
        WarrantyNotExpired = 20,
        WarrantyRecheck = 21
    }



    /// <summary>
    /// ExpiredWarranty is 0, so a zero-initialised status reads as expired. Basic through
    /// TorritixSoftwareSupport are implicit 1 to 23, and the explicit run resumes at Active = 24;
    /// NoWarranty (14) and NO_WARRANTY (19) are separate.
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
        TorritixSoftwareSupport,
        Active = 24,
        ActiveWarranty = 25,
        DataUnavailable = 26,
        Default = 27,
        EndOfSupport = 28,
        EntitledWithNoWarranty = 29,
        Expired = 30,
        Expiring = 31,
        FailSafe = 32,
        Invalid = 33,
        NOCAPS = 34,
        NoSerialNumberFound = 35,
        OutOfWarranty = 36,
        PremiumSupport = 37,
        ServiceLevelUpgraded = 38,
        Unknown = 39,
        Valid = 40,
        ValidationRequired = 41
    }

    /// <summary>
    /// Force (1) and FORCE_ENUMERATION (4) are distinct; an unset value reads as Default.
    /// </summary>
    public enum EnumerationType
    {
        Default = 0,
        Force = 1,
        AsSet = 2,
        Complete = 3,
        FORCE_ENUMERATION = 4,
        Full = 5,
        Granular = 6,
        HardwareList = 7,
        Normal = 8
    }

    /// <summary>
    /// N5 is 0, so a zero-initialised entitlement reads as N5; DSS (1) and DSS_Subscription (6) are
    /// separate, as are CDM (2) and CDM_Subscription (3).
    /// </summary>
    public enum ExclusiveEntitlementType
    {
        N5 = 0,
        DSS = 1,
        CDM = 2,
        CDM_Subscription = 3,
        CL = 4,
        DEPLOYABLE_UPDATE_PRO_E = 5,
        DSS_Subscription = 6,
        OS_SUPPORT = 7,
        P90 = 8,
        PROSUPPORTPLUS = 9
    }
}

namespace Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated
{
    /// <summary>
    /// Recommendation status of an alert, stored and sent as its name; the names the callers spell
    /// (both Pending and pending among them). None is first, so text naming no member parses to it.
    /// </summary>
    public enum ERecommendationStatus { None, NotEligible, NoActionRequired, Pending, pending, NoAction, Processable, Failed, FailedToDownload, Submitted, AVAILABLE, NotNeeded }
}
