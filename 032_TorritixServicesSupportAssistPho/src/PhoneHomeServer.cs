/*
 * Each public operation builds its request with PhoneHomeServerConversion, passes a lambda to
 * Call, and shapes the answer through conversion extensions such as ToCaseDetails or
 * ToCustomerContact. Call checks the configured address and opens a new WebCaseGenerationClient
 * for that single request. It closes the client on success, and on failure aborts it and rethrows,
 * so the operation's own catch does the logging. Requests carrying customer data first pass
 * through ToCustomer, which maps the shipping country to a numeric ISO code. WriteInfoToEventLog
 * stands apart: it writes to the local Windows event log and contacts no server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Unity;

namespace Torritix.Services.SupportAssist.PhoneHomeServer
{
    /// <summary>
    /// SOAP client of the phone home server (the WebCaseGeneration service at AppSettings.PhoneHomeServer):
    /// the requests are built by PhoneHomeServerConversion and sent through WebCaseGenerationClient.
    /// Dependencies arrive through Unity [Dependency] properties. Like the REST client, each operation
    /// checks the server address first, and logs a failure and returns null, empty or false.
    /// </summary>
    public class PhoneHomeServer : IPhoneHomeServer
    {
        /// <summary>
        /// Text placed in the Brazil case notes when the contact left the CNPJ or the Inscrição
        /// Estadual empty.
        /// </summary>
        private const string notAvailable = "Not Available";

        /// <summary>
        /// Static and keyed by the interface type, so the errors of every instance and operation go
        /// to the same logger.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(IPhoneHomeServer), "");

        /// <summary>
        /// Read at each Call for the server address, so a changed PhoneHomeServer setting takes
        /// effect on the next operation.
        /// </summary>
        [Dependency]
        public IAppSettings AppSettings { get; set; }

        /// <summary>
        /// Supplies the binding for the address that Call uses; like AppSettings, it is set by
        /// Unity after construction.
        /// </summary>
        [Dependency]
        public IBindingProvider BindingProvider { get; set; }

        /// <summary>
        /// The agent build is not part of the registration request; the registration is sent as the
        /// other callers send it.
        /// </summary>
        public string Register(CustomerContact primaryContact, CustomerContact secondaryContact, string accessToken, bool isOneToOne, DeviceDetails deviceDetails, bool isTechDirectUser, string providerType = "", string agentBuild = "")
        {
            try
            {
                AlertOperationRequest request = PhoneHomeServerConversion.RegistrationRequest(ToCustomer(primaryContact, secondaryContact, deviceDetails), deviceDetails, accessToken, isOneToOne, isTechDirectUser, providerType);
                AlertOperationResponse response = Call(client => client.AlertOperation(request));
                // The registration id is the ClientId in the response's source header. An empty
                // string means the address was rejected, a header part was missing, or an
                // exception was logged, and the caller cannot tell which.
                return response?.ResponseHeader?.SourceHeader?.ClientId ?? string.Empty;
            }
            catch (Exception exception)
            {
                Logger.Error("Unexpected exception occurred during registration", exception);
            }

            return string.Empty;
        }

        public bool DeRegister(string profileId, string registrationId, DeviceDetails deviceDetails)
        {
            try
            {
                // Named arguments bind each value to its conversion parameter by name, so the
                // order of registrationId and profileId in the call cannot misroute them.
                DeRegisterOperationRequest request = PhoneHomeServerConversion.DeRegistrationRequest(registrionId: registrationId, profileId: profileId, deviceDetails: deviceDetails);
                // True only when a response arrived with a header; a rejected address makes Call
                // return null, which gives false.
                return Call(client => client.DeRegisterOperation(request))?.ResponseHeader != null;
            }
            catch (Exception exception)
            {
                Logger.Error("Unexpected exception occurred during De-registration", exception);
            }

            return false;
        }

        public string UpdateContacts(CustomerContact primaryContact, CustomerContact secondaryContact, string prevCompany, string prevEmail, string prevPhoneNumber, string accessToken, DeviceDetails deviceDetails, string registrationId, string profileId, string providerType = "")
        {
            try
            {
                // The previous company, email and phone go into the request together with the new
                // contacts.
                AlertOperationRequest request = PhoneHomeServerConversion.UpdateContactsRequest(registrationId, ToCustomer(primaryContact, secondaryContact, deviceDetails), deviceDetails, prevCompany, prevEmail, prevPhoneNumber, accessToken, profileId, providerType);
                AlertOperationResponse response = Call(client => client.AlertOperation(request));
                return response?.ResponseHeader?.SourceHeader?.ClientId ?? string.Empty;
            }
            catch (Exception exception)
            {
                Logger.Error("Unexpected exception occurred during contacts update", exception);
            }

            return string.Empty;
        }

        /// <summary>
        /// Null when the server holds no contacts for the account or the call failed.
        /// </summary>
        public List<CustomerContact> GetContacts(string accessToken, DeviceDetails deviceDetails)
        {
            try
            {
                GetRegistrationInfoOperationRequest request = PhoneHomeServerConversion.RegistrationDetailsRequest(accessToken, deviceDetails);
                // The response reaches ToCustomerContact exactly as Call returned it, which is
                // null when the address was rejected.
                return Call(client => client.GetRegistrationInfoOperation(request)).ToCustomerContact();
            }
            catch (Exception exception)
            {
                Logger.Error("Unexpected exception occurred during Get Contacts", exception);
            }

            return null;
        }

        public IEnumerable<CaseDetails> CaseQuery(string registrationId, DeviceDetails deviceDetails)
        {
            try
            {
                QueryCaseOperationRequest request = PhoneHomeServerConversion.QueryCaseRequest(registrationId, deviceDetails);
                QueryCaseOperationResponse response = Call(client => client.QueryCaseOperation(request));
                // A null response gives null, while a response without a Responses array gives an
                // empty list. For example, a rejected address yields null, but a server answer
                // with no cases yields zero items.
                return response == null ? null : (response.Responses ?? new CaseResponseDataType[0]).ToCaseDetails();
            }
            catch (Exception exception)
            {
                Logger.Error("Unexpected exception occurred during case query", exception);
            }

            return null;
        }

        public IEnumerable<Alert> GetRecommendation(IEnumerable<Alert> alerts, string batchId, string accessToken, string registrationId, DeviceDetails deviceDetails, string fusId, bool isAnonymousUpload, out ResponseDetails response)
        {
            // Assigned first so the out value is defined on every path; it stays null on an
            // exception or when the conversion returns null.
            response = null;
            try
            {
                GetRecommendationOperationRequest request = PhoneHomeServerConversion.GetRecommendationRequest(registrationId, alerts, deviceDetails, fusId, isAnonymousUpload, accessToken);
                // ToAlertType receives both the server answer and the alerts that were sent.
                IEnumerable<Alert> recommended = Call(client => client.GetRecommendationOperation(request)).ToAlertType(alerts);
                if (recommended != null)
                {
                    // Code 0 with an empty message is set only when the conversion produced a
                    // sequence.
                    response = new ResponseDetails { Code = 0, Message = string.Empty };
                }

                return recommended;
            }
            catch (Exception exception)
            {
                Logger.Error("Unexpected exception occurred during get recommendation", exception);
            }

            return null;
        }

        public IEnumerable<CaseDetails> CreateCase(CustomerContact primaryContact, CustomerContact secondaryContact, IEnumerable<Alert> alerts, bool isTechDirectUser, bool isOneToOne, string registrationId, DeviceDetails deviceDetails, string accessToken, string fusId, bool isAnonymousUpload = false)
        {
            try
            {
                // Brazilian tax notes are added for commercial builds only, as the REST client does.
                string caseNotes = ApplicationConfiguration.AppSettings.IsCommercial ? GetNotesForNotaIfBrazil(primaryContact) : string.Empty;
                // caseNotes is empty for non-commercial builds, so only commercial requests can
                // carry the Brazil tax note.
                AlertOperationRequest request = PhoneHomeServerConversion.CreateCaseRequest(registrationId, ToCustomer(primaryContact, secondaryContact, deviceDetails), alerts, deviceDetails,
                    isTechDirectUser, accessToken, fusId, isAnonymousUpload, isOneToOne, caseNotes);
                AlertOperationResponse response = Call(client => client.AlertOperation(request));
                // The same null-versus-empty rule as in CaseQuery applies here.
                return response == null ? null : (response.Responses ?? new CaseResponseDataType[0]).ToCaseDetails();
            }
            catch (Exception exception)
            {
                Logger.Error("Unexpected exception occurred during case creation", exception);
            }

            return null;
        }

        public void WriteInfoToEventLog(string source, string message, EventLogEntryType type, int eventId, short category, byte[] rawData)
        {
            try
            {
                // Checking for or creating a source needs rights the process may lack; any
                // exception from these calls is logged by the catch and not passed on.
                if (!EventLog.SourceExists(source))
                {
                    EventLog.CreateEventSource(source, "Application");
                }

                EventLog.WriteEntry(source, message, type, eventId, category, rawData);
            }
            catch (Exception exception)
            {
                Logger.Error("Writing to the event log failed", exception);
            }
        }

        /// <summary>
        /// Sends one operation to the server the settings name; null (logged) when its address is not
        /// an allowed one.
        /// </summary>
        private TResponse Call<TResponse>(Func<WebCaseGeneration, TResponse> operation) where TResponse : class
        {
            string url = AppSettings.PhoneHomeServer;
            // A rejected address stops the call before any client or channel is created.
            if (!SecurityHelper.ValidateDomain(url))
            {
                Logger.Error("Invalid Domain");
                return null;
            }

            // A new client is made per operation, with the binding the provider picks for this
            // URL; no client is kept between calls.
            var client = new WebCaseGenerationClient(BindingProvider.GetBinding(url), new EndpointAddress(url));
            try
            {
                TResponse response = operation(client);
                client.Close();
                return response;
            }
            catch
            {
                // Abort is used instead of Close because closing a faulted WCF channel throws; the
                // rethrow hands the original exception to the calling operation's catch.
                client.Abort();
                throw;
            }
        }

        /// <summary>
        /// The customer of the requests: the primary contact's company (else the device's), its
        /// country as a numeric ISO code where it is a known country, and the secondary contact only
        /// when it has a first name.
        /// </summary>
        private static Customer ToCustomer(CustomerContact primaryContact, CustomerContact secondaryContact, DeviceDetails deviceDetails)
        {
            // A missing contact, address or country gives an empty string, which the lookup turns
            // into "0".
            string country = primaryContact?.ShippingAddress?.Country ?? string.Empty;
            string isoCode = Iso3166Helper.NumericIsoCode(country);
            // For example, a country text absent from the table stays in CountryISO as given,
            // while a matched one is sent as its numeric code. An empty company name falls back to
            // the device's company, and otherwise to an empty string.
            return new Customer
            {
                Company = !string.IsNullOrEmpty(primaryContact?.CompanyName) ? primaryContact.CompanyName : deviceDetails?.Company ?? string.Empty,
                CountryISO = isoCode != "0" ? isoCode : country,
                PrimaryContact = primaryContact,
                SecondaryContact = !string.IsNullOrEmpty(secondaryContact?.FirstName) ? secondaryContact : null
            };
        }

        private static string GetNotesForNotaIfBrazil(CustomerContact customerContact)
        {
            Address address = customerContact?.ShippingAddress;
            // A case-insensitive substring test, so "BR", "Brazil" and "brasil" all match.
            if (address?.Country != null && address.Country.IndexOf("BR", StringComparison.InvariantCultureIgnoreCase) != -1)
            {
                // For example, Cnpj "123" with an empty Ie gives "CNPJ:123 Inscrição Estadual:Not
                // Available".
                return string.Format("CNPJ:{0} Inscrição Estadual:{1}", !string.IsNullOrEmpty(address.Cnpj) ? address.Cnpj : notAvailable, !string.IsNullOrEmpty(address.Ie) ? address.Ie : notAvailable);
            }

            return string.Empty;
        }
    }
}
