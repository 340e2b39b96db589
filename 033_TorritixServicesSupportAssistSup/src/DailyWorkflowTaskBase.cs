/*
 * Runs a once-a-day maintenance pass for the agent: ProcessDailyTask reads a Unix timestamp from
 * the DailyHBServiceTrigger app setting and returns unless more than 24 hours have passed. When
 * the time has come, it stores the new time first and then calls a fixed list of steps. These
 * steps purge old database rows, old log files, stale report and ClickFeed files, upload logs and
 * failure files, and check free disk space for a notification. Most server-facing steps are empty
 * virtual hooks or abstract methods that a subclass fills in. PerformWeeklyTask sits inside the
 * daily pass and has its own 168-hour timestamp. All services are Unity [Dependency] properties,
 * so they must be injected before ProcessDailyTask is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.LormeNo;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using Torritix.Services.SupportAssist.SystemDetailsProvider;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Unity;
using Torritix.Services.SupportAssist.Notification;
using Torritix.Services.SupportAssist.WorkflowEngine;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// DailyWorkflowTaskBase
    /// </summary>
    public abstract class DailyWorkflowTaskBase : IDailyWorkflowTask
    {
        /// <summary>
        /// Logger instance to log the information, exceptions and debug messages.
        /// </summary>
        internal static readonly ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(DailyWorkflowTaskBase), "");

        /// <summary>
        /// upload setting
        /// </summary>
        public bool uploadSetting = false;

        /// <summary>
        /// Gets or sets the device details provider.
        /// </summary>
        [Dependency]
        public IDeviceDetailsProvider DeviceDetailsProvider { get; set; }

        /// <summary>
        /// Gets or sets the communication.
        /// </summary>
        [Dependency]
        public ICommunication Communication { get; set; }

        /// <summary>
        /// Gets or sets the support assist processor.
        /// </summary>
        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        /// <summary>
        /// Gets or sets the data access.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Gets or sets the DDV settings.
        /// </summary>
        [Dependency]
        public IDDVSettings DDVSettings { get; set; }

        /// <summary>
        /// Gets or sets the ddv summary info.
        /// </summary>
        [Dependency]
        public IDDVSummaryInfo DdvSummaryInfo { get; set; }

        /// <summary>
        /// Gets or sets the privacy settings check.
        /// </summary>
        [Dependency]
        public IPrivacySettingsCheck PrivacySettingsCheck { get; set; }

        /// <summary>
        /// Gets or sets the anonymous registration.
        /// </summary>
        [Dependency]
        public IAnonymousRegistration AnonymousRegistration { get; set; }

        /// <summary>
        /// Gets or sets the validation process.
        /// </summary>
        [Dependency]
        public IValidationProcess ValidationProcess { get; set; }

        /// <summary>
        /// Gets or sets the application settings.
        /// </summary>
        [Dependency]
        public IAppSettings AppSettings { get; set; }

        /// <summary>
        /// Gets or sets the auto update.
        /// </summary>
        [Dependency]
        public IAutoUpdate AutoUpdate { get; set; }

        /// <summary>
        /// Gets or sets the notification manager.
        /// </summary>
        [Dependency]
        public INotificationManager NotificationManager { get; set; }

        /// <summary>
        /// Gets or sets the workflow engine manager.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public IConfigurationReaderWriter ConfigurationReaderWriter { get; set; }

        /// <summary>
        /// Gets or sets the service window launcher.
        /// </summary>
        [Dependency]
        public IServiceWindowLauncher ServiceWindowLauncher { get; set; }

        /// <summary>
        /// Gets or sets the process heart beat.
        /// </summary>
        [Dependency]
        public IProcessHeartBeat ProcessHeartBeat { get; set; }

        /// <summary>
        /// Processes the daily task.
        /// </summary>
        public void ProcessDailyTask()
        {
            //Get LastHBTime
            string dailyHBTimer = DataAccess.GetAppSettingValue(EAppSetting.DailyHBServiceTrigger);
            // The first run only records the current time as a Unix timestamp and skips the work,
            // so the daily steps first run on a later call at least 24 hours afterwards. A stored
            // value that is no Unix timestamp is replaced the same way, so it can't stop the daily
            // steps for good.
            if (string.IsNullOrEmpty(dailyHBTimer) || !long.TryParse(dailyHBTimer, out long lastDailyRun))
            {
                //If it is null save the current time otherwise update update the time after execution
                DataAccess.SaveAppSettingValue(EAppSetting.DailyHBServiceTrigger, DateTime.Now.ToUnixTimeStamp().ToString(), false);
                return;
            }
            else
            {
                DateTime lastDailyHB = lastDailyRun.ConvertToSystemDateTimeFromUnixTimeStamp();
                // Example: with a stored run at 08:00 Monday, a call at 07:59 Tuesday returns
                // because 08:00 Tuesday is still at or after now. A call at 08:01 Tuesday saves
                // the new time and goes on. Exactly 24 hours also returns.
                if (lastDailyHB.AddHours(24) >= DateTime.Now)
                    return; //return if no job
                else //save new time and proceed 
                    DataAccess.SaveAppSettingValue(EAppSetting.DailyHBServiceTrigger, DateTime.Now.ToUnixTimeStamp().ToString(), false);
            }

            // The timestamp has already been saved at this point. If a step lets an exception
            // escape, the remaining steps are skipped and nothing runs again until another 24
            // hours pass.
            Logger.Info("BEGIN - Daily Workflow Task");
            // Steps run one after another on the calling thread. PurgeDataBase,
            // PurgeFilesInLogDirectory and DeleteStaleFilesInDirectory catch their own exceptions,
            // so a failure there does not stop the later steps.
            UpdateServer();
            UpdateExpiredNotification();
            ProcessHB();
            ExecuteCaseQuery();
            PurgeDataBase();
            PurgeFilesInLogDirectory();
            // The reports folder uses the configured retention in days, while the ClickFeed folder
            // on the next line uses a fixed 30 days.
            DeleteStaleFilesInDirectory("/reports", AppSettings.PurgeReportsDataFrequency);
            DeleteStaleFilesInDirectory("/ClickFeed", 30);
            DoAnonymousRegistration();
            SupportAssistProcessor.UploadLogFile(true, false);
            SupportAssistProcessor.UploadFailureFiles();
            RetryWarrantyCall();
            // PerformWeeklyTask keeps its own 168-hour gate, so on most daily runs it only reads
            // the stored weekly time and returns.
            PerformWeeklyTask();
            GetOptimizeSystemTakeOverNotification();
            SyncSiteConfiguration();
            SupportAssistProcessor.RetryBradburySupport();
            UpdateWarranty();
            AutoUpdateHashDB();
            // Free-space handling runs last and is not wrapped in a try/catch here.
            ProcessSpaceAvailabilityNotification();
            Logger.Info("END - Daily Workflow Task");
        }

        /// <summary>
        /// Abstract, so every concrete daily task must supply how expired notifications are
        /// updated.
        /// </summary>
        internal abstract void UpdateExpiredNotification();

        /// <summary>
        /// Empty by default; a subclass overrides it when it has a server update to run. The other
        /// empty virtual hooks below follow the same pattern.
        /// </summary>
        internal virtual void UpdateServer()
        {
        }

        /// <summary>
        /// Abstract, like UpdateExpiredNotification; it is called near the end of the daily pass,
        /// after the weekly task.
        /// </summary>
        internal abstract void SyncSiteConfiguration();

        internal virtual void ProcessHB()
        {
        }

        internal virtual void ExecuteCaseQuery()
        {
        }

        internal virtual void InvokeStaticMofAlertInformation()
        {
        }

        internal virtual void InvokeStaticMofCaseInformation()
        {
        }

        internal virtual void DoAnonymousRegistration()
        {
        }

        /// <summary>
        /// Deletes rows older than the configured PurgeDataBaseFrequency from each table group,
        /// passing the same retention value to every delete call.
        /// </summary>
        private void PurgeDataBase()
        {
            // A single try covers every delete. If one call throws, the deletes after it in this
            // list are skipped for this run, and the failure is logged once.
            try
            {
                Logger.Info("BEGIN - PurgeDataBase");
                DataAccess.DeleteCaseDetails(AppSettings.PurgeDataBaseFrequency);
                DataAccess.DeleteFusDetails(AppSettings.PurgeDataBaseFrequency);
                DataAccess.DeleteBsodDetails(AppSettings.PurgeDataBaseFrequency);
                DataAccess.DeleteAlertDetails(AppSettings.PurgeDataBaseFrequency);
                DataAccess.DeleteFailureUploadsForPurgeDB(AppSettings.PurgeDataBaseFrequency);
                DataAccess.DeleteBatchDetails(AppSettings.PurgeDataBaseFrequency);
                DataAccess.DeleteCleanFiles(AppSettings.PurgeDataBaseFrequency);
                DataAccess.DeleteTunePerformance(AppSettings.PurgeDataBaseFrequency);
                DataAccess.DeleteOptimizeNetwork(AppSettings.PurgeDataBaseFrequency);
                DataAccess.DeleteAntiVirus(AppSettings.PurgeDataBaseFrequency);
                DataAccess.DeleteDiyNetwork(AppSettings.PurgeDataBaseFrequency);
                DataAccess.DeleteDiagHistories(AppSettings.PurgeDataBaseFrequency);

            }
            catch (Exception ex)
            {
                Logger.Error("Error while Purging the DB : ", ex);
            }
            finally
            {
                Logger.Info("END - PurgeDataBase");
            }
        }

        private void PurgeFilesInLogDirectory()
        {
            try
            {
                Logger.Info("BEGIN - PurgeFilesInLogDirectory");
                // The logs folder is the CommonApplicationData setting with "/logs" appended.
                var logFilePath = DataAccess.GetAppSettingValue(EAppSetting.CommonApplicationData) + "/logs";
                if (string.IsNullOrEmpty(logFilePath))
                    return;

                // No logs directory means there is nothing to purge, so the method returns
                // quietly.
                if (!Directory.Exists(logFilePath))
                    return;

                var folder = new DirectoryInfo(logFilePath);
                foreach (FileInfo file in folder.GetFiles())
                {
                    // Age is measured from the last write. Example: with PurgeLogFilesFrequency 7,
                    // a file last written 7.5 days ago is deleted, and one written 6.9 days ago is
                    // kept.
                    if ((DateTime.Now - file.LastWriteTime).TotalDays > AppSettings.PurgeLogFilesFrequency)
                    {
                        // A file written today is kept even when it passes the age test. For
                        // example, with a retention of 0, a file written one hour ago is 0.04 days
                        // old, which is greater than 0, but this check still keeps it.
                        if (file.LastWriteTime.Date == DateTime.Today)
                            continue;

                        // Each deletion has its own try, so one locked log file is only logged and
                        // the loop moves on to the next file.
                        try
                        {
                            FileUtility.DeleteFile(file.FullName);
                        }
                        catch (Exception)
                        {
                            Logger.Info(string.Format("Logs are adding in the file, so currently log file not be deleted for Purge Files In Log Directory : {0}", file.FullName));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error while Purging LOG Files in Log Directory Older Than {0} Days", AppSettings.PurgeLogFilesFrequency), ex);
            }
            finally
            {
                Logger.Info("END - PurgeFilesInLogDirectory");
            }
        }

        /// <summary>
        /// Removes files and whole subfolders under CommonApplicationData plus the given relative
        /// path once their creation time is older than frequency days. Here age counts from
        /// creation, not from the last write as with log files.
        /// </summary>
        private void DeleteStaleFilesInDirectory(string path, int frequency)
        {
            try
            {
                Logger.Info("BEGIN - DeleteStaleFilesInReportsDirectory");
                var fileDirectoryPath = DataAccess.GetAppSettingValue(EAppSetting.CommonApplicationData) + path;

                if (string.IsNullOrEmpty(fileDirectoryPath))
                    return;

                if (!Directory.Exists(fileDirectoryPath))
                    return;

                var folder = new DirectoryInfo(fileDirectoryPath);
                {
                    // Example: with frequency 30, a file created 31 days ago is deleted, and one
                    // created 29 days ago stays.
                    foreach (var file in folder.GetFiles().Where(file => (DateTime.Now - file.CreationTime).TotalDays > frequency))
                    {
                        FileUtility.DeleteFile(file.FullName);
                    }
                    // The Delete(true) call below is recursive, so an old folder goes with
                    // everything inside it, including files that are newer than the cutoff.
                    foreach (var dir in folder.GetDirectories().Where(dir => (DateTime.Now - dir.CreationTime).TotalDays > frequency))
                    {
                        dir.Delete(true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while Deleting  Files And Folders InReport Folder Older Than Five Days", ex);
            }
            finally
            {
                Logger.Info("END - DeleteStaleFilesInReportsDirectory");
            }
        }

        /// <summary>
        /// Asks the processor to handle the optimize-system takeover notification. Any exception
        /// from it goes up to ProcessDailyTask.
        /// </summary>
        private void GetOptimizeSystemTakeOverNotification()
        {
            Logger.Info("BEGIN-Get Optimize system takeover notification details");
            SupportAssistProcessor.OptimizeSystemTakeOverNotification(true);
        }

        /// <summary>
        /// Determines whether [is network connection available].
        /// </summary>
        /// <returns></returns>
        private bool IsNetworkConnectionAvailable()
        {
            // Starts as false, so an exception during the check makes the method report no
            // connection.
            var isNetworkConnectionAvailable = false;
            try
            {
                Logger.Debug(">> IsNetworkConnectionAvailable");
                isNetworkConnectionAvailable = Communication.IsNetworkConnectionAvailable();
                Logger.Info(string.Format("IsNetworkConnectionAvailable : {0}", isNetworkConnectionAvailable));
            }
            catch (Exception ex)
            {
                Logger.Error("Error while checking  Network Connection", ex);
            }
            return isNetworkConnectionAvailable;
        }

        /// <summary>
        /// Gets the system history.
        /// </summary>
        /// <returns>
        /// Return BaseModel object.
        /// </returns>
        private BaseModel GetSystemHistory()
        {
            // Builds an event message from the agent to itself, with the SystemHistory ID, the
            // ConnectToPCDR command, no acknowledgement and an empty payload. PerformWeeklyTask
            // passes it to WorkflowEngineManager.Execute.
            var baseModel = new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.SupportAssistAgent,
                    Target = ClientSource.SupportAssistAgent,
                    MessageType = MessageType.Event,
                    AckRequired = false,
                    Version = "1.0.0.0"
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = "SystemHistory",
                    Command = "ConnectToPCDR",
                    Message = new Dictionary<string, object>()
                }
            };
            return baseModel;
        }

        private void UploadClickFeedLogFile()
        {
            SupportAssistProcessor.UploadClickFeedLogFile(false);
        }
        /// <summary>
        /// Uses the same gate pattern as the daily run, with WeeklyHBServiceTrigger and 168 hours.
        /// It is reached only from the daily pass, so the real spacing is the first daily run at
        /// least seven days after the stored time.
        /// </summary>
        private void PerformWeeklyTask()
        {
            string weeklyTrigger = DataAccess.GetAppSettingValue(EAppSetting.WeeklyHBServiceTrigger);
            if (string.IsNullOrEmpty(weeklyTrigger))
            {
                //If it is null save the current time otherwise update update the time after execution (168Hrs = 1 Week)
                DataAccess.SaveAppSettingValue(EAppSetting.WeeklyHBServiceTrigger, DateTime.Now.ToUnixTimeStamp().ToString(), false);
                // On the first call it only records the time and returns, so the weekly steps
                // first run a week later.
                return;
            }

            DateTime lastWeeklyHb = Convert.ToInt64(weeklyTrigger).ConvertToSystemDateTimeFromUnixTimeStamp();
            // Example: with the stored time at 10:00 on the 1st, a daily run at 09:00 on the 8th
            // returns, and a run at 11:00 on the 8th saves the new time and proceeds.
            if (lastWeeklyHb.AddHours(168) >= DateTime.Now)
                return; //return if no job
            else //save new time and proceed 
                DataAccess.SaveAppSettingValue(EAppSetting.WeeklyHBServiceTrigger, DateTime.Now.ToUnixTimeStamp().ToString(), false);

            Logger.Info("Processing of weekly workflow started");
            CopyFile();
            // System images are downloaded only when a network is reported, and this check is not
            // guarded by a try/catch.
            if (Communication.IsNetworkConnectionAvailable())
                SupportAssistProcessor.DownloadSystemImages("");
            ProcessDriverScan();
            UploadClickFeedLogFile();
            // uploadSetting is a public field that starts false. Only when a caller sets it to
            // true is ProcessHBInTwoWeeks skipped.
            if (!uploadSetting)
                ProcessHBInTwoWeeks();

            RenewRefreshToken();
            // Only the system-history workflow is guarded here. A failure in it is logged with its
            // message, and the weekly steps after it still run.
            try
            {
                WorkflowEngineManager.Execute(GetSystemHistory());
            }
            catch (Exception ex)
            {
                Logger.Error("Unexcpected error ocurred during GetSystemHistory : " + ex.Message);
            }
            DownloadCabFile();
            AutoUpgrade();
            Logger.Info("Processing of weekly workflow done.");
        }

        internal virtual void RetryWarrantyCall()
        {
        }

        internal virtual void UpdateWarranty()
        {
        }

        internal virtual void AutoUpdateHashDB()
        {
        }

        internal virtual void CopyFile()
        {
        }

        internal virtual void ProcessDriverScan()
        {
        }

        internal virtual void ProcessHBInTwoWeeks()
        {
        }

        internal virtual void RenewRefreshToken()
        {
        }

        internal virtual void DownloadCabFile()
        {
        }

        internal virtual void AutoUpgrade()
        {
        }

        /// <summary>
        /// Free up space notification
        /// </summary>
        private void ProcessSpaceAvailabilityNotification()
        {
            // Builds the free-backup-space request before checking the disk, and later passes it
            // to InitializeExcalibur.
            var freeSpaceBaseModel = SupportAssistProcessor.FormExcaliburBasicRequest(SupportAssistUtilities.Utilities.CommandTable.ExcaliburFreeBackUpSpace.Command, SupportAssistUtilities.Utilities.CommandTable.ExcaliburFreeBackUpSpace.MessageID);
            long queueId = DataAccess.GetNotificationQueueIdByName(ENotificationName.FreeUpSpace.ToString());
            // The drive letter is the first character of the system directory's root. For example,
            // "C:\" gives "C".
            DriveInfo allDrives = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory).Substring(0, 1));
            // 1073741824 is 2^30 bytes, so free space is rounded to whole GiB. For example, 20.4
            // rounds to 20 and the check continues, while 20.6 rounds to 21, so any earlier
            // notification is removed and the method returns.
            if (Math.Round((double)allDrives.TotalFreeSpace / 1073741824d) > 20)
            {
                RemoveNotificationShown(queueId);
                return; //return if no space notification needed
            }
            string freeSpaceShownNotificationTime = DataAccess.GetAppSettingValue(EAppSetting.FreeUpSpaceShownNotificationTime);
            // With no stored show time, the age windows below are skipped and the method goes
            // straight to InitializeExcalibur.
            if (!string.IsNullOrEmpty(freeSpaceShownNotificationTime))
            {
                DateTime lastFreeSpaceNotificationDB = Convert.ToInt64(freeSpaceShownNotificationTime).ConvertToSystemDateTimeFromUnixTimeStamp();
                double totalSpaceNotificationDays = (DateTime.Now - lastFreeSpaceNotificationDB).TotalDays;
                // For more than 3 and less than 30 days since the stored show time, the
                // notification is withdrawn and nothing is shown. From 30 days on, it may be shown
                // again.
                if (totalSpaceNotificationDays > 3 && totalSpaceNotificationDays < 30)
                {
                    RemoveNotificationShown(queueId);
                    return;
                } 
                else if (queueId > 0 && totalSpaceNotificationDays <= 3)
                {
                    string freeSpaceNotificationStatus = DataAccess.GetNotificationQueueStatusById(queueId);
                    if (!string.IsNullOrEmpty(freeSpaceNotificationStatus))
                    {
                        if (freeSpaceNotificationStatus == ENotificationStatus.Played.ToString())
                            return;
                    }
                }
            }
            // Nothing is shown or removed unless InitializeExcalibur returns true for the request.
            if (SupportAssistProcessor.InitializeExcalibur(freeSpaceBaseModel))
            {
                if (ApplicationConstant.IsSpaceNotificationToBeShown)
                {
                    // The show time is only written when none exists or it is 30 or more days old.
                    // Repeat pushes within a window therefore keep the first time, and the 3-day
                    // and 30-day windows count from that first push.
                    if (!string.IsNullOrEmpty(freeSpaceShownNotificationTime))
                    {
                        DateTime lastFreeSpaceNotification = Convert.ToInt64(freeSpaceShownNotificationTime).ConvertToSystemDateTimeFromUnixTimeStamp();
                        if ((DateTime.Now - lastFreeSpaceNotification).TotalDays >= 30)
                            DataAccess.SaveAppSettingValue(EAppSetting.FreeUpSpaceShownNotificationTime, DateTime.Now.ToUnixTimeStamp().ToString(), false);

                    }
                    else
                        DataAccess.SaveAppSettingValue(EAppSetting.FreeUpSpaceShownNotificationTime, DateTime.Now.ToUnixTimeStamp().ToString(), false);

                    Logger.Info("Processing Free backup space Notification started...");
                    // The notification is pushed by name with an empty payload.
                    NotificationManager.PushNotification(ENotificationName.FreeUpSpace.ToString(), string.Empty);
                }
                else
                    RemoveNotificationShown(queueId);
            }

        }

        /// <summary>
        /// Remove notification displayed, if free space available more than X GB
        /// </summary>
        /// <param name="queueId"></param>
        private void RemoveNotificationShown(long queueId)
        {
            // A queue ID of 0 or less means there is no queued free-space notification, so there
            // is nothing to withdraw.
            if (queueId > 0)
            {
                Logger.Debug("Freespace avaialble for backup. Removing any free space notification from WAC ");
                // The queue entry is first marked Played, then the displayed notification is
                // deleted by its ID.
                DataAccess.UpdateNotificatinQueueStatus(queueId, ENotificationStatus.Played, false ,true);
                NotificationManager.DeleteNotification(Convert.ToInt32(queueId));
            }
        }
    }
}
