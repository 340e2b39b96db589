namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// This enum defines the scans type
    /// </summary>
    public enum ScanFactoryType
        {
        /// <summary>
        /// None Scan Type
        /// </summary>
            None,

        /// <summary>
        /// Clean File Factory type
        /// </summary>
            CleanFilesFactory,

        /// <summary>
        /// Tune Performance Factory type
        /// </summary>
            TunePerformanceFactory,

        /// <summary>
        /// Optimize Network Factory type
        /// </summary>
            OptimizeNetworkFactory,

        /// <summary>
        /// Security Factory type
        /// </summary>
            SecurityFactory,

        /// <summary>
        /// DIY Troubleshoot Factory type
        /// </summary>
            DIYTroubleShootFactory,

        /// <summary>
        /// Pcdr Enumeration Factory type
        /// </summary>
            PcDrEnemuration,

        /// <summary>
        /// Run All Scan Factory type
        /// </summary>
            RunAll,

        /// <summary>
        /// Hardware Test Factory type
        /// </summary>
            HardwareTestFactory,

        /// <summary>
        /// Driver And Drivers Factory type
        /// </summary>
            DriverAndDownloadFactory,

        /// <summary>
        /// Initialize Extension Factory type
        /// </summary>
            InitExtensionFactory,

        /// <summary>
        /// Schedule Scan Factory type
        /// </summary>
        ScheduleScan,

        /// <summary>
        /// Tech Direct Clean Files Factory
        /// </summary>
        TechDirectCleanFilesFactory,

        /// <summary>
        /// Tech Direct Tune Performance Factory
        /// </summary>
        TechDirectTunePerformanceFactory,

        /// <summary>
        /// Tech Direct Optmize Network Factory
        /// </summary>
        TechDirectOptimizeNetworkFactory,

        /// <summary>
        /// Tech Direct Anti Virus Command Scan Factory
        /// </summary>
        TechDirectAntiVirusCommandScanFactory,

        /// <summary>
        /// Tech Direct Spyware Command Scan Factory type
        /// </summary>
        TechDirectSpywareCommandScanFactory,

        /// <summary>
        /// Tech Direct Hardware Test Factory type
        /// </summary>
        TechDirectHardwareTestFactory,

        /// <summary>
        /// Tech Direct Driver Scan Factory type
        /// </summary>
        TechDirectDriverScanFactory,

        /// <summary>
        /// Tech Direct Driver Fix Factory type
        /// </summary>
        TechDirectDriverFixFactory,

        TechDirectAntiVirusScanFactory,

        TechDirectSpywareScanFactory,

        NotIntialized
    }
}
