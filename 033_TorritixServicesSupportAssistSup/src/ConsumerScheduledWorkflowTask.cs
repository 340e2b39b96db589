/*
 * Chooses which of three scheduled scans (driver download, hardware, software optimization) are
 * due, then either starts one silent scan or records that they were deferred.
 * IsScheduledForProcess reads the schedules and defer counts through DataAccess and sets static
 * flags on ApplicationConstant. ProcessScheduledTask and the other methods read those flags, which
 * are shared state, and that state persists between calls until it is cleared. When the
 * prerequisites pass, defer counts are zeroed, the run time is stored and a "ScheduleScan" request
 * goes to WorkflowEngineManager. When they fail, the skip or defer counts go up and the flags are
 * cleared. Defer counts push later due dates out, which ties each deferral to the next schedule
 * check.
 */
namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    using System.Collections.Generic;
    using DomainModel;
    using Notification;
    using Persistence.Helpers;
    using UtilityFiles;
    using System;
    using System.Management;
    using System.Linq;
    using CommonUtilities;
    using Logger;

    /// <summary>
    /// Schedule Scan Workflow Task
    /// </summary>
    public class ConsumerScheduledWorkflowTask : ScheduledWorkflowTaskBase
    {
        /// <summary>
        /// The logger is keyed to ScheduledWorkflowTaskBase, so entries are logged under the base
        /// class name.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ScheduledWorkflowTaskBase));

        /// <summary>
        /// Process schedule scan task
        /// </summary>
        public override void ProcessScheduledTask()
        {
            try
            {
                Logger.Info("BEGIN - Schedule Scan Workflow Task");
                // This call only ever sets flags to true. Flags left set by an earlier call, and
                // not cleared since, stay in effect.
                IsScheduledForProcess();
                if (ApplicationConstant.DriverDownloadScheduleScanStatus ||
                        ApplicationConstant.SoftwareOptScheduleScanStatus ||
                        ApplicationConstant.HardwareScheduleScanStatus)
                {
                    // The check may itself drop the hardware scan, bump its skip count and clear
                    // its flag. It still returns true when a driver or software flag remains.
                    if (CheckSilentScheduleScanPreRequisite())
                    {
                        // The run time must be stored first. It zeroes the defer counts and makes
                        // the due-today check in IsScheduledForProcess skip these scans on any
                        // later call the same day.
                        UpdateScheduleScanLastRun();
                        TriggerSilentScheduleScan();
                        // Returning here leaves the flags set for the triggered scan.
                        return;
                    }
                }

                // The hardware flag is still set here only if the check returned early because the
                // UI was running or the system was busy. If the hardware-specific checks failed,
                // the flag was already cleared, so the skip count is never raised twice.
                if (ApplicationConstant.HardwareScheduleScanStatus)
                {
                    Logger.Info("Hardware scan pre-requisite failed. Updating skip count for hardware scan");
                    UpdateSkipCount();
                    ApplicationConstant.HardwareScheduleScanStatus = false;
                }
                if (ApplicationConstant.DriverDownloadScheduleScanStatus || ApplicationConstant.SoftwareOptScheduleScanStatus)
                {
                    Logger.Info("Software scan pre-requisite failed. Updting skip count for DnD and Software Optimization");
                    // This must run before the flags are cleared, because
                    // UpdateDeferCountForDnDSRE decides which counter to bump by reading them.
                    UpdateDeferCountForDnDSRE();
                    ApplicationConstant.DriverDownloadScheduleScanStatus = false;
                    ApplicationConstant.SoftwareOptScheduleScanStatus = false;
                }
            }
            catch (Exception exception)
            {
                // On an exception the flags stay as they were when it was thrown.
                Logger.Error("Error occurred while processeing scheduled task " + exception.Message);
            }
        }

        /// <summary>
        /// Terminate User session
        /// </summary>
        internal override void TerminateSession()
        {
        }

        /// <summary>
        /// Update Skip count for Driver download and software optimization
        /// </summary>
        internal override void UpdateDeferCountForDnDSRE()
        {
            // The counter cycles 0, 1, 2, 3, 0. A stored "3" is saved as "0" instead of growing,
            // so a scan is deferred at most three periods in a row before its schedule returns to
            // normal.
            if (ApplicationConstant.DriverDownloadScheduleScanStatus)
            {
                string defercount = DataAccess.GetAppSettingValue(EAppSetting.DriverDnDDeferCount);
                var skipCount = string.IsNullOrEmpty(defercount) ? 0 : Convert.ToInt32(defercount);
                if (skipCount < 3)
                {
                    skipCount++;
                }
                else
                {
                    skipCount = 0;
                }

                DataAccess.SaveAppSettingValue(EAppSetting.DriverDnDDeferCount, skipCount.ToString());
            }

            // The software optimization count follows the same 0 to 3 cycle on its own setting.
            if (ApplicationConstant.SoftwareOptScheduleScanStatus)
            {
                string defercount = DataAccess.GetAppSettingValue(EAppSetting.SoftwareOptDeferCount);
                var skipCount = string.IsNullOrEmpty(defercount) ? 0 : Convert.ToInt32(defercount);
                if (skipCount < 3)
                {
                    skipCount++;
                }
                else
                {
                    skipCount = 0;
                }

                DataAccess.SaveAppSettingValue(EAppSetting.SoftwareOptDeferCount, skipCount.ToString());
            }
        }

        /// <summary>
        /// Reset Schedule scan flags
        /// </summary>
        internal override void ResetScheduleScanFlags()
        {
            // Clears all three shared flags that IsScheduledForProcess sets and that the other
            // methods read.
            ApplicationConstant.DriverDownloadScheduleScanStatus = false;
            ApplicationConstant.HardwareScheduleScanStatus = false;
            ApplicationConstant.SoftwareOptScheduleScanStatus = false;
        }

        /// <summary>
        /// Update Schedule scan details
        /// </summary>
        internal override void UpdateScheduleScanDetails()
        {
            UpdateScheduleScanLastRun();
        }

        /// <summary>
        /// Launch Schedule Scan UI
        /// </summary>
        internal override void LaunchUI()
        {
            // With no hardware scan flagged the UI opens in recommendation mode. Otherwise Mode is
            // left unset.
            CommandLineArgs cmdArgs = new CommandLineArgs();
            cmdArgs.Action = ApplicationConstant.LaunchAction.ANALYZE.ToString();
            if (!ApplicationConstant.HardwareScheduleScanStatus)
            {
                cmdArgs.Mode = ApplicationConstant.LaunchMode.RECOMMENDATION.ToString();
            }
            string sessionId = DataAccess.GetAppSettingValue(EAppSetting.SessionGUID);
            // A session GUID stored earlier (for example by LaunchScheduleScanConfirmation) is
            // reused. A new one is generated only when none exists, and it is not saved here.
            cmdArgs.SessionId = string.IsNullOrEmpty(sessionId) ? CreateGuid.GenerateSessionId(CreateGuid.SessionIdKey.AlertSession) : sessionId;
            SupportAssistProcessor.FormArgumentsAndLaunchUI(cmdArgs);
        }

        /// <summary>
        /// Check silent schedule Scan pre-requisite
        /// </summary>
        /// <returns>True if pre-requisite met and false otherwise</returns>
        private bool CheckSilentScheduleScanPreRequisite()
        {
            Logger.Info("Checking silent schedule scan pre-requisite");
            bool isSilentScanPrerequisiteAvailable = true;
            // The UI-running and busy-system checks return false at once, without touching the
            // hardware flag or any skip count. ProcessScheduledTask then does that bookkeeping.
            if (SupportAssistProcessor.CheckIfUIIsRunning())
            {
                Logger.Info("Not proceeding for Driver and Software schedule Scan as UI is running.");
                // The assignment has no effect beyond the returned value.
                return isSilentScanPrerequisiteAvailable = false;
            }
            else if (!NotificationUtility.IsSystemAcceptsNotifications())
            {
                Logger.Info("Not proceeding for Driver and Software schedule scan as system is busy");
                return isSilentScanPrerequisiteAvailable = false;
            }
            if (ApplicationConstant.HardwareScheduleScanStatus)
            {
                // A pending valid alert blocks only the hardware scan. The power check applies
                // only when IsLaptop is true, so desktops skip it.
                if (DataAccess.IsValidAlertToProcess())
                {
                    Logger.Info("Hardware failure with recommendation available. So not running hardware scan");
                    isSilentScanPrerequisiteAvailable = false;
                }
                else if (IsLaptop() && !CheckPowerAdapterConnection())
                {
                    Logger.Info("Power adapter check failed. So not running harware scan");
                    isSilentScanPrerequisiteAvailable = false;
                }
                // Once hardware is dropped, the result is recomputed from the other two flags. For
                // example, if hardware and driver are due and the adapter check fails, the method
                // returns true and only the driver scan proceeds.
                if (!isSilentScanPrerequisiteAvailable)
                {
                    UpdateSkipCount();
                    ApplicationConstant.HardwareScheduleScanStatus = false;
                    isSilentScanPrerequisiteAvailable = ApplicationConstant.DriverDownloadScheduleScanStatus || ApplicationConstant.SoftwareOptScheduleScanStatus;
                }
            }
            return isSilentScanPrerequisiteAvailable;
        }

        /// <summary>
        /// Despite its name this returns nothing; it only sets flags. A null IsScheduledScanEnabled
        /// setting converts to false and disables all scheduling.
        /// </summary>
        private void IsScheduledForProcess()
        {
            var deferCountKey = 0;
            if (Convert.ToBoolean(DataAccess.GetAppSettingValue(EAppSetting.IsScheduledScanEnabled)))
            {
                var scheduleScans = DataAccess.GetScheduledScanDetails();
                var driverDefer = DataAccess.GetAppSettingValue(EAppSetting.DriverDnDDeferCount);
                var hardwareDeferCount = DataAccess.GetAppSettingValue(EAppSetting.HardwareActivityScheduleDeferCount);
                var softwareOptDefer = DataAccess.GetAppSettingValue(EAppSetting.SoftwareOptDeferCount);
                foreach (var item in scheduleScans)
                {
                    var scanDateTime = DataAccess.GetScheduleScanRunTime(item.ScanName.ToString());
                    // Only day and month are compared, so a stored run time on the same calendar
                    // date counts as already run today.
                    if (scanDateTime.Day == DateTime.Now.Day && scanDateTime.Month == DateTime.Now.Month)
                    {
                        continue;
                    }
                    if (item.ScanName == EScheduleScanName.DriverDownloadScheduleScan)
                    {
                        // deferCountKey is declared outside the loop. A scan name that matches
                        // none of the three branches reuses the previous item's value, or 0 for
                        // the first item.
                        deferCountKey = string.IsNullOrEmpty(driverDefer) ? 0 : Convert.ToInt32(driverDefer);
                    }
                    else if (item.ScanName == EScheduleScanName.HardwareInformationScheduleScan)
                    {
                        deferCountKey = string.IsNullOrEmpty(hardwareDeferCount) ? 0 : Convert.ToInt32(hardwareDeferCount);
                    }
                    else if (item.ScanName == EScheduleScanName.SoftwareOptimizationScheduleScan)
                    {
                        
                        deferCountKey = string.IsNullOrEmpty(softwareOptDefer) ? 0 : Convert.ToInt32(softwareOptDefer);
                    }

                    if (item.FrequencyType == EScanScheduled.Weekly)
                    {
                        // For weekly scans the defer count lengthens the period. For example,
                        // FrequencyPeriod 2 with a defer count of 1 is checked as 3.
                        if (CheckWeeklySchedule(item.FrequencyPeriod + deferCountKey, Convert.ToInt32(item.FrequencyTime)))
                        {
                            SetScheduleScans(item.ScanName);
                        }
                    }
                    else /// Monthly
                    {
                        // Monthly scans pass the defer count separately, leaving its use to
                        // CheckMonthlySchedule.
                        if (CheckMonthlySchedule(item.FrequencyPeriod, deferCountKey, Convert.ToInt32(item.FrequencyTime)))
                        {
                            SetScheduleScans(item.ScanName);
                        }
                    }
                }
            }
        }

        private void LaunchScheduleScanConfirmation()
        {
            Logger.Info("Launching Confirmation popup for schedule scan");
            // The confirm-open flag is set before the UI launches. The new session GUID is saved
            // so that LaunchUI picks up the same session.
            ApplicationConstant.IsScheduleConfirmOpen = true;
            CommandLineArgs cmdArgs = new CommandLineArgs();
            cmdArgs.Mode = ApplicationConstant.LaunchMode.CustomNotification.ToString();
            cmdArgs.Action = ApplicationConstant.LaunchAction.ACTION.ToString();
            cmdArgs.SessionId = CreateGuid.GenerateSessionId(CreateGuid.SessionIdKey.AlertSession);
            DataAccess.SaveAppSettingValue(EAppSetting.SessionGUID, cmdArgs.SessionId);
            SupportAssistProcessor.LaunchUI(cmdArgs);
        }

        /// <summary>
        /// Any other scan name sets no flag.
        /// </summary>
        private void SetScheduleScans(EScheduleScanName eScheduleScanName)
        {
            if (eScheduleScanName == EScheduleScanName.DriverDownloadScheduleScan)
            {
                ApplicationConstant.DriverDownloadScheduleScanStatus = true;
            }
            else if (eScheduleScanName == EScheduleScanName.HardwareInformationScheduleScan)
            {
                ApplicationConstant.HardwareScheduleScanStatus = true;
            }
            else if (eScheduleScanName == EScheduleScanName.SoftwareOptimizationScheduleScan)
            {
                ApplicationConstant.SoftwareOptScheduleScanStatus = true;
            }
        }

        /// <summary>
        /// Check power adpater connection. This is used to run hardware schedule scan
        /// </summary>
        /// <returns>True if Power adapter connected and vice versa</returns>
        private bool CheckPowerAdapterConnection()
        {
            // The result stays false if the WMI query throws, so an error counts as a failed power
            // check and skips the hardware scan.
            bool checkResult = false;
            ushort batteryStatus = 0;
            ushort estimatedChargeRemaining = 0;
            UInt32 estimatedRunTime = 0;
            bool hasBattery = false;
            try
            {
                string query = "select * from Win32_Battery";
                // Reads battery data through the WMI Win32_Battery class.
                var searcher = new ManagementObjectSearcher(query);
                // With several batteries, only the last one read is kept. With none (a desktop), the
                // machine runs on AC power and the check passes.
                foreach (ManagementObject WmiObject in searcher.Get())
                {
                    hasBattery = true;
                    // Direct casts throw if a property is null or of another type, and the catch
                    // then leaves the result false.
                    batteryStatus = (ushort)WmiObject["BatteryStatus"];
                    estimatedChargeRemaining = (ushort)WmiObject["EstimatedChargeRemaining"];
                    estimatedRunTime = (UInt32)WmiObject["EstimatedRunTime"];
                }
                Logger.Info($"RemainingBatteryCharge value is {estimatedChargeRemaining}, EstimatedRunTime value is {estimatedRunTime}");
                // && binds tighter than ||. Status 2 needs more than 30 percent charge; any other
                // status needs a run time over 45 minutes.
                if (!hasBattery || batteryStatus == 2 && estimatedChargeRemaining > 30 || batteryStatus != 2 && estimatedRunTime > 45)
                {
                    Logger.Info("AC adapter is connected or Battery could run more than 45 mins.");
                    // For example, status 2 with 25 percent charge fails, while status 1 with a
                    // 60-minute run time passes.
                    checkResult = true;
                }
                else
                {
                    Logger.Info($"AC adapter is not connected or Low Battery and adapter check value is {batteryStatus}, so updating the skip count");
                    checkResult = false;
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Error occurred while fetching data from Win32_Battery wmi class " + exception.Message);
            }


            return checkResult;
        }

        /// <summary>
        /// Update last schedule scan run time
        /// </summary>
        private void UpdateScheduleScanLastRun()
        {
            // Collects the names of flagged scans and resets each one's defer count to "0", so the
            // next schedule check uses the plain period.
            List<string> lstScanResult = new List<string>();
            if (ApplicationConstant.HardwareScheduleScanStatus)
            {
                DataAccess.SaveAppSettingValue(EAppSetting.HardwareActivityScheduleDeferCount, "0");
                lstScanResult.Add(EScheduleScanName.HardwareInformationScheduleScan.ToString());
            }
            if (ApplicationConstant.DriverDownloadScheduleScanStatus)
            {
                DataAccess.SaveAppSettingValue(EAppSetting.DriverDnDDeferCount, "0");
                lstScanResult.Add(EScheduleScanName.DriverDownloadScheduleScan.ToString());
            }
            if (ApplicationConstant.SoftwareOptScheduleScanStatus)
            {
                DataAccess.SaveAppSettingValue(EAppSetting.SoftwareOptDeferCount, "0");
                lstScanResult.Add(EScheduleScanName.SoftwareOptimizationScheduleScan.ToString());
            }

            // The run time is saved only when at least one scan flag was set.
            if (lstScanResult.Count > 0)
            {
                DataAccess.SaveScheduleScanRunTime(lstScanResult);
            }
        }

        /// <summary>
        /// Trigger Silent Schedule Scan
        /// </summary>
        private void TriggerSilentScheduleScan()
        {
            // The message names no particular scan. Which scans were chosen is held only in the
            // static ApplicationConstant flags.
            BaseModel baseModel = new BaseModel();
            baseModel.MetaData = new MetaData { Source = ClientSource.Service, Target = ClientSource.Service, MessageType = MessageType.Request, Version = "1.0.0.0", SequenceNumber = 0, AckRequired = false };
            baseModel.MessageHeader = new MessageHeader { MessageID = "RunAllScan", Command = "ScheduleScan" };
            WorkflowEngineManager.Execute(baseModel);
        }
    }
}
