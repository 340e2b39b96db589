namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    using FluentNHibernate.Mapping;
    using System;

    /// <summary>
    /// Represents MyAccountDetails entity for Io layer
    /// </summary>
    [Serializable]
    public class MyAccountDetails : ISupportAssistIoTEntity
    {
        #region Properties

        /// <summary>
        /// Gets the Id.
        /// </summary>
        public virtual int Id { get; protected set; }

        /// <summary>
        /// Gets or sets Access token
        /// </summary>
        public virtual string AccessToken { get; set; }

        /// <summary>
        /// Gets or sets last token modified time
        /// </summary>
        public virtual DateTime ModifiedTime { get; set; }

        /// <summary>
        /// Gets or sets last token modified time in Unix format
        /// </summary>
        public virtual long ModifiedTimeUnixFormat { get; set; }

        /// <summary>
        /// Gets or sets Refresh token
        /// </summary>
        public virtual string RefreshToken { get; set; }
        /// <summary>
        /// Gets or sets profile Id
        /// </summary>
        public virtual string ProfileId { get; set; }

        /// <summary>
        /// Gets or sets tdlink status
        /// </summary>
        public virtual bool IsTDAccount { get; set; }
        
        /// <summary>
        /// Gets or sets the refresh token modified time
        /// </summary>
        public virtual long RefreshTokenModifiedTime { get; set; }
        #endregion
    }
    
    /// <summary>
    /// Represents MyAccountDetails entity for NHibernate with the mapping information.
    /// </summary>
    public class MyAccountDetailsMap : ClassMap<MyAccountDetails>
    {
        public MyAccountDetailsMap()
            : base()
        {
            // Generated int key. Nothing in the mapping limits the table to a single account row.
            Id(x => x.Id);
            // Tokens are stored as plain string columns. The mapping does not encrypt them.
            Map(x => x.AccessToken);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
            Map(x => x.RefreshToken);
            Map(x => x.ProfileId);
            Map(x => x.IsTDAccount);
            // RefreshTokenModifiedTime is a long only, while ModifiedTime for the access token is
            // stored both as a DateTime and as a long.
            Map(x => x.RefreshTokenModifiedTime);
        }
    }
}
