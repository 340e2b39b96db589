/*
 * Holds key-value pairs as string columns in one table, one row per pair.
 */
using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class Constants : ISupportAssistIoTEntity
    {
        public virtual long Id { get; protected set; }
        public virtual string Key { get; set; }
        public virtual string Value { get; set; }
    }

    public class ConstantsMap : ClassMap<Constants>
    {
        public ConstantsMap()
        {
            this.Id(x => x.Id);
            // Key is mapped as a plain column, so nothing here stops two rows from sharing a key.
            this.Map(x => x.Key);
            this.Map(x => x.Value);
        }
    }
}
