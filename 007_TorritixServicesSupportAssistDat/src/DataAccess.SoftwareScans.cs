/*
 * Saves and reads scan results for network optimization, performance tuning, antivirus and
 * clean-file scans through the shared UnitOfWork. Each write method calls BeginTransaction,
 * changes tracked entities, then calls Complete; if an exception occurs it logs it, calls Rollback
 * and returns false, or null for the read. The save methods find a header record by ScanningID and
 * ScanType, add one if none exists, and then attach detail rows that point to the header found by
 * a second lookup. Antivirus FIX saves update the matching ADVISORY record and its details instead
 * of adding rows, and GetCleanFilesDetails merges advisory and fix detail rows into one list.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public partial class DataAccess : IDataAccess
    {      
        #region Public methods   

        /// <summary>
        /// A null header returns false before any transaction is opened. A null detail list throws
        /// at the foreach inside the try, so the header add is rolled back and the method returns
        /// false.
        /// </summary>
        public bool SaveOptimizeNetwork(OptimizeNetwork optimizeNetwork, List<OptimizeNetworkDetails> optimizeNetworkList)
        {
            try
            {
                if (optimizeNetwork == null)
                {
                    Logger.Info("OptimizeNetwork has no data to save");
                    return false;
                }

                UnitOfWork.BeginTransaction();
                

                // When a header with this ScanningID and ScanType already exists, it is left
                // unchanged: its Status and ElapsedTime are not updated, and only new details are
                // added under it.
                var lstOptimizeNetwork = UnitOfWork.OptimizeNetwork.GetAll().FirstOrDefault(x => x.ScanningID == optimizeNetwork.ScanningID && x.ScanType == optimizeNetwork.ScanType);

                if (lstOptimizeNetwork == null)
                {
                    UnitOfWork.OptimizeNetwork.Add(new Persistence.IoTEntities.OptimizeNetwork()
                    {
                        ScanType = optimizeNetwork.ScanType, ElapsedTime = optimizeNetwork.ElapsedTime,
                        Status = optimizeNetwork.Status, ScanningID = optimizeNetwork.ScanningID, LaunchContext = optimizeNetwork.LaunchContext, DIY = optimizeNetwork.DIY,
                        ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp()
                    });
                }

                foreach (var networkDetail in optimizeNetworkList)
                {
                    // The header is looked up again for each detail, and the result becomes the
                    // detail's parent reference. That reference is whatever GetAll returns at this
                    // point.
                    var lstOptimizeNetwork1 = UnitOfWork.OptimizeNetwork.GetAll().FirstOrDefault(x => x.ScanningID == optimizeNetwork.ScanningID && x.ScanType == optimizeNetwork.ScanType);

                    // Details are added without checking for existing rows with the same ID, so
                    // saving the same list twice stores every detail twice.
                    UnitOfWork.OptimizeNetworkDetails.Add(new Persistence.IoTEntities.OptimizeNetworkDetails()
                    {
                        ID = networkDetail.ID, Description = networkDetail.Description, Count = networkDetail.Count,
                        ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp(), OptimizeNetwork = lstOptimizeNetwork1
                    });
                }

                // The header and all details are committed together, so an exception anywhere
                // above leaves none of them saved.
                UnitOfWork.Complete();     
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While saving SaveOptimizeNetwork details : " + ex.Message);
                UnitOfWork.Rollback();              
            }
            return false;
        }


        /// <summary>
        /// Follows the same steps as SaveOptimizeNetwork for TunePerformance records: null check,
        /// header add when missing, then one detail row per list item linked to the header found by
        /// a second lookup.
        /// </summary>
        public bool SaveTunePerformance(TunePerformance tunePerformance, List<TunePerformanceDetails> tunePerformanceList)
        {
            try
            {
                if (tunePerformance == null)
                {
                    Logger.Info("Tune performance has no data to save");
                    return false;
                }
           
                UnitOfWork.BeginTransaction();

                // An existing header for the same ScanningID and ScanType is reused as it is,
                // without updating its fields.
                var lstTunePerformance = UnitOfWork.TunePerformance.GetAll().FirstOrDefault(x => x.ScanningID == tunePerformance.ScanningID && x.ScanType == tunePerformance.ScanType);

                if (lstTunePerformance == null)
                {
                    UnitOfWork.TunePerformance.Add(new Persistence.IoTEntities.TunePerformance()
                    {
                        ScanType = tunePerformance.ScanType, ElapsedTime = tunePerformance.ElapsedTime, Status = tunePerformance.Status, ScanningID = tunePerformance.ScanningID, LaunchContext = tunePerformance.LaunchContext, DIY = tunePerformance.DIY,
                        ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp()
                    });
                }

                foreach (var tunePerformanceDetail in tunePerformanceList)
                {
                    // Each detail's TunePerformance parent is the header returned by this lookup.
                    var lstTunePerformance1 = UnitOfWork.TunePerformance.GetAll().FirstOrDefault(x => x.ScanningID == tunePerformance.ScanningID && x.ScanType == tunePerformance.ScanType);

                    UnitOfWork.TunePerformanceDetails.Add(new Persistence.IoTEntities.TunePerformanceDetails()
                    {
                        ID = tunePerformanceDetail.ID, Description = tunePerformanceDetail.Description, Count = tunePerformanceDetail.Count,
                        ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp(), TunePerformance = lstTunePerformance1
                    });
                }

                UnitOfWork.Complete();             
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While saving SaveTunePerformance details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Adds a new header or merges into an existing one. For a FIX scan it then copies results
        /// onto the ADVISORY record of the same scan; for any other scan type it adds detail rows.
        /// </summary>
        public bool SaveAntiVirusScanDetails(AntiVirus antiVirus, List<AntiVirusDetails> antiVirusList)
        {
            try
            {
                if (antiVirus == null)
                {
                    Logger.Info("Anti virus has no data to save");
                    return false;
                }
           
                UnitOfWork.BeginTransaction();

                var lstAntiVirus = UnitOfWork.AntiVirus.GetAll().FirstOrDefault(x => x.ScanningID == antiVirus.ScanningID && x.ScanType == antiVirus.ScanType);

                if (lstAntiVirus == null)
                {
                    UnitOfWork.AntiVirus.Add(new Persistence.IoTEntities.AntiVirus()
                    {
                        FilesScanned = antiVirus.FilesScanned, VirusDetected = antiVirus.VirusDetected, VirusDeleted = antiVirus.VirusDeleted, 
                        SpywareDetected = antiVirus.SpywareDetected, SpywareDeleted = antiVirus.SpywareDeleted, SpywareMarkedToDelete = antiVirus.SpywareMarkedToDelete, 
                        MarkedForDeletion = antiVirus.MarkedForDeletion, TotalUnknowns = antiVirus.TotalUnknowns,UploadedtoSGS = antiVirus.UploadedtoSGS,RebootRequired = antiVirus.RebootRequired, 
                        ElapsedTime = antiVirus.ElapsedTime, Status = antiVirus.Status, ScanningID = antiVirus.ScanningID, DIY = antiVirus.DIY, ScanType = antiVirus.ScanType, LaunchContext = antiVirus.LaunchContext,
                        ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp()
                    });
                }
                else
                {
                    // TO have an aggregated data
                    lstAntiVirus.FilesScanned = antiVirus.FilesScanned;
                    // SpywareDeleted accumulates across saves while the other fields are
                    // overwritten; for example, stored 3 and incoming 2 give 5. VirusDetected,
                    // VirusDeleted, SpywareDetected and the other counters not listed here keep
                    // their stored values in this branch.
                    lstAntiVirus.SpywareDeleted += antiVirus.SpywareDeleted;
                    lstAntiVirus.ElapsedTime = antiVirus.ElapsedTime;  
                    lstAntiVirus.RebootRequired = antiVirus.RebootRequired;
                    lstAntiVirus.Status = antiVirus.Status;
                    // ScanningID and ScanType already equal the incoming values, because the
                    // lookup matched on both.
                    lstAntiVirus.ScanningID = antiVirus.ScanningID;
                    lstAntiVirus.DIY = antiVirus.DIY;
                    lstAntiVirus.ScanType =  antiVirus.ScanType;
                    lstAntiVirus.LaunchContext = antiVirus.LaunchContext;
                    lstAntiVirus.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                }

                // For SD the PUP data should be added to scan record
                if (antiVirus.ScanType == ScanType.FIX.ToString())
                {
                    // A FIX result is written onto the ADVISORY record of the same scan. If no
                    // ADVISORY record exists, antiVirusData is null, the next line throws, and the
                    // whole save is rolled back and returns false.
                    var antiVirusData = UnitOfWork.AntiVirus.GetAll().FirstOrDefault(x => x.ScanningID == antiVirus.ScanningID && x.ScanType == ScanType.ADVISORY.ToString());
                    antiVirusData.VirusDetected = antiVirus.VirusDetected;
                    antiVirusData.SpywareDetected = antiVirus.SpywareDetected;
                    antiVirusData.SpywareMarkedToDelete = antiVirus.SpywareMarkedToDelete;
                    antiVirusData.MarkedForDeletion = antiVirus.MarkedForDeletion;
                    antiVirusData.TotalUnknowns = antiVirus.TotalUnknowns;
                    antiVirusData.UploadedtoSGS = antiVirus.UploadedtoSGS;
                    antiVirusData.RebootRequired = antiVirus.RebootRequired;
                    antiVirusData.DIY = antiVirus.DIY;
                    antiVirusData.LaunchContext = antiVirus.LaunchContext;
                    antiVirusData.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();

                    // In a FIX save no detail rows are added. Each incoming ID only sets IsFix on
                    // the advisory detail with that ID, and an ID with no advisory detail throws
                    // and rolls back every change above.
                    foreach (var av in antiVirusList)
                    {
                        var avAdvisory =
                            UnitOfWork.AntiVirusDetails.GetAll().Where(x =>x.AntiVirus == antiVirusData && x.ID == av.ID).FirstOrDefault();
                        avAdvisory.IsFix = av.IsFix;
                        avAdvisory.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                    }
                }
                else
                {
                    foreach (var avDetails in antiVirusList)
                    {
                        // Each new detail is linked to the header returned by this lookup for the
                        // incoming ScanType.
                        var lstAntiVirus1 = UnitOfWork.AntiVirus.GetAll().FirstOrDefault(x => x.ScanningID == antiVirus.ScanningID && x.ScanType == antiVirus.ScanType);

                        UnitOfWork.AntiVirusDetails.Add(new Persistence.IoTEntities.AntiVirusDetails()
                        {
                            ID = avDetails.ID, Description = avDetails.Description, Path = avDetails.Path, AVGroup = avDetails.Group, IsIgnore = avDetails.IsIgnore, IsFix = avDetails.IsFix,
                            ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp(), AntiVirus = lstAntiVirus1
                        });
                    }
                }
                    // Commits the header add or merge and the detail changes of either branch in
                    // one step.
                    UnitOfWork.Complete();               
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While saving SaveAntiVirus details : " + ex.Message);
                UnitOfWork.Rollback();             
            }
            return false;
        }

        /// <summary>
        /// group is a comma-separated list of group names. Null or empty input returns false
        /// without opening a transaction.
        /// </summary>
        public bool SaveAntiVirusFixDetails(string group)
        {
            try
            {
                if (string.IsNullOrEmpty(group))
                {
                    return false;
                }

                Logger.Info("PUP fix group :" + group);
                UnitOfWork.BeginTransaction();

                // Targets the newest ADVISORY antivirus record with an empty DIY, taken as the one
                // with the highest ID. When there is none, nothing is marked, but the method still
                // commits and returns true.
                var antiVirusData =
                    UnitOfWork.AntiVirus.GetAll().Where(x => string.IsNullOrEmpty(x.DIY) && x.ScanType == ScanType.ADVISORY.ToString())
                        .OrderByDescending(x => x.ID).FirstOrDefault();
                IEnumerable<Persistence.IoTEntities.AntiVirusDetails> lstAntiVirusDetails = null;
                if (antiVirusData != null)
                {
                    // The filter is lazy and runs each time it is enumerated. A detail matches
                    // when it belongs to the chosen record, is not the ESecurity2001 entry, is not
                    // yet fixed, and its AVGroup contains any group token, compared
                    // case-insensitively after trimming. For example, "Adware, Toolbar" yields
                    // "adware" and "toolbar", so an AVGroup of "Adware.Generic" matches. An empty
                    // token, as from a trailing comma, matches every group.
                    lstAntiVirusDetails = UnitOfWork.AntiVirusDetails.GetAll().Where(x =>
                    {
                        if (x.AntiVirus.ID == antiVirusData.ID)
                        {
                            if (x.ID != ESecurityID.ESecurity2001.ToString() && x.IsFix == false)
                            {
                                return group.Split(',').Any(res => x.AVGroup.Trim().ToLower().Contains(res.Trim().ToLower()));
                            }
                        }
                        return false;
                    });       
                }

                if (lstAntiVirusDetails != null)
                {
                    // Count() runs the query once for the log, and the foreach below runs it
                    // again.
                    Logger.Info("AV Count" + lstAntiVirusDetails.Count());
                    foreach (var avDetails in lstAntiVirusDetails)
                    {
                        // Marked details are saved by Complete, and their IsFix value of true
                        // keeps them out of later calls.
                        avDetails.IsFix = true;
                    }    
                }

                UnitOfWork.Complete();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While saving SaveAntiVirusIgnourDetails details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        

        /// <summary>
        /// Sets Status to the enum's name on every CleanFile, TunePerformance, OptimizeNetwork and
        /// AntiVirus record of the scan, whatever its ScanType. A scan with no records still
        /// commits and returns true.
        /// </summary>
        public bool UpdateScanStatus(string scanningID, ScanFinalResult scanFinalResult)
        {
            try
            {
                UnitOfWork.BeginTransaction();

                var cleanFile = UnitOfWork.CleanFile.GetAll().Where(x => x.ScanningID == scanningID);
                if (cleanFile != null)
                {
                    foreach (var CF in cleanFile)
                    {
                        CF.Status = scanFinalResult.ToString();
                    }   
                }

                var tp = UnitOfWork.TunePerformance.GetAll().Where(x => x.ScanningID == scanningID);
                if (tp != null)
                {
                    foreach (var TP in tp)
                    {
                        TP.Status = scanFinalResult.ToString();
                    }   
                }

                var on = UnitOfWork.OptimizeNetwork.GetAll().Where(x => x.ScanningID == scanningID);
                if (on != null)
                {
                    foreach (var ON in on)
                    {
                        ON.Status = scanFinalResult.ToString();
                    }   
                }

                var av = UnitOfWork.AntiVirus.GetAll().Where(x => x.ScanningID == scanningID);
                if (av != null)
                {
                    foreach (var AV in av)
                    {
                        AV.Status = scanFinalResult.ToString();
                    }   
                }
                
                // All four record types are committed together, so a failure leaves every status
                // as it was.
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the UpdateScanStatus : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Returns one entry per advisory clean-file detail, with the fix results of the same scan
        /// and DIY value joined in by detail ID.
        /// </summary>
        public List<SoftwareScanCleanFilesDetails> GetCleanFilesDetails(string scanningID, string diy)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                List<SoftwareScanCleanFilesDetails> softwareScanCleanFilesDetailsList = new List<SoftwareScanCleanFilesDetails>();

                // SingleOrDefault throws when more than one row matches. That exception is caught,
                // so the method returns null.
                var cleanData = UnitOfWork.CleanFile.GetAll()?.SingleOrDefault(x => x.ScanningID == scanningID && x.DIY == diy && x.ScanType == ScanType.ADVISORY.ToString());
                var fixData = UnitOfWork.CleanFile.GetAll()?.SingleOrDefault(x => x.ScanningID == scanningID && x.DIY == diy && x.ScanType == ScanType.FIX.ToString());

                var lstCleanFileDetails = cleanData != null ? UnitOfWork.CleanFileDetails.GetAll().Where(x => x.CleanFile.ID == cleanData.ID) : null;
                var lstFixFileDetails = fixData != null ? UnitOfWork.CleanFileDetails.GetAll().Where(x => x.CleanFile.ID == fixData.ID) : null;
                // Complete runs before the detail queries are enumerated; those queries are only
                // run by the Select below.
                UnitOfWork.Complete(); // Retrieved the final list

                if (lstCleanFileDetails != null)
                {
                    // When no fix detail has the same ID, the null Count and Size convert to 0.
                    // For example, an advisory detail with Count 120 and Size 45 and a fix detail
                    // with Count 118 and Size 44 give AvailableCount 120, PotentialRecoveryInMB
                    // 45, SuccessCount 118 and ReclaimedInMB 44.
                    softwareScanCleanFilesDetailsList = lstCleanFileDetails.Select(cleanFileDetail => new SoftwareScanCleanFilesDetails()
                    {
                        ID = Convert.ToString(cleanFileDetail.ID), 
                        Description = Convert.ToString(cleanFileDetail.Description),
                        AvailableCount = Convert.ToInt32(cleanFileDetail.Count), 
                        PotentialRecoveryInMB = Convert.ToInt32(cleanFileDetail.Size),
                        SuccessCount = lstFixFileDetails != null ? Convert.ToInt32(lstFixFileDetails.FirstOrDefault(x => x.ID == cleanFileDetail.ID)?.Count) : 0,
                        ReclaimedInMB = lstFixFileDetails != null ? Convert.ToInt32(lstFixFileDetails.FirstOrDefault(x => x.ID == cleanFileDetail.ID)?.Size) : 0,
                    }).ToList();
                }
                // Without an advisory record the list is empty; null is returned only after an
                // exception.
                return softwareScanCleanFilesDetailsList;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the GetCleanFilesDetails : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return null;
        }
        #endregion
    }
}
