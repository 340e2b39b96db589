using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// Class representing AppSettingsExtension Table
    /// </summary>
    [Serializable]
    public class AppSettingsExtension : ISupportAssistIoTEntity
    {
        /// <summary>
        /// Setting Key which is a (String).
        /// The Key is a unique Identity here.
        /// </summary>
        public virtual string Key
        {
            get;
            set;
        }

        /// <summary>
        /// Setting Value which is a (String)
        /// </summary>
        public virtual string Value
        {
            get;
            set;
        }

        /// <summary>
        /// Setting IsEncrypted which is a (Bool)
        /// </summary>
        public virtual bool IsEncrypted
        {
            get;
            set;
        }

        /// <summary>
        /// Setting ModifiedTime which is a (DateTime)
        /// </summary>
        public virtual DateTime ModifiedTime
        {
            get;
            set;
        }

        /// <summary>
        /// Setting ModifiedTimeUnixFormat which is a (long)
        /// </summary>
        public virtual long ModifiedTimeUnixFormat
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Class to hold the Schema mapping for AppSettingsExtension Table using NHibernate
    /// </summary>
    public class AppSettingsExtensionMap : ClassMap<AppSettingsExtension>
    {
        /// <summary>
        /// Constructor to map to DB table
        /// </summary>
        public AppSettingsExtensionMap()
        {
            // The key is assigned by the caller rather than generated, so every row must be given
            // a unique Key before it is saved.
            this.Id(x => x.Key).GeneratedBy.Assigned();
            this.Map(x => x.Value);
            this.Map(x => x.IsEncrypted);
            // ModifiedTime and ModifiedTimeUnixFormat are stored as separate columns, and nothing
            // in the mapping keeps them in step; the caller sets both.
            this.Map(x => x.ModifiedTime);
            this.Map(x => x.ModifiedTimeUnixFormat);
        }
    }

}
