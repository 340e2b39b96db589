/*
 * Stores one driver scan: how and from where it ran, its status and how many drivers it found for
 * update. DriverDetails rows point to a scan, which makes this the parent of the drivers it lists.
 */
using FluentNHibernate.Mapping;
using System;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class DriverScanDetails : ISupportAssistIoTEntity
    {
        public virtual long ID { get; protected set; }
        public virtual EDriverScanType ScanType { get; set; }
        public virtual string ScanSource { get; set; }
        public virtual string ScanHandler { get; set; }
        /// <summary>
        /// The count is stored as given. It is not recounted from the linked DriverDetails rows, so
        /// the two can differ.
        /// </summary>
        public virtual int AvailableDriversForUpdate { get; set; }
        public virtual EDriverScanStatus Status { get; set; }
        public virtual DateTime ModifiedTime { get; set; }
        public virtual long ModifiedTimeUnixFormat { get; set; }
        public DriverScanDetails()
        {
        }
    }

    /// <summary>
    /// No collection of drivers is mapped here, so a scan's drivers are found by querying
    /// DriverDetails on its foreign key.
    /// </summary>
    public class DriverScanDetailsMap : ClassMap<DriverScanDetails>
    {
        public DriverScanDetailsMap()
        {
            Id(x => x.ID);
            Map(x => x.ScanType);
            Map(x => x.ScanSource);
            Map(x => x.ScanHandler);
            Map(x => x.AvailableDriversForUpdate);
            Map(x => x.Status);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
        }
    }
}
