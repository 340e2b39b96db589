/*
 * Every read and write maps its RegistryEnum to a subkey path through KeyOf and opens that path
 * under the base key from BootstrapperUtility. Writes always store strings, and reads turn the
 * stored object into the requested type with Convert.ChangeType, so a value written from a bool
 * comes back through its text. The DDV folder lookups skip these methods and read the DDV key by
 * its path.
 */
using System;
using Microsoft.Win32;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.Repository
{
    /// <summary>
    /// The agent's registry values (HKLM, 64-bit view). The keys the RegistryEnum names: Application and
    /// SupportAssistSettings the agent's own key; ClientKey the edition's key of the settings
    /// (Consumer/Commercial/PromanageRegistryKey, else the agent's key); ProductInstallationFolder the
    /// PC-Doctor key; TORRITIXClient the remote-help client's key. The DDV collector's folders come from
    /// its key, else (archive) from the DDV settings.
    /// </summary>
    public class RegistryRepository : IRepository
    {
        public const string AgentKey = @"SOFTWARE\Torritix\SupportAssistAgent";

        public const string PcDoctorKey = @"SOFTWARE\PC-Doctor\PC-Doctor for Windows";

        public const string TorritixClientKey = @"SOFTWARE\Torritix\TorritixClient";

        public const string DDVKey = @"SOFTWARE\Torritix\DDV";

        /// <summary>
        /// May be null; KeyOf then uses the agent key for ClientKey, and GetDDVArchiveDirectory
        /// falls back to an empty string.
        /// </summary>
        private readonly IAppSettings _appSettings;

        /// <summary>
        /// The parameterless constructor takes the application's shared settings.
        /// </summary>
        public RegistryRepository()
            : this(ApplicationConfiguration.AppSettings)
        {
        }

        public RegistryRepository(IAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        public bool IsWin10S
        {
            // A missing key or value reads as null and compares unequal, so the property is false;
            // the comparison ignores case.
            get { return string.Equals(GetValue<string>(RegistryEnum.Application, "IsWin10S"), bool.TrueString, StringComparison.OrdinalIgnoreCase); }
            // bool.ToString writes "True" or "False", which the getter matches without regard to
            // case.
            set { SetValue("IsWin10S", value.ToString()); }
        }

        public T GetValue<T>(RegistryEnum registryKey, string name)
        {
            // OpenSubKey gives null for an absent key; the null-conditional below then yields
            // default(T) instead of throwing.
            using (RegistryKey key = BootstrapperUtility.GetBaseRegistryValue().OpenSubKey(KeyOf(registryKey)))
            {
                object value = key?.GetValue(name);
                // Example: a stored "5" read as int gives 5, while text that doesn't parse makes
                // ChangeType throw.
                return value == null ? default(T) : (T)Convert.ChangeType(value, typeof(T));
            }
        }

        public void SetValue<T>(string name, T value)
        {
            SetValue(RegistryEnum.Application, name, value);
        }

        public void SetValue<T>(RegistryEnum registryKey, string name, T value)
        {
            // CreateSubKey opens the key, or creates it when absent, so a write to a missing key
            // still succeeds.
            using (RegistryKey key = BootstrapperUtility.GetBaseRegistryValue().CreateSubKey(KeyOf(registryKey)))
            {
                // A null value is written as an empty string, so the value name always exists
                // after a write.
                key.SetValue(name, Convert.ToString(value) ?? string.Empty, RegistryValueKind.String);
            }
        }

        public string GetDDVArchiveDirectory()
        {
            string archive = BootstrapperUtility.GetPropertyValue(DDVKey, "ArchiveDirectory");
            // A non-empty archive value from the DDV key wins; otherwise the configured DDV data
            // directory is used, then an empty string.
            return string.IsNullOrEmpty(archive) ? _appSettings?.DDVSettings?.DDVDataDirectory ?? string.Empty : archive;
        }

        public string GetDDVInstallDirectory()
        {
            return BootstrapperUtility.GetPropertyValue(DDVKey, "InstallDir");
        }

        private string KeyOf(RegistryEnum registryKey)
        {
            switch (registryKey)
            {
                case RegistryEnum.ClientKey:
                    // When several flags are set, Promanage takes precedence over Commercial,
                    // which takes precedence over Consumer.
                    string editionKey = _appSettings == null ? null
                        : _appSettings.IsPromanage ? _appSettings.PromanageRegistryKey
                        : _appSettings.IsCommercial ? _appSettings.CommercialRegistryKey
                        : _appSettings.ConsumerRegistryKey;
                    // An edition whose registry key is not configured falls back to the agent key.
                    return string.IsNullOrEmpty(editionKey) ? AgentKey : editionKey;
                case RegistryEnum.ProductInstallationFolder:
                    return PcDoctorKey;
                case RegistryEnum.TORRITIXClient:
                    return TorritixClientKey;
                // Application, SupportAssistSettings and any other value land on the agent key.
                default:
                    return AgentKey;
            }
        }
    }
}
