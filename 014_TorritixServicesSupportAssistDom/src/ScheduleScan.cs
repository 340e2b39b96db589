/*
 * Schedule settings for automatic scans: one auto-scan switch, then a frequency type and a period
 * for the general scan, and separate ones for drivers, system optimization and hardware.
 */
using System;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.DomainModel
{
    [Serializable]
    public class ScheduleScan
    {
        #region Properties
        public Boolean IsAutoScanEnabled { get; set; }
        public EScanScheduled FrequencyType { get; set; }
        public EScanScheduled DriverFrequencyType { get; set; }
        public EScanScheduled SystemOptimizationFrequencyType { get; set; }
        public EScanScheduled HardwareFrequencyType { get; set; }
        public int FrequencyPeriod { get; set; }
        public int DriverFrequencyPeriod { get; set; }
        public int SystemOptimizationFrequencyPeriod { get; set; }
        public int HardwareFrequencyPeriod { get; set; }
        /// <summary>
        /// Only one FrequencyTime exists, and the four scan kinds share it.
        /// </summary>
        public int FrequencyTime { get; set; }
        public DateTime ModifiedTime { get; set; }
        public EScheduleScanName ScanName { get; set; }
        #endregion
    }
}
