/*
 * Stores one dependency record per row, with string fields Requires, RequiredBy and Roots linked
 * to a DriverDetails entity through a many-to-one reference that is loaded eagerly.
 */
using System;
using FluentNHibernate.Mapping;
using Torritix.Services.SupportAssist.Persistence;
namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// Class for Update Dependency entity
    /// </summary>
    [Serializable]
    public class UpdateDependencyDetails : ISupportAssistIoTEntity
    {
        public virtual long ID { get; protected set; }
        /// <summary>
        /// Despite its name this holds the DriverDetails object itself, and the map turns it into a
        /// foreign key column.
        /// </summary>
        public virtual DriverDetails DriverDetailsID { get; set; }
        public virtual string Requires { get; set; }
        public virtual string RequiredBy { get; set; }
        public virtual string Roots { get; set; }
    }
    public class UpdateDependencyDetailsMap : ClassMap<UpdateDependencyDetails>
    {
        public UpdateDependencyDetailsMap()
        {
            Id(x => x.ID);
            Map(x => x.Requires);
            Map(x => x.RequiredBy);
            Map(x => x.Roots);
            References<DriverDetails>(x => x.DriverDetailsID).Not.LazyLoad();
        }
    }
}
