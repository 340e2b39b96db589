/*
 * Reads scan history for a time window through the unit of work and turns it into ScanResult
 * entries. The antivirus method pairs each SRE scan with the DIY scan that shares its ScanningID.
 * Detection counts come from the SRE scan, and removal counts and status come from the DIY scan.
 * When there is no DIY scan, it uses the SRE scan alone, filtered by launch context and
 * entitlement. The two DIY network methods read the same DIYNetwork records and differ only in how
 * ScanName and Type are filled. Each method opens a transaction and calls Complete on success; on
 * any exception it logs, rolls back and returns whatever list it had built.
 */
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;
using System.Linq;

#region "DataAccess"

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    /// <summary>
    /// This class is used used to handle to perform database operation
    /// </summary>

    public partial class DataAccess : IDataAccess
    {
        #region "Properties"

        // Logger and UnitOfWork are declared once for the whole partial class, in DataAccess.MappingRestore.cs
        // and DataAccess.cs.

        /// <summary>
        /// This method fetches the AV Scanning History and DIY Scanning History
        /// </summary>
        /// <param name="startDate">Querying data from Start DateTime</param>
        /// <param name="endDate">Querying data till the End DateTime</param>
        /// <returns>Return AV Scanning History</returns> 
        public List<ScanResult> GetAntiVirusScanHistory(DateTime startDate, DateTime endDate)
        {
            // Declared outside the try so the catch path can still return the entries added before
            // an exception. An empty window yields an empty list.
            List<ScanResult> avScanHistory = new List<ScanResult>();
            try
            {
                //Reopening the connection
                UnitOfWork.BeginTransaction();

                // Both bounds are inclusive and are compared after converting the stored Unix
                // timestamp, so a scan modified exactly at startDate or endDate is included. These
                // SRE records drive the loop below, and each can produce at most one entry.
                var uniqueAVRecords = UnitOfWork.AntiVirus.GetAll().Where(x =>
            x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() >= startDate && x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() <= endDate && x.ScanType == UtilityFiles.ScanType.SRE.ToString());

                // DIY records are never iterated on their own; they are only looked up as the fix
                // half of an SRE scan. A DIY record whose ScanningID matches no SRE record in the
                // window therefore produces no entry.
                var uniqueAV_DIY_Records = UnitOfWork.AntiVirus.GetAll().Where(x =>
             x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() >= startDate && x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() <= endDate && x.ScanType == UtilityFiles.ScanType.DIY.ToString());

                foreach (var data in uniqueAVRecords)
                {
                    // The match includes ID as well as ScanningID, so this finds the current
                    // record itself. SingleOrDefault throws if two SRE records share both values,
                    // which sends the whole method to the catch block.
                    var avCleanDataScan = uniqueAVRecords.SingleOrDefault(x => x.ScanningID == data.ScanningID && x.ID == data.ID && x.ScanType == UtilityFiles.ScanType.SRE.ToString());
                    // Pairs on ScanningID only. If more than one DIY record in the window shares
                    // it, SingleOrDefault throws, and the method returns only the entries built
                    // for earlier records.
                    var avFixDataScan = uniqueAV_DIY_Records.SingleOrDefault(x => x.ScanningID == data.ScanningID && x.ScanType == UtilityFiles.ScanType.DIY.ToString());

                    // A matching DIY record makes this a combined clean-plus-fix entry; otherwise
                    // the entry is built from the SRE record alone.
                    if (avFixDataScan != null)
                    {
                        var avCleanDetails = avCleanDataScan == null ? null : UnitOfWork.AntiVirusDetails.GetAll().Where(x => x.AntiVirus.ID == avCleanDataScan.ID);
                        var avFixDetails = avFixDataScan == null ? null : UnitOfWork.AntiVirusDetails.GetAll().Where(x => x.AntiVirus.ID == avFixDataScan.ID);


                        // avFixDataScan is non-null in this branch, so avFixDetails is always a
                        // sequence. A combined entry needs at least one detail row for the SRE
                        // scan; without one, nothing is added for this ScanningID even though a
                        // fix scan exists.
                        if (avCleanDetails != null && avCleanDetails.ToList().Count != 0)
                        {
                            // Every projected row gets the same values, because all fields come
                            // from the two scan records or from the whole detail sets, so only the
                            // first row is kept. Descriptions list the distinct non-empty AVGroup
                            // values joined with ", ": details with groups "A", "A", "" and "B"
                            // give "A, B". FinalResult uses the DIY status unless it is empty,
                            // then the SRE status.
                            var rec = avCleanDetails.Select(avScanResult => new ScanResult
                                {
                                    ScanName = ScanName.SECURITY.ToString(),
                                    Type = string.IsNullOrEmpty(avCleanDataScan.DIY) ? ScanType.SCAN.ToString() : avCleanDataScan.DIY,
                                    Triggered = GetLaunchContext(avCleanDataScan.LaunchContext),
                                    FinalResult = !string.IsNullOrEmpty(avFixDataScan.Status) ? GetSREScanFinalResult(avFixDataScan.Status) : GetSREScanFinalResult(avCleanDataScan.Status),
                                    Time = avFixDataScan.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                                    ScannedFiles = avCleanDataScan.FilesScanned,
                                    VirusDetected = avCleanDataScan.VirusDetected,
                                    VirusDeleted = avFixDataScan.VirusDeleted,
                                    SpywareDetected = avCleanDataScan.SpywareDetected,
                                    SpywareDeleted = avFixDataScan.SpywareDeleted,
                                    FixDescription = String.Join(", ",avFixDetails.GroupBy(x=> new {x.AVGroup}).Where(x=> !string.IsNullOrEmpty(Convert.ToString(x.Key.AVGroup))).Select(x=> x.Key.AVGroup)),
                                    ScanDescription = String.Join(", ",avCleanDetails.GroupBy(x => new { x.AVGroup }).Where(x => !string.IsNullOrEmpty(Convert.ToString(x.Key.AVGroup))).Select(x => x.Key.AVGroup))
                                }).ToList();
                            avScanHistory.Add(rec.FirstOrDefault());
                        }
                    }
                    // Some scenarios will come where we are getting clean scan only. ex: Fix scan is not available
                    else
                    {
                        // With no fix scan, the counts, status and time all come from the SRE
                        // record, and neither description is filled.
                        var scanResult = new ScanResult()
                        {
                            ScanName = ScanName.SECURITY.ToString(),
                            Type = string.IsNullOrEmpty(avCleanDataScan.DIY) ? ScanType.SCAN.ToString() : avCleanDataScan.DIY,
                            Triggered = GetLaunchContext(avCleanDataScan.LaunchContext),
                            FinalResult = GetSREScanFinalResult(avCleanDataScan.Status),
                            Time = avCleanDataScan.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                            ScannedFiles = avCleanDataScan.FilesScanned,
                            VirusDetected = avCleanDataScan.VirusDetected,
                            VirusDeleted = avCleanDataScan.VirusDeleted,
                            SpywareDetected = avCleanDataScan.SpywareDetected,
                            SpywareDeleted = avCleanDataScan.SpywareDeleted,
                        };

                        // Scans not launched as DIY (compared case-insensitively) are kept only
                        // when the AV feature is subject to the entitlement check and the rules
                        // below pass. If the feature is not subject to the check, such a scan is
                        // dropped, since neither branch adds it.
                        if (!string.Equals(avCleanDataScan.LaunchContext, LaunchContext.DIY.ToString(), StringComparison.InvariantCultureIgnoreCase) && IsFeatureAvailableForEntitlementCheck(UtilityFiles.ESupportAssistFeatures.AV))
                        {
                            // Takes the first exclusive entitlement whose ServiceLevelCode is P90.
                            // A null list from GetExclusiveEntitlements gives null here through
                            // the ?. operator.
                            var exEntitlementInfo = GetExclusiveEntitlements()?.FirstOrDefault(x => x.ServiceLevelCode == ExclusiveEntitlementType.P90.ToString());
                            // An existing P90 entitlement admits the scan only when its status is
                            // "active" in any letter case and the scan time lies between its start
                            // and end dates, inclusive. An inactive or out-of-range entitlement
                            // drops the scan, while having no P90 entitlement at all keeps it.
                            if (exEntitlementInfo != null && exEntitlementInfo.Status.ToLower() == "active" && scanResult.Time >= exEntitlementInfo.StartDate && scanResult.Time <= exEntitlementInfo.EndDate)
                            {
                                avScanHistory.Add(scanResult);
                            }
                            else if (exEntitlementInfo == null)
                            {
                                avScanHistory.Add(scanResult);
                            }
                        }
                        else if (string.Equals(avCleanDataScan.LaunchContext, LaunchContext.DIY.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            // DIY-launched scans are kept with no entitlement check.
                            avScanHistory.Add(scanResult);
                        }
                    }
                }
                // Reached only when the loop finishes; an exception above skips it and goes to
                // Rollback instead.
                UnitOfWork.Complete();
                return avScanHistory;

            }
            catch (Exception Ex)
            {
                // Only the message is logged. The method then returns the partial list rather than
                // rethrowing, so callers see a failure as a shorter history.
                Logger.Error("An exception occured during Reading the GetAntiVirusScanHistory : " + Ex.Message);
                /*Unable to Commit ""ScanHistory"" So Make it Rollback to begin the operation again.*/
                UnitOfWork.Rollback();
            }
            return avScanHistory;
        }
        
        /// <summary>
        /// Get's the DIY Scan history details
        /// </summary>
        /// <param name="startDate">Querying data from Start DateTime</param>
        /// <param name="endDate">Querying data till the End DateTime</param>
        /// <returns>Return DIY Network Scan History</returns>
        public List<ScanResult> GetDIYNetworkHistory(DateTime startDate, DateTime endDate)
        {
            var diyHistory = new List<ScanResult>();

            try
            {
                //Reopening the connection
                UnitOfWork.BeginTransaction();
                // Reads every DIYNetwork record in the window, inclusive of both bounds, with no
                // filter on DIY type.
                var uniqueDIYRecords = UnitOfWork.DIYNetwork.GetAll().Where(x =>
                    x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() >= startDate && x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() <= endDate);
               
                // Where is deferred, so the time filter and the projection below run when ToList
                // enumerates, which is after Complete.
                UnitOfWork.Complete();

                // FixStatus is true only when Status equals the CompleteWithSuccess name exactly.
                // For example, CompleteWithSuccess gives FinalResult COMPLETE and FixStatus true,
                // while Failed gives FAILED and false. The Contains check is case-sensitive, so
                // "completed" becomes COMPLETED.
                if (uniqueDIYRecords != null)
                {
                    // A null or empty Status gives an empty result. Any status containing
                    // "Complete" maps to COMPLETE, and others are upper-cased.
                    diyHistory = uniqueDIYRecords.Select(diyDetail => new ScanResult
                        {
                            ScanName = diyDetail.DIYType,
                            Type = ScanType.SCAN.ToString(),
                            Triggered = LaunchContext.MANUAL.ToString(),
                            FinalResult = !string.IsNullOrEmpty(diyDetail.Status) ? (diyDetail.Status.Contains("Complete") ? DIYScanStatus.COMPLETE.ToString() : diyDetail.Status.ToUpper()) : string.Empty,
                            Time = diyDetail.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                            FixStatus = diyDetail.Status == DIYScanStatus.CompleteWithSuccess.ToString()? true: false
                        }).ToList();
                }

                return diyHistory;
            }
            catch (Exception Ex)
            {
                // Exceptions thrown during ToList land here too. In that case diyHistory was never
                // reassigned and is still the empty list created at the start.
                Logger.Error("An exception occured While Reading the GetDIYNetworkHistory: " + Ex.Message);
                /*Unable to Commit ""DIYScanHistory"" So Make it Rollback to begin the operation again.*/
                UnitOfWork.Rollback();
            }

            return diyHistory;
        }

        /// <summary>
        /// Get's the DIY Optimize Network Scan history details
        /// </summary>
        /// <param name="startDate">Querying data from Start DateTime</param>
        /// <param name="endDate">Querying data till the End DateTime</param>
        /// <returns>Return DIY Optimize Network Scan History</returns>
        public List<ScanResult> GetDIYOptimizeNetworkHistory(DateTime startDate, DateTime endDate)
        {
            var psDIYHistory = new List<ScanResult>();

            try
            {
                //Reopening the connection
                UnitOfWork.BeginTransaction();
                // Same query as GetDIYNetworkHistory, so each record in the window appears in both
                // histories. Here ScanName is always OPTIMIZENETWORK, and DIYType becomes the
                // Type, with SCAN when DIYType is empty.
                var uniquePSDIYRecords = UnitOfWork.DIYNetwork.GetAll().Where(x => x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() >= startDate && x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() <= endDate);
                

                UnitOfWork.Complete();
                if (uniquePSDIYRecords != null)
                {
                    // FinalResult and FixStatus follow the same rules as in GetDIYNetworkHistory.
                    // A status containing Complete gives COMPLETE, other non-empty statuses are
                    // upper-cased, an empty status gives an empty string, and FixStatus is true
                    // only for an exact CompleteWithSuccess.
                    psDIYHistory = uniquePSDIYRecords.Select(diyDetail => new ScanResult
                        {
                            ScanName = ScanName.OPTIMIZENETWORK.ToString(),
                            Type = string.IsNullOrEmpty(diyDetail.DIYType) ? ScanType.SCAN.ToString() : diyDetail.DIYType,
                            Triggered = LaunchContext.MANUAL.ToString(),
                            FinalResult = !string.IsNullOrEmpty(diyDetail.Status) ? (diyDetail.Status.Contains("Complete") ? DIYScanStatus.COMPLETE.ToString() : diyDetail.Status.ToUpper()) : string.Empty,
                            Time = diyDetail.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                            FixStatus = diyDetail.Status == DIYScanStatus.CompleteWithSuccess.ToString() ? true : false
                        }).ToList();

                }

                return psDIYHistory;
            }
            catch (Exception Ex)
            {
                // As in GetDIYNetworkHistory, a failure here leaves the initial empty list to be
                // returned after the rollback.
                Logger.Error("An exception occured While Reading the GetDIYOptimizeNetworkHistory: " + Ex.Message);
                /*Unable to Commit ""DIYScanHistory"" So Make it Rollback to begin the operation again.*/
                UnitOfWork.Rollback();
            }
        
            return psDIYHistory;
        }     

        #endregion
    }
}


#endregion
