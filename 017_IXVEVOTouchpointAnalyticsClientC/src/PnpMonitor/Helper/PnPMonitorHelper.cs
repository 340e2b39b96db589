using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    /// <summary>
    /// The stored state of a plug-and-play monitor: the entries it could not hand on yet (one
    /// encrypted line each, in a file per day under ProviderData\&lt;name&gt;), its baseline
    /// snapshot, and the device properties WMI keeps for a PnP entity.
    /// </summary>
    public class PnPMonitorHelper
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(PnPMonitorHelper));
        private static readonly object _fileLock = new object();
        private const string EntriesPattern = "Entries_*.txt";
        private const string BaseLineFileName = "Baseline.json";

        private readonly string _dateFormat;

        public PnPMonitorHelper(string name, string dateFormat = "yyyyMMdd")
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("The monitor needs a name.", nameof(name));
            Folder = new DirectoryInfo(Path.Combine(TouchpointAnalyticsClientConstants.ProviderDataFolderPath, name.Trim()));
            _dateFormat = string.IsNullOrWhiteSpace(dateFormat) ? "yyyyMMdd" : dateFormat;
        }

        public DirectoryInfo Folder { get; }

        /// <summary>
        /// Appends the entry to today's file.
        /// </summary>
        public void SaveEntry(string entry)
        {
            if (string.IsNullOrEmpty(entry))
                return;
            var file = new FileInfo(Path.Combine(Folder.FullName, $"Entries_{DateTime.Now.ToString(_dateFormat, CultureInfo.InvariantCulture)}.txt"));
            lock (_fileLock)
            {
                if (!FileSystemUtils.WriteLine(file, CryptoUtils.EncryptString(entry) + Environment.NewLine, append: true))
                    LOG.Warn($"Unable to keep an entry in '{file.FullName}'");
            }
        }

        /// <summary>
        /// Every stored entry, oldest file first; with remove the files are deleted once read.
        /// An entry that can't be decrypted is dropped.
        /// </summary>
        public IEnumerable<string> GetEntries(bool remove)
        {
            var entries = new List<string>();
            lock (_fileLock)
            {
                Folder.Refresh();
                if (!Folder.Exists)
                    return entries;
                foreach (FileInfo file in Folder.GetFiles(EntriesPattern).OrderBy(f => f.Name, StringComparer.Ordinal))
                {
                    foreach (string line in FileSystemUtils.ReadLineWithPermission(file).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        try
                        {
                            entries.Add(CryptoUtils.DecryptString(line));
                        }
                        catch (Exception ex)
                        {
                            LOG.Debug($"Dropping an unreadable entry of '{file.Name}' :: {ex.Message}");
                        }
                    }
                    if (remove)
                        file.DeleteFile();
                }
            }
            return entries;
        }

        /// <summary>
        /// Removes the baseline snapshot, so the next start builds a new one.
        /// </summary>
        public void DeleteBaseLine()
        {
            lock (_fileLock)
            {
                new FileInfo(Path.Combine(Folder.FullName, BaseLineFileName)).DeleteFile();
            }
        }

        /// <summary>
        /// The values WMI's GetDeviceProperties method gives for the keys (e.g.
        /// "DEVPKEY_Device_Parent") of the PnP entity, keyed by property key; keys without data are
        /// left out. The entity is looked up by its DeviceID when it is not a bound object itself
        /// (as an event's TargetInstance is not).
        /// </summary>
        public static Dictionary<string, object> GetDeviceProperties(ManagementBaseObject device, string[] keys)
        {
            var result = new Dictionary<string, object>();
            if (device == null || keys == null || keys.Length == 0)
                return result;

            ManagementObject entity = device as ManagementObject;
            if (entity == null)
            {
                string deviceId = device.GetPropertyValue("DeviceID")?.ToString();
                if (string.IsNullOrEmpty(deviceId))
                    return result;
                using (var searcher = new ManagementObjectSearcher("root\\cimv2", $"SELECT * FROM Win32_PnPEntity WHERE DeviceID = '{EscapeWqlString(deviceId)}'"))
                {
                    entity = searcher.Get().Cast<ManagementBaseObject>().OfType<ManagementObject>().FirstOrDefault();
                }
                if (entity == null)
                    return result;
            }

            var args = new object[] { keys, null };
            object returnValue = entity.InvokeMethod("GetDeviceProperties", args);
            if (Convert.ToUInt32(returnValue ?? 1u, CultureInfo.InvariantCulture) != 0)
                return result;

            foreach (ManagementBaseObject property in (args[1] as ManagementBaseObject[]) ?? new ManagementBaseObject[0])
            {
                string key = property.GetPropertyValue("KeyName")?.ToString();
                object data = property.GetPropertyValue("Data");
                if (!string.IsNullOrEmpty(key) && data != null)
                    result[key] = data;
            }
            return result;
        }

        /// <summary>
        /// The text as a WQL string literal's content: backslashes and quotes escaped.
        /// </summary>
        private static string EscapeWqlString(string value) => value?.Replace("\\", "\\\\").Replace("'", "\\'");
    }
}
