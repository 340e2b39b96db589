namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    using FluentNHibernate.Mapping;
    using System;

    /// <summary>
    /// Represents install details IO entity for io layer
    /// </summary>
    [Serializable]
    public class InstallDetails : ISupportAssistIoTEntity
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the Key
        /// </summary>
        public virtual string  Key { get; set; }

        /// <summary>
        /// Gets or sets the Value
        /// </summary>
        public virtual string Value { get; set; }

        /// <summary>
        /// Gets or sets the ModifiedTime
        /// </summary>
        public virtual DateTime ModifiedTime { get; set; }

        /// <summary>
        /// Gets or sets the ModifiedTimeUnixFormat
        /// </summary>
        public virtual long ModifiedTimeUnixFormat { get; set; }
        #endregion
    }

    /// <summary>
    /// Represents InstallDetails entity for NHibernate with the mapping information.
    /// </summary>
    public class InstallDetailsMap : ClassMap<InstallDetails>
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallDetailsMap"/> class.
        /// </summary>
        public InstallDetailsMap()
            : base()
        {
            // Key/Value store: Key is the assigned primary key, so saving the same Key twice as
            // new objects conflicts instead of adding a second row.
            Id(x => x.Key).GeneratedBy.Assigned();            
            // Value is an untyped string, so callers parse it themselves.
            Map(x => x.Value);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
        }
        #endregion
    }
}
