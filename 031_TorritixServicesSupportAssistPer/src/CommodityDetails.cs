/*
 * Stores named commodities, each linked to one OutOfPlanDetails row through a many-to-one
 * reference.
 */
using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class CommodityDetails : ISupportAssistIoTEntity
    {
        /// <summary>
        /// The id has a public setter, so callers can set it themselves before saving.
        /// </summary>
        public virtual long CommodityId { get; set; }
        public virtual string CommodityName { get; set; }
        public virtual OutOfPlanDetails OutOfPlanDetails { get; set; }
    }

    public class CommodityDetailsMap : ClassMap<CommodityDetails>
    {
        public CommodityDetailsMap()
        {
            this.Id(x => x.CommodityId);
            this.Map(x => x.CommodityName);
            // Not.LazyLoad loads the linked OutOfPlanDetails along with the commodity instead of
            // as a proxy.
            this.References(x => x.OutOfPlanDetails).Not.LazyLoad();
        }
    }
}
