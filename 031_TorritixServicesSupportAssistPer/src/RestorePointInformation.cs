/*
 * Records restore points with a name, a sequence number, a used flag and modification times, all
 * mapped as plain columns by RestorePointMap.
 */
using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class RestorePoint : ISupportAssistIoTEntity
    {
        public virtual long ID { get; protected set; }
        public virtual string Name { get; set; }
        public virtual bool IsUsed { get; set; }
        /// <summary>
        /// SequenceNumber is unsigned, so it cannot hold negative values. The mapping stores it
        /// like any other column.
        /// </summary>
        public virtual uint SequenceNumber { get; set; }
        /// <summary>
        /// The DateTime and Unix forms of the modification time are kept independently, and neither
        /// is computed from the other.
        /// </summary>
        public virtual DateTime ModifiedTime { get; set; }
        public virtual long ModifiedTimeUnixFormat { get; set; }
    }

    public class RestorePointMap : ClassMap<RestorePoint>
    {
        public RestorePointMap()
        {
            this.Id(x => x.ID);
            this.Map(x => x.Name);
            this.Map(x => x.IsUsed);
            this.Map(x => x.SequenceNumber);
            this.Map(x => x.ModifiedTime);
            this.Map(x => x.ModifiedTimeUnixFormat);
        }
    }
}
