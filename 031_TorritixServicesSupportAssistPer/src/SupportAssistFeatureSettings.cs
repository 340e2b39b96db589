/*
 * Models a two-level settings store. SupportAssistFeatureCollection names a feature, and
 * SupportAssistFeatureSettings holds key/value pairs that each reference one feature. Loading a
 * setting brings its feature along through a non-lazy many-to-one reference.
 */
using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class SupportAssistFeatureCollection : ISupportAssistIoTEntity
    {
        public virtual long Id { get; protected set; }
        public virtual string FeatureName { get; set; }
    }

    /// <summary>
    /// The map class for the SupportAssistFeatureCollection class
    /// </summary>
    public class SupportAssistFeatureCollectionMap : ClassMap<SupportAssistFeatureCollection>
    {
        public SupportAssistFeatureCollectionMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.FeatureName);
        }
    }

    [Serializable]
    public class SupportAssistFeatureSettings : ISupportAssistIoTEntity
    {
        public virtual long Id { get; protected set; }
        /// <summary>
        /// FeatureCollectionId holds the referenced SupportAssistFeatureCollection object, not a
        /// number. The foreign key value lives in the column created by the References mapping.
        /// </summary>
        public virtual SupportAssistFeatureCollection FeatureCollectionId { get; set; }
        /// <summary>
        /// Nothing here makes KeyName unique within a feature, so duplicate keys for one feature
        /// can coexist.
        /// </summary>
        public virtual string KeyName { get; set; }
        public virtual string KeyValue { get; set; }
    }

    /// <summary>
    /// The map class for the SupportAssistFeatureSettings class
    /// </summary>
    public class SupportAssistFeatureSettingsMap : ClassMap<SupportAssistFeatureSettings>
    {
        public SupportAssistFeatureSettingsMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.KeyName);
            this.Map(x => x.KeyValue);
            this.References(x => x.FeatureCollectionId).Not.LazyLoad();
        }
    }
}
