/*
 * Serves schedule-scan requests: it starts a combined driver, software and hardware scan through
 * the diagnostics manager, and it reads, converts and stores schedule settings through the data
 * access layer. A run-all request is acknowledged when the sender asks for it, raises the global
 * schedule-scan flag and hands a built scan-information object to the scan factory. When that path
 * exits early or throws, it sets the diagnostics manager's factory-completion flag to true.
 * Settings arrive as a list under the scheduled-scan-settings key of the request message and are
 * stored per scan name; GetScheduleScanSettings folds the stored rows back into one object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.DomainModel;
using Newtonsoft.Json;
using static Torritix.Services.SupportAssist.UtilityFiles.ApplicationConstant;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// This class is used to handle scheduler scan request received from UI
    /// </summary>
    public class ConsumerScheduleScanHandler : IScheduleScanHandler
    {
        #region Private Members
        /// <summary>
        /// Static logger shared by every instance.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ConsumerScheduleScanHandler), "");

        #endregion
        #region Dependency Injection
        /// <summary>
        /// Instance of DiagnosticsScanManager will auto injected by unity
        /// </summary>        
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        /// <summary>
        /// WorkflowEngine injected by unity container
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Injected by Unity; holds the schedule rows and the auto-scan app setting read and
        /// written below.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }
        #endregion

        /// <summary>
        /// This method is used to run schedule scan on all group (driver,software and hardware)
        /// </summary>
        /// <param name="request"></param>
        public void RunAllScheduleScan(BaseModel request)
        {
            try
            {
                // A request without metadata or header is dropped, but the factory is still marked
                // complete; a null request throws into the catch, which does the same.
                if (request.MetaData == null || request.MessageHeader == null)
                {
                    DiagnosticsScanManager.ScanningInfo.BaseInfo.FactoryExecutionCompleted = true;
                    return;
                }
                // The acknowledgement goes out before the scan starts, and only when the sender
                // asked for one.
                if (request.MetaData.AckRequired)
                {
                    WorkflowEngineManager.SendAcknowledgementAsync(request);
                }
                // Process-wide flag, set before the scan information is built and the factory
                // started.
                ApplicationConstant.IsScheduleScanTriggered = true;
                DiagnosticScanInformation diagnosticScanInfo = HandlerUtility.TriggerBuildScanInfo(request, DiagnosticFlowType.ScheduleScan);
                // Runs through the schedule-scan factory type under the diagnostic manager launch
                // context.
                DiagnosticsScanManager.StartAndRunScanFactory(ScanFactoryType.ScheduleScan, LaunchContext.DiagnosticManager, diagnosticScanInfo);
                Logger.Info(string.Format("ExecuteSREFlow for :{0}", StepType.ScheduleScanRunAll));                
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while running RunALL schedule scan." + ex?.ToString());
                // Marks the factory complete so a failed start still reads as finished.
                DiagnosticsScanManager.ScanningInfo.BaseInfo.FactoryExecutionCompleted = true;
            }
        }

        /// <summary>
        /// Save schedule settings from PC-DR UI to db
        /// </summary>
        /// <param name="request"></param>
        public void SavePcDrSettingScheduleScan(BaseModel request)
        {
            List<ScheduleScan> scheduledScanSettingsExtended = DataAccess.GetScheduledScanDetails();
            bool isSAPCDROptimizeEntitlementAvailable = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.SAPCDROptimizeEntitlement);
            // Conversion runs only when exactly one stored row exists; zero or several rows leave
            // the settings untouched.
            if (scheduledScanSettingsExtended != null && scheduledScanSettingsExtended.Count == 1)
            {
                // Auto scan is switched on as part of the conversion and stored unencrypted.
                DataAccess.SaveAppSettingValue(EAppSetting.IsAutoScanEnabled, "TRUE", false);
                List<ScheduleScan> scheduleScanDetails = SupportAssistCommonUtility.GenerateScheduleScanDetails(scheduledScanSettingsExtended[0], isSAPCDROptimizeEntitlementAvailable);
                // Existing rows are deleted before the expanded list is saved, so the single
                // source row is replaced rather than kept alongside the new rows.
                DataAccess.DeleteExixtingScheduleScanDetailsForUpgrade();
                DataAccess.SaveScheduleScanDetails(scheduleScanDetails);
            }
        }

        /// <summary>
        /// This function is used to verify the scheduler settings
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetScheduleScanDetails(BaseModel request)
        {
            // Serializing and deserializing the message value turns whatever object the message
            // holds into typed entries; a missing key gives an empty list.
            List<ScheduleScan> scheduledScanSettings = request.MessageHeader.Message.ContainsKey(ESASettings.ScheduledScanSettings.ToString())
                ? JsonConvert.DeserializeObject<List<ScheduleScan>>(JsonConvert.SerializeObject(request.MessageHeader.Message[ESASettings.ScheduledScanSettings.ToString()]))
                : new List<ScheduleScan>();
            scheduledScanSettings.ForEach(scheduleScanSetting =>
            {
                ScheduleScan scheduleScanData = new ScheduleScan
                {
                    FrequencyType = request.MessageHeader.Message.ContainsKey(ESASettings.ScheduledScanSettings.ToString()) ? scheduleScanSetting.FrequencyType : EScanScheduled.DAYS,
                    FrequencyPeriod = request.MessageHeader.Message.ContainsKey(ESASettings.ScheduledScanSettings.ToString()) ? Convert.ToInt32(scheduleScanSetting.FrequencyPeriod) : 0,
                    FrequencyTime = request.MessageHeader.Message.ContainsKey(ESASettings.ScheduledScanSettings.ToString()) ? Convert.ToInt32(scheduleScanSetting.FrequencyTime) : 0,
                    ScanName = request.MessageHeader.Message.ContainsKey(ESASettings.ScheduledScanSettings.ToString()) ? scheduleScanSetting.ScanName : EScheduleScanName.DriverMode
                };
            });

            return scheduledScanSettings;
        }

        /// <summary>
        /// This function is used to get the scehdule settings of the scan handler
        /// </summary>
        /// <returns></returns>
        public ScheduleScan GetScheduleScanSettings()
        {
            // A null result from data access is treated as no rows.
            List<ScheduleScan> scheduleScanDetails = DataAccess.GetScheduledScanDetails() ?? new List<ScheduleScan>();
            ScheduleScan allSchedule = null;
            // With no stored rows the method returns null, not an object of defaults.
            if (scheduleScanDetails.Count > 0)
            {
                // A missing scan type falls back to a new ScheduleScan, so its fields carry that
                // type's defaults.
                var driverScheduleScan = scheduleScanDetails.Find(x => x.ScanName == EScheduleScanName.DriverMode) ?? new ScheduleScan();
                var systemOptimizationScheduleScan = scheduleScanDetails.Find(x => x.ScanName == EScheduleScanName.SystemPerformance) ?? new ScheduleScan();
                var hardwareScheduleScan = scheduleScanDetails.Find(x => x.ScanName == EScheduleScanName.HardwareMode) ?? new ScheduleScan();
                // FrequencyTime comes from the driver row alone; the other two scans give period
                // and type only. Convert.ToBoolean turns TRUE into true and a null setting into
                // false, and throws on other text.
                allSchedule = new ScheduleScan()
                {
                    IsAutoScanEnabled = Convert.ToBoolean(DataAccess.GetAppSettingValue(EAppSetting.IsAutoScanEnabled)),
                    FrequencyTime = driverScheduleScan.FrequencyTime,
                    DriverFrequencyPeriod = driverScheduleScan.FrequencyPeriod,
                    DriverFrequencyType = driverScheduleScan.FrequencyType,
                    SystemOptimizationFrequencyPeriod = systemOptimizationScheduleScan.FrequencyPeriod,
                    SystemOptimizationFrequencyType = systemOptimizationScheduleScan.FrequencyType,
                    HardwareFrequencyPeriod = hardwareScheduleScan.FrequencyPeriod,
                    HardwareFrequencyType = hardwareScheduleScan.FrequencyType
                };
            }
            return allSchedule;
        }

        /// <summary>
        /// This function is used to update the schedule scan settings
        /// </summary>
        /// <param name="request"></param>
        public void UpdateScheduleScanSettings(BaseModel request)
        {
            List<ScheduleScan> scheduleScan = new List<ScheduleScan>();
            if (request.MessageHeader.Message.ContainsKey(ESASettings.ScheduledScanSettings.ToString()))
            {
                // Entries are saved as sent, and the auto-scan flag is taken from the first entry
                // only, so the list must hold at least one entry; a missing key leaves the
                // settings unchanged.
                scheduleScan = JsonConvert.DeserializeObject<List<ScheduleScan>>(JsonConvert.SerializeObject(request.MessageHeader.Message[ESASettings.ScheduledScanSettings.ToString()]));
                DataAccess.SaveScheduleScanDetails(scheduleScan);
                DataAccess.SaveAppSettingValue(EAppSetting.IsAutoScanEnabled, scheduleScan[0].IsAutoScanEnabled.ToString(), false);
            }
        }

        /// <summary>
        /// Accepts every preference; no check is made here.
        /// </summary>
        public bool IsValidSchedulerPreference()
        {
            return true;
        }
    }
}
