using System;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;

namespace TouchpointAnalyticsClientService.Code.TouchpointAnalyticsClient.DriverCrash
{
    /// <summary>
    /// Settings of the driver-crash recorder: minutes between copies of the minidump folder
    /// ("service.driverCrashRecorder.timerInterval", default 5) and how many copies are made
    /// ("service.driverCrashRecorder.retryCount", default 3; 0 switches the recorder off).
    /// </summary>
    public sealed class ConfigUtil
    {
        private const int DefaultTimerInterval = 5;
        private const int DefaultRetryCount = 3;

        public static ConfigUtil Instance { get; } = new ConfigUtil();

        private ConfigUtil()
        {
        }

        public int TimerInterval => Read("service.driverCrashRecorder.timerInterval") ?? DefaultTimerInterval;

        public int RetryCount => Read("service.driverCrashRecorder.retryCount") ?? DefaultRetryCount;

        private static int? Read(string path)
        {
            try
            {
                return TaConfigurationFile.Instance.ReadInt(path);
            }
            catch (Exception)
            {
                // No configuration loaded yet.
                return null;
            }
        }
    }
}
