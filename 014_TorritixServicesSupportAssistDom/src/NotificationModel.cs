namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    using Torritix.Services.SupportAssist.UtilityFiles;

    /// <summary>
    /// Model class for notification
    /// </summary>
    [Serializable]
    public class NotificationModel
    {
        /// <summary>
        /// Gets or sets queue id
        /// </summary>
        public long QueueId
        {
            // Queue id is a long defaulting to 0.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets name
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets priority
        /// </summary>
        public int Priority
        {
            // Priority is an int with no range enforced here.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets title Id
        /// </summary>
        public string TitleId
        {
            // Title and description hold ids rather than display text.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets description id
        /// </summary>
        public string DescriptionID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether is actionable
        /// </summary>
        public bool IsActionable
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether is pre W in10
        /// </summary>
        public bool IsPreWIn10
        {
            // IsPreWIn10 and IsWin10 are independent flags; both may be set or clear.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether is win10
        /// </summary>
        public bool IsWin10
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether is tray Icon
        /// </summary>
        public bool IsTrayIcon
        {
            // Tray icon and action center flags are independent.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether is in action center
        /// </summary>
        public bool IsActionCenter
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets persistence duration
        /// </summary>
        public int PersistanceDuration
        {
            // Persistence and snooze durations are ints with no unit fixed by the model.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets snoozing duration
        /// </summary>
        public int SnoozingDuration
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether is show popup
        /// </summary>
        public bool IsShowPopup
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether is clicked
        /// </summary>
        public bool IsClicked
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets status
        /// </summary>
        public ENotificationStatus Status
        {
            // Status uses the ENotificationStatus enum.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets created date
        /// </summary>
        public DateTime CreatedDate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets modified date
        /// </summary>
        public DateTime ModifiedDate
        {
            // Both dates are DateTime.MinValue when never set.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether is from PCDr
        /// </summary>
        public bool IsFromPcDr
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether is shown to user
        /// </summary>
        public bool IsShownToUser
        {
            // False by default.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets type id
        /// </summary>
        public long TypeId
        {
            // Type id is a long.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets session id
        /// </summary>
        public string SessionId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether is show take over notification
        /// </summary>
        public bool IsShowTakeOverNotification
        {
            // False by default.
            get;
            set;
        }
    }
}
