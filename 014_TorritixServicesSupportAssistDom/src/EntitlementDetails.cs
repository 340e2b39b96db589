namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    using Torritix.Services.SupportAssist.UtilityFiles;

    /// <summary>
    /// The data-migration (CDM) entitlement.
    /// </summary>
    public class CDMSubscription : ExclusiveEntitlementDetail
    {
    }

    /// <summary>
    /// The active software-support (DSS) entitlement.
    /// </summary>
    public class DSSSubscription : ExclusiveEntitlementDetail
    {
    }

    /// <summary>
    /// A warranty as the UI lists it, dates already formatted.
    /// </summary>
    public class DisplayWarranty
    {
        public DisplayWarranty(string displayName, string startDate, string expiryDate, string serviceLevelCode, EWarrantyStatus status)
        {
            this.DisplayName = displayName;
            this.StartDate = startDate;
            this.ExpiryDate = expiryDate;
            this.ServiceLevelCode = serviceLevelCode;
            this.Status = status;
        }

        public string DisplayName { get; set; }
        public string StartDate { get; set; }
        public string ExpiryDate { get; set; }
        public string ServiceLevelCode { get; set; }
        public EWarrantyStatus Status { get; set; }
    }

    /// <summary>
    /// Sales details of this system (channel, line of business, ship date, retail tag).
    /// </summary>
    public class AssetDetails
    {
        public string CompanyNumber { get; set; }
        public string LocalChannel { get; set; }
        public string ProductLOB { get; set; }
        public string ProductLineDescription { get; set; }
        public DateTime ShippedDate { get; set; }
        public RetailInfo RetailInfo { get; set; }
    }

    public class RetailInfo
    {
        public RetailInfo(bool retailTag, bool retailTagRegistration)
        {
            this.RetailTag = retailTag;
            this.RetailTagRegistration = retailTagRegistration;
        }

        public bool RetailTag { get; set; }
        public bool RetailTagRegistration { get; set; }
    }
}
