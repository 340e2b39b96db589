using System.Runtime.Serialization;

namespace Torritix.Services.SupportAssist.PhoneHomeServer
{
    /// <summary>
    /// Class to deRegister client/device
    /// </summary>
    [DataContract]
    public class DeRegisterDto
    {
        /// <summary>
        /// Client unique identifier
        /// </summary>
        [DataMemberAttribute(Name = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Client type
        /// </summary>
        [DataMemberAttribute(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Client registration status
        /// </summary>
        [DataMemberAttribute(Name = "registrationStatus")]
        public string RegistrationStatus { get; set; }

        /// <summary>
        /// Notes about deregistation
        /// </summary>
        [DataMemberAttribute(Name = "notes")]
        public string Notes { get; set; }

        /// <summary>
        /// IDM access token
        /// </summary>
        [DataMemberAttribute(Name = "idmAccessToken")]
        public string IdmAccessToken { get; set; }

        /// <summary>
        /// Device info
        /// </summary>
        [DataMemberAttribute(Name = "device")]
        public DeviceDto Device { get; set; }
    }
}
