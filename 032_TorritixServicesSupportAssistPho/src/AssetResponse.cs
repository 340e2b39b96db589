/*
 * Holds one asset of the answer as a data contract, with a nested retail-info object. No member
 * sets a Name, so each serialised key equals the property name, such as serviceTag or retailInfo.
 */
using System.Runtime.Serialization;

namespace Torritix.Services.SupportAssist.PhoneHomeServer
{
    /// <summary>
    /// One asset of the asset service's JSON answer.
    /// </summary>
    [DataContract]
    public class AssetResponse
    {
        [DataMember] public string serviceTag { get; set; }

        [DataMember] public string companyNumber { get; set; }

        [DataMember] public string localChannel { get; set; }

        [DataMember] public string productLOB { get; set; }

        [DataMember] public string productLineDescription { get; set; }

        /// <summary>
        /// Kept as the text received; nothing here parses it into a date.
        /// </summary>
        [DataMember] public string shippedDate { get; set; }

        [DataMember] public RetailInfoResponse retailInfo { get; set; }
    }

    [DataContract]
    public class RetailInfoResponse
    {
        [DataMember] public bool retailTag { get; set; }

        [DataMember] public bool retailTagRegistration { get; set; }
    }
}
