/*
 * Declares the shared enumerations for this namespace: message and scan kinds, scan and
 * remote-command results, launch contexts, manufacturer and model codes, hardware test types and
 * snapshot levels. Most of the enums leave their values implicit, counted from 0 in declaration
 * order, so a member's integer depends on its position and inserting a name renumbers everything
 * after it. The status and error enums, IndividualScanType and SnapshotValues set explicit numbers
 * instead. Several enums hold names that differ only in case, such as Request and REQUEST; these
 * are separate members with separate values, and a case-sensitive Enum.Parse keeps them apart.
 */
namespace Torritix.Services.SupportAssist.UtilityFiles
{
    #region Eunm
    
    /// <summary>
    /// Members count up from ClientVersion at 0 to SourceType at 8, and ToString returns the
    /// declared name, so renaming a member changes that text.
    /// </summary>
    public enum MetaDataJson
    {

        ClientVersion,
        ServiceTag,
        EULA,
        Entitlement,
        Registered,
        ClientType,
        Date,
        CustomerFilePresent,
        SourceType
    }

    /// <summary>
    /// Ack is 0 and so the default; REQUEST is 16 and Request 18, RESPONSE 17 and Response 19, each
    /// a distinct value.
    /// </summary>
    public enum MessageType
    {
        Ack, 
        Completed, 
        InProgress, 
        New, 
        Terminate, 
        Unknown,
        ASYNC,
        Acknowledgement,
        ActionResponse,
        Command,
        Event,
        EventMessage,
        FireAndForget,
        Information,
        PUT,
        Publish,
        REQUEST,
        RESPONSE,
        Request,
        Response,
        Scan,
        Session,
        SingleResponse,
        Status,
        UI,
        Unicast,
        SYSTEM_HISTORY_COMMAND
    }

    /// <summary>
    /// Passed is 0 and the default; Error (3) and ERROR (6), and Pass (10) beside Passed, are
    /// separate values, as are Failed (1), FAILURE (7) and Fail (8).
    /// </summary>
    public enum PcdrScanResults
    {
        Passed,
        Failed,
        Cancelled,
        Error,
        Unknown,
        Cancel,
        ERROR,
        FAILURE,
        Fail,
        NO_FAILURES,
        Pass
    }

     /// <summary>
     /// Scan is 0, so default(ScanType) is Scan, not None, which sits at 14; CLEAN is 6 beside
     /// Clean at 7, FIX 11 beside Fix at 1, and SCAN 18 beside Scan.
     /// </summary>
     public enum ScanType
    {
        Scan,
        Fix,
        ADVISORY,
        ActionCenter,
        AntiVirus,
        B2B,
        CLEAN,
        Clean,
        DETECT,
        DIY,
        DeleteContent,
        FIX,
        FixOnly,
        FullScan,
        None,
        Optimize,
        Quick,
        RetreiveContent,
        SCAN,
        SRE,
        ScanOnly,
        SoftwareScan,
        TunePerformanceFix,
        TunePerformanceScan
    }
   
    /// <summary>
    /// Runs from ScheduledScan at 0 to ScheduledJobShowToast at 10; the lowercase member minimized
    /// keeps its case in ToString.
    /// </summary>
    public enum ScheduledScanEnum
    {
        ScheduledScan,
        Check,
        Terminate,
        Session,
        SchedulescanRun,
        minimized,
        ActivateUI,
        UIInstance,
        Redirect,
        Page,
        ScheduledJobShowToast
    }

    /// <summary>
    /// Unknown is 0, so an unset field of this type reads as Unknown.
    /// </summary>
    public enum MyAccountCreateErrors
    {
        Unknown,
        ExisingMailId,
        InvalidPassword
    }

    /// <summary>
    /// CompleteWithFix is 0, so a default ScanFinalResult is CompleteWithFix rather than
    /// NotComplete or Error.
    /// </summary>
    public enum ScanFinalResult
    {
        /// <summary>
        /// Complete With Fix
        /// </summary>
        CompleteWithFix,
        /// <summary>
        /// Complete With Scan
        /// </summary>
        CompleteWithScan,
        /// <summary>
        /// Aborted By User
        /// </summary>
        UserAborted,
        /// <summary>
        /// Aborted
        /// </summary>
        Aborted,
        /// <summary>
        /// NotComplete
        /// </summary>
        NotComplete,
        /// <summary>
        /// Success
        /// </summary>
        Success,
        /// <summary>
        /// Cancelled
        /// </summary>
        Cancelled,
        /// <summary>
        /// Error
        /// </summary>
        Error,
        /// <summary>
        /// The count continues after Error at 7: Canceled is 8, distinct from Cancelled at 6, and
        /// UnknownError ends the list at 20.
        /// </summary>
        Canceled,
        CancelledByUser,
        Completed,
        Compliant,
        Fail,
        Failed,
        Failure,
        FixSucceeded,
        NeedsManualInterventions,
        NoFixRequired,
        NonCompliant,
        UnexpectedFailure,
        UnknownError
    }

    /// <summary>
    /// Specifies the context in which a service window was launched.
    /// </summary>
    public enum LaunchContext
    {
        /// <summary>
        /// None is 0 and the default, while the member named Default is 18; after TTK at 7 the
        /// remaining names are in case-sensitive name order, ending with WEBPortal at 54.
        /// </summary>
        None,
        UI,
        DDV,
        ScheduleScan,
        SilentScheduleScan,
        TechDirect,
        ESupportScan,
        TTK,
        AUTONotification,
        AbruptlyScheduleTriggered,
        AgentUI,
        AlertScan,
        AlertToast,
        Apply,
        CommercialAuto,
        ConsumerCockpit,
        CreateIssue,
        /// <summary>
        /// DIY (17) and Diy (23), like ESupport (25) and Esupport (27), MANUAL (31) and Manual
        /// (32), and TECHDIRECT (47) beside TechDirect (5), are distinct values.
        /// </summary>
        DIY,
        Default,
        DeployedSystemFlow,
        DeployedSystemScan,
        DiagnosticAndAdvancedDDUIScan,
        DiagnosticManager,
        Diy,
        DriversDownloadUIRefresh,
        ESupport,
        ESupportTriggeredFromUI,
        Esupport,
        FromUI,
        LauncherUser,
        LiveConnect,
        MANUAL,
        Manual,
        OnDemand,
        PCDRSchedulerScan,
        PcDrProactiveScan,
        QuickTest,
        RegUI,
        RemoteAssist,
        RunAllDiags,
        RunAllFlow,
        Schedule,
        ScheduleScanOnHiddenMode,
        ScheduleScanOnroot,
        ScheduleTriggeredFromUI,
        SoftwareUI,
        StriderFlow,
        TECHDIRECT,
        TechDirectCommandContext,
        TechDirectScan,
        Unknown,
        User,
        UserRequestPortal,
        UserTriggeredFromUI,
        WEBPortal      
    }

    /// <summary>
    /// ExistingAccount is 0 and NewAccount 1, so an unset value means ExistingAccount.
    /// </summary>
    public enum MyAccountEnum
    {
        ExistingAccount,
        NewAccount        
    }

    /// <summary>
    /// Implicit values follow declaration order, with TORRITIX at 0.
    /// </summary>
    public enum ManufacturerCode
    {
        TORRITIX,
        HPQ,
        LEN,
        PAN,
        ASU,
        ACE,
        /// <summary>
        /// MRS, the last of seven members, is 6.
        /// </summary>
        MRS
    }

    /// <summary>
    /// Active is 0 and so the default mode; Interactive is 2.
    /// </summary>
    public enum RemoteCommandExecutionModeEnum
    {
        Active,
        Passive,
        Interactive
    }

    /// <summary>
    /// Numbering starts at 1, so the default value 0 names no member and Enum.IsDefined returns
    /// false for it; FAILED (8), Fail (9) and failed (15) are separate codes.
    /// </summary>
    public enum RemoteCommandWorkflowExecutionStatusEnum
    {
        Success = 1,
        Failure = 2,
        Aborted = 3,
        Disabled = 4,
        UIBusy = 5,
        ScanCompleted = 6,
        InProgress = 7,
        FAILED = 8,
        Fail = 9,
        SUCCESSFUL = 10,
        Skip = 11,
        cancelled = 12,
        completed = 13,
        error = 14,
        failed = 15
    }

    /// <summary>
    /// Also starts at 1 with no 0 member, but its numbers differ from the workflow status enum:
    /// Aborted is 2 here and 3 there, so casting between the two by integer changes the meaning.
    /// </summary>
    public enum ScanErrorTypes
    {
        Failure = 1,
        Aborted = 2,
        Disabled = 3,
        UiBusy = 4,
        CountryNotSupported = 5,
        FailedToLaunchSRE = 6,
        FailureInstallOrRunningPcDr = 7,
        FlowLauncherEngineScanError = 8,
        GenericException = 9,
        ProcessFailure = 10,
        ProcessingErrors = 11,
        ScanDirectoryNotFoundInRegistry = 12,
        SystemError = 13,
        TDScanFailureErrorType = 14,
        TERMINATE_JOB_FAILED = 15,
        UnExpectedException = 16,
        Unexpected = 17
    }

    /// <summary>
    /// CleanFiles is 0 and the default.
    /// </summary>
    public enum SoftwareScanType
    {
        CleanFiles,
        OptimizeNetwork,
        TunePerformance
    }

   /// <summary>
   /// Codes run 1 to 17, then jump to 25 through 44; an integer from 18 to 24, or 0, casts without
   /// error but names no member, and ToString then gives only the digits.
   /// </summary>
   public enum RemoteCommandExecutionStatus
    {
        ActiveTroubleshootSessionAlreadyRunning = 1,
        ActiveTroubleshootSessionNotRunning = 2,
        ActiveRemoteCommandQueryInProgress = 3,
        ActiveRemoteCommandNotFound = 4,
        ActiveRemoteCommandExecutionInProgress = 5,
        ActiveRemoteCommandExecutionCompletedSuccessfully = 6,
        ActiveRemoteCommandExecutionCompletedWithErrors = 7,
        SystemBusy = 8,
        PassiveMaintenanceSessionInProgress = 9,
        PassiveMaintenanceSessionCompleted = 10,
        PassiveMaintenanceSessionAlreadyRunning = 11,
        CriticalAlertExists = 12,
        FeatureNotEnabled = 13,
        ActiveTroubleshootCheckForUpdatesInProgress = 14,
        ActiveDriverInstallationRestartRequired = 15,
        ActiveDriverInstallationRequiresAcPower = 16,
        ActiveDriverInstallationCompletedWithErrors = 17,
        UnknownError = 25,
        AlertFoundDuringPassiveMaintenance = 26,
        AtleastOneCommandFailed = 27,
        ClientSleepInterrupted = 28,
        CommandFound = 29,
        CommandsExecutedSuccessfully = 30,
        CommandsExecutedSuccessfullyWithFailedDriversDueToAcAdapterStatus = 31,
        CommandsExecutedSuccessfullyWithRebootRequiredStatusChange = 32,
        IdleOn = 33,
        NoRemoteCommandsFoundForExecution = 34,
        OpenCriticalAlert = 35,
        PassiveMaintenanceScanFailed = 36,
        PostSessionPollingInProgress = 37,
        ProcessingInProgress = 38,
        RedundantScan = 39,
        SessionAlreadyInProgress = 40,
        Success = 41,
        TechDirectRemoteCommandsExecutionAlreadyinProgress = 42,
        TechDirectRemoteCommandsExecutionIsDisabled = 43,
        WarrantyInvalid = 44
    }

    /// <summary>
    /// XPS is 0 and Precision 9, in declaration order.
    /// </summary>
    public enum SDUModels
    {
        XPS,
        Alienware,
        Vostro,
        Latitude,
        Inspiron,
        G3,
        G5,
        G7,
        OptiPlex,
        Precision
    }

    /// <summary>
    /// Every value is explicit and contiguous, from none at 0 to ttk_sleep_hibernate_issues at 42;
    /// the lowercase names are what ToString returns and what Enum.Parse matches, so parsing
    /// "Battery" fails unless case is ignored.
    /// </summary>
    public enum IndividualScanType
    {
        none = 0,
        battery=1,
        optical=2,
        harddrive=3,
        lid=4,
        microphone=5,
        motherboard=6,
        cpu=7,
        cardreader=8,
        touchscreen=9,
        videocard=10,
        bluetoothport=11,
        floppydrive=12,
        harddrivestress=13,
        memory=14,
        modem=15,
        mouse=16,
        cpustress=17,
        soundcard=18,
        usb=19,
        videocardstress=20,
        camera=21,
        gps=22,
        keyboard=23,
        memorystress=24,
        monitor=25,
        networkcard=26,
        removablestorage=27,
        systemstress=28,
        videocapture=29,
        /// <summary>
        /// Individual scan for network connectivity
        /// </summary>
        ttk_network=30,
        /// <summary>
        /// Individual scan for initiating Performance Workflow
        /// </summary>
        ttk_performance=31,
        /// <summary>
        /// Individual scan for initiating bsod Workflow
        /// </summary>
        ttk_bsod=32,
        /// <summary>
        /// Individual scan for initiating display touch workflow
        /// </summary>
        ttk_display_touch=33,
        /// <summary>
        /// Individual scan for initiating noise workflow
        /// </summary>
        ttk_noise=34,
        /// <summary>
        /// Individual scan for initiating Sound issue Workflow
        /// </summary>
        ttk_sound_issue=35,
        /// <summary>
        /// Individual scan for initiating Optical drive Workflow
        /// </summary>
        ttk_optical_drive=36,
        /// <summary>
        /// Individual scan for initiating USB drive Workflow
        /// </summary>
        ttk_usb_drive=37,
        /// <summary>
        /// Individual scan for initiating Mouse Touchpad Workflow
        /// </summary>
        ttk_mouse_touchpad=38,
        /// <summary>
        /// Individual scan for initiating Keyboard Workflow
        /// </summary>
        ttk_keyboard=39,
        /// <summary>
        /// Individual scan for initiating Battery Power Workflow
        /// </summary>
        ttk_battery_power=40,
        /// <summary>
        /// Individual scan for initiating Webcam Workflow
        /// </summary>
        ttk_webcam=41,
        /// <summary>
        /// Individual scan for initiating Sleep Hibernate Issues Workflow
        /// </summary>
        ttk_sleep_hibernate_issues=42
    }

    /// <summary>
    /// DEFAULTSCAN is 0 and ONDEMAND 5.
    /// </summary>
    public enum HardwareHistoryScanType
    {
        DEFAULTSCAN,
        FULLSCAN,
        OPENCASE,
        MULTIDEVICE,
        NONMULTIDEVICE,
        ONDEMAND
    }

    /// <summary>
    /// Only 12, 15 and 18 are named, each 3 apart; the default 0 names no member, and a cast from
    /// 16 gives an unnamed value that still compares between Recommended and Maximum.
    /// </summary>
    public enum SnapshotValues
    {
        Minimum = 12,
        Recommended = 15,
        Maximum = 18
    }
    #endregion
}
