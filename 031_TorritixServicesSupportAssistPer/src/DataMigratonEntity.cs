using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// Entity which when meant to store the value of DataMigration
    /// </summary>
    [Serializable]
    public class DataMigration : ISupportAssistIoTEntity
    {
        /// <summary>
        /// Data ID
        /// </summary>
        public virtual string Id { get; set; }

        /// <summary>
        /// ComponentType is the type of data we migrate
        /// </summary>
        public virtual string ComponentType { get; set; }

        /// <summary>
        /// Source PC is the IP address of the PC which the data migrates from
        /// </summary>
        public virtual string SourcePC { get; set; }

        /// <summary>
        /// Start date is the migration initiation time unix value
        /// </summary>
        public virtual long StartDate { get; set; }

        /// <summary>
        /// End date is the migration completion time unix value
        /// </summary>
        public virtual long EndDate { get; set; }

        /// <summary>
        /// MigrationStatus is the status of the migration
        /// </summary>
        public virtual string MigrationStatus { get; set; }

        /// <summary>
        /// Elapsed time value.
        /// </summary>
        public virtual long TimeElapsedInSeconds { get; set; }
    }

    /// <summary>
    /// Mapping class to map the fields in entity to the database schema
    /// </summary>
    public class DataMigrationMap : ClassMap<DataMigration>
    {
        /// <summary>
        /// Start, end and elapsed time are separate columns. Nothing here keeps
        /// TimeElapsedInSeconds equal to EndDate minus StartDate, for example 1600 - 1000 = 600.
        /// </summary>
        public DataMigrationMap()
        {
            // Id is a string, so FluentNHibernate's default is an assigned key. The caller must
            // set a unique Id before saving, and a duplicate clashes on insert.
            this.Id(x => x.Id);
            this.Map(x => x.ComponentType);
            this.Map(x => x.SourcePC);
            this.Map(x => x.StartDate);
            this.Map(x => x.EndDate);
            this.Map(x => x.MigrationStatus);
            this.Map(x => x.TimeElapsedInSeconds);
        }
    }
}
