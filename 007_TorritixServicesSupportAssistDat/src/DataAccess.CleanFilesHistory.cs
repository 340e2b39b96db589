/*
 * Builds clean-files history entries for a date range by pairing each Scan record with the Fix
 * record that shares its ScanningID. It sums their detail rows into ScanResult objects and hands
 * each one to UpdateSoftwareScanDetails together with the shared result list. All reads run inside
 * one UnitOfWork transaction, which is completed on success and rolled back on any exception; in
 * that case the entries gathered so far are still returned. The commercial setting is stored in
 * the isCommercial field before the loop, because it decides whether a scan that was never fixed
 * still gets its figures. A second method joins the older and DIY optimize-network histories into
 * one list.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.Logger;
using CleanFile = Torritix.Services.SupportAssist.Persistence.IoTEntities.CleanFile;
using CleanFileDetails = Torritix.Services.SupportAssist.Persistence.IoTEntities.CleanFileDetails;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// Get clean files history
        /// </summary>
        public List<ScanResult> GetCleanFilesHistory(DateTime startDate, DateTime endDate)
        {
            // Created before the try so that a failure part way through still returns the entries
            // added up to that point rather than null.
            List<ScanResult> cleanFilesResult = new List<ScanResult>();
            try
            {
                string checkCommercial = GetAppSettingValue(EAppSetting.ModelTypeCommercial);
                // A missing or empty setting means non-commercial. A non-empty value that is
                // neither "True" nor "False" makes Convert.ToBoolean throw, which is caught below
                // and yields an empty list.
                isCommercial = !string.IsNullOrEmpty(checkCommercial) && Convert.ToBoolean(checkCommercial);

                UnitOfWork.BeginTransaction();

                // Each Scan record inside the range starts one history entry. Both ends of the
                // range are inclusive, and the Unix timestamp is converted again for each bound on
                // every record.
                foreach (CleanFile data in UnitOfWork.CleanFile.GetAll().Where(x => ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(x.ModifiedTimeUnixFormat) >= startDate && ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(x.ModifiedTimeUnixFormat) <= endDate && x.ScanType == ScanType.Scan.ToString()))
                {
                    // SingleOrDefault returns null when no record matches and throws when a
                    // ScanningID has more than one Scan record. That exception ends the whole loop
                    // through the catch.
                    CleanFile cleanDataScan = UnitOfWork.CleanFile.GetAll().Where(x => x.ScanningID == data.ScanningID && x.ScanType == ScanType.Scan.ToString()).SingleOrDefault();
                    // A Fix record is optional. When it is absent, fixDataScan is null, which
                    // makes fixDetails null and allows the commercial branch below.
                    CleanFile fixDataScan = UnitOfWork.CleanFile.GetAll().Where(x => x.ScanningID == data.ScanningID && x.ScanType == ScanType.Fix.ToString()).SingleOrDefault();

                    // Details link to their parent through CleanFile.ID. The query is deferred, so
                    // each ToList and Sum below runs it again.
                    IEnumerable<CleanFileDetails> scanDetails = cleanDataScan != null ? UnitOfWork.CleanFileDetails.GetAll().Where(x => x.CleanFile.ID == cleanDataScan.ID) : null;
                    IEnumerable<CleanFileDetails> fixDetails = fixDataScan != null ? UnitOfWork.CleanFileDetails.GetAll().Where(x => x.CleanFile.ID == fixDataScan.ID) : null;
                    // A full entry is built only when both the scan and the fix have at least one
                    // detail row. A Fix record with no details, or a scan with no details, falls
                    // through to the zeroed entry in the else branch.
                    if (scanDetails != null && scanDetails.ToList().Count != 0 && fixDetails != null && fixDetails.ToList().Count != 0)
                    {
                        // The fix status wins when present, and the time comes from the fix
                        // record. For example, scan detail rows with counts 10 and 5 and sizes 20
                        // and 8 give ScannedFiles 15 and PotentialRecoveryInMB 28. The deleted
                        // lists hold one entry per distinct ID and count (or ID and size) pair,
                        // with the size stored in the Count field of ScanIdAndCount.
                        var temp = new ScanResult
                        {
                            ScanName = "CLEANFILES",
                            Type = string.IsNullOrEmpty(cleanDataScan.DIY) ? "SCAN" : cleanDataScan.DIY,
                            Triggered = GetLaunchContext(cleanDataScan.LaunchContext),
                            FinalResult = !string.IsNullOrEmpty(fixDataScan.Status) ? GetSREScanFinalResult(fixDataScan.Status) : GetSREScanFinalResult(cleanDataScan.Status),
                            Time = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(fixDataScan.ModifiedTimeUnixFormat),
                            ScannedFiles = scanDetails.Select(y => y.Count).Sum(),
                            DeletedFiles = fixDetails != null ? fixDetails.Select(y => y.Count).Sum() : 0,
                            PotentialRecoveryInMB = scanDetails.Select(y => y.Size).Sum(),
                            RecoveredStorageInMB = fixDetails != null ? fixDetails.Select(y => y.Size).Sum() : 0,
                            DeletedFilesList = fixDetails != null ? fixDetails.GroupBy(x => new { x.ID, x.Count }).Select(ScanResult => new ScanIdAndCount { Count = ScanResult.Key.Count, Id = ScanResult.Key.ID }).ToList() : null,
                            RecoveredStorageInMBList = fixDetails != null ? fixDetails.GroupBy(x => new { x.ID, x.Size }).Select(ScanResult => new ScanIdAndCount { Count = ScanResult.Key.Size, Id = ScanResult.Key.ID }).ToList() : null
                        };

                        // cleanFilesResult is passed in because this loop never adds to it
                        // directly. The flag is true here and in the scan-only branch, and false
                        // only for the zeroed entry.
                        UpdateSoftwareScanDetails(temp, cleanDataScan.LaunchContext, true, ESupportAssistFeatures.CleanFiles
                        , ESupportAssistFeatures.ScanAndClean, cleanFilesResult);
                    }
                    else if (scanDetails != null && scanDetails.ToList().Count != 0 && fixDetails == null && isCommercial)
                    {
                        // Commercial models report a scan that was never fixed. Counts and
                        // potential recovery come from the scan details, deletions are zero, and
                        // RecoveredStorageInMB is left at its default.
                        var temp = new ScanResult
                        {
                            ScanName = "CLEANFILES",
                            Type = string.IsNullOrEmpty(cleanDataScan.DIY) ? "SCAN" : cleanDataScan.DIY,
                            Triggered = GetLaunchContext(cleanDataScan.LaunchContext),
                            FinalResult = GetSREScanFinalResult(cleanDataScan.Status),
                            Time = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(cleanDataScan.ModifiedTimeUnixFormat),
                            ScannedFiles = scanDetails.Select(y => y.Count).Sum(),
                            DeletedFiles = 0,
                            PotentialRecoveryInMB = scanDetails.Select(y => y.Size).Sum(),
                            DeletedFilesList = null,
                            RecoveredStorageInMBList = null
                        };
                        UpdateSoftwareScanDetails(temp, cleanDataScan.LaunchContext, true, ESupportAssistFeatures.CleanFiles
                       , ESupportAssistFeatures.ScanAndClean, cleanFilesResult);
                    }
                    else
                    {
                        // Reached for a scan with no detail rows, a fix with no detail rows, or a
                        // non-commercial scan without a fix. All figures are zero, and the time
                        // comes from the Scan record.
                        var temp = new ScanResult
                        {
                            ScanName = "CLEANFILES",
                            Type = string.IsNullOrEmpty(cleanDataScan.DIY) ? "SCAN" : cleanDataScan.DIY,
                            Triggered = GetLaunchContext(cleanDataScan.LaunchContext),
                            FinalResult = GetSREScanFinalResult(cleanDataScan.Status),
                            Time = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(cleanDataScan.ModifiedTimeUnixFormat),
                            ScannedFiles = 0,
                            DeletedFiles = 0,
                            PotentialRecoveryInMB = 0,
                            RecoveredStorageInMB = 0,
                            DeletedFilesList = null,
                            RecoveredStorageInMBList = null
                        };
                        UpdateSoftwareScanDetails(temp, cleanDataScan.LaunchContext, false, ESupportAssistFeatures.CleanFiles
                        , ESupportAssistFeatures.ScanAndClean, cleanFilesResult);
                    }
                }
                // Reached only when every record was processed without an exception.
                UnitOfWork.Complete();
            }

            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the GetCleanFilesHistory : " + ex.Message);
                // After logging, the method returns the partial list instead of rethrowing.
                UnitOfWork.Rollback();
            }
            return cleanFilesResult;
        }

        /// <summary>
        /// Get the combined optimize network history
        /// </summary>
        public List<ScanResult> GetAggregatedOptimizeNetworkHistory(DateTime startDate, DateTime endDate)
        {
            // Old results are added first, then DIY ones. Callers get them in that order, with no
            // sorting or duplicate removal across the two sources.
            List<ScanResult> resultData = new List<ScanResult>();

            try
            {
                List<ScanResult> optimizeNetworkOldResult = GetOptimizeNetworkHistory(startDate, endDate);
                // A null or empty list from either source is skipped, so one empty source does not
                // hide the other.
                if (optimizeNetworkOldResult != null && optimizeNetworkOldResult.Count > 0)
                {
                    resultData.AddRange(optimizeNetworkOldResult.ToList());
                }

                List<ScanResult> optimizeNetworkNewResults = GetDIYOptimizeNetworkHistory(startDate, endDate);
                if (optimizeNetworkNewResults != null && optimizeNetworkNewResults.Count > 0)
                {
                    resultData.AddRange(optimizeNetworkNewResults.ToList());
                }
            }
            catch (Exception ex)
            {
                // If the second call throws, the entries already added from the first are kept,
                // since the list is returned after the catch.
                Logger.Error("An exception occured during GetAggregatedOptimizeNetworkHistory : " + ex.Message);
                UnitOfWork.Rollback();
            }

            return resultData;
        }
    }
}
