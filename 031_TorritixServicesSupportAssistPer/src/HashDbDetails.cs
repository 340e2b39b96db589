namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    using FluentNHibernate.Mapping;
    using System;

    /// <summary>
    /// Represents hash DB details entity for io layer
    /// </summary>
    [Serializable]
    public class HashDbDetails : ISupportAssistIoTEntity
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the DbType
        /// </summary>
        public virtual string DbType { get; set; }

        /// <summary>
        /// Gets or sets the Version
        /// </summary>
        public virtual string Version { get; set; }

        /// <summary>
        /// Gets or sets the LastUpdatedDate
        /// </summary>
        public virtual DateTime LastUpdatedDate { get; set; }

        /// <summary>
        /// Gets or sets the LastUpdatedDateUnixFormat
        /// </summary>
        public virtual long LastUpdatedDateUnixFormat { get; set; }

        /// <summary>
        /// Gets or sets the Path
        /// </summary>
        public virtual string Path { get; set; }
        
        /// <summary>
        /// Gets or sets the IsSREShared.
        /// </summary>
        public virtual bool? IsSREShared { get; set; }
        #endregion
    }

    /// <summary>
    /// Represents HashDbDetails entity for NHibernate with the mapping
    /// </summary>
    public class HashDbDetailsMap : ClassMap<HashDbDetails>
    {
        public HashDbDetailsMap()
            : base()
        {
            // DbType is the assigned key, which allows one row per hash database type. The caller
            // must set it before saving.
            Id(x => x.DbType).GeneratedBy.Assigned();
            Map(x => x.Version);
            Map(x => x.LastUpdatedDate);
            Map(x => x.LastUpdatedDateUnixFormat);
            Map(x => x.Path);                        
            // Nullable, so null stands for "not yet known", separate from false.
            Map(x => x.IsSREShared);
        }
    }
}
