/*
 * Reads, updates and saves support case records through the shared UnitOfWork, and maps between
 * the persistence CaseDetails entity and the domain CaseDetails model. Every database method wraps
 * its work in BeginTransaction, then Complete, and on any exception it logs the message, calls
 * Rollback and returns null, false or nothing instead of throwing. The read methods turn
 * Unix-format timestamp columns into display strings, and SaveCaseDetails parses strings back into
 * timestamps. A separate pair of methods stores and reads the data vault last-sync time as a Unix
 * timestamp string in the app settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.Repositories;
using Torritix.Services.SupportAssist.UtilityFiles;
using CaseDetailsEntity = Torritix.Services.SupportAssist.Persistence.IoTEntities.CaseDetails;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    /// <summary>
    ///     This class will handle all the database operations
    /// </summary>
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        ///     This method will get the open case details
        /// </summary>
        public List<CaseDetails> GetOpenCaseDetails()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                var openCaseDetails = UnitOfWork.CaseDetails.GetAll();
                UnitOfWork.Complete();
                var caseDetails = new List<CaseDetails>();

                if (openCaseDetails != null)
                {
                    // Reuses the sequence when it is already a list and otherwise copies it once,
                    // so Any and Select below do not enumerate the source twice. This method
                    // copies every record without filtering and maps only CaseId and Status.
                    var caseDetailsRecords = openCaseDetails as IList<CaseDetailsEntity> ?? openCaseDetails.ToList();
                    if (caseDetailsRecords.Any())
                    {
                        caseDetails.AddRange(caseDetailsRecords.Select(cas => new CaseDetails
                        {
                            CaseId = cas.SRNo,
                            Status = cas.Status
                        }));
                    }

                    // An empty list comes back when the repository yields no rows; null comes back
                    // only when GetAll returned null or an exception was caught.
                    return caseDetails;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during reading the open case details : " + ex.Message);
                UnitOfWork.Rollback();
            }

            return null;
        }

        /// <summary>
        ///     This method will return case details
        /// </summary>
        public List<CaseDetails> GetCaseDetails()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // A closed timestamp of 0 marks a case that is still open, so only open cases pass
                // this filter. Where is deferred, so the filter runs when the sequence is
                // materialised below.
                var caseDetailsCollection = UnitOfWork.CaseDetails.GetAll().Where(x => x.CaseClosedDateUnixFormat == 0);
                UnitOfWork.Complete();
                var caseDetails = new List<CaseDetails>();
                var records = caseDetailsCollection as IList<CaseDetailsEntity> ?? caseDetailsCollection.ToList();
                if (records.Any())
                {
                    // CreatedOn uses the "MMM dd, yyyy" pattern, which gives a short month name, a
                    // two-digit day and a four-digit year. A stored value of 0 in ClosedOn or
                    // LastUpdated becomes the string of DateTime.MinValue rather than a converted
                    // epoch date.
                    caseDetails.AddRange(records.Select(cas => new CaseDetails
                    {
                        CaseId = cas.SRNo,
                        CreatedOn = cas.CaseCreatedDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp().ToString("MMM dd, yyyy"),
                        Status = cas.Status,
                        IsClosedByUser = cas.IsClosedByUser,
                        ClosedOn =
                            cas.CaseClosedDateUnixFormat == 0
                                ? DateTime.MinValue.ToString()
                                : cas.CaseClosedDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp().ToString(),
                        LastUpdated =
                            cas.ModifiedTimeUnixFormat == 0
                                ? DateTime.MinValue.ToString()
                                : cas.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp().ToString()
                    }));
                }

                return caseDetails;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the Case Details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return null;
        }

        /// <summary>
        ///     This method will update the Last seven day case details
        /// </summary>
        public void UpdateLastSevenDaysCaseDetails()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // The seven-day cutoff is recomputed from DateTime.Now for each record. For
                // example, a non-cancelled case created eight days ago falls below the cutoff and
                // is selected, while one created six days ago is kept as it is. ToList fixes the
                // set before the loop changes Status, so the Cancelled filter is not re-evaluated
                // while the records are being edited.
                var caseDetailsCollection =
                    UnitOfWork.CaseDetails.GetAll()
                        .Where(
                            x =>
                                x.Status != ECaseStatus.Cancelled.ToString() &&
                                x.CaseCreatedDateUnixFormat < DateTime.Now.AddDays(-7).ToUnixTimeStamp()).ToList();

                if (caseDetailsCollection.Any())
                {
                    // The entities are changed in place and no explicit update call is made; the
                    // changes are made before Complete is called.
                    foreach (var caseDetails in caseDetailsCollection)
                    {
                        caseDetails.Status = ECaseStatus.Cancelled.ToString();
                        caseDetails.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                    }
                }
                UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during updating last seven days Case Details : " + ex.Message);
                UnitOfWork.Rollback();
            }
        }

        /// <summary>
        ///     This method will get the cases which are still open
        /// </summary>
        public List<CaseDetails> GetLatestCaseDetail()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Open cases are ordered newest-created first, so element 0 of the returned list
                // is the most recently created open case.
                var caseDetailsCollection =
                    UnitOfWork.CaseDetails.GetAll().Where(x => x.CaseClosedDateUnixFormat == 0).OrderByDescending(
                        x => x.CaseCreatedDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp());
                UnitOfWork.Complete();
                var caseDetails = new List<CaseDetails>();

                var records = caseDetailsCollection as IList<CaseDetailsEntity> ?? caseDetailsCollection.ToList();
                if (records.Any())
                {
                    caseDetails.AddRange(records.Select(cas => new CaseDetails
                    {
                        CaseId = cas.SRNo,
                        CreatedOn = cas.CaseCreatedDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp().ToString("MMM dd, yyyy"),
                        Status = cas.Status,
                        IsClosedByUser = cas.IsClosedByUser,
                        ClosedOn = cas.CaseClosedDateUnixFormat == 0 ? null : cas.CaseClosedDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp().ToString()
                    }));
                }

                return caseDetails;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the Case latest Details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return null;
        }

        /// <summary>
        /// Get the all unique case details
        /// </summary>
        /// <returns>case details</returns>
        public List<CaseDetails> GetUniqueCaseDetails()
        {
            try
            {
                UnitOfWork.BeginTransaction();

                // The alert query is lazy and is enumerated by the foreach below while the
                // transaction is still open; only alerts whose parsed status equals HIT are kept.
                var alertDetails = UnitOfWork.AlertDetails.GetAll().Where(x => EnumUtility<EAlertStatus>.Parse(x.AlertStatus) == EAlertStatus.HIT);
            
                var caseDetailsCollection = new List<CaseDetailsEntity>();
                foreach (var alert in alertDetails)
                {
                    // Each alert triggers its own GetAll and filter on SRNo. If two alerts share a
                    // CaseId, the same case rows are added twice, and the grouping step later
                    // collapses those duplicates.
                    caseDetailsCollection.AddRange(UnitOfWork.CaseDetails.GetAll().Where(x => x.SRNo == alert.CaseId));
                }
                UnitOfWork.Complete();

                // For each SRNo only the most recently modified row is kept. For example, rows for
                // case A modified at t1 and t3 and a row for case B yield A@t3 and B.
                var caseGroups = caseDetailsCollection.GroupBy(x => x.SRNo, (key, g) => g.OrderByDescending(e => e.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()).First());
                var caseDetails = new List<CaseDetails>();

                var caseGroupsCollection = caseGroups as IList<CaseDetailsEntity> ?? caseGroups.ToList();
                // From the one row per case, the row with the latest creation time is picked, so
                // the returned list holds at most one element.
                var latestCase = caseGroupsCollection.OrderByDescending(x => x.CaseCreatedDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()).FirstOrDefault();
                // This guard also protects against latestCase being null, which FirstOrDefault
                // returns for an empty collection.
                if (caseGroupsCollection.Any())
                {
                    caseDetails.Add(new CaseDetails()
                    {
                        CaseId = latestCase.SRNo,
                        CreatedOn = latestCase.CaseCreatedDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp().ToString("MMM dd, yyyy"),
                        Status = latestCase.Status,
                        IsClosedByUser = latestCase.IsClosedByUser,
                    });
                }

                return caseDetails;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading the Device Details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return null;
        }

        /// <summary>
        ///     This method will save DDV Last time stamp
        /// </summary>
        /// <param name="ddvLastTimeStamp"></param>
        public void SaveDDVLastTimeStamp(DateTime ddvLastTimeStamp)
        {
            // The value is stored in Unix-timestamp form as a string; GetDDVLastTimeStamp reverses
            // the conversion.
            var syncLastRunTime = ddvLastTimeStamp.ToUnixTimeStamp();
            SaveAppSettingValue(EAppSetting.TorritixDataVaultLastSyncTime, syncLastRunTime.ToString(), false);
        }

        /// <summary>
        ///     This method will return whether the Case is processed in DB
        /// </summary>
        /// <param name="batchId"></param>
        /// <returns>True if case exists otherwise false</returns>
        public bool IsBatchProcessed(string batchId)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // This yields true only when a row whose SRNo equals batchId has a non-zero closed
                // timestamp, meaning the case is closed. Open or unknown IDs give false. A null
                // batchId also ends in false, either through an empty match or through the catch
                // block.
                var cases = UnitOfWork.CaseDetails.GetAll().Where(x => x.CaseClosedDateUnixFormat != 0 && batchId.Equals(x.SRNo));
                UnitOfWork.Complete();
                return cases.Any();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Reading is batch processed : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        ///     This method will get the DDV Last time stamp
        /// </summary>
        public DateTime GetDDVLastTimeStamp()
        {
            var lastTimeStamp = GetAppSettingValue(EAppSetting.TorritixDataVaultLastSyncTime);
            // A missing or empty setting maps to DateTime.MaxValue, which callers receive instead
            // of null when no sync time has been stored yet.
            if (string.IsNullOrEmpty(lastTimeStamp))
            {
                return DateTime.MaxValue;
            }

            // A non-numeric stored value makes Convert.ToInt64 throw, and this method does not
            // catch that exception.
            var ddvStampTime = Convert.ToInt64(lastTimeStamp);
            var lastSyncTime = ddvStampTime.ConvertToSystemDateTimeFromUnixTimeStamp();
            return lastSyncTime;
        }

        /// <summary>
        ///     This method will save the Case Details
        /// </summary>
        /// <param name="caseDetails"></param>
        public bool SaveCaseDetails(List<CaseDetails> caseDetails)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // All existing rows are loaded once, and each incoming item is matched against
                // this snapshot by CaseId to decide between insert and update. Rows added in this
                // loop are not placed in the snapshot.
                var caseCollection = UnitOfWork.CaseDetails.GetAll().ToList();
                foreach (var cas in caseDetails)
                {
                    // CreatedOn and ClosedOn are parsed with Convert.ToDateTime, so an unparseable
                    // string throws, the whole batch is rolled back and the method returns false.
                    // An empty CreatedOn defaults to the current time, and an empty ClosedOn gives
                    // a 0 timestamp (open) and DateTime.MinValue as the closed date.
                    if (!caseCollection.Any(x => x.SRNo == cas.CaseId))
                    {
                        UnitOfWork.CaseDetails.Add(new CaseDetailsEntity()
                        {
                            SRNo = cas.CaseId,
                            ServiceRequestType = cas.ServiceRequestType.ToString(),
                            Status = cas.Status,
                            SubStatus = cas.SubStatus,
                            CaseSource = cas.CaseSource,
                            CaseCreatedDateUnixFormat = (!string.IsNullOrEmpty(cas.CreatedOn)) ? Convert.ToDateTime(cas.CreatedOn).ToUnixTimeStamp() : DateTime.Now.ToUnixTimeStamp(),
                            CaseClosedDateUnixFormat = (!string.IsNullOrEmpty(cas.ClosedOn)) ? Convert.ToDateTime(cas.ClosedOn).ToUnixTimeStamp() : 0,
                            CaseClosedDate = (!string.IsNullOrEmpty(cas.ClosedOn)) ? Convert.ToDateTime(cas.ClosedOn) : DateTime.MinValue,
                            Title = cas.Title,
                            Severity = cas.Severity,
                            DispatchNumber = cas.DispatchNumber,
                            DispatchStatus = cas.DispatchStatus,
                            ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp(),
                            IsClosedByUser = cas.IsClosedByUser,
                            CaseStatus = cas.CaseStatus.ToString(),
                            WarrantyStatus = cas.WarrantyStatus.ToString(),
                            EventId = cas.EventId,
                            TrapId = cas.TrapId
                        });
                    }
                    else
                    {
                        // The update path overwrites every mapped field from the incoming item,
                        // applies the same empty-string defaults as the insert path and sets
                        // ModifiedTimeUnixFormat to the current time.
                        var record = caseCollection.FirstOrDefault(x => x.SRNo == cas.CaseId);

                        if (record != null)
                        {
                            record.ServiceRequestType = cas.ServiceRequestType.ToString();
                            record.Status = cas.Status;
                            record.SubStatus = cas.SubStatus;
                            record.CaseSource = cas.CaseSource;
                            record.CaseCreatedDateUnixFormat = (!string.IsNullOrEmpty(cas.CreatedOn)) ? Convert.ToDateTime(cas.CreatedOn).ToUnixTimeStamp() : DateTime.Now.ToUnixTimeStamp();
                            record.CaseClosedDateUnixFormat = (!string.IsNullOrEmpty(cas.ClosedOn)) ? Convert.ToDateTime(cas.ClosedOn).ToUnixTimeStamp() : 0;
                            record.Title = cas.Title;
                            record.Severity = cas.Severity;
                            record.DispatchNumber = cas.DispatchNumber;
                            record.DispatchStatus = cas.DispatchStatus;
                            record.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                            record.IsClosedByUser = cas.IsClosedByUser;
                            record.CaseStatus = cas.CaseStatus.ToString();
                            record.WarrantyStatus = cas.WarrantyStatus.ToString();
                            record.EventId = cas.EventId;
                            record.TrapId = cas.TrapId;
                        }
                    }
                }
                // True is returned only after Complete runs without an exception. Any failure,
                // including a null caseDetails list that fails in the foreach, is logged, rolled
                // back and reported as false.
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While saving the case details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }
    }
}
