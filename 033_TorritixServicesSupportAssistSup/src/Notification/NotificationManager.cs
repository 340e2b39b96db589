// The agent's user notifications: a notification is a row of the notification queue (its definition
// names the title and description) shown to the signed-in user by the UI program in its "Notify" mode
// (a tray balloon). Used by the agent core (033) and the handlers (039).
namespace Torritix.Services.SupportAssist.Notification
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Newtonsoft.Json;
    using Torritix.Services.SupportAssist.DataAccessLayer;
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Unity;

    public interface INotificationManager
    {
        /// <summary>
        /// Queues the notification of that name (notificationId: the take-over entry it is about, if any)
        /// and shows it.
        /// </summary>
        void PushNotification(string notificationName, string notificationId = "");

        /// <summary>
        /// Shows a queued notification again (after a restart of the service or the machine).
        /// </summary>
        void ShowNotificationsOnRestart(NotificationModel notification, bool isReminder);

        void DeleteNotification(int queueId);

        void DeleteNotification(string notificationName);
    }

    /// <summary>
    /// The container the notification helpers resolve the agent's services from (set at the service's start).
    /// </summary>
    public static class NotificationUnityResolver
    {
        public static IUnityContainer UnityContainer { get; set; }
    }

    public class NotificationManager : INotificationManager
    {
        private const string UIExecutable = "SupportAssistUI.exe";

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(NotificationManager), string.Empty);

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public IServiceWindowLauncher ServiceWindowLauncher { get; set; }

        [Dependency]
        public ILaunchProcessArguments LaunchProcessArguments { get; set; }

        public void PushNotification(string notificationName, string notificationId = "")
        {
            try
            {
                NotificationModel notification = DataAccess.SaveNotificationQueue(notificationName);
                if (notification == null)
                {
                    Logger.Info("No notification definition for " + notificationName);
                    return;
                }
                Logger.Info($"Notification {notificationName} queued as {notification.QueueId} for {notificationId}");
                Show(notification);
            }
            catch (Exception ex)
            {
                Logger.Error("Error while pushing the notification " + notificationName, ex);
            }
        }

        public void ShowNotificationsOnRestart(NotificationModel notification, bool isReminder)
        {
            if (notification == null)
            {
                return;
            }
            // A reminder is queued again (a new row) before it is shown; otherwise the stored row is shown.
            if (isReminder)
            {
                PushNotification(notification.Name);
                return;
            }
            Show(notification);
        }

        public void DeleteNotification(int queueId)
        {
            try
            {
                DataAccess.DeleteNotificationFromQueue(queueId);
            }
            catch (Exception ex)
            {
                Logger.Error("Error while deleting the notification " + queueId, ex);
            }
        }

        public void DeleteNotification(string notificationName)
        {
            long queueId = DataAccess.GetNotificationQueueIdByName(notificationName);
            if (queueId > 0)
            {
                DeleteNotification(Convert.ToInt32(queueId));
            }
        }

        private void Show(NotificationModel notification)
        {
            if (!NotificationUtility.IsSystemAcceptsNotifications())
            {
                Logger.Info("The system does not accept notifications now; " + notification.Name + " stays queued");
                return;
            }
            string installDir = DataAccess.GetInstallationDir();
            LaunchProcessArguments.ExePath = Path.Combine(string.IsNullOrEmpty(installDir) ? AppDomain.CurrentDomain.BaseDirectory : installDir, UIExecutable);
            // The UI's notify mode reads these key=value pairs by position.
            LaunchProcessArguments.Arguments = string.Format(" \"launch\" action=Notify queueid={0} titleid=\"{1}\" descriptionid=\"{2}\" snoozingduration={3} persistanceduration={4} isshowntouser={5}",
                notification.QueueId,
                NotificationUtility.GetResourceStringValue(notification.TitleId),
                NotificationUtility.GetResourceStringValue(notification.DescriptionID),
                notification.SnoozingDuration,
                notification.PersistanceDuration,
                notification.IsShownToUser);
            LaunchProcessArguments.WaitForExit = false;
            LaunchProcessArguments.NoWindow = false;
            if (ServiceWindowLauncher.LaunchProcessAndReadStdOutputUI(LaunchProcessArguments))
            {
                DataAccess.UpdateNotificatinQueueStatus(notification.QueueId, ENotificationStatus.ToBeShown, false, true);
            }
        }
    }

    /// <summary>
    /// Helpers of the notifications: the notification texts, whether the user may be disturbed now, and
    /// the click-feed (usage) records written beside the notifications.
    /// </summary>
    public static class NotificationUtility
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(NotificationUtility), string.Empty);

        private static readonly object ClickFeedLock = new object();

        // QUERY_USER_NOTIFICATION_STATE: QUNS_ACCEPTS_NOTIFICATIONS
        private const int AcceptsNotifications = 5;

        [DllImport("shell32.dll")]
        private static extern int SHQueryUserNotificationState(out int state);

        /// <summary>
        /// The text of a notification string id: the notification definitions the agent imports carry
        /// their texts in place of string ids, so the id is the text.
        /// </summary>
        public static string GetResourceStringValue(string resourceId)
        {
            return resourceId ?? string.Empty;
        }

        /// <summary>
        /// The renewal notification's text with the days left filled in ({0} of the title and description).
        /// </summary>
        public static NotificationModel HandleDynamicResourceMsgs(NotificationModel notification, int days)
        {
            notification.TitleId = string.Format(GetResourceStringValue(notification.TitleId), days);
            notification.DescriptionID = string.Format(GetResourceStringValue(notification.DescriptionID), days);
            return notification;
        }

        /// <summary>
        /// False while the user must not be disturbed (full-screen application, presentation, quiet
        /// time). Where the shell can't tell (no shell, as on Linux), notifications are accepted.
        /// </summary>
        public static bool IsSystemAcceptsNotifications()
        {
            try
            {
                int state;
                return SHQueryUserNotificationState(out state) != 0 || state == AcceptsNotifications;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return true;
            }
        }

        /// <summary>
        /// Appends the click-feed records (one JSON line each, with the device and entitlement they were
        /// made on) to today's click-feed file of the agent.
        /// </summary>
        public static void GenerateClickFeedFileFromCore(List<ClickFeedLogs> clickFeedLogs, DeviceDetails deviceDetails, Warranty warranty)
        {
            if (clickFeedLogs == null || !clickFeedLogs.Any())
            {
                return;
            }
            var lines = clickFeedLogs.Select(log => JsonConvert.SerializeObject(new
            {
                timestamp = DateTime.UtcNow.ToString("o"),
                serviceTag = deviceDetails?.ServiceTag,
                entitlement = warranty?.Status.ToString(),
                log.page,
                log.pageSection,
                log.details1,
                log.details2,
                log.sessionid
            }));
            AppendClickFeed(lines);
        }

        /// <summary>
        /// Appends the UI's own click-feed text as it is.
        /// </summary>
        public static void WriteCoreClickFeedData(string clickFeedData, bool isAppClose)
        {
            if (string.IsNullOrEmpty(clickFeedData))
            {
                return;
            }
            AppendClickFeed(new[] { clickFeedData.TrimEnd('\r', '\n') });
            Logger.Debug("UI click feed written, application closing: " + isAppClose);
        }

        private static void AppendClickFeed(IEnumerable<string> lines)
        {
            try
            {
                lock (ClickFeedLock)
                {
                    Directory.CreateDirectory(ApplicationConstant.ClickFeedLogFilePath);
                    File.AppendAllLines(Path.Combine(ApplicationConstant.ClickFeedLogFilePath, "ClickFeed_" + DateTime.Now.ToString("yyyyMMdd") + ".json"), lines);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while writing the click feed", ex);
            }
        }
    }
}
