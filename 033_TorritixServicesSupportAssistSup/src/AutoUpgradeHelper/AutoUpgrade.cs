// The agent's updates from its update server (AutoUpdateSettings.FtpServerUrl): a newer agent, the
// antivirus hash databases, the driver-model catalog and the periodic configuration files. Every
// downloaded package must pass the signature check before it is used or started.
//
// What the update server holds (file names under FtpServerUrl):
// - SupportAssistAgentVersion.txt: the version of the newest agent (one line, e.g. "4.1.0.12");
// - SupportAssistInstaller.exe: the installer of that agent;
// - HashDb.zip: the hash databases as Base_<version>.db and Update_<version>.db (and optionally a
//   SupportAssistAgentConfiguration.xml); a heartbeat reply may name another address of the package;
// - DriverModel.zip: the driver-model catalog;
// - SupportAssistPeriodicUpdate.zip: the periodic configuration files (SupportAssistAgentConfiguration.xml,
//   SupportAssistOutOfPlanConfiguration.xml, SupportAssistFeatureSettings.xml).
namespace Torritix.Services.SupportAssist.AutoUpgradeHelper
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Xml;
    using System.Xml.Serialization;
    using Torritix.Services.SupportAssist.DataAccessLayer;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.SecurityUtility;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
    using Unity;

    public interface IAutoUpdate
    {
        /// <summary>
        /// True when the update server offers an agent newer than the given version.
        /// </summary>
        bool CheckForHigherVersion(string installedVersion);

        /// <summary>
        /// Starts the installer of a newer agent when there is one.
        /// </summary>
        void TriggerAutoUpdate(string installedVersion);

        /// <summary>
        /// Fetches the hash databases when the server's versions differ from the given ones: the new
        /// database records and the configuration the package carries come back through the out
        /// parameters. url: the package's address, or empty for the update server's.
        /// </summary>
        bool UpdateHashDb(string baseHashDbVersion, string updateHashDbVersion, out AntiVirusHashDb baseHashDb, out AntiVirusHashDb updateHashDb, out SupportAssistAgentConfiguration configuration, string url);

        void DownloadExtractDriverModelCabFile();

        /// <summary>
        /// False when the configuration excludes this agent version from the diagnostics engine (SRE).
        /// </summary>
        bool IsSREEnabled(string installedVersion);

        /// <summary>
        /// True when the configuration turns on the driver update SDK ("Bradbury").
        /// </summary>
        bool IsBradburyEnabled();
    }

    /// <summary>
    /// Reads and writes the periodic configuration files of a folder.
    /// </summary>
    public interface IConfigurationReaderWriter
    {
        SupportAssistAgentConfiguration Read(string directory);

        SupportAssistOutofPlanConfiguration ReadOOPConfiguration(string directory);

        SupportAssistFeatureSettings ReadFeatureSettings(string directory);

        void Write(SupportAssistAgentConfiguration configuration, string directory);
    }

    /// <summary>
    /// The periodic configuration package: fetched into the download folder, checked and unpacked there.
    /// </summary>
    public interface ISupportAssistInstallerPackage
    {
        bool CreateTemporaryDownloadDirectory();

        bool DownloadPeriodicUpdateFiles();

        bool ValidatePeriodicUpdateFileCertificate();

        SupportAssistAgentConfiguration DeCompressPeriodicUpdateFile();
    }

    public class ConfigurationReaderWriter : IConfigurationReaderWriter
    {
        public const string AgentConfigurationFile = "SupportAssistAgentConfiguration.xml";

        public const string OutOfPlanConfigurationFile = "SupportAssistOutOfPlanConfiguration.xml";

        public const string FeatureSettingsFile = "SupportAssistFeatureSettings.xml";

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ConfigurationReaderWriter), string.Empty);

        public SupportAssistAgentConfiguration Read(string directory)
        {
            return ReadFile<SupportAssistAgentConfiguration>(directory, AgentConfigurationFile);
        }

        public SupportAssistOutofPlanConfiguration ReadOOPConfiguration(string directory)
        {
            return ReadFile<SupportAssistOutofPlanConfiguration>(directory, OutOfPlanConfigurationFile);
        }

        public SupportAssistFeatureSettings ReadFeatureSettings(string directory)
        {
            return ReadFile<SupportAssistFeatureSettings>(directory, FeatureSettingsFile);
        }

        public void Write(SupportAssistAgentConfiguration configuration, string directory)
        {
            Directory.CreateDirectory(directory);
            using (var writer = new StreamWriter(Path.Combine(directory, AgentConfigurationFile)))
            {
                new XmlSerializer(typeof(SupportAssistAgentConfiguration)).Serialize(writer, configuration);
            }
        }

        /// <summary>
        /// The file's content; null when the folder has no such file or it can't be read.
        /// </summary>
        private static T ReadFile<T>(string directory, string fileName) where T : class
        {
            string path = Path.Combine(directory ?? string.Empty, fileName);
            if (!File.Exists(path))
            {
                return null;
            }
            try
            {
                using (var reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to read " + path, ex);
                return null;
            }
        }
    }

    public class AutoUpgrade : IAutoUpdate
    {
        private const string VersionFile = "SupportAssistAgentVersion.txt";

        private const string InstallerFile = "SupportAssistInstaller.exe";

        private const string HashDbPackage = "HashDb.zip";

        private const string DriverModelPackage = "DriverModel.zip";

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(AutoUpgrade), string.Empty);

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public IAutoUpdateSettings AutoUpdateSettings { get; set; }

        [Dependency]
        public IConfigurationReaderWriter ConfigurationReaderWriter { get; set; }

        [Dependency]
        public IServiceWindowLauncher ServiceWindowLauncher { get; set; }

        public bool CheckForHigherVersion(string installedVersion)
        {
            try
            {
                string offered = DownloadText(VersionFile);
                bool isHigher = Version.TryParse(offered, out Version serverVersion)
                    && Version.TryParse(installedVersion, out Version current)
                    && serverVersion > current;
                Logger.Info($"Agent version on the update server: {offered}, installed: {installedVersion}, newer: {isHigher}");
                return isHigher;
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to read the agent version of the update server: " + ex.Message);
                return false;
            }
        }

        public void TriggerAutoUpdate(string installedVersion)
        {
            if (!CheckForHigherVersion(installedVersion))
            {
                return;
            }
            string installer = Download(ServerFile(InstallerFile), InstallerFile);
            if (installer != null && CertificateUtility.ValidateCertificateSignatureAndSubject(installer))
            {
                ServiceWindowLauncher.StartProcess(Path.GetDirectoryName(installer), InstallerFile, EProcessArgument.Autoupdate.ToString(), false);
            }
            else
            {
                Logger.Error("The downloaded installer failed the signature check; no update started");
            }
        }

        public bool UpdateHashDb(string baseHashDbVersion, string updateHashDbVersion, out AntiVirusHashDb baseHashDb, out AntiVirusHashDb updateHashDb, out SupportAssistAgentConfiguration configuration, string url)
        {
            baseHashDb = null;
            updateHashDb = null;
            configuration = null;
            string folder = ExtractSignedPackage(string.IsNullOrEmpty(url) ? ServerFile(HashDbPackage) : url, HashDbPackage, "HashDb");
            if (folder == null)
            {
                return false;
            }
            configuration = ConfigurationReaderWriter.Read(folder);
            baseHashDb = FindHashDb(folder, "Base", EHashEbType.Base);
            updateHashDb = FindHashDb(folder, "Update", EHashEbType.Update);
            bool isNew = (baseHashDb != null && baseHashDb.Version != baseHashDbVersion) || (updateHashDb != null && updateHashDb.Version != updateHashDbVersion);
            Logger.Info($"Hash databases of the package: base {baseHashDb?.Version}, update {updateHashDb?.Version}, new: {isNew}");
            return isNew;
        }

        public void DownloadExtractDriverModelCabFile()
        {
            ExtractSignedPackage(ServerFile(DriverModelPackage), DriverModelPackage, "DriverModel");
        }

        public bool IsSREEnabled(string installedVersion)
        {
            string[] excluded = DataAccess.GetConfigurationDetails()?.PeriodicConfiguration?.SreExcludeVersions;
            return excluded == null || !excluded.Any(version => string.Equals(version, installedVersion, StringComparison.OrdinalIgnoreCase));
        }

        public bool IsBradburyEnabled()
        {
            return DataAccess.GetConfigurationDetails()?.PeriodicConfiguration?.IsBradburyEnabled ?? false;
        }

        private string ServerFile(string fileName)
        {
            return (AutoUpdateSettings.FtpServerUrl ?? string.Empty).TrimEnd('/') + "/" + fileName;
        }

        private string DownloadText(string fileName)
        {
            using (var client = new WebClient())
            {
                return client.DownloadString(ServerFile(fileName)).Trim();
            }
        }

        /// <summary>
        /// The downloaded file in the download folder; null when the download failed.
        /// </summary>
        private string Download(string url, string fileName)
        {
            string path = Path.Combine(AutoUpdateSettings.TemporaryDownloadPath, fileName);
            return SupportAssistInstallerPackage.DownloadPackage(url, path, WebRequest.DefaultWebProxy, out bool isNetworkError) ? path : null;
        }

        /// <summary>
        /// Downloads a package, checks its signature and unpacks it into a folder of the agent's data
        /// folder; the folder, or null when a step failed.
        /// </summary>
        private string ExtractSignedPackage(string url, string fileName, string folderName)
        {
            try
            {
                string package = Download(url, fileName);
                if (package == null)
                {
                    Logger.Error("Unable to download " + url);
                    return null;
                }
                if (!CertificateUtility.ValidateCertificateSignatureAndSubject(package))
                {
                    Logger.Error(fileName + " failed the signature check");
                    return null;
                }
                string folder = Path.Combine(ApplicationConstant.AgentDataFolder, folderName);
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                ZipFile.ExtractToDirectory(package, folder);
                return folder;
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to update " + fileName, ex);
                return null;
            }
        }

        private static AntiVirusHashDb FindHashDb(string folder, string prefix, EHashEbType type)
        {
            FileInfo file = new DirectoryInfo(folder).GetFiles(prefix + "_*.db").OrderByDescending(f => f.Name).FirstOrDefault();
            return file == null ? null : new AntiVirusHashDb
            {
                DbType = type,
                Version = Path.GetFileNameWithoutExtension(file.Name).Substring(prefix.Length + 1),
                Path = file.FullName,
                LastUpdatedDate = DateTime.Now
            };
        }
    }

    public class PeriodicUpdatePackage : ISupportAssistInstallerPackage
    {
        private const string PackageFile = "SupportAssistPeriodicUpdate.zip";

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(PeriodicUpdatePackage), string.Empty);

        [Dependency]
        public IAutoUpdateSettings AutoUpdateSettings { get; set; }

        [Dependency]
        public IConfigurationReaderWriter ConfigurationReaderWriter { get; set; }

        private string PackagePath => Path.Combine(AutoUpdateSettings.TemporaryDownloadPath, PackageFile);

        public bool CreateTemporaryDownloadDirectory()
        {
            Directory.CreateDirectory(AutoUpdateSettings.TemporaryDownloadPath);
            return Directory.Exists(AutoUpdateSettings.TemporaryDownloadPath);
        }

        public bool DownloadPeriodicUpdateFiles()
        {
            string url = (AutoUpdateSettings.FtpServerUrl ?? string.Empty).TrimEnd('/') + "/" + PackageFile;
            return SupportAssistInstallerPackage.DownloadPackage(url, PackagePath, WebRequest.DefaultWebProxy, out bool isNetworkError);
        }

        public bool ValidatePeriodicUpdateFileCertificate()
        {
            return CertificateUtility.ValidateCertificateSignatureAndSubject(PackagePath);
        }

        public SupportAssistAgentConfiguration DeCompressPeriodicUpdateFile()
        {
            using (ZipArchive archive = ZipFile.OpenRead(PackagePath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries.Where(e => !string.IsNullOrEmpty(e.Name)))
                {
                    entry.ExtractToFile(Path.Combine(AutoUpdateSettings.TemporaryDownloadPath, entry.Name), true);
                }
            }
            Logger.Info("Periodic configuration unpacked into " + AutoUpdateSettings.TemporaryDownloadPath);
            return ConfigurationReaderWriter.Read(AutoUpdateSettings.TemporaryDownloadPath);
        }
    }
}
