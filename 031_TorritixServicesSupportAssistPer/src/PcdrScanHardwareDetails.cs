using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// Entity which when meant to store the value of PcdrScanHardwareDetails
    /// </summary>
    [Serializable]
    public class PcdrScanHardwareDetails : ISupportAssistIoTEntity
    {
        /// <summary>
        /// PcdrScanHardwareDetails ID
        /// </summary>
        public virtual long Id { get; protected set; }

        /// <summary>
        ///  PcdrScanHardwareDetails - Device
        /// </summary>
        public virtual string Device { get; set; }

        /// <summary>
        /// PcdrScanHardwareDetails - TestResult of the Device
        /// </summary>
        public virtual string DeviceTestResult { get; set; }

        /// <summary>
        /// PcdrScanHardwareDetails - pcdrScanDetail of type PcdrScanDetails
        /// </summary>
        public virtual PcdrScanDetails PcdrScanDetail { get; set; }
        
    }

    /// <summary>
    /// Mapping class to map the fields in entity to the database schema
    /// </summary>
    public class PcdrScanHardwareDetailsMap : ClassMap<PcdrScanHardwareDetails>
    {
        /// <summary>
        /// Per-device result within a scan. Together with its tests this forms the chain scan, scan
        /// detail, device, test.
        /// </summary>
        public PcdrScanHardwareDetailsMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.Device);
            this.Map(x => x.DeviceTestResult);
            // Loaded eagerly, so loading a device row also loads its scan detail and, through that
            // mapping, the PcdrScan.
            this.References(x => x.PcdrScanDetail).Not.LazyLoad();
            
        }
    }
}
