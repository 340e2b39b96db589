/*
 * Stores one row per task, with separate Admin and NonAdmin flags, mapped to its table by a
 * FluentNHibernate ClassMap.
 */
using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class BehaviourMappingEntity : ISupportAssistIoTEntity
    {
        /// <summary>
        /// The id has a protected setter, so application code cannot set it; NHibernate fills it
        /// in.
        /// </summary>
        public virtual long Id { get; protected set; }
        public virtual bool Admin { get; set; }
        public virtual bool NonAdmin { get; set; }
        public virtual string Task { get; set; }
    }

    public class BehaviourMappingMap : ClassMap<BehaviourMappingEntity>
    {
        public BehaviourMappingMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.Admin);
            this.Map(x => x.NonAdmin);
            this.Map(x => x.Task);
        }
    }
}
