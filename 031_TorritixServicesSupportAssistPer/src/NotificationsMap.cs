/*
 * Describes how Notification objects are persisted through FluentNHibernate, and supplies a
 * serializable holder for a list of them. NotificationsMap declares the identifier and plain
 * columns only. NotificationDefinations is not mapped here and only wraps the list.
 */
using System.Collections.Generic;
using FluentNHibernate.Mapping;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    public class NotificationsMap : ClassMap<Notification>
    {
        public NotificationsMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.Name);
            this.Map(x => x.Priority);
            this.Map(x => x.TitleId);
            this.Map(x => x.DescriptionID);
            this.Map(x => x.IsActionable);
            this.Map(x => x.IsPreWIn10);
            this.Map(x => x.IsWin10);
            this.Map(x => x.IsTrayIcon);
            this.Map(x => x.IsActionCentre);
            this.Map(x => x.PersistanceDuration);
            this.Map(x => x.SnoozingDuration);
            this.Map(x => x.IsShowPopup);
            this.Map(x => x.IsFromPcDr);
            this.Map(x => x.IsShowTakeOverNotification);
        }
    }

    [System.Serializable]
    public class NotificationDefinations
    {
        public NotificationDefinations()
        {
            // Starting with an empty list lets callers add items right after construction. The
            // public setter can still replace the list, including with null.
            Notifications = new List<Notification>();
        }

        public List<Notification> Notifications { get; set; }
    }
}
