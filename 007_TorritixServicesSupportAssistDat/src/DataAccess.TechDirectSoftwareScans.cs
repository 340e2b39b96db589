/*
 * Three read methods on the partial DataAccess class each summarize the newest TechDirect-launched
 * scan of one kind: clean files, network optimization or performance tuning. Each one finds the
 * latest Optimize record, pairs it with the Fix record that shares its ScanningID, and folds the
 * Fix record's detail rows into totals on a new ScanResult. Every method wraps its reads in
 * UnitOfWork.BeginTransaction and Complete. On any exception it logs the message, calls Rollback
 * and still returns the result object. The three bodies follow the same shape, so a change to one
 * usually has to be repeated in the other two.
 */
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public partial class DataAccess : IDataAccess
    {
        #region Techdirect children details GET

        /// <summary>
        /// Fills only RemoteCommandCleanFilesDetails on the returned ScanResult. If no matching
        /// TechDirect Optimize record exists, that property is left unset rather than zeroed.
        /// </summary>
        public DomainModel.ScanResult GetTechDirectCleanFilesLastScanRecord()
        {
            DomainModel.ScanResult result = new DomainModel.ScanResult();

            try
            {
                UnitOfWork.BeginTransaction();

                var allCleanFiles = UnitOfWork.CleanFile.GetAll();
                // LaunchContext is compared case-insensitively by upper-casing both sides, but
                // ScanType must equal the enum name exactly. The highest ID is treated as the
                // latest scan.
                Persistence.IoTEntities.CleanFile cleanData = allCleanFiles?.Where(x=>x.LaunchContext.ToUpper().Equals(LaunchContext.TECHDIRECT.ToString().ToUpper()) && x.ScanType == ScanType.Optimize.ToString())?.OrderByDescending(x=>x.ID)?.FirstOrDefault();

                if (cleanData != null)
                {
                    // SingleOrDefault throws InvalidOperationException when two records share the
                    // same ScanningID and ScanType. The catch below absorbs it, and the method
                    // returns a result with no clean-file details.
                    Persistence.IoTEntities.CleanFile cleanDataScan = allCleanFiles?.SingleOrDefault(d => d.ScanningID == cleanData.ScanningID && d.ScanType == ScanType.Optimize.ToString());
                    // The Fix record may not exist yet. In that case fixDetails stays null and the
                    // zeroed branch below is taken.
                    Persistence.IoTEntities.CleanFile fixDataScan = allCleanFiles?.SingleOrDefault(d => d.ScanningID == cleanData.ScanningID && d.ScanType == ScanType.Fix.ToString());

                    var cleanFileAllDetails = UnitOfWork.CleanFileDetails.GetAll();
                    // Detail rows are tied to their parent through the CleanFile navigation
                    // property's ID. These queries are deferred, so each ToList, Sum or GroupBy
                    // enumerates them again.
                    IEnumerable<Persistence.IoTEntities.CleanFileDetails> cleanDetail = cleanDataScan != null ? cleanFileAllDetails.Where(d => d.CleanFile.ID == cleanDataScan.ID) : null;
                    IEnumerable<Persistence.IoTEntities.CleanFileDetails> fixDetails = fixDataScan != null ? cleanFileAllDetails.Where(d => d.CleanFile.ID == fixDataScan.ID) : null;

                    // Both the Optimize and the Fix side must have at least one detail row.
                    // Otherwise the result gets zero totals and a null details list.
                    if (cleanDetail != null && cleanDetail.ToList().Count != 0 && fixDetails != null && fixDetails.ToList().Count != 0)
                    {
                        // One element is built per Optimize detail row, but every field comes only
                        // from fixDetails, so all elements are identical and only the first is
                        // used. Example: Fix rows (Count 3, Size 10) and (Count 2, Size 5) give
                        // DeletedFiles 5, RecoveredStorageInMb 15 and two DeletedFilesInfo
                        // entries. Rows sharing the same ID, Count and Size collapse into one
                        // entry.
                        var remoteCommandDetails = cleanDetail.Select(cleanFileDetail => new DomainModel.RemoteCommandCleanFilesDetails()
                        {
                            DeletedFiles = fixDetails != null ? fixDetails.Select(y=>y.Count).Sum() : 0,
                            RecoveredStorageInMb = fixDetails != null ? fixDetails.Select(y=>y.Size).Sum() : 0,
                            DeletedFilesDetails = fixDetails != null ? fixDetails.GroupBy(x=> new { x.ID,x.Count,x.Size }).Select(scanResult=> new DomainModel.DeletedFilesInfo() {Count = scanResult.Key.Count, Id = scanResult.Key.ID, Size = scanResult.Key.Size }).ToList() : null

                        }).ToList();

                        if (remoteCommandDetails != null && remoteCommandDetails.Count > 0)

                        {
                            DomainModel.RemoteCommandCleanFilesDetails remoteCommandCleanFileDetail = remoteCommandDetails.FirstOrDefault();

                            // Copies the first element into a fresh object. The
                            // DeletedFilesDetails list itself is passed by reference, not
                            // duplicated.
                            result.RemoteCommandCleanFilesDetails = new DomainModel.RemoteCommandCleanFilesDetails()
                            {
                                DeletedFiles = remoteCommandCleanFileDetail.DeletedFiles,
                                DeletedFilesDetails = remoteCommandCleanFileDetail.DeletedFilesDetails,
                                RecoveredStorageInMb = remoteCommandCleanFileDetail.RecoveredStorageInMb
                            };
                        }
                    }
                    else
                    {
                        // Reached when the Optimize record exists but either side lacks detail
                        // rows. Callers see zeros here, whereas a missing Optimize record leaves
                        // the property null.
                        result.RemoteCommandCleanFilesDetails = new DomainModel.RemoteCommandCleanFilesDetails()
                        {
                            DeletedFiles = 0,
                            DeletedFilesDetails = null,
                            RecoveredStorageInMb = 0
                        };
                    }
                }

                // Runs only when every read succeeded. An exception skips it and goes to Rollback
                // instead.
                UnitOfWork.Complete();

            }
            catch (Exception exception)
            {
                // Only the message is logged, not the stack trace. The exception is swallowed, so
                // a caller cannot tell a failure from "no scan found" except by the unset
                // property.
                Logger.Error("An exception occured while reading the GetTechDirectCleanFilesLastScanRecord : " + exception.Message);
                UnitOfWork.Rollback();
            }

            return result;
        }
        /// <summary>
        /// Same flow as the clean-files method, but it fills RemoteCommandOptimizeNetworkDetails
        /// with a count total and per-row ID and Count pairs. There is no size figure.
        /// </summary>
        public DomainModel.ScanResult GetTechDirectOptimizeNetworkLastScanRecord()
        {
            DomainModel.ScanResult result = new DomainModel.ScanResult();

            try
            {
                UnitOfWork.BeginTransaction();

                var allOptimizeNetworks = UnitOfWork.OptimizeNetwork.GetAll();
                // Uses the same selection rule as the clean-files query: a case-insensitive launch
                // context, an exact Optimize scan type and the highest ID.
                var optimizeNetwork = allOptimizeNetworks?.Where(x=>x.LaunchContext.ToUpper().Equals(LaunchContext.TECHDIRECT.ToString().ToUpper()) && x.ScanType == ScanType.Optimize.ToString())?.OrderByDescending(d => d.ID)?.FirstOrDefault();

                if (optimizeNetwork != null)
                {
                    Persistence.IoTEntities.OptimizeNetwork optimizeNetworkScan = allOptimizeNetworks?.SingleOrDefault(d => d.ScanningID == optimizeNetwork.ScanningID && d.ScanType == ScanType.Optimize.ToString());
                    Persistence.IoTEntities.OptimizeNetwork optimizeNetworkFix = allOptimizeNetworks?.SingleOrDefault(d => d.ScanningID == optimizeNetwork.ScanningID && d.ScanType == ScanType.Fix.ToString());

                    var allOptimizeNetworkDetails = UnitOfWork.OptimizeNetworkDetails.GetAll();
                    // The null-conditional on allOptimizeNetworkDetails means a null collection
                    // yields null here, which then routes to the zeroed branch.
                    var optimizeNetworkDetail = optimizeNetworkScan != null ? allOptimizeNetworkDetails?.Where(d => d.OptimizeNetwork.ID == optimizeNetworkScan.ID) : null;
                    var optimizeNetworkFixDetails = optimizeNetworkFix != null ? allOptimizeNetworkDetails?.Where(d => d.OptimizeNetwork.ID == optimizeNetworkFix.ID) : null;

                    if (optimizeNetworkDetail != null && optimizeNetworkDetail.ToList().Count != 0 && optimizeNetworkFixDetails != null && optimizeNetworkFixDetails.ToList().Count != 0)
                    {
                        // The total is converted to int with Convert.ToInt32. If the summed counts
                        // overflow, the throw lands in the catch and the property stays unset.
                        // Example: Fix rows with counts 4 and 1 give NetworkOptimizationDone 5.
                        var remoteCommandDetails = optimizeNetworkDetail.Select(optimizeNetworkScanDetail => new DomainModel.RemoteCommandOptimizeNetworkDetails()
                        {
                            NetworkOptimizationDone = optimizeNetworkFixDetails == null ? 0 : Convert.ToInt32(optimizeNetworkFixDetails.Select(y => y.Count).Sum()),
                            OptimizeNetworkDetails = optimizeNetworkFixDetails != null ? optimizeNetworkFixDetails.GroupBy(x => new { x.ID, x.Count }).Select(scanResult => new DomainModel.ScanIdAndCount() { Count = scanResult.Key.Count, Id = scanResult.Key.ID }).ToList() : null
                        }).ToList();

                        if (remoteCommandDetails != null && remoteCommandDetails.Count > 0)
                        {
                            DomainModel.RemoteCommandOptimizeNetworkDetails remoteCommandOptimizeNetworkDetail = remoteCommandDetails.FirstOrDefault();

                            result.RemoteCommandOptimizeNetworkDetails = new DomainModel.RemoteCommandOptimizeNetworkDetails()
                            {
                                NetworkOptimizationDone = remoteCommandOptimizeNetworkDetail.NetworkOptimizationDone,
                                OptimizeNetworkDetails = remoteCommandOptimizeNetworkDetail.OptimizeNetworkDetails
                            };
                        }
                    }
                    else
                    {
                        // Used when either the Optimize or the Fix side has no detail rows. It
                        // reports 0 optimizations and a null list.
                        result.RemoteCommandOptimizeNetworkDetails = new DomainModel.RemoteCommandOptimizeNetworkDetails()
                        {
                            NetworkOptimizationDone = 0,
                            OptimizeNetworkDetails = null
                        };
                    }
                }

                // Skipped on the exception path, where Rollback runs instead.
                UnitOfWork.Complete();

            }
            catch (Exception exception)
            {
                // The logged text names a method differently from this one, so searching logs for
                // this method's own name will not find it.
                Logger.Error("An exception occured during Reading the GetLastTechDirectOptimizeNetworkScanRecord : " + exception.Message);
                UnitOfWork.Rollback();
            }

            return result;
        }
        /// <summary>
        /// Mirrors the network method for performance tuning and fills
        /// RemoteCommandTunePerformanceDetails with a count total and ID and Count pairs.
        /// </summary>
        public DomainModel.ScanResult GetTechDirectTunePerformanceLastScanRecord()
        {
            DomainModel.ScanResult result = new DomainModel.ScanResult();

            try
            {
                UnitOfWork.BeginTransaction();

                var allTunePerformances = UnitOfWork.TunePerformance.GetAll();
                // Picks the newest TechDirect Optimize tuning record by highest ID. Launch context
                // matching ignores case, but scan type matching does not.
                var tunePerformance = allTunePerformances?.Where(x=>x.LaunchContext.ToUpper().Equals(LaunchContext.TECHDIRECT.ToString().ToUpper()) && x.ScanType == ScanType.Optimize.ToString())?.OrderByDescending(d => d.ID)?.FirstOrDefault();

                if (tunePerformance != null)
                {
                    Persistence.IoTEntities.TunePerformance tunePerformanceScan = allTunePerformances?.SingleOrDefault(d => d.ScanningID == tunePerformance.ScanningID && d.ScanType == ScanType.Optimize.ToString());
                    // A duplicate Fix or Optimize record for one ScanningID makes SingleOrDefault
                    // throw, which ends in the catch with the property unset.
                    Persistence.IoTEntities.TunePerformance tunePerformanceFix = allTunePerformances?.SingleOrDefault(d => d.ScanningID == tunePerformance.ScanningID && d.ScanType == ScanType.Fix.ToString());

                    var allTunePerformanceDetails = UnitOfWork.TunePerformanceDetails.GetAll();
                    var tunePerformanceDetail = tunePerformanceScan != null ? allTunePerformanceDetails?.Where(d => d.TunePerformance.ID == tunePerformanceScan.ID) : null;
                    var tunePerformanceFixDetails = tunePerformanceFix != null ? allTunePerformanceDetails?.Where(d => d.TunePerformance.ID == tunePerformanceFix.ID) : null;

                    if (tunePerformanceDetail != null && tunePerformanceDetail.ToList().Count != 0 && tunePerformanceFixDetails != null && tunePerformanceFixDetails.ToList().Count != 0)
                    {
                        // Every projected element carries the same Fix-side totals, and only the
                        // first is kept. Example: Fix rows with counts 2, 2 and 3 and distinct IDs
                        // give 7 and three ScanIdAndCount entries.
                        var remoteCommandDetails = tunePerformanceDetail.Select(tunePerformanceScanDetail => new DomainModel.RemoteCommandTunePerformanceDetails()
                        {
                            TunePerformanceOptimizationDone = tunePerformanceFixDetails == null ? 0 : Convert.ToInt32(tunePerformanceFixDetails.Select(y => y.Count).Sum()),
                            TunePerformanceDetails = tunePerformanceFixDetails != null ? tunePerformanceFixDetails.GroupBy(x => new { x.ID, x.Count }).Select(scanResult => new DomainModel.ScanIdAndCount() { Count = scanResult.Key.Count, Id = scanResult.Key.ID }).ToList() : null
                        }).ToList();

                        if (remoteCommandDetails != null && remoteCommandDetails.Count > 0)
                        {
                            DomainModel.RemoteCommandTunePerformanceDetails remoteCommandTunePerformanceDetail = remoteCommandDetails.FirstOrDefault();

                            result.RemoteCommandTunePerformanceDetails = new DomainModel.RemoteCommandTunePerformanceDetails()
                            {
                                TunePerformanceOptimizationDone = remoteCommandTunePerformanceDetail.TunePerformanceOptimizationDone,
                                TunePerformanceDetails = remoteCommandTunePerformanceDetail.TunePerformanceDetails
                            };
                        }
                    }
                    else
                    {
                        // Reports zero tuning work when detail rows are missing on either side.
                        result.RemoteCommandTunePerformanceDetails = new DomainModel.RemoteCommandTunePerformanceDetails()
                        {
                            TunePerformanceOptimizationDone = 0,
                            TunePerformanceDetails = null
                        };
                    }
                }

                UnitOfWork.Complete();

            }
            catch (Exception exception)
            {
                // Like the other methods, this logs only the message and then rolls back without
                // rethrowing.
                Logger.Error("An exception occured during Reading the GetLastTechDirectTunePerformanceScanRecord : " + exception.Message);
                UnitOfWork.Rollback();
            }

            // May carry a null tuning property (no record or an exception), a zeroed one, or the
            // computed totals.
            return result;
        }
        #endregion
    }
}
