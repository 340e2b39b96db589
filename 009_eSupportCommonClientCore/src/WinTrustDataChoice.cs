/*
 * Mirrors the option fields of the Windows WINTRUST_DATA structure used with WinVerifyTrust as
 * typed enums, one per field, each backed by uint so every value fits the native 32-bit field.
 * Most members take their values from C# implicit numbering, counting up by one from the first
 * explicit value. Only the provider flags carry [Flags] and combine as bit masks; each of the
 * others selects a single value.
 */
using System;

namespace eSupport.Common.Client.Core
{
    /// <summary>
    /// WINTRUST_DATA.dwUnionChoice
    /// </summary>
    internal enum WinTrustDataChoice : uint
    {
        File = 1,
        /// <summary>
        /// Implicitly 2, following File = 1; Blob is 3, Signer 4 and Certificate 5.
        /// </summary>
        Catalog,
        Blob,
        Signer,
        Certificate,
    }

    /// <summary>
    /// WINTRUST_DATA.dwUIChoice
    /// </summary>
    internal enum WinTrustDataUIChoice : uint
    {
        All = 1,
        None = 2,
        NoBad = 3,
        NoGood = 4,
    }

    /// <summary>
    /// WINTRUST_DATA.fdwRevocationChecks
    /// </summary>
    internal enum WinTrustDataRevocationChecks : uint
    {
        None = 0,
        /// <summary>
        /// Implicitly 1.
        /// </summary>
        WholeChain
    }

    /// <summary>
    /// WINTRUST_DATA.dwStateAction
    /// </summary>
    internal enum WinTrustDataStateAction : uint
    {
        Ignore = 0,
        /// <summary>
        /// By implicit numbering Verify is 1, Close 2, AutoCache 3 and AutoCacheFlush 4.
        /// </summary>
        Verify,
        Close,
        AutoCache,
        AutoCacheFlush,
    }

    /// <summary>
    /// WINTRUST_DATA.dwProvFlags
    /// </summary>
    [Flags]
    internal enum WinTrustDataProvFlags : uint
    {
        UseIe4TrustFlag = 0x00000001,
        NoIe4ChainFlag = 0x00000002,
        NoPolicyUsageFlag = 0x00000004,
        RevocationCheckNone = 0x00000010,
        RevocationCheckEndCert = 0x00000020,
        RevocationCheckChain = 0x00000040,
        RevocationCheckChainExcludeRoot = 0x00000080,
        SaferFlag = 0x00000100,
        HashOnlyFlag = 0x00000200,
        UseDefaultOsverCheck = 0x00000400,
        LifetimeSigningFlag = 0x00000800,
        CacheOnlyUrlRetrieval = 0x00001000,
        DisableMD2andMD4 = 0x00002000
    }

    /// <summary>
    /// WINTRUST_DATA.dwUIContext
    /// </summary>
    internal enum WinTrustDataUIContext : uint
    {
        Execute = 0,
        Install,
    }
}
