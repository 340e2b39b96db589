/*
 * Builds the phone home clients in a Unity container, wired the way the agent does, over the
 * settings of the current domain. Each public method is one job that tests call across the domain
 * boundary. A job resolves a client from the container and feeds it contacts, alerts and device
 * details from the builders below. It then turns what comes back into pipe-joined strings through
 * the Summary overloads. A registration changed on the container, as
 * GetRecommendationRestWithoutAnswerFor does, affects every later resolve in this probe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.SystemDetailsProvider;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Unity;
using Unity.Injection;

namespace Torritix.Services.SupportAssist.PhoneHomeServer.Tests
{
    /// <summary>
    /// Runs inside the clients' application domain: builds the clients as the agent's container does
    /// (Unity, [Dependency] properties) over the settings of the domain, runs a job and hands back
    /// what came of it as text.
    /// </summary>
    public sealed class ClientProbe : MarshalByRefObject
    {
        /// <summary>
        /// This is the access token passed to every call that takes one. As a const, it is compiled
        /// into any caller that reads it, so no call across the domain is needed.
        /// </summary>
        public const string Token = "access-token-1";

        /// <summary>
        /// The container lives as long as the probe; the constructor fills it once.
        /// </summary>
        private readonly IUnityContainer container = new UnityContainer();

        public ClientProbe()
        {
            // The settings object read from this domain's configuration file, registered as a
            // single shared instance.
            container.RegisterInstance(ApplicationConfiguration.AppSettings);
            container.RegisterType<IRestClient, RestClient>();
            container.RegisterType<IPhoneHomeServerKeyProvider, PhoneHomeServerKeyProvider>();
            container.RegisterType<IETorritixApiKeyProvider, ETorritixApiKeyProvider>();
            container.RegisterType<IFileUpoloadKeyProvider, FileUploadKeyProvider>();
            container.RegisterType<IBindingProvider, BindingProvider>();
            container.RegisterType<IWebServiceChannelFactory, WebServiceChannelFactory>();
            container.RegisterInstance<ILanguageProvider>(new CultureLanguageProvider());
            // Both services are the same throwing object, so any use of them in a job shows up as
            // an exception.
            container.RegisterInstance<IMyAccount>(new NotCalled());
            container.RegisterInstance<IDeviceDetailsProvider>(new NotCalled());
            // The four trailing constructor arguments are fixed to empty strings; Unity resolves
            // the first two from the registrations above.
            container.RegisterType<IPhoneHomeServerRest, PhoneHomeServerRest>(
                new InjectionConstructor(typeof(IBindingProvider), typeof(IWebServiceChannelFactory), string.Empty, string.Empty, string.Empty, string.Empty));
            container.RegisterType<IPhoneHomeServer, PhoneHomeServer>();
        }

        /// <summary>
        /// A RegisterType without a lifetime manager is transient in Unity, so each read of Rest or
        /// Soap builds a new client.
        /// </summary>
        private IPhoneHomeServerRest Rest => container.Resolve<IPhoneHomeServerRest>();

        private IPhoneHomeServer Soap => container.Resolve<IPhoneHomeServer>();

        #region REST

        /// <summary>
        /// Builds one alert per tag, with event ids "2000-012" plus the index: the first is
        /// "2000-0120" and the second "2000-0121". Only the first alert carries a recommendation
        /// id.
        /// </summary>
        public string[] CreateCasesRest(params string[] serviceTags)
        {
            // The second alert has had no recommendation: its case is asked for all the same.
            List<Alert> alerts = serviceTags.Select((tag, i) => NewAlert(tag, "EPSA", "2000-012" + i, i == 0 ? "REC-1" : null)).ToList();
            // The null-conditional call passes a null result through as a null array instead of
            // throwing.
            return Rest.CreateCase(Primary(), null, alerts, false, true, "PH-1", Device("ENT0001"), Token, "fus-1", false)?.Select(Summary).ToArray();
        }

        public string[] CreateCaseRestWithoutCountry(string serviceTag)
        {
            CustomerContact primary = Primary();
            // Only the primary contact's country is cleared; the rest of the address stays filled
            // in.
            primary.ShippingAddress.Country = null;
            return Rest.CreateCase(primary, null, new List<Alert> { NewAlert(serviceTag, "EPSA", "2000-0120", null) }, false, true, "PH-1", Device(serviceTag), Token, "fus-1", false)?.Select(Summary).ToArray();
        }

        public string RegisterRest()
        {
            return Rest.Register(Primary(), Secondary(), Token, true, Device("ENT0001"), false);
        }

        public string[] GetContactsRest()
        {
            return Rest.GetContacts(Token, Device("ENT0001")).Select(Summary).ToArray();
        }

        public bool UpdateContactsRest(string registrationId, string phoneNumber)
        {
            CustomerContact primary = Primary();
            // The phone number is replaced, so the update differs from what Primary registered.
            primary.PrimaryNumber = phoneNumber;
            return Rest.UpdateContacts(primary, Secondary(), "Lima Ltda", primary.Email, "5551234", Token, Device("ENT0001"), registrationId, "profile-1");
        }

        public bool DeRegisterRest(string registrationId)
        {
            return Rest.DeRegister(Token, registrationId, Device("ENT0001"));
        }

        /// <summary>
        /// The alerts as they come back, then the response code.
        /// </summary>
        public string[] GetRecommendationRest()
        {
            // Two alerts from different sources for the same service tag.
            List<Alert> alerts = new List<Alert> { NewAlert("ENT0001", "EPSA", "2000-0123", null), NewAlert("ENT0001", "PCDR", "MEM-7", null) };
            IEnumerable<Alert> recommended = Rest.GetRecommendation(alerts, "batch-1", Token, "PH-1", Device("ENT0001"), "fus-1", false, out ResponseDetails response);
            // The response code is always the last entry, even when no alerts come back. A null
            // response leaves "code=" with nothing after it.
            return (recommended?.Select(Summary) ?? new string[0]).Concat(new[] { "code=" + response?.Code }).ToArray();
        }

        /// <summary>
        /// As GetRecommendationRest, with no answer to the request for the event given.
        /// </summary>
        public string[] GetRecommendationRestWithoutAnswerFor(string eventId)
        {
            // This registration replaces the container's IRestClient, so this call and every later
            // resolve here get NoAnswerFor.
            container.RegisterInstance<IRestClient>(new NoAnswerFor(eventId));
            return GetRecommendationRest();
        }

        public string[] GetAssetDetailsRest(string serviceTag)
        {
            // Each asset becomes line of business, shipped date and retail tag; a missing
            // RetailInfo leaves the last part empty.
            return Rest.GetAssetDeviceDetails(serviceTag).Select(asset =>
                string.Join("|", asset.ProductLOB, asset.ShippedDate.ToString("yyyy-MM-dd"), asset.RetailInfo?.RetailTag)).ToArray();
        }

        #endregion

        #region SOAP

        public string RegisterSoap()
        {
            return Soap.Register(Primary(), Secondary(), Token, true, Device("ENT0001"), false, "AuthService");
        }

        public string[] GetContactsSoap()
        {
            return Soap.GetContacts(Token, Device("ENT0001"))?.Select(Summary).ToArray();
        }

        public string UpdateContactsSoap(string registrationId, string phoneNumber)
        {
            CustomerContact primary = Primary();
            primary.PrimaryNumber = phoneNumber;
            return Soap.UpdateContacts(primary, Secondary(), "Lima Ltda", primary.Email, "5551234", Token, Device("ENT0001"), registrationId, "profile-1", "AuthService");
        }

        public bool DeRegisterSoap(string registrationId)
        {
            // The SOAP DeRegister takes "profile-1" in the place where the REST one takes the
            // token.
            return Soap.DeRegister("profile-1", registrationId, Device("ENT0001"));
        }

        /// <summary>
        /// Recommendations for a DDV alert and an on-demand PCDR alert, then their cases (an anonymous
        /// upload), then the case query; the three answers in turn.
        /// </summary>
        public string[][] RecommendationCaseAndQuerySoap(string serviceTag)
        {
            Alert ddv = NewAlert(serviceTag, "DDV", "DDV-3", null);
            Alert pcdr = NewAlert(serviceTag, "PCDR", "MEM-7", null);
            // The PCDR alert is marked on-demand by its enum member's name.
            pcdr.AlertType = AlertTypes.OnDemand.ToString();
            var alerts = new List<Alert> { ddv, pcdr };
            // The same Alert objects then go to CreateCase, so any change GetRecommendation makes
            // to them is what CreateCase receives.
            string[] recommended = Soap.GetRecommendation(alerts, "batch-1", Token, "PH-7", Device(serviceTag), "fus-1", true, out ResponseDetails response)?.Select(Summary).ToArray();
            string[] created = Soap.CreateCase(Primary(), Secondary(), alerts, false, true, "PH-7", Device(serviceTag), Token, "fus-1", true)?.Select(Summary).ToArray();
            string[] queried = Soap.CaseQuery("PH-7", Device(serviceTag))?.Select(Summary).ToArray();
            // The response code comes last as a one-element array; a null response puts a null in
            // it.
            return new[] { recommended, created, queried, new[] { response?.Code.ToString() } };
        }

        #endregion

        /// <summary>
        /// Resolves one key provider and draws both keys count times from it, joining each pair
        /// with "|".
        /// </summary>
        public string[] DrawKeys(int count)
        {
            var keys = container.Resolve<IPhoneHomeServerKeyProvider>();
            return Enumerable.Range(0, count).Select(_ => keys.GetProManageCaseServicesEApiKey() + "|" + keys.GetProManageCaseServicesSACKey()).ToArray();
        }

        /// <summary>
        /// Every alert shares the fixed trap, message, severities and timestamp;
        /// RecommendationDetails is set only when an id is given.
        /// </summary>
        private static Alert NewAlert(string serviceTag, string source, string eventId, string recommendationId)
        {
            return new Alert(serviceTag)
            {
                EventSource = source,
                EventId = eventId,
                TrapId = "7",
                Message = "Fan failure",
                Severity = ESeverity.CRITICAL,
                CaseSeverity = ECaseSeverity.HIGH,
                TimeStamp = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc),
                RecommendationDetails = recommendationId == null ? null : new RecommendationDetails { RecommendationId = recommendationId }
            };
        }

        /// <summary>
        /// Each call returns a new contact, so a job can change fields without affecting other
        /// jobs.
        /// </summary>
        private static CustomerContact Primary()
        {
            return new CustomerContact
            {
                ContactType = EContactType.PRIMARY,
                FirstName = "Ana",
                LastName = "Lima",
                Email = "ana@example.org",
                PrimaryNumber = "5551234",
                CompanyName = "Lima Ltda",
                PreferedLanguage = "pt-BR",
                ShippingAddress = new Address
                {
                    AddressLine1 = "Rua 1",
                    City = "Sao Paulo",
                    StateCode = "SP",
                    ZipOrPostalCode = "01000-000",
                    Country = "BR",
                    TimeZone = "E. South America Standard Time"
                }
            };
        }

        private static CustomerContact Secondary()
        {
            return new CustomerContact { ContactType = EContactType.SECONDARY, FirstName = "Rui", LastName = "Dias", Email = "rui@example.org", PrimaryNumber = "5559876" };
        }

        private static DeviceDetails Device(string serviceTag)
        {
            return new DeviceDetails
            {
                Name = "DESKTOP-1",
                ServiceTag = serviceTag,
                Model = "Inspiron 5000",
                OperatingSystem = "Windows 10",
                Version = "3.10",
                SerialNumber = "SN1",
                ManufacturerCode = "MC1",
                IPAddress = "127.0.0.1"
            };
        }

        /// <summary>
        /// string.Join writes null fields as empty, so the position of each part stays fixed.
        /// </summary>
        private static string Summary(CaseDetails caseDetails)
        {
            return string.Join("|", caseDetails.ServiceTag, caseDetails.CaseStatus, caseDetails.WarrantyStatus, caseDetails.CaseId, caseDetails.Title);
        }

        private static string Summary(CustomerContact contact)
        {
            // A contact without a shipping address, such as Secondary, yields an empty country.
            return string.Join("|", contact.ContactType, contact.FirstName, contact.PrimaryNumber, contact.ShippingAddress?.Country, contact.PhRegistrationId);
        }

        private static string Summary(Alert alert)
        {
            RecommendationDetails details = alert.RecommendationDetails;
            return string.Join("|", alert.EventSource, alert.EventId, details?.Status, details?.Message, details?.ReplacebleUnit, details?.ServiceType, details?.RecommendationId);
        }

        /// <summary>
        /// The agent's language provider answers from the diagnostics engine; here the culture of a
        /// language is its usual region.
        /// </summary>
        private sealed class CultureLanguageProvider : ILanguageProvider
        {
            public LanguageDetails GetPcDrLanguageDetails() => new LanguageDetails { Language = "en", Culture = "US" };

            public LanguageDetails GetLanguageDetails() => GetPcDrLanguageDetails();

            /// <summary>
            /// Returns "BR" for "pt" and "US" for any other language.
            /// </summary>
            public string GetCulture(string language) => language == "pt" ? "BR" : "US";
        }

        /// <summary>
        /// The REST client, giving an empty answer to an alert request for one event.
        /// </summary>
        private sealed class NoAnswerFor : IRestClient
        {
            /// <summary>
            /// Wraps a real RestClient; every request except the matching one is passed to it
            /// unchanged.
            /// </summary>
            private readonly RestClient restClient = new RestClient();
            private readonly string eventId;

            public NoAnswerFor(string eventId) => this.eventId = eventId;

            /// <summary>
            /// When the request is an AlertDto with the given EventId, the response type's default
            /// comes back and nothing is sent. Any other request, including non-AlertDto ones, goes
            /// to the real client.
            /// </summary>
            public TResponse PerformAction<TRequest, TResponse>(HttpRestVerb verb, string url, Dictionary<string, string> headers, TRequest request) =>
                (request as AlertDto)?.EventId == eventId ? default(TResponse) : restClient.PerformAction<TRequest, TResponse>(verb, url, headers, request);

            public T GetResponse<T>(string url, Dictionary<string, string> headers) => restClient.GetResponse<T>(url, headers);
        }

        /// <summary>
        /// Services the phone home clients take but do not call in these jobs.
        /// </summary>
        private sealed class NotCalled : IMyAccount, IDeviceDetailsProvider
        {
            /// <summary>
            /// Each member throws NotSupportedException, so a job that reaches one fails with that
            /// exception.
            /// </summary>
            public MyAccountToken GetTokens(string secretKey, bool sendSecretKeyOld) => throw new NotSupportedException();

            public CustomerContact GetUserDetails(string accessToken) => throw new NotSupportedException();

            public bool IsRefreshTokenValid(string refreshToken, string accessToken, DateTime modifiedTime, DeviceDetails deviceDetails, bool isRenewRequired) => throw new NotSupportedException();

            public MyAccountToken RenewRefreshToken(DeviceDetails deviceDetails) => throw new NotSupportedException();

            public DeviceDetails GetDeviceDetails() => throw new NotSupportedException();
        }
    }
}
