/*
 * Runs and configures scheduled scans. RunAllScheduleScan first checks for a hardware failure or
 * an existing case. If either is found, it skips the scan, may close the UI, marks the scan
 * factory finished and clears the stored in-progress flag. Otherwise it sets the manual-case flag,
 * the static ApplicationConstant flags and the launch context, then hands built scan info to the
 * diagnostics manager. The remaining methods turn a request's message dictionary into ScheduleScan
 * records by a JSON round-trip, or read the stored record. Both kinds of method store or read the
 * record through DataAccess.
 */
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public class CommercialScheduleScanHandler : IScheduleScanHandler
    {
        /// <summary>
        /// Log entries from this handler are attributed to the RunAllScanHandler type.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(RunAllScanHandler), string.Empty);

        /// <summary>
        /// Set by the Unity container through property injection, so all three dependencies exist
        /// only when the handler is resolved from the container.
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        [Dependency]
        public IHandlerHelper HandlerHelper { get; set; }

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Initiate RunAll Schedule Scan 
        /// </summary>
        /// <param name="request">Request From DSS</param>
        public void RunAllScheduleScan(BaseModel request)
        {
            try
            {
                // Both checks run before either is tested, so the case check is made even when the
                // hardware check already forces a skip.
                bool isHardwareStatusFailed = HandlerHelper.CheckIsHardwareStatusFailed();
                bool isCaseExist = HandlerHelper.IsCaseExist();
                
                if (isHardwareStatusFailed || isCaseExist)
                {
                    if(isHardwareStatusFailed)
                        Logger.Info("Schedule scan skipped, reason: some H/W failure.");
                    else
                        Logger.Info("Schedule scan skipped, reason:case exist.");
                    
                    // A missing or unparsable IsMinimized preference leaves minimizeUIOnLaunch
                    // false, so the UI is not closed.
                    bool.TryParse(DataAccess.GetPreferenceValue(EPreference.IsMinimized), out bool minimizeUIOnLaunch);

                    // Close the UI if it's open and is told to close if minimized in configurationpreference
                    if (minimizeUIOnLaunch)
                        HandlerUtility.CloseUI(DiagnosticFlowType.ScheduleScan.ToString());

                    // Marks the factory run as completed although no factory was started on this
                    // path.
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.FactoryExecutionCompleted = true;
                    // Resets IsScheduleScanInProgress in the store before the early return.
                    UpdateScheduleScanStatus();
                    return;
                }

                // A null request or MessageHeader throws here, and the catch below handles it.
                Logger.Info($"Schedule scan All started for , MessageID:{request.MessageHeader.MessageID}, CommandID:{request.MessageHeader.Command}");

                // Only the presence of the IsManualCase key counts, so a message carrying
                // IsManualCase with a false value still sets the flag to true.
                bool checkIsManualCase = request.MessageHeader.Message != null && request.MessageHeader.Message.ContainsKey("IsManualCase");
                if (checkIsManualCase)
                {
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.IsScheduleScanTriggerFromManualCase = true;
                }
                else
                {
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.IsScheduleScanTriggerFromManualCase = false;
                }
                // Process-wide static flag, set only once the skip checks have passed.
                ApplicationConstant.IsScheduleScanTriggered = true;

                // The launch context comes from the IsMinimized preference. The status flags are
                // set before the scan info is built and the factory is started.
                LaunchContext launchContext = GetLaunchContext();
                SetScheduleScanStatus();
                DiagnosticScanInformation scheduleScanInfo = HandlerUtility.TriggerBuildScanInfo(request, DiagnosticFlowType.ScheduleScan);
                DiagnosticsScanManager.StartAndRunScanFactory(ScanFactoryType.ScheduleScan, launchContext, scheduleScanInfo);

                Logger.Info($"ExecuteSREFlow for :{StepType.ScheduleScanRunAll}");
            }
            catch (Exception exception)
            {
                Logger.Error("Error occured while running RunALL schedule scan." + exception.ToString());
                // Marks the run completed on failure too, as the skip path does.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.FactoryExecutionCompleted = true;
            }
        }

        /// <summary>
        /// Set the Schedule scan setting
        /// </summary>
        /// <param name="request">Request From DSS</param>
        public void SavePcDrSettingScheduleScan(BaseModel request)
        {
            ScheduleScan savePcDrSchedule = new ScheduleScan();
            // ScheduleEnabled is read without a presence check, unlike Schedule below, so a
            // request must carry it.
            savePcDrSchedule.IsAutoScanEnabled = Convert.ToBoolean(request.MessageHeader.Message[EInitMessage.ScheduleEnabled.ToString()]);
            if (request.MessageHeader.Message.ContainsKey(EInitMessage.Schedule.ToString()))
            {
                // Serializing and then deserializing turns whatever object the message holds for
                // Schedule into a typed PcDrScheduleScanInfo.
                var autoScanSeetings = JsonConvert.DeserializeObject<PcDrScheduleScanInfo>(JsonConvert.SerializeObject(request.MessageHeader.Message[EInitMessage.Schedule.ToString()]));
                if (autoScanSeetings != null)
                {
                    // ModifiedTime is set only when a schedule object was parsed.
                    savePcDrSchedule.ModifiedTime = DateTime.Now;
                    // Weekly wins over Monthly and Monthly over Quarterly. For example, a schedule
                    // with both Weekly and Monthly set is saved as Weekly with Weekly's day and
                    // time. If none of the three is set, the frequency fields keep their defaults.
                    if (autoScanSeetings.Weekly != null)
                    {
                        savePcDrSchedule.FrequencyType = EScanScheduled.Weekly;
                        savePcDrSchedule.FrequencyPeriod = (int)autoScanSeetings.Weekly.Day;
                        savePcDrSchedule.FrequencyTime = (int)autoScanSeetings.Weekly.Time;
                    }
                    else if (autoScanSeetings.Monthly != null)
                    {
                        savePcDrSchedule.FrequencyType = EScanScheduled.Monthly;
                        savePcDrSchedule.FrequencyPeriod = (int)autoScanSeetings.Monthly.Day;
                        savePcDrSchedule.FrequencyTime = (int)autoScanSeetings.Monthly.Time;
                    }
                    else if (autoScanSeetings.Quarterly != null)
                    {
                        savePcDrSchedule.FrequencyType = EScanScheduled.Quarterly;
                        savePcDrSchedule.FrequencyPeriod = (int)autoScanSeetings.Quarterly.Day;
                        savePcDrSchedule.FrequencyTime = (int)autoScanSeetings.Quarterly.Time;
                    }
                }
            }
            // The record is saved even when Schedule was absent, in which case only
            // IsAutoScanEnabled and the defaults are stored.
            DataAccess.SaveScheduleScanDetails(new List<ScheduleScan>{ savePcDrSchedule });
        }

        public object GetScheduleScanDetails(BaseModel request)
        {
            var scheduleScanDetails = new ScheduleScan();
            // de-serialize the object and get the model.
            if (request.MessageHeader.Message.ContainsKey(ESASettings.ScheduledScanSettings.ToString()))
                scheduleScanDetails = JsonConvert.DeserializeObject<ScheduleScan>(JsonConvert.SerializeObject(request.MessageHeader.Message[ESASettings.ScheduledScanSettings.ToString()]));
            // Without ScheduledScanSettings the result is disabled, Monthly, period 0 and time 0.
            // With it, the four fields are copied and ModifiedTime is left at its default.
            scheduleScanDetails = new ScheduleScan() 
            { 
                IsAutoScanEnabled = request.MessageHeader.Message.ContainsKey(ESASettings.ScheduledScanSettings.ToString()) ? Convert.ToBoolean(scheduleScanDetails.IsAutoScanEnabled) : false,
                FrequencyType = request.MessageHeader.Message.ContainsKey(ESASettings.ScheduledScanSettings.ToString()) ? scheduleScanDetails.FrequencyType : EScanScheduled.Monthly,
                FrequencyPeriod = request.MessageHeader.Message.ContainsKey(ESASettings.ScheduledScanSettings.ToString()) ? Convert.ToInt32(scheduleScanDetails.FrequencyPeriod) : 0,
                FrequencyTime = request.MessageHeader.Message.ContainsKey(ESASettings.ScheduledScanSettings.ToString()) ? Convert.ToInt32(scheduleScanDetails.FrequencyTime) : 0
            };
            return scheduleScanDetails;
        }

        public ScheduleScan GetScheduleScanSettings()
        {
            // Takes only the first stored record, and falls back to an empty ScheduleScan when
            // nothing is stored or null is returned. The caller gets a new copy of the record.
            ScheduleScan scheduleScansList = DataAccess.GetScheduledScanDetails()?.FirstOrDefault() ?? new ScheduleScan();
            return new ScheduleScan()
            {
                IsAutoScanEnabled = scheduleScansList.IsAutoScanEnabled,
                FrequencyType = scheduleScansList.FrequencyType,
                FrequencyPeriod = scheduleScansList.FrequencyPeriod,
                FrequencyTime = scheduleScansList.FrequencyTime,
                ModifiedTime = scheduleScansList.ModifiedTime
            };
        }

        /// <summary>
        /// Nothing is saved unless the request carries ScheduledScanSettings.
        /// </summary>
        public void UpdateScheduleScanSettings(BaseModel request)
        {
            var scheduleScanDetails = new ScheduleScan();
            // de-serialize the object and get the model.
            if (request.MessageHeader.Message.ContainsKey(ESASettings.ScheduledScanSettings.ToString()))
            {
                scheduleScanDetails = JsonConvert.DeserializeObject<ScheduleScan>(JsonConvert.SerializeObject(request.MessageHeader.Message[ESASettings.ScheduledScanSettings.ToString()]));
                // The rebuilt record keeps only the four schedule fields from the request and
                // stamps ModifiedTime with the current local time before saving.
                scheduleScanDetails = new ScheduleScan()
                {
                    IsAutoScanEnabled = request.MessageHeader.Message.ContainsKey(ESASettings.ScheduledScanSettings.ToString()) ? Convert.ToBoolean(scheduleScanDetails.IsAutoScanEnabled) : false,
                    FrequencyType = request.MessageHeader.Message.ContainsKey(ESASettings.ScheduledScanSettings.ToString()) ? scheduleScanDetails.FrequencyType : EScanScheduled.Monthly,
                    FrequencyPeriod = request.MessageHeader.Message.ContainsKey(ESASettings.ScheduledScanSettings.ToString()) ? Convert.ToInt32(scheduleScanDetails.FrequencyPeriod) : 0,
                    FrequencyTime = request.MessageHeader.Message.ContainsKey(ESASettings.ScheduledScanSettings.ToString()) ? Convert.ToInt32(scheduleScanDetails.FrequencyTime) : 0,
                    ModifiedTime = System.DateTime.Now
                };
                // Save the schedule scan details to database
                DataAccess.SaveScheduleScanDetails(new List<ScheduleScan>() { scheduleScanDetails });
            }
        }

        /// <summary>
        /// Checks if schedule scan setting allows to start schedule scan
        /// </summary>
        public virtual bool IsValidSchedulerPreference()
        {
            // All three preferences must be valid and the SCHEDULESCAN feature must be available;
            // any single false result returns false.
            bool isScheduleScanAvailable = DataAccess.IsSAFeatureAvailable(ESupportAssistFeatures.SCHEDULESCAN);

            return (HandlerUtility.IsValidPreferenceValue(EPreference.IsScheduledScanEnabled) &&
                  HandlerUtility.IsValidPreferenceValue(EPreference.IsOptimizationRequired) &&
                  HandlerUtility.IsValidPreferenceValue(EPreference.IsDiagnosisRequired)) && isScheduleScanAvailable;
        }

        internal virtual LaunchContext GetLaunchContext()
        {
            // Hidden mode is the context in which the helper's IsAutoScanEnabledOrNonScheduleScan
            // consults the stored auto-scan setting; in ScheduleScanOnroot it returns true.
            if (HandlerUtility.IsValidPreferenceValue(EPreference.IsMinimized))
            {
                return LaunchContext.ScheduleScanOnHiddenMode;
            }
            else
            {
                return LaunchContext.ScheduleScanOnroot;
            }
        }

        /// <summary>
        /// Sets all ScheduleScan Status
        /// This is to keep track if all the ScheduleScans have been executed
        /// </summary>
        internal virtual void SetScheduleScanStatus()
        {
            // All three static status flags are raised together before the factory starts.
            ApplicationConstant.DriverDownloadScheduleScanStatus = true;
            ApplicationConstant.HardwareScheduleScanStatus = true;
            ApplicationConstant.SoftwareOptScheduleScanStatus = true;
        }

        /// <summary>
        /// This will update the value of IsScheduleScanInProgress flag to false
        /// and forcing fetch of updated value when need to call AppSettingNamedPipe
        /// </summary>
        private void UpdateScheduleScanStatus()
        {
            //Check whether the schedule scan ia Active
            if (string.Equals(DataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.IsScheduleScanInProgress),
                    "TRUE", StringComparison.OrdinalIgnoreCase))
            {

                // The write happens only when the stored value equals TRUE ignoring case. It
                // stores bool's text form, "False".
                Logger.Info($"Updating value of {nameof(EAppExtensionSetting.IsScheduleScanInProgress)} flag to False");
                DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.IsScheduleScanInProgress, false.ToString());
            }
        }

    }
}
