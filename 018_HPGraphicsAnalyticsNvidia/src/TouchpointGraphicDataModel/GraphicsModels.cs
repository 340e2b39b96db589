using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel
{
    /// <summary>
    /// What every graphics record tells of its card.
    /// </summary>
    public abstract class GraphicsBaseModel
    {
        /// <summary>PCI vendor id in hex, e.g. "10DE".</summary>
        public string ManufacturerId { get; set; }

        public string GraphicsName { get; set; }

        public string CardName { get; set; }

        /// <summary>The card's serial number or UUID.</summary>
        public string GraphicsCardSN { get; set; }

        /// <summary>PCI bus number.</summary>
        public int? BusId { get; set; }
    }

    /// <summary>
    /// The card's specification. Clocks in MHz, memory in MB, bandwidth in GB/s.
    /// </summary>
    public class GraphicsCardModel : GraphicsBaseModel
    {
        public string DeviceId { get; set; }
        public string SubsystemId { get; set; }
        public string ChipName { get; set; }
        public string Manufacturer { get; set; }
        public string BusInterface { get; set; }
        public string CUDACapability { get; set; }
        public int? MaxTemperature { get; set; }
        public int? TemperatureSlowdown { get; set; }
        public int? TemperatureShutdown { get; set; }
        public double? PCIeGeneration { get; set; }
        public double? PCITransferRate { get; set; }
        public int? PCILanes { get; set; }
        public double? PixelFillRate { get; set; }
        public double? TextureFillRate { get; set; }
        public string GPUType { get; set; }
        public bool? MultiGPUSupport { get; set; }
        public double? GPUClockMax { get; set; }
        public double? GPUBoostClock { get; set; }
        public double? MemoryClockMax { get; set; }
        public double? MemoryBoostClock { get; set; }
        public long? MemorySize { get; set; }
        public long? MemorySharedSize { get; set; }
        public string MemoryType { get; set; }
        public double? MemoryBandwidth { get; set; }
        public int? MemoryBusWidth { get; set; }
        public int? Cores { get; set; }
        public int? Shaders { get; set; }
    }

    /// <summary>
    /// The driver and display settings of the card.
    /// </summary>
    public class GraphicsSettingsModel : GraphicsBaseModel
    {
        public string DriverVersion { get; set; }
        public DateTime? DriverReleaseDate { get; set; }
        public string BIOSVersion { get; set; }
        public bool? NvidiaSLI { get; set; }
        public bool? AMDCrossfire { get; set; }
        public string ECCStatus { get; set; }
        public long? ECCSingleBitErrors { get; set; }
        public long? ECCDoubleBitErrors { get; set; }
        public string Status { get; set; }
        public string CurrentResolution { get; set; }
        public int? CurrentRefreshRate { get; set; }
        public int? ConfigError { get; set; }
        public bool? UserConfig { get; set; }
    }

    /// <summary>
    /// One live sample of the card. Clocks in MHz, utilisations in percent, memory in MB.
    /// </summary>
    public class GraphicsMonitorModel : GraphicsBaseModel
    {
        public double? GPUClock { get; set; }
        public int? GPUUtilization { get; set; }
        public int? VideoEngineUtilization { get; set; }
        public double? MemoryClock { get; set; }
        public long? MemoryUsed { get; set; }
        public int? MemoryControllerUtilization { get; set; }
        public double? MemoryBandwidth { get; set; }
        public int? DecoderUtilization { get; set; }
        public int? EncoderUtilization { get; set; }
        /// <summary>Bit mask of the reasons the clocks are held down.</summary>
        public ulong? PerformanceCappedReason { get; set; }
    }

    /// <summary>
    /// The card's temperature in °C.
    /// </summary>
    public class GraphicsTemperaturesModel : GraphicsBaseModel
    {
        public int? GPUTemperatures { get; set; }
    }
}
