using System;
using System.Linq;
using System.Threading;
using Windows.Devices.Custom;

// The devices stand in the process-wide DeviceRegistry and the mock reads the process-wide WMI_REPOSITORY: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SurfaceDTX.Tests
{
    /// <summary>
    /// The two drivers' interfaces and control codes, and the bytes of their structures.
    /// </summary>
    internal static class Device
    {
        public static readonly Guid Latch = new Guid("f49e75f6-f869-4346-9eb8-ded248275916");
        public static readonly Guid ProcessList = new Guid("FA11FABE-64AF-4cac-AA3E-67BBEC093752");

        public static readonly uint LatchStatus = Code(0x810, IOControlAccessMode.Read);
        public static readonly uint LatchCommand = Code(0x811, IOControlAccessMode.Write);
        public static readonly uint LatchChanged = Code(0x812, IOControlAccessMode.Read);
        public static readonly uint DetachChanged = Code(0x813, IOControlAccessMode.Read);
        public static readonly uint DetachState = Code(0x814, IOControlAccessMode.Read);
        public static readonly uint List = Code(0x800, IOControlAccessMode.Read);
        public static readonly uint ListChanged = Code(0x801, IOControlAccessMode.Read);

        private static uint Code(ushort function, IOControlAccessMode access) =>
            new IOControlCode(0x8000, function, access, IOControlBufferingMethod.Buffered).ControlCode;

        /// <summary>
        /// Little-endian 32-bit values, as the driver lays its structures out.
        /// </summary>
        public static byte[] Ints(params object[] values) =>
            values.SelectMany(v => BitConverter.GetBytes(Convert.ToUInt32(v))).ToArray();

        /// <summary>
        /// The process list structure: the count, then room for 128 ids.
        /// </summary>
        public static byte[] Processes(params uint[] ids) =>
            Ints(new object[] { (uint)ids.Length }.Concat(ids.Cast<object>()).Concat(Enumerable.Repeat((object)0u, 128 - ids.Length)).ToArray());

        public static bool Until(Func<bool> condition) => SpinWait.SpinUntil(condition, 5000);
    }
}
