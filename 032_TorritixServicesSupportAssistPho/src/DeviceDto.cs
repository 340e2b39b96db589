using System.Runtime.Serialization;

namespace Torritix.Services.SupportAssist.PhoneHomeServer
{
    /// <summary>
    /// Device information
    /// </summary>
    [DataContract]
    public class DeviceDto
    {
        /// <summary>
        /// Device service tag
        /// </summary>
        [DataMemberAttribute(Name = "serviceTag")]
        public string ServiceTag { get; set; }

        /// <summary>
        /// device Serial Number
        /// </summary>
        [DataMemberAttribute(Name = "serialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// device Manufacturer code
        /// </summary>
        [DataMemberAttribute(Name = "manufacturerCode")]
        public string ManufacturerCode { get; set; }

        /// <summary>
        /// Device type
        /// </summary>
        [DataMemberAttribute(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Device name
        /// </summary>
        [DataMemberAttribute(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Device IP Address
        /// </summary>
        [DataMemberAttribute(Name = "ip")]
        public string IpAddress { get; set; }

        /// <summary>
        /// Device Model
        /// </summary>
        [DataMemberAttribute(Name = "model")]
        public string Model { get; set; }

        /// <summary>
        /// Device OS
        /// </summary>
        [DataMemberAttribute(Name = "os")]
        public string OperatingSystem { get; set; }

        /// <summary>
        /// Device Family
        /// </summary>
        [DataMemberAttribute(Name = "family")]
        public string Family { get; set; }

        /// <summary>
        /// Device Make
        /// </summary>
        [DataMemberAttribute(Name = "make")]
        public string Make { get; set; }

        /// <summary>
        /// Device status
        /// </summary>
        [DataMemberAttribute(Name = "status")]
        public string Status { get; set; }
    }
}
