namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// Names of the scans the agent records in its history; stored and compared as text.
    /// </summary>
    public enum ScanName
    {
        DriverAgent,
        DriverDownloadScheduleScan,
        DriverMode,
        HardwareInformationScheduleScan,
        HardwareMode,
        HealthScan,
        OPTIMIZENETWORK,
        SECURITY,
        SecurityScan,
        SoftwareOptimizationScheduleScan,
        SupportRequest,
        SystemCheckScan,
        SystemPerformance
    }

    /// <summary>
    /// Result states of a do-it-yourself scan (clean files, optimize network, tune performance).
    /// </summary>
    public enum DIYScanStatus
    {
        COMPLETE,
        CompleteWithSuccess
    }
}
