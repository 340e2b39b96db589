/*
 * Reports when scans last ran by reading scan-history records through UnitOfWork repositories.
 * Each method begins a transaction, queries one or more repositories, calls Complete and then
 * shapes the rows into a result. If anything throws, it logs the message, rolls back and returns
 * null. GetDnDLastScanRecord also sets the isCommercial field. It then counts drivers from the
 * latest qualifying manual driver scan by importance level, leaving out drivers that are being
 * installed or already installed, BSOD-related drivers and gray-installed drivers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.Persistence.Repositories;
using Torritix.Services.SupportAssist.UtilityFiles;
using CleanFile = Torritix.Services.SupportAssist.Persistence.IoTEntities.CleanFile;
using TunePerformance = Torritix.Services.SupportAssist.Persistence.IoTEntities.TunePerformance;
using OptimizeNetwork = Torritix.Services.SupportAssist.Persistence.IoTEntities.OptimizeNetwork;
using AntiVirus = Torritix.Services.SupportAssist.Persistence.IoTEntities.AntiVirus;
using DriverScanDetails = Torritix.Services.SupportAssist.Persistence.IoTEntities.DriverScanDetails;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    /// <summary>
    /// Class  contains   the definitions for  DataAccess
    /// </summary>
    public partial class DataAccess : IDataAccess
    {
        #region Utilities subsystem

        /// <summary>
        ///  Gets the last scan times of the quick scans for clean files, tune performance,
        ///  optimize network and antivirus, and of the last manual driver scan that did not fail
        /// </summary>      
        public SoftwareScanLastScanTime GetLastUnformattedTimesOfScans()
        {
            // Any exception below, including one from a repository or a timestamp conversion, is
            // logged with only its message and rolled back. The method then falls through to
            // return null instead of a partly filled result.
            try
            {
                UnitOfWork.BeginTransaction();

                // For each of the four utility tables, the pick is the newest row by highest ID,
                // not by timestamp, among quick scans whose DIY field is null or empty. If no row
                // matches, the variable stays null.
                CleanFile cleanFile = UnitOfWork.CleanFile.GetAll()
                                                        .Where(c => c.ScanType == ScanType.Quick.ToString())
                                                        .OrderByDescending(x => x.ID)
                                                        .FirstOrDefault(x => string.IsNullOrEmpty(x.DIY));

                TunePerformance tunePerformance = UnitOfWork.TunePerformance.GetAll()
                                                        .Where(c => c.ScanType == ScanType.Quick.ToString())
                                                        .OrderByDescending(x => x.ID)
                                                        .FirstOrDefault(x => string.IsNullOrEmpty(x.DIY));

                OptimizeNetwork optimizeNetwork = UnitOfWork.OptimizeNetwork.GetAll()
                                                        .Where(c => c.ScanType == ScanType.Quick.ToString())
                                                        .OrderByDescending(x => x.ID)
                                                        .FirstOrDefault(x => string.IsNullOrEmpty(x.DIY));

                AntiVirus antiVirus = UnitOfWork.AntiVirus.GetAll()
                                                        .Where(c => c.ScanType == ScanType.Quick.ToString())
                                                        .OrderByDescending(x => x.ID)
                                                        .FirstOrDefault(x => string.IsNullOrEmpty(x.DIY));
                // For drivers, only manual scans count, and any status other than Failure
                // qualifies; the highest ID wins.
                var driverDetails = UnitOfWork.DriverScanDetails.GetAll()
                                              .Where(d => d.Status != EDriverScanStatus.Failure
                                              && d.ScanSource == EDriverScanSource.Manual.ToString())
                                              .OrderByDescending(x => x.ID)
                                              .FirstOrDefault();
                // FirstOrDefault has already fetched all five rows, so the transaction can be
                // completed before the times are formatted.
                UnitOfWork.Complete();
                // Each time is the record's Unix timestamp converted to a DateTime and formatted
                // with DateTime.ToString, which follows the current culture. A missing record
                // gives an empty string, so a null result means only that an exception occurred.
                var softwareScanTimings = new SoftwareScanLastScanTime
                {
                    DriversLastScanTime = driverDetails != null ? ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(driverDetails.ModifiedTimeUnixFormat).ToString() : string.Empty,
                    CleanFilesLastScanTime = cleanFile != null ? ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(cleanFile.ModifiedTimeUnixFormat).ToString() : string.Empty,
                    TunePerformanceLastScanTime = tunePerformance != null ? ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(tunePerformance.ModifiedTimeUnixFormat).ToString() : string.Empty,
                    OptimizeNetworkLastScanTime = optimizeNetwork != null ? ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(optimizeNetwork.ModifiedTimeUnixFormat).ToString() : string.Empty,
                    AntiVirusLastScanTime = antiVirus != null ? ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(antiVirus.ModifiedTimeUnixFormat).ToString() : string.Empty
                };

                return softwareScanTimings;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the GetLastUnformattedTimesOfScans : " + ex.Message);
                UnitOfWork.Rollback();
            }

            return null;
        }
        #endregion

        #region Driver Viewer

        /// <summary>
        /// This will GetLastDriverScanDetails
        /// </summary>
        /// <returns></returns>
        public DriverScanDetails GetLastDriverScanDetails()
        {
            // Starting at null makes an empty table, a table with no completed scan, and an
            // exception all return null.
            DriverScanDetails driverScanDetails = null;
            try
            {
                UnitOfWork.BeginTransaction();
                IEnumerable<DriverScanDetails> scanDetails = UnitOfWork.DriverScanDetails.GetAll();
                UnitOfWork.Complete();
                if (scanDetails.Any())
                {
                    // Only rows with status Completed count here, whatever their scan source;
                    // among them the highest ID wins.
                    driverScanDetails = scanDetails.Where(d => d.Status == EDriverScanStatus.Completed).OrderByDescending(d => d.ID).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the GetLastDriverScanDetails : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return driverScanDetails;
        }

        /// <summary>
        /// Gets the DriverScanDetails for dand history page
        /// </summary>
        /// <returns>SoftwareScanLastScanTime</returns>
        public SoftwareScanLastScanTime GetDnDLastScanRecord()
        {
            try
            {
                // A missing or empty setting means non-commercial. A value that Convert.ToBoolean
                // cannot parse throws, and the method returns null. The result goes into a field
                // rather than a local.
                string commercialSetting = GetAppSettingValue(EAppSetting.IsCommercial);
                isCommercial = (!string.IsNullOrEmpty(commercialSetting) && Convert.ToBoolean(commercialSetting));

                // lastUpgradeDate is the earliest scan time accepted. It defaults to seven days
                // ago, so without a qualifying ParseCore record it matches the seven-day window
                // used below.
                var lastUpgradeDate = DateTime.Now.AddDays(-7);
                UnitOfWork.BeginTransaction();
                // Only the first install-details row keyed ParseCoreVersion is considered.
                InstallDetails parseCoreInstallDetails = UnitOfWork.InstallDetails.GetAll().FirstOrDefault(x => x.Key == EInstallSetting.ParseCoreVersion.ToString());

                if (parseCoreInstallDetails != null)
                {
                    if (isCommercial)
                    {
                        // Here the installed version is compared with 2.1.0; new Version throws
                        // for a value without at least major and minor parts. For example, "2.0.5"
                        // and "2.1.0" qualify and move the bound to the record's modified time,
                        // while "2.2.0" leaves the seven-day default.
                        var parseCoreVersion = new Version(parseCoreInstallDetails.Value);
                        var parseCoreBaseVersion = new Version(isCommercial ? "2.1.0" : "3.3.0");
                        if (parseCoreBaseVersion.CompareTo(parseCoreVersion) >= 0)
                        {
                            // When the recorded upgrade is newer than seven days ago, scans made
                            // before it are excluded.
                            lastUpgradeDate = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(parseCoreInstallDetails.ModifiedTimeUnixFormat);
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(parseCoreInstallDetails.Value))
                        {
                            var version = new string[4];
                            version = parseCoreInstallDetails.Value.Split('.');
                            // This needs at least two numeric parts, otherwise it throws and the
                            // method returns null. Versions older than 3.3 qualify, for example
                            // "2.5.0" and "3.2.1". "3.3.0" and "4.1" do not.
                            if (Convert.ToInt32(version[0]) < 3 || (Convert.ToInt32(version[0]) == 3 && Convert.ToInt32(version[1]) < 3))
                            {
                                lastUpgradeDate = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(parseCoreInstallDetails.ModifiedTimeUnixFormat);
                            }
                        }
                    }
                }

                // The chosen scan must be within the last seven days, not earlier than
                // lastUpgradeDate, manual and not failed; the highest ID wins. For example, with
                // lastUpgradeDate three days ago, a manual scan from five days ago is rejected. If
                // nothing qualifies, driversScanDetail is null.
                var driversScanDetail = UnitOfWork.DriverScanDetails.GetAll()?
                                                   .Where(d => ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(d.ModifiedTimeUnixFormat) >= DateTime.Now.AddDays(-7)
                                                         && ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(d.ModifiedTimeUnixFormat) >= lastUpgradeDate
                                                         && d.Status != EDriverScanStatus.Failure && d.ScanSource == EDriverScanSource.Manual.ToString())
                                                   .OrderByDescending(x => x.ID).FirstOrDefault();
                // Install records with status Acknowledged, InProgress or Installed hide the
                // matching driver, matched by RecordID. The gray list additionally treats
                // JustInstalled and RebootRequired as active.
                var allDriverInstallDetails = UnitOfWork.DriverInstallDetails.GetAll();
                /*
                 *Get acknowledged drivers.
                 */
                var driverInstallDetails = allDriverInstallDetails?.Where(x =>
                   x.InstallationStatus == EDriverInstallationStatus.Acknowledged ||
                    x.InstallationStatus == EDriverInstallationStatus.InProgress ||
                    x.InstallationStatus == EDriverInstallationStatus.Installed);

                /*
                 * Get list of Grey drivers other then (Installed inprogress acknowledged)
                 * Grey driver should visible again in case of failure, validtion failure,probable success only.
                 */
                var grayDriverInstallDetails = allDriverInstallDetails?.Where(x =>
                    x.InstallationStatus == EDriverInstallationStatus.Acknowledged ||
                    x.InstallationStatus == EDriverInstallationStatus.InProgress ||
                    x.InstallationStatus == EDriverInstallationStatus.Installed ||
                    x.InstallationStatus == EDriverInstallationStatus.JustInstalled ||
                    x.InstallationStatus == EDriverInstallationStatus.RebootRequired);

                // Entries in the DriverDatabase category and those flagged IsBSodCausing are
                // dropped before both the gray detection and the counts.
                var Items = UnitOfWork.DriverDetails.GetAll()?.Where(x => x.FilterCategory != EDriverFilterCategory.DriverDatabase);
                Items = Items.Where(x => !x.IsBSodCausing);
                UnitOfWork.Complete();

                /*
                     * Consider the grayInstall driver only if all the other grey installs are failed
                     * or no other grey install has happened.
                     * the call to ToList - to avoid evaluvating the item.DriversScanDetail multiple times
                     */
                var InstalledGreyList = Items?.Where(driver =>
                        driver.FilterCategory == EDriverFilterCategory.GrayInstall &&
                         grayDriverInstallDetails?.Where(i => i.DriverDetails.RecordID == driver.RecordID).Count() > 0
                         ).GroupBy(group => group.DriverId).SelectMany(item => item).ToList();

                // A driver is counted only if all four conditions hold: it belongs to the chosen
                // scan by ID, it is not in the BSOD category, it has no active install record, and
                // it shares no DriverId with a gray-installed driver. The last condition means one
                // active gray install hides every record with that DriverId.
                var Filtered = Items?.Where(x => x.DriverScanDetails.ID == driversScanDetail?.ID &&
                    x.FilterCategory != EDriverFilterCategory.BSOD &&
                    driverInstallDetails?.Where(y => y.DriverDetails.RecordID == x.RecordID).Count() == 0
                    && InstalledGreyList?.Where(g => g.DriverId == x.DriverId).Count() == 0).ToList();

                if (isCommercial && Filtered?.Count > 0)
                {
                    // For commercial installs, only drivers whose type name matches MISEL, REL or
                    // REV are kept, with both sides lowercased so case is ignored.
                    Filtered = Filtered.Where(x => x != null && x.DriverTypeName.ToLower().EqualsAny(BradburyDriverTypeNames.MISEL.ToString().ToLower(), BradburyDriverTypeNames.REL.ToString().ToLower(), BradburyDriverTypeNames.REV.ToString().ToLower())).ToList();
                }
                // Despite their names, these hold filtered sequences that are counted below. A
                // driver whose importance level is not Recommended, Critical or Optional stays in
                // Filtered but is counted nowhere.
                var RecommendedDriversCount = Filtered?.Where(x => x.DriverImportanceLevel == EDriverImportanceLevel.Recommended.ToString());
                var CriticalDriversCount = Filtered?.Where(x => x.DriverImportanceLevel == EDriverImportanceLevel.Critical.ToString());
                var Optional = Filtered?.Where(x => x.DriverImportanceLevel == EDriverImportanceLevel.Optional.ToString());

                // DriversLastScanTime is empty when no scan qualified, and each count falls back
                // to 0 if its sequence is null.
                var LastScanTimes = new SoftwareScanLastScanTime
                {
                    DriversLastScanTime = driversScanDetail != null ? ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(driversScanDetail.ModifiedTimeUnixFormat).ToString() : string.Empty,
                    DriverRecommended = RecommendedDriversCount?.Count() ?? 0,
                    DriverCritical = CriticalDriversCount?.Count() ?? 0,
                    DriverOptional = Optional?.Count() ?? 0
                };
                return LastScanTimes;
            }
            catch (Exception ex)
            {
                // As in the other methods, the failure is logged and rolled back, and null is
                // returned.
                Logger.Error("An exception occured during Reading the GetDnDLastScanRecord : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return null;
        }
        #endregion
    }
}
