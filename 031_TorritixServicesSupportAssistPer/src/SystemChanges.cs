/*
 * Records a system change event with a status and a date. The event serves as the parent that the
 * hardware, software and program/service change rows in this namespace reference many-to-one.
 */
using System;
using FluentNHibernate.Mapping;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class SystemChanges : ISupportAssistIoTEntity
    {
        public virtual long Id { get; protected set; }
        public virtual string Status { get; set; }
        /// <summary>
        /// Date is text, not a DateTime, so ordering by it is textual.
        /// </summary>
        public virtual string Date { get; set; }
    }

    /// <summary>
    /// The map class for the SystemChanges class
    /// </summary>
    public class SystemChangesMap : ClassMap<SystemChanges>
    {
        public SystemChangesMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.Status);
            this.Map(x => x.Date);
        }
    }
}
