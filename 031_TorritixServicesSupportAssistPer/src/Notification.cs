namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    using System;

    /// <summary>
    /// Represents Notification entity for IO layer.
    /// </summary>
    [Serializable]
    public class Notification : ISupportAssistIoTEntity
    {
        #region Properties

        /// <summary>
        /// Gets or sets the notification Id.
        /// </summary>
        public virtual long Id { get; set; }

        /// <summary>
        /// Gets or sets the notification name.
        /// </summary>
        public virtual string Name { get; set; }
        
        /// <summary>
        /// Gets or sets the priority of the notification.
        /// </summary>
        public virtual int Priority { get; set; }

        /// <summary>
        /// Gets or sets the unique Id of the notification title string.
        /// </summary>
        public virtual string TitleId { get; set; }

        /// <summary>
        /// Gets or sets the unique Id of the notification description string.
        /// </summary>
        public virtual string DescriptionID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the notification is actionable or informational only.
        /// </summary>
        public virtual bool IsActionable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether preWin10 notification is enabled.
        /// </summary>
        public virtual bool IsPreWIn10 { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether win 10 notification is enabled.
        /// </summary>
        public virtual bool IsWin10 { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether tray icon notification is enabled.
        /// </summary>
        public virtual bool IsTrayIcon { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether action centre is enabled.
        /// </summary>
        public virtual bool IsActionCentre { get; set; }
        
        /// <summary>
        /// Gets or sets the action centre persist session duration.
        /// </summary>
        public virtual int PersistanceDuration { get; set; }
        
        /// <summary>
        /// Gets or sets the action centre snoozing session duration.
        /// </summary>
        public virtual int SnoozingDuration { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether the popup should be shown for the notification.
        /// </summary>
        public virtual bool IsShowPopup { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether worker UI launch is made through PC doctor
        /// </summary>
        public virtual bool IsFromPcDr { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether TakeOverWorker notification should be shown or not.
        /// </summary>
        public virtual bool IsShowTakeOverNotification { get; set; }
        #endregion
    }

}
