namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    using Torritix.Services.SupportAssist.UtilityFiles;
    using FluentNHibernate.Mapping;
    using System;

    /// <summary>
    /// Represents NotificationQueue entity for IO layer.
    /// </summary>
    [Serializable]
    public class NotificationQueue : ISupportAssistIoTEntity
    {
        #region Properties

        /// <summary>
        /// Gets the queue Id of the notification in the notification queue.
        /// </summary>
        public virtual long QueueId { get; protected set; }

        /// <summary>
        /// Gets or sets the notification for this queue.
        /// </summary>
        public virtual Notification NotificationType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the notification is clicked.
        /// </summary>
        public virtual bool IsClicked { get; set; }

        /// <summary>
        /// Gets or sets the status of the notification.
        /// </summary>
        public virtual ENotificationStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the created date of the notification.
        /// </summary>
        public virtual DateTime CreatedDate { get; set; }

        /// <summary>
        /// Gets or sets the created date of the notification in Unix format.
        /// </summary>
        public virtual long CreatedDateUnixFormat { get; set; }

        /// <summary>
        /// Gets or sets the last modified time. 
        /// </summary>
        public virtual DateTime ModifiedTime { get; set; }

        /// <summary>
        /// Gets or sets the last modified time in Unix format. 
        /// </summary>
        public virtual long ModifiedTimeUnixFormat { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether notification has been shown to the user.
        /// </summary>
        public virtual bool IsShownToUser { get; set; }

        /// <summary>
        /// Gets or sets the Id of the SupportAssist session which queued the notification.
        /// </summary>
        public virtual string SessionId { get; set; }
        #endregion

    }
    /// <summary>
    /// Represents NotificationQueue entity for NHibernate with the mapping information.
    /// </summary>
    public class NotificationQueueMap : ClassMap<NotificationQueue>
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationQueueMap"/> class.
        /// </summary>
        public NotificationQueueMap()
            : base()
        {
            // QueueId is generated and gives each queued notification its own row, even when the
            // same Notification is queued more than once.
            Id(x => x.QueueId);
            Map(x => x.IsClicked);
            // Enum property: by FluentNHibernate's default it is stored as the enum name string,
            // so renaming an ENotificationStatus member stops existing rows from loading.
            Map(x => x.Status);
            Map(x => x.CreatedDate);
            Map(x => x.CreatedDateUnixFormat);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
            // IsShownToUser and IsClicked are separate flags, and nothing here links one to the
            // other.
            Map(x => x.IsShownToUser);
            // SessionId is a plain string with no reference, so queue entries are not tied to any
            // session table.
            Map(x => x.SessionId);
            // Many-to-one to Notification, fetched eagerly. No class map for Notification is
            // defined in this file.
            References(x => x.NotificationType).Not.LazyLoad();
        }
        #endregion
    }
}
