/*
 * Gathers per-GPU Nvidia data for four reports (card specs, settings, live monitor values and
 * temperatures) by combining two native sources, an NVAPI wrapper and an NVML wrapper, and
 * implements the collection hooks of GraphicsAnalytics. The constructor creates both wrappers.
 * When both report the same GPU count, it reorders the static NVML handle array so that index i
 * there names the same physical GPU as index i in the static NVAPI handle array. Every collector
 * relies on that pairing: it loops over NVAPIWrapper.NumberOfGpus, takes the handles at the same
 * index from both arrays and fills one model per GPU. A GPU whose collection throws leaves a null
 * slot in the returned array rather than stopping the other GPUs.
 */
using System;
using IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel;
using HPGraphicsAnalytics.Nvidia.NVML;
using HPGraphicsAnalytics.Nvidia.NVAPI;
using HPGraphicsAnalytics.Utils;
using log4net;

namespace HPGraphicsAnalytics.Nvidia
{
    public class Nvidia : GraphicsAnalytics
    {
        /// <summary>
        /// Static logger shared by all instances and tagged with this type.
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof(Nvidia));

        /// <summary>
        /// Instance wrappers that run the actual queries. The handle arrays and the GPU count are
        /// read through static members of the wrapper types instead, so that state is shared beyond
        /// this instance. Both fields stay null if NVML wrapper creation throws, and nvapiWrapper
        /// alone stays null if only its own creation throws.
        /// </summary>
        private NVMLWrapper nvmlWrapper;
        private NVAPIWrapper nvapiWrapper;

        public Nvidia()
        {
            LOG.Debug("Instantiating NVML and NVAPI wrappers.");
            // A failure creating either wrapper is logged and ends construction early. Handle
            // linking then never runs, and the object keeps only whichever wrapper was assigned
            // before the exception.
            try
            {
                nvmlWrapper  = new NVMLWrapper();
                nvapiWrapper = new NVAPIWrapper();
            }
            catch (Exception e)
            {
                LOG.Warn("Failed to create Nvidia data sources.");
                LOG.Debug(e.Message);
                return;
            }

            // Linking pairs handles index by index, so it runs only when both libraries see the
            // same number of GPUs. On a mismatch the arrays keep their own order, while the
            // collectors still pair them by position.
            if (NVAPIWrapper.NumberOfGpus == NVMLWrapper.NVMLHandles.Length)
            {
                LinkHandles();

                LOG.Debug(string.Format("Found [{0}] Nvidia graphics card in the system.", NVAPIWrapper.NumberOfGpus));
            }
            else
            {
                LOG.Warn("Number of GPUs do not match");
            }
        }

        #region protected members

        /// <summary>
        /// Aligns the static NVML handle array with the NVAPI order by comparing, at each index,
        /// the NVAPI bus id with the value nvmlDeviceGetPciInfo returns for the NVML handle. On a
        /// mismatch it scans NVML handles from i onward for an equal value and swaps it into slot
        /// i, so earlier slots are never disturbed. Example: NVAPI [2,1] and NVML [1,2]. At i=0, 2
        /// differs from 1, the scan finds 2 at j=1 and swaps, giving NVML [2,1]. At i=1 both values
        /// are 1. If no match exists, slot i is left unchanged.
        /// </summary>
        private void LinkHandles()
        {
            for (int i = 0; i < NVAPIWrapper.NumberOfGpus; i++)
            {
                int apiPciInfo = nvapiWrapper.NvAPI_GPU_GetBusId(NVAPIWrapper.NVAPIHandles[i]);

                int mlPciInfo = nvmlWrapper.nvmlDeviceGetPciInfo(NVMLWrapper.NVMLHandles[i]);

                if (apiPciInfo != mlPciInfo)
                {
                    for (int j = i; j < NVAPIWrapper.NumberOfGpus; j++)
                    {
                        int mlPciInfoTmp = nvmlWrapper.nvmlDeviceGetPciInfo(NVMLWrapper.NVMLHandles[j]);

                        if (apiPciInfo == mlPciInfoTmp)
                        {
                            // The swap writes into the shared static array, so the new order
                            // persists for every later read of NVMLHandles.
                            nvmlDevice_t handle = NVMLWrapper.NVMLHandles[i];
                            NVMLWrapper.NVMLHandles[i] = NVMLWrapper.NVMLHandles[j];
                            NVMLWrapper.NVMLHandles[j] = handle;

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one GraphicsCardModel per GPU in three stages: mandatory identity fields, then
        /// NVAPI details, then NVML details. Only the first stage lets exceptions escape, so a card
        /// is dropped only when an identity query fails. Failures in the later stages leave
        /// partially filled models that are still stored.
        /// </summary>
        protected override GraphicsBaseModel[] CollectGraphicsCard()
        {
            GraphicsBaseModel[] graphics = new GraphicsBaseModel[NVAPIWrapper.NumberOfGpus];

            LOG.Debug("Collecting Nvidia graphics card data for GraphicsCard provider.");
            for (int i = 0; i < NVAPIWrapper.NumberOfGpus; i++)
            {
                GraphicsCardModel graphicsCard = new GraphicsCardModel();

                NvPhysicalGpuHandle nvapiGpuHandle  = NVAPIWrapper.NVAPIHandles[i];
                nvmlDevice_t nvmlDeviceHandle       = NVMLWrapper.NVMLHandles[i];

                try
                {
                    /* Set mandatory fields */
                    GetCardDataMandatoryFields(graphicsCard, nvmlDeviceHandle, nvapiGpuHandle);

                    /* Collect data using NvApi wrapper for the given device */
                    GetCardDataFromNvapi(graphicsCard, nvapiGpuHandle);

                    /* Collect data using Nvml wrapper for the given device */
                    GetCardDataFromNvml(graphicsCard, nvmlDeviceHandle);
                    
                    // Assigned only after all three stages return, so an escaped exception leaves
                    // graphics[i] null.
                    graphics[i] = graphicsCard;
                }
                catch (Exception e)
                {
                    LOG.Warn("An error occurred while collecting Nvidia GraphicsCard data for the current device. Skipping");
                    LOG.Debug(e.Message);
                }
            }

            LOG.Debug("GraphicsCard collection for Nvidia finished.");
            // Reports the array length, which also counts the null slots of skipped GPUs.
            LOG.Debug(string.Format("Collected data for [{0}] Nvidia graphics card.", graphics.Length));
            return graphics;
        }

        /// <summary>
        /// Sets the fields that identify the card, mixing NVML (the UUID used as serial) and NVAPI
        /// (bus id, PCI device and subsystem ids, names and bus type). Any failure is logged and
        /// rethrown, so CollectGraphicsCard skips the whole card instead of storing one without
        /// identity.
        /// </summary>
        private void GetCardDataMandatoryFields(GraphicsCardModel graphicsCard, nvmlDevice_t nvmlDeviceHandle, NvPhysicalGpuHandle nvapiGpuHandle)
        {
            try
            {
                graphicsCard.ManufacturerId = "10DE";                                                                            // Nvidia PCI identifier
                graphicsCard.GraphicsName   = "Nvidia";
                graphicsCard.GraphicsCardSN = nvmlWrapper.nvmlDeviceGetUUID(nvmlDeviceHandle);
                graphicsCard.BusId          = nvapiWrapper.NvAPI_GPU_GetBusId(nvapiGpuHandle);
                graphicsCard.DeviceId       = nvapiWrapper.NvAPI_GPU_GetPCIIdentifiers(nvapiGpuHandle, PCIInfoField.DeviceId);
                graphicsCard.SubsystemId    = nvapiWrapper.NvAPI_GPU_GetPCIIdentifiers(nvapiGpuHandle, PCIInfoField.SubSystemId);
                graphicsCard.CardName       = nvapiWrapper.NvAPI_GPU_GetFullName(nvapiGpuHandle);
                graphicsCard.ChipName       = nvapiWrapper.NvAPI_GPU_GetShortName(nvapiGpuHandle);
                graphicsCard.Manufacturer   = "Nvidia";
                graphicsCard.BusInterface   = nvapiWrapper.NvAPI_GPU_GetBusType(nvapiGpuHandle);
            }
            catch(Exception e)
            {
                LOG.Info("Cannot collect card data : " + e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Adds CUDA capability and three temperature thresholds (GPU max, slowdown and shutdown).
        /// Exceptions are swallowed: assignments made before the failing call stay set, the rest
        /// keep their defaults, and the card is still returned.
        /// </summary>
        private void GetCardDataFromNvml(GraphicsCardModel graphicsCard, nvmlDevice_t nvmlDeviceHandle)
        {
            try
            {
                graphicsCard.CUDACapability             = nvmlWrapper.nvmlDeviceGetCudaComputeCapability(nvmlDeviceHandle);
            
                graphicsCard.MaxTemperature             = nvmlWrapper.nvmlDeviceGetTemperatureThreshold(nvmlDeviceHandle, nvmlTemperatureThresholds_t.NVML_TEMPERATURE_THRESHOLD_GPU_MAX);
                graphicsCard.TemperatureSlowdown        = nvmlWrapper.nvmlDeviceGetTemperatureThreshold(nvmlDeviceHandle, nvmlTemperatureThresholds_t.NVML_TEMPERATURE_THRESHOLD_SLOWDOWN);
                graphicsCard.TemperatureShutdown        = nvmlWrapper.nvmlDeviceGetTemperatureThreshold(nvmlDeviceHandle, nvmlTemperatureThresholds_t.NVML_TEMPERATURE_THRESHOLD_SHUTDOWN);
            }
            catch (Exception e)
            {
                LOG.Info("Exception collecting data using Nvml wrapper. Continue");
                LOG.Info(e.Message);
            }
        }

        /// <summary>
        /// Fills PCIe, fill-rate, GPU type, clock, memory and core/shader fields from NVAPI. It
        /// handles failures the same way as the NVML stage, so the order of assignments decides
        /// which fields survive a failure partway through.
        /// </summary>
        private void GetCardDataFromNvapi(GraphicsCardModel graphicsCard, NvPhysicalGpuHandle nvapiGpuHandle)
        {
            try
            {
                graphicsCard.PCIeGeneration             = nvapiWrapper.NvAPI_GPU_GetPCIEInfo<double?>(nvapiGpuHandle, PCIeInfoField.Generation);
                graphicsCard.PCITransferRate            = nvapiWrapper.NvAPI_GPU_GetPCIEInfo<double?>(nvapiGpuHandle, PCIeInfoField.TransferRate);
                graphicsCard.PCILanes                   = nvapiWrapper.NvAPI_GPU_GetPCIEInfo<int?>(nvapiGpuHandle, PCIeInfoField.LanesNumber);

                graphicsCard.PixelFillRate              = nvapiWrapper.GetPixelFillRateMax(nvapiGpuHandle);
                graphicsCard.TextureFillRate            = nvapiWrapper.GetTextureFillRateMax(nvapiGpuHandle);

                graphicsCard.GPUType                    = nvapiWrapper.NvAPI_GPU_GetGPUType(nvapiGpuHandle);
                // Takes no GPU handle, so every card in one run receives the value from the same
                // call.
                graphicsCard.MultiGPUSupport            = nvapiWrapper.GetMultiGPUSupport();

                // Base and boost graphics clocks come from the same call, selected by clock type.
                graphicsCard.GPUClockMax                = nvapiWrapper.NvAPI_GPU_GetAllClockFrequencies<double>(nvapiGpuHandle, NvClockType.BaseClock, NvClockDomain.Graphics);
                graphicsCard.GPUBoostClock              = nvapiWrapper.NvAPI_GPU_GetAllClockFrequencies<double>(nvapiGpuHandle, NvClockType.BoostClock, NvClockDomain.Graphics);
                
                // Both memory clock values request BaseClock; they differ only in the boolean flag
                // and in the nullable result type.
                graphicsCard.MemoryClockMax             = nvapiWrapper.GetMemoryClock<double>(nvapiGpuHandle, false, NvClockType.BaseClock);
                graphicsCard.MemoryBoostClock           = nvapiWrapper.GetMemoryClock<double?>(nvapiGpuHandle, true, NvClockType.BaseClock);
                graphicsCard.MemorySize                 = nvapiWrapper.NvAPI_GPU_GetMemoryInfo(nvapiGpuHandle, MemoryInfoField.DedicatedVideoMemory);
                graphicsCard.MemorySharedSize           = nvapiWrapper.NvAPI_GPU_GetSharedMemorySize(nvapiGpuHandle);
                graphicsCard.MemoryType                 = nvapiWrapper.NvAPI_GPU_GetRamType(nvapiGpuHandle);
                graphicsCard.MemoryBandwidth            = nvapiWrapper.GetMemoryBandwidth<double?>(nvapiGpuHandle, false);
                graphicsCard.MemoryBusWidth             = nvapiWrapper.NvAPI_GPU_GetRamBusWidth(nvapiGpuHandle);

                graphicsCard.Cores                      = nvapiWrapper.NvAPI_GPU_GetGpuCoreCount(nvapiGpuHandle);
                graphicsCard.Shaders                    = nvapiWrapper.NvAPI_GPU_GetGpuShaderCount(nvapiGpuHandle);
            }
            catch (Exception e)
            {
                LOG.Info("Exception collecting data using NvApi wrapper. Continue");
                LOG.Info(e.Message);
            }
        }

        /// <summary>
        /// Builds one GraphicsSettingsModel per GPU with driver, BIOS, SLI, ECC and display state.
        /// The whole entry sits inside one try, so any failing query, including the identity ones,
        /// leaves that GPU's slot null.
        /// </summary>
        protected override GraphicsBaseModel[] CollectGraphicsSettings()
        {
            GraphicsBaseModel[] graphics = new GraphicsBaseModel[NVAPIWrapper.NumberOfGpus];

            LOG.Debug("Collecting Nvidia graphics card data for GraphicsSettings provider.");
            for (int i = 0; i < NVAPIWrapper.NumberOfGpus; i++)
            {
                try
                {
                    GraphicsSettingsModel graphicsSettings = new GraphicsSettingsModel();

                    NvPhysicalGpuHandle nvapiGpuHandle = NVAPIWrapper.NVAPIHandles[i];
                    nvmlDevice_t nvmlDeviceHandle = NVMLWrapper.NVMLHandles[i];

                    graphicsSettings.ManufacturerId = "10DE";
                    graphicsSettings.GraphicsName = "Nvidia";
                    graphicsSettings.CardName = nvapiWrapper.NvAPI_GPU_GetFullName(nvapiGpuHandle);
                    graphicsSettings.GraphicsCardSN = nvmlWrapper.nvmlDeviceGetUUID(nvmlDeviceHandle);
                    graphicsSettings.BusId = nvapiWrapper.NvAPI_GPU_GetBusId(nvapiGpuHandle);

                    graphicsSettings.DriverVersion = nvapiWrapper.NvAPI_SYS_GetDriverAndBranchVersion();
                    // The driver date is read from the Windows registry video entries, looked up
                    // by the key name, the vendor id string and this GPU's PCI device id.
                    graphicsSettings.DriverReleaseDate  = WinRegistry.GetRegistryVideoInfo<DateTime?>("DriverDate", "10DE", nvapiWrapper.NvAPI_GPU_GetPCIIdentifiers(nvapiGpuHandle, PCIInfoField.DeviceId));

                    graphicsSettings.BIOSVersion        = nvapiWrapper.NvAPI_GPU_GetVbiosVersionString(nvapiGpuHandle);

                    // NvidiaSLI comes from a call that takes no GPU handle, and AMDCrossfire is
                    // fixed to false for this vendor.
                    graphicsSettings.NvidiaSLI          = nvapiWrapper.NvAPI_D3D11_MultiGPU_GetCaps();
                    graphicsSettings.AMDCrossfire       = false;

                    graphicsSettings.ECCStatus          = nvapiWrapper.NvAPI_GPU_GetECCStatusInfo(nvapiGpuHandle);
                    graphicsSettings.ECCSingleBitErrors = nvapiWrapper.GetECCSingleBitErrors(nvapiGpuHandle);
                    graphicsSettings.ECCDoubleBitErrors = nvapiWrapper.GetECCDoubleBitErrors(nvapiGpuHandle);
                    // Each WMI lookup identifies the adapter by full name plus PCI device id, and
                    // each of these lines queries NVAPI again for both values.
                    graphicsSettings.Status             = WMI.GetGPUStatus(nvapiWrapper.NvAPI_GPU_GetFullName(nvapiGpuHandle), nvapiWrapper.NvAPI_GPU_GetPCIIdentifiers(nvapiGpuHandle, PCIInfoField.DeviceId));
                    graphicsSettings.CurrentResolution  = WMI.GetCurrentResolution(nvapiWrapper.NvAPI_GPU_GetFullName(nvapiGpuHandle), nvapiWrapper.NvAPI_GPU_GetPCIIdentifiers(nvapiGpuHandle, PCIInfoField.DeviceId));
                    graphicsSettings.CurrentRefreshRate = WMI.GetCurrentRefreshRate(nvapiWrapper.NvAPI_GPU_GetFullName(nvapiGpuHandle), nvapiWrapper.NvAPI_GPU_GetPCIIdentifiers(nvapiGpuHandle, PCIInfoField.DeviceId));
                    graphicsSettings.ConfigError        = WMI.GetConfigError(nvapiWrapper.NvAPI_GPU_GetFullName(nvapiGpuHandle), nvapiWrapper.NvAPI_GPU_GetPCIIdentifiers(nvapiGpuHandle, PCIInfoField.DeviceId));
                    graphicsSettings.UserConfig         = WMI.GetUserConfig(nvapiWrapper.NvAPI_GPU_GetFullName(nvapiGpuHandle), nvapiWrapper.NvAPI_GPU_GetPCIIdentifiers(nvapiGpuHandle, PCIInfoField.DeviceId));

                    graphics[i] = graphicsSettings;
                }
                catch (Exception e)
                {
                    LOG.Warn("An error occurred while collecting Nvidia GraphicsSettings data for the current device.");
                    LOG.Debug(e.Message);
                }
            }

            LOG.Debug("GraphicsSettings collection for Nvidia finished.");
            LOG.Debug(string.Format("Collected data for [{0}] Nvidia graphics card.", graphics.Length));
            return graphics;
        }

        /// <summary>
        /// Builds one GraphicsMonitorModel per GPU with current readings: clocks, utilization of
        /// the GPU, video engine, memory controller, decoder and encoder, memory use and bandwidth,
        /// and throttle reasons. Any failure leaves that GPU's slot null.
        /// </summary>
        protected override GraphicsBaseModel[] CollectGraphicsMonitor()
        {
            GraphicsBaseModel[] graphics = new GraphicsBaseModel[NVAPIWrapper.NumberOfGpus];

            LOG.Debug("GraphicsMonitor collection for Nvidia started.");
            for (int i = 0; i < NVAPIWrapper.NumberOfGpus; i++)
            {
                try
                {
                    GraphicsMonitorModel monitor = new GraphicsMonitorModel();

                    NvPhysicalGpuHandle nvapiGpuHandle  = NVAPIWrapper.NVAPIHandles[i];
                    nvmlDevice_t nvmlDeviceHandle       = NVMLWrapper.NVMLHandles[i];

                    monitor.ManufacturerId  = "10DE";
                    monitor.GraphicsName    = "Nvidia";
                    monitor.CardName        = nvapiWrapper.NvAPI_GPU_GetFullName(nvapiGpuHandle);
                    monitor.GraphicsCardSN  = nvmlWrapper.nvmlDeviceGetUUID(nvmlDeviceHandle);
                    monitor.BusId           = nvapiWrapper.NvAPI_GPU_GetBusId(nvapiGpuHandle);

                    monitor.GPUClock            = nvapiWrapper.NvAPI_GPU_GetAllClockFrequencies<double>(nvapiGpuHandle, NvClockType.CurrentClock, NvClockDomain.Graphics);
                    monitor.GPUUtilization      = nvmlWrapper.nvmlDeviceGetUtilizationRates(nvmlDeviceHandle);
                    // Video-engine and memory-controller utilization come from the same dynamic
                    // P-state call, selected by the VID and FB types.
                    monitor.VideoEngineUtilization  = nvapiWrapper.NvAPI_GPU_GetDynamicPstatesInfoExDelegate(nvapiGpuHandle, GpuDynamicPStatesType.VID);

                    // Uses CurrentClock here, where the card report uses BaseClock. The bandwidth
                    // call below passes true, where the card report passes false.
                    monitor.MemoryClock         = nvapiWrapper.GetMemoryClock<double>(nvapiGpuHandle, false, NvClockType.CurrentClock);
                    monitor.MemoryUsed          = nvmlWrapper.GetMemoryUse(nvmlDeviceHandle);
                    monitor.MemoryControllerUtilization = nvapiWrapper.NvAPI_GPU_GetDynamicPstatesInfoExDelegate(nvapiGpuHandle, GpuDynamicPStatesType.FB);
                    monitor.MemoryBandwidth             = nvapiWrapper.GetMemoryBandwidth<double>(nvapiGpuHandle, true);

                    monitor.DecoderUtilization  = nvmlWrapper.nvmlDeviceGetDecoderUtilization(nvmlDeviceHandle);
                    monitor.EncoderUtilization  = nvmlWrapper.nvmlDeviceGetEncoderUtilization(nvmlDeviceHandle);

                    monitor.PerformanceCappedReason     = nvmlWrapper.nvmlDeviceGetCurrentClocksThrottleReasons(nvmlDeviceHandle);

                    graphics[i] = monitor;
                }
                catch (Exception e)
                {
                    LOG.Warn("An error occurred while collecting Nvidia GraphicsMonitor data for the current device.");
                    LOG.Debug(e.Message);
                }
            }

            LOG.Debug("GraphicsMonitor collection for Nvidia finished.");
            LOG.Debug(string.Format("Collected data for [{0}] Nvidia graphics card.", graphics.Length));
            return graphics;
        }

        /// <summary>
        /// Builds one GraphicsTemperaturesModel per GPU with identity fields and the NVML
        /// temperature reading. Unlike the other collectors it sets no BusId and writes no
        /// completion log. A failure leaves that GPU's slot null.
        /// </summary>
        protected override GraphicsBaseModel[] CollectGraphicsTemperatureData()
        {
            GraphicsBaseModel[] graphics = new GraphicsBaseModel[NVAPIWrapper.NumberOfGpus];

            LOG.Debug("Collecting Nvidia graphics card data for GraphicsCard provider.");
            for (int i = 0; i < NVAPIWrapper.NumberOfGpus; i++)
            {
                try
                {
                    GraphicsTemperaturesModel graphicsTemperatures = new GraphicsTemperaturesModel();

                    NvPhysicalGpuHandle nvapiGpuHandle = NVAPIWrapper.NVAPIHandles[i];
                    nvmlDevice_t nvmlDeviceHandle = NVMLWrapper.NVMLHandles[i];

                    graphicsTemperatures.ManufacturerId  = "10DE";
                    graphicsTemperatures.GraphicsName = "Nvidia";
                    graphicsTemperatures.CardName = nvapiWrapper.NvAPI_GPU_GetFullName(nvapiGpuHandle);
                    graphicsTemperatures.GraphicsCardSN = nvmlWrapper.nvmlDeviceGetUUID(nvmlDeviceHandle);

                    // The only measured value in this report, and it comes from NVML alone, so it
                    // depends on the handle pairing set up in the constructor.
                    graphicsTemperatures.GPUTemperatures = nvmlWrapper.nvmlDeviceGetTemperature(nvmlDeviceHandle);

                    graphics[i] = graphicsTemperatures;
                }
                catch (Exception e)
                {
                    LOG.Warn("An error occurred while collecting Nvidia GraphicsTemperature data for the current device.");
                    LOG.Debug(e.Message);
                }
            }

            return graphics;
        }

        #endregion
    }
}
