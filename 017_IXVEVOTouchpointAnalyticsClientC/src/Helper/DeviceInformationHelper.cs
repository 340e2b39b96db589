/*
 * Decides whether a data provider may collect right now, after the machine has started or resumed
 * from sleep. A static constructor loads the "dataCollector" configuration section once.
 * CanCollectDataOnRestartOrResume first lets through providers the configuration does not gate,
 * then compares device uptime and the last resume time against the configured elapsed time. An
 * exception in either check is logged and treated as permission to collect.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Model;
using log4net;
using Newtonsoft.Json;
using System;
using System.Linq;
using Microsoft.Win32;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    public sealed class DeviceInformationHelper
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(DeviceInformationHelper));
        private static readonly TaConfigurationFile _taConfiguration = null;
        private static readonly string _classType = null;
        private static readonly DataCollectorConfiguration _dataCollectorConfig = null;

        static DeviceInformationHelper()
        {
            _classType = typeof(DeviceInformationHelper).Name;
            _taConfiguration = TaConfigurationFile.Instance;
            // If the section is absent, an empty string is deserialized, which yields null, so a
            // default DataCollectorConfiguration is used instead.
            _dataCollectorConfig = JsonConvert.DeserializeObject<DataCollectorConfiguration>(_taConfiguration.ReadObject("dataCollector")?.ToString() ?? string.Empty)
                            ?? new DataCollectorConfiguration();
            LOG.Debug($"DataCollection will delayed in case of Restart/Resume by elapsed time : '{_dataCollectorConfig?.ElapsedTime:c}'");
            LOG.Debug($"DataCollector Config status : '{_dataCollectorConfig?.Enable}'");
        }

        #region Interface_Methods

        public bool CanCollectDataOnRestartOrResume(string providerName)
        {
            try
            {
                // Providers the configuration does not restrict return here and skip both time
                // checks.
                if (DataCollectorAllowedForProvider(providerName))
                    return true;
                //Check that device boot up time is not grater the configured system elaphased value
                if (_dataCollectorConfig.ElapsedTime > GetDeviceUpTime())
                {
                    // Example: with ElapsedTime of five minutes and an uptime of two minutes, this
                    // returns false until uptime passes five minutes.
                    LOG.Debug($"Device just woke up, uptime is less than '{_dataCollectorConfig?.ElapsedTime:c}'");
                    return false;
                }
                else if (!CanCollectDataOnDeviceResume())
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LOG.Debug("Error while fetching " + _classType + "::CanCollectDataAfterWakeUp. Exception : " + ex.Message);
            }
            // Reached when both time checks pass or an exception was caught.
            return true;
        }
        /// <summary>
        /// Check that device was waked up from sleep mode and still waiting for configured time
        /// to start all data collection
        /// </summary>
        public bool CanCollectDataOnDeviceResume()
        {
            try
            {
                var attribute = TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils.PowerOptimizationUtils.LastDeviceResumeAttribute;
                // Only a last power event of Resume can delay collection; a null attribute or any
                // other mode allows it.
                if (null != attribute && attribute.PowerMode == PowerModes.Resume)
                {
                    var currentTime = DateTime.Now;
                    // Example: a resume recorded at 10:00 with ElapsedTime of 5 minutes gives
                    // 10:05, and calls before then return false.
                    var expectedResumingTime = attribute.RecoredTime.Add(_dataCollectorConfig.ElapsedTime);
                    if (currentTime < expectedResumingTime)
                    {
                        LOG.Debug($"Device is resume at '{attribute.RecoredTime}' next data will collect after '{expectedResumingTime}'");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Debug("Error while fetching " + _classType + "::CanCollectDataAfterWakeUp. Exception : " + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Divides the Stopwatch tick count by ticks per second, so 30,000,000 ticks at 10,000,000
        /// per second gives 3 seconds, and uses that as the time since boot.
        /// </summary>
        public TimeSpan GetDeviceUpTime() => TimeSpan.FromSeconds((double)System.Diagnostics.Stopwatch.GetTimestamp() / System.Diagnostics.Stopwatch.Frequency);

        private bool DataCollectorAllowedForProvider(string providerName)
        {
            // True means no gating: the collector is disabled, or the lower-cased provider name is
            // not in ProviderAllowed, so only listed providers face the time checks while the
            // collector is enabled.
            if (!_dataCollectorConfig.Enable || !_dataCollectorConfig.ProviderAllowed.Contains(providerName?.ToLower()))
                return true;
            return false;
        }
        #endregion
    }
}
