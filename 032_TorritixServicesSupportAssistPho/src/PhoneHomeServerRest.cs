using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Security;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Web;
using System.Xml.Serialization;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.SystemDetailsProvider;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using Unity;
using Newtonsoft.Json;

namespace Torritix.Services.SupportAssist.PhoneHomeServer
{
    /// <summary>
    /// All collaborators arrive through the [Dependency] properties, which Unity fills in after
    /// construction, so an instance built with plain new has null services and every call fails
    /// inside its catch block. The only shared state is those services, the static
    /// ApplicationConfiguration settings and the constants below.
    /// </summary>
    public class PhoneHomeServerRest : IPhoneHomeServerRest
    {
        /// <summary>
        /// Text written by GetNotesForNotaIfBrazil in place of a tax field that is empty or null.
        /// </summary>
        private const string notAvailable = "Not Available";
        /// <summary>
        /// Quoted parts are literal, so a timestamp renders as year-month-day, a literal T,
        /// hours:minutes:seconds on the 24-hour clock, then the literal text GMT and the K
        /// specifier. K adds "Z" for UTC values, an offset such as "+05:30" for local values and
        /// nothing for unspecified kinds.
        /// </summary>
        private const string dateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'GMT'K";
        /// <summary>
        /// Sent as Type in every ClientDto and DeRegisterDto, and as the type query value in
        /// GetContacts, so the server sees all calls under one client type.
        /// </summary>
        private const string proManageClientType = "SACPROMANAGE";
        /// <summary>
        /// Written to the Type of every DeviceDto that this class builds.
        /// </summary>
        private const string proManageDeviceType = "PROMANAGE";

        /// <summary>
        /// The Logger interface
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(IPhoneHomeServerRest), "");

        /// <summary>
        /// Gets or sets the MyAccount service
        /// </summary>
        [Dependency]
        public IMyAccount MyAccount { get; set; }

        /// <summary>
        /// Gets or sets the AppSettings service
        /// </summary>
        [Dependency]
        public IAppSettings AppSettings { get; set; }

        /// <summary>
        /// Gets or sets the DeviceDetailsProvider service
        /// </summary>
        [Dependency]
        public IDeviceDetailsProvider DeviceDetailsProvider { get; set; }

        /// <summary>
        /// Gets or sets the Language Provider.
        /// </summary>
        /// <value>
        /// The Language Provider.
        /// </value>
        [Dependency]
        public ILanguageProvider LanguageProvider { get; set; }

        /// <summary>
        /// Gets or sets the phone home server key provider
        /// </summary>
        [Dependency]
        public IPhoneHomeServerKeyProvider PhoneHomeServerKeyProvider { get; set; }

        /// <summary>
        /// Gets or sets the REST client
        /// </summary>
        [Dependency]
        public IRestClient RestClient { get; set; }

        /// <summary>
        /// Gets or sets the eTorritix API key provider
        /// </summary>
        [Dependency]
        public IETorritixApiKeyProvider ETorritixApiKeyProvider { get; set; }

        /// <summary>
        /// Gets or sets the key provider
        /// </summary>
        [Dependency]
        public IFileUpoloadKeyProvider KeyProvider { get; set; }

        public PhoneHomeServerRest(IBindingProvider bindingProvider,
            IWebServiceChannelFactory webServiceChannelFactory,
            string url, string PhoneHomeServerAssetRest, string PhoneHomeServerRest, string PhoneHomeServerSiteConfiguration)
        {
        }

        /// <summary>
        /// Creates Cases
        /// </summary>
        /// <param name="primaryContact">Primary contact details</param>
        /// <param name="secondaryContact">Secondary contact details</param>
        /// <param name="alerts">Alerts for which cases are created</param>
        /// <param name="isTechDirectUser">Whether tech direct user or not</param>
        /// <param name="isOneToOne">Whether one to one or not</param>
        /// <param name="registrationId">Ph registration id</param>
        /// <param name="deviceDetails">System details</param>
        /// <param name="accessToken">Access token generated while registering</param>
        /// <param name="fusId">Uploaded file's FUS id</param>
        /// <param name="isAnonymousUpload">Weather anonymous upload or not</param>
        /// <returns>Array of Cased created</returns>
        public IEnumerable<CaseDetails> CreateCase(CustomerContact primaryContact, CustomerContact secondaryContact, IEnumerable<Alert> alerts, bool isTechDirectUser, bool isOneToOne, string registrationId, DeviceDetails deviceDetails, string accessToken, string fusId, bool isAnonymousUpload)
        {
            // An exception on any alert aborts the rest of the loop, and the method returns null
            // rather than the cases gathered so far.
            try
            {
                Logger.Debug("> CreateCase");
                // The case endpoint is validated before anything is built; a rejected domain
                // returns null, the same result as an exception.
                if (!SecurityHelper.ValidateDomain(AppSettings.PhoneHomeServerCreateCaseRest))
                {
                    Logger.Error("Invalid Domain");
                    return null;
                }

                // Notes stay empty unless the build is commercial or ProManage, and even then
                // GetNotesForNotaIfBrazil only fills them for a Brazilian shipping country.
                string caseNotes = string.Empty;
                if (ApplicationConfiguration.AppSettings.IsCommercial || ApplicationConfiguration.AppSettings.IsPromanage)
                {
                    caseNotes = GetNotesForNotaIfBrazil(primaryContact);
                }

                // isDeviceRequired is false here, so the client carries no Device;
                // GetCaseCreationDto attaches the device to each alert instead. registrationId
                // becomes ClientDto.Id.
                ClientDto clientDto = GetClientDto(primaryContact, secondaryContact, deviceDetails, registrationId, accessToken, false);
                // Case creation uses the case-services key pair, unlike the client-services keys
                // used by Register and the contact calls.
                Dictionary<string, string> header = new Dictionary<string, string>()
                {
                    { "apikey", PhoneHomeServerKeyProvider.GetProManageCaseServicesEApiKey() },
                    { "SupportAssist-API-Key", PhoneHomeServerKeyProvider.GetProManageCaseServicesSACKey() }
                };

                // The same URL and headers are reused for every alert, and each alert becomes its
                // own POST.
                string baseUrl = AppSettings.PhoneHomeServerCreateCaseRest;

                List<CaseDetails> caseDetailsList = new List<CaseDetails>();
                foreach (Alert alert in alerts)
                {
                    // The one clientDto instance is shared by all the alert DTOs built in this
                    // loop.
                    AlertDto caseCreationDto = GetCaseCreationDto(clientDto, deviceDetails, alert, caseNotes);
                    CaseCreationResponseDto response = RestClient.PerformAction<AlertDto, CaseCreationResponseDto>(HttpRestVerb.POST, baseUrl, header, caseCreationDto);

                    // A case is recorded only when both status strings parse. Enum.TryParse here
                    // is case-sensitive and also accepts numeric strings. For example, CaseStatus
                    // "Closed" must match an ECaseStatus name exactly, or the alert is only
                    // logged, so the result can hold fewer entries than alerts.
                    if (response != null && Enum.TryParse(response.WarrantyStatus, out EWarrantyStatus warrantyStatus) && Enum.TryParse(response.CaseStatus, out ECaseStatus caseStatus))
                    {
                        Logger.Info($"Case Status for Alert [TrapId: {alert.TrapId}][EventId: {alert.EventId}] is {caseStatus} with WarrantyStatus {warrantyStatus}");
                        // ServiceRequest may be missing, in which case the id, title, status,
                        // severity, dates and type stay null. EventId and TrapId come from the
                        // request alert so callers can match cases back to alerts.
                        CaseDetails caseDetail = new CaseDetails()
                        {
                            EventId = alert.EventId,
                            TrapId = alert.TrapId,
                            WarrantyStatus = warrantyStatus,
                            CaseStatus = caseStatus,
                            ServiceTag = response.ServiceTag,
                            CaseId = response.ServiceRequest?.Id,
                            Title = response.ServiceRequest?.Title,
                            Status = response.ServiceRequest?.Status,
                            Severity = response.ServiceRequest?.Severity,
                            CreatedOn = response.ServiceRequest?.CreatedOn,
                            LastUpdated = response.ServiceRequest?.LastUpdatedOn,
                            Type = response.ServiceRequest?.Type,
                            SubStatus = string.Empty
                        };

                        caseDetailsList.Add(caseDetail);
                    }
                    else
                    {
                        // Null-conditional reads keep the log line from throwing when the response
                        // itself is null.
                        Logger.Info("Phone Home Case Creation operation failed; No response or the status are not handled: [WarrantyStatus:" + response?.WarrantyStatus + "], [CaseStatus:" + response?.CaseStatus + "]");
                    }
                }

                Logger.Debug("< CreateCase(" + caseDetailsList.Count + ")");
                // An empty alerts sequence yields an empty array, which differs from the null that
                // a rejected domain or an exception produces.
                return caseDetailsList.ToArray();
            }
            catch (Exception exception)
            {
                Logger.Error("Unexpected exception occurred during case creation", exception);
            }

            Logger.Debug("< CreateCase");
            return null;
        }

        /// <summary>
        /// Registers Primary and Secondary contacts as clients
        /// </summary>
        /// <param name="primaryContact">Primary contact</param>
        /// <param name="secondaryContact">Secondary contact</param>
        /// <param name="accessToken">Access token</param>
        /// <param name="isOneToOne">Whether is one-to-one or not</param>
        /// <param name="deviceDetails">deviceDetails service model</param>
        /// <param name="isTechDirectUser">Whether is tech direct user or not</param>
        /// <returns>Registration id</returns>
        public string Register(CustomerContact primaryContact, CustomerContact secondaryContact, string accessToken, bool isOneToOne, DeviceDetails deviceDetails, bool isTechDirectUser, string providerType = "")
        {
            // The starting value is returned on a rejected domain or an exception. A null response
            // or a response without Id gives null instead, so callers should test with
            // string.IsNullOrEmpty.
            string registrationId = string.Empty;

            try
            {
                Logger.Debug("> Register");
                if (!SecurityHelper.ValidateDomain(AppSettings.PhoneHomeServerClientServicesRest))
                {
                    Logger.Error("Invalid Domain");
                    return registrationId;
                }

                // Passing null as registrationId leaves ClientDto.Id unset for a new registration.
                // The default isDeviceRequired of true attaches the device built by GetDeviceDto.
                ClientDto clientDto = GetClientDto(primaryContact, secondaryContact, deviceDetails, null, accessToken);
                string baseUrl = AppSettings.PhoneHomeServerClientServicesRest;
                Dictionary<string, string> header = new Dictionary<string, string>()
                {
                    { "apikey", PhoneHomeServerKeyProvider.GetProManageClientServicesEApiKey() },
                    { "SupportAssist-API-Key", PhoneHomeServerKeyProvider.GetProManageClientServicesSACKey() }
                };

                // A POST to the client-services endpoint creates the client, and the server's
                // reply is read back as a ClientDto.
                ClientDto response = RestClient.PerformAction<ClientDto, ClientDto>(HttpRestVerb.POST, baseUrl, header, clientDto);
                // The Id of the returned client is the registration id that later calls pass as
                // registrationId.
                registrationId = response?.Id;
            }
            catch (Exception exception)
            {
                Logger.Error("Unexpected exception occurred during registration", exception);
            }

            Logger.Debug("< Register");
            return registrationId;
        }

        /// <summary>
        /// De-Registers Primary and Secondary contacts (clients)
        /// </summary>
        /// <param name="accessToken">Access token</param>
        /// <param name="phoneHomeServerRegistrationId">Phonehome registration Id</param>
        /// <param name="deviceDetails">Device details</param>
        /// <returns>Whether De-Registration is success or not</returns>
        public bool DeRegister(string accessToken, string phoneHomeServerRegistrationId, DeviceDetails deviceDetails)
        {
            try
            {
                Logger.Debug("> DeRegister");
                if (!SecurityHelper.ValidateDomain(AppSettings.PhoneHomeServerClientServicesRest))
                {
                    Logger.Error("Invalid Domain");
                    return false;
                }

                // The request marks both the client and its device as DEREGISTERED; see
                // GetDeRegisterDto.
                DeRegisterDto deRegisterDto = GetDeRegisterDto(phoneHomeServerRegistrationId, accessToken, deviceDetails);
                string baseUrl = AppSettings.PhoneHomeServerClientServicesRest;
                Dictionary<string, string> header = new Dictionary<string, string>()
                {
                    { "apikey", PhoneHomeServerKeyProvider.GetProManageClientServicesEApiKey() },
                    { "SupportAssist-API-Key", PhoneHomeServerKeyProvider.GetProManageClientServicesSACKey() }
                };

                // Deregistration is a PUT to the same client-services URL used by Register.
                DeRegisterDto response = RestClient.PerformAction<DeRegisterDto, DeRegisterDto>(HttpRestVerb.PUT, baseUrl, header, deRegisterDto);

                // Success needs a non-empty Id and a status of "deregistered" in any case. A null
                // RegistrationStatus throws inside the try, which ends in the catch and returns
                // false.
                if (response != null && !string.IsNullOrWhiteSpace(response.Id) && response.RegistrationStatus.ToLowerInvariant().Equals("deregistered"))
                {
                    Logger.Debug("< DeRegister");
                    return true;
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Unexpected exception occurred during De-registration", exception);
            }

            Logger.Debug("< DeRegister");
            return false;
        }

        /// <summary>
        /// Gets the primary and secondary contacts
        /// </summary>
        /// <param name="accessToken">Access token</param>
        /// <param name="deviceDetails">Device details</param>
        /// <returns>Primary and secondary contacts</returns>
        public List<CustomerContact> GetContacts(string accessToken, DeviceDetails deviceDetails)
        {
            // The list is created up front so that every exit path returns a list, possibly empty,
            // and never null.
            List<CustomerContact> customerContacts = new List<CustomerContact>();

            try
            {
                Logger.Debug("> GetContacts");
                if (!SecurityHelper.ValidateDomain(AppSettings.PhoneHomeServerClientServicesRest))
                {
                    Logger.Error("Invalid Domain");
                    return customerContacts;
                }

                string baseUrl = AppSettings.PhoneHomeServerClientServicesRest;
                // The token is URL-encoded because it goes into the query string. The result has
                // the form base?type=SACPROMANAGE&idmAccessToken=encoded-token.
                baseUrl = baseUrl + "?type=" + proManageClientType + "&idmAccessToken=" + HttpUtility.UrlEncode(accessToken);
                Dictionary<string, string> header = new Dictionary<string, string>()
                {
                    { "apikey", PhoneHomeServerKeyProvider.GetProManageClientServicesEApiKey() },
                    { "SupportAssist-API-Key", PhoneHomeServerKeyProvider.GetProManageClientServicesSACKey() }
                };

                // A GET with the client-services keys returns the client record that holds both
                // contacts.
                ClientDto client = RestClient.GetResponse<ClientDto>(baseUrl, header);

                // At most two contacts come back, the primary first. Only the primary gets
                // PhRegistrationId, set from client.Id by ToCustomerContact.
                if (client != null)
                {
                    if (client.PrimaryContact != null)
                    {
                        customerContacts.Add(ToCustomerContact(client.PrimaryContact, true, client.Id));
                    }

                    if (client.SecondaryContact != null)
                    {
                        customerContacts.Add(ToCustomerContact(client.SecondaryContact, false, client.Id));
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Unexpected exception occurred during Get Contacts", exception);
            }

            Logger.Debug("< GetContacts(" + customerContacts.Count + ")");
            return customerContacts;
        }

        /// <summary>
        /// Updates Primary and Secondary contacts
        /// </summary>
        /// <param name="primaryContact">Primary contact details</param>
        /// <param name="secondaryContact">Secondary contact details</param>
        /// <param name="prevCompany">Previous company</param>
        /// <param name="prevEmail">Previous email</param>
        /// <param name="prevPhoneNumber">Previous phone number</param>
        /// <param name="accessToken">Access token</param>
        /// <param name="deviceDetails">System detials</param>
        /// <param name="registrationId">Registration id</param>
        /// <param name="profileId">Profile Id</param>
        /// <param name="providerType">The provider type for which contacts to be updated</param>
        /// <returns>Whether operation success or not</returns>
        public bool UpdateContacts(CustomerContact primaryContact, CustomerContact secondaryContact, string prevCompany, string prevEmail, string prevPhoneNumber, string accessToken, DeviceDetails deviceDetails, string registrationId, string profileId, string providerType = "")
        {
            bool isSuccess = false;

            try
            {
                Logger.Debug("> UpdateContacts");
                if (!SecurityHelper.ValidateDomain(AppSettings.PhoneHomeServerClientServicesRest))
                {
                    Logger.Error("Invalid Domain");
                    return isSuccess;
                }

                // GetPhoneHomeCustomer normalises language, country and state code. It keeps the
                // secondary contact only when that contact has a first name, and it can write to
                // the caller's contact objects.
                Customer customer = GetPhoneHomeCustomer(primaryContact, secondaryContact, deviceDetails);
                // Normalised contacts are passed on, so their country is already reduced to the
                // part before any ':' or '-' before ToContactDto converts it again.
                ClientDto clientDto = GetClientDto(customer.PrimaryContact, customer.SecondaryContact, deviceDetails, registrationId, accessToken);
                string baseUrl = AppSettings.PhoneHomeServerClientServicesRest;
                Dictionary<string, string> header = new Dictionary<string, string>()
                {
                    { "apikey", PhoneHomeServerKeyProvider.GetProManageClientServicesEApiKey() },
                    { "SupportAssist-API-Key", PhoneHomeServerKeyProvider.GetProManageClientServicesSACKey() }
                };

                // A PATCH to the client-services URL updates the existing registration named by
                // registrationId.
                ClientDto updateContactResponse = RestClient.PerformAction<ClientDto, ClientDto>(HttpRestVerb.PATCH, baseUrl, header, clientDto);
                // Success means the server reports the registration as "active" in any case. A
                // null response or status throws, which is caught, and false is returned.
                isSuccess = updateContactResponse.RegistrationStatus.ToLowerInvariant().Equals("active");
            }
            catch (Exception exception)
            {
                Logger.Error("Unexpected exception occurred during registration", exception);
            }

            Logger.Debug("< UpdateContacts");
            return isSuccess;
        }

        /// <summary>
        /// Gets the recommended actions for a given alert
        /// </summary>
        /// <param name="alerts">Alerts</param>
        /// <param name="batchId">File upload batch id</param>
        /// <param name="accessToken">The access token</param>
        /// <param name="registrationId">The registration id</param>
        /// <param name="deviceDetails">System info details</param>
        /// <param name="fusId">FUS upload Id</param>
        /// <param name="isAnonymousUpload">Whether anonymous upload or not</param>
        /// <param name="response">Response details</param>
        /// <returns>Recommendation detail objects</returns>
        public IEnumerable<Alert> GetRecommendation(IEnumerable<Alert> alerts, string batchId, string accessToken, string registrationId, DeviceDetails deviceDetails, string fusId, bool isAnonymousUpload, out ResponseDetails response)
        {
            Logger.Debug("> GetRecommendation");
            // response stays null on every path except the successful end of the loop, so a null
            // out value marks a failed call.
            response = null;

            try
            {
                if (!SecurityHelper.ValidateDomain(AppSettings.PhoneHomeServerRecommendationServicesRest))
                {
                    Logger.Error("Invalid Domain");
                    return null;
                }

                // Anonymous uploads go out with an empty token, which ends up in
                // Client.IdmAccessToken of each request.
                if (isAnonymousUpload)
                {
                    accessToken = string.Empty;
                }

                string baseUrl = AppSettings.PhoneHomeServerRecommendationServicesRest;
                // ToAlertDtos builds all the DTOs first. It also changes the input alerts, setting
                // IsScheduledOrMonitoredAlert and, in commercial or ProManage mode, adding
                // LOGGED_USER and MAC_ADDRESS properties.
                AlertDto[] alertDtos = ToAlertDtos(alerts, deviceDetails, fusId);
                Dictionary<string, string> header = new Dictionary<string, string>()
                {
                    { "apikey", PhoneHomeServerKeyProvider.GetProManageRecommendationServicesEApiKey() },
                    { "SupportAssist-API-Key", PhoneHomeServerKeyProvider.GetProManageRecommendationServicesSACKey() }
                };

                // Each alert is sent on its own, and a failure on one request aborts all the
                // remaining ones through the catch.
                foreach (AlertDto alertDto in alertDtos)
                {
                    // The request is a fresh AlertDto holding the device, client and file token
                    // for this call. See GetRecommendationRequestDto for the fields carried over.
                    AlertDto request = GetRecommendationRequestDto(registrationId, alertDto, deviceDetails, fusId, isAnonymousUpload, accessToken);
                    AlertDto responseAlertDto = RestClient.PerformAction<AlertDto, AlertDto>(HttpRestVerb.POST, baseUrl, header, request);

                    // Each reply is matched to every input alert that
                    // ValidationUtility.IsValidAlert pairs on source, event id and trap id. A null
                    // reply matches nothing. Matching alerts have any earlier
                    // RecommendationDetails replaced.
                    foreach (Alert filteredAlert in alerts.Where(filteredAlert => responseAlertDto != null && ValidationUtility.IsValidAlert(filteredAlert.EventSource, filteredAlert.EventId, filteredAlert.TrapId, responseAlertDto.EventSource, responseAlertDto.EventId, responseAlertDto.TrapId)))
                    {
                        filteredAlert.RecommendationDetails = new RecommendationDetails()
                        {
                            RecommendationId = responseAlertDto.RecommendationId,
                            Code = responseAlertDto.Code,
                            Message = responseAlertDto.Message,
                            Status = EnumUtility<ERecommendationStatus>.Parse(Convert.ToString(responseAlertDto.RecommendationStatus))
                        };
                    }
                }

                // Code 0 with an empty message is only set after every alert has been sent without
                // an exception.
                response = new ResponseDetails()
                {
                    Code = 0,
                    Message = ""
                };

                Logger.Debug("< GetRecommendation");
                // The same alerts sequence is returned, with the recommendations written into its
                // items.
                return alerts;
            }
            catch (Exception exception)
            {
                Logger.Error("Unexpected exception occurred during get recommendation", exception);
            }

            Logger.Info("< GetRecommendation");
            return null;
        }

        /// <summary>
        /// Fetches system device details based on given service tag
        /// </summary>
        /// <param name="serviceTag">Service tag of the system</param>
        /// <returns>Returns system details from REST service</returns>
        public List<AssetDetails> GetAssetDeviceDetails(string serviceTag)
        {
            // The empty list is what an exception leaves behind. A rejected domain returns null
            // instead, so callers must handle both.
            List<AssetDetails> assetDetails = new List<AssetDetails>();
            try
            {
                // Both keys are fetched before the domain check; CreateWebRequest puts the first
                // in the "SupportAssist-API-Key" header and the second in "apikey".
                string assetGeneratedKey = KeyProvider.GetAssetGeneratedKey();
                string eTorritixApiKey = ETorritixApiKeyProvider.GetAssetETorritixApiKey();
                Logger.Info("Inside GetAssetDeviceDetails - Creating Web Request");
                if (!SecurityHelper.ValidateDomain(AppSettings.PhoneHomeServerAssetRest))
                {
                    Logger.Error("Asset Details Url Domain is invalid.");
                    return null;
                }

                // retailInfo=true is always requested together with the service tag.
                string AssetGetUri = AppSettings.PhoneHomeServerAssetRest + "?serviceTag=" + serviceTag + "&retailInfo=true";
                HttpWebRequest httpWebRequest = CreateWebRequest(AssetGetUri, assetGeneratedKey, eTorritixApiKey);
                // Only the base URL and service tag are logged; the retailInfo part is left out of
                // the log line.
                Logger.Debug("DeviceAsset URL " + AppSettings.PhoneHomeServerAssetRest + "?serviceTag=" + serviceTag);
                // Certificates for this request are accepted only through CertificateUtility with
                // the ".torritix.com" suffix.
                httpWebRequest.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) =>
                {
                    // The callback is attached to this request object only, so the global
                    // certificate policy of other connections is left as it is.
                    return CertificateUtility.ValidateCertificate(certificate, sslPolicyErrors, ".torritix.com");
                };

                // Create the web response and process it
                using (WebResponse webResponse = httpWebRequest.GetResponse())
                {
                    // The body is read as a JSON array of AssetResponse with the DataContract
                    // serializer, not with the Newtonsoft serializer that is also imported.
                    List<AssetResponse> serviceassetresponse = (new DataContractJsonSerializer(typeof(List<AssetResponse>)).ReadObject(webResponse.GetResponseStream()) as List<AssetResponse>);
                    // Conversion into AssetDetails is done by PhoneHomeServerConversion before the
                    // success line is logged.
                    assetDetails = PhoneHomeServerConversion.ToAssetDeviceDetails(serviceassetresponse);
                    Logger.Info(string.Format("Device Service Asset executed successfully with ServiceTag:{0} and LOB : {1}", serviceassetresponse[0].serviceTag, serviceassetresponse[0].productLOB));
                }
            }
            catch (Exception ex)
            {
                // Only a WebException that carries an HTTP response gives a real status code; any
                // other failure is logged with NotImplemented as its status value.
                HttpWebResponse errorResponse = (ex as WebException)?.Response as HttpWebResponse;
                Logger.Error(string.Format("Device Asset Check failed with Exception : {0} and StatusCode : {1}", ex, errorResponse != null ? errorResponse.StatusCode : HttpStatusCode.NotImplemented));
            }

            return assetDetails;
        }

        private HttpWebRequest CreateWebRequest(string url, string supportAssist_API_Key, string apiKey)
        {
            HttpWebRequest webRequest = null;
            try
            {
                // These ServicePointManager settings are process-wide, so they also apply to every
                // later request in the process, and they limit new connections to TLS 1.2.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                Logger.Info("Inside - Creating Web Request");

                // An invalid URL throws here and is caught, and null is returned. The caller then
                // fails on its first use of the request and ends in its own catch block.
                webRequest = (HttpWebRequest)WebRequest.Create(url);

                // The method is always GET, and ContentType is set even though no body is sent.
                webRequest.Method = HttpRestVerb.GET.ToString();
                webRequest.ContentType = "application/json";
                // The parameter order is the reverse of the header order: apiKey goes to "apikey"
                // and supportAssist_API_Key goes to "SupportAssist-API-Key", which matches how
                // GetAssetDeviceDetails passes its keys.
                webRequest.Headers.Add("apikey", apiKey);
                webRequest.Headers.Add("SupportAssist-API-Key", supportAssist_API_Key);
                // Every request carries the shared user agent from ApplicationConstant.
                webRequest.UserAgent = ApplicationConstant.UserAgentValue;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Failed to create request object with Exception : {0}", ex));
            }

            return webRequest;
        }

        #region Helpers

        /// <summary>
        /// Creates phone home customer
        /// </summary>
        /// <param name="primaryContact">Primary contact details</param>
        /// <param name="secondaryContact">Seconadry contact details</param>
        /// <param name="deviceDetails">System details</param>
        /// <returns>Phone home customer</returns>
        private Customer GetPhoneHomeCustomer(CustomerContact primaryContact, CustomerContact secondaryContact, DeviceDetails deviceDetails)
        {
            // A secondary contact with a first name always takes the primary's preferred language,
            // written straight into the caller's object. A present secondary needs a non-null
            // primary here.
            if (secondaryContact != null && !string.IsNullOrEmpty(secondaryContact.FirstName))
            {
                secondaryContact.PreferedLanguage = primaryContact.PreferedLanguage;
            }

            // Company falls back from the primary's company to the device company and then to an
            // empty string. CountryISO uses the name form of GetCountryDetails, and a secondary
            // without a first name is dropped.
            return new Customer
            {
                Company = (primaryContact != null && !string.IsNullOrEmpty(primaryContact.CompanyName)) ? primaryContact.CompanyName : deviceDetails != null ? deviceDetails.Company : string.Empty,
                CountryISO = GetCountryDetails(primaryContact, false),
                PrimaryContact = GetCustomerContact(primaryContact),
                SecondaryContact = (secondaryContact != null && !string.IsNullOrEmpty(secondaryContact.FirstName)) ? GetCustomerContact(secondaryContact) : null
            };
        }

        /// <summary>
        /// Fetches customer contact
        /// </summary>
        /// <param name="customerContact">customer contact</param>
        /// <returns>Populated customer contact</returns>
        private CustomerContact GetCustomerContact(CustomerContact customerContact)
        {
            // The address is cloned so the country rewrite below leaves the caller's address
            // alone.
            Address address = customerContact.ShippingAddress != null ? customerContact.ShippingAddress.Clone() : null;
            if (address != null)
            {
                // The code form keeps the part before the separator, so "67:India" becomes "67".
                address.Country = GetCountryDetails(customerContact, true);
            }

            // A missing language is filled from the current culture in commercial or ProManage
            // mode, for example "pt-BR". Otherwise it comes from GetPcDrLanguageDetails, with "en"
            // used when that returns null.
            string preferedLanguage = customerContact.PreferedLanguage;
            if (string.IsNullOrEmpty(preferedLanguage))
            {
                if (ApplicationConfiguration.AppSettings.IsCommercial || ApplicationConfiguration.AppSettings.IsPromanage)
                {
                    preferedLanguage = CultureInfo.CurrentCulture.Name;
                }
                else
                {
                    Logger.Debug("preferred language is empty so fetching from PCDr.");
                    LanguageDetails languageDetails = this.LanguageProvider.GetPcDrLanguageDetails();

                    if (languageDetails == null)
                    {
                        Logger.Debug("Language Details got from pcdr is null so setting preferred language as en.");
                        preferedLanguage = "en";
                    }
                    else
                    {
                        preferedLanguage = languageDetails.Language;
                    }
                }
            }

            // convert 2 digit language code to ISO standard 5 digit language code
            string preferedLanguageCode = preferedLanguage.Split('-')[0];
            // The code from GetCulture is compared with region codes such as CN, TW, BR, CA and NO
            // to pick the regional language variant.
            string companyCode = this.LanguageProvider.GetCulture(preferedLanguageCode);
            // Any language outside ApplicationConstant.SupportedLanguages becomes "en". Inside the
            // list, "zh-TW" stays "zh-TW" when the culture code is TW, while "de-AT" becomes just
            // "de".
            if (ApplicationConstant.SupportedLanguages.Contains(preferedLanguageCode))
            {
                if (string.Compare(preferedLanguageCode, "zh", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Chinese is sent only as zh-CN or zh-TW; any other region for "zh" falls back
                    // to "en".
                    if (companyCode.ToUpper().Equals("CN") || companyCode.ToUpper().Equals("TW"))
                    {
                        preferedLanguage = preferedLanguageCode + "-" + companyCode;
                    }
                    else
                    {
                        preferedLanguage = "en";
                    }
                }
                else if (string.Compare(preferedLanguageCode, "ar", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Arabic is always sent as "ar-SA", whatever region GetCulture returns.
                    preferedLanguage = preferedLanguageCode + "-SA";
                }
                else if (string.Compare(preferedLanguageCode, "pt", StringComparison.OrdinalIgnoreCase) == 0 && string.Compare(companyCode, "BR", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Portuguese keeps its region only for BR; "pt" with any other region goes on
                    // as plain "pt" through the final else.
                    preferedLanguage = preferedLanguageCode + "-" + companyCode;
                }
                else if (string.Compare(preferedLanguageCode, "fr", StringComparison.OrdinalIgnoreCase) == 0 && string.Compare(companyCode, "CA", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // French keeps its region only for CA; "fr" with any other region goes on as
                    // plain "fr".
                    preferedLanguage = preferedLanguageCode + "-" + companyCode;
                }
                else if (string.Compare(preferedLanguageCode, "nb", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // "nb" is sent as "no" only when the region is NO; any other region gives
                    // "en".
                    preferedLanguage = string.Compare(companyCode, "NO", StringComparison.OrdinalIgnoreCase) == 0 ? "no" : "en";
                }
                else
                {
                    // All other supported languages are sent as their bare two-letter prefix.
                    preferedLanguage = preferedLanguageCode;
                }
            }
            else
            {
                preferedLanguage = "en";
            }

            // A primary contact without a preferred contact method defaults to telephone
            if (string.IsNullOrEmpty(customerContact.PreferedContactMethod) && customerContact.ContactType == EContactType.PRIMARY)
            {
                // This writes to the caller's contact, so the default also stays on the object the
                // caller holds.
                customerContact.PreferedContactMethod = "telephone";
            }

            // ContactType and PhRegistrationId are not copied into the new contact, so later code
            // must not rely on them being set on the result.
            CustomerContact contact = new CustomerContact
            {
                Id = customerContact.Id,
                SubscribeToEmail = customerContact.SubscribeToEmail,
                FirstName = customerContact.FirstName,
                LastName = customerContact.LastName,
                Email = customerContact.Email,
                AltrenateEmail = customerContact.AltrenateEmail,
                PreferedLanguage = preferedLanguage,
                PreferedContactMethod = customerContact.PreferedContactMethod,
                PreferedContactTimeFrame = customerContact.PreferedContactTimeFrame,
                PrimaryNumber = customerContact.PrimaryNumber,
                AltrenatePhoneNumber = customerContact.AltrenatePhoneNumber,
                ShippingAddress = address,
                CompanyName = customerContact.CompanyName,
            };

            if (contact.ShippingAddress != null)
            {
                // An empty or null state code is sent as "NA", so the address never goes out
                // without a state code.
                contact.ShippingAddress.StateCode = !string.IsNullOrEmpty(contact.ShippingAddress.StateCode) ? contact.ShippingAddress.StateCode : "NA";
            }

            if (customerContact.ContactType == EContactType.PRIMARY && contact.ShippingAddress != null)
            {
                // Logging is limited to primary contacts that have an address.
                Logger.Info("State code is: " + contact.ShippingAddress.StateCode);
            }

            return contact;
        }

        /// <summary>
        /// Converts contact dto to customer contact
        /// </summary>
        /// <param name="contactDto">Contact dto</param>
        /// <param name="isPrimary">Whether primary or not</param>
        /// <param name="registrationId">Phonehome registration id</param>
        /// <returns>Customer contact</returns>
        private static CustomerContact ToCustomerContact(ContactDto contactDto, bool isPrimary, string registrationId)
        {
            // Only the country and time zone of the address come back from a ContactDto;
            // street-level fields stay unset.
            CustomerContact customerContact = (contactDto == null) ? null : new CustomerContact
            {
                FirstName = contactDto.FirstName,
                LastName = contactDto.LastName,
                ShippingAddress = new Address
                {
                    Country = contactDto.Country,
                    TimeZone = contactDto.TimeZone
                },
                Email = contactDto.EmailAddress,
                AltrenateEmail = contactDto.AlternateEmailAddress,
                PrimaryNumber = contactDto.PhoneNumber,
                AltrenatePhoneNumber = contactDto.AlternatePhoneNumber,
                PreferedContactMethod = contactDto.PreferredContactMethod,
                PreferedContactTimeFrame = contactDto.PreferredContactTimeFrame,
                PreferedLanguage = contactDto.PreferredLanguage
            };

            if (customerContact != null)
            {
                // The registration id is attached only to the primary contact, and the secondary
                // gets just its contact type.
                if (isPrimary)
                {
                    customerContact.PhRegistrationId = registrationId;
                    customerContact.ContactType = EContactType.PRIMARY;
                }
                else
                {
                    customerContact.ContactType = EContactType.SECONDARY;
                }
            }

            return customerContact;
        }

        /// <summary>
        /// Converts alert to recommendation request dto
        /// </summary>
        /// <param name="registrationId">Registration id</param>
        /// <param name="alertDto">Alert dto object</param>
        /// <param name="deviceDetails">System details</param>
        /// <param name="fusId">File upload service id</param>
        /// <param name="isAnonymousUpload">Whether anonymous upload or not</param>
        /// <param name="accessToken">Access token</param>
        /// <returns>Recommendation dto object</returns>
        private AlertDto GetRecommendationRequestDto(string registrationId, AlertDto alertDto, DeviceDetails deviceDetails, string fusId, bool isAnonymousUpload, string accessToken)
        {
            // This is read from static configuration on every call, so a change to the settings
            // affects later requests.
            bool isCommercialOrProManage = ApplicationConfiguration.AppSettings.IsCommercial || ApplicationConfiguration.AppSettings.IsPromanage;
            bool hasIdentificationInformation = deviceDetails.IdentificationInformation != null && deviceDetails.IdentificationInformation.ToUpper().Equals("FALSE");

            // The fields are copied from the DTO built by ToAlertDto. PartSerialNo,
            // RecommendationId, AgentSource and RequestTechnician are not carried over, and Device
            // is rebuilt from deviceDetails.
            return new AlertDto
            {
                TrapId = alertDto.TrapId,
                EventId = alertDto.EventId,
                EventSource = alertDto.EventSource,
                DiagnosticsOptIn = alertDto.DiagnosticsOptIn,
                ServiceTag = alertDto.ServiceTag,
                SerialNumber = alertDto.SerialNumber,
                Code = alertDto.Code,
                Timestamp = alertDto.Timestamp,

                AlertType = alertDto.AlertType,
                AlertTypeSpecified = alertDto.AlertTypeSpecified,
                Notes = alertDto.Notes,
                CaseSeverity = alertDto.CaseSeverity,
                Severity = alertDto.Severity,
                Message = alertDto.Message,
                FileToken = string.IsNullOrEmpty(alertDto.FileToken) ? fusId : alertDto.FileToken,
                Client = new ClientDto
                {
                    Id = registrationId,
                    Type = proManageClientType,
                    SubClientType = ClientSubType.COMMERCIAL.ToString(),
                    HostName = deviceDetails.Name,
                    IpAddress = deviceDetails.IPAddress,
                    Version = deviceDetails.Version,
                    IdmAccessToken = accessToken
                },
                Device = new DeviceDto
                {
                    SerialNumber = deviceDetails.SerialNumber,
                    ServiceTag = deviceDetails.ServiceTag,
                    ManufacturerCode = deviceDetails.ManufacturerCode,
                    Type = proManageDeviceType,
                    Name = isCommercialOrProManage ? (hasIdentificationInformation ? "TOKEN" : deviceDetails.Name) : deviceDetails.Name,
                    IpAddress = isCommercialOrProManage ? (hasIdentificationInformation ? "0.0.0.0" : GetIpAddress()) : GetIpAddress(),
                    Model = deviceDetails.Model,
                    OperatingSystem = deviceDetails.OperatingSystem,
                    Family = string.Empty,
                    Make = deviceDetails.Platform
                }
            };
        }

        /// <summary>
        /// Fetches country details based on the customer contact
        /// </summary>
        /// <param name="customerContact">Customer contact</param>
        /// <param name="code">Gets code or name</param>
        /// <returns>Name or code based on the input param</returns>
        private string GetCountryDetails(CustomerContact customerContact, bool code)
        {
            // Both guards give an empty string, so callers receive "" and not null when no country
            // is known.
            if (customerContact.ShippingAddress == null)
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(customerContact.ShippingAddress.Country))
            {
                return string.Empty;
            }

            // If the numeric ISO code of the country is known, return it
            if (!code)
            {
                // The numeric ISO lookup runs only for the name form, and a result of "0" counts
                // as unknown and falls through to the separator handling below.
                string isoCode = Iso3166Helper.NumericIsoCode(customerContact.ShippingAddress.Country);
                if (!isoCode.Equals("0"))
                {
                    return isoCode;
                }
            }

            // For a value such as "67:India" or "67-India", the name form returns "India" and the
            // code form returns "67". Only the first two pieces are used.
            if (customerContact.ShippingAddress.Country.Contains(Convert.ToString(':')) || customerContact.ShippingAddress.Country.Contains(Convert.ToString('-')))
            {
                // PhoneHome expects Country ISO as 3166 format.
                // But phoneHome server we are setting as 67:India, while this is not a standard format.
                // Hence we cannot apply standard Mapper here.
                string[] countryData = customerContact.ShippingAddress.Country.Split(':', '-');

                if (!code)
                {
                    return countryData[1];
                }

                return countryData[0];
            }

            // A value without a separator is returned as it is, in both forms.
            return customerContact.ShippingAddress.Country;
        }

        /// <summary>
        /// Converts alert to case creation request dto
        /// </summary>
        /// <param name="client">Client dto</param>
        /// <param name="deviceDetails">System details</param>
        /// <param name="alert">Alert object</param>
        /// <param name="caseNotes">Case notes</param>
        /// <returns>Case creation dto object</returns>
        private AlertDto GetCaseCreationDto(ClientDto client, DeviceDetails deviceDetails, Alert alert, string caseNotes)
        {
            // Case requests always opt in to diagnostics and send an empty Code. RecommendationId
            // is taken from any earlier GetRecommendation result, or null. Device uses the
            // unmasked name and deviceDetails.IPAddress, with Company sent as Family.
            return new AlertDto
            {
                TrapId = alert.TrapId,
                EventId = alert.EventId,
                EventSource = alert.EventSource,
                DiagnosticsOptIn = true,
                ServiceTag = alert.ServiceTag,
                SerialNumber = deviceDetails?.SerialNumber,
                PartSerialNo = alert.EPpid,
                Code = string.Empty,
                Timestamp = alert.TimeStamp.ToString(dateTimeFormat),
                RecommendationId = alert.RecommendationDetails?.RecommendationId,
                AlertType = alert.AlertType,
                Notes = caseNotes,
                CaseSeverity = alert.CaseSeverity.ToString(),
                Severity = alert.Severity.ToString(),
                Message = alert.Message,
                Client = client,
                Device = (deviceDetails == null) ? null : new DeviceDto
                {
                    ServiceTag = deviceDetails.ServiceTag,
                    SerialNumber = deviceDetails.SerialNumber,
                    Type = proManageDeviceType,
                    ManufacturerCode = deviceDetails.ManufacturerCode,
                    Name = deviceDetails.Name,
                    IpAddress = deviceDetails.IPAddress,
                    Model = deviceDetails.Model,
                    OperatingSystem = deviceDetails.OperatingSystem,
                    Family = deviceDetails.Company,
                    Make = deviceDetails.Platform,
                    Status = ClientStatus.ACTIVE.ToString()
                }
            };
        }

        /// <summary>
        /// Gets phone home client dto
        /// </summary>
        /// <param name="primaryContact">Primary contact details</param>
        /// <param name="secondaryContact">Secondary contact details</param>
        /// <param name="deviceDetails">System Details</param>
        /// <param name="registrationId">Registration id</param>
        /// <param name="accessToken">Access token</param>
        /// <param name="isDeviceRequired"> isDeviceRequired</param>
        /// <returns>PH client dto object</returns>
        private ClientDto GetClientDto(CustomerContact primaryContact, CustomerContact secondaryContact, DeviceDetails deviceDetails, string registrationId, string accessToken, bool isDeviceRequired = true)
        {
            bool isCommercialOrProManage = ApplicationConfiguration.AppSettings.IsCommercial || ApplicationConfiguration.AppSettings.IsPromanage;
            ClientDto clientDto = new ClientDto
            {
                Id = registrationId,
                Type = proManageClientType,
                SubClientType = ClientSubType.COMMERCIAL.ToString(),
                HostName = isCommercialOrProManage ? ((deviceDetails?.IdentificationInformation != null && deviceDetails.IdentificationInformation.ToUpper().Equals("FALSE")) ? "TOKEN" : (deviceDetails != null ? deviceDetails.Name : string.Empty)) : deviceDetails != null ? deviceDetails.Name : string.Empty,
                IpAddress = isCommercialOrProManage ? ((deviceDetails?.IdentificationInformation != null && deviceDetails.IdentificationInformation.ToUpper().Equals("FALSE")) ? "0.0.0.0" : GetIpAddress()) : GetIpAddress(),
                Version = deviceDetails != null ? deviceDetails.Version : string.Empty,
                CompanyName = primaryContact != null ? primaryContact.CompanyName : string.Empty,
                CountryCodeIso = GetCountryDetails(primaryContact, false),
                EmailOptIn = primaryContact != null && primaryContact.SubscribeToEmail,
                ReportingOptIn = false,
                RegistrationStatus = ClientStatus.ACTIVE.ToString(),
                PolicyVersion = "1.0.0",
                IdmAccessToken = accessToken,
                PrimaryContact = ToContactDto(primaryContact),
                SecondaryContact = ToContactDto(secondaryContact)
            };

            // A secondary contact without its own language takes the primary's. Because
            // ToContactDto blanks the language when there is no first name, such a secondary
            // always inherits here, which needs PrimaryContact to be present.
            if (clientDto.SecondaryContact != null)
            {
                clientDto.SecondaryContact.PreferredLanguage = (clientDto.SecondaryContact != null && string.IsNullOrEmpty(clientDto.SecondaryContact.PreferredLanguage)) ? clientDto.PrimaryContact.PreferredLanguage : clientDto.SecondaryContact.PreferredLanguage;
            }

            // The device is attached only when requested and known; CreateCase turns it off and
            // sends the device on each alert instead.
            clientDto.Device = (isDeviceRequired && deviceDetails != null) ? GetDeviceDto(deviceDetails) : null;

            return clientDto;
        }

        /// <summary>
        /// Converts contactDetails to contactDto
        /// </summary>
        /// <param name="customerContact">Customer contact</param>
        /// <returns>Contact Dto</returns>
        private ContactDto ToContactDto(CustomerContact customerContact)
        {
            // A null contact maps to null, which is how an absent secondary contact reaches the
            // server.
            if (customerContact == null)
            {
                return null;
            }

            return new ContactDto
            {
                // The contact ID is not set; it only tells primary and secondary contact apart locally.
                // FirstName : Mandatory
                // LastName : Optional, as customers do not always provide a last name.
                FirstName = customerContact.FirstName,
                LastName = customerContact.LastName,
                Country = GetCountryDetails(customerContact, false),
                TimeZone = customerContact.ShippingAddress?.TimeZone,
                PhoneNumber = customerContact.PrimaryNumber,
                AlternatePhoneNumber = customerContact.AltrenatePhoneNumber,
                FaxNumber = string.Empty,
                EmailAddress = customerContact.Email,
                AlternateEmailAddress = customerContact.AltrenateEmail,
                PreferredContactMethod = !string.IsNullOrEmpty(customerContact.FirstName) ? customerContact.PreferedContactMethod : string.Empty,
                PreferredLanguage = !string.IsNullOrEmpty(customerContact.FirstName) ? customerContact.PreferedLanguage : string.Empty,
                PreferredContactTimeFrame = !string.IsNullOrEmpty(customerContact.FirstName)
                    ? string.IsNullOrEmpty(customerContact.PreferedContactTimeFrame) ? null : customerContact.PreferedContactTimeFrame
                    : string.Empty
            };
        }

        /// <summary>
        /// Converts alerts to alert dto objects
        /// </summary>
        /// <param name="alerts">Alerts</param>
        /// <param name="deviceDetails">System details</param>
        /// <param name="fusId">File upload service id</param>
        /// <returns>Alert dto objects</returns>
        private static AlertDto[] ToAlertDtos(IEnumerable<Alert> alerts, DeviceDetails deviceDetails, string fusId)
        {
            // ToArray converts all alerts at once here, so the changes ToAlertDto makes to each
            // alert happen before any request is sent.
            return alerts.Select(alert => ToAlertDto(alert, deviceDetails, fusId)).ToArray();
        }

        /// <summary>
        /// Converts alert object to alert dto object
        /// </summary>
        /// <param name="alert">Alert</param>
        /// <param name="deviceDetails">System details</param>
        /// <param name="fusId">File upload service id</param>
        /// <returns>Alert dto</returns>
        public static AlertDto ToAlertDto(Alert alert, DeviceDetails deviceDetails, string fusId)
        {
            // DDV and EPSA alerts always count as scheduled, and PCDR alerts only when their
            // AlertType equals the Scheduled name. The flag is only ever set to true here and
            // never cleared.
            if (alert.EventSource == "DDV" || alert.EventSource == "EPSA")
            {
                alert.IsScheduledOrMonitoredAlert = true;
            }
            else if (alert.EventSource == "PCDR" && !string.IsNullOrEmpty(alert.AlertType))
            {
                if (alert.AlertType == AlertTypes.Scheduled.ToString())
                {
                    alert.IsScheduledOrMonitoredAlert = true;
                }
            }

            bool isCommercialOrProManage = ApplicationConfiguration.AppSettings.IsCommercial || ApplicationConfiguration.AppSettings.IsPromanage;

            if (isCommercialOrProManage)
            {
                // The WMI query reads the user name of this computer system; First() throws if the
                // query returns no rows.
                ManagementObjectCollection managementObjectCollection = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem").Get();
                string username = (string)managementObjectCollection.Cast<ManagementBaseObject>().First()["UserName"];
                // LOGGED_USER is added only when it is missing, so converting the same alert twice
                // does not add it twice.
                if (!(from x in alert.Properties where x.Key == "LOGGED_USER" select x).Any())
                {
                    string loggedUser = ((deviceDetails.IdentificationInformation != null && deviceDetails.IdentificationInformation.ToUpper().Equals("FALSE")) ? "TOKEN" : username);
                    alert.Properties.Add("LOGGED_USER", loggedUser);
                }

                // A MAC address is added only when the device has one, and it is masked as "TOKEN"
                // under the same IdentificationInformation rule.
                if (!string.IsNullOrEmpty(deviceDetails.MacAddress))
                {
                    if (!(from x in alert.Properties where x.Key == "MAC_ADDRESS" select x).Any())
                    {
                        string macAddress = (deviceDetails.IdentificationInformation != null && deviceDetails.IdentificationInformation.ToUpper().Equals("FALSE")) ? "TOKEN" : deviceDetails.MacAddress;
                        alert.Properties.Add("MAC_ADDRESS", macAddress);
                    }
                }
            }

            if (alert == null)
            {
                return null;
            }

            // The device service tag wins over the alert's own tag. RecommendationId is sent as an
            // empty string rather than null. The file token prefers the alert's own fusId.
            return new AlertDto
            {
                EventId = alert.EventId,
                TrapId = alert.TrapId,
                EventSource = alert.EventSource,
                Severity = alert.Severity.ToString(),
                Message = alert.Message,
                Timestamp = alert.TimeStamp.ToString(dateTimeFormat),
                ServiceTag = string.IsNullOrEmpty(deviceDetails.ServiceTag) ? alert.ServiceTag : deviceDetails.ServiceTag,
                Device = (deviceDetails == null) ? null : new DeviceDto
                {
                    Name = isCommercialOrProManage ? (deviceDetails.IdentificationInformation != null && deviceDetails.IdentificationInformation.ToUpper().Equals("FALSE") ? "TOKEN" : deviceDetails.Name) : deviceDetails.Name,
                    IpAddress = isCommercialOrProManage ? (deviceDetails.IdentificationInformation != null && deviceDetails.IdentificationInformation.ToUpper().Equals("FALSE") ? "0.0.0.0" : GetIpAddress()) : GetIpAddress(),
                    Model = deviceDetails.Model,
                    Type = proManageDeviceType,
                    OperatingSystem = deviceDetails.OperatingSystem
                },
                CaseSeverity = alert.CaseSeverity.ToString(),
                PartSerialNo = alert.EPpid,
                Code = alert.EpsaValidationCode,
                RecommendationId = (alert.RecommendationDetails != null && alert.RecommendationDetails.RecommendationId != null) ? alert.RecommendationDetails.RecommendationId : string.Empty,
                FileToken = string.IsNullOrEmpty(alert.fusId) ? fusId : alert.fusId,
                AlertType = ApplicationConfiguration.AppSettings.IsPromanage ? PhoneHomeServerApi.AlertTypes.Scheduled.ToString() : alert.IsScheduledOrMonitoredAlert ? PhoneHomeServerApi.AlertTypes.Scheduled.ToString() : PhoneHomeServerApi.AlertTypes.OnDemand.ToString(),
                AlertTypeSpecified = true,
                AgentSource = ApplicationConfiguration.AppSettings.IsCommercial ? PhoneHomeServerApi.AgentSourceType.COMMERCIAL.ToString() : PhoneHomeServerApi.AgentSourceType.CONSUMER.ToString(),

                RequestTechnician = (alert.RequestTechnician == null) ? false : (bool)alert.RequestTechnician,
                RequestTechnicianSpecified = (alert.RequestTechnician != null)
            };
        }

        /// <summary>
        /// Gets the IP Address of the system
        /// </summary>
        /// <returns>IP Address</returns>
        private static string GetIpAddress()
        {
            // The machine resolves its own name through DNS and takes the first IPv4 address; a
            // DNS failure throws to the caller.
            System.Net.IPAddress ipAddress = (from i in System.Net.Dns.GetHostEntry(System.Environment.MachineName).AddressList
                                              where i.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
                                              select i).FirstOrDefault();

            // A host with only IPv6 addresses gives an empty string.
            if (ipAddress == null)
            {
                return string.Empty;
            }

            return Convert.ToString(ipAddress);
        }

        /// <summary>
        /// Converts device details to device dto
        /// </summary>
        /// <param name="deviceDetails">Device details</param>
        /// <returns>Device dto object</returns>
        private DeviceDto GetDeviceDto(DeviceDetails deviceDetails)
        {
            bool isCommercialOrProManage = ApplicationConfiguration.AppSettings.IsCommercial || ApplicationConfiguration.AppSettings.IsPromanage;

            // A null ManufacturerCode blanks both ManufacturerCode and SerialNumber. The name is
            // masked by the IdentificationInformation rule, while IpAddress is taken from
            // deviceDetails as it is.
            return (deviceDetails == null) ? null : new DeviceDto
            {
                // Service Tag and MfgCode are Mandatory for device
                // Incase if Manufacturer Code is not null then value has to be assigned to serial number else blank string has to be assigned
                SerialNumber = deviceDetails.ManufacturerCode == null ? string.Empty : deviceDetails.SerialNumber,
                ServiceTag = deviceDetails.ServiceTag,
                ManufacturerCode = deviceDetails.ManufacturerCode == null ? string.Empty : deviceDetails.ManufacturerCode,
                Type = proManageDeviceType,
                Name = isCommercialOrProManage ? (deviceDetails.IdentificationInformation != null && deviceDetails.IdentificationInformation.ToUpperInvariant().Equals("FALSE") ? "TOKEN" : deviceDetails.Name) : deviceDetails.Name,
                IpAddress = deviceDetails.IPAddress,
                Model = deviceDetails.Model,
                OperatingSystem = deviceDetails.OperatingSystem,
                Family = deviceDetails.Company,
                Make = deviceDetails.Platform,
                Status = ClientStatus.ACTIVE.ToString()
            };
        }

        /// <summary>
        /// Converts to deregister dto object
        /// </summary>
        /// <param name="registrationId">Registration id</param>
        /// <param name="accessToken">Access token</param>
        /// <param name="deviceDetails">Device details</param>
        /// <returns>De-Register dto object</returns>
        private DeRegisterDto GetDeRegisterDto(string registrationId, string accessToken, DeviceDetails deviceDetails)
        {
            // Both the client and the device are marked DEREGISTERED, and the device carries only
            // its identifying fields and status.
            return new DeRegisterDto
            {
                Id = registrationId,
                Type = proManageClientType,
                RegistrationStatus = ClientStatus.DEREGISTERED.ToString(),
                Notes = string.Empty,
                Device = deviceDetails == null ? null : new DeviceDto
                {
                    ServiceTag = deviceDetails.ServiceTag,
                    SerialNumber = deviceDetails.SerialNumber,
                    Status = ClientStatus.DEREGISTERED.ToString(),
                    ManufacturerCode = deviceDetails.ManufacturerCode
                },
                IdmAccessToken = accessToken
            };
        }

        /// <summary>
        /// Gets the resource xml file
        /// </summary>
        /// <param name="assemblyName">Assembly name</param>
        /// <param name="fileName">File name</param>
        /// <returns>Returns Resource Xml File</returns>
        private string GetResourceXmlFile(string assemblyName, string fileName)
        {
            // The path is the two parts joined with a backslash; File.ReadAllText throws if the
            // file is missing, and nothing here catches it.
            string output = string.Empty;

            // open file and set output string here
            output = File.ReadAllText(assemblyName + "\\" + fileName);
            return output;
        }

        /// <summary>
        /// Gets the notes for Nota if user is from Brazil
        /// </summary>
        /// <param name="customerContact">Customer contact object</param>
        /// <returns>Notes for Nota</returns>
        private string GetNotesForNotaIfBrazil(CustomerContact customerContact)
        {
            // The country test is a case-insensitive search for "BR" anywhere in the country
            // string, such as "76:BR".
            if (customerContact != null && customerContact.ShippingAddress != null && customerContact.ShippingAddress.Country != null && customerContact.ShippingAddress.Country.IndexOf("BR", StringComparison.InvariantCultureIgnoreCase) != -1)
            {
                // Missing values become "Not Available". For example, CNPJ "123" with no Ie gives
                // "CNPJ:123 Inscrição Estadual:Not Available".
                string cnpj = !string.IsNullOrEmpty(customerContact.ShippingAddress.Cnpj) ? customerContact.ShippingAddress.Cnpj : notAvailable;
                string ie = !string.IsNullOrEmpty(customerContact.ShippingAddress.Ie) ? customerContact.ShippingAddress.Ie : notAvailable;
                return string.Format("CNPJ:{0} Inscrição Estadual:{1}", cnpj, ie);
            }

            // Contacts that fail the test get empty notes, which CreateCase passes on as they are.
            return string.Empty;
        }

        #endregion
    }
}
