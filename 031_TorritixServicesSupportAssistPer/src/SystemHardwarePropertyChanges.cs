/*
 * Stores individual key, name and value properties of a changed hardware device, each linked to
 * its SystemHardwareChanges row.
 */
using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class SystemHardwarePropertyChanges : ISupportAssistIoTEntity
    {
        public virtual long Id { get; protected set; }
        public virtual string Key { get; set; }
        public virtual string Name { get; set; }
        public virtual string Value { get; set; }
        /// <summary>
        /// ParentKey is a plain string, so any nesting among properties is left to the caller.
        /// </summary>
        public virtual string ParentKey { get; set; }
        public virtual SystemHardwareChanges SystemHardwareChange { get; set; }        
    }

    /// <summary>
    /// The map class for the SystemHardwarePropertyChanges class
    /// </summary>
    public class SystemHardwarePropertyChangesMap : ClassMap<SystemHardwarePropertyChanges>
    {
        public SystemHardwarePropertyChangesMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.Key);
            this.Map(x => x.Value);
            this.Map(x => x.Name);
            this.Map(x => x.ParentKey);
            // This reference and the one in SystemHardwareChangesMap are both non-lazy. Loading
            // one property row therefore also loads its hardware change and that change's
            // SystemChanges row.
            this.References(x => x.SystemHardwareChange).Not.LazyLoad();
        }
    }
}
