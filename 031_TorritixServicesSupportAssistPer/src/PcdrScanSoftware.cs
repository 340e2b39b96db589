using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// Software test result for a scan, a sibling of the hardware device rows under
    /// PcdrScanDetails.
    /// </summary>
    [Serializable]
    public class PcdrScanSoftwareDetails : ISupportAssistIoTEntity
    {
        /// <summary>
        /// Id
        /// </summary>
        public virtual long Id { get; protected set; }

        /// <summary>
        /// Test Name
        /// </summary>
        public virtual string TestName { get; set; }

        /// <summary>
        /// result
        /// </summary>
        public virtual string Result { get; set; }

        /// <summary>
        /// Mapped eagerly below. Without it the row has no link to its scan.
        /// </summary>
        public virtual PcdrScanDetails PcdrScanDetail { get; set; }
    }

    /// <summary>
    /// Mapping class to map the fields in entity to the database schema
    /// </summary>
    public class PcdrScanSoftwareDetailsMap : ClassMap<PcdrScanSoftwareDetails>
    {
        public PcdrScanSoftwareDetailsMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.TestName);
            this.Map(x => x.Result);
            this.References(x => x.PcdrScanDetail).Not.LazyLoad();
        }
    }
}
