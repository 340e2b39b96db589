/*
 * Holds the automatic scan schedule: whether scanning is enabled, the frequency fields, the scan
 * name and timestamps. ScheduleScanDetailsMap maps all of these as plain columns.
 */
using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [System.Serializable]
    public class ScheduleScanDetails : ISupportAssistIoTEntity
    {
        public virtual int Id { get; protected set; }
        public virtual bool IsAutoScanEnabled { get; set; }
        /// <summary>
        /// FrequencyType is free text, and FrequencyPeriod and FrequencyTime are plain ints.
        /// Nothing here checks that they form a valid schedule or limits their ranges.
        /// </summary>
        public virtual string FrequencyType { get; set; }
        public virtual int FrequencyPeriod { get; set; }
        public virtual int FrequencyTime { get; set; }
        public virtual DateTime ModifiedTime { get; set; }
        public virtual long ModifiedTimeUnixFormat { get; set; }
        public virtual string ScanName { get; set; }
        /// <summary>
        /// Unlike ModifiedTime, LastScanRunTimeUnixFormat has no DateTime counterpart, so the last
        /// run is stored only as a Unix value.
        /// </summary>
        public virtual long LastScanRunTimeUnixFormat { get; set; }
    }

    /// <summary>
    /// The map class for the ScheduleScanDetails class
    /// </summary>
    public class ScheduleScanDetailsMap : ClassMap<ScheduleScanDetails>
    {
        public ScheduleScanDetailsMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.IsAutoScanEnabled);           
            this.Map(x => x.FrequencyType);
            this.Map(x => x.FrequencyPeriod);
            this.Map(x => x.FrequencyTime);
            this.Map(x => x.ModifiedTime);
            this.Map(x => x.ModifiedTimeUnixFormat);
            this.Map(x => x.ScanName);
            this.Map(x => x.LastScanRunTimeUnixFormat);
        }
    }
}
