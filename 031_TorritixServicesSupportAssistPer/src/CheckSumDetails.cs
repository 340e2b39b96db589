using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// Entity which when meant to store the value of CheckSum
    /// </summary>
    [Serializable]
    public class CheckSumDetails : ISupportAssistIoTEntity
    {
        /// <summary>
        /// CheckSum ID
        /// </summary>
        public virtual long ID { get; protected set; }

        /// <summary>
        /// CheckSum types - None, CheckSumAlgorithm and ClientIPAddress
        /// </summary>
        public virtual string Type { get; set; }

        /// <summary>
        /// CheckSum value 
        /// </summary>
        public virtual string CheckSumValue { get; set; }

        /// <summary>
        /// Time when it is modified
        /// </summary>
        public virtual long ModifiedTimeUnixFormat { get; set; }
    }

    /// <summary>
    /// Mapping class to map the fields in entity to the database schema
    /// </summary>
    public class CheckSumDetailsMap : ClassMap<CheckSumDetails>
    {
        /// <summary>
        /// ModifiedTimeUnixFormat is a plain long column, so the caller must fill it. Nothing in
        /// this mapping derives it from a DateTime.
        /// </summary>
        public CheckSumDetailsMap()
        {
            // The protected setter on ID means NHibernate generates the key when the row is first
            // saved.
            this.Id(x => x.ID);
            this.Map(x => x.Type);
            this.Map(x => x.CheckSumValue);
            this.Map(x => x.ModifiedTimeUnixFormat);
        }
    }
}
