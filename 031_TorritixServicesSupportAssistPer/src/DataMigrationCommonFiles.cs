using System;
using FluentNHibernate.Mapping;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// Entity to hold the information of Common all user files/folder copied
    /// </summary>
    [Serializable]
    public class DataMigrationCommonFiles : ISupportAssistIoTEntity
    {
        #region Properties

        /// <summary>
        /// Id.
        /// </summary>
        public virtual long Id { get; protected set; }

        /// <summary>
        /// DataMigration - This field get the DataMigration information
        /// </summary>
        public virtual DataMigration DataMigration { get; set; }

        /// <summary>
        /// DataMigrationId.
        /// </summary>
        public virtual string DataMigrationId { get; set; }

        /// <summary>
        /// SuccessFileCount which represent the number of success files.
        /// </summary>
        public virtual int SuccessFileCount { get; set; }

        /// <summary>
        /// SkippedFileCount which represent the Skipped file count
        /// </summary>
        public virtual int SkippedFileCount { get; set; }

        /// <summary>
        /// DataTransferredInBytes which represent the total bytes transferred
        /// </summary>
        public virtual long DataTransferredInBytes { get; set; }

        /// <summary>
        /// FileBackedUpOrReplacedCount which represent the number of files Backedup or replacedcount.
        /// </summary>
        public virtual int FileBackedUpOrReplacedCount { get; set; }
        #endregion
    }

    /// <summary>
    /// Class to hold the Schema mapping for DataMigrationCommonFiles Table using NHibernate
    /// </summary>  
    public class DataMigrationCommonFilesMap : ClassMap<DataMigrationCommonFiles>
    {
        /// <summary>
        /// Consteucture to map to DB table
        /// </summary>
        public DataMigrationCommonFilesMap()
        {
            // The Id is database-generated on insert, so the value is only known after the row is
            // saved.
            this.Id(x => x.Id);
            // DataMigrationId is a plain string column mapped separately from the DataMigration
            // reference below, so the two values are kept consistent only by the code that sets
            // them.
            this.Map(x => x.DataMigrationId);
            this.Map(x => x.SuccessFileCount);
            this.Map(x => x.SkippedFileCount);
            this.Map(x => x.DataTransferredInBytes);
            this.Map(x => x.FileBackedUpOrReplacedCount);
            // The reference uses the default foreign-key column, not the string DataMigrationId
            // column above. Not.LazyLoad loads the parent DataMigration together with this row, so
            // it can be read after the session is disposed.
            this.References(x => x.DataMigration).Not.LazyLoad();
        }
    }
}
