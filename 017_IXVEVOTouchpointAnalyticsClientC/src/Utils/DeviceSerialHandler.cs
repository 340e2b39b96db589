using System;
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// Keeps the device serial number in an encrypted cache file, so WMI is asked only once.
    /// </summary>
    public static class DeviceSerialHandler
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(DeviceSerialHandler));

        public static FileInfo CacheFileInfo => new FileInfo(Path.Combine(TouchpointAnalyticsClientConstants.ProviderDataFolderPath, "ClientIdentity", "DeviceSerial.json"));

        /// <summary>
        /// The cached record, or null when there is none or it can't be read.
        /// </summary>
        public static Unit GetDataFromCachedFile()
        {
            try
            {
                FileInfo file = CacheFileInfo;
                if (!file.Exists)
                    return null;
                string json = CryptoUtils.DecryptString(FileSystemUtils.ReadLineWithPermission(file));
                return string.IsNullOrWhiteSpace(json) ? null : JsonConvert.DeserializeObject<Unit>(json);
            }
            catch (Exception ex)
            {
                LOG.Debug($"Unable to read the cached serial number :: {ex.Message}");
                return null;
            }
        }

        public static bool SetDataInCachedFile(string serialNumber)
        {
            var unit = new Unit { SerialNumber = serialNumber, DateTime = DateTime.UtcNow };
            return FileSystemUtils.WriteLine(CacheFileInfo, JsonConvert.SerializeObject(unit), plainText: false);
        }
    }
}
