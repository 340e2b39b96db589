namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Remote Command Hardware Scan Details
    /// </summary>
    [DataContract]
    public class RemoteCommandHardwareScanDetails
    {
        /// <summary>
        /// Gets or sets hardware scan result
        /// </summary>
        [DataMember(Name = "overallScanResult")]
        public string OverallScanResult
        {
            // Kept as text rather than an enum, so any value the back end sends is accepted.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Device Test Summary
        /// </summary>
        [DataMember(Name = "deviceTestDetails")]
        public IList<DeviceTestDetails> DeviceTestSummary
        {
            // Serialized as "deviceTestDetails" although the property is named DeviceTestSummary.
            get;
            set;
        }
    }
}
