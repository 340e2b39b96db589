using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// Entity which when meant to store the value of PcdrScan
    /// </summary>
    [Serializable]
    public class PcdrScan : ISupportAssistIoTEntity
    {
        /// <summary>
        /// Pcdr Scan ID
        /// </summary>
        public virtual long Id { get; protected set; }

        /// <summary>
        /// DateTime is a string, and the property name hides System.DateTime inside this class.
        /// </summary>
        public virtual string DateTime { get; set; }

        public virtual string Status { get; set; }
    }

    /// <summary>
    /// Mapping class to map the fields in entity to the database schema
    /// </summary>
    public class PcdrScanMap : ClassMap<PcdrScan>
    {
        /// <summary>
        /// Top of the scan hierarchy. It has no collections; child rows point up to it.
        /// </summary>
        public PcdrScanMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.DateTime);
            this.Map(x => x.Status);
        }
    }
}
