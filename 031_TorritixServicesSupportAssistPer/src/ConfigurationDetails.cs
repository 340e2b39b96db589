namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    using FluentNHibernate.Mapping;
    using System;

    /// <summary>
    /// Represents configuration details entity for io layer
    /// </summary>
    [Serializable]
    public class ConfigurationDetails : ISupportAssistIoTEntity
    {
        #region Public Properties

        /// <summary>
        /// Gets the Id.
        /// </summary>
        public virtual long Id { get; protected set; }

        /// <summary>
        /// Gets or sets the config type
        /// </summary>
        public virtual string ConfigType { get; set; }

        /// <summary>
        ///  Gets or sets the model name
        /// </summary>
        public virtual string ModelName { get; set; }

        /// <summary>
        /// Gets or sets the term extension
        /// </summary> 
        public virtual double TermExtenstion { get; set; }
        #endregion
    }

    /// <summary>
    /// Represents ConfigurationDetails entity for NHibernate with the mapping
    /// </summary>
    public class ConfigurationDetailsMap : ClassMap<ConfigurationDetails>
    {
        public ConfigurationDetailsMap()
            : base()
        {
            // Uses a generated long key, so more than one row may share the same ConfigType and
            // ModelName.
            Id(x => x.Id);
            Map(x => x.ConfigType);
            Map(x => x.ModelName);
            // The property name keeps its spelling, TermExtenstion, and the column name follows
            // it. Renaming the property would point it at a different column.
            Map(x => x.TermExtenstion);
        }
    }


}
