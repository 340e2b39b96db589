using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using Microsoft.Win32;

namespace TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// What the installer recorded under HKLM\SOFTWARE\MellaDor\IXVEVO Touchpoint Analytics Client
    /// (64-bit view): the deployers (comma-separated), whether the deployer gave consent, the
    /// installed version.
    /// </summary>
    public static class TaInstallerUtils
    {
        public const string InstallerRegistryPath = "SOFTWARE\\MellaDor\\IXVEVO Touchpoint Analytics Client";

        public static string Deployers => Read("Deployers");

        public static bool HasDeployerConsent => string.Equals(Read("DeployerConsent")?.Trim(), "true", StringComparison.OrdinalIgnoreCase);

        public static string VersionInstalled => Read("Version");

        /// <summary>
        /// The deployers trimmed and lower-cased, never null.
        /// </summary>
        public static List<string> GetDeployersValueInToLower()
        {
            return (Deployers ?? string.Empty).AsEnumerableToLower(new[] { ',' }).ToList();
        }

        private static string Read(string name)
        {
            using (RegistryKey key = RegistryUtils.OpenRegistry(RegistryHive.LocalMachine, RegistryView.Registry64, InstallerRegistryPath))
            {
                return RegistryUtils.ReadValue(key, name);
            }
        }
    }
}
