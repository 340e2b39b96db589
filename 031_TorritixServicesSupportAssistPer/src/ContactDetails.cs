namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    using FluentNHibernate.Mapping;
    using System;

    /// <summary>
    /// Represents contact details entity for io layer
    /// </summary>
    [Serializable]
    public class ContactDetails : ISupportAssistIoTEntity
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the Type
        /// </summary>
        public virtual string Type { get; set; }

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        public virtual string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        public virtual string LastName { get; set; }

        /// <summary>
        /// Gets or sets the primary email.
        /// </summary>
        public virtual string PrimaryEmail { get; set; }

        /// <summary>
        /// Gets or sets the alternate email.
        /// </summary>
        public virtual string AlternateEmail { get; set; }

        /// <summary>
        /// Gets or sets the primary phone.
        /// </summary>
        public virtual string PrimaryPhone { get; set; }

        /// <summary>
        /// Gets or sets the alternate phone.
        /// </summary>
        public virtual string AlternatePhone { get; set; }

        /// <summary>
        /// Gets or sets the prefered contact method.
        /// </summary>
        public virtual string PreferedMethod { get; set; }

        /// <summary>
        /// Gets or sets the prefered contact time.
        /// </summary>
        public virtual string PreferedContactTime { get; set; }

        /// <summary>
        /// Gets or sets the time zone.
        /// </summary>
        public virtual string TimeZone { get; set; }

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
    /// Represents ContactDetails entity for NHibernate with the mapping
    /// </summary>
    public class ContactDetailsMap : ClassMap<ContactDetails>
    {
        public ContactDetailsMap()
            : base()
        {
            // Type is an assigned string key, so there is at most one contact row per Type value.
            // The caller must set Type before saving. NHibernate cannot generate it.
            Id(x => x.Type).GeneratedBy.Assigned();
            Map(x => x.FirstName);
            Map(x => x.LastName);
            Map(x => x.PrimaryEmail);
            Map(x => x.AlternateEmail);
            Map(x => x.PrimaryPhone);
            Map(x => x.AlternatePhone);
            Map(x => x.PreferedMethod);
            Map(x => x.PreferedContactTime);
            Map(x => x.TimeZone);
            // ModifiedTime and ModifiedTimeUnixFormat are both stored. Nothing in this mapping
            // keeps them consistent.
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
        }
    }
}
