/*
 * Reads and changes stored take-over notification and alert rows through the UnitOfWork
 * repositories, and maps stored rows to domain TakeOverNotification objects by turning their unix
 * timestamps into DateTime values. Each method opens a transaction with BeginTransaction, filters
 * GetAll with LINQ, changes, adds or removes rows, and commits with Complete. Each catch block
 * logs the message and calls Rollback; most then return false or null. The method that picks the
 * notification to show chains several checks: an optional queue entry, the action state, a 24-hour
 * window for missed items, recency, criticality and a per-user category check. Save and Update
 * find rows by exact ID or by an ID that contains the given one, while Check and Delete accept
 * only an exact ID.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.DomainModel;


namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    /// <summary>
    ///  This class is handles Data access for adding device information and updating device information to the database
    /// </summary>
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// Update the Purchase details for an event
        /// </summary>
        /// <param name="eventId">Event Id</param>
        /// <param name="trapId">OEM trap Id</param>
        /// <param name="isNeverReminMe">True: if user has opted never remind me</param>
        /// <returns></returns>
        public bool UpdatePurchaseDetailsForAlert(string eventId, string trapId, bool isNeverReminMe = false) 
        {
            // A failure in the query or the commit goes to the catch, which returns false; success
            // returns true even when no alert matched.
            try
            {
                // The transaction is opened before reading so that all status changes below are
                // committed together by Complete.
                UnitOfWork.BeginTransaction();

                //Get Alert with matching EventId and TrapId
                var alert = UnitOfWork.AlertDetails.GetAll().Where(x => x.EventID.Equals(eventId)                                                                     
                                                                     && x.TrapID.Equals(trapId));

                // Where is deferred, so Any and the foreach below each evaluate the EventID and
                // TrapID filter.
                if (alert != null && alert.Any())
                {
                    //Check if never remind me is selected
                    foreach (var item in alert)
                    {
                        //Update the AlertStatus for currently matching event
                        //If user has opted IgnorePurchaseAlert then update AlertStatus as PurchaseNeverRemindMe else PurchaseAccepted
                        if (isNeverReminMe)
                        {
                            // Statuses are stored as the enum member name. This branch leaves
                            // ShowSkip as it is.
                            item.AlertStatus = EAlertStatus.PurchaseNeverRemindMe.ToString();
                        }
                        else
                        {
                            // Only an accepted purchase also clears ShowSkip.
                            item.AlertStatus = EAlertStatus.PurchaseAccepted.ToString();
                            item.ShowSkip = false;
                        }
                    }
                }
                // Commits the changed statuses; with no matching alert it commits nothing and the
                // method still returns true.
                UnitOfWork.Complete();

                return true;
            }
            catch (Exception ex)
            {
                // Discards any status changes made before the failure; only ex.Message is logged,
                // not the stack trace.
                UnitOfWork.Rollback();
                Logger.Error("Error occurred while updating Purchase details."+ex.Message);
            }
            return false;

        }


        /// <summary>
        ///Gets Take Over notification
        /// </summary>
        /// <returns></returns>
        public TakeOverNotification GetTakeoverNotifiactionTobeShown(bool isAdminUser,long queueId = 0)
        {
            try
            {
                // Every read below runs inside this transaction, which is committed before the
                // results are enumerated.
                UnitOfWork.BeginTransaction();
                IEnumerable<Persistence.IoTEntities.TakeOverNotification> takeOverNotification = null;
                // The default queueId of 0 skips the queue lookup and goes straight to the general
                // selection.
                if(queueId!= 0)
                {
                    // The queue entry's NotificationType.Name is the key matched against
                    // TakeOverNotification.NotificationID.
                    Persistence.IoTEntities.NotificationQueue notificationQueue =
                        UnitOfWork.NotificationQueue.GetAll().FirstOrDefault(x => x.QueueId == queueId);
                    if(notificationQueue!=null)
                    {
                        // When the queue entry exists, candidates are limited to that one ID. The
                        // sequence is then non-null even if it matches nothing, so the fallback
                        // below is skipped and null is returned.
                        takeOverNotification =
                            UnitOfWork.TakeOverNotification.GetAll().Where(x => x.NotificationID == notificationQueue.NotificationType.Name);
                    }
                }
                // Fallback used when queueId is 0 or no queue entry has that id.
                if(takeOverNotification == null)
                {
                    // A row qualifies if no action was taken, or if it was Missed and last
                    // modified more than 24 hours ago. Example: a row missed at 10:00 qualifies
                    // again after 10:00 the next day. Newest modified rows come first, and ties go
                    // to the lower Criticality value.
                    takeOverNotification = UnitOfWork.TakeOverNotification.GetAll().Where(x =>
                    x.ActionTaken == EActionTaken.None
                    || (x.ActionTaken == EActionTaken.Missed
                    && x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp().AddHours(24) < DateTime.Now))
                       .OrderByDescending(x => x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp())
                       .ThenBy(x => x.Criticality);
                }
                // The filter is deferred and is only evaluated by FirstOrDefault below, after this
                // commit.
                UnitOfWork.Complete();

                if (takeOverNotification !=null)
                {
                    // Takes the first candidate, in the order above, whose Category passes the
                    // per-user check for the given admin flag.
                    var takeOverNotificationToBeShown = takeOverNotification.Where(x => CheckIfNotificationCanbeShownToCurrentUser(x.Category, isAdminUser)).FirstOrDefault();

                    if(takeOverNotificationToBeShown!=null)
                    {
                        // Only display fields and times are copied; ActionTaken, Criticality and
                        // Type are not set on the result.
                        return new TakeOverNotification
                        {
                            NotificationID = takeOverNotificationToBeShown.NotificationID,
                            File = takeOverNotificationToBeShown.File,
                            Category = takeOverNotificationToBeShown.Category,
                            Title = takeOverNotificationToBeShown.Title,
                            ShortText = takeOverNotificationToBeShown.ShortText,
                            TriggerTime = takeOverNotificationToBeShown.TriggerTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                            ModifiedTime = takeOverNotificationToBeShown.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()
                        };
                    }
                }              
                // Null here means no candidate passed the filters or the user check.
                return null;
            }
            catch (Exception ex)
            {
                // A failure also returns null, the same value as having nothing to show.
                Logger.Error("An exception occured during the getting Take Over notification : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return null;
        }

        /// <summary>
        /// Gets the names of the PCDR take over notifications
        /// </summary>
        /// <returns></returns>
        public List<string> GetPcDrTakeoverNotifiactionName()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Starts empty, so a database with no PCDR rows yields an empty list.
                List<string> notifictionName = new List<string>();

                // The deferred filter is evaluated by the foreach below, after Complete.
                var takeoverNotification = UnitOfWork.TakeOverNotification.GetAll().Where(x => x.Category == ETakeOverNotification.PCDR);
                UnitOfWork.Complete();

                foreach (var item in takeoverNotification)
                {
                    // Only IDs are collected, in the order the repository returns them.
                    notifictionName.Add(item.NotificationID);
                }

                return notifictionName;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during the getting Take Over notification : " + ex.Message);
                UnitOfWork.Rollback();
            }
            // Null on failure, unlike the empty list returned when no PCDR rows exist.
            return null;
        }

        /// <summary>
        /// To save the notification details to DB.
        /// </summary>
        /// <param name="takeoverNotificationList"></param>
        /// <returns></returns>
        public bool SaveTakeoverNotification(TakeOverNotification takeoverNotificationList)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Inserts only if no row has the same ID or an ID that contains the new one as a
                // substring. Example: with "CASE_123" stored, saving "CASE_12" adds nothing but
                // still returns true.
                if (UnitOfWork.TakeOverNotification.GetAll().FirstOrDefault(x => x.NotificationID == takeoverNotificationList.NotificationID || x.NotificationID.Contains(takeoverNotificationList.NotificationID)) == null)
                {
                    // Trigger and modified times are both set to now; the input carries no times
                    // into the row. A Criticality that does not fit a 16-bit integer makes
                    // Convert.ToInt16 throw, and the save is rolled back.
                    UnitOfWork.TakeOverNotification.Add(new Persistence.IoTEntities.TakeOverNotification
                    {
                        NotificationID = takeoverNotificationList.NotificationID,
                        Criticality = Convert.ToInt16(takeoverNotificationList.Criticality),
                        ShortText = takeoverNotificationList.ShortText,
                        Category = takeoverNotificationList.Category,
                        TriggerTimeUnixFormat = DateTime.Now.ToUnixTimeStamp(),
                        ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp(),
                        File = takeoverNotificationList.File,
                        ActionTaken =takeoverNotificationList.ActionTaken,
                        Title = takeoverNotificationList.Title,
                        Type = takeoverNotificationList.Type
                    });
                }
                // Returns true whether a row was inserted or skipped as a duplicate.
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured While saving Takeover Notification details : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }
        /// <summary>
        /// Updates the Take Over Notification
        /// </summary>
        /// <param name="takeOverNotification"></param>
        /// <returns></returns>
        public bool UpdateTakeOverNotification(TakeOverNotification takeOverNotification)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Uses the same exact-or-contains ID rule as the save, and also requires an exact
                // Category match; only the first match is updated.
                var takeOverNotificationToBeUpdated = UnitOfWork.TakeOverNotification.GetAll().Where(x => (x.NotificationID == takeOverNotification.NotificationID || x.NotificationID.Contains(takeOverNotification.NotificationID)) && x.Category == takeOverNotification.Category).FirstOrDefault();
                if(takeOverNotificationToBeUpdated!= null)
                {
                    // Each field keeps the stored value when the incoming text is null or empty,
                    // so callers can send partial updates. Category and ActionTaken apply that
                    // rule to their ToString text.
                    takeOverNotificationToBeUpdated.Category = string.IsNullOrEmpty(takeOverNotification.Category.ToString())? takeOverNotificationToBeUpdated.Category : takeOverNotification.Category;
                    takeOverNotificationToBeUpdated.ActionTaken = string.IsNullOrEmpty(takeOverNotification.ActionTaken.ToString()) ? takeOverNotificationToBeUpdated.ActionTaken : takeOverNotification.ActionTaken;
                    takeOverNotificationToBeUpdated.File = string.IsNullOrEmpty(takeOverNotification.File) ? takeOverNotificationToBeUpdated.File : takeOverNotification.File;
                    // The modified time is always refreshed on a match; the 24-hour Missed window
                    // and the newest-first ordering in the selection both read it.
                    takeOverNotificationToBeUpdated.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                    takeOverNotificationToBeUpdated.ShortText = string.IsNullOrEmpty(takeOverNotification.ShortText) ? takeOverNotificationToBeUpdated.ShortText : takeOverNotification.ShortText;
                    takeOverNotificationToBeUpdated.Title = string.IsNullOrEmpty(takeOverNotification.Title) ? takeOverNotificationToBeUpdated.Title : takeOverNotification.Title;
                    takeOverNotificationToBeUpdated.Type = string.IsNullOrEmpty(takeOverNotification.Type) ? takeOverNotificationToBeUpdated.Type : takeOverNotification.Type;
                }
                // Returns true even when no row matched and nothing changed.
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during the Updating Take Over notification : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }
        /// <summary>
        /// checks if the notification exists
        /// </summary>
        /// <param name="notificationId"></param>
        /// <returns></returns>
        public TakeOverNotification CheckTakeOverNotificationEntry(string notificationId)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Exact ID match only, so a stored "CASE_123" is not found by "CASE_12" here,
                // although Save treats it as a duplicate.
                var takeOverNotification = UnitOfWork.TakeOverNotification.GetAll().Where(x => x.NotificationID == notificationId).FirstOrDefault();
                UnitOfWork.Complete();
                if (takeOverNotification != null)
                {
                    // Unlike the selection mapping, this copy includes ActionTaken so callers can
                    // see the current state.
                    return new TakeOverNotification
                    {
                        NotificationID = takeOverNotification.NotificationID,
                        File = takeOverNotification.File,
                        Category = takeOverNotification.Category,
                        Title = takeOverNotification.Title,
                        ShortText = takeOverNotification.ShortText,
                        TriggerTime = takeOverNotification.TriggerTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                        ModifiedTime = takeOverNotification.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                        ActionTaken=takeOverNotification.ActionTaken
                    };
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured while checking takeover notification : " + ex.Message);
                UnitOfWork.Rollback();
            }
            // Null on failure, the same value as "no such entry".
            return null;
        }

        /// <summary>
        /// Deletes the Take over notification.
        /// </summary>
        /// <param name="notificationID"></param>
        /// <returns></returns>
        public bool DeleteTakeOverNotification(string notificationID)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Exact ID match; only the first matching row is removed, and true is returned
                // even when none exists.
                var takeOverNotification = UnitOfWork.TakeOverNotification.GetAll().Where(x => x.NotificationID == notificationID).FirstOrDefault();
                if(takeOverNotification != null)
                {
                    UnitOfWork.TakeOverNotification.Remove(takeOverNotification);
                }
                UnitOfWork.Complete();

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured while deleting takeover notification : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Gets the list of PCDR Notifications
        /// </summary>
        /// <param name="startDate">The start date from which the results have to be downloaded</param>
        /// <param name="endDate">The end date from which the results have to be downloaded</param>
        /// <returns></returns>
        public List<TakeOverNotification> GetPCDRNotificationDataFromDb(DateTime startDate, DateTime endDate)
        {
            // Created before the try, so the method returns an empty list, not null, when nothing
            // matches or when a query fails.
            List<TakeOverNotification> pcDrNotifications = new List<TakeOverNotification>();
            try
            {
                UnitOfWork.BeginTransaction();
                // The range is half-open: a row modified exactly at startDate is included, and one
                // modified exactly at endDate is not. ToList reads the rows before the commit.
                List<Persistence.IoTEntities.TakeOverNotification> getAllPcDrNotification = UnitOfWork.TakeOverNotification.GetAll().Where(x => x.Category == ETakeOverNotification.PCDR && 
                (x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() >= startDate && x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() < endDate))
                    .OrderByDescending(x=>x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()).ToList();
                UnitOfWork.Complete();

                if (getAllPcDrNotification != null && getAllPcDrNotification.Count > 0)
                { 
                    // Each row becomes a history entry with the fixed ScanName "NOTIFICATION" and
                    // Type "SCAN". The list is assigned only after ToList completes, so a failure
                    // while mapping leaves it empty.
                    pcDrNotifications = getAllPcDrNotification.Select(takeoverNotification =>
                        new TakeOverNotification
                    {
                        ScanName = "NOTIFICATION",
                        Type = "SCAN",
                        Title = takeoverNotification.Title,
                        FinalResult = takeoverNotification.ActionTaken == EActionTaken.None ? (
                                      takeoverNotification.ActionTaken.ToString() == EActionTaken.None.ToString() ? "OPEN" : takeoverNotification.ActionTaken.ToString().ToUpper()) :
                                       ((takeoverNotification.ActionTaken.ToString() == EActionTaken.Accept.ToString()) ? "COMPLETE" :
                                       takeoverNotification.ActionTaken.ToString().ToUpper()),
                        Time = !string.IsNullOrEmpty(takeoverNotification.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp().ToString()) ? Convert.ToDateTime(takeoverNotification.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()) :
                                    takeoverNotification.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()
                    }).ToList();
                } 
            }
            catch (Exception exc)
            {
                // Logs and rolls back, then returns the list as it was last assigned.
                Logger.Error("An exception occured during the getting PCDR Notification Data From Db : " + exc.Message);
                UnitOfWork.Rollback();
            }
            return pcDrNotifications;
        }

        /// <summary>
        /// Update PCDR Take over notification status
        /// </summary>
        /// <returns></returns>
        public bool UpdatePcDrTakeOverNotificationStatus()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Every PCDR row is marked Accept whatever its current state. Its modified time is
                // left unchanged, unlike in the case update below.
                var noti = UnitOfWork.TakeOverNotification.GetAll().Where(x => x.Category == ETakeOverNotification.PCDR);                
                foreach(var item in noti)
                {
                    item.ActionTaken = EActionTaken.Accept;
                }
             
                // Once committed, these rows no longer qualify for selection and are listed as
                // "COMPLETE" in the history.
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during the Updating PCdr Take Over notification Status : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Update Case Take over notification status
        /// </summary>
        /// <returns></returns>
        public List<Persistence.IoTEntities.NotificationQueue> UpdateCaseTakeOverNotificationStatus(List<CaseDetails> lstCaseDetails)
        {
            try
            {
                // Both lists start empty, so the loops below do nothing when no candidates are
                // found.
                List<Persistence.IoTEntities.TakeOverNotification> notificationsToBeDeleted = new List<Persistence.IoTEntities.TakeOverNotification>();
                List<Persistence.IoTEntities.NotificationQueue> queuesToBeDeleted = new List<Persistence.IoTEntities.NotificationQueue>();
                UnitOfWork.BeginTransaction();
                // Candidates are rows not yet accepted whose NotificationID contains the CASE
                // name.
                var caseNotification = UnitOfWork.TakeOverNotification.GetAll().Where(x => x.ActionTaken != EActionTaken.Accept && x.NotificationID.Contains(ENotificationName.CASE.ToString())).ToList();
                if (caseNotification != null && caseNotification.Any())
                {
                    // Keeps rows whose case id, the text after the first underscore, is missing
                    // from lstCaseDetails. Example: "CASE_42" yields "42" and is closed if no
                    // CaseId equals "42". An ID with no underscore makes Split(...)[1] throw, and
                    // the whole update is rolled back.
                    notificationsToBeDeleted = caseNotification.Where(takeover =>
                                                lstCaseDetails.Any(cas => cas.CaseId == takeover.NotificationID.Split('_')[1]) == false).ToList();
                }

                // These rows are not removed. They are marked Accept with a fresh modified time,
                // which drops them from selection.
                foreach (var item in notificationsToBeDeleted)
                {
                    item.ActionTaken = EActionTaken.Accept;
                    item.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                }

                // Queue entries not yet Shown whose type name contains the CASE name are matched
                // by the same case-id rule.
                var notificationQueue = UnitOfWork.NotificationQueue.GetAll().Where(x => x.Status != ENotificationStatus.Shown && x.NotificationType.Name.Contains(ENotificationName.CASE.ToString())).ToList();
                if (notificationQueue != null && notificationQueue.Any())
                {
                    queuesToBeDeleted = notificationQueue.Where(notification =>
                                            lstCaseDetails.Any(cas => cas.CaseId == notification.NotificationType.Name.Split('_')[1]) == false).ToList();
                }
                // Marking them Shown keeps them from being offered again.
                foreach (var queue in queuesToBeDeleted)
                {
                    queue.Status = ENotificationStatus.Shown;
                    queue.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                }
                // One commit covers both the notification and the queue changes, so they succeed
                // or fail together.
                UnitOfWork.Complete();
                // Returns the queue entries just closed, which may be an empty list; failure
                // returns null.
                return queuesToBeDeleted;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during the Updating Case Take Over notification Status : " + ex.Message);
                UnitOfWork.Rollback();
            }
            return null;
        }
    }
}
