namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    using FluentNHibernate.Mapping;
    using System;

    /// <summary>
    /// IO Entity for Create CleanFile
    /// </summary>
    [Serializable]
    public class CleanFile : ISupportAssistIoTEntity
    {
        #region Public Properties

        /// <summary>
        /// Gets the ID
        /// </summary>
        public virtual long ID { get; protected set; }

        /// <summary>
        /// Gets or sets the Elapsed time for Clean file scan
        /// </summary>
        public virtual int ElapsedTime { get; set; }

        /// <summary>
        /// Gets or sets the Status
        /// </summary>
        public virtual string Status { get; set; }

        /// <summary>
        /// Gets or sets the ScanningID
        /// </summary>
        public virtual string ScanningID { get; set; }

        /// <summary>
        /// Gets or sets the Scan Type
        /// </summary>
        public virtual string ScanType { get; set; }

        /// <summary>
        /// Gets or sets the DIY
        /// </summary>
        public virtual string DIY { get; set; }

        /// <summary>
        /// Gets or sets the Launch Context
        /// </summary>
        public virtual string LaunchContext { get; set; }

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
    /// Represents CleanFile entity for NHibernate with the mapping information.
    /// </summary> 
    public class CleanFileMap : ClassMap<CleanFile>
    {
        #region Constructor

        /// <summary>
        /// Initialize a new instance of the <see cref="CleanFileMap"/> class.
        /// </summary>
        public CleanFileMap()
            : base()
        {
            // ID is generated and read-only to callers. CleanFileDetails rows refer to this key
            // through their CleanFile reference.
            Id(x => x.ID);
            // ElapsedTime is an int column with no unit stated in the mapping.
            Map(x => x.ElapsedTime);
            Map(x => x.Status);
            Map(x => x.ScanningID);
            Map(x => x.ScanType);
            Map(x => x.DIY);
            Map(x => x.LaunchContext);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
        }
        #endregion
    }
}
