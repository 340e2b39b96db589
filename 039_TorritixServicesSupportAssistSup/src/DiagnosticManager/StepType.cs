namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// This enum defines the different Steps that Techagent executes during diag flows
    /// </summary>
    public enum StepType
    {
        /// <summary>
        ///  Stepname NONE
        /// </summary>
        None,

        /// <summary>
        ///  Stepname Launch SRE
        /// </summary>
        LaunchSRE,

        /// <summary>
        /// Steps not finalized/not used.
        /// </summary>
        PrepStep,

        /// <summary>
        ///Steps not finalized/not used
        /// </summary>
        PrepStepStart,

        /// <summary>
        ///Steps not finalized/not used
        /// </summary>
        PrepStepCompleted,

        /// <summary>
        ///  Stepname Clean files scan
        /// </summary>
        CleanFilesScanFlow,

        /// <summary>
        ///  Stepname Clean files scan
        /// </summary>
        CleanFilesScanFlowCompleted,

        /// <summary>
        /// Stepname Clean files fix
        /// </summary>
        CleanFilesFixFlow,

        /// <summary>
        ///  Stepname Clean files fix
        /// </summary>
        CleanFilesFixFlowCompleted,

        /// <summary>
        /// Stepname Tune performance scan
        /// </summary>
        TunePerformanceScanFlow,

        /// <summary>
        /// Stepname Tune performance scan
        /// </summary>
        TunePerformanceScanFlowCompleted,

        /// <summary>
        /// Stepname Tune performance fix
        /// </summary>
        TunePerformanceFixFlow,

        /// <summary>
        /// Stepname Tune performance fix completed
        /// </summary>
        TunePerformanceFixFlowCompleted,

        /// <summary>
        /// Stepname Optimize network scan
        /// </summary>
        OptimizeNetworkScanFlow,

        /// <summary>
        /// Stepname Optimize network scan
        /// </summary>
        OptimizeNetworkScanFlowCompleted,

        /// <summary>
        /// Stepname Optimize network fix
        /// </summary>
        OptimizeNetworkFixFlow,

        /// <summary>
        /// Stepname Optimize network fix completed
        /// </summary>
        OptimizeNetworkFixFlowCompleted,

        /// <summary>
        /// Stepname Scan Cancelled
        /// </summary>
        ScanCancelled,

        /// <summary>
        /// Stepname Clean Files fix completed
        /// </summary>
        CleanFilesFixCompleted,

        /// <summary>
        /// Stepname SRE is running
        /// </summary>
        SREIsRunning,

        /// <summary>
        /// Stepname DIY Troubleshoot
        /// </summary>
        DIYTroubleShootFlow,

        /// <summary>
        /// Stepname DIY Troubleshoot completed
        /// </summary>
        DIYTroubleShootFlowCompleted,

        /// <summary>
        /// Steps not finalized/not used
        /// </summary>
        ScheduleScanRunAll,

        /// <summary>
        /// Stepname UI Scan run all
        /// </summary>
        UIScanRunAll,

        /// <summary>
        /// Stepname Factory Excution Completed
        /// </summary>
        FactoryExecutionCompleted,

        /// <summary>
        /// Stepname Security Scan
        /// </summary>
        SecurityScanFlow,

        /// <summary>
        /// Stepname Security Fix
        /// </summary>
        SecurityFixFlow,

        /// <summary>
        /// Stepname Tech Direct Antivirus Command Scan 
        /// </summary>
        TechDirectAntivirusCommandScanFlow,

        /// <summary>
        /// Stepname Tech Direct Spyware Command Scan 
        /// </summary>
        TechDirectSpywareCommandScanFlow,

        /// <summary>
        /// Stepname SecurityScanCompleted
        /// </summary>
        SecurityScanFlowCompleted,

        /// <summary>
        /// Stepname Master switch Suspend status
        /// </summary>
        MasterSwitchSuspendPage,

        /// <summary>
        /// Stepname LaunchPcDr
        /// </summary>
        LaunchPcDrFlow,

        /// <summary>
        /// Stepname Pcdr Enumeration Flow
        /// </summary>
        PcDrEnumerationFlow,

        /// <summary>
        /// Stepname Name Pipe message Flow
        /// </summary>
        NamePipeMessageFlow,

        /// <summary>
        /// Stepname HardwareTest Flow
        /// </summary>
        HardwareTestFlow,

        /// <summary>
        /// Stepname DriversAndDownloadFactory Flow
        /// </summary>
        DriversAndDownloadScanFlow,

        /// <summary>
        /// Stepname DriversAndDownloadFactory Completed Flow
        /// </summary>
        DriversAndDownloadScanFlowCompleted,

        /// <summary>
        /// Stepname Force Enumeration Flow
        /// </summary>
        ForceEnumerationFlow,

        /// <summary>
        /// Stepname Init extension Flow
        /// </summary>
        InitExtensionFlow,

        /// <summary>
        /// Stepname If session terminated
        /// </summary>
        TerminatePcDr,

        /// <summary>
        /// Stepname SRE ready status
        /// </summary>
        IsSystemReady,

        /// <summary>
        /// Stepname Tech Direct Response Flow
        /// </summary>
        TechDirectResponseFlow,

        /// <summary>
        /// Stepname Tech Direct Anti Virus scan pre conditions check
        /// </summary>
        IsTechDirectScanAntiVirusPreConditionsMet,

        /// <summary>
        /// Stepname UploadActivityFiles
        /// </summary>
        UploadActivityFiles,

        /// <summary>
        /// Stepname TerminateSRE
        /// </summary>
        TerminateSRE,

        /// <summary>
        /// Stepname FileUpload
        /// </summary>
        FileUpload,

        /// <summary>
        /// Stepname LaunchCDM
        /// </summary>
        LaunchCDM,

        /// <summary>
        /// Stepname CDMPreCheck
        /// </summary>
        CDMPreCheck,

        /// <summary>
        /// Stepname PrecheckMessageSyncWithUiFlow
        /// </summary>
        PrecheckMessageSyncWithUiFlow,

        /// <summary>
        /// Stepname CDMPairing
        /// </summary>
        CDMPairing
    }
}
