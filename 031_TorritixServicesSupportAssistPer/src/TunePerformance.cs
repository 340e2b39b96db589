/*
 * Defines a tune-performance run record and its detail rows, each with a FluentNHibernate map. A
 * detail row points to one run through a many-to-one reference, so one run can own many details.
 */
using System;
using System.Linq;
using FluentNHibernate.Mapping;
using Torritix.Services.SupportAssist.Persistence;
namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// Class for Tune PerformancePerformance entity
    /// </summary>
    [Serializable]
    public class TunePerformance : ISupportAssistIoTEntity
    {
        /// <summary>
        /// Members are virtual so NHibernate can proxy the entity. The key has a protected setter
        /// because NHibernate, not callers, assigns it.
        /// </summary>
        public virtual long ID { get; protected set; }
        public virtual int ElapsedTime { get; set; }
        public virtual String Status { get; set; }
        public virtual String ScanningID { get; set; }
        public virtual String ScanType { get; set; }
        public virtual String DIY { get; set; }
        public virtual String LaunchContext { get; set; }
        /// <summary>
        /// ModifiedTime and ModifiedTimeUnixFormat are separate columns that callers must set
        /// together, since neither is computed from the other.
        /// </summary>
        public virtual DateTime ModifiedTime { get; set; }
        public virtual long ModifiedTimeUnixFormat { get; set; }
    }
    public class TunePerformanceMap : ClassMap<TunePerformance>
    {
        public TunePerformanceMap()
        {
            Id(x => x.ID);
            Map(x => x.ElapsedTime);
            Map(x => x.Status);
            Map(x => x.ScanningID);
            Map(x => x.ScanType);
            Map(x => x.DIY);
            Map(x => x.LaunchContext);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
        }
    }

    /// <summary>
    /// Class for Tune PerformancePerformance Details entity
    /// </summary>
    [Serializable]
    public class TunePerformanceDetails : ISupportAssistIoTEntity
    {
        /// <summary>
        /// RecordID is the mapped key, while ID is an ordinary string column with no uniqueness set
        /// in this map.
        /// </summary>
        public virtual long RecordID { get; protected set; }
        public virtual String ID { get; set; }
        public virtual TunePerformance TunePerformance { get; set; }
        public virtual string Description { get; set; }
        public virtual long Count { get; set; }
        public virtual DateTime ModifiedTime { get; set; }
        public virtual long ModifiedTimeUnixFormat { get; set; }
    }
    public class TunePerformanceDetailsMap : ClassMap<TunePerformanceDetails>
    {
        public TunePerformanceDetailsMap()
        {
            Id(x => x.RecordID);
            Map(x => x.ID);
            Map(x => x.Description);
            Map(x => x.Count);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);

            // Not.LazyLoad makes NHibernate fetch the parent TunePerformance together with the
            // detail instead of returning an uninitialised proxy.
            References<TunePerformance>(x => x.TunePerformance).Not.LazyLoad();
        }
    }
}
