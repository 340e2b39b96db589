/*
 * Stores the results of a network optimization run and the per-item details found in it, each with
 * its own FluentNHibernate map. OptimizeNetworkDetails points to its parent OptimizeNetwork
 * through a many-to-one reference, so many detail rows can share one run row.
 */
using FluentNHibernate.Mapping;
using System;
using System.Linq;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class OptimizeNetwork : ISupportAssistIoTEntity
    {
        public virtual long ID { get; protected set; }
        public virtual int ElapsedTime { get; set; }
        public virtual string Status { get; set; }
        public virtual string ScanningID { get; set; }
        public virtual string ScanType { get; set; }
        public virtual string DIY { get; set; }
        public virtual string LaunchContext { get; set; }
        /// <summary>
        /// ModifiedTime and ModifiedTimeUnixFormat are separate columns, and nothing in this class
        /// derives one from the other. A caller that sets only one leaves the other at its default:
        /// DateTime.MinValue or 0.
        /// </summary>
        public virtual DateTime ModifiedTime { get; set; }
        public virtual long ModifiedTimeUnixFormat { get; set; }

    }

    public class OptimizeNetworkMap : ClassMap<OptimizeNetwork>
    {
        public OptimizeNetworkMap()
        {
            this.Id(x => x.ID);
            this.Map(x => x.ElapsedTime);
            this.Map(x => x.Status);
            this.Map(x => x.ScanningID);
            this.Map(x => x.ScanType);
            this.Map(x => x.DIY);
            this.Map(x => x.LaunchContext);
            this.Map(x => x.ModifiedTime);
            this.Map(x => x.ModifiedTimeUnixFormat);
        }
    }

    [Serializable]
    public class OptimizeNetworkDetails : ISupportAssistIoTEntity
    {
        /// <summary>
        /// RecordID is the mapped primary key. ID is an ordinary string column, so this mapping
        /// does not make it unique.
        /// </summary>
        public virtual long RecordID { get; protected set; }
        public virtual string ID { get; set; }
        public virtual OptimizeNetwork OptimizeNetwork { get; set; }
        public virtual string Description { get; set; }
        public virtual long Count { get; set; }
        public virtual DateTime ModifiedTime { get; set; }
        public virtual long ModifiedTimeUnixFormat { get; set; }


    }

    public class OptimizeNetworkDetailsMap : ClassMap<OptimizeNetworkDetails>
    {
        public OptimizeNetworkDetailsMap()
        {
            this.Id(x => x.RecordID);
            this.Map(x => x.ID);
            this.Map(x => x.Description);
            this.Map(x => x.Count);
            this.Map(x => x.ModifiedTime);
            this.Map(x => x.ModifiedTimeUnixFormat);
            // Not.LazyLoad makes NHibernate load the parent OptimizeNetwork together with each
            // detail row, instead of returning an uninitialized proxy.
            this.References(x => x.OptimizeNetwork).Not.LazyLoad();
        }
    }

}
