using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// Entity which when meant to store the value of PcdrScanDetails
    /// </summary>
    [Serializable]
    public class PcdrScanDetails : ISupportAssistIoTEntity
    {
        /// <summary>
        /// Pcdr Scan ID
        /// </summary>
        public virtual long Id { get; protected set; }

        /// <summary>
        ///  PcdrScanDetails - ScriptName
        /// </summary>
        public virtual string ScriptName { get; set; }

        /// <summary>
        /// PcdrScanDetails - ScanType
        /// </summary>
        public virtual string ScanType { get; set; }


        /// <summary>
        /// PcdrScanDetails - Overall result of the scan
        /// </summary>
        public virtual string OveralResult { get; set; }

        /// <summary>
        /// PcdrScanDetails - ScanDateTimeFinished
        /// </summary>
        public virtual string ScanDateTimeFinished { get; set; }

        /// <summary>
        /// PcdrScanDetails - ScriptId
        /// </summary>
        public virtual string ScriptId { get; set; }

        public virtual PcdrScan PcdrScan { get; set; }

    }

    /// <summary>
    /// Mapping class to map the fields in entity to the database schema
    /// </summary>
    public class PcdrScanDetailsMap : ClassMap<PcdrScanDetails>
    {
        /// <summary>
        /// ScanDateTimeFinished is a string column, so ordering by it is text ordering rather than
        /// time ordering.
        /// </summary>
        public PcdrScanDetailsMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.ScriptName);
            this.Map(x => x.ScanType);
            this.Map(x => x.OveralResult);
            this.Map(x => x.ScanDateTimeFinished);
            this.Map(x => x.ScriptId);
            // Eager link to the top-level PcdrScan. Every hardware or software row loaded through
            // this chain pulls it in as well.
            this.References(x => x.PcdrScan).Not.LazyLoad();
            
        }
    }
}
