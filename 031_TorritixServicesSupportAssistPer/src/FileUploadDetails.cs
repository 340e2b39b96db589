namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    using FluentNHibernate.Mapping;
    using System;

    /// <summary>
    /// Represents file upload details IO entity for io layer
    /// </summary>
    [Serializable]
    public class FileUploadDetails : ISupportAssistIoTEntity
    {
        #region Public Properties

        /// <summary>
        /// Gets the Id.
        /// </summary>
        public virtual long Id { get; protected set; }

        /// <summary>
        /// Gets or sets the Status
        /// </summary>
        public virtual string Status { get; set; }       

        /// <summary>
        /// Gets or sets the UploadType
        /// </summary>
        public virtual string UploadType { get; set; }

        /// <summary>
        /// Gets or sets the Fus token
        /// </summary>
        public virtual string FusToken { get; set; }

        /// <summary>
        /// Gets or sets the status code of file upload
        /// </summary>
        public virtual int StatusCode { get; set; }

        /// <summary>
        /// Gets or sets the status description file upload
        /// </summary>
        public virtual string StatusDescription { get; set; }

        /// <summary>
        /// Gets or sets the ModifiedTime
        /// </summary>
        public virtual DateTime ModifiedTime { get; set; }

        /// <summary>
        /// Gets or sets the ModifiedTimeUnixFormat
        /// </summary>
        public virtual long ModifiedTimeUnixFormat { get; set; }

        /// <summary>
        /// Gets or sets BatchDetails
        /// </summary> 
        public virtual BatchDetails BatchDetails { get; set; }
        #endregion
    }

    /// <summary>
    /// Represents FileUploadDetails entity for NHibernate with the mapping information.
    /// </summary>
    public class FileUploadDetailsMap : ClassMap<FileUploadDetails>
    {
        #region Constructor

        /// <summary>
        /// Initialize a new instance of the <see cref="FileUploadDetailsMap"/> class.
        /// </summary>
        public FileUploadDetailsMap()
            : base()
        {
            Id(x => x.Id);
            Map(x => x.Status);            
            Map(x => x.UploadType);
            // FusToken is stored as plain string data like every other mapped column. The mapping
            // applies no encoding to it.
            Map(x => x.FusToken);
            // StatusCode is a non-nullable int, so a record with no code yet stores 0.
            Map(x => x.StatusCode);
            Map(x => x.StatusDescription);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
            // Many-to-one to BatchDetails, loaded together with the row because of Not.LazyLoad. A
            // null BatchDetails leaves the foreign key column null.
            References(x => x.BatchDetails).Not.LazyLoad();
        }
        #endregion
    }
}
