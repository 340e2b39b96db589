// The inputs the agent core hands its server calls: registration with the phone-home server and the
// recommendation/case requests of the alert flow (used by 033 and the handlers, 039).
namespace Torritix.Services.SupportAssist.SupportAssistDTO
{
    using System.Collections.Generic;
    using Torritix.Services.SupportAssist.DomainModel;

    /// <summary>
    /// Contacts, device and registration state for a register, update-contacts or de-register call.
    /// </summary>
    public class PhoneHomeServerDto
    {
        public CustomerContact PrimaryContact { get; set; }

        public CustomerContact SecondaryContact { get; set; }

        public DeviceDetails DeviceDetails { get; set; }

        /// <summary>
        /// The registration id the phone-home server gave this device (empty before the first registration).
        /// </summary>
        public string PhoneHomeRegistrationId { get; set; }

        /// <summary>
        /// The account (profile) id the device was registered under.
        /// </summary>
        public string OldProfileId { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public bool IsOneToOne { get; set; }

        public bool isKickStart { get; set; }
    }

    /// <summary>
    /// The alerts of one batch and what the recommendation and case calls need with them.
    /// </summary>
    public class RecommendationDto
    {
        public IEnumerable<Alert> FilteredAlerts { get; set; }

        public string BatchId { get; set; }

        public DeviceDetails Device { get; set; }

        public MyAccountToken Token { get; set; }

        public string AccessToken { get; set; }

        /// <summary>
        /// The file-upload id of the batch's package (empty when nothing was uploaded).
        /// </summary>
        public string FusId { get; set; }

        public string RegistrationId { get; set; }

        public bool IsAnonymousUpload { get; set; }
    }
}
