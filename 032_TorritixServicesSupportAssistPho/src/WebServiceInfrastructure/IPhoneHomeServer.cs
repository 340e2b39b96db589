using System.Collections.Generic;
using System.Diagnostics;
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// The phone home server over SOAP (PhoneHomeServer): registration, contacts, recommendations and
    /// cases of the device. Failures are logged and come back as null, empty or false.
    /// </summary>
    public interface IPhoneHomeServer
    {
        /// <summary>
        /// Registers the contacts and the device; returns the registration id (empty on failure).
        /// </summary>
        string Register(CustomerContact primaryContact, CustomerContact secondaryContact, string accessToken, bool isOneToOne, DeviceDetails deviceDetails, bool isTechDirectUser, string providerType = "", string agentBuild = "");

        /// <summary>
        /// De-registers the device; true when the server took it.
        /// </summary>
        bool DeRegister(string profileId, string registrationId, DeviceDetails deviceDetails);

        /// <summary>
        /// Updates the contacts of a registration; returns the registration id (empty on failure).
        /// </summary>
        string UpdateContacts(CustomerContact primaryContact, CustomerContact secondaryContact, string prevCompany, string prevEmail, string prevPhoneNumber, string accessToken, DeviceDetails deviceDetails, string registrationId, string profileId, string providerType = "");

        /// <summary>
        /// The registered primary and secondary contacts.
        /// </summary>
        List<CustomerContact> GetContacts(string accessToken, DeviceDetails deviceDetails);

        /// <summary>
        /// The cases the server holds for the device.
        /// </summary>
        IEnumerable<CaseDetails> CaseQuery(string registrationId, DeviceDetails deviceDetails);

        /// <summary>
        /// The alerts with their recommendation details filled from the server's answer.
        /// </summary>
        IEnumerable<Alert> GetRecommendation(IEnumerable<Alert> alerts, string batchId, string accessToken, string registrationId, DeviceDetails deviceDetails, string fusId, bool isAnonymousUpload, out ResponseDetails response);

        /// <summary>
        /// Opens cases for the alerts; the server's answer for each.
        /// </summary>
        IEnumerable<CaseDetails> CreateCase(CustomerContact primaryContact, CustomerContact secondaryContact, IEnumerable<Alert> alerts, bool isTechDirectUser, bool isOneToOne, string registrationId, DeviceDetails deviceDetails, string accessToken, string fusId, bool isAnonymousUpload = false);

        /// <summary>
        /// Writes an entry to the Windows event log under the given source.
        /// </summary>
        void WriteInfoToEventLog(string source, string message, EventLogEntryType type, int eventId, short category, byte[] rawData);
    }
}
