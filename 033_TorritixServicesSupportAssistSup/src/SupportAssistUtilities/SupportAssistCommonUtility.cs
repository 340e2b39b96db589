namespace Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.UtilityFiles;

    /// <summary>
    /// Helpers of the agent core and its handlers: the signed-in user's rights, the OS locale, the
    /// Windows Update state and the default schedule of the scheduled scans.
    /// </summary>
    public static class SupportAssistCommonUtility
    {
        /// <summary>
        /// The hour of the day the default scheduled scans run at.
        /// </summary>
        public const int DefaultScanHour = 12;

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SupportAssistCommonUtility), string.Empty);

        public static bool CheckAdminPrivilegesForCurrentUser()
        {
            return new ServiceWindowLauncher().CheckAdminPrivilegesForCurrentUser();
        }

        /// <summary>
        /// The OS's UI locale (e.g. "en-US").
        /// </summary>
        public static string GetOSLocale()
        {
            return CultureInfo.InstalledUICulture.Name;
        }

        /// <summary>
        /// True while Windows Update installs or removes updates.
        /// </summary>
        public static bool CheckWindowsUpdateInstallationProgress()
        {
            try
            {
                return new WUApiLib.UpdateInstaller().IsBusy;
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to ask Windows Update whether it is busy: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The default schedule: drivers, software optimization and hardware scans; weekly (every 7 days)
        /// when the entitlement includes scheduled scans (SCAP), monthly (every month) otherwise.
        /// </summary>
        public static List<ScheduleScan> GetScheduleScans(bool isFeatureAvailable)
        {
            EScanScheduled frequency = isFeatureAvailable ? EScanScheduled.Weekly : EScanScheduled.Monthly;
            int period = isFeatureAvailable ? 7 : 1;
            return new List<ScheduleScan>
            {
                NewScan(EScheduleScanName.DriverDownloadScheduleScan, frequency, period, DefaultScanHour),
                NewScan(EScheduleScanName.SoftwareOptimizationScheduleScan, frequency, period, DefaultScanHour),
                NewScan(EScheduleScanName.HardwareInformationScheduleScan, frequency, period, DefaultScanHour)
            };
        }

        /// <summary>
        /// The three scans of a schedule saved by an older agent as one entry with a frequency per kind of scan.
        /// </summary>
        public static List<ScheduleScan> GenerateScheduleScanDetails(ScheduleScan savedScheduleScan, bool isFeatureAvailable)
        {
            if (savedScheduleScan == null)
            {
                return GetScheduleScans(isFeatureAvailable);
            }
            int hour = savedScheduleScan.FrequencyTime;
            return new List<ScheduleScan>
            {
                NewScan(EScheduleScanName.DriverDownloadScheduleScan, Or(savedScheduleScan.DriverFrequencyType, savedScheduleScan.FrequencyType), Or(savedScheduleScan.DriverFrequencyPeriod, savedScheduleScan.FrequencyPeriod), hour),
                NewScan(EScheduleScanName.SoftwareOptimizationScheduleScan, Or(savedScheduleScan.SystemOptimizationFrequencyType, savedScheduleScan.FrequencyType), Or(savedScheduleScan.SystemOptimizationFrequencyPeriod, savedScheduleScan.FrequencyPeriod), hour),
                NewScan(EScheduleScanName.HardwareInformationScheduleScan, Or(savedScheduleScan.HardwareFrequencyType, savedScheduleScan.FrequencyType), Or(savedScheduleScan.HardwareFrequencyPeriod, savedScheduleScan.FrequencyPeriod), hour)
            };
        }

        private static EScanScheduled Or(EScanScheduled value, EScanScheduled fallback)
        {
            return value == EScanScheduled.None ? fallback : value;
        }

        private static int Or(int value, int fallback)
        {
            return value > 0 ? value : fallback;
        }

        private static ScheduleScan NewScan(EScheduleScanName name, EScanScheduled frequency, int period, int hour)
        {
            return new ScheduleScan
            {
                IsAutoScanEnabled = true,
                ScanName = name,
                FrequencyType = frequency,
                FrequencyPeriod = period,
                FrequencyTime = hour,
                ModifiedTime = DateTime.Now
            };
        }
    }
}
