/*
 * Consumer versions of the daily workflow steps declared by DailyWorkflowTaskBase. Most steps hand
 * off to shared helpers such as AnonymousRegistration, SupportAssistProcessor, ProcessHeartBeat
 * and AutoUpdate. The heartbeat step keeps its own schedule as a Unix timestamp in app settings
 * through DataAccess, and the warranty step keeps a retry counter there. Registration and
 * heartbeat catch and log their exceptions; the warranty, cab download and case query steps do
 * not. Site configuration sync and expired notification updates do nothing for consumer.
 */
namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    using System;
    using System.Linq;
    using Torritix.Services.SupportAssist.CommonUtilities;
    using DomainModel;
    using DriverManager;
    using SupportAssist.DataAccessLayer;
    using SupportAssist.Persistence.Helpers;
    using SupportAssist.UtilityFiles;
    using SupportAssist.Logger;
    using System.Threading.Tasks;

    /// <summary>
    /// Daily Workflow Task class that updates and schedule scan fields based on configuration and conditions
    /// </summary>
    public class ConsumerDailyWorkflowTask : DailyWorkflowTaskBase
    {
        /// <summary>
        /// Performs anonymous registration.
        /// </summary>
        internal override void DoAnonymousRegistration()
        {
            try
            {
                // Only success is logged; a false result passes silently.
                if (AnonymousRegistration.DoAnonymousRegistration(true, false))
                {
                    Logger.Info("Anonymous User Registered Successfully");
                }
            }
            catch (Exception exception)
            {
                // Only the exception message is logged, and the exception is not rethrown.
                Logger.Error($"An error has been encountered while doing anonymous registration: {exception.Message}");
            }
        }

        /// <summary>
        /// Update Warranty and push migration to ClickFeed
        /// </summary>
        internal override void RetryWarrantyCall()
        {
            if (SupportAssistProcessor.RetryWarrantyCall(EWarrantyCallSource.DailyWorkFlow))
            {
                Logger.Info("Update warranty and Auto launch Migration home page in Daily workflow");
                // A missing or empty setting counts as 0. For example, a stored "2" becomes 3, and
                // "3" is saved back before the warranty update runs.
                var retryCount = Convert.ToInt32(string.IsNullOrEmpty(DataAccess.GetAppSettingValue(EAppSetting.WarrantyRetryCount)) ? "0" : DataAccess.GetAppSettingValue(EAppSetting.WarrantyRetryCount));
                // The counter is saved before UpdateWarranty, so an attempt is counted even if the
                // update then throws.
                DataAccess.SaveAppSettingValue(EAppSetting.WarrantyRetryCount, (++retryCount).ToString());
                SupportAssistProcessor.UpdateWarranty();
                SupportAssistProcessor.AutoLaunchMigrationHomePage();
            }
        }

        /// <summary>
        /// Process HB if it is pending for two weeks.
        /// </summary>
        internal override void ProcessHBInTwoWeeks()
        {
            try
            {
                Logger.Info("Checking for Process HB in two weeks");
                // The setting holds the Unix timestamp, as a string, of the next time the
                // heartbeat is due.
                string processHBDate = DataAccess.GetAppSettingValue(EAppSetting.ProcessHBDate);
                if (string.IsNullOrEmpty(processHBDate))
                {
                    // On the first run no heartbeat is sent. The first one is set 7 days out, and
                    // later ones follow the 14-day cadence.
                    DataAccess.SaveAppSettingValue(EAppSetting.ProcessHBDate, (DateTime.Now.AddDays(7).ToUnixTimeStamp()).ToString());
                }
                else if (DateTime.Now >= Convert.ToInt64(processHBDate).ConvertToSystemDateTimeFromUnixTimeStamp())
                {
                    // When offline the due date is not moved, so the heartbeat is tried again on
                    // each later run until a network is available.
                    if (Communication.IsNetworkConnectionAvailable())
                    {
                        ProcessHeartBeat.ProcessHB(uploadSetting);
                        // The next due date is measured from now and not from the old due date, so
                        // late runs shift the whole schedule.
                        DataAccess.SaveAppSettingValue(EAppSetting.ProcessHBDate, (DateTime.Now.AddDays(14).ToUnixTimeStamp()).ToString());
                    }
                    else
                    {
                        Logger.Info("Network connection not available HeartBeat will not call");
                    }
                }

            }
            catch (Exception exception)
            {
                Logger.Error($"Error occurred while processing ProcessHBInTwoWeeks with error message: {exception.Message}");
            }
        }

        /// <summary>
        /// Download Cab file from SDP server
        /// </summary>
        internal override void DownloadCabFile()
        {
            // Exceptions from the download are not caught here.
            AutoUpdate.DownloadExtractDriverModelCabFile();
        }

        /// <summary>
        /// Check for the open cases
        /// </summary>
        internal override void ExecuteCaseQuery()
        {
            if (SupportAssistProcessor.CheckForOpenCases())
            {
                SupportAssistProcessor.CreateCaseandPushNotifications();
            }
            else
            {
                Logger.Debug("No Open Cases to push the notification");
            }
        }

        /// <summary>
        /// Sync Site configuration from SDP
        /// </summary>
        internal override void SyncSiteConfiguration()
        {
        }

        /// <summary>
        /// Update Expired notification status as expired date is ahead
        /// </summary>
        internal override void UpdateExpiredNotification()
        {
        }
    }
}
