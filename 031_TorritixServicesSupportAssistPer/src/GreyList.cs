namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    using FluentNHibernate.Mapping;
    using System;

    /// <summary>
    ///  IO entity for GreyList.
    /// </summary>
    [Serializable]
    public class GreyList : ISupportAssistIoTEntity
    {
        #region Public Properties

        /// <summary>
        /// Gets ID
        /// </summary>
        public virtual long ID { get; protected set; }

        /// <summary>
        /// Gets or sets DriverID
        /// </summary>
        public virtual int DriverId { get; set; }

        /// <summary>
        /// Gets or sets Status
        /// </summary>
        public virtual string Status { get; set; }

        /// <summary>
        /// Gets or sets ModifiedTime
        /// </summary>
        public virtual DateTime ModifiedTime { get; set; }

        /// <summary>
        /// Gets or sets ModifiedTimeUnixFormat
        /// </summary>
        public virtual long ModifiedTimeUnixFormat { get; set; }
        #endregion
    }

    /// <summary>
    /// Represents GreyList entity for NHibernate with the mapping information.
    /// </summary>
    public class GreyListMap : ClassMap<GreyList>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GreyListMap"/> class.
        /// </summary>
        public GreyListMap()
            : base()
        {
            // Generated key. DriverId is not unique here, so the same driver can appear more than
            // once.
            Id(x => x.ID);
            // DriverId is a plain int with no reference mapping, so the database keeps no foreign
            // key for it.
            Map(x => x.DriverId);
            Map(x => x.Status);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
        }
    }
}
