namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    using FluentNHibernate.Mapping;
    using System;

    /// <summary>
    /// IO entity for DIY Network 
    /// </summary>
    [Serializable]
    public class DIYNetwork : ISupportAssistIoTEntity
    {
        #region Public Properties

        /// <summary>
        /// Gets record Id of diy network
        /// </summary>
        public virtual long Id { get; protected set; }

        /// <summary>
        /// Gets or sets diy type
        /// </summary>
        public virtual string DIYType { get; set; }

        /// <summary>
        /// Gets or sets status
        /// </summary>
        public virtual string Status { get; set; }

        /// <summary>
        /// Gets or sets scanning id
        /// </summary>
        public virtual string ScanningID { get; set; }

        /// <summary>
        /// Gets or sets info
        /// </summary>
        public virtual string Info { get; set; }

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
    /// Represents DIYNetwork entity for NHibernate with the mapping information.
    /// </summary> 
    public class DIYNetworkMap : ClassMap<DIYNetwork>
    {
        #region Constructor

        /// <summary>
        /// Initialize a new instance of the <see cref="DIYNetworkMap"/> class.
        /// </summary>
        public DIYNetworkMap()
            : base()
        {
            // Generated long key. DIYType and ScanningID are plain columns with no uniqueness, so
            // one scan may have several rows.
            Id(x => x.Id);
            Map(x => x.DIYType);
            Map(x => x.Status);
            Map(x => x.ScanningID);
            // Info is an unconstrained string column with no length set, so it gets the provider's
            // default string column size.
            Map(x => x.Info);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
        }
        #endregion
    }
}
