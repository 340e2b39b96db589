using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// Class representing AssetDetails Table
    /// </summary>
    [Serializable]
    public class AssetDetails : ISupportAssistIoTEntity
    {
        /// <summary>
        /// AssetDetails identity: ("ID") which is a (long).
        /// entity to table configured flow is implicit
        /// </summary>
        public virtual long ID { get; protected set; }

        /// <summary>
        /// AssetDetails local channel: ("LocalChannel") which is a ("string").
        /// </summary>
        public virtual string LocalChannel { get; set; }

        /// <summary>
        /// AssetDetails company number: ("CompanyNumber") which is a ("string").
        /// </summary>
        public virtual string CompanyNumber { get; set; }

        /// <summary>
        /// AssetDetails product line of business: ("ProductLOB") which is a ("string").
        /// </summary>
        public virtual string ProductLOB { get; set; }

        /// <summary>
        /// AssetDetails shipped date: ("ShippedDate") which is a (long).
        /// </summary>
        public virtual long ShippedDate { get; set; }

        /// <summary>
        /// AssetDetails product line description: ("ProductLineDesc") which is a ("string").
        /// </summary>
        public virtual string ProductLineDesc { get; set; }

        /// <summary>
        /// AssetDetails retail tag:("RetailTag") which is a (bool).
        /// </summary>
        public virtual bool RetailTag { get; set; }

        /// <summary>
        /// AssetDetails retail tag registration: ("RetailTagRegistration") which is a (bool).
        /// </summary>
        public virtual bool RetailTagRegistration { get; set; }

        /// <summary>
        /// AssetDetails modified time: ("ModifiedTimeUnixFormat") which is a (long).
        /// </summary>
        public virtual long ModifiedTimeUnixFormat { get; set; }
    }

    /// <summary>
    /// Class to hold the Schema mapping for AssetDetails Table using NHibernate
    /// </summary>
    public class AssetDetailsMap : ClassMap<AssetDetails>
    {
        /// <summary>
        /// Constructor to map to DB table
        /// </summary>
        public AssetDetailsMap()
        {
            // With no generator given, Fluent NHibernate's default for a long Id is
            // native/identity, so SQLite assigns ID on insert. The setter is protected so callers
            // cannot assign it themselves.
            this.Id(x => x.ID);
            this.Map(x => x.LocalChannel);
            this.Map(x => x.CompanyNumber);
            this.Map(x => x.ProductLOB);
            // ShippedDate is stored as a long, not a DateTime, so whatever encoding the writer
            // uses is preserved as-is and must match what readers expect.
            this.Map(x => x.ShippedDate);
            this.Map(x => x.ProductLineDesc);
            this.Map(x => x.RetailTag);
            this.Map(x => x.RetailTagRegistration);
            this.Map(x => x.ModifiedTimeUnixFormat);
        }
    }
}
