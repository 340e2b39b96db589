/*
 * Runs one periodic pass of the consumer workflow: refreshes configuration, clears expired queued
 * notifications, runs first-run setup while a stored flag still reads false, retries the warranty
 * call, then handles notifications, migration reminders and the heartbeat upload. Warranty
 * notifications are picked by sorting the days left on the longest warranty into ranges. The range
 * name is kept in the NotifyAvailableWarranty app setting, so each range pushes only once, and a
 * take-over record is saved or reset beside each push. DSS notifications follow the same pattern
 * with end-of-life days, the NotifyAvailableDSS setting and the device model string. A take-over
 * record marked never-remind stops further pushes and clears the queued entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// Workflow task for consumer installs. Every decision is persisted through DataAccess app
    /// settings and take-over records, so each pass of the workflow picks up where the last one
    /// stopped rather than relying on in-memory state.
    /// </summary>
    public class ConsumerSupportAssistWorkFlowTasks : SupportAssistWorkFlowTasksBase
    {
        /// <summary>
        /// Replaceable clock. Only IsProcessRemindMelaterNotification reads it; every other time
        /// check in this class calls DateTime.Now directly, so swapping the delegate changes only
        /// the migration reminder timing.
        /// </summary>
        public static class SystemTime
        {
            /// <summary>
            /// Public mutable static field: assigning another delegate affects every instance in
            /// the process until it is assigned back.
            /// </summary>
            public static Func<DateTime> Now = () => DateTime.Now;
        }

        /// <summary>
        /// Filled by Unity property injection when the container builds the object; if it is left
        /// unset, the first-run branch of ProcessWorkFlowTask throws a NullReferenceException when
        /// it calls DoAnonymousRegistration.
        /// </summary>
        [Dependency]
        public IAnonymousRegistration AnonymousRegistration
        {
            get;
            set;
        }

        /// <summary>
        /// Processing the workflow task here
        /// </summary>
        public override void ProcessWorkFlowTask()
        {
            SupportAssistHelper.PeriodicConfigurationDetailsUpdate();
            // Expired queue entries are completed and removed before anything in this pass pushes
            // new notifications.
            UpdateExpiredNotification();
            // ToUpper makes the comparison case-insensitive, so "false" and "False" also enter the
            // block; any other text, including an empty string or "TRUE", skips first-run setup.
            if (DataAccess.GetAppSettingValue(EAppSetting.IsFirstWorkFlowCompleted).ToUpper().Equals("FALSE"))
            {
                AnonymousRegistration.DoAnonymousRegistration(false, false);
                if (DataAccess.IsSAFeatureAvailable(ESupportAssistFeatures.EAutoUpdateProcess))
                {
                    Communication.TriggerAutoUpdateForHashDB();
                }
                DownloadSystemImages();
                ProcessSetupMyPCNotifications();
                SupportAssistProcessor.ProcessExcaliburTakeOverNotification();
            }
            RetryWarrantyCall();
            SupportAssistProcessor.AutoLaunchMigrationHomePage();
            // Written unconditionally with the third argument false on every pass, even when the
            // flag already holds TRUE.
            DataAccess.SaveAppSettingValue(EAppSetting.IsFirstWorkFlowCompleted, "TRUE", false);
            SupportAssistProcessor.SaveWarrantyFeatureMappings();
            // The base keyword calls the base class implementation, not the override in this class
            // that runs the reminder and warranty processing.
            base.ProcessNotifications();
            ProcessMigrationRemindMeLaterNotifications();
            PerformSixHoursTask();
            bool isUploadAllowed = PrivacySettingsCheck.GetUploadSettings();
            if(isUploadAllowed)
            {
                ProcessHeartBeat.ProcessHB(isUploadAllowed);
            }
        }

        /// <summary>
        /// Processes the remind me later notifications.
        /// </summary>
        internal override void ProcessNotifications()
        {
            // Reminder snooze handling runs before warranty evaluation, so snoozed entries whose
            // time has passed are reset to NEW first.
            ProcessReminderNotifications();
            ProcessWarrantyNotification();
        }

        /// <summary>
        /// Update the Warranty Take Over Notification in database
        /// </summary>
        /// <param name="actionTaken"></param>
        private void UpdateTakeOverNotification(EActionTaken actionTaken)
        {
            // Two warranty take-over ids are checked in a fixed order: 14288 first, and 14290 only
            // as a fallback.
            TakeOverNotification existingNotification = DataAccess.CheckTakeOverNotificationEntry(ETakeOverNotification.WARRANTYTAKEOVER14288.ToString());

            // Falls back to 14290 when 14288 is missing or already holds the target action. For
            // example, if 14288 is already NORATIONALETAKEOVERVISIBLE and 14290 is NONE, the 14290
            // record is the one changed. If both already hold the target, nothing is written.
            if (existingNotification == null || (existingNotification != null && existingNotification.ActionTaken == actionTaken))
            {
                existingNotification = DataAccess.CheckTakeOverNotificationEntry(ETakeOverNotification.WARRANTYTAKEOVER14290.ToString());
            }

            if (existingNotification != null)
            {
                // The write is skipped when the action already matches, so repeated calls with the
                // same action cause no database update.
                if (existingNotification.ActionTaken != actionTaken)
                {
                    Logger.Info(string.Format("Making Warranty TakeOver Notification as {0}", actionTaken.ToString()));
                    existingNotification.ActionTaken = actionTaken;
                    string dateTime = existingNotification.ModifiedTime.ToUtcDateTimeString();
                    DataAccess.UpdateTakeOverNotification(existingNotification);
                }
            }
        }

        /// <summary>
        ///  Update the DSS Take Over Notification in database
        /// </summary>
        /// <param name="actionTaken"></param>
        private void UpdateDSSTakeOverNotification(EActionTaken actionTaken, string deviceModel)
        {
            string notificationIDType = string.Empty;

            // String.Contains is case-sensitive and ordinal. XPS is tested before Inspiron, and
            // any model matching neither, including an unknown one, maps to the Alienware
            // take-over id. A null deviceModel throws here.
            if (deviceModel.Contains(EModels.XPS.ToString()))
            {
                notificationIDType = ETakeOverNotification.DSSXPSTAKEOVER.ToString();
            }
            else
            if (deviceModel.Contains(EModels.Inspiron.ToString()))
            {
                notificationIDType = ETakeOverNotification.DSSINSPIRONTAKEOVER.ToString();
            }
            else
            {
                notificationIDType = ETakeOverNotification.DSSALIENWARETAKEOVER.ToString();
            }

            // Unlike the warranty version, there is a single id per model family, so the fallback
            // lookup below fetches the same record again.
            TakeOverNotification existingNotification = DataAccess.CheckTakeOverNotificationEntry(notificationIDType);

            if (existingNotification == null || (existingNotification != null && existingNotification.ActionTaken == actionTaken))
            {
                existingNotification = DataAccess.CheckTakeOverNotificationEntry(notificationIDType);
            }

            if (existingNotification != null)
            {
                // The record is updated only when its action differs from the requested one.
                if (existingNotification.ActionTaken != actionTaken)
                {
                    Logger.Info(string.Format("Making Warranty TakeOver Notification as {0}", actionTaken.ToString()));
                    existingNotification.ActionTaken = actionTaken;
                    string dateTime = existingNotification.ModifiedTime.ToUtcDateTimeString();
                    DataAccess.UpdateTakeOverNotification(existingNotification);
                }
            }
        }

        /// <summary>
        /// Update the Warranty Notification data in notification queue table
        /// </summary>
        private void UpdateWarrantyNotificationData()
        {
            try
            {
                // A returned id of zero or less means no queued entry with that name exists, and
                // the entry is skipped.
                long notificationId = DataAccess.GetNotificationQueueIdByName(ENotificationName.WARRANTYRENEW14055.ToString());

                if (notificationId > 0)
                {
                    // The queue entry is marked COMPLETED before the displayed notification is
                    // deleted. Convert.ToInt32 throws OverflowException for ids above
                    // Int32.MaxValue.
                    DataAccess.UpdateNotificatinQueueStatus(notificationId, ENotificationStatus.COMPLETED, false, true);
                    NotificationManager.DeleteNotification(Convert.ToInt32(notificationId));
                }

                // Both renewal names are cleared, the pre-expiry 14055 and the post-expiry 14056.
                // An exception on the first skips the second, because both sit in one try block.
                notificationId = DataAccess.GetNotificationQueueIdByName(ENotificationName.WARRANTYRENEW14056.ToString());
                if (notificationId > 0)
                {
                    DataAccess.UpdateNotificatinQueueStatus(notificationId, ENotificationStatus.COMPLETED, false, true);
                    NotificationManager.DeleteNotification(Convert.ToInt32(notificationId));
                }
            }
            catch (Exception updEX)
            {
                // Errors are logged and swallowed, so callers carry on as if the cleanup
                // succeeded.
                Logger.Error(string.Format("UpdateWarrantyNotificationData failed: {0}", updEX.Message));
            }
        }

        /// <summary>
        /// Update the DSS Notification data in notification queue table
        /// </summary>
        /// <param name="deviceModel"></param>
        private void UpdateDSSNotificationData(string deviceModel)
        {
            try
            {
                string notificationIDType = string.Empty;

                // The same case-sensitive model mapping as the take-over methods, except that the
                // fallback is the DSSNONXPS queue name.
                if (deviceModel.Contains(EModels.XPS.ToString()))
                {
                    notificationIDType = ENotificationName.DSSXPS.ToString();
                }
                else
                if (deviceModel.Contains(EModels.Inspiron.ToString()))
                {
                    notificationIDType = ENotificationName.DSSINSPIRON.ToString();
                }
                else
                {
                    notificationIDType = ENotificationName.DSSNONXPS.ToString();
                }

                // Only the single queue entry for the model family is completed and deleted.
                long notificationId = DataAccess.GetNotificationQueueIdByName(notificationIDType);

                if (notificationId > 0)
                {
                    DataAccess.UpdateNotificatinQueueStatus(notificationId, ENotificationStatus.COMPLETED, false, true);
                    NotificationManager.DeleteNotification(Convert.ToInt32(notificationId));
                }
            }
            catch (Exception updEX)
            {
                Logger.Error(string.Format("UpdateDSSNotificationData failed: {0}", updEX.Message));
            }
        }

        /// <summary>
        /// Validating the Warranty Notification Pusg in the workflow.
        /// </summary>
        private bool ValidateWarrantyPushReqd()
        {
            try
            {
                // Warranty data is revalidated before it is read back, so the decision below uses
                // refreshed data rather than the value ProcessWarrantyNotification already read.
                SupportAssistProcessor.ValidateWarranty();
                Warranty warranty = DataAccess.GetWarranty();
                DateTime expiryDate = SupportAssistHelper.GetLongestWarrantyExpiryDate(warranty);

                // The difference between two midnight dates is a whole number of days; an expiry 9
                // days after today gives 9, and yesterday gives -1.
                int daysToExpire = Convert.ToInt32((expiryDate.Date - DateTime.Now.Date).TotalDays);
                // Queued renewal notifications are cleared on every call, whatever the decision,
                // so a fresh push replaces the previous one.
                UpdateWarrantyNotificationData();

                // Returns false when a subscription is active or more than 45 days remain. It
                // resets the take-over record and overwrites the range the caller just stored with
                // WarrantyRecheck, so the next pass no longer sees the same range and evaluates it
                // again.
                if (warranty.SubscriptionEnabled || daysToExpire > 45)
                {
                    string notifyLater = EWarrantyNotificationRange.WarrantyRecheck.ToString();
                    UpdateTakeOverNotification(EActionTaken.NORATIONALETAKEOVERVISIBLE);
                    Logger.Info(string.Format("Updated number for days to expire: {0} and SubscriptionEnabled: {1}", daysToExpire, warranty.SubscriptionEnabled));
                    DataAccess.SaveAppSettingValue(EAppSetting.NotifyAvailableWarranty, notifyLater);
                    return false;
                }

            }
            catch (Exception ex)
            {
                Logger.Error("An exception occurred in Validate Warranty Push Required :" + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Method to validate Never Remind Me in the workflow. If the Never remind me clicked, no notifications will be pushed further.
        /// </summary>
        /// <returns></returns>
        private bool NeverRemindMeNotification()
        {
            // Checks both warranty take-over ids: 14288 first, then 14290 whenever 14288 is
            // missing or not marked never-remind.
            TakeOverNotification existingNotification = DataAccess.CheckTakeOverNotificationEntry(ETakeOverNotification.WARRANTYTAKEOVER14288.ToString());

            // If 14288 exists with another action and 14290 does not exist, the variable becomes
            // null and the method returns false.
            if (existingNotification == null || (existingNotification != null && existingNotification.ActionTaken != EActionTaken.NEVERREMINDILLLATER)) // To chk if never remind me clicked for 14288 id
            {
                existingNotification = DataAccess.CheckTakeOverNotificationEntry(ETakeOverNotification.WARRANTYTAKEOVER14290.ToString());
            }

            if (existingNotification != null)
            {
                if (existingNotification.ActionTaken == EActionTaken.NEVERREMINDILLLATER)
                {
                    // Queued renewal entries are cleared every time never-remind is found, so
                    // nothing already queued stays visible.
                    UpdateWarrantyNotificationData();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Method to validate Never Remind Me in the workflow. If the Never remind me clicked, no notifications will be pushed further.
        /// </summary>
        /// <param name="deviceModel"></param>
        /// <returns></returns>
        private bool NeverRemindMeDSSNotification(string deviceModel)
        {
            string notificationIDType = string.Empty;

            if (deviceModel.Contains(EModels.XPS.ToString()))
            {
                notificationIDType = ETakeOverNotification.DSSXPSTAKEOVER.ToString();
            }
            else
            if (deviceModel.Contains(EModels.Inspiron.ToString()))
            {
                notificationIDType = ETakeOverNotification.DSSINSPIRONTAKEOVER.ToString();
            }
            else
            {
                notificationIDType = ETakeOverNotification.DSSALIENWARETAKEOVER.ToString();
            }

            // The stored DSS range is read here because it can override a never-remind choice.
            string notifyLater = DataAccess.GetAppSettingValue(EAppSetting.NotifyAvailableDSS);
            TakeOverNotification existingNotification = DataAccess.CheckTakeOverNotificationEntry(notificationIDType);

            // A never-remind record is ignored when the stored DSS range is SixMonths. The method
            // returns false, so DSS processing continues and can push again.
            if (existingNotification != null && existingNotification.ActionTaken == EActionTaken.NEVERREMINDILLLATER)
            {
                if (notifyLater == EDSSNotificationRange.SixMonths.ToString())
                {
                    return false;
                }
            }

            // In every other never-remind case, the model's queued DSS entry is completed and
            // deleted, and true tells the caller to stop.
            if (existingNotification != null && existingNotification.ActionTaken == EActionTaken.NEVERREMINDILLLATER)
            {
                UpdateDSSNotificationData(deviceModel);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Save Or Update the 14288 or 14290 Notification.
        /// </summary>
        /// <param name="takeOverNotification"></param>
        private void SaveOrUpdateWarrantyTakeOverNotifications(ETakeOverNotification takeOverNotification)
        {
            var takeIntoOverNotification = DataAccess.CheckTakeOverNotificationEntry(takeOverNotification.ToString());
            if (takeIntoOverNotification != null)
            {
                UpdateTakeOverNotification(EActionTaken.NONE);
            }
            else
            {
                // A new record starts as NONE with Medium criticality and points at the warranty
                // validity HTML view.
                DataAccess.SaveTakeoverNotification(new TakeOverNotification
                {
                    NotificationID = takeOverNotification.ToString(),
                    Criticality = ETakeoverNotificationCriticality.Medium,
                    ShortText = "Warranty Validity Take Over Notification",
                    Category = takeOverNotification,
                    File = @"Common/Services/View/WarrantyValidityNotification.html",
                    ActionTaken = EActionTaken.NONE
                });
            }
        }

        /// <summary>
        /// Save Or Update the DSS Notification.
        /// </summary>
        /// <param name="takeOverNotification"></param>
        private void SaveOrUpdateDSSTakeOverNotifications(ETakeOverNotification takeOverNotification)
        {
            // An existing DSS record is reset back to NONE directly, using the DSS id passed in.
            var takeIntoOverNotification = DataAccess.CheckTakeOverNotificationEntry(takeOverNotification.ToString());
            if (takeIntoOverNotification != null)
            {
                takeIntoOverNotification.ActionTaken = EActionTaken.NONE;
                DataAccess.UpdateTakeOverNotification(takeIntoOverNotification);
            }
            else
            {
                // Unlike the warranty path, an existing DSS record is written even when its action
                // is already NONE. A new record points at the DSS HTML view.
                DataAccess.SaveTakeoverNotification(new TakeOverNotification
                {
                    NotificationID = takeOverNotification.ToString(),
                    Criticality = ETakeoverNotificationCriticality.Medium,
                    ShortText = "DSS Warranty Take Over Notification",
                    Category = takeOverNotification,
                    File = @"Common/Services/View/torritixSoftwareServiceNotification.html",
                    ActionTaken = EActionTaken.NONE
                });
            }

        }

        /// <summary>
        /// Process the warranty notifications.
        /// </summary>
        private void ProcessWarrantyNotification()
        {
            // Every failure below is logged and swallowed, so one bad pass does not stop the later
            // workflow steps.
            try
            {
                //To validate Warranty notification is enabled in SA Feature Mapping XML for supported Region and Model based on Feature Collection Type.
                if (SupportAssistHelper.CheckRegionModelVersionDetails(EFeatureCollectionType.Warranty) &&
                    DataAccess.IsSAFeatureAvailable(ESupportAssistFeatures.EWarrantyAvailableNotification) &&
                    DataAccess.IsSAFeatureAvailable(ESupportAssistFeatures.EWarrantyExpiredNotification))
                {
                    // Never-remind on either warranty take-over id ends processing before any
                    // range is evaluated.
                    if (NeverRemindMeNotification())
                    {
                        return;
                    }

                    // Stops when fewer than 90 days of system end-of-life remain; for example, 60
                    // remaining days gives -30, which is negative, so the method returns.
                    if ((SupportAssistHelper.GetSystemEndOfLifeRemainingDays() - 90) < 0)
                    {
                        Logger.Info("STOP APOS Notification because End of life of system is completed or its near to its end of life...");
                        return;
                    }

                    Logger.Info("Processing Warranty Renew Notifications...");
                    Warranty warranty = DataAccess.GetWarranty();
                    int daysToExpire = 0;

                    DateTime expiryDate = SupportAssistHelper.GetLongestWarrantyExpiryDate(warranty);
                    // Ranges by days left: above 45 is not expired, 31-45, 11-30, 6-10, 2-5, 1, 0,
                    // -1 to -4, -5 to -9 and -10 to -14 each have their own range, and -22 or
                    // below resets. Values from -15 to -21 match no branch, so nothing is stored
                    // or pushed.
                    daysToExpire = Convert.ToInt32((expiryDate.Date - DateTime.Now.Date).TotalDays);
                    string newNotificationSelected = EWarrantyNotificationRange.WarrantyNotExpired.ToString();

                    Logger.Info(string.Format("Number for days to expire: {0}", daysToExpire));
                    string notifyLater = string.Empty;
                    // The last range pushed, used by each branch to push only once per range.
                    notifyLater = DataAccess.GetAppSettingValue(EAppSetting.NotifyAvailableWarranty);
                    // Far from expiry, the take-over is hidden and queued renewals are cleared,
                    // but only on the pass that first moves the stored value to
                    // WarrantyNotExpired.
                    if (daysToExpire > 45)
                    {
                        UpdateTakeOverNotification(EActionTaken.NORATIONALETAKEOVERVISIBLE);
                        if (notifyLater != EWarrantyNotificationRange.WarrantyNotExpired.ToString())
                        {
                            UpdateWarrantyNotificationData();
                            newNotificationSelected = EWarrantyNotificationRange.WarrantyNotExpired.ToString();
                            DataAccess.SaveAppSettingValue(EAppSetting.NotifyAvailableWarranty, newNotificationSelected);
                        }
                    }
                    else if (daysToExpire <= 45 && daysToExpire > 30)
                    {
                        // Each pre-expiry branch follows one pattern: return if this range is
                        // already stored, otherwise store it, then push 14055 and save take-over
                        // 14288 if validation allows. For example, at 20 days with FourtyFivedays
                        // stored, ThirtyDays is stored and pushed; the next pass at 20 days
                        // returns early.
                        newNotificationSelected = EWarrantyNotificationRange.FourtyFivedays.ToString();

                        if (!string.IsNullOrEmpty(notifyLater))
                        {
                            if (notifyLater.Equals(EWarrantyNotificationRange.FourtyFivedays.ToString()))
                            {
                                return;
                            }
                        }

                        // The range is stored before validation, so even a pass whose push is
                        // refused has recorded it; a refusal then replaces it with
                        // WarrantyRecheck.
                        DataAccess.SaveAppSettingValue(EAppSetting.NotifyAvailableWarranty, newNotificationSelected);
                        if (ValidateWarrantyPushReqd())
                        {
                            NotificationManager.PushNotification(ENotificationName.WARRANTYRENEW14055.ToString());
                            SaveOrUpdateWarrantyTakeOverNotifications(ETakeOverNotification.WARRANTYTAKEOVER14288);
                        }
                    }
                    else if (daysToExpire <= 30 && daysToExpire > 10)
                    {
                        // Same pattern for 11 to 30 days left.
                        newNotificationSelected = EWarrantyNotificationRange.ThirtyDays.ToString();

                        if (!string.IsNullOrEmpty(notifyLater))
                        {
                            if (notifyLater.Equals(EWarrantyNotificationRange.ThirtyDays.ToString()))
                            {
                                return;
                            }
                        }

                        DataAccess.SaveAppSettingValue(EAppSetting.NotifyAvailableWarranty, newNotificationSelected);

                        if (ValidateWarrantyPushReqd())
                        {
                            NotificationManager.PushNotification(ENotificationName.WARRANTYRENEW14055.ToString());
                            SaveOrUpdateWarrantyTakeOverNotifications(ETakeOverNotification.WARRANTYTAKEOVER14288);
                        }
                    }
                    else if (daysToExpire <= 10 && daysToExpire > 5)
                    {
                        // Same pattern for 6 to 10 days left.
                        newNotificationSelected = EWarrantyNotificationRange.TenDays.ToString();

                        if (!string.IsNullOrEmpty(notifyLater))
                        {
                            if (notifyLater.Equals(EWarrantyNotificationRange.TenDays.ToString()))
                            {
                                return;
                            }
                        }
                        DataAccess.SaveAppSettingValue(EAppSetting.NotifyAvailableWarranty, newNotificationSelected);
                        if (ValidateWarrantyPushReqd())
                        {
                            NotificationManager.PushNotification(ENotificationName.WARRANTYRENEW14055.ToString());
                            SaveOrUpdateWarrantyTakeOverNotifications(ETakeOverNotification.WARRANTYTAKEOVER14288);
                        }
                    }
                    else if (daysToExpire <= 5 && daysToExpire > 1)
                    {
                        // Same pattern for 2 to 5 days left.
                        newNotificationSelected = EWarrantyNotificationRange.FiveDaysLeft.ToString();

                        if (!string.IsNullOrEmpty(notifyLater))
                        {
                            if (notifyLater.Equals(EWarrantyNotificationRange.FiveDaysLeft.ToString()))
                            {
                                return;
                            }
                        }
                        DataAccess.SaveAppSettingValue(EAppSetting.NotifyAvailableWarranty, newNotificationSelected);
                        if (ValidateWarrantyPushReqd())
                        {
                            NotificationManager.PushNotification(ENotificationName.WARRANTYRENEW14055.ToString());
                            SaveOrUpdateWarrantyTakeOverNotifications(ETakeOverNotification.WARRANTYTAKEOVER14288);
                        }
                    }
                    else if (daysToExpire == 1)
                    {
                        // Exactly one day left.
                        newNotificationSelected = EWarrantyNotificationRange.OneDayLeft.ToString();

                        if (!string.IsNullOrEmpty(notifyLater))
                        {
                            if (notifyLater.Equals(EWarrantyNotificationRange.OneDayLeft.ToString()))
                            {
                                return;
                            }
                        }
                        DataAccess.SaveAppSettingValue(EAppSetting.NotifyAvailableWarranty, newNotificationSelected);
                        if (ValidateWarrantyPushReqd())
                        {
                            NotificationManager.PushNotification(ENotificationName.WARRANTYRENEW14055.ToString());
                            SaveOrUpdateWarrantyTakeOverNotifications(ETakeOverNotification.WARRANTYTAKEOVER14288);
                        }
                    }
                    else if (daysToExpire == 0)
                    {
                        // The expiry day itself, still using the pre-expiry notification 14055 and
                        // take-over 14288.
                        newNotificationSelected = EWarrantyNotificationRange.ExpiredWithLAN.ToString();

                        if (!string.IsNullOrEmpty(notifyLater))
                        {
                            if (notifyLater.Equals(EWarrantyNotificationRange.ExpiredWithLAN.ToString()))
                            {
                                return;
                            }
                        }
                        DataAccess.SaveAppSettingValue(EAppSetting.NotifyAvailableWarranty, newNotificationSelected);
                        if (ValidateWarrantyPushReqd())
                        {
                            NotificationManager.PushNotification(ENotificationName.WARRANTYRENEW14055.ToString());
                            SaveOrUpdateWarrantyTakeOverNotifications(ETakeOverNotification.WARRANTYTAKEOVER14288);
                        }
                    }
                    else if (daysToExpire <= -1 && daysToExpire > -5)
                    {
                        // From this range on, expired warranties use notification 14056 and
                        // take-over 14290; this range covers 1 to 4 days past expiry.
                        newNotificationSelected = EWarrantyNotificationRange.ExpiredMinusOneDays.ToString();

                        if (!string.IsNullOrEmpty(notifyLater))
                        {
                            if (notifyLater.Equals(EWarrantyNotificationRange.ExpiredMinusOneDays.ToString()))
                            {
                                return;
                            }
                        }
                        DataAccess.SaveAppSettingValue(EAppSetting.NotifyAvailableWarranty, newNotificationSelected);
                        if (ValidateWarrantyPushReqd())
                        {
                            NotificationManager.PushNotification(ENotificationName.WARRANTYRENEW14056.ToString());
                            SaveOrUpdateWarrantyTakeOverNotifications(ETakeOverNotification.WARRANTYTAKEOVER14290);
                        }
                    }
                    else if (daysToExpire <= -5 && daysToExpire > -10)
                    {
                        // 5 to 9 days past expiry.
                        newNotificationSelected = EWarrantyNotificationRange.ExpiredMinusFiveDays.ToString();

                        if (!string.IsNullOrEmpty(notifyLater))
                        {
                            if (notifyLater.Equals(EWarrantyNotificationRange.ExpiredMinusFiveDays.ToString()))
                            {
                                return;
                            }
                        }
                        DataAccess.SaveAppSettingValue(EAppSetting.NotifyAvailableWarranty, newNotificationSelected);
                        if (ValidateWarrantyPushReqd())
                        {
                            NotificationManager.PushNotification(ENotificationName.WARRANTYRENEW14056.ToString());
                            SaveOrUpdateWarrantyTakeOverNotifications(ETakeOverNotification.WARRANTYTAKEOVER14290);
                        }
                    }
                    else if (daysToExpire <= -10 && daysToExpire > -15)
                    {
                        // 10 to 14 days past expiry.
                        newNotificationSelected = EWarrantyNotificationRange.ExpiredMinusTenDays.ToString();

                        if (!string.IsNullOrEmpty(notifyLater))
                        {
                            if (notifyLater.Equals(EWarrantyNotificationRange.ExpiredMinusTenDays.ToString()))
                            {
                                return;
                            }
                        }
                        DataAccess.SaveAppSettingValue(EAppSetting.NotifyAvailableWarranty, newNotificationSelected);
                        if (ValidateWarrantyPushReqd())
                        {
                            NotificationManager.PushNotification(ENotificationName.WARRANTYRENEW14056.ToString());
                            SaveOrUpdateWarrantyTakeOverNotifications(ETakeOverNotification.WARRANTYTAKEOVER14290);
                        }
                    }
                    else if (daysToExpire <= -22)
                    {
                        // Long expired: the same hide-and-clear step as the not-expired branch,
                        // storing WarrantyNotExpired once.
                        UpdateTakeOverNotification(EActionTaken.NORATIONALETAKEOVERVISIBLE);
                        if (notifyLater != EWarrantyNotificationRange.WarrantyNotExpired.ToString())
                        {
                            UpdateWarrantyNotificationData();
                            newNotificationSelected = EWarrantyNotificationRange.WarrantyNotExpired.ToString();
                            DataAccess.SaveAppSettingValue(EAppSetting.NotifyAvailableWarranty, newNotificationSelected);
                        }
                    }
                }
                else
                {
                    Logger.Info("Warranty Notifications not supported for this region or Model.");
                }
            }
            catch (Exception wrtyEX)
            {
                Logger.Error(string.Format("Processing warranty notifications failed: {0}", wrtyEX.Message));
            }
        }

        /// <summary>
        /// Process the DSS notifications.
        /// </summary>
        private void ProcessDSSNotification()
        {
            try
            {
                //To validate DSS notification is enabled in SA Feature Mapping XML for supported Region and Model based on Feature Collection Type.
                if (SupportAssistHelper.CheckRegionModelVersionDetails(EFeatureCollectionType.DSS))
                {
                    // Any one of the three DSS features is enough, unlike warranty processing,
                    // which needs both of its features.
                    if (DataAccess.IsSAFeatureAvailable(ESupportAssistFeatures.EDSSAvailableNotification) ||
                        DataAccess.IsSAFeatureAvailable(ESupportAssistFeatures.EDSSExpiredNotification) ||
                        DataAccess.IsSAFeatureAvailable(ESupportAssistFeatures.EDSSEntitlementExpiredNotification))
                    {
                        // Devices with an active entitlement skip everything and reach the log
                        // line after the block.
                        if (!IsDSSEntilted())
                        {
                            // The null-conditional operator turns missing device details into a
                            // null model, which returns early along with an empty model.
                            string deviceModel = DataAccess.GetDeviceDetails()?.Model;
                            if (string.IsNullOrEmpty(deviceModel))
                            {
                                return;
                            }

                            // Matches brands case-insensitively as substrings of the model. No
                            // matching brand means the device is not in the end-of-life list, and
                            // the method returns.
                            var OSLDetails = ApplicationConstant.EModelEoslList.Where(m => !string.IsNullOrEmpty(deviceModel) && deviceModel.ToLower().Contains(m.Brand.ToLower()));

                            //If the device model is not a Torritix machine then return.
                            if (OSLDetails == null || OSLDetails.Count() == 0)
                            {
                                return;
                            }

                            // A case-sensitive match; it decides the Alienware-only ranges below.
                            bool isAlienware = deviceModel.Contains(EModels.Alienware.ToString());

                            if (NeverRemindMeDSSNotification(deviceModel))
                            {
                                return;
                            }
                            Logger.Info("Processing DSS  Notifications...");

                            // DSS ranges are measured from system end of life, not warranty
                            // expiry.
                            int daysToExpire =
                                SupportAssistHelper.GetSystemEndOfLifeRemainingDays();
                            string newNotificationSelected =
                                EDSSNotificationRange.Default.ToString();

                            Logger.Info(string.Format("Number for days to expire: {0}",
                                daysToExpire));

                            string notifyLater = string.Empty;
                            notifyLater = DataAccess.GetAppSettingValue(EAppSetting.NotifyAvailableDSS);

                            // Ranges: 11-30, 1-10, 0, -1 to -9, -10 to -29, -30 to -179, exactly
                            // -180, -181 to -364, -365 to -546, -547 to -729, -730 to -912, then
                            // model-specific ranges. Days matching none keep Default, so a push
                            // still happens once whenever the stored value is not Default.
                            if (daysToExpire <= 30 && daysToExpire > 10)
                            {
                                newNotificationSelected = EDSSNotificationRange.ThirtyDays.ToString();
                            }
                            else if (daysToExpire <= 10 && daysToExpire > 0)
                            {
                                newNotificationSelected = EDSSNotificationRange.TenDays.ToString();
                            }
                            else if (daysToExpire == 0)
                            {
                                newNotificationSelected = EDSSNotificationRange.ZeroDays.ToString();
                            }
                            else if (daysToExpire <= -1 && daysToExpire > -10)
                            {
                                newNotificationSelected = EDSSNotificationRange.MinusOneDays.ToString();
                            }
                            else if (daysToExpire <= -10 && daysToExpire > -30)
                            {
                                newNotificationSelected = EDSSNotificationRange.MinusTenDays.ToString();
                            }
                            else if (daysToExpire <= -30 && daysToExpire > -180)
                            {
                                newNotificationSelected = EDSSNotificationRange.MinusThirtyDays.ToString();
                            }
                            else if (daysToExpire == -180)
                            {
                                // SixMonths is a single day, and it is the range that lets a
                                // never-remind record be overridden.
                                newNotificationSelected = EDSSNotificationRange.SixMonths.ToString();
                            }
                            else if (daysToExpire <= -181 && daysToExpire > -365)
                            {
                                newNotificationSelected = EDSSNotificationRange.MinusSixMonths.ToString();
                            }
                            else if (daysToExpire <= -365 && daysToExpire > -547)
                            {
                                newNotificationSelected = EDSSNotificationRange.MinusOneYear.ToString();
                            }
                            else if (daysToExpire <= -547 && daysToExpire > -730)
                            {
                                newNotificationSelected = EDSSNotificationRange.MinusOneAndHalfYears.ToString();
                            }
                            else if (daysToExpire <= -730 && daysToExpire > -913)
                            {
                                newNotificationSelected = EDSSNotificationRange.MinusTwoYears.ToString();
                            }
                            else if (isAlienware && daysToExpire == -913)
                            {
                                // For Alienware, only -913 exactly gets a range; other Alienware
                                // values at or below -913 keep Default unless they reach the reset
                                // branch.
                                newNotificationSelected = EDSSNotificationRange.AlienwareMinusTwoAndHalfYears.ToString();
                            }
                            else if (!isAlienware && daysToExpire <= -913 && daysToExpire > -1095)
                            {
                                // The non-Alienware ranges continue to -1094, then -1095 to -1274,
                                // and exactly -1275.
                                newNotificationSelected = EDSSNotificationRange.MinusTwoAndHalfYears.ToString();
                            }
                            else if (!isAlienware && daysToExpire <= -1095 && daysToExpire > -1275)
                            {
                                newNotificationSelected = EDSSNotificationRange.MinusThreeYears.ToString();
                            }
                            else if (daysToExpire == -1275)
                            {
                                newNotificationSelected = EDSSNotificationRange.MinusThreeAndHalfYears.ToString();
                            }

                                /**********************Condition to show active notification for 30 days ***********/
                                else if(isAlienware && daysToExpire == -920 || daysToExpire == -1282)
                            {
                                // The && operator binds tighter than ||, so this matches Alienware
                                // at -920, or any model at -1282. The take-over is hidden, the
                                // queue entry cleared once, Default stored, and the method returns
                                // without pushing.
                                UpdateDSSTakeOverNotification(EActionTaken.NORATIONALETAKEOVERVISIBLE, deviceModel);
                                if (notifyLater != EDSSNotificationRange.Default.ToString())
                                {
                                    UpdateDSSNotificationData(deviceModel);
                                    newNotificationSelected = EDSSNotificationRange.Default.ToString();
                                    DataAccess.SaveAppSettingValue(EAppSetting.NotifyAvailableDSS, newNotificationSelected);
                                }
                                return;
                            }

                            /*************End***********/

                            if (!string.IsNullOrEmpty(notifyLater))
                            {
                                // The same stored range means it was already pushed, so nothing
                                // more happens this pass.
                                if (notifyLater.Equals(newNotificationSelected))
                                {
                                    return;
                                }
                            }

                            // The range is stored before the push, so a failed push is not retried
                            // for the same range.
                            DataAccess.SaveAppSettingValue(EAppSetting.NotifyAvailableDSS,
                               newNotificationSelected);
                            // Pushes the model-specific DSS notification and resets or creates its
                            // take-over record.
                            ValidateModelAndPushNotification(deviceModel);
                            return;
                        }
                    }
                }
                // Reached when region, feature or entitlement checks do not lead into the DSS
                // block.
                Logger.Info("Warranty Notifications not supported for this region or Model.");
            }
            catch (Exception dssEX)
            {
                Logger.Error(string.Format(
                    "Processing warranty notifications failed: {0}", dssEX.Message));
            }
        }

        private void ValidateModelAndPushNotification(string deviceModel)
        {
            string notificationIDType = string.Empty;

            // XPS and Inspiron are tested independently here, so a model containing both ends up
            // as Inspiron, unlike the if-else mappings elsewhere.
            if (deviceModel.Contains(EModels.XPS.ToString()))
            {
                notificationIDType = EModels.XPS.ToString();
            }

            if (deviceModel.Contains(EModels.Inspiron.ToString()))
            {
                notificationIDType = EModels.Inspiron.ToString();
            }

            // notificationIDType starts empty, not null, so the switch always runs. An empty value
            // matches no case and falls through to the generic push below.
            if( notificationIDType != null)
            {
                switch (notificationIDType)
                {
                    case "XPS":
                        NotificationManager.PushNotification(ENotificationName.DSSXPS.ToString());
                        SaveOrUpdateDSSTakeOverNotifications(ETakeOverNotification.DSSXPSTAKEOVER);
                        return;
                    case "Inspiron":
                        NotificationManager.PushNotification(ENotificationName.DSSINSPIRON.ToString());
                        SaveOrUpdateDSSTakeOverNotifications(ETakeOverNotification.DSSINSPIRONTAKEOVER);
                        return;
                }
            }

            // Models that are neither XPS nor Inspiron get the DSSNONXPS notification and the
            // Alienware take-over record.
            NotificationManager.PushNotification(ENotificationName.DSSNONXPS.ToString());
            SaveOrUpdateDSSTakeOverNotifications(ETakeOverNotification.DSSALIENWARETAKEOVER);
        }

        private bool IsDSSEntilted()
        {
            List<ExclusiveEntitlementDetail> exclusiveEntitlementDataList = DataAccess.GetAllExclusiveEntitlements();

            // Only the first PROSUPPORTPLUS entry is checked, so a later entry with a later end
            // date is ignored. A null list yields null and the method returns false.
            ExclusiveEntitlementDetail exclusiveEntitlementData = exclusiveEntitlementDataList?.FirstOrDefault(x => x.ServiceLevelCode == ExclusiveEntitlementType.PROSUPPORTPLUS.ToString());

            // The comparison is inclusive, so an end date equal to the current time still counts
            // as entitled.
            if (exclusiveEntitlementData != null && exclusiveEntitlementData.EndDate >= DateTime.Now )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// To process remind me notifications.
        /// </summary>
        private void ProcessReminderNotifications()
        {
            Logger
                .Info("Processing Reminder Notification as part of six hours workflow");
            try
            {
                // Only entries the data layer returns as valid are examined.
                IEnumerable<NotificationModel> notificationList = DataAccess
                    .GetAllValidNotificationQueue();
                if (notificationList != null)
                {
                    foreach (NotificationModel item in notificationList)
                    {
                        // Snooze duration is in hours. Entries without a positive snooze are
                        // always shown silently.
                        if (item.SnoozingDuration > 0)
                        {
                            // Elapsed hours are rounded to the nearest whole number, with ties to
                            // even. With a 4-hour snooze, 3.6 hours rounds to 4, so the entry is
                            // reset.
                            if (Convert
                                    .ToInt32((DateTime.Now - item.ModifiedDate).TotalHours)
                                >= item.SnoozingDuration)
                            {
                                Logger
                                    .Debug("Resetting notification flags for: " +
                                     item.Name);
                                // A snooze that has ended is reset to NEW, and continue skips
                                // showing it on this pass.
                                DataAccess.UpdateNotificatinQueueStatus(item.QueueId,
                                    ENotificationStatus.NEW, false, false);
                                continue;
                            }
                        }

                        Logger.Debug("Triggering silent notification for: " +
                                       item.Name);
                        // The false argument matches the silent trigger named in the log line
                        // above.
                        NotificationManager.ShowNotificationsOnRestart(item, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occurred in process remind Notification :" +
                             ex.Message);
            }
        }

        private void UpdateExpiredNotification()
        {
            Logger.Info("UpdateExpiredNotification");
            try
            {
                // One exception ends the loop, so the remaining entries wait for the next pass.
                IEnumerable<NotificationModel> notificationList = DataAccess.GetAllValidNotificationQueue();
                if (notificationList != null)
                {
                    foreach (NotificationModel item in notificationList)
                    {
                        Logger.Info("UpdateExpiredNotification ID : " + item.QueueId.ToString());
                        // PersistanceDuration counts days from creation; an entry created 5 days
                        // ago with a persistence of 3 is completed and deleted.
                        if (item.CreatedDate.AddDays(item.PersistanceDuration) < DateTime.Now)
                        {
                            DataAccess.UpdateNotificatinQueueStatus(item.QueueId, ENotificationStatus.COMPLETED, false, false);
                            NotificationManager.DeleteNotification(Convert.ToInt32(item.QueueId));
                            Logger.Info("Status Updated ID : " + item.QueueId.ToString());
                        }

                        // Renewal 14055 entries are also removed once the warranty's own
                        // ExpiryDate is before today. This uses the warranty's ExpiryDate, not the
                        // longest expiry date used elsewhere.
                        if (item.Name.ToString() == ENotificationName.WARRANTYRENEW14055.ToString())
                        {
                            Warranty warranty = DataAccess.GetWarranty();
                            if (warranty != null)
                            {

                                int daysToExpire = Convert.ToInt32((warranty.ExpiryDate.Date - DateTime.Now.Date).TotalDays);

                                if (daysToExpire < 0)
                                {
                                    // Only the displayed notification is deleted here; the queue
                                    // status is left unchanged.
                                    NotificationManager.DeleteNotification(Convert.ToInt32(item.QueueId));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occurred in Update Expired Notification :" +
                             ex.Message);
            }
        }

        private void ProcessSetupMyPCNotifications()
        {
            // The admin check feeds the behaviour lookup, so the notification may depend on the
            // current user's privileges.
            bool isAdminUser = SupportAssistCommonUtility.CheckAdminPrivilegesForCurrentUser();

            if (DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.EProcessMachineStatusNotification, isAdminUser))
            {
                Logger.Info("Procesing OOB notification started...");
                NotificationManager.PushNotification(ENotificationName.SETUPMYPCLATER.ToString());
                // The queue id is looked up after the push, and that entry is then set to NEW with
                // the last flag true.
                long oobId = DataAccess.GetNotificationQueueIdByName(ENotificationName.SETUPMYPCLATER.ToString());
                DataAccess.UpdateNotificatinQueueStatus(oobId, ENotificationStatus.NEW, false, true);
            }
        }

        private void ProcessSystemRepairSuccessNotification()
        {
            // A basic request is built from the apply-snapshot command and message id, and
            // initialization must succeed before the static repair flag is consulted.
            BaseModel takeoverRequestIssue = SupportAssistProcessor.FormExcaliburBasicRequest(SupportAssistUtilities.Utilities.CommandTable.ExcaliburGetApplySnapshotResult.Command, SupportAssistUtilities.Utilities.CommandTable.ExcaliburGetApplySnapshotResult.MessageID);
            bool isExcaliburInitialized = SupportAssistProcessor.InitializeExcalibur(takeoverRequestIssue);

            // Both the initialization result and the static ApplicationConstant flag must be true
            // for the push.
            if (isExcaliburInitialized && ApplicationConstant.isExcaliburRepairSuccess)
            {
                Logger.Info("Processing System Repair Success Notification started...");
                NotificationManager.PushNotification(ENotificationName.EEXALIBERREPAIRSUCCESS.ToString());
            }
        }

        private void RetryWarrantyCall()
        {
            try
            {
                // The counter and warranty update run only when the retry call reports true.
                if (SupportAssistProcessor.RetryWarrantyCall(EWarrantyCallSource.Workflow))
                {
                    Logger.Info("Update warranty and Auto launch Migration home page in workflow");
                    // An empty stored value counts as 0, so the first successful retry stores 1. A
                    // non-numeric value throws, is caught below, and UpdateWarranty is skipped.
                    int count = Convert.ToInt32(string.IsNullOrEmpty(DataAccess.GetAppSettingValue(EAppSetting.NumberOfWorkflowAttempts)) ? "0" : DataAccess.GetAppSettingValue(EAppSetting.NumberOfWorkflowAttempts));
                    DataAccess.SaveAppSettingValue(Persistence.Helpers.EAppSetting.NumberOfWorkflowAttempts, (count = count + 1).ToString(), false);
                    SupportAssistProcessor.UpdateWarranty();
                }

            }
            catch (Exception ex)
            {
                Logger.Error("An exception occurred in retry warranty call :" + ex.Message);
            }

        }
        private bool IsProcessRemindMelaterNotification(DateTime remindMelaterTime)
        {
            // Before 17:00 the reminder is due at 20:00 the same day. At or after 17:00 it is due
            // at 12:00 the next day.
            TimeSpan notificationTime = remindMelaterTime.Hour < 17 ? new TimeSpan(20, 0, 0) : new TimeSpan(12, 0, 0);
            // For example, a click at 09:30 gives 20:00 that day, and a click at 18:15 gives 12:00
            // the next day.
            DateTime defaultRemindMeLaterTime = remindMelaterTime.Hour >= 17 ?
                                                remindMelaterTime.AddDays(1).Date.Add(notificationTime) :
                                                remindMelaterTime.Date.Add(notificationTime);
            // Uses the replaceable SystemTime clock; the comparison is inclusive, so the reminder
            // is due exactly at the computed time.
            if (SystemTime.Now() >= defaultRemindMeLaterTime)
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// Processes the remind me later notifications.
        /// </summary>
        private void ProcessMigrationRemindMeLaterNotifications()
        {
            try
            {
                string isRemindMelaterClicked = DataAccess.GetAppSettingValue(EAppSetting.IsMigrationRemindMeLaterClicked);
                string remindMeLaterDateTime = DataAccess.GetAppSettingValue(EAppSetting.MigrationRemindMeLaterTime);

                // Both the flag and the timestamp must be stored; either being empty ends the
                // method quietly.
                if (string.IsNullOrEmpty(isRemindMelaterClicked))
                {
                    return;
                }

                if (string.IsNullOrEmpty(remindMeLaterDateTime))
                {
                    return;
                }

                Logger.Info("Processing Migration Remind me later Notification as part of workflow");

                // Convert.ToBoolean accepts "TRUE" or "false" in any case; other text throws and
                // is logged below.
                if (Convert.ToBoolean(isRemindMelaterClicked))
                {
                    // The setting holds a Unix timestamp, converted to system time before the due
                    // check.
                    DateTime remindMeLaterSystemTime =
                        Convert.ToInt64(remindMeLaterDateTime).ConvertToSystemDateTimeFromUnixTimeStamp();
                    Logger.Debug(string.Format("Data Migration Remind me later timestamp: {0}", remindMeLaterSystemTime));
                    if (IsProcessRemindMelaterNotification(remindMeLaterSystemTime))
                    {
                        Logger.Info("Pushing Data Migration Remind me later Notification");
                        NotificationManager.PushNotification(ENotificationName.MIGRATIONREMINDERLATER.ToString());
                        // The flag is cleared after pushing, so each click produces one reminder.
                        // The stored timestamp is left in place.
                        DataAccess.SaveAppSettingValue(EAppSetting.IsMigrationRemindMeLaterClicked, "FALSE", false);
                    }
                }                
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Processing Migration RemindMeLater Notification failed: {0}", ex.Message));
            }
        }
    }
}
