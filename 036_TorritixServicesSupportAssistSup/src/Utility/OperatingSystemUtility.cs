using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Torritix.Services.SupportAssist.Logger;
using Windows.Management.Deployment;

namespace Torritix.Services.SupportAssist.SupportAssistDeployment.Utility
{
    /// <summary>
    /// Static helpers for setup-time OS checks. The S-mode and package checks log failures and
    /// return false instead of throwing; the admin check does not catch.
    /// </summary>
    public static class OperatingSystemUtility
    {
        /// <summary>
        /// Represents the Logger
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(OperatingSystemUtility));

        /// <summary>
        /// Passed to PackageManager.FindPackages as a package family name, so it must keep the full
        /// family-name form, including the suffix after the underscore.
        /// </summary>
        private const string PackageName = "TorritixInc.TorritixSupportAssistforPCs_htrsf667h5kn2";

        /// <summary>
        /// Enumerator of Windows modes
        /// </summary>
        public enum WLDP_WINDOWS_LOCKDOWN_MODE
        {
            /// <summary>
            /// These numbers are what the native call writes into the out value, so they must stay
            /// as they are.
            /// </summary>
            WLDP_WINDOWS_LOCKDOWN_MODE_UNLOCKED = 0,
            /// <summary>
            /// Only LOCKED counts as S mode below, so TRIAL is reported as not S mode.
            /// </summary>
            WLDP_WINDOWS_LOCKDOWN_MODE_TRIAL = 1,
            WLDP_WINDOWS_LOCKDOWN_MODE_LOCKED = 2,
            /// <summary>
            /// MAX is an upper bound, not a real mode.
            /// </summary>
            WLDP_WINDOWS_LOCKDOWN_MODE_MAX = 3,
        }

        /// <summary>
        /// Retrieves the Windows Lockdown mode.
        /// </summary>
        /// <param name="mode">
        /// Pointer to a WLDP_WINDOWS_LOCKDOWN_MODE enum object that receives the lockdown mode.
        /// </param>
        /// <returns>
        /// If the function succeeds, the return value is ERROR_SUCCESS.
        /// If the function fails, the return value is a system error code. Call GetLastError to get extended error information.
        /// </returns>
        [DllImport("wldp.dll")]
        internal static extern uint WldpQueryWindowsLockdownMode(out WLDP_WINDOWS_LOCKDOWN_MODE mode);

        /// <summary>
        /// Enumerates the different type of OS
        /// </summary>
        private enum TokenElevationType
        {
            /// <summary>
            /// Starts at 1 and relies on implicit numbering, so Full is 2 and Limited is 3 to match
            /// what the token query returns. Reordering the members changes the values.
            /// </summary>
            TokenElevationTypeDefault = 1,
            TokenElevationTypeFull,
            TokenElevationTypeLimited,
        }

        /// <summary>
        /// The getproductinfo
        /// </summary>
        /// <param name="dwOSMajorVersion">The dw_os_major_version<see cref="int"/></param>
        /// <param name="dwOSMinorVersion">The dw_os_minor_version<see cref="int"/></param>
        /// <param name="dwSpMajorVersion">The dw_sp_major_version<see cref="int"/></param>
        /// <param name="dwSpMinorVersion">The dw_sp_minor_version<see cref="int"/></param>
        /// <param name="pdwReturnedProductType">The <see cref="int"/></param>
        /// <returns>The <see cref="bool"/></returns>
        [DllImport("kernel32.dll")]
        private static extern bool GetProductInfo(int dwOSMajorVersion, int dwOSMinorVersion, int dwSpMajorVersion, int dwSpMinorVersion, out int pdwReturnedProductType);

        /// <summary>
        /// Retrieves a specified type of information about an access token.
        /// </summary>
        /// <param name="tokenHandle">The token handle<see cref="IntPtr"/></param>
        /// <param name="tokenInformationClass">The information class<see cref="TokenInformationClass"/></param>
        /// <param name="tokenInformation">The buffer that receives the information<see cref="IntPtr"/></param>
        /// <param name="tokenInformationLength">The buffer size<see cref="int"/></param>
        /// <param name="returnLength">The number of bytes required<see cref="int"/></param>
        /// <returns>The <see cref="bool"/></returns>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr tokenHandle, TokenInformationClass tokenInformationClass, IntPtr tokenInformation, int tokenInformationLength, out int returnLength);

        /// <summary>
        /// Determines whether window OS has S mode or not
        /// </summary>
        /// <returns>
        /// True : If Windows OS has  S Mode.
        /// False : If Windows OS does not have  S Mode.
        /// </returns>
        public static bool IsWindows10InSMode()
        {
            // Any exception, including a missing wldp.dll or entry point, lands in the catch and
            // the method returns false.
            try
            {
                Logger.Info("Checking windows is 10S or not");

                Logger.Info($"Windows os version is: {Environment.OSVersion.Version.Build}");
                // Builds from 17134 use the lockdown query, and builds 15063 to 16299 use the
                // product type. Any other build, such as 16300 to 17133 or anything below 15063,
                // skips both and returns false.
                if (Environment.OSVersion.Version.Build >= 17134)
                {
                    // If the result is WLDP_WINDOWS_LOCKDOWN_MODE_TRIAL, the function WldpGetLockdownPolicy could not determine
                    // if the device has been sealed or not.
                    WLDP_WINDOWS_LOCKDOWN_MODE result;
                    // The return code is ignored, so the outcome rests only on the mode written to
                    // result.
                    WldpQueryWindowsLockdownMode(out result);
                    if (result == WLDP_WINDOWS_LOCKDOWN_MODE.WLDP_WINDOWS_LOCKDOWN_MODE_LOCKED)
                    {
                        Logger.Info($"OS :  windows 10S");
                        return true;
                    }
                }
                else if (Environment.OSVersion.Version.Build <= 16299 && Environment.OSVersion.Version.Build >= 15063)
                {
                    int dwReturnedProductType = 0;
                    // The return value is ignored. If nothing is written, the type stays 0 and
                    // matches neither value below. Service pack numbers are passed as 0.
                    GetProductInfo(Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor, 0, 0, out dwReturnedProductType);

                    //For 10 S
                    if (dwReturnedProductType == 178 || dwReturnedProductType == 179)
                    {
                        Logger.Info($"OS :  windows 10S");
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Info("Error occured while checking Windows10S : {0}" + ex.Message);
            }
            // Reached both when no S-mode signal matched and after a caught exception.
            Logger.Info("Windows is not 10S");
            return false;
        }

        /// <summary>
        /// Determines whether the current user has admin rights, even if the exe is not ran as admin
        /// </summary>
        /// <returns>True if the user has admin privilages</returns>
        internal static bool CheckAdminPrivilegesForCurrentUser()
        {
            // IsInRole only succeeds for a token that already carries the enabled admin group. A
            // non-elevated admin under UAC fails it, so the elevation type is checked next.
            WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(currentIdentity);
            if (principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                return true;
            }

            // TOKEN_ELEVATION_TYPE is a 32-bit value, so one int-sized buffer is enough. After the
            // call, tokenInfLength holds the returned length.
            int tokenInfLength = Marshal.SizeOf(typeof(int));
            IntPtr tokenInformation = Marshal.AllocHGlobal(tokenInfLength);
            try
            {
                TokenInformationClass tokenInfoClass = TokenInformationClass.TokenElevationType;
                bool result = GetTokenInformation(currentIdentity.Token, tokenInfoClass, tokenInformation, tokenInfLength, out tokenInfLength);
                // If the elevation type cannot be read, the user is treated as not an admin.
                if (!result)
                {
                    //Unable to Determine if Current User is Administrator or Limited User'
                    var ex = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
                    return false;
                }

                var elevationType = (TokenElevationType)Marshal.ReadInt32(tokenInformation);
                switch (elevationType)
                {
                    // Reaching this means IsInRole was already false, so a default token carries
                    // no admin rights.
                    case TokenElevationType.TokenElevationTypeDefault:
                        //'"Current user is a limited user and token is filtered with no admin privileges'
                        return false;
                    case TokenElevationType.TokenElevationTypeFull:
                        //'"Current user is a Administrator user and token is not filtered with no admin privileges'
                        return true;
                    // A filtered token that belongs to an admin user, which is the case where the
                    // user has admin rights but the process is not elevated.
                    case TokenElevationType.TokenElevationTypeLimited:
                        //'Current user is a Administrator user and token is filtered with Administrator privileges'
                        return true;
                    // Any value outside 1 to 3 is treated as not admin.
                    default:
                        return false;
                }
            }
            finally
            {
                // The buffer is released on every return path, including the early false.
                if (tokenInformation != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(tokenInformation);
                }
            }
        }

        /// <summary>
        /// Enumerator of information about a token's type, source, and identifiers.
        /// </summary>
        private enum TokenInformationClass
        {
            /// <summary>
            /// The buffer receives a TOKEN_USER structure that contains the user account of the token.
            /// </summary>
            TokenUser = 1,

            /// <summary>
            /// The buffer receives a TOKEN_GROUPS structure that contains the group accounts associated with the token.
            /// </summary>
            TokenGroups,

            /// <summary>
            /// The buffer receives a TOKEN_PRIVILEGES structure that contains the privileges of the token.
            /// </summary>
            TokenPrivileges,

            /// <summary>
            /// The buffer receives a TOKEN_OWNER structure that contains the default owner security identifier (SID) for newly created objects.
            /// </summary>
            TokenOwner,

            /// <summary>
            /// The buffer receives a TOKEN_PRIMARY_GROUP structure that contains the default primary group SID for newly created objects.
            /// </summary>
            TokenPrimaryGroup,

            /// <summary>
            /// The buffer receives a TOKEN_DEFAULT_DACL structure that contains the default DACL for newly created objects.
            /// </summary>
            TokenDefaultDacl,

            /// <summary>
            /// The buffer receives a TOKEN_SOURCE structure that contains the source of the token. TOKEN_QUERY_SOURCE access is needed to retrieve this information.
            /// </summary>
            TokenSource,

            /// <summary>
            /// The buffer receives a TOKEN_TYPE value that indicates whether the token is a primary or impersonation token.
            /// </summary>
            TokenType,

            /// <summary>
            /// The buffer receives a SECURITY_IMPERSONATION_LEVEL value that indicates the impersonation level of the token. If the access token is not an impersonation token, the function fails.
            /// </summary>
            TokenImpersonationLevel,

            /// <summary>
            /// The buffer receives a TOKEN_STATISTICS structure that contains various token statistics.
            /// </summary>
            TokenStatistics,

            /// <summary>
            /// The buffer receives a TOKEN_GROUPS structure that contains the list of restricting SIDs in a restricted token.
            /// </summary>
            TokenRestrictedSids,

            /// <summary>
            /// The buffer receives a DWORD value that indicates the Terminal Services session identifier that is associated with the token.
            /// </summary>
            TokenSessionId,

            /// <summary>
            /// The buffer receives a TOKEN_GROUPS_AND_PRIVILEGES structure that contains the user SID, the group accounts, the restricted SIDs, and the authentication ID associated with the token.
            /// </summary>
            TokenGroupsAndPrivileges,

            /// <summary>
            /// The TokenSessionReference member is reserved.
            /// </summary>
            TokenSessionReference,

            /// <summary>
            /// The buffer receives a DWORD value that is nonzero if the token includes the SANDBOX_INERT flag.
            /// </summary>
            TokenSandBoxInert,

            /// <summary>
            /// The TokenAuditPolicy member is reserved.
            /// </summary>
            TokenAuditPolicy,

            /// <summary>
            /// The buffer receives a TOKEN_ORIGIN value.
            /// </summary>
            TokenOrigin,

            /// <summary>
            /// The buffer receives a TOKEN_ELEVATION_TYPE value that specifies the elevation level of the token.
            /// </summary>
            TokenElevationType,

            /// <summary>
            /// The buffer receives a TOKEN_LINKED_TOKEN structure that contains a handle to another token that is linked to this token.
            /// </summary>
            TokenLinkedToken,

            /// <summary>
            /// The buffer receives a TOKEN_ELEVATION structure that specifies whether the token is elevated.
            /// </summary>
            TokenElevation,

            /// <summary>
            /// The buffer receives a DWORD value that is nonzero if the token has ever been filtered.
            /// </summary>
            TokenHasRestrictions,

            /// <summary>
            /// The buffer receives a TOKEN_ACCESS_INFORMATION structure that specifies security information contained in the token.
            /// </summary>
            TokenAccessInformation,

            /// <summary>
            /// The buffer receives a DWORD value that is nonzero if virtualization is allowed for the token.
            /// </summary>
            TokenVirtualizationAllowed,

            /// <summary>
            /// The buffer receives a DWORD value that is nonzero if virtualization is enabled for the token.
            /// </summary>
            TokenVirtualizationEnabled,

            /// <summary>
            /// The buffer receives a TOKEN_MANDATORY_LABEL structure that specifies the token's integrity level.
            /// </summary>
            TokenIntegrityLevel,

            /// <summary>
            /// The buffer receives a DWORD value that is nonzero if the token has the UIAccess flag set.
            /// </summary>
            TokenUiAccess,

            /// <summary>
            /// The buffer receives a TOKEN_MANDATORY_POLICY structure that specifies the token's mandatory integrity policy.
            /// </summary>
            TokenMandatoryPolicy,

            /// <summary>
            /// The buffer receives the token's logon SID.
            /// </summary>
            TokenLogonSid,

            /// <summary>
            /// The maximum value for this enumeration.
            /// </summary>
            MaxTokenInfoClass
        }

        /// <summary>
        /// Checking the appx installation status
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        internal static bool IsAppxInstalled()
        {
            try
            {
                Logger.Info("SupportAssist Appx installation status check started...");

                // Ends up holding the full name of the last non-null package found, and stays
                // empty if none is found.
                var packageFullName = string.Empty;

                var store = new PackageManager();

                var packages = store.FindPackages(PackageName);

                if (packages != null)
                {
                    // A package is accepted only when the current user's SID appears among its
                    // users with state Installed.
                    foreach (var package in packages)
                    {
                        if (package != null)
                        {
                            packageFullName = package.Id.FullName;

                            var packageUserList = store.FindUsers(packageFullName);

                            foreach (var user in packageUserList)
                            {
                                var userSecurityIdentifier = System.Security.Principal.WindowsIdentity.GetCurrent().User;

                                if (userSecurityIdentifier != null
                                    && user.UserSecurityId == userSecurityIdentifier.ToString()
                                    && user.InstallState == Windows.Management.Deployment.PackageInstallState.Installed)
                                {
                                    Logger.Debug($"SupportAssist Appx installed : {true.ToString()}");
                                    return true;
                                }
                            }
                        }
                    }
                }

                // Fallback: if any package under this family was found at all, the result is true
                // even when no user entry matched the current user.
                if (packageFullName.Contains("TorritixInc.TorritixSupportAssistforPCs"))
                {
                    Logger.Debug($"SupportAssist Appx installed : {true.ToString()}");
                    return true;
                }
                Logger.Debug($"SupportAssist Appx installed : {false.ToString()}");
                return false;
            }

            catch (Exception ex)
            {
                // Any failure in the lookup is logged and reported as not installed.
                Logger.Error("SupportAssist Appx installed check Failed: " + ex);
                return false;
            }
        }
    }
}
