using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistDTO;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// Gives the service access to remote endpoints. Properties expose the service clients, and the
    /// methods cover registration, contact updates, token renewal and deregistration.
    /// DeRegisterFromServer can be called without an access token.
    /// </summary>
    public interface ICommunication
    {
        IMyAccount MyAccount { get; }

        IPhoneHomeServer PhoneHomeServer { get; }

        IPhoneHomeServerRest PhoneHomeServerRest { get; }

        /// <summary>
        /// Check sre service enabled.
        /// </summary>
        /// <returns></returns>
        bool IsSREEnabled();

        /// <summary>
        /// Check Bradbury enabled.
        /// </summary>
        /// <returns></returns>
        bool IsBradburyEnabled();

        ITechDirectServer TechDirectServer { get; }

        /// <summary>
        /// Trigger Auto Update For HashDB
        /// </summary>
        /// <returns></returns>
        bool TriggerAutoUpdateForHashDB();

        IFileUpload FileUpload { get; }

        /// <summary>
        /// Communication Layer MyAccountService.
        /// </summary>
        IMyAccountService MyAccountService { get; }

        /// <summary>
        /// Communication Layer AzureFileUpload Service.
        /// </summary>
        IAzureFileUpload AzureFileUpload { get; }

        /// <summary>
        /// Returns a ServiceResponse rather than a bool, so registration can report more than
        /// success or failure.
        /// </summary>
        ServiceResponse RegisterWithPhoneHomeServer(PhoneHomeServerDto phoneHomeServerDto);

        /// <summary>
        /// To update the contacts with PhoneHome server
        /// </summary>
        /// <param name="phoneHomeServerDto"></param>
        /// <returns></returns>
        bool UpdateContactsWithPhoneHomeServer(PhoneHomeServerDto phoneHomeServerDto);

        /// <summary>
        /// Reports network availability separately from the remote calls on this interface.
        /// </summary>
        bool IsNetworkConnectionAvailable();

        /// <summary>
        /// Deregistration of Phonehome
        /// </summary>
        bool DeRegisterFromServer(string accessToken = null);

        /// <summary>
        /// Renew Refresh Token
        /// </summary>
        /// <returns></returns>
        bool RenewRefreshToken();
    }
}
