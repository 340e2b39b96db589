/*
 * Describes the warranty service's JSON answer as data contracts: each WarratyResponse carries one
 * service tag with two lists of EntitlementResponse entries, and every member's wire name is its
 * property name, so the lower-case spelling must match the JSON keys exactly.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi
{
    /// <summary>
    /// One service tag of the warranty service's JSON answer (the name is spelt as its users spell it).
    /// </summary>
    [DataContract]
    public class WarratyResponse
    {
        [DataMember] public string serviceTag { get; set; }

        [DataMember] public List<EntitlementResponse> entitlements { get; set; }

        [DataMember] public List<EntitlementResponse> exclusiveEntitlements { get; set; }
    }

    /// <summary>
    /// Every field, dates and flags included, is a string, so nothing is parsed or checked on
    /// deserialization, and a key missing from the JSON leaves its property null.
    /// </summary>
    [DataContract]
    public class EntitlementResponse
    {
        [DataMember] public string type { get; set; }

        [DataMember] public string displayName { get; set; }

        [DataMember] public string startDate { get; set; }

        [DataMember] public string endDate { get; set; }

        [DataMember] public string subscriptionEnabled { get; set; }

        [DataMember] public string regionId { get; set; }

        [DataMember] public string buId { get; set; }

        [DataMember] public string serviceLevelCode { get; set; }

        [DataMember] public string statusDescription { get; set; }

        [DataMember] public string status { get; set; }
    }
}
