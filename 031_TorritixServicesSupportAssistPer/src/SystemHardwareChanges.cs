/*
 * Persists one changed hardware device, with its type, name, description, capabilities, device id,
 * manufacturer and model. Each device is attached to a SystemChanges event through a non-lazy
 * reference. SystemHardwarePropertyChanges rows point back to these rows, so the properties of one
 * device hang off it.
 */
using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class SystemHardwareChanges : ISupportAssistIoTEntity
    {
        public virtual long Id { get; protected set; }
        public virtual string HardwareType { get; set; }
        public virtual string Name { get; set; }
        public virtual string Type { get; set; }
        public virtual string Description { get; set; }
        public virtual string Capabilities { get; set; }
        public virtual string DeviceID { get; set; }
        public virtual string Manufacturer { get; set; }
        public virtual string Model { get; set; }
        /// <summary>
        /// ParentDeviceId is only a string column and is not mapped as a relationship, so
        /// NHibernate neither enforces nor loads any link between devices.
        /// </summary>
        public virtual string ParentDeviceId { get; set; }
        public virtual SystemChanges SystemChanges { get; set; }        
    }

    /// <summary>
    /// The map class for the SystemHardwareChanges class
    /// </summary>
    public class SystemHardwareChangesMap : ClassMap<SystemHardwareChanges>
    {
        public SystemHardwareChangesMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.HardwareType);
            this.Map(x => x.Name);
            this.Map(x => x.Type);
            this.Map(x => x.Description);
            this.Map(x => x.Capabilities);
            this.Map(x => x.DeviceID);
            this.Map(x => x.Manufacturer);
            this.Map(x => x.Model);
            this.Map(x => x.ParentDeviceId);
            // Not.LazyLoad loads the owning SystemChanges row with every hardware change.
            this.References(x => x.SystemChanges).Not.LazyLoad();
        }
    }
}
