using System;
using Microsoft.Win32;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class RegistryUtils
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(RegistryUtils));

        /// <summary>
        /// Opens the key read-only in the given view; null when it is missing or can't be opened.
        /// </summary>
        public static RegistryKey OpenRegistry(RegistryHive hive, RegistryView view, string keyPath)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
                {
                    return baseKey.OpenSubKey(keyPath, false);
                }
            }
            catch (Exception ex)
            {
                LOG.Debug($"Unable to open '{hive}\\{keyPath}' :: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// The value as text, or null when the key or value is missing.
        /// </summary>
        public static string ReadValue(RegistryKey key, string name)
        {
            return key?.GetValue(name)?.ToString();
        }

        /// <summary>
        /// The value converted to T, or default(T) when the key or value is missing or can't be
        /// converted.
        /// </summary>
        public static T ReadValue<T>(RegistryKey key, string name)
        {
            try
            {
                object value = key?.GetValue(name);
                if (value == null)
                    return default(T);
                if (value is T typed)
                    return typed;
                return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                LOG.Debug($"Unable to read '{name}' :: {ex.Message}");
                return default(T);
            }
        }

        /// <summary>
        /// The value of hive\keyPath\name (64-bit view) converted to T, or null when the key or
        /// value is missing or can't be converted.
        /// </summary>
        public static object ReadValue<T>(RegistryHive hive, string keyPath, string name)
        {
            using (RegistryKey key = OpenRegistry(hive, RegistryView.Registry64, keyPath))
            {
                object value = key?.GetValue(name);
                try
                {
                    return value == null || value is T ? value : Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    LOG.Debug($"Unable to read '{name}' :: {ex.Message}");
                    return null;
                }
            }
        }
    }
}
