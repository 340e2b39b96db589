/*
 * Maps a region with its name and an eagerly loaded link to an OutOfPlanDetails row.
 */
using System;
using FluentNHibernate.Mapping;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class RegionDetails : ISupportAssistIoTEntity
    {
        /// <summary>
        /// RegionId has a public setter, so the caller can set the identifier, unlike the protected
        /// ids elsewhere in this namespace.
        /// </summary>
        public virtual long RegionId { get; set; }
        public virtual string RegionName { get; set; }
        public virtual OutOfPlanDetails OutOfPlanDetails { get; set; }

    }

    /// <summary>
    /// The map class for the RegionDetails class
    /// </summary>
    public class RegionDetailsMap : ClassMap<RegionDetails>
    {
        public RegionDetailsMap()
        {
            this.Id(x => x.RegionId);
            this.Map(x => x.RegionName);
            // Not.LazyLoad fetches the OutOfPlanDetails row whenever a region is loaded.
            this.References(x => x.OutOfPlanDetails).Not.LazyLoad();
        }
    }
}
