/*
 * Builds summary results for three kinds of diagnostic run (clean files, tune performance and
 * optimize network) from stored records. Each method opens a unit-of-work transaction, looks up at
 * most one Scan header row and one Fix header row for the scanning ID (and the diagnostic type,
 * where one is given), fetches the detail rows under each header, and then completes the
 * transaction. It sums detail counts and sizes into a ScanResult, taking status and end time from
 * the Fix row when it exists and from the Scan row otherwise. A caller sees one of three outcomes:
 * a filled ScanResult, an empty ScanResult when no scan header matches, or null after an
 * exception, which is logged and rolled back.
 */
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Linq;
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// Retreives the clean file scan results based on scanning ID and diagnostic type
        /// </summary>
        /// <param name="scanningID">Scanning ID</param>
        /// <param name="diy">Diagnostic type</param>
        /// <returns>Clean file result</returns>
        public ScanResult GetCleanFileResult(string scanningID, string diy)
        {
            try
            {
                // The transaction is opened before any repository read. It must end with Complete
                // on success or with Rollback in the catch.
                UnitOfWork.BeginTransaction();
                // This default object is returned unchanged when no scan header is found, so that
                // case gives an empty result rather than null.
                ScanResult result = new ScanResult();
                // SingleOrDefault gives null when no row matches and throws when more than one
                // Scan row shares this scanning ID and diagnostic type. The throw is caught below,
                // and the method then returns null.
                var scanData = UnitOfWork.CleanFile.GetAll().Where(x => x.ScanningID == scanningID && x.DIY == diy && x.ScanType == ScanType.Scan.ToString()).SingleOrDefault();
                // The Fix header is optional. Without it, deleted counts and recovered sizes are
                // 0, both lists are null, and status and end time come from the Scan row.
                var fixData = UnitOfWork.CleanFile.GetAll().Where(x => x.ScanningID == scanningID && x.DIY == diy && x.ScanType == ScanType.Fix.ToString()).SingleOrDefault();
                // Detail rows are linked to their header by the header's ID. The null check stops
                // scanData.ID from being read when there is no header.
                var scanFiles = scanData == null ? null : UnitOfWork.CleanFileDetails.GetAll()?.Where(x => x.CleanFile.ID == scanData.ID);
                var fixFiles = fixData == null ? null : UnitOfWork.CleanFileDetails.GetAll()?.Where(x => x.CleanFile.ID == fixData.ID);
                UnitOfWork.Complete();

                // scanFiles is non-null only when a scan header was found, so scanData is non-null
                // inside this block.
                if (scanFiles != null)
                {
                    // Worked example: scan details with counts 3 and 5 and sizes 10 and 20 give
                    // ScannedFiles 8 and PotentialRecoveryInMB 30. One fix detail with count 2 and
                    // size 4 gives DeletedFiles 2 and RecoveredStorageInMB 4. Each list has one
                    // entry per distinct pair of ID and count (or ID and size) among the fix
                    // details. The size list reuses ScanIdAndCount and stores the size in Count.
                    // Timestamps are Unix values, formatted as year/month/day, 24-hour time and
                    // UTC offset.
                    result = new ScanResult
                    {
                        LaunchContext = scanData.LaunchContext,
                        ScannedFiles = scanFiles.Select(y => y.Count).Sum(),
                        DeletedFiles = fixFiles == null ? 0 : fixFiles.Select(y => y.Count).Sum(),
                        PotentialRecoveryInMB = scanFiles.Select(y => y.Size).Sum(),
                        RecoveredStorageInMB = fixFiles == null ? 0 : fixFiles.Select(y => y.Size).Sum(),
                        FinalResult = fixData != null ? fixData.Status : scanData.Status,
                        StartTime = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(scanData.ModifiedTimeUnixFormat).ToString("yyyy/MM/dd HH:mm:ss zzz"),
                        EndTime = fixData == null ? ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(scanData.ModifiedTimeUnixFormat).ToString("yyyy/MM/dd HH:mm:ss zzz") : ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(fixData.ModifiedTimeUnixFormat).ToString("yyyy/MM/dd HH:mm:ss zzz"),
                        DeletedFilesList = (fixFiles != null) ? (fixFiles.GroupBy(
                           x => new { x.ID, x.Count },
                           ScanIdPair => ScanIdPair,
                           (key, ScanResult) => new ScanIdAndCount { Id = key.ID, Count = key.Count }
                           )).ToList() : null,
                        RecoveredStorageInMBList = (fixFiles != null) ? (fixFiles.GroupBy(
                           x => new { x.ID, x.Size },
                           ScanIdPair => ScanIdPair,
                           (key, ScanResult) => new ScanIdAndCount { Id = key.ID, Count = key.Size }
                           )).ToList() : null,
                    };
                }
                // This is either the filled result or, when no scan header matched, the empty
                // default.
                return result;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not its stack trace.
                Logger.Error("An exception occured during Reading the GetCleanFileResult : " + ex.Message);
                UnitOfWork.Rollback();
            }
            // This is reached only after an exception, so null means the read failed, unlike the
            // empty result returned for a missing scan.
            return null;
        }

        /// <summary>
        /// Retreives the tune performance scan results based on scanning ID and diagnostic type
        /// </summary>
        /// <param name="scanningID">Scanning ID</param>
        /// <param name="diy">Diagnostic type</param>
        /// <returns>Tune performance result</returns>
        public ScanResult GetTunePerformanceResult(string scanningID, string diy)
        {
            try
            {
                // The same begin, complete and rollback pairing as the clean-file lookup applies
                // here.
                UnitOfWork.BeginTransaction();
                ScanResult result = new ScanResult();
                // This is the same header lookup, run against tune performance records. More than
                // one matching row of a scan type throws and ends in the null return.
                var scanData = UnitOfWork.TunePerformance.GetAll()?.Where(x => x.ScanningID == scanningID && x.DIY == diy && x.ScanType == ScanType.Scan.ToString()).SingleOrDefault();
                var fixData = UnitOfWork.TunePerformance.GetAll()?.Where(x => x.ScanningID == scanningID && x.DIY == diy && x.ScanType == ScanType.Fix.ToString()).SingleOrDefault();
                // Details are filtered by the parent TunePerformance ID and fetched only when the
                // matching header exists.
                var scanFiles = scanData == null ? null : UnitOfWork.TunePerformanceDetails.GetAll()?.Where(x => x.TunePerformance.ID == scanData.ID);
                var fixFiles = fixData == null ? null : UnitOfWork.TunePerformanceDetails.GetAll()?.Where(x => x.TunePerformance.ID == fixData.ID);
                UnitOfWork.Complete();

                // When no scan header matched, the empty default result is returned.
                if (scanFiles != null)
                {
                    // OptimizationsAvailable sums the scan detail counts, and OptimizationsDone
                    // sums the fix detail counts; for example, counts 4 and 6 give 10. Each total
                    // is converted to int, and a total outside the int range throws and lands in
                    // the catch. ScanIdAndCountList holds one entry per distinct ID and count pair
                    // among the fix details, or is null when there is no fix header.
                    result = new ScanResult
                    {
                        LaunchContext = scanData.LaunchContext,
                        OptimizationsAvailable = Convert.ToInt32(scanFiles.Select(y => y.Count).Sum()),
                        OptimizationsDone = fixFiles == null ? 0 : Convert.ToInt32(fixFiles.Select(y => y.Count).Sum()),
                        FinalResult = fixData != null ? fixData.Status : scanData.Status,
                        StartTime = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(scanData.ModifiedTimeUnixFormat).ToString("yyyy/MM/dd HH:mm:ss zzz"),
                        EndTime = fixData == null ? ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(scanData.ModifiedTimeUnixFormat).ToString("yyyy/MM/dd HH:mm:ss zzz") : ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(fixData.ModifiedTimeUnixFormat).ToString("yyyy/MM/dd HH:mm:ss zzz"),
                        ScanIdAndCountList = (fixFiles != null) ? (fixFiles.GroupBy(
                            x => new { x.ID, x.Count },
                            ScanIdPair => ScanIdPair,
                            (key, ScanResult) => new ScanIdAndCount { Id = key.ID, Count = key.Count }
                            )).ToList() : null,
                    };
                }
                return result;
            }
            catch (Exception ex)
            {
                // The log text names this method so its failures can be told apart from the other
                // two lookups.
                Logger.Error("An exception occured during Reading the GetTunePerformanceResult : " + ex.Message);
                UnitOfWork.Rollback();
            }
            // null signals a failed read here as well.
            return null;
        }

        /// <summary>
        /// Retreives the optimize network scan results based on scanning ID
        /// </summary>
        /// <param name="scanningID">Scanning ID</param>
        /// <returns>Optimize network result</returns>
        public ScanResult GetOptimizeNetworkResult(string scanningID)
        {
            try
            {
                // The same transaction pairing applies here.
                UnitOfWork.BeginTransaction();
                ScanResult result = new ScanResult();
                // Network records are matched on scanning ID and scan type alone, with no
                // diagnostic type filter. Two rows of the same type for one scanning ID make
                // SingleOrDefault throw.
                var scanData = UnitOfWork.OptimizeNetwork.GetAll()?.Where(x => x.ScanningID == scanningID && x.ScanType == ScanType.Scan.ToString()).SingleOrDefault();
                var fixData = UnitOfWork.OptimizeNetwork.GetAll()?.Where(x => x.ScanningID == scanningID && x.ScanType == ScanType.Fix.ToString()).SingleOrDefault();
                // Details are linked through the OptimizeNetwork parent ID.
                var scanFiles = scanData == null ? null : UnitOfWork.OptimizeNetworkDetails.GetAll()?.Where(x => x.OptimizeNetwork.ID == scanData.ID);
                var fixFiles = fixData == null ? null : UnitOfWork.OptimizeNetworkDetails.GetAll()?.Where(x => x.OptimizeNetwork.ID == fixData.ID);
                UnitOfWork.Complete();

                // As in the other lookups, a missing scan header leaves the empty default in
                // place.
                if (scanFiles != null)
                {
                    // Fields are derived as in the tune performance result. For example, scan
                    // counts 2 and 1 with no fix header give OptimizationsAvailable 3,
                    // OptimizationsDone 0, the scan row's status, and an end time equal to the
                    // start time.
                    result = new ScanResult
                    {
                        LaunchContext = scanData.LaunchContext,
                        OptimizationsAvailable = Convert.ToInt32(scanFiles.Select(y => y.Count).Sum()),
                        OptimizationsDone = fixFiles == null ? 0 : Convert.ToInt32(fixFiles.Select(y => y.Count).Sum()),
                        FinalResult = fixData != null ? fixData.Status : scanData.Status,
                        StartTime = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(scanData.ModifiedTimeUnixFormat).ToString("yyyy/MM/dd HH:mm:ss zzz"),
                        EndTime = fixData == null ? ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(scanData.ModifiedTimeUnixFormat).ToString("yyyy/MM/dd HH:mm:ss zzz") : ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(fixData.ModifiedTimeUnixFormat).ToString("yyyy/MM/dd HH:mm:ss zzz"),
                        ScanIdAndCountList = (fixFiles != null) ? (fixFiles.GroupBy(
                            x => new { x.ID, x.Count },
                            ScanIdPair => ScanIdPair,
                            (key, ScanResult) => new ScanIdAndCount { Id = key.ID, Count = key.Count }
                            )).ToList() : null,
                    };
                }
                // The caller receives either the filled result or the empty default.
                return result;
            }
            catch (Exception ex)
            {
                // The error is logged, then the open transaction is rolled back.
                Logger.Error("An exception occured during Reading the GetOptimizeNetworkResult : " + ex.Message);
                UnitOfWork.Rollback();
            }
            // Reached only through the catch, so null means the read failed.
            return null;
        }
    }
}
