// Stand-in for WMI (System.Management): the option, status and exception types the callers set and catch.
using System;

namespace System.Management
{
    public enum ImpersonationLevel
    {
        Default = 0,
        Anonymous = 1,
        Identify = 2,
        Impersonate = 3,
        Delegate = 4
    }

    public enum AuthenticationLevel
    {
        Unchanged = -1,
        Default = 0,
        None = 1,
        Connect = 2,
        Call = 3,
        Packet = 4,
        PacketIntegrity = 5,
        PacketPrivacy = 6
    }

    public enum CimType
    {
        None = 0,
        SInt16 = 2,
        SInt32 = 3,
        Real32 = 4,
        Real64 = 5,
        String = 8,
        Boolean = 11,
        Object = 13,
        SInt8 = 16,
        UInt8 = 17,
        UInt16 = 18,
        UInt32 = 19,
        SInt64 = 20,
        UInt64 = 21,
        DateTime = 101,
        Reference = 102,
        Char16 = 103
    }

    public enum ManagementStatus
    {
        NoError = 0,
        Failed = unchecked((int)0x80041001),
        NotFound = unchecked((int)0x80041002),
        InvalidParameter = unchecked((int)0x80041008),
        InvalidNamespace = unchecked((int)0x8004100E),
        InvalidClass = unchecked((int)0x80041010),
        InvalidQuery = unchecked((int)0x80041017),
        InvalidMethod = unchecked((int)0x8004102E),
        CallCanceled = unchecked((int)0x80041032),
        Timedout = unchecked((int)0x80043001)
    }

    public class ManagementException : SystemException
    {
        public ManagementException() : this(ManagementStatus.Failed, "Generic failure") { }

        public ManagementException(string message) : this(ManagementStatus.Failed, message) { }

        internal ManagementException(ManagementStatus errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ManagementStatus ErrorCode { get; }
    }

    public abstract class ManagementOptions
    {
        public static readonly TimeSpan InfiniteTimeout = TimeSpan.MaxValue;

        public TimeSpan Timeout { get; set; } = InfiniteTimeout;
    }

    /// <summary>
    /// ManagementScope.Connect in this stub never reads these options, whereas WMI uses them when
    /// it connects.
    /// </summary>
    public class ConnectionOptions : ManagementOptions
    {
        public ImpersonationLevel Impersonation { get; set; } = ImpersonationLevel.Impersonate;
        public AuthenticationLevel Authentication { get; set; } = AuthenticationLevel.Unchanged;
        public bool EnablePrivileges { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Authority { get; set; }
        public string Locale { get; set; }
    }

    /// <summary>
    /// ManagementObjectSearcher.Get in this stub ignores all of these, Timeout included.
    /// </summary>
    public class EnumerationOptions : ManagementOptions
    {
        public bool ReturnImmediately { get; set; } = true;
        public bool Rewindable { get; set; } = true;
        public bool DirectRead { get; set; }
        public bool EnumerateDeep { get; set; }
        public int BlockSize { get; set; } = 1;
    }

    public class ObjectGetOptions : ManagementOptions
    {
    }

    public class InvokeMethodOptions : ManagementOptions
    {
    }

    public class EventWatcherOptions : ManagementOptions
    {
        public int BlockSize { get; set; } = 1;
    }
}
