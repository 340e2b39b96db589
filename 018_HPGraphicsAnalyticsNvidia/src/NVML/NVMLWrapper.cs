/*
 * Wraps the native GPU management library through P/Invoke. The constructor initialises the
 * library, counts the cards and stores one opaque handle per card in the static NVMLHandles. Each
 * public query takes one of those handles, calls the matching native export and converts the raw
 * output into a bus number, text, °C, percent, MB or a bit mask. Every native return code goes
 * through Check, so a refused call surfaces as an InvalidOperationException. A constructed
 * instance is needed first, because the constructor is what initialises the library and fills
 * NVMLHandles.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace HPGraphicsAnalytics.Nvidia.NVML
{
    /// <summary>
    /// A card as the NVML library knows it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct nvmlDevice_t
    {
        /// <summary>
        /// Opaque pointer the library hands out for each card; it is only passed back to later
        /// native calls and is never dereferenced here.
        /// </summary>
        public IntPtr Handle;
    }

    /// <summary>
    /// Each member is passed by value as the native threshold type, so its number must equal the
    /// code the library uses for that threshold.
    /// </summary>
    public enum nvmlTemperatureThresholds_t
    {
        NVML_TEMPERATURE_THRESHOLD_SHUTDOWN = 0,
        NVML_TEMPERATURE_THRESHOLD_SLOWDOWN = 1,
        NVML_TEMPERATURE_THRESHOLD_GPU_MAX = 3
    }

    /// <summary>
    /// The GPU vendor's management library (nvml.dll). The constructor initialises it and lists the
    /// cards in NVMLHandles; a call that the library refuses throws.
    /// </summary>
    public class NVMLWrapper
    {
        private const string NvmlDll = "nvml.dll";
        private const int NVML_SUCCESS = 0;
        /// <summary>
        /// Sensor index passed to nvmlDeviceGetTemperature; 0 selects the GPU core sensor read by
        /// the public temperature query.
        /// </summary>
        private const int NVML_TEMPERATURE_GPU = 0;

        /// <summary>
        /// Starts empty, so code reading it before any construction sees zero cards; each
        /// constructor run replaces the whole array.
        /// </summary>
        public static nvmlDevice_t[] NVMLHandles = new nvmlDevice_t[0];

        /// <summary>
        /// With sequential layout the fields must mirror the native struct in order and size; the
        /// fixed 16- and 32-character strings keep the later fields at their offsets, so bus is
        /// read from the right place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct nvmlPciInfo_t
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string busIdLegacy;
            public uint domain;
            public uint bus;
            public uint device;
            public uint pciDeviceId;
            public uint pciSubSystemId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string busId;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct nvmlUtilization_t
        {
            public uint gpu;
            public uint memory;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct nvmlMemory_t
        {
            public ulong total;
            public ulong free;
            public ulong used;
        }

        /// <summary>
        /// The EntryPoint names fix the exact versioned native exports; most extern methods share
        /// their public wrapper's name except for the case of the first letter.
        /// </summary>
        [DllImport(NvmlDll, EntryPoint = "nvmlInit_v2")]
        private static extern int NvmlInit();

        [DllImport(NvmlDll, EntryPoint = "nvmlDeviceGetCount_v2")]
        private static extern int NvmlDeviceGetCount(out uint count);

        [DllImport(NvmlDll, EntryPoint = "nvmlDeviceGetHandleByIndex_v2")]
        private static extern int NvmlDeviceGetHandleByIndex(uint index, out IntPtr device);

        [DllImport(NvmlDll, EntryPoint = "nvmlDeviceGetPciInfo_v3")]
        private static extern int NvmlDeviceGetPciInfo(IntPtr device, out nvmlPciInfo_t pci);

        [DllImport(NvmlDll, EntryPoint = "nvmlDeviceGetUUID", CharSet = CharSet.Ansi)]
        private static extern int NvmlDeviceGetUUID(IntPtr device, StringBuilder uuid, uint length);

        [DllImport(NvmlDll, EntryPoint = "nvmlDeviceGetCudaComputeCapability")]
        private static extern int NvmlDeviceGetCudaComputeCapability(IntPtr device, out int major, out int minor);

        [DllImport(NvmlDll, EntryPoint = "nvmlDeviceGetTemperatureThreshold")]
        private static extern int NvmlDeviceGetTemperatureThreshold(IntPtr device, nvmlTemperatureThresholds_t type, out uint temperature);

        [DllImport(NvmlDll, EntryPoint = "nvmlDeviceGetTemperature")]
        private static extern int NvmlDeviceGetTemperature(IntPtr device, int sensor, out uint temperature);

        [DllImport(NvmlDll, EntryPoint = "nvmlDeviceGetUtilizationRates")]
        private static extern int NvmlDeviceGetUtilizationRates(IntPtr device, out nvmlUtilization_t utilization);

        [DllImport(NvmlDll, EntryPoint = "nvmlDeviceGetMemoryInfo")]
        private static extern int NvmlDeviceGetMemoryInfo(IntPtr device, out nvmlMemory_t memory);

        [DllImport(NvmlDll, EntryPoint = "nvmlDeviceGetEncoderUtilization")]
        private static extern int NvmlDeviceGetEncoderUtilization(IntPtr device, out uint utilization, out uint samplingPeriodUs);

        [DllImport(NvmlDll, EntryPoint = "nvmlDeviceGetDecoderUtilization")]
        private static extern int NvmlDeviceGetDecoderUtilization(IntPtr device, out uint utilization, out uint samplingPeriodUs);

        [DllImport(NvmlDll, EntryPoint = "nvmlDeviceGetCurrentClocksThrottleReasons")]
        private static extern int NvmlDeviceGetCurrentClocksThrottleReasons(IntPtr device, out ulong reasons);

        public NVMLWrapper()
        {
            // The library is initialised first and then asked for the card count that sizes the
            // handle array.
            Check(NvmlInit(), "nvmlInit");
            Check(NvmlDeviceGetCount(out uint count), "nvmlDeviceGetCount");

            // A count of 0 gives an empty array and skips the loop, so NVMLHandles becomes empty
            // without error.
            var handles = new nvmlDevice_t[count];
            for (uint i = 0; i < count; i++)
            {
                // The out argument writes straight into the array element's Handle field; a
                // failure throws before the assignment below, leaving the previous NVMLHandles
                // untouched.
                Check(NvmlDeviceGetHandleByIndex(i, out handles[i].Handle), "nvmlDeviceGetHandleByIndex");
            }
            NVMLHandles = handles;
        }

        /// <summary>
        /// Turns any non-zero native status into an exception naming the call, e.g. a result of 3
        /// from the count call yields "nvmlDeviceGetCount failed with NVML error 3."; the code is
        /// reported as given, not translated.
        /// </summary>
        private static void Check(int result, string function)
        {
            if (result != NVML_SUCCESS)
                throw new InvalidOperationException($"{function} failed with NVML error {result}.");
        }

        /// <summary>
        /// The PCI bus number of the card.
        /// </summary>
        public int nvmlDeviceGetPciInfo(nvmlDevice_t device)
        {
            Check(NvmlDeviceGetPciInfo(device.Handle, out nvmlPciInfo_t pci), "nvmlDeviceGetPciInfo");
            // Only the bus number leaves this method; domain, device and the id fields are
            // dropped.
            return (int)pci.bus;
        }

        public string nvmlDeviceGetUUID(nvmlDevice_t device)
        {
            // The builder's capacity of 96 is also passed as the length the library may fill.
            var uuid = new StringBuilder(96);
            Check(NvmlDeviceGetUUID(device.Handle, uuid, (uint)uuid.Capacity), "nvmlDeviceGetUUID");
            return uuid.ToString();
        }

        /// <summary>
        /// "major.minor".
        /// </summary>
        public string nvmlDeviceGetCudaComputeCapability(nvmlDevice_t device)
        {
            Check(NvmlDeviceGetCudaComputeCapability(device.Handle, out int major, out int minor), "nvmlDeviceGetCudaComputeCapability");
            // E.g. major 8 and minor 6 give "8.6".
            return $"{major}.{minor}";
        }

        /// <summary>
        /// In °C.
        /// </summary>
        public int? nvmlDeviceGetTemperatureThreshold(nvmlDevice_t device, nvmlTemperatureThresholds_t type)
        {
            Check(NvmlDeviceGetTemperatureThreshold(device.Handle, type, out uint temperature), "nvmlDeviceGetTemperatureThreshold");
            return (int)temperature;
        }

        /// <summary>
        /// The GPU core temperature in °C.
        /// </summary>
        public int? nvmlDeviceGetTemperature(nvmlDevice_t device)
        {
            Check(NvmlDeviceGetTemperature(device.Handle, NVML_TEMPERATURE_GPU, out uint temperature), "nvmlDeviceGetTemperature");
            return (int)temperature;
        }

        /// <summary>
        /// Percent of the last sample period the GPU was busy.
        /// </summary>
        public int? nvmlDeviceGetUtilizationRates(nvmlDevice_t device)
        {
            Check(NvmlDeviceGetUtilizationRates(device.Handle, out nvmlUtilization_t utilization), "nvmlDeviceGetUtilizationRates");
            return (int)utilization.gpu;
        }

        /// <summary>
        /// Memory in use, in MB.
        /// </summary>
        public long? GetMemoryUse(nvmlDevice_t device)
        {
            Check(NvmlDeviceGetMemoryInfo(device.Handle, out nvmlMemory_t memory), "nvmlDeviceGetMemoryInfo");
            // Integer division truncates bytes to whole MB, e.g. 3,221,225,472 bytes gives 3072
            // and 1,572,863 bytes gives 1.
            return (long)(memory.used / (1024 * 1024));
        }

        public int? nvmlDeviceGetEncoderUtilization(nvmlDevice_t device)
        {
            // The sampling period the library also returns is discarded; only the utilisation
            // percent comes back.
            Check(NvmlDeviceGetEncoderUtilization(device.Handle, out uint utilization, out _), "nvmlDeviceGetEncoderUtilization");
            return (int)utilization;
        }

        public int? nvmlDeviceGetDecoderUtilization(nvmlDevice_t device)
        {
            Check(NvmlDeviceGetDecoderUtilization(device.Handle, out uint utilization, out _), "nvmlDeviceGetDecoderUtilization");
            return (int)utilization;
        }

        /// <summary>
        /// The bit mask of the reasons the clocks are held down (0: none).
        /// </summary>
        public ulong? nvmlDeviceGetCurrentClocksThrottleReasons(nvmlDevice_t device)
        {
            // Returned unchanged; 0 means no reason is active and each set bit is one reason, left
            // for the caller to test.
            Check(NvmlDeviceGetCurrentClocksThrottleReasons(device.Handle, out ulong reasons), "nvmlDeviceGetCurrentClocksThrottleReasons");
            return reasons;
        }
    }
}
