/*
 * Stores a batch identifier that alerts and failed uploads refer to by foreign key.
 */
using FluentNHibernate.Mapping;
using System;
namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class BatchDetails : ISupportAssistIoTEntity
    {
        /// <summary>
        /// Id is the generated key used by those references. BatchID is a separate string set by
        /// the caller, and this map places no uniqueness rule on it.
        /// </summary>
        public virtual long Id { get; protected set; }
        public virtual string BatchID { get; set; }
        public virtual DateTime ModifiedTime { get; set; }
        public virtual long ModifiedTimeUnixFormat { get; set; }
 
        public BatchDetails()
        {
        }
    }
    public class BatchDetailsMap : ClassMap<BatchDetails>
    {
        public BatchDetailsMap()
        {
            Id(x => x.Id);
            Map(x => x.BatchID);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
        }
    }
    
}
