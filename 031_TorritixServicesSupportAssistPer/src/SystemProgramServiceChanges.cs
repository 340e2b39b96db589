/*
 * Persists a program or service change, with its name, status and type, tied to a SystemChanges
 * event.
 */
using System;
using FluentNHibernate.Mapping;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class SystemProgramServiceChange : ISupportAssistIoTEntity
    {
        public virtual long Id { get; protected set; }
        public virtual string Name { get; set; }
        public virtual string Status { get; set; }
        /// <summary>
        /// Status and Type are free text with no fixed set of values enforced here.
        /// </summary>
        public virtual string Type { get; set; }
        /// <summary>
        /// Many rows can reference the same SystemChanges event. The map loads that parent eagerly
        /// with each row.
        /// </summary>
        public virtual SystemChanges SystemChanges { get; set; }
    }

    /// <summary>
    /// The map class for the SystemProgramServiceChange class
    /// </summary>
    public class SystemProgramServiceChangeMap : ClassMap<SystemProgramServiceChange>
    {
        public SystemProgramServiceChangeMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.Name);
            this.Map(x => x.Status);
            this.Map(x => x.Type);
            this.References(x => x.SystemChanges).Not.LazyLoad();
        }
    }
}
