using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using Torritix.Services.SupportAssist.Logger;

namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// Registry values of the agent under HKLM (64-bit view) and the install clean-up steps.
    /// </summary>
    public static class BootstrapperUtility
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(BootstrapperUtility), "");

        public static RegistryKey GetBaseRegistryValue()
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Default);
        }

        /// <summary>
        /// The value as text, or an empty string when the key or value is missing.
        /// </summary>
        public static string GetPropertyValue(string subKey, string name)
        {
            using (RegistryKey key = GetBaseRegistryValue().OpenSubKey(subKey))
            {
                return Convert.ToString(key?.GetValue(name)) ?? string.Empty;
            }
        }

        public static void SetPropertyValue(string subKey, string name, string value)
        {
            using (RegistryKey key = GetBaseRegistryValue().CreateSubKey(subKey))
            {
                key.SetValue(name, value ?? string.Empty, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Writes a new random "key" value (32 random bytes, Base64) into the given key; retried up to
        /// three times.
        /// </summary>
        public static bool GenerateRandomNumber(RegistryKey key, int attempt)
        {
            try
            {
                byte[] bytes = new byte[32];
                using (var random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(bytes);
                }
                key.SetValue("key", Convert.ToBase64String(bytes), RegistryValueKind.String);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while generating the key", ex);
                return attempt < 2 && key != null && GenerateRandomNumber(key, attempt + 1);
            }
        }

        /// <summary>
        /// Creates the secure key with a new random key value and marks the next start as the first one.
        /// </summary>
        public static void RegistryChangesOnFirstServiceStart(string agentKey, string secureKey, bool isUpgrade)
        {
            using (RegistryKey key = GetBaseRegistryValue().CreateSubKey(secureKey))
            {
                if (!GenerateRandomNumber(key, 0))
                {
                    return;
                }
            }
            SetPropertyValue(agentKey, "FirstServiceStart", "TRUE");
            SetPropertyValue(agentKey, "IsUpgrade", isUpgrade ? "TRUE" : "FALSE");
        }

        /// <summary>
        /// The minimal deployment writes FullPackageInstalled=FALSE; any other state is the full package.
        /// </summary>
        public static bool IsFullPackageInstalled()
        {
            return !"FALSE".Equals(GetPropertyValue(SystemUtility.SupportAssistAgentKeyForConsumer, "FullPackageInstalled"), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Removes the SupportAssist shortcuts from the common Start menu's Torritix folder, and the
        /// folder once it is empty.
        /// </summary>
        public static void DeleteStartMenuIconFromTorritixFolder()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs", "Torritix");
            DeleteShortcuts(folder);
            if (Directory.Exists(folder) && Directory.GetFileSystemEntries(folder).Length == 0)
            {
                Directory.Delete(folder);
            }
        }

        public static void DeleteDesktopShortcutIcon()
        {
            DeleteShortcuts(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory));
        }

        private static void DeleteShortcuts(string folder)
        {
            try
            {
                foreach (string shortcut in DirectoryUtility.GetFiles(folder, "SupportAssist*.lnk", SearchOption.TopDirectoryOnly))
                {
                    File.Delete(shortcut);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while deleting the shortcuts in " + folder, ex);
            }
        }
    }
}
