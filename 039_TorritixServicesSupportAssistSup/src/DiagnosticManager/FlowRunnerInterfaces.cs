namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    /// <summary>
    /// The clean-files scan step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface ICleanFilesScanFlow : IFlowRunner
    {
    }

    /// <summary>
    /// The clean-files fix step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface ICleanFilesFixFlow : IFlowRunner
    {
    }

    /// <summary>
    /// The tune-performance scan step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface ITunePerformanceScanFlow : IFlowRunner
    {
    }

    /// <summary>
    /// The tune-performance fix step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface ITunePerformanceFixFlow : IFlowRunner
    {
    }

    /// <summary>
    /// The network-optimisation scan step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface IOptimizeNetworkScanFlow : IFlowRunner
    {
    }

    /// <summary>
    /// The network-optimisation fix step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface IOptimizeNetworkFixFlow : IFlowRunner
    {
    }

    /// <summary>
    /// The security scan step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface ISecurityScanFlow : IFlowRunner
    {
    }

    /// <summary>
    /// The DIY troubleshooter step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface IDIYTroubleShootFlow : IFlowRunner
    {
    }

    /// <summary>
    /// The SRE launch step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface ILaunchSREFlow : IFlowRunner
    {
    }

    /// <summary>
    /// The preparation step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface IPrepStepFlow : IFlowRunner
    {
    }

    /// <summary>
    /// The drivers-and-downloads step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface IDriversAndDownloadFlowRunner : IFlowRunner
    {
    }

    /// <summary>
    /// The PcDr device enumeration step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface IEnumerationFlowRunner : IFlowRunner
    {
    }

    /// <summary>
    /// The forced PcDr enumeration step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface IForceEnumerationFlowRunner : IFlowRunner
    {
    }

    /// <summary>
    /// The hardware test step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface IHardwareTestFlowRunner : IFlowRunner
    {
    }

    /// <summary>
    /// The PcDr pipe connection step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface INamePipeClientFlowRunner : IFlowRunner
    {
    }

    /// <summary>
    /// The PcDr termination step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface ITerminatePcDrFlowRunner : IFlowRunner
    {
    }

    /// <summary>
    /// The system-readiness step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface ISystemReadinessFlowRunner : IFlowRunner
    {
    }

    /// <summary>
    /// The TechDirect driver scan step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface ITechDirectDriverScanFlowRunner : IFlowRunner
    {
    }

    /// <summary>
    /// The TechDirect driver fix step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface ITechDirectDriverFixFlowRunner : IFlowRunner
    {
    }

    /// <summary>
    /// The TechDirect response step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface ITechDirectResponseFlowRunner : IFlowRunner
    {
    }

    /// <summary>
    /// The TechDirect antivirus pre-condition step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface ITechDirectScanAntiVirusPreConditionsMetFlowRunner : IFlowRunner
    {
    }

    /// <summary>
    /// The SRE termination step of a scan chain (resolved by this name from the container).
    /// </summary>
    public interface ITerminateSREFlowRunner : IFlowRunner
    {
    }
}
