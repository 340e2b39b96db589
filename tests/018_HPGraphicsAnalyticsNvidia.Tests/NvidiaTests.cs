using System;
using System.IO;
using System.Linq;
using Nvidia = HPGraphicsAnalytics.Nvidia.Nvidia;
using IXVEVO.TouchpointAnalyticsClient.Commons.TouchpointGraphicDataModel;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GraphicsAnalyticsTests
{
    /// <summary>
    /// Three cards in the native stand-in, listed by NVML in another order than by NVAPI; the third has no UUID.
    /// WMI and the registry hold the first card's video controller and driver.
    /// </summary>
    public class NvidiaTests
    {
        /// <summary>
        /// Lazy builds the machine once, on first use, and sets the process-wide variables at that
        /// point. Parallel runs are off because those variables are shared.
        /// </summary>
        private static readonly Lazy<Nvidia> Machine = new Lazy<Nvidia>(() =>
        {
            string root = Path.Combine(Path.GetTempPath(), "ta018-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            // NVML indexes 2, 0, 1 pair with bus ids 1, 2, 3, so cards have to be matched by
            // busId, not by list position. Gamma has no uuid.
            File.WriteAllText(Path.Combine(root, "gpus.txt"), string.Join("\n",
                "system;driver=53141;branch=r530_00;multiGpus=1",
                "nvmlIndex=2;busId=1;deviceId=1C8D;subSystemId=86D3103C;name=GPU Alpha;shortName=GA1;uuid=GPU-aaaa;busType=3;gpuType=2;" +
                    "pcieGen=3;pcieRate=8000;pcieLanes=16;pixelFill=48000;textureFill=96000;clock.1.0=1350000;clock.2.0=1700000;clock.0.0=900000;" +
                    "clock.1.4=3500000;clock.2.4=7000000;clock.0.4=5000000;dedicatedKB=4194304;availableKB=4000000;systemKB=0;sharedKB=8388608;" +
                    "ramType=8;ramBusWidth=128;cores=768;shaders=768;vbios=86.07.50.00.AA;eccSupported=0;eccEnabled=0;eccSingle=0;eccDouble=0;" +
                    "util.1=12;util.2=34;cudaMajor=6;cudaMinor=1;temperature=55;threshold.0=102;threshold.1=99;threshold.3=92;utilGpu=45;" +
                    "utilMemory=20;memTotal=4294967296;memFree=3221225472;memUsed=1073741824;encoder=5;decoder=7;throttle=4",
                "nvmlIndex=0;busId=2;deviceId=1F95;subSystemId=12AB103C;name=GPU Beta;shortName=GB2;uuid=GPU-bbbb;busType=3;gpuType=2;temperature=61;utilGpu=3;utilMemory=1",
                "nvmlIndex=1;busId=3;deviceId=2191;subSystemId=34CD103C;name=GPU Gamma;shortName=GG3;busType=3;gpuType=2;temperature=40"));
            File.WriteAllText(Path.Combine(root, "wmi.xml"),
                "<repository><namespace name=\"root\\CIMV2\"><class name=\"Win32_VideoController\"><instance>" +
                "<property name=\"Name\" type=\"string\">GPU Alpha</property>" +
                "<property name=\"PNPDeviceID\" type=\"string\">PCI\\VEN_10DE&amp;DEV_1C8D&amp;SUBSYS_86D3103C\\4&amp;1</property>" +
                "<property name=\"Status\" type=\"string\">OK</property>" +
                "<property name=\"CurrentHorizontalResolution\" type=\"uint32\">1920</property>" +
                "<property name=\"CurrentVerticalResolution\" type=\"uint32\">1080</property>" +
                "<property name=\"CurrentRefreshRate\" type=\"uint32\">60</property>" +
                "<property name=\"ConfigManagerErrorCode\" type=\"uint32\">0</property>" +
                "<property name=\"ConfigManagerUserConfig\" type=\"boolean\">false</property>" +
                "</instance></class></namespace></repository>");
            Environment.SetEnvironmentVariable("NVIDIA_STANDIN_GPUS", Path.Combine(root, "gpus.txt"));
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", Path.Combine(root, "wmi.xml"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
            using (var driver = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}\0001"))
            {
                // This repeats the first card's ids from the WMI PNPDeviceID, in lower case.
                driver.SetValue("MatchingDeviceId", "pci\\ven_10de&dev_1c8d&subsys_86d3103c");
                driver.SetValue("DriverDate", "3-14-2023");
            }
            return new Nvidia();
        });

        /// <summary>
        /// Single throws if a uuid is missing or repeated.
        /// </summary>
        private static T Card<T>(GraphicsBaseModel[] models, string uuid) where T : GraphicsBaseModel =>
            models.Cast<T>().Single(m => m.GraphicsCardSN == uuid);

        [Fact]
        public void CardsArePairedByBusIdAndACardWithoutItsIdentityIsLeftOut()
        {
            GraphicsBaseModel[] cards = Machine.Value.GetGraphicsCard();

            // Three cards are listed, but only the two with a uuid come back.
            Assert.Equal(2, cards.Length);
            var alpha = Card<GraphicsCardModel>(cards, "GPU-aaaa");
            Assert.Equal(1, alpha.BusId);
            Assert.Equal("GPU Alpha", alpha.CardName);
            Assert.Equal("1C8D", alpha.DeviceId);
            Assert.Equal("86D3103C", alpha.SubsystemId);
            Assert.Equal("PCIe", alpha.BusInterface);
            Assert.Equal("6.1", alpha.CUDACapability);
            // Threshold 3 (92) is the maximum, threshold 1 (99) the slowdown and threshold 0 (102)
            // the shutdown.
            Assert.Equal(92, alpha.MaxTemperature);
            Assert.Equal(99, alpha.TemperatureSlowdown);
            Assert.Equal(102, alpha.TemperatureShutdown);
            // Clocks are given in kHz, so 1350000 becomes 1350.
            Assert.Equal(1350, alpha.GPUClockMax);
            Assert.Equal(1700, alpha.GPUBoostClock);
            Assert.Equal(3500, alpha.MemoryClockMax);
            Assert.Equal(7000, alpha.MemoryBoostClock);
            // 4194304 KB / 1024 = 4096 MB.
            Assert.Equal(4096, alpha.MemorySize);
            // 7000 boost memory clock × 128-bit bus / 8 = 112000, reported as 112.
            Assert.Equal(112, alpha.MemoryBandwidth);
            Assert.Equal("GDDR5", alpha.MemoryType);
            Assert.Equal(2, Card<GraphicsCardModel>(cards, "GPU-bbbb").BusId);
        }

        [Fact]
        public void SettingsJoinTheDriverTheRegistryAndTheVideoController()
        {
            var alpha = Card<GraphicsSettingsModel>(Machine.Value.GetGraphicsSettings(), "GPU-aaaa");

            // driver=53141 with branch r530_00 gives "531.41 (r530_00)".
            Assert.Equal("531.41 (r530_00)", alpha.DriverVersion);
            // The registry date "3-14-2023" is read as month-day-year.
            Assert.Equal(new DateTime(2023, 3, 14), alpha.DriverReleaseDate);
            Assert.Equal("86.07.50.00.AA", alpha.BIOSVersion);
            Assert.Equal(false, alpha.NvidiaSLI);
            Assert.Equal("NotSupported", alpha.ECCStatus);
            Assert.Equal("OK", alpha.Status);
            Assert.Equal("1920x1080", alpha.CurrentResolution);
            Assert.Equal(60, alpha.CurrentRefreshRate);
        }

        [Fact]
        public void AMonitorSampleReadsTheLiveValuesOfEachCard()
        {
            var alpha = Card<GraphicsMonitorModel>(Machine.Value.GetGraphicsMonitor(), "GPU-aaaa");

            // clock.0.0=900000 gives 900 and clock.0.4=5000000 gives 5000.
            Assert.Equal(900, alpha.GPUClock);
            Assert.Equal(45, alpha.GPUUtilization);
            // util.2 is the video engine (34) and util.1 the memory controller (12).
            Assert.Equal(34, alpha.VideoEngineUtilization);
            Assert.Equal(12, alpha.MemoryControllerUtilization);
            Assert.Equal(5000, alpha.MemoryClock);
            // 1073741824 bytes / 1048576 = 1024 MB.
            Assert.Equal(1024, alpha.MemoryUsed);
            // 5000 memory clock × 128 / 8 = 80000, reported as 80.
            Assert.Equal(80, alpha.MemoryBandwidth);
            Assert.Equal(5, alpha.EncoderUtilization);
            Assert.Equal(7, alpha.DecoderUtilization);
            Assert.Equal(4UL, alpha.PerformanceCappedReason);
        }

        [Fact]
        public void TemperaturesComeFromTheMatchingCard()
        {
            GraphicsBaseModel[] temperatures = Machine.Value.GetGraphicsTemperatureData();

            Assert.Equal(55, Card<GraphicsTemperaturesModel>(temperatures, "GPU-aaaa").GPUTemperatures);
            Assert.Equal(61, Card<GraphicsTemperaturesModel>(temperatures, "GPU-bbbb").GPUTemperatures);
            // Beta's name shows the reading is joined to its own card, not to the card at NVML
            // position 0.
            Assert.Equal("GPU Beta", Card<GraphicsTemperaturesModel>(temperatures, "GPU-bbbb").CardName);
        }
    }
}
