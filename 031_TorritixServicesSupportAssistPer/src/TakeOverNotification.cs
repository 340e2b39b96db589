/*
 * Defines the data held for a take-over notification: its id, title, short text, criticality,
 * trigger time, type, file, action taken, category and modification time.
 */
using System;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class TakeOverNotification : ISupportAssistIoTEntity
    {
        public virtual long Id { get; protected set; }
        public virtual string NotificationID { get; set; }
        public virtual string Title { get; set; }
        public virtual string ShortText { get; set; }
        /// <summary>
        /// Criticality is a bare int with no range check here.
        /// </summary>
        public virtual int Criticality { get; set; }
        public virtual DateTime TriggerTime { get; set; }
        /// <summary>
        /// TriggerTime and TriggerTimeUnixFormat are separate properties, and neither is computed
        /// from the other.
        /// </summary>
        public virtual long TriggerTimeUnixFormat { get; set; }
        public virtual string Type { get; set; }
        public virtual string File { get; set; }
        /// <summary>
        /// ActionTaken and Category use enum types from the UtilityFiles namespace, so their
        /// allowed values come from those enums.
        /// </summary>
        public virtual EActionTaken ActionTaken { get; set; }
        public virtual ETakeOverNotification Category { get; set; }
        public virtual DateTime ModifiedTime { get; set; }
        public virtual long ModifiedTimeUnixFormat { get; set; }
    }
}
