/*
 * Answers questions about the local machine, such as processor architecture, Windows version, BIOS
 * details and running processes, by reading environment variables, Environment.OSVersion and WMI
 * queries through System.Management. Every member is static and stateless apart from the shared
 * logger. IsTorritixManufacturer calls GetBiosDetails and matches on the manufacturer string it
 * returns. The WMI-based members catch every exception, log it, and return a default (false, empty
 * strings or DateTime.MinValue), so callers never see a thrown error from them.
 */
using Torritix.Services.SupportAssist.Logger;
using System;
using System.Linq;
using System.Management;

namespace Torritix.Services.SupportAssist.UtilityFiles
{
    public static class SystemUtility
    {
        /// <summary>
        /// Shared by every catch block below; it is the only record of why a query returned its
        /// default.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SystemUtility), "");

        /// <summary>
        /// Value of windows OS build number
        /// </summary>
        public enum OSVersion
        {
            /// <summary>
            /// Values are Windows build numbers, and IsUWPOS compares the third part of the WMI
            /// version string against RS3 (16299).
            /// </summary>
            TH2 = 10586,
            RS1 = 14393,
            RS2 = 15063,
            RS3 = 16299,
            RS4 = 17134,
            /// <summary>
            /// WIN10RS1 and WIN10RS3 alias RS1 and RS3 with the same numbers, so ToString on 14393
            /// may print either name.
            /// </summary>
            WIN10RS1 = 14393,
            WIN10RS3 = 16299
        }

        /// <summary>
        /// Property to identify OS architecture
        /// </summary>
        public static bool Is64Bit
        {
            get
            {
                bool OS = false;
                // Reads the machine-level variable, so a process-level override does not change
                // the result. It returns true for any non-null value that lacks "x86" (for example
                // "AMD64" or "ARM64") and false when the variable is missing; the Contains check
                // is case-sensitive.
                string OsArchitecture = System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine);
                if (OsArchitecture != null && !(OsArchitecture.Contains("x86")))
                {
                    OS = true;
                }
                return OS;
            }
        }

        /// <summary>
        /// Support assist Agent registry key location
        /// </summary>
        public static string SupportAssistAgentKey
        {
            get { return @"SOFTWARE\Torritix\SupportAssistBusinessClient"; }
        }

        /// <summary>
        /// SA-ProManage Registry Key Location(only for pro)
        /// </summary>
        public static string SupportAssistAgentKeyForProManage
        {
            get { return @"SOFTWARE\Torritix\SupportAssist ProManage"; }
        }

        /// <summary>
        /// SA-Registry Key Location(only for consumer) 
        /// </summary>
        public static string SupportAssistAgentKeyForConsumer
        {
            get { return @"SOFTWARE\Torritix\SupportAssistAgent"; }
        }

        /// <summary>
        /// This property indicates whether the Remediate UI instance is running
        /// </summary>
        public static bool IsRemediateUIRunning
        {
            get
            {
                try
                {
                    ManagementObjectSearcher processSeacher =
                         new ManagementObjectSearcher("SELECT * FROM Win32_Process Where Name='SupportAssist.exe'");
                    //Get All running SupportAssist.exe instances
                    if (processSeacher.Get().Count > 0)
                    {
                        int remediateInstanceCount = 0;
                        // Processes whose CommandLine property is null are dropped before
                        // conversion, so they never count toward the total.
                        foreach (string commandline in from obj in processSeacher.Get().Cast<ManagementBaseObject>().Where(obj => obj.Properties["CommandLine"].Value != null)
                                                       select Convert.ToString(obj.Properties["CommandLine"].Value))
                        {
                            // Upper-casing makes the match case-insensitive, so "/remediate" and
                            // "REMEDIATE" both count.
                            if (commandline.ToUpper().Contains("REMEDIATE"))
                            {
                                remediateInstanceCount++;
                                // Only a second match returns true: one SupportAssist.exe with
                                // "remediate" in its command line gives false, and two give true.
                                if (remediateInstanceCount > 1) // return true if more than one instance is running
                                    return true;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Any WMI or access failure lands here and the property falls through to
                    // false.
                    Logger.Error(string.Format("Error occurred in IsRemediateUIRunning property: {0}", exception));
                }
                return false;
            }
        }

        /// <summary>
        /// Check The OS Version is with in our control or not 
        /// </summary>
        /// <returns></returns>
        public static bool checkOSVersion()
        {
            bool isOSVersionValid = false;
            OperatingSystem osInfo = Environment.OSVersion;
            Version versionInfo = osInfo.Version;
            if (osInfo.Platform == PlatformID.Win32Windows)
            {
                // Windows 98
                return isOSVersionValid;
            }
            if (osInfo.Platform == PlatformID.Win32NT)
            {
                // On Win32NT, 6.2 and 6.3 pass, 6.1 and lower 6.x fail, and 10.x passes; any other
                // major version, such as 5 or 11, gives false.
                switch (versionInfo.Major)
                {
                    case 6:
                        if (versionInfo.Minor >= 2)
                            isOSVersionValid = true;
                        break;
                    case 10:
                        isOSVersionValid = true;
                        break;
                    default:
                        isOSVersionValid = false;
                        break;
                }
            }
            return isOSVersionValid;
        }

        /// <summary>
        /// This is to check whether OS is UWP or not
        /// </summary>
        /// <returns></returns>
        public static bool IsUWPOS()
        {
            string OS_Version = string.Empty;
            string[] OsVersion;
            string query = "SELECT * FROM Win32_OperatingSystem";
            bool IsUWP = false;
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
                ManagementObjectCollection queryCollection = searcher.Get();

                if (queryCollection.Count > 0)
                {
                    foreach (ManagementObject m in queryCollection)
                    {
                        OsVersion = ((ManagementObject)m)["Version"].ToString().Split('.');
                        // For a version string such as "10.0.17134", the parts are 10, 0 and
                        // 17134; 17134 >= 16299 gives true, while "10.0.15063" gives false. A
                        // build above 32767 makes Convert.ToInt16 throw OverflowException, which
                        // the catch turns into false.
                        if ((OsVersion.Length >= 3) && (Convert.ToInt16(OsVersion[0]) == 10) && (Convert.ToInt16(OsVersion[2]) >= Convert.ToInt16(OSVersion.RS3)))
                        {
                            IsUWP = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                Logger.Error("Error occured while checking OsVersion");

                // IsUWP is still false here, because setting it to true is followed at once by
                // break, so no later conversion can throw after it.
                return IsUWP;
            }
            return IsUWP;
        }

        /// <summary>
        /// This function is to get the Bios Details
        /// </summary>
        /// <returns>Tuple containing BiosVersion, Manufacturer, ReleaseDate</returns>
        public static Tuple<string, string, DateTime> GetBiosDetails()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher();
            string BIOS_SCOPE = @"root\CIMV2";
            string biosVersion = string.Empty;
            string biosManufacturer = string.Empty;
            DateTime biosReleaseDate = DateTime.MinValue;
            try
            {
                ConnectionOptions options = new ConnectionOptions();
                // The connection waits at most 20 seconds; a failed Connect throws into the catch,
                // which leaves all three results at their defaults.
                options.Timeout = new TimeSpan(0, 0, 20);
                options.Authentication = AuthenticationLevel.Unchanged;
                options.EnablePrivileges = false;
                options.Impersonation = ImpersonationLevel.Impersonate;
                ManagementScope scope = new ManagementScope(BIOS_SCOPE);
                scope.Options = options;
                searcher.Scope = scope;
                searcher.Scope.Connect();

                //Query system for BIOS information
                searcher.Query = new ObjectQuery("SELECT * FROM Win32_BIOS");
                ManagementObjectCollection queryCollection = searcher.Get();

                // If WMI returns more than one Win32_BIOS instance, each pass overwrites the
                // values, so the last instance wins; with none, the empty defaults are returned.
                foreach (ManagementObject m in queryCollection)
                {
                    biosVersion = m["SMBIOSBIOSVersion"] != null ? m["SMBIOSBIOSVersion"].ToString() : string.Empty;
                    biosManufacturer = m["Manufacturer"] != null ? m["Manufacturer"].ToString() : string.Empty;
                    var releaseDate = m["ReleaseDate"] != null ? m["ReleaseDate"].ToString() : string.Empty;
                    // ReleaseDate arrives as a CIM DATETIME string, which
                    // ManagementDateTimeConverter parses; when it is absent, the date stays
                    // DateTime.MinValue.
                    if (!string.IsNullOrEmpty(releaseDate))
                        biosReleaseDate = ManagementDateTimeConverter.ToDateTime(releaseDate);
                }
            }
            catch (Exception biosGetException)
            {
                // Only the exception message is logged, and whatever fields were set before the
                // failure are still returned.
                Logger.Error(string.Format("An exception occured while Geting Bios : {0}", biosGetException.Message));
            }

            return new Tuple<string, string, DateTime>(biosVersion, biosManufacturer, biosReleaseDate);
        }

        /// <summary>
        /// This function is to check whether the manufacturer is Torritix \ Cyberel
        /// </summary>
        /// <returns></returns>
        public static bool IsTorritixManufacturer()
        {
            Tuple<string, string, DateTime> biosobj = GetBiosDetails();
            // GetBiosDetails as shown always returns a tuple whose manufacturer is at least an
            // empty string, so the null branch is not reached and an empty manufacturer yields
            // false.
            string manufactOfAWare = biosobj != null ? biosobj.Item2.ToLower() : string.Empty;

            // The match is on lower-cased substrings, so a manufacturer such as "Torritix Inc."
            // becomes "torritix inc." and returns true.
            return ((manufactOfAWare.Contains("torritix") || manufactOfAWare.Contains("cyberel")) ? true : false);
        }

    }
}
