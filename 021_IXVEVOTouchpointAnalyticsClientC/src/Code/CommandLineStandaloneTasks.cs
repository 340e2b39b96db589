using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using log4net;
using Microsoft.Win32;

namespace TouchpointAnalyticsClientCore.Code.TouchpointAnalyticsClient.Core
{
    /// <summary>
    /// The client's maintenance switches (--install, --uninstall, --prepare-update,
    /// --finalize-update, --set-account). What the installer records goes under
    /// HKLM\SOFTWARE\MellaDor\IXVEVO Touchpoint Analytics Client (64-bit view): Version, Deployers
    /// (comma-separated; a subpackage is the deployer that installed the client), AccountName.
    /// </summary>
    public static class CommandLineStandaloneTasks
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(CommandLineStandaloneTasks));

        /// <summary>
        /// Scheduler folder of the service (ClientScheduler) and the stored configuration.
        /// </summary>
        private static string SchedulerFolder => Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "Scheduler");

        private static string StoredConfigurationFolder => Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "Configuration");

        /// <summary>
        /// args: the main executable, then the subpackage (either may be missing; other switches
        /// are skipped). Records the executable's version and the subpackage.
        /// </summary>
        public static void Install(string[] args)
        {
            string[] values = (args ?? new string[0]).TakeWhile(a => !a.StartsWith("--", StringComparison.Ordinal)).ToArray();
            string executable = values.Length > 0 ? values[0] : Assembly.GetExecutingAssembly().Location;
            Directory.CreateDirectory(TouchpointAnalyticsClientConstants.CommonDataFolderPath);
            Register(VersionOf(executable), values.Length > 1 ? values[1] : null);
        }

        /// <summary>
        /// Removes what the installation recorded: the installer's registry key, the service's
        /// schedule and the stored configuration.
        /// </summary>
        public static void Uninstall()
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                hklm.DeleteSubKeyTree(InstallerRegistryPath, false);
            }
            DeleteFolder(SchedulerFolder);
            DeleteFolder(StoredConfigurationFolder);
            LOG.Info("Installation records removed.");
        }

        /// <summary>
        /// Drops the stored configuration, so the updated installation starts from its own config
        /// (the configuration's location holds the version).
        /// </summary>
        public static void PrepareUpdate()
        {
            DeleteFolder(StoredConfigurationFolder);
            LOG.Info("Stored configuration removed for the update.");
        }

        /// <summary>
        /// args: the subpackage (may be missing). Records this (updated) program's version and the
        /// subpackage.
        /// </summary>
        public static void FinalizeUpdate(string[] args)
        {
            string subpackage = (args ?? new string[0]).TakeWhile(a => !a.StartsWith("--", StringComparison.Ordinal)).FirstOrDefault();
            Register(VersionOf(Assembly.GetExecutingAssembly().Location), subpackage);
        }

        public static void SetAccountName(string accountName)
        {
            using (RegistryKey key = OpenInstallerKey())
            {
                key.SetValue("AccountName", accountName ?? string.Empty);
            }
            LOG.Info($"Account name set to [{accountName}]");
        }

        private static string InstallerRegistryPath => TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils.TaInstallerUtils.InstallerRegistryPath;

        private static RegistryKey OpenInstallerKey()
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                return hklm.CreateSubKey(InstallerRegistryPath);
            }
        }

        private static void Register(string version, string subpackage)
        {
            using (RegistryKey key = OpenInstallerKey())
            {
                key.SetValue("Version", version);
                if (!string.IsNullOrWhiteSpace(subpackage))
                {
                    var deployers = (key.GetValue("Deployers") as string ?? string.Empty)
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(d => d.Trim()).ToList();
                    if (!deployers.Contains(subpackage.Trim(), StringComparer.OrdinalIgnoreCase))
                        deployers.Add(subpackage.Trim());
                    key.SetValue("Deployers", string.Join(",", deployers));
                }
            }
            LOG.Info($"Installed version [{version}], subpackage [{subpackage}]");
        }

        /// <summary>
        /// The file version of the program, else its assembly version.
        /// </summary>
        private static string VersionOf(string executable)
        {
            string version = File.Exists(executable) ? FileVersionInfo.GetVersionInfo(executable).FileVersion : null;
            return string.IsNullOrWhiteSpace(version) ? Assembly.GetExecutingAssembly().GetName().Version.ToString() : version;
        }

        internal static void DeleteFolder(string folder)
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }
    }
}
