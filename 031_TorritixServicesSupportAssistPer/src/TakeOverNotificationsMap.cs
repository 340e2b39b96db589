/*
 * Registers with FluentNHibernate how TakeOverNotification is stored: Id marks the key and each
 * Map call binds one property to its own column.
 */
using System;
using FluentNHibernate.Mapping;
using Torritix.Services.SupportAssist.Persistence;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;


namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    public class TakeOverNotificationsMap : ClassMap<TakeOverNotification>
    {
        public TakeOverNotificationsMap()
        {
            Id(x => x.Id);
            Map(x => x.NotificationID);
            Map(x => x.Title);
            Map(x => x.ShortText);
            Map(x => x.Criticality);
            Map(x => x.TriggerTime);
            // Trigger and modified times each get two columns, and nothing here keeps the two in
            // step.
            Map(x => x.TriggerTimeUnixFormat);
            Map(x => x.Type);
            Map(x => x.File);
            Map(x => x.ActionTaken);
            Map(x => x.Category);
            Map(x => x.ModifiedTime);
            Map(x => x.ModifiedTimeUnixFormat);
        }

    }

}
