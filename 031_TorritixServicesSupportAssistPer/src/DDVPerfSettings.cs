/*
 * Holds a performance-mode switch together with a period value and several long-valued times, all
 * stored as one table's columns through FluentNHibernate.
 */
using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class DDVPerfSettings:ISupportAssistIoTEntity
    {
        public virtual long ID { get; protected set; }
        public virtual bool PerformanceModeEnabled { get; set; }
        /// <summary>
        /// sbyte limits PeriodInWeek to the range -128 through 127.
        /// </summary>
        public virtual sbyte PeriodInWeek { get; set; }
        /// <summary>
        /// These three times are kept as raw long values, so any conversion to a date happens
        /// outside this entity.
        /// </summary>
        public virtual long SettingUpdatedOn { get; set; }
        public virtual long LastSummaryFileUploaded { get; set; }
        public virtual long ApplyTime { get; set; }
    }

    public class DDVPerfSettingsMap : ClassMap<DDVPerfSettings>
    {
        public DDVPerfSettingsMap()
        {
            this.Id(x => x.ID);
            this.Map(x => x.PerformanceModeEnabled);
            this.Map(x => x.PeriodInWeek);
            this.Map(x => x.SettingUpdatedOn);
            this.Map(x => x.LastSummaryFileUploaded);
            this.Map(x => x.ApplyTime);
            
        }
    }
}
