namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    using FluentNHibernate.Mapping;
    using System;

    /// <summary>
    /// IO Entity for Cleanfiles Details
    /// </summary>
    [Serializable]
    public class CleanFileDetails : ISupportAssistIoTEntity
    {
        #region Public Properties

        /// <summary>
        /// Gets the record id of cleanfile details 
        /// </summary>
        public virtual long RecordID { get; protected set; }

        /// <summary>
        /// Gets or sets the ID
        /// </summary>
        public virtual string ID { get; set; }

        /// <summary>
        /// Gets or sets the CleanFile details
        /// </summary>
        public virtual CleanFile CleanFile { get; set; }

        /// <summary>
        /// Gets or sets the Size
        /// </summary>
        public virtual long Size { get; set; }

        /// <summary>
        /// Gets or sets the Description
        /// </summary>
        public virtual string Description { get; set; }

        /// <summary>
        /// Gets or sets the count
        /// </summary>
        public virtual long Count { get; set; }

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
    /// Represents CleanFileDetails entity for NHibernate with the mapping information.
    /// </summary> 
    public class CleanFileDetailsMap : ClassMap<CleanFileDetails>
    {
        #region Constructor

        /// <summary>
        /// Initialize a new instance of the <see cref="CleanFileDetailsMap"/> class.
        /// </summary>
        public CleanFileDetailsMap()
            : base()
        {
            // RecordID is the generated key. ID is a separate string column, and the mapping does
            // not make it unique.
            Id(x => x.RecordID);
            Map(x => x.ID);
            Map(x => x.Size);
            Map(x => x.Description);
            Map(x => x.Count);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
            // References creates a many-to-one foreign key column to CleanFile. Not.LazyLoad makes
            // NHibernate fetch the CleanFile together with each row, so the object can be used
            // after the session is closed.
            References(x => x.CleanFile).Not.LazyLoad();
        }
        #endregion
    }
}
