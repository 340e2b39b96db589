/*
 * Reads card and driver data through the GPU vendor's native NVAPI library. The constructor
 * initialises the library and stores the handles of the present cards in static fields that all
 * instances share. Every other method takes one of those handles and makes one native call, or two
 * in GetMemoryBandwidth. Check turns a non-zero status into an InvalidOperationException, and then
 * the method scales the raw value or looks up its name. Generic methods convert their result to
 * the caller's type, nullable types included, through To.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace HPGraphicsAnalytics.Nvidia.NVAPI
{
    /// <summary>
    /// A card as the NVAPI library knows it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NvPhysicalGpuHandle
    {
        /// <summary>
        /// The opaque pointer NVAPI returned for the card. It is passed unchanged to each per-card
        /// native call.
        /// </summary>
        public IntPtr Handle;
    }

    /// <summary>
    /// Chooses which of the identifiers from a single native call NvAPI_GPU_GetPCIIdentifiers
    /// reports.
    /// </summary>
    public enum PCIInfoField
    {
        DeviceId,
        SubSystemId
    }

    public enum PCIeInfoField
    {
        Generation,
        TransferRate,
        LanesNumber
    }

    /// <summary>
    /// These numbers are passed straight to the native clock query, so the values must not change.
    /// </summary>
    public enum NvClockType
    {
        CurrentClock = 0,
        BaseClock = 1,
        BoostClock = 2
    }

    /// <summary>
    /// Passed unchanged as the domain argument of the native clock query.
    /// </summary>
    public enum NvClockDomain
    {
        Graphics = 0,
        Memory = 4
    }

    public enum MemoryInfoField
    {
        DedicatedVideoMemory
    }

    /// <summary>
    /// Passed unchanged as the domain argument of the native utilisation query.
    /// </summary>
    public enum GpuDynamicPStatesType
    {
        FB = 1,
        VID = 2
    }

    /// <summary>
    /// The GPU vendor's driver API (nvapi64.dll). The constructor initialises it and lists the cards
    /// in NVAPIHandles; a call that the library refuses throws. Clocks are in MHz, memory sizes in MB,
    /// bandwidth in GB/s, fill rates in GPixel/s and GTexel/s.
    /// </summary>
    public class NVAPIWrapper
    {
        private const string NvapiDll = "nvapi64.dll";
        /// <summary>
        /// The only status Check accepts; any other status throws.
        /// </summary>
        private const int NVAPI_OK = 0;
        /// <summary>
        /// Size of the handle buffer given to the enumeration call. Only the first count entries it
        /// reports are kept.
        /// </summary>
        private const int NVAPI_MAX_PHYSICAL_GPUS = 64;
        /// <summary>
        /// Capacity of each StringBuilder that a native call writes text into.
        /// </summary>
        private const int NvAPI_ShortString = 64;

        /// <summary>
        /// Static and rewritten by each successful construction, so every instance sees the cards
        /// from the latest one. Before that, it is 0 and NVAPIHandles is empty.
        /// </summary>
        public static int NumberOfGpus;

        public static NvPhysicalGpuHandle[] NVAPIHandles = new NvPhysicalGpuHandle[0];

        /// <summary>
        /// nvapi64.dll is loaded at the first call. If it is missing, that call throws
        /// DllNotFoundException out of the constructor.
        /// </summary>
        [DllImport(NvapiDll)] private static extern int NvAPI_Initialize();
        [DllImport(NvapiDll, EntryPoint = "NvAPI_EnumPhysicalGPUs")] private static extern int EnumPhysicalGPUs([Out] IntPtr[] handles, out uint count);
        [DllImport(NvapiDll, EntryPoint = "NvAPI_GPU_GetBusId")] private static extern int GetBusId(IntPtr gpu, out uint busId);
        [DllImport(NvapiDll, EntryPoint = "NvAPI_GPU_GetBusType")] private static extern int GetBusType(IntPtr gpu, out int busType);
        [DllImport(NvapiDll, EntryPoint = "NvAPI_GPU_GetGPUType")] private static extern int GetGPUType(IntPtr gpu, out int gpuType);
        [DllImport(NvapiDll, EntryPoint = "NvAPI_GPU_GetPCIIdentifiers")] private static extern int GetPCIIdentifiers(IntPtr gpu, out uint deviceId, out uint subSystemId, out uint revisionId, out uint extDeviceId);
        [DllImport(NvapiDll, EntryPoint = "NvAPI_GPU_GetFullName", CharSet = CharSet.Ansi)] private static extern int GetFullName(IntPtr gpu, StringBuilder name);
        [DllImport(NvapiDll, EntryPoint = "NvAPI_GPU_GetShortName", CharSet = CharSet.Ansi)] private static extern int GetShortName(IntPtr gpu, StringBuilder name);
        [DllImport(NvapiDll, EntryPoint = "NvAPI_GPU_GetVbiosVersionString", CharSet = CharSet.Ansi)] private static extern int GetVbiosVersionString(IntPtr gpu, StringBuilder version);
        [DllImport(NvapiDll, EntryPoint = "NvAPI_GPU_GetPCIEInfo")] private static extern int GetPCIEInfo(IntPtr gpu, out uint generation, out uint transferRate, out uint lanes);
        [DllImport(NvapiDll, EntryPoint = "NvAPI_GPU_GetFillRates")] private static extern int GetFillRates(IntPtr gpu, out uint pixelRate, out uint textureRate);
        [DllImport(NvapiDll, EntryPoint = "NvAPI_GPU_GetAllClockFrequencies")] private static extern int GetAllClockFrequencies(IntPtr gpu, NvClockType type, NvClockDomain domain, out uint frequencyKHz);
        [DllImport(NvapiDll, EntryPoint = "NvAPI_GPU_GetMemoryInfo")] private static extern int GetMemoryInfo(IntPtr gpu, out uint dedicatedKB, out uint availableKB, out uint systemKB, out uint sharedKB);
        [DllImport(NvapiDll, EntryPoint = "NvAPI_GPU_GetRamType")] private static extern int GetRamType(IntPtr gpu, out int ramType);
        [DllImport(NvapiDll, EntryPoint = "NvAPI_GPU_GetRamBusWidth")] private static extern int GetRamBusWidth(IntPtr gpu, out uint width);
        [DllImport(NvapiDll, EntryPoint = "NvAPI_GPU_GetGpuCoreCount")] private static extern int GetGpuCoreCount(IntPtr gpu, out uint count);
        [DllImport(NvapiDll, EntryPoint = "NvAPI_GPU_GetGpuShaderCount")] private static extern int GetGpuShaderCount(IntPtr gpu, out uint count);
        [DllImport(NvapiDll, EntryPoint = "NvAPI_GPU_GetECCStatusInfo")] private static extern int GetECCStatusInfo(IntPtr gpu, out int supported, out int enabled);
        [DllImport(NvapiDll, EntryPoint = "NvAPI_GPU_GetECCErrorInfo")] private static extern int GetECCErrorInfo(IntPtr gpu, out ulong singleBit, out ulong doubleBit);
        [DllImport(NvapiDll, EntryPoint = "NvAPI_GPU_GetDynamicPstatesInfoEx")] private static extern int GetDynamicPstatesInfoEx(IntPtr gpu, GpuDynamicPStatesType domain, out uint percentage);
        [DllImport(NvapiDll, EntryPoint = "NvAPI_SYS_GetDriverAndBranchVersion", CharSet = CharSet.Ansi)] private static extern int GetDriverAndBranchVersion(out uint version, StringBuilder branch);
        [DllImport(NvapiDll, EntryPoint = "NvAPI_D3D11_MultiGPU_GetCaps")] private static extern int MultiGPU_GetCaps(out uint maxGpus);

        public NVAPIWrapper()
        {
            // Initialisation must succeed before enumeration. If either step fails, the
            // constructor throws and the static fields keep their previous values.
            Check(NvAPI_Initialize(), "NvAPI_Initialize");
            var handles = new IntPtr[NVAPI_MAX_PHYSICAL_GPUS];
            Check(EnumPhysicalGPUs(handles, out uint count), "NvAPI_EnumPhysicalGPUs");

            // Only the first count handles are copied. For example, a count of 2 gives a
            // two-element array holding handles[0] and handles[1].
            var gpus = new NvPhysicalGpuHandle[count];
            for (int i = 0; i < count; i++)
            {
                gpus[i].Handle = handles[i];
            }
            NVAPIHandles = gpus;
            NumberOfGpus = (int)count;
        }

        /// <summary>
        /// Names the native function and its status in the exception, so no method ever returns a
        /// value from a failed call.
        /// </summary>
        private static void Check(int result, string function)
        {
            if (result != NVAPI_OK)
                throw new InvalidOperationException($"{function} failed with NVAPI status {result}.");
        }

        private static T To<T>(object value)
        {
            // For a nullable T such as double?, the conversion targets the underlying type and the
            // boxed result then unboxes into T. For example, To<int?>(8u) gives 8.
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public int NvAPI_GPU_GetBusId(NvPhysicalGpuHandle gpu)
        {
            Check(GetBusId(gpu.Handle, out uint busId), "NvAPI_GPU_GetBusId");
            return (int)busId;
        }

        /// <summary>
        /// The PCI device id ("1C8D") or the subsystem id ("0A1B103C"), in hex.
        /// </summary>
        public string NvAPI_GPU_GetPCIIdentifiers(NvPhysicalGpuHandle gpu, PCIInfoField field)
        {
            Check(GetPCIIdentifiers(gpu.Handle, out uint deviceId, out uint subSystemId, out _, out _), "NvAPI_GPU_GetPCIIdentifiers");
            // The device id is the upper 16 bits of the returned value: 0x1C8D1234 >> 16 is
            // 0x1C8D, which gives "1C8D". The subsystem id is kept whole, as eight hex digits.
            return field == PCIInfoField.DeviceId ? (deviceId >> 16).ToString("X4") : subSystemId.ToString("X8");
        }

        public string NvAPI_GPU_GetFullName(NvPhysicalGpuHandle gpu)
        {
            // The native call writes an ANSI string into this buffer, and the buffer's capacity
            // limits how much text comes back.
            var name = new StringBuilder(NvAPI_ShortString);
            Check(GetFullName(gpu.Handle, name), "NvAPI_GPU_GetFullName");
            return name.ToString();
        }

        public string NvAPI_GPU_GetShortName(NvPhysicalGpuHandle gpu)
        {
            var name = new StringBuilder(NvAPI_ShortString);
            Check(GetShortName(gpu.Handle, name), "NvAPI_GPU_GetShortName");
            return name.ToString();
        }

        public string NvAPI_GPU_GetBusType(NvPhysicalGpuHandle gpu)
        {
            Check(GetBusType(gpu.Handle, out int busType), "NvAPI_GPU_GetBusType");
            string[] names = { "Undefined", "PCI", "AGP", "PCIe", "FPCI", "AXI" };
            // Uses the status as an index into the name table; a value outside 0 to 5 gives
            // "Undefined".
            return busType >= 0 && busType < names.Length ? names[busType] : names[0];
        }

        public string NvAPI_GPU_GetGPUType(NvPhysicalGpuHandle gpu)
        {
            Check(GetGPUType(gpu.Handle, out int gpuType), "NvAPI_GPU_GetGPUType");
            // Only 1 and 2 have names; every other value is "Unknown".
            return gpuType == 1 ? "Integrated" : gpuType == 2 ? "Discrete" : "Unknown";
        }

        /// <summary>
        /// The PCIe generation, the transfer rate (GT/s) or the number of lanes.
        /// </summary>
        public T NvAPI_GPU_GetPCIEInfo<T>(NvPhysicalGpuHandle gpu, PCIeInfoField field)
        {
            // One native call yields all three values; the field only picks which one is returned.
            Check(GetPCIEInfo(gpu.Handle, out uint generation, out uint transferRate, out uint lanes), "NvAPI_GPU_GetPCIEInfo");
            switch (field)
            {
                case PCIeInfoField.Generation:
                    return To<T>(generation);
                case PCIeInfoField.TransferRate:
                    // Divided by 1000, so a raw 8000 becomes 8.0 GT/s.
                    return To<T>(transferRate / 1000.0);
                default:
                    return To<T>(lanes);
            }
        }

        public double? GetPixelFillRateMax(NvPhysicalGpuHandle gpu)
        {
            Check(GetFillRates(gpu.Handle, out uint pixelRate, out _), "NvAPI_GPU_GetFillRates");
            // Divided by 1000 into GPixel/s, so 12000 gives 12.0. The result is never null.
            return pixelRate / 1000.0;
        }

        public double? GetTextureFillRateMax(NvPhysicalGpuHandle gpu)
        {
            Check(GetFillRates(gpu.Handle, out _, out uint textureRate), "NvAPI_GPU_GetFillRates");
            // Divided by 1000 into GTexel/s, in the same way as the pixel rate.
            return textureRate / 1000.0;
        }

        /// <summary>
        /// True when the driver can drive more than one GPU together.
        /// </summary>
        public bool? GetMultiGPUSupport() => NvAPI_D3D11_MultiGPU_GetCaps();

        public bool? NvAPI_D3D11_MultiGPU_GetCaps()
        {
            Check(MultiGPU_GetCaps(out uint maxGpus), "NvAPI_D3D11_MultiGPU_GetCaps");
            // A maximum above 1 gives true; 0 or 1 gives false.
            return maxGpus > 1;
        }

        /// <summary>
        /// The clock of a domain, in MHz.
        /// </summary>
        public T NvAPI_GPU_GetAllClockFrequencies<T>(NvPhysicalGpuHandle gpu, NvClockType type, NvClockDomain domain)
        {
            Check(GetAllClockFrequencies(gpu.Handle, type, domain, out uint frequencyKHz), "NvAPI_GPU_GetAllClockFrequencies");
            // Converts kHz to MHz, so 1500000 gives 1500.0. When T is int, Convert.ChangeType
            // rounds the value instead of truncating it.
            return To<T>(frequencyKHz / 1000.0);
        }

        /// <summary>
        /// The memory clock in MHz: the boost clock when boost is set, else the clock of the given type.
        /// </summary>
        public T GetMemoryClock<T>(NvPhysicalGpuHandle gpu, bool boost, NvClockType type) =>
            NvAPI_GPU_GetAllClockFrequencies<T>(gpu, boost ? NvClockType.BoostClock : type, NvClockDomain.Memory);

        /// <summary>
        /// In MB.
        /// </summary>
        public long? NvAPI_GPU_GetMemoryInfo(NvPhysicalGpuHandle gpu, MemoryInfoField field)
        {
            Check(GetMemoryInfo(gpu.Handle, out uint dedicatedKB, out _, out _, out _), "NvAPI_GPU_GetMemoryInfo");
            // Integer division truncates to whole MB: 8388608 KB gives 8192, and 1500 KB gives 1.
            return dedicatedKB / 1024;
        }

        /// <summary>
        /// System memory the card may share, in MB.
        /// </summary>
        public long? NvAPI_GPU_GetSharedMemorySize(NvPhysicalGpuHandle gpu)
        {
            Check(GetMemoryInfo(gpu.Handle, out _, out _, out _, out uint sharedKB), "NvAPI_GPU_GetMemoryInfo");
            // The same truncating division, applied to the shared figure from the same native
            // call.
            return sharedKB / 1024;
        }

        public string NvAPI_GPU_GetRamType(NvPhysicalGpuHandle gpu)
        {
            Check(GetRamType(gpu.Handle, out int ramType), "NvAPI_GPU_GetRamType");
            string[] names = { "Unknown", "SDRAM", "DDR1", "DDR2", "GDDR2", "GDDR3", "GDDR4", "DDR3", "GDDR5", "LPDDR2", "GDDR5X" };
            // A status beyond the table, or a negative one, comes back as "Type " followed by the
            // number, for example "Type 12".
            return ramType >= 0 && ramType < names.Length ? names[ramType] : "Type " + ramType;
        }

        /// <summary>
        /// In bits.
        /// </summary>
        public int? NvAPI_GPU_GetRamBusWidth(NvPhysicalGpuHandle gpu)
        {
            Check(GetRamBusWidth(gpu.Handle, out uint width), "NvAPI_GPU_GetRamBusWidth");
            return (int)width;
        }

        /// <summary>
        /// Memory clock (the current one when current is set, else the boost clock) times the bus
        /// width, in GB/s.
        /// </summary>
        public T GetMemoryBandwidth<T>(NvPhysicalGpuHandle gpu, bool current)
        {
            // When current is true, the current memory clock is read. When it is false, boost is
            // set, so the boost clock is read instead.
            double clockMHz = GetMemoryClock<double>(gpu, !current, NvClockType.CurrentClock);
            int busWidth = NvAPI_GPU_GetRamBusWidth(gpu) ?? 0;
            // Clock in MHz times bus width in bits, divided by 8 bits per byte and by 1000 MB per
            // GB. For example, 7000 MHz on a 256-bit bus gives 7000 * 256 / 8 / 1000 = 224.0.
            return To<T>(clockMHz * busWidth / 8 / 1000);
        }

        public int? NvAPI_GPU_GetGpuCoreCount(NvPhysicalGpuHandle gpu)
        {
            Check(GetGpuCoreCount(gpu.Handle, out uint count), "NvAPI_GPU_GetGpuCoreCount");
            return (int)count;
        }

        public int? NvAPI_GPU_GetGpuShaderCount(NvPhysicalGpuHandle gpu)
        {
            Check(GetGpuShaderCount(gpu.Handle, out uint count), "NvAPI_GPU_GetGpuShaderCount");
            return (int)count;
        }

        /// <summary>
        /// "531.41 (r530_00)": the driver version and its branch.
        /// </summary>
        public string NvAPI_SYS_GetDriverAndBranchVersion()
        {
            var branch = new StringBuilder(NvAPI_ShortString);
            Check(GetDriverAndBranchVersion(out uint version, branch), "NvAPI_SYS_GetDriverAndBranchVersion");
            // The version number holds major and minor parts as hundreds, so 53141 becomes
            // "531.41". The minor part always has two digits, so 53105 gives "531.05".
            string text = $"{version / 100}.{version % 100:D2}";
            // When the native call returns no branch text, only the version number is returned.
            return branch.Length > 0 ? $"{text} ({branch})" : text;
        }

        public string NvAPI_GPU_GetVbiosVersionString(NvPhysicalGpuHandle gpu)
        {
            var version = new StringBuilder(NvAPI_ShortString);
            Check(GetVbiosVersionString(gpu.Handle, version), "NvAPI_GPU_GetVbiosVersionString");
            return version.ToString();
        }

        /// <summary>
        /// "Enabled", "Disabled" or "NotSupported".
        /// </summary>
        public string NvAPI_GPU_GetECCStatusInfo(NvPhysicalGpuHandle gpu)
        {
            Check(GetECCStatusInfo(gpu.Handle, out int supported, out int enabled), "NvAPI_GPU_GetECCStatusInfo");
            // Support is checked first, so a card without ECC reads "NotSupported" whatever the
            // enabled flag holds.
            return supported == 0 ? "NotSupported" : enabled != 0 ? "Enabled" : "Disabled";
        }

        public long? GetECCSingleBitErrors(NvPhysicalGpuHandle gpu)
        {
            // Both error counts come from one native call; each method keeps one of them and
            // discards the other.
            Check(GetECCErrorInfo(gpu.Handle, out ulong singleBit, out _), "NvAPI_GPU_GetECCErrorInfo");
            return (long)singleBit;
        }

        public long? GetECCDoubleBitErrors(NvPhysicalGpuHandle gpu)
        {
            Check(GetECCErrorInfo(gpu.Handle, out _, out ulong doubleBit), "NvAPI_GPU_GetECCErrorInfo");
            return (long)doubleBit;
        }

        /// <summary>
        /// Percent busy of the frame buffer (FB) or video engine (VID) over the last sample period.
        /// </summary>
        public int? NvAPI_GPU_GetDynamicPstatesInfoExDelegate(NvPhysicalGpuHandle gpu, GpuDynamicPStatesType type)
        {
            Check(GetDynamicPstatesInfoEx(gpu.Handle, type, out uint percentage), "NvAPI_GPU_GetDynamicPstatesInfoEx");
            return (int)percentage;
        }
    }
}
