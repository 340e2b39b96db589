using System;
using System.Linq;
using System.Management;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// The scheduled scans: the due checks of the schedules, the machine checks before a scan (laptop on
    /// power, UI not busy), the skip counts that push a skipped scan back, and the user's answer to the
    /// confirmation pop-up.
    /// </summary>
    public abstract class ScheduledWorkflowTaskBase : IScheduledWorkflowTask
    {
        /// <summary>
        /// The pop-up's answer that runs the scan (any other defers it).
        /// </summary>
        public const string Proceed = "1";

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ScheduledWorkflowTaskBase), string.Empty);

        // Win32_SystemEnclosure.ChassisTypes of portable machines.
        private static readonly ushort[] PortableChassisTypes = { 8, 9, 10, 11, 12, 14, 18, 21, 30, 31, 32 };

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        [Dependency]
        public ISupportAssistAlertProcessor SupportAssistAlertProcessor { get; set; }

        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        public abstract void ProcessScheduledTask();

        /// <summary>
        /// The user's answer to the scheduled-scan pop-up: "1" runs the scan now, anything else defers it.
        /// </summary>
        public void ScheduleScanProceedorDefer(string scanStatus)
        {
            ApplicationConstant.IsScheduleConfirmOpen = false;
            if (scanStatus == Proceed)
            {
                Logger.Info("Scheduled scan confirmed by the user");
                UpdateScheduleScanDetails();
                LaunchUI();
                return;
            }
            Logger.Info("Scheduled scan deferred by the user");
            UpdateDeferCountForDnDSRE();
            if (ApplicationConstant.HardwareScheduleScanStatus)
            {
                UpdateSkipCount();
            }
            TerminateSession();
            ResetScheduleScanFlags();
        }

        internal virtual void TerminateSession()
        {
        }

        internal virtual void UpdateDeferCountForDnDSRE()
        {
        }

        internal virtual void ResetScheduleScanFlags()
        {
        }

        /// <summary>
        /// Records the scan as run now (the schedule of a single-schedule edition restarts from here).
        /// </summary>
        internal virtual void UpdateScheduleScanDetails()
        {
            DataAccess.SaveAppSettingValue(EAppSetting.LastScheduledTimeStamp, DateTime.Now.ToUnixTimeStamp().ToString(), false);
            DataAccess.SaveAppSettingValue(EAppSetting.ScheduledScanSkipCount, "0", false);
        }

        /// <summary>
        /// Starts the scheduled scan: without a UI of its own, the edition runs it silently through the
        /// workflow engine (RunAllScan/ScheduleScan).
        /// </summary>
        internal virtual void LaunchUI()
        {
            WorkflowEngineManager.Execute(new BaseModel
            {
                MetaData = new MetaData { Source = ClientSource.Service, Target = ClientSource.Service, MessageType = MessageType.Request, Version = "1.0.0.0", SequenceNumber = 0, AckRequired = false },
                MessageHeader = new MessageHeader { MessageID = "RunAllScan", Command = "ScheduleScan" }
            });
        }

        /// <summary>
        /// True on a portable machine (laptop, notebook, tablet, ...: the system enclosure's chassis type).
        /// </summary>
        internal bool IsLaptop()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT ChassisTypes FROM Win32_SystemEnclosure"))
                {
                    foreach (ManagementBaseObject enclosure in searcher.Get())
                    {
                        if (enclosure["ChassisTypes"] is ushort[] chassisTypes && chassisTypes.Any(type => PortableChassisTypes.Contains(type)))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to read the chassis type: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// The scan may run on battery only with enough charge: on power (or above 30 % while charging)
        /// or with more than 45 minutes left; otherwise it is skipped for now.
        /// </summary>
        internal void CheckPowerAdapterConnection()
        {
            bool isReady = true;
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT BatteryStatus, EstimatedChargeRemaining, EstimatedRunTime FROM Win32_Battery"))
                {
                    foreach (ManagementBaseObject battery in searcher.Get())
                    {
                        ushort status = Convert.ToUInt16(battery["BatteryStatus"]);
                        ushort charge = Convert.ToUInt16(battery["EstimatedChargeRemaining"]);
                        uint runTime = Convert.ToUInt32(battery["EstimatedRunTime"]);
                        isReady = status == 2 ? charge > 30 : runTime > 45;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to read the battery: " + ex.Message);
                isReady = false;
            }
            if (isReady)
            {
                CheckScheduleScanReadiness();
            }
            else
            {
                Logger.Info("On battery with low charge: the scheduled scan is skipped");
                UpdateSkipCount();
            }
        }

        /// <summary>
        /// Starts the due scan unless the UI is open (then it is skipped for now).
        /// </summary>
        internal void CheckScheduleScanReadiness()
        {
            if (SupportAssistProcessor.CheckIfUIIsRunning())
            {
                Logger.Info("The UI is running: the scheduled scan is skipped");
                UpdateSkipCount();
                return;
            }
            UpdateScheduleScanDetails();
            LaunchUI();
        }

        internal DateTime GetLastScheduleScanTimeStamp()
        {
            string timeStamp = DataAccess.GetAppSettingValue(EAppSetting.LastScheduledTimeStamp);
            return long.TryParse(timeStamp, out long seconds) ? seconds.ConvertToSystemDateTimeFromUnixTimeStamp() : DateTime.MinValue;
        }

        internal int GetSkipCount()
        {
            return int.TryParse(DataAccess.GetAppSettingValue(EAppSetting.ScheduledScanSkipCount), out int count) ? count : 0;
        }

        /// <summary>
        /// Counts a skipped scan: each skip moves the next run one day later. A skipped hardware scan of the
        /// consumer schedules counts in its own counter (0 to 3, then back to 0).
        /// </summary>
        internal void UpdateSkipCount()
        {
            if (ApplicationConstant.HardwareScheduleScanStatus)
            {
                int.TryParse(DataAccess.GetAppSettingValue(EAppSetting.HardwareActivityScheduleDeferCount), out int deferCount);
                DataAccess.SaveAppSettingValue(EAppSetting.HardwareActivityScheduleDeferCount, (deferCount < 3 ? deferCount + 1 : 0).ToString(), false);
                return;
            }
            DataAccess.SaveAppSettingValue(EAppSetting.ScheduledScanSkipCount, (GetSkipCount() + 1).ToString(), false);
        }

        /// <summary>
        /// The single schedule (the first saved one) is due: its interval (days, weeks or months of
        /// FrequencyPeriod) has passed since the last run, one day later per skip, and the scheduled hour has
        /// come. A schedule that never ran is due.
        /// </summary>
        internal bool IsScheduleScanAllowedByFrequency(int skipCount)
        {
            ScheduleScan schedule = DataAccess.GetScheduledScanDetails()?.FirstOrDefault();
            if (schedule == null || schedule.FrequencyType == EScanScheduled.None)
            {
                return false;
            }
            DateTime lastRun = GetLastScheduleScanTimeStamp();
            if (lastRun == DateTime.MinValue)
            {
                return DateTime.Now.Hour >= schedule.FrequencyTime;
            }
            int period = Math.Max(1, schedule.FrequencyPeriod);
            DateTime due;
            switch (schedule.FrequencyType)
            {
                case EScanScheduled.Monthly:
                    due = lastRun.Date.AddMonths(period);
                    break;
                case EScanScheduled.Quarterly:
                    due = lastRun.Date.AddMonths(3 * period);
                    break;
                case EScanScheduled.Weekly:
                    due = lastRun.Date.AddDays(7 * period);
                    break;
                default:
                    due = lastRun.Date.AddDays(period);
                    break;
            }
            return DateTime.Now >= due.AddDays(skipCount).AddHours(schedule.FrequencyTime);
        }

        /// <summary>
        /// A schedule of every periodDays days (counted from the installation day) is due today at or
        /// after the hour.
        /// </summary>
        internal bool CheckWeeklySchedule(int periodDays, int hour)
        {
            if (periodDays <= 0)
            {
                return false;
            }
            int days = (int)(DateTime.Now.Date - DataAccess.GetInstallationDate().Date).TotalDays;
            return days > 0 && days % periodDays == 0 && DateTime.Now.Hour >= hour;
        }

        /// <summary>
        /// A schedule of every periodMonths months is due on the installation's day of the month (moved
        /// deferDays later, within the month) at or after the hour.
        /// </summary>
        internal bool CheckMonthlySchedule(int periodMonths, int deferDays, int hour)
        {
            if (periodMonths <= 0)
            {
                return false;
            }
            DateTime installed = DataAccess.GetInstallationDate().Date;
            DateTime today = DateTime.Now.Date;
            int months = (today.Year - installed.Year) * 12 + today.Month - installed.Month;
            int dueDay = Math.Min(installed.Day + deferDays, DateTime.DaysInMonth(today.Year, today.Month));
            return months > 0 && months % periodMonths == 0 && today.Day == dueDay && DateTime.Now.Hour >= hour;
        }
    }
}
