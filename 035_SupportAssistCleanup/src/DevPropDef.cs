/*
 * Managed copies of the Windows device-property key and type definitions. NativeDeviceManager uses
 * them to step through a device's property keys and to pick out the key that holds the driver INF
 * path as a plain string.
 */
using System;

namespace SupportAssistCleanup
{
    public static class DevPropDef
    {
        /// <summary>
        /// Callers compare each key's pid against this value to find the installed INF path. Only
        /// pid is compared; the fmtid GUID of the key is never checked.
        /// </summary>
        public static readonly int DEVPKEY_Device_DriverInfPath_PID = 5;

        /// <summary>
        /// The layout is a 16-byte GUID followed by a 32-bit id, so Marshal.SizeOf gives 20 bytes.
        /// Callers use that size as the stride when they walk an unmanaged array of keys.
        /// </summary>
        public struct DEVPROPKEY
        {
            public Guid fmtid;
            public uint pid;
        }

        /// <summary>
        /// The low values name a base type, and the TYPEMOD bits mark an array or a list. A
        /// combined member is a base value ORed with a modifier, so STRING_LIST is 0x12 | 0x2000 =
        /// 0x2012.
        /// </summary>
        [Flags]
        public enum DEVPROPTYPE : int
        {
            DEVPROP_TYPEMOD_ARRAY     = 0x00001000,
            DEVPROP_TYPEMOD_LIST      = 0x00002000,
            DEVPROP_TYPE_EMPTY    = 0x00000000,
            DEVPROP_TYPE_NULL     = 0x00000001,
            DEVPROP_TYPE_SBYTE    = 0x00000002,
            DEVPROP_TYPE_BYTE     = 0x00000003,
            DEVPROP_TYPE_INT16    = 0x00000004,
            DEVPROP_TYPE_UINT16   = 0x00000005,
            DEVPROP_TYPE_INT32    = 0x00000006,
            DEVPROP_TYPE_UINT32   = 0x00000007,
            DEVPROP_TYPE_INT64    = 0x00000008,
            DEVPROP_TYPE_UINT64   = 0x00000009,
            DEVPROP_TYPE_FLOAT    = 0x0000000A,
            DEVPROP_TYPE_DOUBLE   = 0x0000000B,
            DEVPROP_TYPE_DECIMAL  = 0x0000000C,
            DEVPROP_TYPE_GUID     = 0x0000000D,
            DEVPROP_TYPE_CURRENCY = 0x0000000E,
            DEVPROP_TYPE_DATE     = 0x0000000F,
            DEVPROP_TYPE_FILETIME = 0x00000010,
            DEVPROP_TYPE_BOOLEAN  = 0x00000011,
            DEVPROP_TYPE_STRING   = 0x00000012,
            DEVPROP_TYPE_STRING_LIST = (DEVPROP_TYPE_STRING | DEVPROP_TYPEMOD_LIST),
            DEVPROP_TYPE_SECURITY_DESCRIPTOR = 0x00000013,
            DEVPROP_TYPE_SECURITY_DESCRIPTOR_STRING = 0x00000014,
            DEVPROP_TYPE_DEVPROPKEY = 0x00000015,
            DEVPROP_TYPE_DEVPROPTYPE = 0x00000016,
            DEVPROP_TYPE_BINARY = (DEVPROP_TYPE_BYTE | DEVPROP_TYPEMOD_ARRAY),
            DEVPROP_TYPE_ERROR = 0x00000017,
            DEVPROP_TYPE_NTSTATUS = 0x00000018,
            DEVPROP_TYPE_STRING_INDIRECT = 0x00000019
        };
    }
}
