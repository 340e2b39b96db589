/*
 * Maps a simple key/value preference store with FluentNHibernate, where each row is one setting
 * identified by its Key.
 */
using FluentNHibernate.Mapping;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [System.Serializable]
    public class Preferences : ISupportAssistIoTEntity
    {
        public virtual string Key { get; set; }
        public virtual string Value { get; set; }
    }

    /// <summary>
    /// The map class for the Preferences class
    /// </summary>
    public class PreferencesMap : ClassMap<Preferences>
    {
        public PreferencesMap()
        {
            // With Assigned, NHibernate never generates the key. Key must be set before saving,
            // and the caller is responsible for keeping it unique per row.
            this.Id(x => x.Key).GeneratedBy.Assigned();
            this.Map(x => x.Value);
        }
    }
}
