/*
 * Holds a system age and its last modification time, which both ModelDetails and CommodityDetails
 * point to through their references.
 */
using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class OutOfPlanDetails : ISupportAssistIoTEntity
    {
        public virtual long Id { get; set; }
        public virtual int SystemAge { get; set; }
        /// <summary>
        /// The time is kept twice, as a DateTime and as a long, and both are mapped, so updating
        /// only one leaves them out of step.
        /// </summary>
        public virtual DateTime ModifiedTime { get; set; }
        public virtual long ModifiedTimeUnixFormat { get; set; }
    }

    public class OutOfPlanDetailsMap : ClassMap<OutOfPlanDetails>
    {
        public OutOfPlanDetailsMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.SystemAge);
            this.Map(x => x.ModifiedTime);
            this.Map(x => x.ModifiedTimeUnixFormat);
        }
    }
}
