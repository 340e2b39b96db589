/*
 * Stores named settings as key/value rows with an encrypted flag, keyed by the setting name; the
 * class itself does no encryption.
 */
using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class AppSettings : ISupportAssistIoTEntity
    {
        public virtual string Key { get; set; }
        public virtual string Value { get; set; }
        public virtual bool IsEncrypted { get; set; }
        public virtual DateTime ModifiedTime { get; set; }
        public virtual long ModifiedTimeUnixFormat { get; set; }
    }
    public class AppSettingsMap : ClassMap<AppSettings>
    {
        public AppSettingsMap()
        {
            // Assigned means NHibernate generates nothing. The caller must set Key before saving,
            // and two objects with the same Key stand for the same row.
            Id(x => x.Key).GeneratedBy.Assigned();
            Map(x => x.Value);
            Map(x => x.IsEncrypted);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
        }
    }
}
