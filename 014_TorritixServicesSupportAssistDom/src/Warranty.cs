using System;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// This class contains all warranty details
    /// </summary>
    [Serializable]
    public class Warranty
    {
        /// <summary>
        /// Contains info on Warranty status
        /// </summary>
        public EWarrantyStatus Status { get; set; }

        /// <summary>
        /// Contains info about Warranty start date
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Contains info about Warranty expiry date
        /// </summary>
        public DateTime ExpiryDate { get; set; }
        
        /// <summary>
        /// LCP_WARRANTY_UPDT_DT in DATETIME(GMT)
        /// </summary>
        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// warranty display name - List 
        /// </summary>
        public string DisplayName { get ; set; }

        /// <summary>
        /// Whether Subscription is enable or not.
        /// </summary>
        public bool SubscriptionEnabled { get; set; }

        /// <summary>
        /// This property holds the Exclusive Type and expiry date of each entitlement available in product entitlement. 
        /// </summary>
        public List<ExclusiveEntitlementDetail> ExclusiveEntitlements { get; set; }

        /// <summary>
        /// Indicates whether admin rights is there or not
        /// </summary>
        public bool IsElevated { get; set; }
        /// <summary>
        /// Indicates in l30 response whether user is in NA or ROW
        /// </summary>
        public string RegionId  { get; set; }
        /// <summary>
        /// Indicates in l30 response whether user is AAG or APD or NONE
        /// </summary>
        public string BUId {  get; set; }
        /// <summary>
        /// Indicates the service level value of the warranty
        /// </summary>
        public string ServiceLevelCode { get; set; }

        /// <summary>
        /// Indicates the description of the status that code returns.
        /// </summary>
        public string StatusDescription { get; set; }

        /// <summary>
        /// Indicates the code of the status
        /// </summary>
        public string StatusCode { get; set; }
    } 
}
