/*
 * Builds activity-history entries for network-optimization and performance-tuning scans whose
 * modification time falls inside a date range. Each public method reads the shared commercial
 * setting into isCommercial, opens a UnitOfWork transaction, walks the clean-type scan rows, pairs
 * each with the fix-type row that has the same ScanningID, and sums their detail counts into a
 * ScanResult. GetLaunchContext and GetSREScanFinalResult turn raw text into display values, and
 * UpdateSoftwareScanDetails decides from the launch context and an entitlement check whether an
 * entry joins the list. On any exception the method logs, rolls back and returns whatever entries
 * were gathered so far.
 */
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.Persistence.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.DomainModel;
using Unity;
using OptimizeNetwork = Torritix.Services.SupportAssist.Persistence.IoTEntities.OptimizeNetwork;
using OptimizeNetworkDetails = Torritix.Services.SupportAssist.Persistence.IoTEntities.OptimizeNetworkDetails;
using TunePerformance = Torritix.Services.SupportAssist.Persistence.IoTEntities.TunePerformance;
using TunePerformanceDetails = Torritix.Services.SupportAssist.Persistence.IoTEntities.TunePerformanceDetails;

namespace Torritix.Services.SupportAssist.DataAccessLayer {
    /// <summary>
    /// This class handles the Database access
    /// </summary>
    public partial class DataAccess : IDataAccess {
        #region Activity history

        /// <summary>
        /// Both date bounds are inclusive, so a clean row modified exactly at endDate is included;
        /// with no matching rows the result is an empty list.
        /// </summary>
        public List<ScanResult> GetOptimizeNetworkHistory(DateTime startDate, DateTime endDate) {
            List<ScanResult> softwareScanDetails = new List<ScanResult>();
            try {
                // isCommercial is true only when the setting is non-empty and parses as true;
                // non-boolean text makes Convert.ToBoolean throw, which lands in the catch and
                // yields an empty list.
                string optimizeSetting = GetAppSettingValue(EAppSetting.CommercialApplicable);
                isCommercial = (!string.IsNullOrEmpty(optimizeSetting) && Convert.ToBoolean(optimizeSetting));

                // Every read below runs inside this transaction, which is ended by Complete on
                // success or by Rollback in the catch.
                UnitOfWork.BeginTransaction();

                // Only clean-type rows drive the loop; fix rows are reached only through the
                // ScanningID of a clean row, so a fix run with no clean row never produces an
                // entry.
                foreach (var data in UnitOfWork.OptimizeNetwork.GetAll().Where(x =>
                x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() >= startDate &&
                x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() <= endDate &&
                x.ScanType == (ScanType.Clean).ToString())) {
                    // SingleOrDefault throws if two rows share a ScanningID and scan type, and
                    // that aborts the whole history through the catch; fixDataScan is null when no
                    // fix run was recorded.
                    OptimizeNetwork cleanDataScan = UnitOfWork.OptimizeNetwork.GetAll().Where(x => x.ScanningID == data.ScanningID && x.ScanType == (ScanType.Clean).ToString()).SingleOrDefault();
                    OptimizeNetwork fixDataScan = UnitOfWork.OptimizeNetwork.GetAll().Where(x => x.ScanningID == data.ScanningID && x.ScanType == (ScanType.Fix).ToString()).SingleOrDefault();

                    // A detail set is null when its parent row is missing and empty when the
                    // parent exists without details; the branches below treat these two cases
                    // differently.
                    IEnumerable<OptimizeNetworkDetails> cleanScanDetails = cleanDataScan != null ? UnitOfWork.OptimizeNetworkDetails.GetAll().Where(x => x.OptimizeNetwork.ID == cleanDataScan.ID) : null;
                    IEnumerable<OptimizeNetworkDetails> fixScanDetails = fixDataScan != null ? UnitOfWork.OptimizeNetworkDetails.GetAll().Where(x => x.OptimizeNetwork.ID == fixDataScan.ID) : null;

                    // Both runs have details: the fix status wins unless it is empty, and the time
                    // comes from the fix row. For example, clean detail counts 3 and 2 give
                    // OptimizationsAvailable 5, and a single fix detail of 2 gives
                    // OptimizationsDone 2 and one ScanIdAndCount with that detail's ID and Count.
                    if (cleanScanDetails != null && cleanScanDetails.ToList().Count != 0 && fixScanDetails != null && fixScanDetails.ToList().Count != 0) {
                        ScanResult scanData = new ScanResult() {
                            ScanName = "OPTIMIZENETWORK",
                            Type = (string.IsNullOrEmpty(cleanDataScan.DIY)) ? "SCAN" : cleanDataScan.DIY,
                            Triggered = GetLaunchContext(cleanDataScan.LaunchContext),
                            FinalResult = (!string.IsNullOrEmpty(fixDataScan.Status)) ? GetSREScanFinalResult(fixDataScan.Status) : GetSREScanFinalResult(cleanDataScan.Status),
                            Time = fixDataScan.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                            OptimizationsAvailable = cleanScanDetails == null ? 0 : Convert.ToInt32(cleanScanDetails.Select(y => y.Count).Sum()),
                            OptimizationsDone = fixScanDetails == null ? 0 : Convert.ToInt32(fixScanDetails.Select(y => y.Count).Sum()),
                            ScanIdAndCountList = fixScanDetails != null ? fixScanDetails.GroupBy(x => new { x.ID, x.Count }).Select(ScanResult => new ScanIdAndCount { Count = ScanResult.Key.Count, Id = ScanResult.Key.ID }).ToList() : null
                        };
                        // Passing true means a user-launched entry is kept only if the
                        // user-launched feature passes the entitlement check.
                        UpdateSoftwareScanDetails(scanData, cleanDataScan.LaunchContext, true, ESupportAssistFeatures.OptimizeNetworkUserLaunched, ESupportAssistFeatures.OptimizeNetworkAutomaticallyLaunched, softwareScanDetails);
                    } else if (cleanScanDetails != null && cleanScanDetails.ToList().Count != 0 && fixScanDetails == null && isCommercial) {
                        // Reached only in commercial mode when the clean run has details and no
                        // fix row exists at all; the entry reports what was found, with zero done
                        // and no ID list.
                        ScanResult scanData = new ScanResult() {
                            ScanName = "OPTIMIZENETWORK",
                            Type = (string.IsNullOrEmpty(cleanDataScan.DIY)) ? "SCAN" : cleanDataScan.DIY,
                            Triggered = GetLaunchContext(cleanDataScan.LaunchContext),
                            FinalResult = GetSREScanFinalResult(cleanDataScan.Status),
                            Time = cleanDataScan.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                            OptimizationsAvailable = cleanScanDetails == null ? 0 : Convert.ToInt32(cleanScanDetails.Select(y => y.Count).Sum()),
                            OptimizationsDone = 0,
                            ScanIdAndCountList = null
                        };
                        UpdateSoftwareScanDetails(scanData, cleanDataScan.LaunchContext, true, ESupportAssistFeatures.OptimizeNetworkUserLaunched, ESupportAssistFeatures.OptimizeNetworkAutomaticallyLaunched, softwareScanDetails);
                    } else {
                        // Covers every other case: clean run without details, a fix row that
                        // exists but has no details, or a missing fix row outside commercial mode.
                        // Counts are zero and the clean row supplies status and time.
                        ScanResult scanData = new ScanResult() {
                            ScanName = "OPTIMIZENETWORK",
                            Type = (string.IsNullOrEmpty(cleanDataScan.DIY)) ? "SCAN" : cleanDataScan.DIY,
                            Triggered = GetLaunchContext(cleanDataScan.LaunchContext),
                            FinalResult = GetSREScanFinalResult(cleanDataScan.Status),
                            Time = cleanDataScan.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                            OptimizationsAvailable = 0,
                            OptimizationsDone = 0,
                            ScanIdAndCountList = null
                        };
                        // Passing false lets a user-launched entry with no detail counts skip the
                        // entitlement check.
                        UpdateSoftwareScanDetails(scanData, cleanDataScan.LaunchContext, false, ESupportAssistFeatures.OptimizeNetworkUserLaunched, ESupportAssistFeatures.OptimizeNetworkAutomaticallyLaunched, softwareScanDetails);
                    }
                }
                // Entries are returned only after the transaction completes; a failure in Complete
                // also goes to the catch.
                UnitOfWork.Complete();
                return softwareScanDetails;
            } catch (Exception exception) {
                // Only the exception message is logged, and the list returned below can hold the
                // entries built before the failure.
                Logger.Error("An exception occured during Reading the GetOptimizeNetworkHistory : " + exception.Message);
                UnitOfWork.Rollback();
            }
            return softwareScanDetails;
        }

        /// <summary>
        /// Same pairing and branch rules as GetOptimizeNetworkHistory, applied to the
        /// TunePerformance and TunePerformanceDetails tables, with the TunePerformance feature pair
        /// used for the entitlement check.
        /// </summary>
        public List<ScanResult> GetTunePerformanceHistory(DateTime startDate, DateTime endDate) {
            List<ScanResult> softwareScanDetails = new List<ScanResult>();
            try {
                // Sets the shared isCommercial field again, so the branch below reflects the
                // setting at the time of this call.
                string optimizeSetting = GetAppSettingValue(EAppSetting.CommercialApplicable);
                isCommercial = (!string.IsNullOrEmpty(optimizeSetting) && Convert.ToBoolean(optimizeSetting));

                UnitOfWork.BeginTransaction();

                // Clean-type rows inside the inclusive date range drive the loop; each yields at
                // most one entry.
                foreach (var data in UnitOfWork.TunePerformance.GetAll().Where(x =>
                x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() >= startDate &&
                x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() <= endDate &&
                x.ScanType == (ScanType.Clean).ToString())) {
                    TunePerformance cleanDataScan = UnitOfWork.TunePerformance.GetAll().Where(x => x.ScanningID == data.ScanningID && x.ScanType == (ScanType.Clean).ToString()).SingleOrDefault();
                    TunePerformance fixDataScan = UnitOfWork.TunePerformance.GetAll().Where(x => x.ScanningID == data.ScanningID && x.ScanType == (ScanType.Fix).ToString()).SingleOrDefault();

                    IEnumerable<TunePerformanceDetails> cleanScanDetails = cleanDataScan != null ? UnitOfWork.TunePerformanceDetails.GetAll().Where(x => x.TunePerformance.ID == cleanDataScan.ID) : null;
                    IEnumerable<TunePerformanceDetails> fixScanDetails = fixDataScan != null ? UnitOfWork.TunePerformanceDetails.GetAll().Where(x => x.TunePerformance.ID == fixDataScan.ID) : null;

                    // Example: clean details 4 and 1 with fix details 4 and 1 give 5 available and
                    // 5 done, with status and time taken from the fix row when its status is
                    // non-empty.
                    if (cleanScanDetails != null && cleanScanDetails.ToList().Count != 0 && fixScanDetails != null && fixScanDetails.ToList().Count != 0) {
                        ScanResult scanData = new ScanResult() {
                            ScanName = "TUNEPERFORMANCE",
                            Type = (string.IsNullOrEmpty(cleanDataScan.DIY)) ? "SCAN" : cleanDataScan.DIY,
                            Triggered = GetLaunchContext(cleanDataScan.LaunchContext),
                            FinalResult = (!string.IsNullOrEmpty(fixDataScan.Status)) ? GetSREScanFinalResult(fixDataScan.Status) : GetSREScanFinalResult(cleanDataScan.Status),
                            Time = fixDataScan.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                            OptimizationsAvailable = cleanScanDetails == null ? 0 : Convert.ToInt32(cleanScanDetails.Select(y => y.Count).Sum()),
                            OptimizationsDone = fixScanDetails == null ? 0 : Convert.ToInt32(fixScanDetails.Select(y => y.Count).Sum()),
                            ScanIdAndCountList = fixScanDetails != null ? fixScanDetails.GroupBy(x => new { x.ID, x.Count }).Select(ScanResult => new ScanIdAndCount { Count = ScanResult.Key.Count, Id = ScanResult.Key.ID }).ToList() : null
                        };
                        UpdateSoftwareScanDetails(scanData, cleanDataScan.LaunchContext, true, ESupportAssistFeatures.TunePerformanceUserLaunched, ESupportAssistFeatures.TunePerformanceAutomaticallyLaunched, softwareScanDetails);
                    } else if (cleanScanDetails != null && cleanScanDetails.ToList().Count != 0 && fixScanDetails == null && isCommercial) {
                        // Commercial-only case where no fix row exists for this ScanningID; done
                        // is reported as zero.
                        ScanResult scanData = new ScanResult() {
                            ScanName = "TUNEPERFORMANCE",
                            Type = (string.IsNullOrEmpty(cleanDataScan.DIY)) ? "SCAN" : cleanDataScan.DIY,
                            Triggered = GetLaunchContext(cleanDataScan.LaunchContext),
                            FinalResult = GetSREScanFinalResult(cleanDataScan.Status),
                            Time = cleanDataScan.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                            OptimizationsAvailable = cleanScanDetails == null ? 0 : Convert.ToInt32(cleanScanDetails.Select(y => y.Count).Sum()),
                            OptimizationsDone = 0,
                            ScanIdAndCountList = null
                        };
                        UpdateSoftwareScanDetails(scanData, cleanDataScan.LaunchContext, true, ESupportAssistFeatures.TunePerformanceUserLaunched, ESupportAssistFeatures.TunePerformanceAutomaticallyLaunched, softwareScanDetails);
                    } else {
                        // A fix row without details also ends here, so its status and time are
                        // ignored in favour of the clean row.
                        ScanResult scanData = new ScanResult() {
                            ScanName = "TUNEPERFORMANCE",
                            Type = (string.IsNullOrEmpty(cleanDataScan.DIY)) ? "SCAN" : cleanDataScan.DIY,
                            Triggered = GetLaunchContext(cleanDataScan.LaunchContext),
                            FinalResult = GetSREScanFinalResult(cleanDataScan.Status),
                            Time = cleanDataScan.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                            OptimizationsAvailable = 0,
                            OptimizationsDone = 0,
                            ScanIdAndCountList = null
                        };
                        UpdateSoftwareScanDetails(scanData, cleanDataScan.LaunchContext, false, ESupportAssistFeatures.TunePerformanceUserLaunched, ESupportAssistFeatures.TunePerformanceAutomaticallyLaunched, softwareScanDetails);
                    }
                }
                // Commits the read transaction before handing back the list.
                UnitOfWork.Complete();
                return softwareScanDetails;
            } catch (Exception exception) {
                // After logging and rollback the partially filled list is still returned by the
                // statement below.
                Logger.Error("An exception occured during Reading the GetTunePerformanceHistory : " + exception.Message);
                UnitOfWork.Rollback();
            }
            return softwareScanDetails;
        }


        /// <summary>
        /// Exact matches are tested before substring matches: "UserRequestPortal" or "user" in any
        /// case gives MANUAL, text containing AUTONotification gives SCHEDULED, text containing
        /// WEBPortal gives WEB, and anything else is upper-cased, so "launcherUser" becomes
        /// "LAUNCHERUSER". Null or empty yields an empty string.
        /// </summary>
        private string GetLaunchContext(string launchContext) {
            if (string.IsNullOrEmpty(launchContext))
                return string.Empty;
            //Logic to mask the launch context values to AD notification & User request
            else if (launchContext.Equals(LaunchContext.UserRequestPortal.ToString(), StringComparison.InvariantCultureIgnoreCase) || launchContext.Equals("User", StringComparison.InvariantCultureIgnoreCase)) {
                return "MANUAL";
            } else if (launchContext.ToLower().Contains(LaunchContext.AUTONotification.ToString().ToLower())) {
                return "SCHEDULED";
            } else if (launchContext.ToLower().Contains(LaunchContext.WEBPortal.ToString().ToLower())) {
                return "WEB";
            }
            return launchContext.ToUpper();
        }

        /// <summary>
        /// Adds scanData to the caller's list in place and returns that same list. Only the
        /// contexts UserRequestPortal and LauncherUser, compared without case, count as
        /// user-launched; "User", null and every other value go through the automatic-feature
        /// entitlement check.
        /// </summary>
        private List<ScanResult> UpdateSoftwareScanDetails(ScanResult scanData, string launchContext, bool isScanResultDetailsAvailable, ESupportAssistFeatures eSupportAssistFeaturesUserLaunchContext, ESupportAssistFeatures eSupportAssistFeatures, List<ScanResult> softwareScanDetails) {

            if (string.Equals(launchContext, LaunchContext.UserRequestPortal.ToString(), StringComparison.InvariantCultureIgnoreCase)
                || string.Equals(launchContext, LaunchContext.LauncherUser.ToString(), StringComparison.InvariantCultureIgnoreCase)) {

                // A user-launched entry without detail counts is added with no entitlement check
                // at all.
                if (!isScanResultDetailsAvailable) {
                    softwareScanDetails.Add(scanData);

                } else if (IsFeatureAvailableForEntitlementCheck(eSupportAssistFeaturesUserLaunchContext)) {
                    // A user-launched entry with detail counts needs the user-launched feature to
                    // pass the entitlement check.
                    softwareScanDetails.Add(scanData);
                }
            } else if (IsFeatureAvailableForEntitlementCheck(eSupportAssistFeatures)) {
                // Non-user contexts need the automatically-launched feature to pass; otherwise the
                // entry is silently dropped.
                softwareScanDetails.Add(scanData);
            }
            return softwareScanDetails;
        }

        /// <summary>
        /// Null or empty status gives an empty string; any status containing "complete" in any
        /// case, such as "CompletedWithErrors", collapses to "COMPLETE", and other text is
        /// upper-cased, so "failed" becomes "FAILED".
        /// </summary>
        private string GetSREScanFinalResult(string finalStatus) {
            if (string.IsNullOrEmpty(finalStatus))
                return string.Empty;

            if (finalStatus.ToLower().Contains("COMPLETE".ToLower())) {
                return "COMPLETE";
            }
            return finalStatus.ToUpper();
        }

        #endregion
    }
}
