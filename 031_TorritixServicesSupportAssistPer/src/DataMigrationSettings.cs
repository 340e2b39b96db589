using System;
using FluentNHibernate.Mapping;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// Entity to hold the information of all user settings
    /// </summary>
    [Serializable]
    public class DataMigrationSettings : ISupportAssistIoTEntity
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
        /// SuccessSettingsCount which represent the number of setting entries found successfull.
        /// </summary>
        public virtual int SuccessSettingsCount { get; set; }

        /// <summary>
        /// SkippedSettingsCount which represent the Skipped settings entries found unsuccessfull
        /// </summary>
        public virtual int SkippedSettingsCount { get; set; }

        /// <summary>
        /// DataTransferredInBytes which represent the data migrated out or in 
        /// </summary>
        public virtual long DataTransferredInBytes { get; set; }

        #endregion
    }

    /// <summary>
    /// Class to hold the Schema mapping for DataMigrationSettings Table using NHibernate
    /// </summary>
    public class DataMigrationSettingsMap : ClassMap<DataMigrationSettings>
    {
        /// <summary>
        /// Consteucture to map to DB table
        /// </summary>
        public DataMigrationSettingsMap()
        {
            // The Id is database-generated, so it is only set once the row has been saved.
            this.Id(x => x.Id);
            // This string is independent of the DataMigration reference below; nothing in the
            // mapping keeps the two in agreement.
            this.Map(x => x.DataMigrationId);
            this.Map(x => x.SuccessSettingsCount);
            this.Map(x => x.SkippedSettingsCount);
            this.Map(x => x.DataTransferredInBytes);
            // The parent DataMigration is loaded eagerly, so it can still be read after Complete
            // or Rollback has disposed the session.
            this.References(x => x.DataMigration).Not.LazyLoad();
        }
    }
}
