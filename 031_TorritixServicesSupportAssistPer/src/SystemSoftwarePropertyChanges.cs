/*
 * Keeps localized name/value properties for a changed program, each referencing its
 * SystemSoftwareChanges row.
 */
using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class SystemSoftwarePropertyChanges : ISupportAssistIoTEntity
    {
        public virtual long Id { get; protected set; }            
        public virtual string LocalizedName { get; set; }
        public virtual string Value { get; set; }      
        public virtual SystemSoftwareChanges SoftwareChanges { get; set; }        
    }

    /// <summary>
    /// The map class for the SystemSoftwarePropertyChanges class
    /// </summary>
    public class SystemSoftwarePropertyChangesMap : ClassMap<SystemSoftwarePropertyChanges>
    {
        public SystemSoftwarePropertyChangesMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.LocalizedName);
            this.Map(x => x.Value);
            // Both this reference and the one in SystemSoftwareChangesMap are non-lazy. Fetching a
            // property row therefore pulls in its software change and that change's SystemChanges
            // in the same load.
            this.References(x => x.SoftwareChanges).Not.LazyLoad();
        }
    }
}
