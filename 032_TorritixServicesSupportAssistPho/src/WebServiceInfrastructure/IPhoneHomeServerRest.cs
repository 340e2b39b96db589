/*
 * Declares the REST counterpart of IPhoneHomeServer: the same registration, contact,
 * recommendation and case calls with slightly different signatures, plus an asset lookup by
 * service tag.
 */
using System.Collections.Generic;
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// The phone home server over REST/JSON (PhoneHomeServerRest), used by the ProManage agent.
    /// </summary>
    public interface IPhoneHomeServerRest
    {
        IEnumerable<CaseDetails> CreateCase(CustomerContact primaryContact, CustomerContact secondaryContact, IEnumerable<Alert> alerts, bool isTechDirectUser, bool isOneToOne, string registrationId, DeviceDetails deviceDetails, string accessToken, string fusId, bool isAnonymousUpload);

        /// <summary>
        /// Unlike the SOAP Register, this takes no agentBuild argument.
        /// </summary>
        string Register(CustomerContact primaryContact, CustomerContact secondaryContact, string accessToken, bool isOneToOne, DeviceDetails deviceDetails, bool isTechDirectUser, string providerType = "");

        /// <summary>
        /// Takes the access token where the SOAP DeRegister takes a profile id.
        /// </summary>
        bool DeRegister(string accessToken, string phoneHomeServerRegistrationId, DeviceDetails deviceDetails);

        List<CustomerContact> GetContacts(string accessToken, DeviceDetails deviceDetails);

        /// <summary>
        /// Returns only whether the update succeeded, not the registration id that the SOAP
        /// UpdateContacts returns.
        /// </summary>
        bool UpdateContacts(CustomerContact primaryContact, CustomerContact secondaryContact, string prevCompany, string prevEmail, string prevPhoneNumber, string accessToken, DeviceDetails deviceDetails, string registrationId, string profileId, string providerType = "");

        IEnumerable<Alert> GetRecommendation(IEnumerable<Alert> alerts, string batchId, string accessToken, string registrationId, DeviceDetails deviceDetails, string fusId, bool isAnonymousUpload, out ResponseDetails response);

        /// <summary>
        /// Looks assets up by service tag alone, with no token or device details.
        /// </summary>
        List<AssetDetails> GetAssetDeviceDetails(string serviceTag);
    }
}
