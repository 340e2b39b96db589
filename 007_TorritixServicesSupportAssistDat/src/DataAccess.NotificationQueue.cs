/*
 * Reads and removes notification-queue rows through the shared UnitOfWork and maps each row,
 * together with its linked notification type, into a NotificationModel; it also replaces stored
 * feature settings from a parsed settings object. Each public method wraps its work in
 * BeginTransaction and Complete, and on an exception logs the message, calls Rollback and returns
 * a neutral value: null, 0, an empty string or false. Queue rows are picked by the id held in an
 * app setting, by newest inactive status, by the PcDr flag on the type, by a queue id, or through
 * a notification's name or id. Saving feature settings runs several private helpers inside one
 * transaction; each helper shown here finds or creates a feature collection row, deletes its old
 * settings and adds one key/value row per configured value.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using Unity;
using System;

using System.Collections.Generic;
using System.Linq;

using PersistHelper = Torritix.Services.SupportAssist.Persistence.Helpers;
using SupportAssistFeatureSettings = Torritix.Services.SupportAssist.Persistence.IoTEntities.SupportAssistFeatureSettings;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    public partial class DataAccess : IDataAccess
    {
        #region IDataAccess Members

        /// <summary>
        /// Returns the queue row whose id is stored in the NotificationQueueId app setting, or null
        /// when the setting is unset, not positive, not numeric or names no row.
        /// </summary>
        public NotificationModel GetNotificationByCurrentQueueId()
        {
            try
            {
                // A null or empty setting becomes 0. Text that Convert.ToInt32 cannot parse
                // throws, which sends control to the catch block and ends in a null result.
                int queueId =  String.IsNullOrEmpty(GetAppSettingValue(PersistHelper.EAppSetting.NotificationQueueId)) ? 0 :
                    Convert.ToInt32(GetAppSettingValue(PersistHelper.EAppSetting.NotificationQueueId)) ;
                // Ids of 0 or below, including the empty-setting case, return before any
                // transaction is opened.
                if (queueId <= 0)
                {
                    return null;
                }
                UnitOfWork.BeginTransaction();

                // GetAll is filtered in memory by exact id; if several rows share the id, only the
                // first is used.
                NotificationQueue result = UnitOfWork.NotificationQueue.GetAll().
                    FirstOrDefault(x => x.QueueId == queueId);
                // The transaction is completed before mapping, so the model is built from the
                // entity objects already fetched.
                UnitOfWork.Complete();
                if (result == null)
                {
                    return null;
                }

                // Fields come from two places: per-occurrence state (status, clicked, shown,
                // session, timestamps) from the queue row, and display settings from its
                // NotificationType. Both Unix timestamps are converted to DateTime here.
                return new NotificationModel()
                {
                    QueueId = result.QueueId,
                    Name = result.NotificationType.Name,
                    Status = result.Status,
                    Priority = result.NotificationType.Priority,
                    TitleId = result.NotificationType.TitleId,
                    DescriptionID = result.NotificationType.DescriptionID,
                    IsActionable = result.NotificationType.IsActionable,
                    IsPreWIn10 = result.NotificationType.IsPreWIn10,
                    IsWin10 = result.NotificationType.IsWin10,
                    IsTrayIcon = result.NotificationType.IsTrayIcon,
                    IsActionCenter = result.NotificationType.IsActionCentre,
                    PersistanceDuration = result.NotificationType.PersistanceDuration,
                    SnoozingDuration = result.NotificationType.SnoozingDuration,
                    IsShowPopup = result.NotificationType.IsShowPopup,
                    IsClicked = result.IsClicked,
                    CreatedDate = result.CreatedDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                    ModifiedDate = result.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                    IsFromPcDr = result.NotificationType.IsFromPcDr,
                    TypeId = result.NotificationType.Id,
                    IsShownToUser = result.IsShownToUser,
                    SessionId = result.SessionId,
                    IsShowTakeOverNotification = result.NotificationType.IsShowTakeOverNotification
                };
            }
            catch (Exception exception)
            {
                // Only the exception message is logged, and null is returned through the final
                // return below.
                Logger.Error("An exception occured during Get Notification Queue db : " + exception.Message);
                UnitOfWork.Rollback();
            }
            return null;
        }

        /// <summary>
        /// Returns the most recently created queue row whose status is InActive, or null when none
        /// exists or an error occurs.
        /// </summary>
        public NotificationModel GetNotificationData()
        {
            try
            {
                UnitOfWork.BeginTransaction();

                // Rows are ordered newest first by their converted creation time, so
                // FirstOrDefault takes the latest one. For example, two InActive rows created at
                // Unix times 100 and 200 yield the row from 200.
                NotificationQueue result = UnitOfWork.NotificationQueue.GetAll()
                    .Where(x => x.Status == ENotificationStatus.InActive)
                    .OrderByDescending(c => c.CreatedDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp())
                    .FirstOrDefault();
                UnitOfWork.Complete();
                if (result == null)
                {
                    return null;
                }

                // Same mapping as in GetNotificationByCurrentQueueId; a change to
                // NotificationModel needs the same edit in all four mappings in this file.
                return new NotificationModel()
                {
                    QueueId = result.QueueId,
                    Name = result.NotificationType.Name,
                    Status = result.Status,
                    Priority = result.NotificationType.Priority,
                    TitleId = result.NotificationType.TitleId,
                    DescriptionID = result.NotificationType.DescriptionID,
                    IsActionable = result.NotificationType.IsActionable,
                    IsPreWIn10 = result.NotificationType.IsPreWIn10,
                    IsWin10 = result.NotificationType.IsWin10,
                    IsTrayIcon = result.NotificationType.IsTrayIcon,
                    IsActionCenter = result.NotificationType.IsActionCentre,
                    PersistanceDuration = result.NotificationType.PersistanceDuration,
                    SnoozingDuration = result.NotificationType.SnoozingDuration,
                    IsShowPopup = result.NotificationType.IsShowPopup,
                    IsClicked = result.IsClicked,
                    CreatedDate = result.CreatedDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                    ModifiedDate = result.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                    IsFromPcDr = result.NotificationType.IsFromPcDr,
                    TypeId = result.NotificationType.Id,
                    IsShownToUser = result.IsShownToUser,
                    SessionId = result.SessionId,
                    IsShowTakeOverNotification = result.NotificationType.IsShowTakeOverNotification
                };
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured during Get Latest Notification  db : " + exception.Message);
                UnitOfWork.Rollback();
            }
            return null;
        }

        /// <summary>
        /// Returns every queue row whose notification type is flagged IsFromPcDr, as a list of
        /// models; no match gives an empty list and an error gives null.
        /// </summary>
        public List<NotificationModel> GetPcDrNotifications()
        {
            try
            {
                UnitOfWork.BeginTransaction();

                // Where is deferred, so this line only builds the query. The rows are actually
                // read when the foreach below enumerates it, which happens after Complete has been
                // called.
                var result = UnitOfWork.NotificationQueue.GetAll()
                    .Where(x => x.NotificationType.IsFromPcDr);
                UnitOfWork.Complete();
                if (result == null)
                {
                    return null;
                }

                // One model is added per matching row, in the order the query yields them.
                var notifications = new List<NotificationModel>();
                foreach (NotificationQueue row in result)
                {
                   var notification = new NotificationModel()
                    {
                        QueueId = row.QueueId,
                        Name = row.NotificationType.Name,
                        Status = row.Status,
                        Priority = row.NotificationType.Priority,
                        TitleId = row.NotificationType.TitleId,
                        DescriptionID = row.NotificationType.DescriptionID,
                        IsActionable = row.NotificationType.IsActionable,
                        IsPreWIn10 = row.NotificationType.IsPreWIn10,
                        IsWin10 = row.NotificationType.IsWin10,
                        IsTrayIcon = row.NotificationType.IsTrayIcon,
                        IsActionCenter = row.NotificationType.IsActionCentre,
                        PersistanceDuration = row.NotificationType.PersistanceDuration,
                        SnoozingDuration = row.NotificationType.SnoozingDuration,
                        IsShowPopup = row.NotificationType.IsShowPopup,
                        IsClicked = row.IsClicked,
                        CreatedDate = row.CreatedDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                        ModifiedDate = row.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                        IsFromPcDr = row.NotificationType.IsFromPcDr,
                        TypeId = row.NotificationType.Id,
                        IsShownToUser = row.IsShownToUser,
                        SessionId = row.SessionId,
                        IsShowTakeOverNotification = row.NotificationType.IsShowTakeOverNotification
                    };
                    notifications.Add(notification);
                }
                return notifications;
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured during GetPcDrNotifications  db : " + exception.Message);
                UnitOfWork.Rollback();
            }
            return null;
        }

        /// <summary>
        /// Removes the queue row with the given id and returns a model of it as it was before
        /// removal. Both a missing id and a failure return null, so a caller cannot tell them apart
        /// from the result.
        /// </summary>
        public NotificationModel DeleteNotificationFromQueue(int queueId)
        {
            try
            {
                // Stays null when no row matches, and that null is returned after Complete.
                NotificationModel notificationModel = null;

                UnitOfWork.BeginTransaction();

                NotificationQueue result = UnitOfWork.NotificationQueue.GetAll()
                    .FirstOrDefault(x => x.QueueId == queueId);

                if ( result != null)
                {
                    // The model is built before Remove so that the caller gets the deleted row's
                    // values.
                    notificationModel = new NotificationModel()
                    {
                        QueueId = result.QueueId,
                        Name = result.NotificationType.Name,
                        Status = result.Status,
                        Priority = result.NotificationType.Priority,
                        TitleId = result.NotificationType.TitleId,
                        DescriptionID = result.NotificationType.DescriptionID,
                        IsActionable = result.NotificationType.IsActionable,
                        IsPreWIn10 = result.NotificationType.IsPreWIn10,
                        IsWin10 = result.NotificationType.IsWin10,
                        IsTrayIcon = result.NotificationType.IsTrayIcon,
                        IsActionCenter = result.NotificationType.IsActionCentre,
                        PersistanceDuration = result.NotificationType.PersistanceDuration,
                        SnoozingDuration = result.NotificationType.SnoozingDuration,
                        IsShowPopup = result.NotificationType.IsShowPopup,
                        IsClicked = result.IsClicked,
                        CreatedDate = result.CreatedDateUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                        ModifiedDate = result.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                        IsFromPcDr = result.NotificationType.IsFromPcDr,
                        TypeId = result.NotificationType.Id,
                        IsShownToUser = result.IsShownToUser,
                        SessionId = result.SessionId,
                        IsShowTakeOverNotification = result.NotificationType.IsShowTakeOverNotification
                    };
                    // Removal takes effect within the open transaction and is committed by
                    // Complete below. If an exception occurs, Rollback in the catch block discards
                    // it.
                    UnitOfWork.NotificationQueue.Remove(result);
                }
                // Complete runs even when nothing matched, closing the transaction opened above.
                UnitOfWork.Complete();
               
                return notificationModel;
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured deleting Notification from db : " + exception.Message);
                UnitOfWork.Rollback();
            }
            return null;
        }

        /// <summary>
        /// Finds the notification type by exact name, then returns the queue id of the first queue
        /// row linked to that type, or 0 when nothing matches or an error occurs.
        /// </summary>
        public long GetNotificationQueueIdByName(string name)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // The name is compared with ==, which is case-sensitive for strings. If no type
                // has the name, notification is null.
                Notification notification =
                    UnitOfWork.Notifications.GetAll().FirstOrDefault(x => x.Name == name);

                // Rows are matched by reference to the notification object found above.
                // FirstOrDefault on the selected ids yields 0 when no queue row points at that
                // type.
                var queueId = UnitOfWork.NotificationQueue.GetAll().Where(x => x.NotificationType == notification)
                    .Select(x => x.QueueId).FirstOrDefault();
                UnitOfWork.Complete();
                return queueId;
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured get Notification from db : " + exception.Message);
                UnitOfWork.Rollback();
            }
            return 0;
        }

        /// <summary>
        /// Same two-step lookup as GetNotificationQueueIdByName, keyed by notification type id, but
        /// returns the first linked queue row's status as text.
        /// </summary>
        public string GetNotificationQueueStatusById(long id)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                Notification notification =
                    UnitOfWork.Notifications.GetAll().FirstOrDefault(x => x.Id == id);

                // With no linked row, FirstOrDefault yields the default value of the status type,
                // and that default's text is returned rather than an empty string.
                var queueStatus = UnitOfWork.NotificationQueue.GetAll().Where(x => x.NotificationType == notification)
                    .Select(x => x.Status).FirstOrDefault();
                UnitOfWork.Complete();
                return queueStatus.ToString();
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured get Notification from db : " + exception.Message);
                UnitOfWork.Rollback();
            }
            // An empty string signals an error, unlike the no-row case above.
            return String.Empty;
        }

        /// <summary>
        /// Writes every feature section of the parsed settings object inside one transaction and
        /// returns whether the save succeeded.
        /// </summary>
        public bool SaveSupportAssistFeatureSettings (Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated.SupportAssistFeatureSettings supportAssistFeatureSettings)
        {
            bool saveFeatureSettings = false;
            try
            {
                // One transaction spans all five features, and Complete runs only after every
                // helper returns. A helper's own catch logs and rethrows, so the remaining
                // helpers and Complete are skipped and the catch below rolls back.
                UnitOfWork.BeginTransaction();
                // saveFeatureSettings is both passed by ref and reassigned from the return value.
                // The helpers shown here set it to true only when their section is present and
                // otherwise return the value they were given, so a true from an earlier helper
                // carries forward. For example, if APOS is absent but ChatBot is present, APOS
                // returns false and ChatBot turns the result true.
                saveFeatureSettings = SaveAPOSConfigDetails (supportAssistFeatureSettings, ref saveFeatureSettings);
                saveFeatureSettings = SaveDSSConfigDetails (supportAssistFeatureSettings, ref saveFeatureSettings);
                saveFeatureSettings = SaveCDMConfigDetails (supportAssistFeatureSettings, ref saveFeatureSettings);
                saveFeatureSettings = SaveSprinklrChatBotConfigDetails (supportAssistFeatureSettings, ref saveFeatureSettings);
                saveFeatureSettings = SaveSDUConfigDetails (supportAssistFeatureSettings, ref saveFeatureSettings);
                this.UnitOfWork.Complete();
            }
                
            catch(Exception exception)
            {
                Logger.Error("An exception occured while Saving Support Assit Feature Settings Details: " + exception.Message);
                UnitOfWork.Rollback();
                // Any failure in a helper or in Complete forces false, even if earlier helpers had
                // set true.
                saveFeatureSettings = false;
            }
            return saveFeatureSettings;
        }

        /// <summary>
        /// Replaces all stored settings of the SprinklrChatBot feature collection with the
        /// section's RegionInclude, LOB and EntitlementInclude values. If the section is absent,
        /// nothing is touched and the incoming flag is returned.
        /// </summary>
        private bool SaveSprinklrChatBotConfigDetails(Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated.SupportAssistFeatureSettings supportAssistFeatureSettings, ref bool saveFeatureSettings)
        {
            try
            {
                if (supportAssistFeatureSettings.SprinklrChatBot != null)
                {
                    // The feature name is matched case-insensitively by lowering both sides, so a
                    // stored "sprinklrchatbot" still matches.
                    SupportAssistFeatureCollection featureCollectionObj = UnitOfWork.SupportAssistFeatureCollection.GetAll().Where(x => x.FeatureName.ToLower() == EFeatureCollectionType.SprinklrChatBot.ToString().ToLower()).FirstOrDefault();

                    // On first save no collection row exists yet, so one is added with the enum
                    // name and then looked up again by the same name. The settings below attach to
                    // that row.
                    if (featureCollectionObj == null)
                    {
                        UnitOfWork.SupportAssistFeatureCollection.Add(new SupportAssistFeatureCollection() { FeatureName = EFeatureCollectionType.SprinklrChatBot.ToString() });
                        featureCollectionObj = UnitOfWork.SupportAssistFeatureCollection.GetAll().Where(x => x.FeatureName.ToLower() == EFeatureCollectionType.SprinklrChatBot.ToString().ToLower()).FirstOrDefault();
                    }

                    // All settings currently linked to this collection are removed before the new
                    // ones are added, so the stored set becomes exactly the incoming lists rather
                    // than a merge.
                    var supportAssistFeatureSettingsRange = UnitOfWork.SupportAssistFeatureSettings.GetAll().Where(x => x.FeatureCollectionId == featureCollectionObj);
                    if (supportAssistFeatureSettingsRange.Any())
                    {
                        this.UnitOfWork.SupportAssistFeatureSettings.RemoveRange(supportAssistFeatureSettingsRange);
                    }

                    // Each value becomes its own row, keyed by the setting type's enum name. For
                    // example, RegionInclude ["A","B"] and LOB ["X"] give three rows:
                    // RegionInclude/A, RegionInclude/B and LOB/X.
                    foreach (string region in supportAssistFeatureSettings.SprinklrChatBot.RegionInclude)
                    {
                        this.UnitOfWork.SupportAssistFeatureSettings.Add(new SupportAssistFeatureSettings() { FeatureCollectionId = featureCollectionObj, KeyName = EFeatureSettingsType.RegionInclude.ToString(), KeyValue = region });
                    }

                    foreach (string lobdata in supportAssistFeatureSettings.SprinklrChatBot.LOB)
                    {
                        this.UnitOfWork.SupportAssistFeatureSettings.Add(new SupportAssistFeatureSettings() { FeatureCollectionId = featureCollectionObj, KeyName = EFeatureSettingsType.LOB.ToString(), KeyValue = lobdata });
                    }
                    // Entitlement values are stored only for the chat bot; the APOS helper below
                    // writes regions and LOBs only.
                    foreach (string entitlementdata in supportAssistFeatureSettings.SprinklrChatBot.EntitlementInclude)
                    {
                        this.UnitOfWork.SupportAssistFeatureSettings.Add(new SupportAssistFeatureSettings() { FeatureCollectionId = featureCollectionObj, KeyName = EFeatureSettingsType.EntitlementInclude.ToString(), KeyValue = entitlementdata });
                    }
                    // true is set once the section has been processed, even if every list was
                    // empty.
                    saveFeatureSettings = true;
                }
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured while Saving Support Assit Feature Settings Details for ChatBot: " + exception.Message);
                // The exception is rethrown unchanged after logging, so
                // SaveSupportAssistFeatureSettings catches it, rolls back the whole transaction
                // and returns false.
                throw;
            }
            return saveFeatureSettings;
        }

        /// <summary>
        /// Replaces the stored settings of the APOSNotification feature collection with its
        /// RegionInclude and LOB values. It follows the same find-or-create, delete and add steps
        /// as the chat bot helper.
        /// </summary>
        private bool SaveAPOSConfigDetails(Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated.SupportAssistFeatureSettings supportAssistFeatureSettings, ref bool saveFeatureSettings)
        {
            try
            {
                // An absent APOS section leaves its stored settings as they are and returns the
                // incoming flag.
                if (supportAssistFeatureSettings.APOSNotification != null)
                {
                    SupportAssistFeatureCollection featureCollectionObj = UnitOfWork.SupportAssistFeatureCollection.GetAll().Where(x => x.FeatureName.ToLower() == EFeatureCollectionType.APOSNotification.ToString().ToLower()).FirstOrDefault();
                    if (featureCollectionObj == null)
                    {
                        UnitOfWork.SupportAssistFeatureCollection.Add(new SupportAssistFeatureCollection() { FeatureName = EFeatureCollectionType.APOSNotification.ToString() });
                        featureCollectionObj = UnitOfWork.SupportAssistFeatureCollection.GetAll().Where(x => x.FeatureName.ToLower() == EFeatureCollectionType.APOSNotification.ToString().ToLower()).FirstOrDefault();
                    }

                    var supportAssistFeatureSettingsRange = UnitOfWork.SupportAssistFeatureSettings.GetAll().Where(x => x.FeatureCollectionId == featureCollectionObj);
                    if (supportAssistFeatureSettingsRange.Any())
                    {
                        this.UnitOfWork.SupportAssistFeatureSettings.RemoveRange(supportAssistFeatureSettingsRange);
                    }

                    // Nothing new is written unless RegionInclude has at least one entry, yet the
                    // old settings have already been removed. So a section with no regions clears
                    // the feature's settings and still reports true.
                    if (supportAssistFeatureSettings.APOSNotification.RegionInclude != null && supportAssistFeatureSettings.APOSNotification.RegionInclude.Count() > 0)
                    {
                        foreach (string region in supportAssistFeatureSettings.APOSNotification.RegionInclude)
                        {
                            this.UnitOfWork.SupportAssistFeatureSettings.Add(new SupportAssistFeatureSettings() { FeatureCollectionId = featureCollectionObj, KeyName = EFeatureSettingsType.RegionInclude.ToString(), KeyValue = region });
                        }

                        // LOB values are written only inside the region check. A section with LOB
                        // entries but no regions stores no LOB rows.
                        foreach (string lobdata in supportAssistFeatureSettings.APOSNotification.LOB)
                        {
                            this.UnitOfWork.SupportAssistFeatureSettings.Add(new SupportAssistFeatureSettings() { FeatureCollectionId = featureCollectionObj, KeyName = EFeatureSettingsType.LOB.ToString(), KeyValue = lobdata });
                        }
                    }
                    // Set whenever the section exists, whether or not any rows were added.
                    saveFeatureSettings = true;
                }
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured while Saving Support Assit Feature Settings Details: " + exception.Message);
                // Rethrown so the caller rolls back every feature's changes together.
                throw;
            }
            // Returns true when the APOS section was present, otherwise the incoming value.
            return saveFeatureSettings;
        }
        #endregion
    }
}
