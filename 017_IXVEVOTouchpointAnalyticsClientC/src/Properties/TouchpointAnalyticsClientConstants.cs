using System;
using System.IO;
using System.Reflection;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Properties
{
    /// <summary>
    /// Folders, file names and endpoints of the Touchpoint Analytics client. The data folder is
    /// under %ProgramData% and the install folder under %ProgramFiles% (the variables Windows sets;
    /// elsewhere they may be set to point the client at other folders).
    /// </summary>
    public static partial class TouchpointAnalyticsClientConstants
    {
        private const string ProductFolder = "IXVEVO Touchpoint Analytics Client";

        public static string CommonDataFolderPath =>
            Path.Combine(SpecialFolder("ProgramData", Environment.SpecialFolder.CommonApplicationData), "IXVEVO", ProductFolder);

        public static string ProgramFilesFolder =>
            Path.Combine(SpecialFolder("ProgramFiles", Environment.SpecialFolder.ProgramFiles), "IXVEVO", ProductFolder);

        public static string ProviderDataFolderPath => Path.Combine(CommonDataFolderPath, "ProviderData");

        public static string MRUFolderPath => Path.Combine(CommonDataFolderPath, "MRU");

        public static string PINSET_FOLDER => Path.Combine(CommonDataFolderPath, "Pinset");

        /// <summary>
        /// Pin list file names; {0} takes the version number.
        /// </summary>
        public const string ROOT_PINSET_FILENAME = "root_pinset{0}.json";

        public const string LEAF_PINSET_FILENAME = "leaf_pinset{0}.json";

        /// <summary>
        /// MRU identities (file names under MRUFolderPath) of the callers of HttpHandler.
        /// </summary>
        public const string TAConfigurationMRUFile = "TAConfiguration.xml";

        public const string ConsentConfigurationMRUFile = "ConsentConfiguration.xml";

        public const string DiscoveryServiceMruFile = "DiscoveryService.xml";

        public const string CertPinningPinset = "CertPinningPinset.xml";

        /// <summary>
        /// Smart-support MRU file name; {0} takes a GUID.
        /// </summary>
        public const string SmartSupprtConfigurationMRU = "mru-{0}.xml";

        public const string DAAS_REGISTRY_PATH = "SOFTWARE\\MellaDor";

        public const string MellaDorPolicyRegistryPath = "SOFTWARE\\Policies\\MellaDor";

        public const string InstallerExeName = "TouchpointAnalyticsClientInstaller.exe";

        /// <summary>
        /// "major.minor" of this library's version, the version slot of the config URL.
        /// </summary>
        public static string ApplicationMajorMinorVersion
        {
            get
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                return $"{version.Major}.{version.Minor}";
            }
        }

        /// <summary>
        /// Pin list endpoints: config "certificatePinning.rootPinsetUrl"/"leafPinsetUrl", else the
        /// built-in ones for the environment.
        /// </summary>
        public static string RootPinsetURL => ReadConfig("certificatePinning.rootPinsetUrl") ??
            $"https://downloads.ta-config.example/pinset/{GetPinsetEnvironment()}/{string.Format(ROOT_PINSET_FILENAME, string.Empty)}";

        public static string LeafPinsetURL => ReadConfig("certificatePinning.leafPinsetUrl") ??
            $"https://downloads.ta-config.example/pinset/{GetPinsetEnvironment()}/{string.Format(LEAF_PINSET_FILENAME, string.Empty)}";

        /// <summary>
        /// The machine's TA_ENV lower-cased, "production" when unset.
        /// </summary>
        public static string GetPinsetEnvironment()
        {
            string env = Environment.GetEnvironmentVariable("TA_ENV", EnvironmentVariableTarget.Machine);
            return string.IsNullOrWhiteSpace(env) ? "production" : env.Trim().ToLower();
        }

        private static string SpecialFolder(string variable, Environment.SpecialFolder folder)
        {
            string path = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(path) ? Environment.GetFolderPath(folder) : path;
        }

        private static string ReadConfig(string path)
        {
            try
            {
                string value = TaConfigurationFile.Instance.ReadString(path);
                return string.IsNullOrWhiteSpace(value) ? null : value;
            }
            catch (Exception)
            {
                // No configuration loaded yet.
                return null;
            }
        }
    }
}
