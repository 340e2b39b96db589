/*
 * Stores a changed software program by name and type under a SystemChanges event. It also acts as
 * the parent that SystemSoftwarePropertyChanges rows reference.
 */
using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class SystemSoftwareChanges : ISupportAssistIoTEntity
    {
        public virtual long Id { get; protected set; }
        public virtual string ProgramName { get; set; }
        public virtual string ProgramType { get; set; }
        public virtual SystemChanges SystemChanges { get; set; }        
    }

    /// <summary>
    /// The map class for the SystemSoftwareChanges class
    /// </summary>
    public class SystemSoftwareChangesMap : ClassMap<SystemSoftwareChanges>
    {
        public SystemSoftwareChangesMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.ProgramName);
            this.Map(x => x.ProgramType);
            // Not.LazyLoad loads the owning SystemChanges row immediately instead of through a
            // proxy.
            this.References(x => x.SystemChanges).Not.LazyLoad();
        }
    }
}
