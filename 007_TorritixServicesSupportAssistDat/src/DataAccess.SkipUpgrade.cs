/*
 * Partial DataAccess methods that read and update locally persisted state through UnitOfWork. They
 * mark take-over notifications for given cases, read and set the skip-upgrade flag on alert
 * details, list notifications that were not fired and not yet shown, count recent app crash
 * records, and rewrite stored date strings as Unix timestamp strings. Each method wraps its
 * repository work in BeginTransaction and Complete. Changes are made by editing entities returned
 * from GetAll before Complete, with no separate update call. On any exception a method logs the
 * message and calls Rollback instead of rethrowing, so callers get false, null, zero or nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.Persistence.Repositories;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using Torritix.Services.SupportAssist.DomainModel;
using TakeOverNotification = Torritix.Services.SupportAssist.Persistence.IoTEntities.TakeOverNotification;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public partial class DataAccess : IDataAccess
    {
        #region Public Methods

        /// <summary>
        ///  Method to update the TakeOverNotification members in DB with case ids
        /// </summary>
        public void UpdateTakeOverNotificationForOpenCase(List<DomainModel.CaseDetails> lstCaseDetails, EActionTaken action)
        {
            try
            {
                // Starts empty, so when nothing matches the loop does no work, but Complete still
                // runs.
                List<TakeOverNotification> lstTakeOverNotification = new List<TakeOverNotification>();
                UnitOfWork.BeginTransaction();
                // Rows are selected when the enum name appears anywhere inside NotificationID, not
                // by an exact match.
                List<TakeOverNotification> takeOverNotifications = UnitOfWork.TakeOverNotification.GetAll().Where(x => x.NotificationID.Contains(ENotificationName.Take_Over_Initial_Ownership.ToString())).ToList();
                if (takeOverNotifications != null && takeOverNotifications.Any())
                {
                    // Each NotificationID is split on '_' and the element at index 1 is compared
                    // with every CaseId. An ID with no underscore throws IndexOutOfRangeException,
                    // which ends in the outer catch and rolls back all changes.
                    lstTakeOverNotification = takeOverNotifications.Where(takeover => lstCaseDetails.Any(cas => cas.CaseId == takeover.NotificationID.Split('_')[1])).ToList();
                }

                foreach (TakeOverNotification takeOver in lstTakeOverNotification)
                {
                    takeOver.ActionTaken = action;
                    // The modified time is taken from local DateTime.Now and converted to a Unix
                    // timestamp.
                    takeOver.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp();
                }
                UnitOfWork.Complete();
            }
            catch (Exception e)
            {
                Logger.Error("An exception occured during the Updating Take Over open case status : " + e.Message);
                // The exception is swallowed, so the caller cannot tell whether any row was
                // updated.
                UnitOfWork.Rollback();
            }
        }

        /// <summary>
        /// Reading alert DB for SkipUpgrade Option Valid
        /// </summary>
        public bool IsShowSkip()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Takes the newest alert by Id that is not disabled or out of entitlement, was
                // modified within the last 28 days and has ShowSkip set. For example, an alert
                // modified 30 days ago is ignored even when its ShowSkip is true.
                var lstAlertDetails = UnitOfWork.AlertDetails.GetAll().Where(x => !x.IsDisabledOrOoEntitlement && x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp() > DateTime.Now.AddDays(-28) && x.ShowSkip == true).OrderByDescending(x => x.Id).FirstOrDefault();
                UnitOfWork.Complete();
                // The filter already requires ShowSkip == true, so any non-null result yields
                // true. The null test only guards the nullable cast.
                return lstAlertDetails != null ? lstAlertDetails.ShowSkip != null && (bool)lstAlertDetails.ShowSkip : false;
            }
            catch (Exception e)
            {
                Logger.Error("An exception occured While Reading the alert details : " + e.Message);
                UnitOfWork.Rollback();
            }
            // Reached only after an exception, so a read failure looks the same as "do not show
            // skip".
            return false;
        }

        /// <summary>
        /// Update DB SkipUpgrade Info
        /// </summary>
        public bool UpdateUserSkipInfo(bool val)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                    // Sets ShowSkip on every alert row, whatever its batch, age or entitlement
                    // state.
                    UnitOfWork.AlertDetails.GetAll().ToList().ForEach(x => x.ShowSkip = val);
                UnitOfWork.Complete();
                // True means Complete returned without throwing.
                return true;
            }
            catch (Exception e)
            {
                Logger.Error("An exception occured While Update UserSkip Info details : " + e.Message);
                UnitOfWork.Rollback();
            }
            return false;
        }

        /// <summary>
        /// Enables the SkipUpgrade option for the not enqueued alerts of the batch
        /// </summary>
        public void UpdateAlertSkipStatus(string batchId)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Only alerts of the given batch that are not yet enqueued are affected, and they
                // are only ever set to true here. An unknown batchId changes nothing.
                UnitOfWork.AlertDetails.GetAll().Where(x => x.BatchDetails.BatchID == batchId && x.IsEnqued == false).ToList().ForEach(x => x.ShowSkip = true);
                UnitOfWork.Complete();
            }
            catch (Exception e)
            {
                Logger.Error("An exception occured While Reading the alert details : " + e.Message);
                UnitOfWork.Rollback();
            }
        }

        /// <summary>
        /// get all the Valid Notification Queue not shown to the user
        /// </summary>
        /// <returns>list of notifications</returns>
        public IEnumerable<NotificationModel> GetAllValidAndNotShownNotificationQueue()
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // Where is deferred, so the filter runs when the foreach below enumerates it,
                // after Complete has been called.
                IEnumerable<NotificationQueue> notificationQueues = UnitOfWork.NotificationQueue.GetAll().Where(x => x.Status == ENotificationStatus.NotFired && !x.IsShownToUser);
                UnitOfWork.Complete();
                List<NotificationModel> lstNotificationModel = new List<NotificationModel>();
                foreach (NotificationQueue notifyqueue in notificationQueues)
                {
                    // Most display fields come from the row's NotificationType, while QueueId,
                    // Status, IsClicked, SessionId, IsShownToUser and the dates come from the
                    // queue row itself. The Unix dates are converted back to DateTime.
                    lstNotificationModel.Add(new NotificationModel()
                    {
                        QueueId = notifyqueue.QueueId,
                        Name = notifyqueue.NotificationType.Name,
                        Status = notifyqueue.Status,
                        Priority = notifyqueue.NotificationType.Priority,
                        TitleId = notifyqueue.NotificationType.TitleId,
                        DescriptionID = notifyqueue.NotificationType.DescriptionID,
                        IsActionable = notifyqueue.NotificationType.IsActionable,
                        IsPreWIn10 = notifyqueue.NotificationType.IsPreWIn10,
                        IsWin10 = notifyqueue.NotificationType.IsWin10,
                        IsTrayIcon = notifyqueue.NotificationType.IsTrayIcon,
                        IsActionCenter = notifyqueue.NotificationType.IsActionCentre,
                        PersistanceDuration = notifyqueue.NotificationType.PersistanceDuration,
                        SnoozingDuration = notifyqueue.NotificationType.SnoozingDuration,
                        IsShowPopup = notifyqueue.NotificationType.IsShowPopup,
                        IsClicked = notifyqueue.IsClicked,
                        CreatedDate = notifyqueue.CreatedDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                        ModifiedDate = notifyqueue.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                        IsFromPcDr = notifyqueue.NotificationType.IsFromPcDr,
                        IsShownToUser = notifyqueue.IsShownToUser,
                        TypeId = notifyqueue.NotificationType.Id,
                        SessionId=notifyqueue.SessionId,
                        IsShowTakeOverNotification = notifyqueue.NotificationType.IsShowTakeOverNotification
                    });
                }

                return lstNotificationModel;
            }
            catch (Exception e)
            {
                Logger.Error("An exception occured during Get Notification Queue in DB : " + e.Message);
                UnitOfWork.Rollback();
            }
            // Null signals a failure, which is distinct from an empty list when nothing is
            // pending.
            return null;
        }

        /// <summary>
        /// Get's the count of App crash and BSOD in last 24 hours
        /// </summary>
        public int GetAppCrashBsodCountInLast24Hours()
        {
            // Stays 0 when an exception occurs, so a zero result can also mean the count failed.
            int count = 0;
            try
            {
                UnitOfWork.BeginTransaction();
                // Rows with an empty AppCrash.DateTime are skipped. The others are parsed with
                // Convert.ToDateTime in the current culture, and a single unparsable value throws,
                // which abandons the whole count.
                count = UnitOfWork.AppCrashBsodDetails.GetAll().Where(x => !string.IsNullOrEmpty(x.AppCrash.DateTime) && Convert.ToDateTime(x.AppCrash.DateTime) >= DateTime.Now.AddHours(-24)).Count();
                UnitOfWork.Complete();
            }
            catch (Exception e)
            {
                Logger.Error("An exception occured during Get App crash count : " + e.Message);
                UnitOfWork.Rollback();
            }
            return count;
        }

        /// <summary>
        /// Rewrites text dates in install details, warranty, PC scan and system change rows as Unix
        /// timestamp strings, all inside one transaction.
        /// </summary>
        public void MigrateStringDateToUnixTimeStamp()
        {
            try
            {
                // Called before this method's BeginTransaction, so it is not part of the
                // transaction opened below.
                MigrateStringDateToUnixTimeStampAppSetting();
                UnitOfWork.BeginTransaction();
                var installedDate = UnitOfWork.InstallDetails.GetAll().FirstOrDefault(x => x.Key == EInstallSetting.INST_DATE_TIME.ToString());
                if (installedDate != null)
                {
                    try
                    {
                        // Each date is tried first with invariant-culture parsing, then with
                        // current-culture Convert.ToDateTime. For example, "15/03/2020" fails the
                        // invariant parse and is then tried with the current culture. An empty
                        // value is left as is.
                        installedDate.Value = string.IsNullOrEmpty(installedDate.Value) ? installedDate.Value : DateTime.Parse(installedDate.Value, CultureInfo.InvariantCulture).ToUnixTimeStamp().ToString();
                    }
                    catch (Exception)
                    {
                        try
                        {
                            installedDate.Value = string.IsNullOrEmpty(installedDate.Value) ? installedDate.Value : Convert.ToDateTime(installedDate.Value).ToUnixTimeStamp().ToString();
                        }
                        catch (Exception)
                        {
                            // When neither parser accepts the install date, the current local time
                            // is stored instead.
                            installedDate.Value = DateTime.Now.ToUnixTimeStamp().ToString();
                        }
                    }
                }

                var warrantyDetail = UnitOfWork.WarrantyDetails.GetAll().FirstOrDefault();
                if (warrantyDetail != null)
                {
                    // The OS support entitlement is found by decrypting each ServiceLevelCode
                    // before parsing starts, so it can be removed together with the warranty
                    // below.
                    var ossupportLevel = UnitOfWork.ExclusiveEntitlementDetails.GetAll().Where(x =>DecryptSaString(x.ServiceLevelCode) == ExclusiveEntitlementType.OS_SUPPORT.ToString()).FirstOrDefault();
                    // ExpiryDate is stored encrypted. It is decrypted here, converted, and then
                    // encrypted again before being written back.
                    string warrantyExpDate = DecryptSaString(warrantyDetail.ExpiryDate);
                    try
                    {
                        warrantyDetail.ExpiryDate = string.IsNullOrEmpty(warrantyExpDate) ? warrantyExpDate : EncryptSaString(DateTime.Parse(warrantyExpDate, CultureInfo.InvariantCulture).ToUnixTimeStamp().ToString());
                    }
                    catch (Exception)
                    {
                        try
                        {
                            warrantyDetail.ExpiryDate = string.IsNullOrEmpty(warrantyExpDate) ? warrantyExpDate : EncryptSaString(Convert.ToDateTime(warrantyExpDate).ToUnixTimeStamp().ToString());
                        }
                        catch (Exception)
                        {
                            // An expiry date that neither parser accepts is not replaced with a
                            // guess. Instead, the warranty row and any OS support entitlement are
                            // removed.
                            if (ossupportLevel != null)
                            {
                                UnitOfWork.ExclusiveEntitlementDetails.Remove(ossupportLevel);
                            }
                            UnitOfWork.WarrantyDetails.Remove(warrantyDetail);
                        }
                    }
                }

                var pcdrScan = UnitOfWork.PcdrScan.GetAll();
                if (pcdrScan != null && pcdrScan.Count() > 0)
                {
                    pcdrScan.ToList().ForEach(data =>
                    {
                        try
                        {
                            // The same two-step parse is applied to every scan row. A value
                            // neither parser accepts is cleared to an empty string instead of
                            // aborting the migration.
                            data.DateTime = string.IsNullOrEmpty(data.DateTime) ? data.DateTime : DateTime.Parse(data.DateTime, CultureInfo.InvariantCulture).ToUnixTimeStamp().ToString();
                        }
                        catch (Exception)
                        {
                            try
                            {
                                data.DateTime = string.IsNullOrEmpty(data.DateTime) ? data.DateTime : Convert.ToDateTime(data.DateTime).ToUnixTimeStamp().ToString();
                            }
                            catch (Exception)
                            {
                                data.DateTime = string.Empty;
                            }
                        }
                    });
                }

                var systemChanges = UnitOfWork.SystemChanges.GetAll();

                if (systemChanges != null && systemChanges.Count() > 0)
                {
                    systemChanges.ToList().ForEach(data =>
                    {
                        try
                        {
                            // System change dates follow the same rule as the scan rows, so an
                            // unparsable Date becomes empty.
                            data.Date = string.IsNullOrEmpty(data.Date) ? data.Date : DateTime.Parse(data.Date, CultureInfo.InvariantCulture).ToUnixTimeStamp().ToString();
                        }
                        catch (Exception)
                        {
                            try
                            {
                                data.Date = string.IsNullOrEmpty(data.Date) ? data.Date : Convert.ToDateTime(data.Date).ToUnixTimeStamp().ToString();
                            }
                            catch (Exception)
                            {
                                data.Date = string.Empty;
                            }
                        }
                    });
                }

                // One Complete covers every table. An exception outside the inner catches, for
                // example from DecryptSaString, rolls back all of the conversions.
                UnitOfWork.Complete();
            }
            catch (Exception e)
            {
                Logger.Error("An exception occured While Migrating StringDateToUnixTimeStamp: " + e.Message);
                // Rollback discards the partial conversions of this transaction, and the failure
                // is only logged.
                UnitOfWork.Rollback();
            }
        }
        #endregion
    }
}
