using FluentNHibernate.Mapping;
using System;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// Entity which when meant to store the value of ExclusiveEntitlementDetails
    /// </summary>
    [Serializable]
    public class ExclusiveEntitlementDetails : ISupportAssistIoTEntity
    {
        /// <summary>
        /// ExclusiveEntitlement ID
        /// </summary>
        public virtual int Id { get; protected set; }

        /// <summary>
        /// ExclusiveEntitlementDetails - warranty it belongs to
        /// </summary>
        public virtual WarrantyDetails Warranty { get; set; }
        
        /// <summary>
        /// Exclusive Entitlement - StartDate 
        /// </summary>
        public virtual string StartDate { get; set; }

        /// <summary>
        /// Exclusive Entitlement - EndDate 
        /// </summary>
        public virtual string EndDate { get; set; }

        /// <summary>
        /// Exclusive Entitlement - serviceLevelCode 
        /// </summary>
        public virtual string ServiceLevelCode { get; set; }

        /// <summary>
        /// Exclusive Entitlement - displayName 
        /// </summary>
        public virtual string DisplayName { get; set; }
        
        /// <summary>
        /// Exclusive Entitlement - status 
        /// </summary>
        public virtual string Status { get; set; }


    }

    /// <summary>
    /// Mapping class to map the fields in entity to the database schema
    /// </summary>
    public class ExclusiveEntitlementDetailsMap : ClassMap<ExclusiveEntitlementDetails>
    {
        /// <summary>
        /// StartDate and EndDate are stored as strings, so their format is whatever the caller
        /// writes. They sort as text, not as dates.
        /// </summary>
        public ExclusiveEntitlementDetailsMap()
        {
            // The Id is an int here while most entities use long, so it has a smaller range.
            this.Id(x => x.Id);
            this.Map(x => x.StartDate);
            this.Map(x => x.EndDate);
            this.Map(x => x.ServiceLevelCode);
            this.Map(x => x.DisplayName);
            this.Map(x => x.Status);
            // Many-to-one reference to WarrantyDetails, loaded eagerly. The foreign key column
            // takes FluentNHibernate's default name, derived from the property name Warranty.
            this.References(x => x.Warranty).Not.LazyLoad();
        }
    }
}
