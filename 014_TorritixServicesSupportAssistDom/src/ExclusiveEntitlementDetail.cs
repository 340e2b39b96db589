namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;

    /// <summary>
    /// One exclusive entitlement of the product (service level code, status and period).
    /// </summary>
    [Serializable]
    public class ExclusiveEntitlementDetail
    {
        public string ServiceLevelCode { get; set; }
        public string DisplayName { get; set; }
        public string Status { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
