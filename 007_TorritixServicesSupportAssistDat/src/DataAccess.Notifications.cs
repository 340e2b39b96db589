/*
 * Keeps notification definitions and their display queue in the store, using the shared UnitOfWork
 * for every read and write. Each method opens a transaction, reads rows through GetAll, changes or
 * adds entities, and commits with Complete; on an exception it logs the message, calls Rollback
 * and returns false or null, or simply returns if it is void. Definitions come in three ways:
 * synchronised in bulk from a list, added for a case-status ID from the stored "casestatus"
 * template, or added or refreshed for a PcDr ID from the stored "pcdr" template. Queue rows point
 * at a definition, move through ENotificationStatus values, and are copied with that definition's
 * display settings into NotificationModel objects for callers. The IsFromPcDr flag ties these
 * together: bulk synchronisation never deletes PcDr definitions, and expiring a PcDr queue row
 * also calls MarkOtherPCDrNotificationStatus.
 */
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// Brings the stored definitions in line with the given list in one transaction: matching
        /// names get their settings overwritten, new names are inserted, and stored non-PcDr names
        /// absent from the list are deleted. Returns true once committed and false on empty input
        /// or an exception.
        /// </summary>
        public bool SaveNotificationDefinations(List<Notification> notificationList)
        {
            // A null or empty list returns false before any transaction is opened, so nothing is
            // deleted; an empty list is not read as a request to remove all non-PcDr definitions.
            if (notificationList == null || notificationList.Count <= 0)
            {
                return false;
            }

            try
            {
                Logger.Info("Saving Notification Types");
                // The transaction must be open before the first read so that the updates, inserts
                // and deletes below commit or roll back as one unit.
                UnitOfWork.BeginTransaction();
                // Get Exisiting Notification list
                List<Notification> exisitingnotificationList = UnitOfWork.Notifications.GetAll().ToList();

                // The snapshot of stored definitions was taken before this loop, and the loop only
                // changes fields on stored entities, so the add and delete lists below still
                // compare the input against the rows as they were at the start.
                foreach (Notification notification in notificationList)
                {
                    // The name match is exact; unlike SavePCdrNotification it does not lower-case
                    // either side. If two stored rows share a name, only the first one found is
                    // updated.
                    Notification existingNotification = UnitOfWork.Notifications.GetAll().Where(x => x.Name == notification.Name).FirstOrDefault();
                    // Input entries with no stored match are skipped here and inserted by the
                    // AddRange below. Name, Id and any field not copied here keep their stored
                    // values.
                    if (existingNotification != null)
                    {
                        // Update Notfication with New values
                        existingNotification.IsActionable = notification.IsActionable;
                        existingNotification.IsActionCentre = notification.IsActionCentre;
                        existingNotification.IsFromPcDr = notification.IsFromPcDr;
                        existingNotification.IsPreWIn10 = notification.IsPreWIn10;
                        existingNotification.IsShowPopup = notification.IsShowPopup;
                        existingNotification.IsTrayIcon = notification.IsTrayIcon;
                        existingNotification.IsWin10 = notification.IsWin10;
                        existingNotification.PersistanceDuration = notification.PersistanceDuration;
                        existingNotification.Priority = notification.Priority;
                        existingNotification.SnoozingDuration = notification.SnoozingDuration;
                        existingNotification.TitleId = notification.TitleId;
                        existingNotification.DescriptionID = notification.DescriptionID;
                        existingNotification.IsShowTakeOverNotification = notification.IsShowTakeOverNotification;
                    }
                }
                // For example, with stored A (non-PcDr), B (PcDr) and C (non-PcDr) and input A and
                // D: A is updated in the loop, D is inserted, C is deleted, and B is kept even
                // though it is not in the input.
                if (exisitingnotificationList != null)
                {
                    // Get extra new entries in new notification which needs to be added
                    Logger.Info("Notification data which already exists in the DB");
                    // Only input entries whose name is not stored yet are added. With input names
                    // A (stored), B (new), C (stored), the added list is B.
                    List<Notification> extraExistingNotification = notificationList.Where(x => !exisitingnotificationList.Any(m => m.Name == x.Name)).ToList();
                    // The filter does not remove duplicates, so two input entries that share a new
                    // name are both passed to AddRange.
                    if (extraExistingNotification.Count > 0)
                    {
                        UnitOfWork.Notifications.AddRange(extraExistingNotification);
                    }

                    // Get extra non-pcdr entries from exisiting notification which needs to be deleted
                    Logger.Info("Before Get extra non-pcdr entries which need to be deleted.");
                    // Stored non-PcDr names missing from the input are removed; stored PcDr
                    // entries are kept.
                    List<Notification> extranonpcdrNotification =
                        exisitingnotificationList.Where(x => !x.IsFromPcDr && !notificationList.Any(m => m.Name == x.Name)).ToList();
                    if (extranonpcdrNotification != null)
                    {
                        UnitOfWork.Notifications.RemoveRange(extranonpcdrNotification);
                    }
                }
                // The updates, the insert and the removal are committed together here; true is
                // returned only once Complete has returned.
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during saving Notification details in DB : " + ex.Message);
                // Rollback discards every change made in this call, including the field updates
                // from the loop, and false is returned.
                UnitOfWork.Rollback();
            }

            return false;
        }

        /// <summary>
        /// Adds a definition named by the case-status NotificationID, copying its display settings
        /// from the stored "casestatus" template. Nothing is added when the template is missing or
        /// the name already exists. Errors are only logged, so the caller gets no success signal.
        /// </summary>
        public void SaveCaseStatusNotification(DomainModel.TakeOverNotification notificationDetails)
        {
            try
            {
                UnitOfWork.BeginTransaction();

                // With null details the transaction is still opened and committed, with no
                // changes.
                if (notificationDetails != null)
                {
                    // The template is found by lower-casing each stored name, so "CaseStatus" or
                    // "CASESTATUS" also match.
                    Notification existingCaseStatusNotification = UnitOfWork.Notifications.GetAll()?.
                                     FirstOrDefault(x => x.Name.ToLower() == "casestatus");
                    // This lookup is exact and case-sensitive. It stops repeated calls with the
                    // same ID from inserting a second definition, but a stored name that differs
                    // only in case does not stop the insert.
                    Notification existingPcDrNotification =  UnitOfWork.Notifications.GetAll()?
                                                      .FirstOrDefault(s => s.Name == notificationDetails.NotificationID);

                    // Both conditions are needed: for example, an ID "Case42" is added only when a
                    // "casestatus" template exists and no definition is named exactly "Case42"
                    // yet; a second call with "Case42" adds nothing.
                    if (existingCaseStatusNotification != null && existingPcDrNotification == null)
                    {
                         // Priority is always Medium, whatever the template's own priority is.
                         // IsFromPcDr is forced
                         // to false, so a later SaveNotificationDefinations call treats this entry
                         // as non-PcDr.
                         UnitOfWork.Notifications.Add(new Notification
                         {
                            Name = notificationDetails.NotificationID,
                            DescriptionID = existingCaseStatusNotification.DescriptionID,
                            IsActionable = existingCaseStatusNotification.IsActionable,
                            IsFromPcDr = false,
                            IsActionCentre = existingCaseStatusNotification.IsActionCentre,
                            IsPreWIn10 = existingCaseStatusNotification.IsPreWIn10,
                            IsShowPopup = existingCaseStatusNotification.IsShowPopup,
                            IsTrayIcon = existingCaseStatusNotification.IsTrayIcon,
                            IsWin10 = existingCaseStatusNotification.IsWin10,
                            PersistanceDuration = existingCaseStatusNotification.PersistanceDuration,
                            Priority = Convert.ToInt16(ETakeoverNotificationCriticality.Medium),
                            SnoozingDuration = existingCaseStatusNotification.SnoozingDuration,
                            TitleId = existingCaseStatusNotification.TitleId,
                            IsShowTakeOverNotification = existingCaseStatusNotification.IsShowTakeOverNotification
                        });
                    }
                }

                // Complete runs even when no row was added, closing the transaction opened above.
                UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while saving Case Status notification " + ex.Message);
                // The exception is logged and rolled back, and the method returns normally, so
                // callers cannot tell that the insert failed.
                UnitOfWork.Rollback();
            }
        }


        /// <summary>
        /// Adds or updates the definition named by NotificationID, taking display settings from the
        /// stored "pcdr" definition and the title, text and criticality from the argument. Name
        /// matching ignores case. Returns true once the save is committed; on an exception the error
        /// is logged, the transaction rolled back and false returned.
        /// </summary>
        public bool SavePCdrNotification(DomainModel.TakeOverNotification notificationDetails)
        {
            try
            {
                // If the details are null, this line throws before the transaction is opened; the
                // catch still logs the error, calls Rollback and returns false.
                string lstNotId = notificationDetails.NotificationID;
                UnitOfWork.BeginTransaction();

                // Both sides are lower-cased, so an ID "PC_01" finds a stored "pc_01" and updates
                // it instead of inserting a second row.
                Notification existingNotification = UnitOfWork.Notifications.GetAll().FirstOrDefault(x => x.Name.ToLower() == lstNotId.ToLower());
                // The "pcdr" template is needed by both branches below. If it is not stored, the
                // first read of its properties throws and the method returns false through the
                // catch.
                Notification pcdrNotification = UnitOfWork.Notifications.GetAll().FirstOrDefault(x => x.Name.ToLower() == "pcdr");
                ETakeoverNotificationCriticality eTakeoverNotificationCriticality = ETakeoverNotificationCriticality.Medium;
                // The criticality is turned into text and parsed into the enum: a member name or a
                // numeric text is accepted. If parsing fails, TryParse sets the variable to the
                // enum's default (numeric 0), replacing the Medium set above, and the return value
                // is ignored.
                Enum.TryParse(notificationDetails.Criticality.ToString(), out eTakeoverNotificationCriticality);

                // New PcDr definitions are marked IsFromPcDr true, so SaveNotificationDefinations
                // keeps them even when its input list leaves them out.
                if (existingNotification == null)
                {
                    UnitOfWork.Notifications.Add(new Notification
                    {
                        Name = notificationDetails.NotificationID,
                        DescriptionID = notificationDetails.ShortText,
                        IsActionable = pcdrNotification.IsActionable,
                        IsFromPcDr = true,
                        IsActionCentre = pcdrNotification.IsActionCentre,
                        IsPreWIn10 = pcdrNotification.IsPreWIn10,
                        IsShowPopup = pcdrNotification.IsShowPopup,
                        IsTrayIcon = pcdrNotification.IsTrayIcon,
                        IsWin10 = pcdrNotification.IsWin10,
                        PersistanceDuration = pcdrNotification.PersistanceDuration,
                        Priority = (int)eTakeoverNotificationCriticality,
                        SnoozingDuration = pcdrNotification.SnoozingDuration,
                        TitleId = notificationDetails.Title,
                        IsShowTakeOverNotification = pcdrNotification.IsShowTakeOverNotification
                    });
                }
                else
                {
                    // The stored Name is left as it is, so a row found case-insensitively keeps
                    // its original casing. Title, text and priority come from the argument, and
                    // the display flags and durations come from the template.
                    existingNotification.DescriptionID = notificationDetails.ShortText;
                    existingNotification.IsActionable = pcdrNotification.IsActionable;
                    existingNotification.IsFromPcDr = true;
                    existingNotification.IsActionCentre = pcdrNotification.IsActionCentre;
                    existingNotification.IsPreWIn10 = pcdrNotification.IsPreWIn10;
                    existingNotification.IsShowPopup = pcdrNotification.IsShowPopup;
                    existingNotification.IsTrayIcon = pcdrNotification.IsTrayIcon;
                    existingNotification.IsWin10 = pcdrNotification.IsWin10;
                    existingNotification.PersistanceDuration = pcdrNotification.PersistanceDuration;
                    existingNotification.Priority = (int)eTakeoverNotificationCriticality;
                    existingNotification.SnoozingDuration = pcdrNotification.SnoozingDuration;
                    existingNotification.TitleId = notificationDetails.Title;
                    existingNotification.IsShowTakeOverNotification = pcdrNotification.IsShowTakeOverNotification;
                }

                // The insert or the update is committed here, and true is returned only after
                // Complete succeeds.
                UnitOfWork.Complete();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while saving pcdr notification " + ex.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Returns a queue entry for the definition named by type, reusing a pending DidNotShow
        /// entry unless reminderAlerts is set, in which case a fresh entry is always created. The
        /// result copies the entry and its definition's settings into a NotificationModel, or is
        /// null when the type is unknown or an exception occurs.
        /// </summary>
        public NotificationModel SaveNotificationQueue(string type, bool reminderAlerts = false)
        {
            NotificationModel model = null;
            try
            {
                IEnumerable<NotificationQueue> existingNotifiyQueue = null;
                UnitOfWork.BeginTransaction();
                // This snapshot of queue rows is taken before any insert, so the Except below can
                // pick out the row added in this call.
                existingNotifiyQueue = UnitOfWork.NotificationQueue.GetAll();
                // The definition is matched by exact name. If none is found, no queue row is
                // touched and null is returned.
                var uniqueNotification = UnitOfWork.Notifications.GetAll().Where(x => x.Name == type).FirstOrDefault();
                // Finds an entry of this type that is still DidNotShow. If several exist, the
                // first one returned by GetAll is used.
                NotificationQueue existinQueue = UnitOfWork.NotificationQueue.GetAll().Where(x => x.Status == ENotificationStatus.DidNotShow && x.NotificationType.Name == type.ToString()).FirstOrDefault();
                // Branch choice: a pending entry with reminderAlerts false is reused and updated;
                // with no pending entry, or with reminderAlerts true, a new DidNotShow entry is
                // inserted, even if a pending one already exists.
                if (uniqueNotification != null)
                {
                    //Update Existing queue
                    if (existinQueue != null && !reminderAlerts)
                    {
                        // Update the Notfication Queue
                        existinQueue.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                        // A reused entry is stamped with the current DateTime.Now time and flagged
                        // as shown, but its Status stays DidNotShow, so later lookups for pending
                        // entries still return it.
                        existinQueue.IsShownToUser = true;
                    }
                    else
                    {
                        //Create a new Queue
                        UnitOfWork.NotificationQueue.Add(new NotificationQueue
                        {
                            IsClicked = false,
                            Status = ENotificationStatus.DidNotShow,
                            CreatedDateUnixFormat = DateTime.Now.ToUnixTimeStamp(),
                            ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp(),
                            IsShownToUser = false,
                            NotificationType = uniqueNotification,
                            SessionId = CreateGuid.GenerateSessionId(CreateGuid.SessionIdKey.NotificationQueueSessionId)
                        });
                        // The new entry is taken as the first queue row not in the earlier
                        // snapshot; if the query returns no such row, First throws and the whole
                        // call rolls back.
                        existinQueue = UnitOfWork.NotificationQueue.GetAll().Except(existingNotifiyQueue).ToList().First();
                    }
                    existingNotifiyQueue = null;
                    // The model combines the chosen queue row with its linked definition, so a
                    // reused entry keeps its original QueueId, CreatedDate and SessionId.
                    model = new NotificationModel()
                    {
                        QueueId = existinQueue.QueueId,
                        Name = existinQueue.NotificationType.Name,
                        Status = existinQueue.Status,
                        Priority = existinQueue.NotificationType.Priority,
                        TitleId = existinQueue.NotificationType.TitleId,
                        DescriptionID = existinQueue.NotificationType.DescriptionID,
                        IsActionable = existinQueue.NotificationType.IsActionable,
                        IsPreWIn10 = existinQueue.NotificationType.IsPreWIn10,
                        IsWin10 = existinQueue.NotificationType.IsWin10,
                        IsTrayIcon = existinQueue.NotificationType.IsTrayIcon,
                        IsActionCenter = existinQueue.NotificationType.IsActionCentre,
                        PersistanceDuration = existinQueue.NotificationType.PersistanceDuration,
                        SnoozingDuration = existinQueue.NotificationType.SnoozingDuration,
                        IsShowPopup = existinQueue.NotificationType.IsShowPopup,
                        IsClicked = existinQueue.IsClicked,
                        CreatedDate = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(existinQueue.CreatedDateUnixFormat),
                        ModifiedDate = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(existinQueue.ModifiedTimeUnixFormat),
                        IsFromPcDr = existinQueue.NotificationType.IsFromPcDr,
                        TypeId = existinQueue.NotificationType.Id,
                        IsShownToUser = existinQueue.IsShownToUser,
                        SessionId = existinQueue.SessionId,
                        IsShowTakeOverNotification = existinQueue.NotificationType.IsShowTakeOverNotification
                    };
                    existinQueue = null;
                }
                else
                {
                    // An unknown type only writes this log line; the transaction is still
                    // committed and null is returned.
                    Logger.Info("No data in Notification table");
                }
                UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during saving Notification Queue in DB : " + ex.Message);
                UnitOfWork.Rollback();
            }

            // The caller gets null both for an unknown type and after a rolled-back exception, so
            // the two cases cannot be told apart from the return value.
            return model;
        }

        /// <summary>
        /// Returns true when at most one PCDR takeover notification is still Not_Performed, and
        /// false when two or more are, or when an exception occurs.
        /// </summary>
        public bool IsLastPcdrTakeOverNotificationAvailable()
        {
            try
            {
                bool result = true;
                UnitOfWork.BeginTransaction();
                // Where is deferred, so the filter runs at the Count call below, after Complete
                // has already returned.
                var PCDRNotificationList = UnitOfWork.TakeOverNotification.GetAll().Where(x => (x.Category == ETakeOverNotification.PCDR) && (x.ActionTaken == EActionTaken.Not_Performed));
                UnitOfWork.Complete();

                // Example: with zero or one pending PCDR takeover the result is true; with two it
                // is false.
                if (PCDRNotificationList == null || PCDRNotificationList.Count() <= 1)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }

                return result;
            }
            catch (Exception ex)
            {
                UnitOfWork.Rollback();
                Logger.Error("Error occurred while checking if any pcdr notification is available" + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Sets the status, click flag, shown flag and modified time of one queue row and returns
        /// true if the row exists. With only a queueId, the defaults reset the row to DidNotShow,
        /// not clicked and not shown.
        /// </summary>
        public bool UpdateNotificatinQueueStatus(long queueId, ENotificationStatus newStatus = ENotificationStatus.DidNotShow, bool isClicked = false, bool isShowToUser = false)
        {
            bool retVal = false;
            try
            {
                UnitOfWork.BeginTransaction();

                // An unknown queueId leaves retVal false, but the empty transaction is still
                // committed.
                NotificationQueue existingNotificationQueue = UnitOfWork.NotificationQueue.GetAll()?.FirstOrDefault(x => x.QueueId == queueId);
                if (existingNotificationQueue != null)
                {
                    existingNotificationQueue.Status = newStatus;
                    existingNotificationQueue.IsClicked = isClicked;
                    // The modified time is stamped from DateTime.Now on every update, whatever the
                    // new status.
                    existingNotificationQueue.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                    existingNotificationQueue.IsShownToUser = isShowToUser;
                    // Only an Expired status on a PcDr-linked row triggers the extra call. It runs
                    // inside the same transaction, before Complete, so its changes commit or roll
                    // back together with this row.
                    if (existingNotificationQueue.NotificationType != null && existingNotificationQueue.NotificationType.IsFromPcDr && newStatus == ENotificationStatus.Expired)
                    {
                        MarkOtherPCDrNotificationStatus(newStatus, isClicked, isShowToUser);
                    }
                    retVal = true;
                }

                UnitOfWork.Complete();
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during saving Notification Queue in DB : " + ex.Message);
                UnitOfWork.Rollback();
            }

            return retVal;
        }

        /// <summary>
        /// Returns every queue entry still in DidNotShow as a NotificationModel, an empty list when
        /// there are none, and null on an exception.
        /// </summary>
        public IEnumerable<NotificationModel> GetAllValidNotificationQueue()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // The query is deferred and first runs in the foreach below, after Complete; an
                // exception there is caught and null is returned.
                IEnumerable<NotificationQueue> existinQueue = UnitOfWork.NotificationQueue.GetAll().Where(x => x.Status == ENotificationStatus.DidNotShow);
                UnitOfWork.Complete();

                List<NotificationModel> model = new List<NotificationModel>();
                foreach (var noti in existinQueue)
                {

                    model.Add(new NotificationModel()
                    {
                        QueueId = noti.QueueId,
                        Name = noti.NotificationType.Name,
                        Status = noti.Status,
                        Priority = noti.NotificationType.Priority,
                        TitleId = noti.NotificationType.TitleId,
                        DescriptionID = noti.NotificationType.DescriptionID,
                        IsActionable = noti.NotificationType.IsActionable,
                        IsPreWIn10 = noti.NotificationType.IsPreWIn10,
                        IsWin10 = noti.NotificationType.IsWin10,
                        IsTrayIcon = noti.NotificationType.IsTrayIcon,
                        IsActionCenter = noti.NotificationType.IsActionCentre,
                        PersistanceDuration = noti.NotificationType.PersistanceDuration,
                        SnoozingDuration = noti.NotificationType.SnoozingDuration,
                        IsShowPopup = noti.NotificationType.IsShowPopup,
                        IsClicked = noti.IsClicked,
                        CreatedDate = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(noti.CreatedDateUnixFormat),
                        ModifiedDate = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(noti.ModifiedTimeUnixFormat),
                        IsFromPcDr = noti.NotificationType.IsFromPcDr,
                        TypeId = noti.NotificationType.Id,
                        IsShownToUser = noti.IsShownToUser,
                        SessionId = noti.SessionId,
                        IsShowTakeOverNotification = noti.NotificationType.IsShowTakeOverNotification
                    });
                }
                // Each model copies the entry's own state and its definition's display settings.
                return model;
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Get Notification Queue in DB : " + ex.Message);
                UnitOfWork.Rollback();
            }

            return null;
        }

        private string GetNotificationName(NotificationQueue queue)
        {
            return queue.NotificationType.Name;
        }

        /// <summary>
        /// Looks up one queue entry by id and projects it with its definition's settings, or
        /// returns null if there is no match or an exception occurs.
        /// </summary>
        public NotificationModel GetNotificationQueueById(long queueId)
        {
            // Ids of zero or below return null without opening a transaction; for example 0 or -5
            // never reach the store.
            if (queueId <= 0)
            {
                return null;
            }

            try
            {
                UnitOfWork.BeginTransaction();
                NotificationQueue existinQueue = UnitOfWork.NotificationQueue.GetAll().FirstOrDefault(x => x.QueueId == queueId);
                UnitOfWork.Complete();
                // A missing row gives null, the same value returned after an exception.
                if(existinQueue == null)
                {
                    return null;
                }
                return new NotificationModel()
                {
                    QueueId = existinQueue.QueueId,
                    Name = GetNotificationName(existinQueue),
                    Status = existinQueue.Status,
                    Priority = existinQueue.NotificationType.Priority,
                    TitleId = existinQueue.NotificationType.TitleId,
                    DescriptionID = existinQueue.NotificationType.DescriptionID,
                    IsActionable = existinQueue.NotificationType.IsActionable,
                    IsPreWIn10 = existinQueue.NotificationType.IsPreWIn10,
                    IsWin10 = existinQueue.NotificationType.IsWin10,
                    IsTrayIcon = existinQueue.NotificationType.IsTrayIcon,
                    IsActionCenter = existinQueue.NotificationType.IsActionCentre,
                    PersistanceDuration = existinQueue.NotificationType.PersistanceDuration,
                    SnoozingDuration = existinQueue.NotificationType.SnoozingDuration,
                    IsShowPopup = existinQueue.NotificationType.IsShowPopup,
                    IsClicked = existinQueue.IsClicked,
                    CreatedDate = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(existinQueue.CreatedDateUnixFormat),
                    ModifiedDate = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(existinQueue.ModifiedTimeUnixFormat),
                    IsFromPcDr = existinQueue.NotificationType.IsFromPcDr,
                    TypeId = existinQueue.NotificationType.Id,
                    IsShownToUser = existinQueue.IsShownToUser,
                    SessionId = existinQueue.SessionId,
                    IsShowTakeOverNotification = existinQueue.NotificationType.IsShowTakeOverNotification
                };
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Get Notification Queue db : " + ex.Message);
                UnitOfWork.Rollback();
            }

            return null;
        }

        public NotificationModel GetNotificationDataByName(string name)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Picks one pending DidNotShow entry of the given definition name. The last
                // OrderBy sorts by the definition's Priority ascending, so the entry whose
                // Priority number is lowest is returned; for example, of entries with Priority 3
                // and 1, the one with 1 wins.
                var existinQueue = UnitOfWork.NotificationQueue.GetAll().OrderByDescending(c => c.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp())
                    .OrderBy(y => y.NotificationType.Priority).Where(x => x.Status == ENotificationStatus.DidNotShow && x.NotificationType.Name == name.ToString()).FirstOrDefault();
                UnitOfWork.Complete();
                // No pending entry of that name gives null, as does any exception caught below.
                if (existinQueue == null)
                {
                    return null;
                }
                return new NotificationModel()
                {

                    QueueId = existinQueue.QueueId,
                    Name = existinQueue.NotificationType.Name,
                    Status = existinQueue.Status,
                    Priority = existinQueue.NotificationType.Priority,
                    TitleId = existinQueue.NotificationType.TitleId,
                    DescriptionID = existinQueue.NotificationType.DescriptionID,
                    IsActionable = existinQueue.NotificationType.IsActionable,
                    IsPreWIn10 = existinQueue.NotificationType.IsPreWIn10,
                    IsWin10 = existinQueue.NotificationType.IsWin10,
                    IsTrayIcon = existinQueue.NotificationType.IsTrayIcon,
                    IsActionCenter = existinQueue.NotificationType.IsActionCentre,
                    PersistanceDuration = existinQueue.NotificationType.PersistanceDuration,
                    SnoozingDuration = existinQueue.NotificationType.SnoozingDuration,
                    IsShowPopup = existinQueue.NotificationType.IsShowPopup,
                    IsClicked = existinQueue.IsClicked,
                    CreatedDate = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(existinQueue.CreatedDateUnixFormat),
                    ModifiedDate = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(existinQueue.ModifiedTimeUnixFormat),
                    IsFromPcDr = existinQueue.NotificationType.IsFromPcDr,
                    TypeId = existinQueue.NotificationType.Id,
                    IsShownToUser = existinQueue.IsShownToUser,
                    SessionId = existinQueue.SessionId,
                    IsShowTakeOverNotification = existinQueue.NotificationType.IsShowTakeOverNotification
                };
            }
            catch (Exception ex)
            {
                // On an exception the message is logged and the transaction rolled back before the
                // method returns null.
                Logger.Error("An exception occured during Get Notification Queue db : " + ex.Message);
                UnitOfWork.Rollback();
            }

            return null;
        }
    }
}
