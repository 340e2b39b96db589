/*
 * Stores named models, each referring to one OutOfPlanDetails row, laid out the same way as
 * CommodityDetails.
 */
using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class ModelDetails : ISupportAssistIoTEntity
    {
        public virtual long ModelId { get; set; }
        public virtual string ModelName { get; set; }
        public virtual OutOfPlanDetails OutOfPlanDetails { get; set; }
    }

    public class ModelDetailsMap : ClassMap<ModelDetails>
    {
        public ModelDetailsMap()
        {
            this.Id(x => x.ModelId);
            this.Map(x => x.ModelName);
            // Not.LazyLoad fetches the referenced OutOfPlanDetails together with the model rather
            // than as a lazy proxy.
            this.References(x => x.OutOfPlanDetails).Not.LazyLoad();
        }
    }
}
