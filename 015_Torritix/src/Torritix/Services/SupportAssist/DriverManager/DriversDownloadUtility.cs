using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using eSupport.Common.Client.Core;
using eSupport.Common.Client.DownloadManager;
using Microsoft.Win32;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DriverManager.AuxilaryHelpers;
using Torritix.Services.SupportAssist.DriverManager.Core;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using File = eSupport.Common.Client.DownloadManager.File;
using DlmDownloadManager = eSupport.Common.Client.DownloadManager.DownloadManager;
using InvalidFileException = eSupport.Common.Client.Core.InvalidFileException;

namespace Torritix.Services.SupportAssist.DriverManager
{
    /// <summary>
    /// The driver manager's bookkeeping: saves scans to the database, hands files to the download manager (010),
    /// keeps the restore points, the update service's failure count, the install logs and the install reports
    /// sent to the eSupport log.
    /// </summary>
    public class DriversDownloadUtility : IDriversDownloadUtility
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DriversDownloadUtility), "");

        /// <summary>Failed support checks of the update service after which it is no longer asked again.</summary>
        private const int BradburyRetryLimit = 3;

        private const string SystemRestoreKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\SystemRestore";

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>Driver statistics (CSV of DriversStaticalRecordInfo rows) for the BSOD filter; none when null.</summary>
        public string DriverStatisticsFile { get; set; }

        /// <summary>
        /// Saves a scan (its handler and source from DriverManagerState) with one driver row per update file, whose
        /// local folder is the manual driver folder (ManualDriverLocalFolder under the common application data);
        /// returns those rows.
        /// </summary>
        public List<DriverDetails> SaveDriversUpdate(IDriverScanResult driverScanResult, EDriverScanStatus installationStatus, EDriverScanType scanType)
        {
            List<Updates> updates = driverScanResult?.Updates ?? new List<Updates>();
            string localFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DataAccess.GetConstantValue(EConstants.ManualDriverLocalFolder.ToString()));
            List<DriverDetails> drivers = updates.SelectMany(update => (update.DriverFiles ?? new List<DriverFiles>()).Select(file => new DriverDetails
            {
                ScanPnpId = update.ScanPnpId,
                CatalogPnpId = update.CatalogPnpId,
                DriverTorritixVersion = update.DriverTorritixVersion,
                DeviceDescription = update.DeviceDescription,
                DriverId = update.DriverId,
                DriverTitle = update.DriverTitle,
                DriverReleaseDate = update.DriverReleaseDate,
                DriverLastUpdateDate = update.DriverLastUpdateDate,
                DriverDescription = update.DriverDescription,
                DriverIsCertified = update.DriverIsCertified,
                DriverCategory = update.DriverCategory,
                DriverCategoryName = update.DriverCategoryName,
                DriverType = update.DriverType,
                DriverTypeName = update.DriverTypeName,
                ScanVersion = update.ScanVersion,
                CatalogVersion = update.CatalogVersion,
                RebootRequired = update.RebootRequired,
                DriverImportanceLevel = update.DriverImportanceLevel,
                Dependencies = update.Dependencies,
                DriverUniqeID = file.Id,
                Type = file.Type,
                DriverSize = file.Size.ToString(CultureInfo.InvariantCulture),
                DriverFormat = file.Format,
                FileName = file.FileName,
                DownloadUrl = file.DownloadUrl,
                IsManual = file.IsMup,
                ImportantUrl = file.ImportantUrl,
                HashAlgorithm = file.HashAlgorithm,
                HashValue = file.HashValue,
                IsInventoryComponent = file.IsInventoryComponent,
                SortOrder = file.SortOrder,
                ComponentIdMatchingInventory = file.ComponentIdMatchingInventory,
                InventoryVersion = file.InventoryVersion,
                IsDependency = file.IsDependency,
                HasDependency = file.HasDependency,
                IsDockUpdate = file.IsDockUpdate,
                IsIsvLocked = file.IsIsvLocked,
                PluginId = file.PluginId ?? update.PluginId,
                SharedModules = file.SharedModules ?? update.SharedModules,
                LocalFolder = localFolder
            })).ToList();

            DataAccess.SaveDriverDetails(new DriverScanDetails
            {
                ScanType = scanType,
                ScanHandler = DriverManagerState.Handler == EDriverScanSupport.Supported.ToString() ? EDriverScanHandler.BDB.ToString() : EDriverScanHandler.DND.ToString(),
                ScanSource = DriverManagerState.Source,
                AvailableDriversForUpdate = updates.Count,
                Status = installationStatus
            }, drivers);
            return drivers;
        }

        /// <summary>Writes a log (*.txt, one line per driver) of an install run to the driver log folder.</summary>
        public void GenerateDriverInstallFeedFile(List<DriverDetails> driverDetails, bool isManualInstallation = false)
        {
            try
            {
                Directory.CreateDirectory(ApplicationConstant.DriverLogFilePath);
                StringBuilder feed = new StringBuilder();
                foreach (DriverDetails driver in driverDetails ?? new List<DriverDetails>())
                {
                    feed.AppendLine(string.Join("\t", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                        isManualInstallation ? "Manual" : "Auto", driver.RecordID, driver.DriverId, driver.DriverTitle, driver.DriverTorritixVersion, driver.FileName));
                }
                string name = string.Format("DriverInstall_{0:yyyyMMddHHmmssfff}.txt", DateTime.Now);
                System.IO.File.AppendAllText(Path.Combine(ApplicationConstant.DriverLogFilePath, name), feed.ToString());
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while writing the driver install feed file", ex);
            }
        }

        /// <summary>
        /// Creates a Windows restore point (WMI SystemRestore) and records it in a free (or the oldest) slot of
        /// the database's restore points; null when it could not be created.
        /// </summary>
        public RestorePoint CreateRestorePoint()
        {
            try
            {
                string name = "SupportAssist driver installation " + DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                using (ManagementClass systemRestore = new ManagementClass(@"\\.\root\default", "SystemRestore", null))
                {
                    // 10 = device driver install, 100 = begin system change.
                    object result = systemRestore.InvokeMethod("CreateRestorePoint", new object[] { name, 10u, 100u });
                    if (Convert.ToUInt32(result) != 0)
                    {
                        Logger.Error("System restore point was not created: " + result);
                        return null;
                    }
                }
                uint sequenceNumber = SystemRestoreSequenceNumbers().DefaultIfEmpty(0u).Max();
                RestorePoint slot = DataAccess.GetRestorePointDetails()?.OrderBy(point => point.IsUsed).ThenBy(point => point.ModifiedTime).FirstOrDefault();
                if (slot == null)
                {
                    Logger.Error("No restore point slot in the database");
                    return null;
                }
                slot.Name = name;
                slot.IsUsed = true;
                slot.SequenceNumber = sequenceNumber;
                slot.ModifiedTime = DateTime.Now;
                DataAccess.UpdateRestorePoint(slot);
                DriverManagerState.IsRestorePointCreated = true;
                return slot;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while creating the restore point", ex);
                return null;
            }
        }

        /// <summary>The recorded restore point of that name, else the latest one; null when none is recorded.</summary>
        public RestorePoint GetRestorePoint(string RestorepointName = null)
        {
            List<RestorePoint> used = (DataAccess.GetRestorePointDetails() ?? new List<RestorePoint>()).Where(point => point.IsUsed).ToList();
            return string.IsNullOrEmpty(RestorepointName)
                ? used.OrderByDescending(point => point.ModifiedTime).FirstOrDefault()
                : used.FirstOrDefault(point => point.Name == RestorepointName);
        }

        /// <summary>Creates a restore point when system restore is turned on.</summary>
        public RestorePoint ConfigureRestorePoint(out bool isSystemRestoreEnabled)
        {
            DriverManagerState.IsRestorePointCreated = false;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SystemRestoreKey))
            {
                isSystemRestoreEnabled = key != null && Convert.ToInt32(key.GetValue("RPSessionInterval", 0)) != 0;
            }
            if (!isSystemRestoreEnabled)
            {
                Logger.Info("System restore is turned off; no restore point is created");
                return null;
            }
            return CreateRestorePoint();
        }

        /// <summary>Hands the files to the download manager: auto-install or download for manual install.</summary>
        public ServiceResponse InitializeDriverDownloadAndInstallation(EDriverDownloadAndInstallation eDriverDownloadAndInstallation, IEnumerable<File> fileList)
        {
            ServiceResponse response = ResponseMethods.GetServiceResponse();
            DlmDownloadManager.StartDownload(new DownloadEventArgs
            {
                Action = eDriverDownloadAndInstallation == EDriverDownloadAndInstallation.MANUAL ? DownloadAction.DownloadManualInstall : DownloadAction.DownloadAndAutoInstall,
                Files = fileList.ToList()
            });
            return response;
        }

        /// <summary>Installs a downloaded file through the download checks (DnDLogic.InstallManual).</summary>
        public ServiceResponse InitializeManualDriversInstallation(string serilizdeDrivers, out string exitCode)
        {
            return DnDLogic.InstallManual(serilizdeDrivers, out exitCode);
        }

        /// <summary>
        /// Starts a download manager request for the files (JSON list of download manager files, with the
        /// characters ~ $ * standing for ? = +). A file from outside the allowed download hosts is refused.
        /// </summary>
        public void _HandleJson(string Files, bool CreateIso, bool Bootable, bool Install, bool ManualInstall)
        {
            List<File> files = JsonConvert.DeserializeObject<List<File>>(Files.Replace("~", "?").Replace("$", "=").Replace("*", "+"));
            if (files == null || files.Count == 0 || files.Any(file => !SecurityHelper.CheckDomain(file.Location)))
            {
                throw new InvalidFileException();
            }
            DownloadAction action = CreateIso ? (Bootable ? DownloadAction.DownloadAndCreateBootableIso : DownloadAction.DownloadAndCreateIso)
                : Install ? (ManualInstall ? DownloadAction.DownloadManualInstall : DownloadAction.DownloadAndAutoInstall)
                : DownloadAction.DownloadRAEOnly;
            DlmDownloadManager.StartDownload(new DownloadEventArgs { Action = action, Files = files });
        }

        /// <summary>An earlier support check of the update service failed, and it may be asked again.</summary>
        public bool IsBradburySupportRetryPreconditionsMet()
        {
            int retryCount;
            int.TryParse(DataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.BradburyExceptionRetryCount), out retryCount);
            return IsBradburyExceptionExists() && retryCount < BradburyRetryLimit;
        }

        public bool IsBradburyExceptionExists()
        {
            return !string.IsNullOrEmpty(DataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.BradburyException));
        }

        /// <summary>Records a failed support check: its time, and the count of failures since the last success.</summary>
        public void UpdateBradburyExceptionRetryCount()
        {
            int retryCount = 0;
            if (IsBradburyExceptionExists())
            {
                int.TryParse(DataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.BradburyExceptionRetryCount), out retryCount);
            }
            DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.BradburyExceptionRetryCount, (retryCount + 1).ToString(), false);
            DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.BradburyException, DateTime.UtcNow.ToString("o"), false);
        }

        /// <summary>The update service refused the call because another operation is running.</summary>
        public bool CheckTorritixUpdateServiceBusy(Exception exception)
        {
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                if (current is InvalidOperationException && current.Message.IndexOf("busy", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
                if (current is AggregateException aggregate && aggregate.InnerExceptions.Any(CheckTorritixUpdateServiceBusy))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Marks the drivers whose BSOD rate on this OS and platform (driver statistics file) is above zero, with
        /// the rate and version the file gives.
        /// </summary>
        public void DetermineDriverBSodRateFilter(List<DriverDetails> driverDetailsList)
        {
            if (string.IsNullOrEmpty(DriverStatisticsFile) || !System.IO.File.Exists(DriverStatisticsFile) || driverDetailsList == null)
            {
                return;
            }
            string os = BDBOSInformationWrapper.GetOSInfo().Code;
            string platform = DataAccess.GetDeviceDetails()?.Model;
            ICsvReader reader = new CsvReader();
            foreach (DriverDetails driver in driverDetailsList)
            {
                BsodRateInformation bsod = reader.GetBSODRateAndVersion(DriverStatisticsFile, os, platform, driver.DriverId);
                double rate;
                if (bsod != null && double.TryParse(bsod.BsodRate, NumberStyles.Float, CultureInfo.InvariantCulture, out rate))
                {
                    driver.BSodrate = bsod.BsodRate;
                    driver.Version = bsod.Version;
                    driver.IsBSodCausing = rate > 0;
                }
            }
        }

        /// <summary>Reports to the eSupport log that the drivers' installation starts (exitCode "Start") or ended.</summary>
        public void LogBradburyStatusToEsupport(string exitCode, List<DriverDetails> driverDetails)
        {
            foreach (DriverDetails driver in driverDetails ?? new List<DriverDetails>())
            {
                RemoteLogUpdater.Update(ServiceTagInformation.GetServiceTag(), "AutoInstall", string.Format("{0} - {1}", exitCode, driver.DriverTitle));
            }
        }

        public void LogBradburyStatusToEsupport(string exitCode, string installFileName, string log = "")
        {
            RemoteLogUpdater.Update(ServiceTagInformation.GetServiceTag(), "AutoInstall", string.Format("Exit {0}-{1}-{2}", exitCode, installFileName, log));
        }

        /// <summary>Reports a failed installation with the installer's log when it can be read.</summary>
        public void LogBradburyStatusToEsupportOnFailure(string exitCode, string installFileName, string logPath)
        {
            string log = !string.IsNullOrEmpty(logPath) && System.IO.File.Exists(logPath) ? System.IO.File.ReadAllText(logPath) : "Cannot read log file";
            LogBradburyStatusToEsupport(exitCode, installFileName, log);
        }

        /// <summary>Sequence numbers of the system's restore points (WMI).</summary>
        private static List<uint> SystemRestoreSequenceNumbers()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"\\.\root\default", "SELECT SequenceNumber FROM SystemRestore"))
            {
                return searcher.Get().Cast<ManagementBaseObject>().Select(point => Convert.ToUInt32(point["SequenceNumber"])).ToList();
            }
        }
    }
}
