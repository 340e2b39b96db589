using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Net;
using CaseInfoType = Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.CaseInfoType;
using CaseResponseDataType = Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.CaseResponseDataType;
using ContactType = Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.ContactType;
using ERecommendationStatus = Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated.ERecommendationStatus;
using GetRecommendationOperationResponse = Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetRecommendationOperationResponse;
using GetRegistrationInfoOperationResponse = Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetRegistrationInfoOperationResponse;
using RecommendationDetails = Torritix.Services.SupportAssist.DomainModel.RecommendationDetails;

namespace Torritix.Services.SupportAssist.PhoneHomeServer
{
    public static class PhoneHomeServerConversion
    {
        /// <summary>
        /// Static logger shared by every conversion; ToWarranty uses it to write the parsed
        /// warranty fields and any failure while parsing them.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(PhoneHomeServerConversion), "");

        /// <summary>
        /// Gets the ip address of the device
        /// </summary>
        /// <returns>Ip address</returns>
        private static string GetIpAddress()
        {
            // Resolves this machine's own name through DNS and takes the first IPv4 (InterNetwork)
            // entry, so IPv6 addresses are passed over. A DNS failure throws from here into the
            // caller.
            var localIP = Dns.GetHostEntry(Environment.MachineName).AddressList.FirstOrDefault(i => i.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork); ;
            // With no IPv4 address an empty string is returned rather than null, so the header and
            // alert IP fields get an empty value instead of being left out.
            if (localIP == null)
            {
                return string.Empty;
            }
            return Convert.ToString(localIP);
        }

        /// <summary>
        /// Each quoted part is literal text, so the result reads as date, a literal 'T', time, the
        /// literal 'GMT', then the K specifier. K adds the offset (for example "+02:00") for a
        /// Local value such as DateTime.Now, "Z" for a UTC value, and nothing for an Unspecified
        /// value.
        /// </summary>
        public const string DateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'GMT'K";
        #region Documentation
        /* Conversion methods are organized sequentially as follows
        1. Request conversion
        2. Response conversion
        3. Sub object conversion
        */
        /* Conversion methods pattern
        For simple instance To<Type> should be used.
        For type that needs conversion together(Asset) from different class(Device,Property) public static To<Type>(parameters) should be used.
        Have separate conversion methods for nested classes.
        */
        #endregion Documentation

        #region Register

        /// <summary>
        /// Creates a Register Client request API request.
        /// </summary>
        /// <param name="customer">Customer object</param>
        /// <param name="deviceDetails">Device details</param>
        /// <param name="accessToken">myaccess token from logged in users</param>
        /// <param name="isOneToOne">isOneToOne or not</param>
        /// <param name="isTechDirectUser">isTechDirectUser</param>
        /// <param name="providerType">weblogin or AppDetect</param>
        /// <param name="deviceGroupName">Device group name to which the registering device must be part of </param>
        /// <returns>Generated API request object</returns>
        public static AlertOperationRequest RegistrationRequest(Customer customer, DeviceDetails deviceDetails, string accessToken, bool isOneToOne, bool isTechDirectUser, string providerType = "", string deviceGroupName = "")
        {
            // Commercial mode decides both whether the device name is masked and whether
            // DEVICE_GROUP is sent. deviceDetails must be non-null, because its properties are
            // read while the dictionary is built, before any null check in ToSourceHeaderType.
            bool isCommercial = ApplicationConfiguration.AppSettings.IsCommercial;
            // The fixed keys come first, so each optional key below is added at most once and
            // Dictionary.Add cannot hit a duplicate. The booleans are sent upper-cased as "TRUE"
            // or "FALSE". DEVICE_NAME becomes "TOKEN" only in commercial mode when
            // IdentificationInformation is "false" in any case; otherwise it is the real device
            // name.
            var propertyList = new Dictionary<string, string>
            {
                { "SERVICE_TAG", deviceDetails.ServiceTag },
                { "DEVICE_NAME", isCommercial && deviceDetails.IdentificationInformation != null
                && deviceDetails.IdentificationInformation.ToUpper().Equals("FALSE")
                ? "TOKEN" : deviceDetails.Name },
                { "DEVICE_MODEL", deviceDetails.Model },
                { "DEVICE_OS", deviceDetails.OperatingSystem },
                { "IS_ONETOONE_CUST", isOneToOne.ToString().ToUpper() },
                { "CNT_TD_CC", isTechDirectUser.ToString().ToUpper() }
            };
            // Optional properties are added only when they have a value, so empty provider, token
            // or profile id values are left out of the request rather than sent blank.
            if (!string.IsNullOrEmpty(providerType))
            {
                propertyList.Add("PROVIDER_TYPE", providerType);
            }

            if (!string.IsNullOrEmpty(accessToken))
            {
                propertyList.Add("MYACCNT_ACCSSTOKEN", accessToken);
            }

            // The null-conditional chain lets a null customer or a null primary contact skip the
            // profile id; the unconditional access on the next line runs only after the chain has
            // proved both are present.
            if (!string.IsNullOrEmpty(customer?.PrimaryContact?.Id))
            {
                propertyList.Add("MYACCNT_PROFILEID", customer.PrimaryContact.Id);
            }
            // A device group is sent only in commercial mode; in consumer mode a given group name
            // is ignored.
            if (isCommercial && !string.IsNullOrEmpty(deviceGroupName))
            {
                propertyList.Add("DEVICE_GROUP", deviceGroupName);
            }
            // The dictionary is turned into the PropertyType array before the header exists, and
            // the array is then assigned over whatever Properties the header builder left.
            var properties = ToPropertyType(propertyList);

            // The overload without an id gives an empty ClientId, which the next lines replace
            // with "0" because the device has no registration id yet.
            var sourceHeader = deviceDetails.ToSourceHeaderType();
            sourceHeader.Properties = properties;
            // RequestId and the REGISTER_CLIENT operation below tell the server which action this
            // request asks for; UpdateContactsRequest reuses the same pair with different
            // properties.
            sourceHeader.ClientId = "0";
            sourceHeader.RequestId = "register_request";

            // Create a Register Client API request
            return new AlertOperationRequest
            {
                SourceHeader = sourceHeader,
                CustomerHeader = customer.ToCustomerHeaderType(),
                WebCaseOperation = new WebCaseOperationType { Operation = "REGISTER_CLIENT" }
            };
        }

        /// <summary>
        /// Creates a Test Service Request API request
        /// </summary>
        /// <param name="customer">Customer object</param>
        /// <param name="deviceDetails">Device details</param>
        /// <param name="registrationId">Registration id</param>
        /// <param name="accessToken">myaccess token from logged in users</param>
        /// <param name="isOneToOne">isOneToOne or not</param>
        /// <param name="isTechDirectUser">isTechDirectUser</param>
        /// <param name="providerType">weblogin or AppDetect</param>
        /// <returns>Generated API request object</returns>
        public static AlertOperationRequest TestServiceRequest(Customer customer, DeviceDetails deviceDetails, string registrationId, string accessToken, bool isOneToOne, bool isTechDirectUser, string providerType = "")
        {
            // Builds the same device and account properties as RegistrationRequest, except that it
            // never adds DEVICE_GROUP.
            bool isCommercial = ApplicationConfiguration.AppSettings.IsCommercial;
            var propertyList = new Dictionary<string, string>
            {
                { "SERVICE_TAG", deviceDetails.ServiceTag },
                 { "DEVICE_NAME", isCommercial && deviceDetails.IdentificationInformation != null
                && deviceDetails.IdentificationInformation.ToUpper().Equals("FALSE")
                ? "TOKEN" : deviceDetails.Name },
                { "DEVICE_MODEL", deviceDetails.Model },
                { "DEVICE_OS", deviceDetails.OperatingSystem },
                { "IS_ONETOONE_CUST", isOneToOne.ToString().ToUpper() },
                { "CNT_TD_CC", isTechDirectUser.ToString().ToUpper() }
            };
            if (!string.IsNullOrEmpty(providerType))
            {
                propertyList.Add("PROVIDER_TYPE", providerType);
            }

            if (!string.IsNullOrEmpty(accessToken))
            {
                propertyList.Add("MYACCNT_ACCSSTOKEN", accessToken);
            }
            if (!string.IsNullOrEmpty(customer?.PrimaryContact?.Id))
            {
                propertyList.Add("MYACCNT_PROFILEID", customer.PrimaryContact.Id);
            }
            var properties = ToPropertyType(propertyList);


            var sourceHeader = deviceDetails.ToSourceHeaderType();
            sourceHeader.Properties = properties;
            // Unlike registration, the test request carries the id the server issued at
            // registration as ClientId, with TEST_SERVICE as the operation.
            sourceHeader.ClientId = registrationId;
            sourceHeader.RequestId = "test_service";

            // Create a Test Service API request
            return new AlertOperationRequest
            {
                SourceHeader = sourceHeader,
                CustomerHeader = customer.ToCustomerHeaderType(),
                WebCaseOperation = new WebCaseOperationType { Operation = "TEST_SERVICE" }
            };
        }

        /// <summary>
        /// Converts Torritix connect details from <see cref="TorritixConnectDetailsResponse"/> to <see cref="TorritixConnectDetails"/>
        /// </summary>
        /// <param name="dcResponse">Response from the Auth service</param>
        /// <returns></returns>
        public static TorritixConnectDetails ToTorritixConnectDetails(TorritixConnectDetailsResponse dcResponse)
        {
            // With a null response the result is a default object rather than null, so callers can
            // read its fields without a null check.
            var torritixConnectDetail = new TorritixConnectDetails();
            if (dcResponse != null)
            {
                torritixConnectDetail.Passcode = dcResponse.passcode;
                // Both status flags record only whether the response field is present (non-null),
                // not what value it holds.
                torritixConnectDetail.SATCStatus = dcResponse.satcStatus != null ? true : false;
                torritixConnectDetail.OpenCaseStatus = dcResponse.openSR != null ? true : false;
                torritixConnectDetail.Type = dcResponse.type;
            }
            return torritixConnectDetail;
        }

        #endregion Register

        #region Case Creation

        /// <summary>
        /// Creates a Create Case Request API request
        /// </summary>
        /// <param name="registrionId">Registration id</param>
        /// <param name="customer">Customer</param>
        /// <param name="alerts">Alerts</param>
        /// <param name="deviceDetails">deviceDetails</param>
        /// <param name="isTechDirectUser">is TechDirect User</param>
        /// <param name="accessToken">accessToken</param>
        /// <param name="fusId">fusId</param>
        /// <param name="isAnonymousUpload">isAnonymousUpload</param>
        /// <param name="isOneToOne">isOneToOne</param>
        /// <param name="caseNotes">caseNotes</param>
        /// <returns>Generated API request object</returns>
        public static AlertOperationRequest CreateCaseRequest(string registrionId, Customer customer, IEnumerable<Alert> alerts, DeviceDetails deviceDetails,
            bool isTechDirectUser, string accessToken, string fusId, bool isAnonymousUpload, bool isOneToOne, string caseNotes)
        {
            // Case creation sends no device properties here; device data reaches the server
            // through the header and through each alert's AlertDataType.
            var propertyList = new Dictionary<string, string>
            {
                 { "CNT_TD_CC", isTechDirectUser.ToString().ToUpper() },
                 { "IS_ONETOONE_CUST", isOneToOne.ToString().ToUpper()}
            };
            if (!string.IsNullOrEmpty(customer?.PrimaryContact?.Id))
            {
                propertyList.Add("MYACCNT_PROFILEID", customer.PrimaryContact.Id);
            }
            if (!string.IsNullOrEmpty(accessToken))
            {
                propertyList.Add("MYACCNT_ACCSSTOKEN", accessToken);
            }
            // UPLOAD_TOKEN is always present. For a non-anonymous upload it carries the access
            // token exactly as given, unchecked, so it can be null or empty. For an anonymous
            // upload it carries the four-letter text "null", not a null value.
            if (!isAnonymousUpload)
            {
                propertyList.Add("UPLOAD_TOKEN", accessToken);
            }
            else
            {
                // The literal string "null" is used here, the same placeholder
                // GetRecommendationRequest sends for anonymous uploads.
                propertyList.Add("UPLOAD_TOKEN", "null");
            }
            if (!string.IsNullOrEmpty(fusId))
            {
                propertyList.Add("FUS_ID", fusId);
            }
            if (!string.IsNullOrEmpty(caseNotes))
            {
                propertyList.Add("APPEND_TO_CASE", caseNotes);
            }

            var properties = ToPropertyType(propertyList);

            // The registration id becomes ClientId on the header, so the server can tie the case
            // to the device that registered earlier.
            var sourceHeader = deviceDetails.ToSourceHeaderType(registrionId);
            sourceHeader.Properties = properties;
            sourceHeader.RequestId = "createcase";
            // Each alert is converted one by one. In commercial mode the conversion also writes
            // LOGGED_USER and MAC_ADDRESS into the caller's alert Properties and can set the
            // alert's IsScheduledOrMonitoredAlert flag. The fusId given here is used only for
            // alerts that carry no fusId of their own.
            var alertDataTypeList = alerts.ToAlertDataType(deviceDetails, fusId);

            // Create a create case API request
            return new AlertOperationRequest
            {
                SourceHeader = sourceHeader,
                CustomerHeader = customer.ToCustomerHeaderType(),
                AlertData = alertDataTypeList
            };
        }

        #endregion Case Creation

        #region Deregister

        /// <summary>
        /// Creates a Deregister Client Request API request
        /// </summary>
        /// <param name="registrionId">Registration id</param>
        /// <param name="deviceDetails">Device details</param>
        /// <returns>Generated API request object</returns>
        public static DeRegisterOperationRequest DeRegistrationRequest(string registrionId, string profileId, DeviceDetails deviceDetails)
        {
            // The header is built first, with the registration id as ClientId; its Properties are
            // replaced once the dictionary below is converted.
            var sourceHeader = deviceDetails.ToSourceHeaderType(registrionId);
            sourceHeader.RequestId = "deregister_request";
            var propertyList = new Dictionary<string, string>
            {
                { "SERVICE_TAG", deviceDetails.ServiceTag }
            };
            // The profile id is optional; without it the request carries only the service tag.
            if (!string.IsNullOrEmpty(profileId)) propertyList.Add("MYACCNT_PROFILEID", profileId);
            var properties = ToPropertyType(propertyList);
            sourceHeader.Properties = properties;

            // Reason is always sent as null in this request.
            return new DeRegisterOperationRequest
            {
                SourceHeader = sourceHeader,
                Reason = null
            };
        }

        #endregion Deregister

        #region Query Case

        /// <summary>
        /// Creates query case operation request api request
        /// </summary>
        /// <param name="registrionId"></param>
        /// <param name="deviceDetails"></param>
        /// <returns></returns>
        public static QueryCaseOperationRequest QueryCaseRequest(string registrionId, DeviceDetails deviceDetails)
        {
            // CaseSources "ALL" is the only property sent, and the query covers just this device's
            // service tag.
            var propertyList = new Dictionary<string, string>
            {
                {"CaseSources","ALL" }
            };

            var sourceHeader = deviceDetails.ToSourceHeaderType(registrionId);
            sourceHeader.RequestId = "CaseQuery";
            sourceHeader.Properties = ToPropertyType(propertyList);

            return new QueryCaseOperationRequest
            {
                ServiceTags = new string[] { deviceDetails.ServiceTag },
                SourceHeader = sourceHeader
            };
        }

        #endregion Query Case

        #region Warranty Check

        /// <summary>
        /// Warranty Check Request
        /// </summary>
        /// <param name="deviceDetails"></param>
        /// <returns></returns>
        public static GetWarrantyInfoOperationRequest WarrantyCheckRequest(DeviceDetails deviceDetails)
        {
            // A warranty check uses a header with an empty ClientId, so no registration id is
            // needed. The timestamp is local time in DateTimeFormat, so the K specifier adds the
            // local offset.
            var sourceHeader = deviceDetails.ToSourceHeaderType();
            sourceHeader.RequestId = "GetWarrantyInfoAPI";

            return new GetWarrantyInfoOperationRequest
            {
                WarrantyRequestData = new WarrantyRequestDataType()
                {
                    ServiceTag = new string[] { deviceDetails.ServiceTag },
                    Timestamp = DateTime.Now.ToString(DateTimeFormat)
                },
                SourceHeader = sourceHeader
            };
        }

        #endregion Warranty Check

        #region Get Recommendation

        /// <summary>
        /// Get Recommendation Request
        /// </summary>
        /// <param name="alerts"></param>
        /// <param name="deviceDetails"></param>
        /// <param name="fusId"></param>
        /// <returns></returns>
        public static GetRecommendationOperationRequest GetRecommendationRequest(string registrationId, IEnumerable<Alert> alerts, DeviceDetails deviceDetails, string fusId, bool isAnonymousUpload, string accessToken)
        {
            // Only the header properties depend on the upload mode. The alert conversion below is
            // the same as in CreateCaseRequest, including its changes to the alerts passed in.
            var sourceHeader = deviceDetails.ToSourceHeaderType(registrationId);
            sourceHeader.RequestId = "GET_RECOMMENDATION";
            // A signed-in, non-anonymous upload sends the access token twice, as the account token
            // and as the upload token. An anonymous upload, or one with no token, sends only
            // UPLOAD_TOKEN with the text "null".
            if (!isAnonymousUpload && !string.IsNullOrEmpty(accessToken))
            {
                var propertyList = new Dictionary<string, string>
                {
                    { "MYACCNT_ACCSSTOKEN", accessToken },
                    { "UPLOAD_TOKEN", accessToken },
                };
                sourceHeader.Properties = ToPropertyType(propertyList);
            }
            else
            {
                var propertyList = new Dictionary<string, string>
                {
                    { "UPLOAD_TOKEN", "null" }
                };
                sourceHeader.Properties = ToPropertyType(propertyList);
            }
            // Each alert's RecommendationId, if it has one, goes out with it; ToAlertType later
            // writes the server's answer back onto the matching alerts.
            var alertDataTypeList = alerts.ToAlertDataType(deviceDetails, fusId);
            return new GetRecommendationOperationRequest
            {
                SourceHeader = sourceHeader,
                AlertData = alertDataTypeList
            };
        }

        #endregion Get Recommendation

        #region Response

        /// <summary>
        /// Converts a Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.WarratyResponse To Torritix.Services.SupportAssist.DomainModel.Warranty
        /// </summary>
        /// <param name="warrantyResponse"></param>
        /// <returns>Returns Torritix.Services.SupportAssist.DomainModel.Warranty</returns>
        public static List<Warranty> ToWarranty(this List<WarratyResponse> warrantyResponse)
        {
            // These locals carry over from one entitlement to the next and also feed the single
            // fallback warranty at the end. Before any entitlement matches, they hold the
            // defaults: status Unknown, both dates set to now, and the name "Unknown Warranty".
            List<Warranty> warrantyList = new List<Warranty>();
            EWarrantyStatus waStatus = EWarrantyStatus.Unknown;
            DateTime waStartDate = DateTime.Now;
            DateTime waExpiryDate = DateTime.Now;
            List<WarrantyMapping> waMapList;
            string waDispName = "Unknown Warranty";
            bool waSubscription = false;
            string waRegionId = string.Empty;
            string waBuId = string.Empty;
            string waSLC = string.Empty;
            string waStatusDescription = string.Empty;

            try
            {
                // Only the first response element is read. If the list is null or empty, or that
                // element has no entitlements, the loop is skipped and the method returns the one
                // default warranty from the end.
                if ((warrantyResponse != null) && (warrantyResponse.Count > 0) && (warrantyResponse[0].entitlements != null) && (warrantyResponse[0].entitlements.Count > 0))
                {
                    // Each entitlement whose type matches a known mapping becomes one Warranty.
                    // Entitlements with no match are skipped, so a response whose entitlements all
                    // fail to match returns an empty list, not the default warranty.
                    foreach (var entitl in warrantyResponse[0].entitlements)
                    {
                        waMapList = new List<WarrantyMapping>();

                        // Types are compared with the mapping's server name after both are
                        // lower-cased, so "Basic" and "BASIC" match the same entry. An empty or
                        // null type gives an empty list and the entitlement is skipped.
                        waMapList = (!string.IsNullOrEmpty(entitl.type) ? ApplicationConstant.WarrantyMappingList.Where(s => entitl.type.ToLower().Equals(s.ServerWarrantyName.ToLower())).ToList() : new List<WarrantyMapping>());
                        if ((waMapList != null) && (waMapList.Count > 0))
                        {
                            // If several mapping entries share this server name, the first one's
                            // client status is used.
                            waStatus = waMapList.Select(c => c.ClientWarrantyName).FirstOrDefault();

                            // An empty date falls back to the current time. A non-empty date is
                            // parsed with the current culture, and text it cannot parse throws
                            // into the catch below.
                            waStartDate = (!string.IsNullOrEmpty(entitl.startDate) ? Convert.ToDateTime(entitl.startDate) : DateTime.Now);
                            waExpiryDate = (!string.IsNullOrEmpty(entitl.endDate) ? Convert.ToDateTime(entitl.endDate) : DateTime.Now);

                            waDispName = (!string.IsNullOrEmpty(entitl.displayName) ? entitl.displayName : "Unknown Warranty");
                            // The subscription flag is updated only when the entitlement has a
                            // display name; otherwise the previous entitlement's flag is kept.
                            waSubscription = (!string.IsNullOrEmpty(entitl.displayName) ? Convert.ToBoolean(entitl.subscriptionEnabled) : waSubscription);

                            // An empty region, business unit, service level or status description
                            // keeps the previous entitlement's value. For example, if the first
                            // entitlement has region "A" and the second has none, both warranties
                            // get "A".
                            waRegionId = (!string.IsNullOrEmpty(entitl.regionId) ? entitl.regionId : waRegionId);
                            waBuId = (!string.IsNullOrEmpty(entitl.buId) ? entitl.buId : waBuId);
                            waSLC = (!string.IsNullOrEmpty(entitl.serviceLevelCode) ? entitl.serviceLevelCode : waSLC);
                            waStatusDescription = (!string.IsNullOrEmpty(entitl.statusDescription) ? entitl.statusDescription : waStatusDescription);

                            // Each Warranty gets a copy of the current local values, so later
                            // entitlements changing the locals do not change warranties already
                            // added.
                            warrantyList.Add(new Warranty()
                            {
                                Status = waStatus,
                                StartDate = waStartDate,
                                ExpiryDate = waExpiryDate,
                                DisplayName = waDispName,
                                SubscriptionEnabled = waSubscription,
                                BUId = waBuId,
                                RegionId = waRegionId,
                                ServiceLevelCode = waSLC,
                                StatusDescription = waStatusDescription
                            });

                            Logger.Debug($"Warranty List : WarrantyStatus" +
                                $" {waStatus} ,StartDate = {waStartDate}," +
                                $" ExpiryDate = {waExpiryDate} ," +
                                $" DisplayName = {waDispName}," +
                                $" ServiceLevelCode = {waSLC}," +
                                $" SubscriptionEnabled = {waSubscription} " +
                                $"BUId ={waBuId}" +
                                $" RegionId ={waRegionId} " +
                                $" StatusDescription={waStatusDescription} ");
                        }
                    }
                    // This return is reached only when the guard passed and the loop finished
                    // without an exception.
                    return warrantyList;
                }
            }
            catch (Exception ex)
            {
                // After an exception the warranties built so far are dropped, and the fallback
                // below uses whatever values the locals held when it happened. If the second
                // entitlement's start date fails to parse, for example, the fallback has that
                // entitlement's mapped status but the first entitlement's dates.
                Logger.Error($"Warranty Verify failed with Exception : {ex.Message} ");
            }
            // This single-item list is returned when the guard fails or after an exception, so a
            // caller never gets an empty list from those paths.
            return new List<Warranty>
            {
                new Warranty()
                {
                    StartDate = waStartDate,
                    ExpiryDate = waExpiryDate,
                    Status = waStatus,
                    DisplayName = waDispName,
                    SubscriptionEnabled = waSubscription,
                    RegionId = waRegionId,
                    BUId = waBuId,
                    ServiceLevelCode = waSLC,
                    StatusDescription = waStatusDescription
                }
            };
        }

        /// <summary>
		/// Converts List<WarratyResponse> to Entitlement Details
		/// </summary>
		/// <param name="warrantyResponse"></param>
		/// <returns></returns>
		public static List<ExclusiveEntitlementDetail> ToExclusiveEntitlementDetails(this List<WarratyResponse> warrantyResponse)
        {
            // The result stays null, not an empty list, when there is no response or no exclusive
            // entitlements on its first element.
            List<ExclusiveEntitlementDetail> entitlementDetails = null;
            if ((warrantyResponse != null) && (warrantyResponse.Count > 0)
                && (warrantyResponse[0].exclusiveEntitlements != null) && (warrantyResponse[0].exclusiveEntitlements.Count > 0))
            {
                entitlementDetails = new List<ExclusiveEntitlementDetail>();
                foreach (var entitl in warrantyResponse[0].exclusiveEntitlements)
                {
                    ExclusiveEntitlementDetail pitDetail = new ExclusiveEntitlementDetail();
                    // Dates are converted with no empty-value fallback and no try/catch, so a
                    // value that cannot be parsed throws to the caller, unlike in ToWarranty.
                    pitDetail.StartDate = Convert.ToDateTime(entitl.startDate);
                    pitDetail.EndDate = Convert.ToDateTime(entitl.endDate);
                    pitDetail.DisplayName = entitl.displayName;
                    pitDetail.ServiceLevelCode = entitl.serviceLevelCode;
                    pitDetail.Status = entitl.status;
                    entitlementDetails.Add(pitDetail);
                }
            }

            // Callers must check for null, because this is null whenever the guard above fails.
            return entitlementDetails;
        }

        #endregion Response

        #region Register Details
        /// <summary>
        /// Registration Info Request
        /// </summary>
        /// <param name="accesstoken"></param>
        /// <param name="deviceDetails"></param>
        /// <returns></returns>
        public static GetRegistrationInfoOperationRequest RegistrationDetailsRequest(string accesstoken, DeviceDetails deviceDetails)
        {
            // The request needs no registration id: the header's ClientId is empty, and the
            // account token and service tag go in the request data itself.
            var sourceHeader = deviceDetails.ToSourceHeaderType();
            sourceHeader.RequestId = "RegistrationInfo";
            return new GetRegistrationInfoOperationRequest
            {
                RegistrationRequestData = new RegistrationRequestDataType()
                {
                    MyAccountAccessToken = accesstoken,
                    ServiceTag = deviceDetails.ServiceTag
                },
                SourceHeader = sourceHeader
            };
        }
        #endregion

        #region Contacts Update
        /// <summary>
        /// Create a Update Register api request
        /// </summary>
        /// <param name="registrationId"></param>
        /// <param name="customer"></param>
        /// <param name="deviceDetails"></param>
        /// <param name="prevCompany"></param>
        /// <param name="prevEmail"></param>
        /// <param name="prevPhoneNumber"></param>
        /// <param name="accessToken"></param>
        /// <param name="profileId"></param>
        /// <returns></returns>
        public static AlertOperationRequest UpdateContactsRequest(string registrationId, Customer customer, DeviceDetails deviceDetails, string prevCompany, string prevEmail, string prevPhoneNumber, string accessToken, string profileId, string providerType = "")
        {
            // Two property sets are built. propertyList goes on the source header and
            // propertyWebCase goes on the REGISTER_CLIENT operation; which keys go into each
            // depends on whether an access token was given.
            var sourceHeader = deviceDetails.ToSourceHeaderType(registrationId);
            var propertyWebCase = new Dictionary<string, string>();
            var propertyList = new Dictionary<string, string>();
            bool isCommercial = ApplicationConfiguration.AppSettings.IsCommercial;
            propertyList.Add("SERVICE_TAG", deviceDetails.ServiceTag);
            // The same device-name rule as in RegistrationRequest: "TOKEN" only in commercial mode
            // when IdentificationInformation reads "false".
            if (isCommercial)
            {
                propertyList.Add("DEVICE_NAME", deviceDetails.IdentificationInformation != null && deviceDetails.IdentificationInformation.ToUpper().Equals("FALSE") ? "TOKEN" : deviceDetails.Name);
            }
            else
            {
                propertyList.Add("DEVICE_NAME", deviceDetails.Name);
            }
            propertyList.Add("DEVICE_MODEL", deviceDetails.Model);
            propertyList.Add("DEVICE_OS", deviceDetails.OperatingSystem);
            // With an access token, the account token is sent, and the profile id and provider
            // type are added only under it. Without a token, those keys are never sent and the
            // previous contact details are sent instead.
            if (!string.IsNullOrEmpty(accessToken))
            {
                propertyList.Add("MYACCNT_ACCSSTOKEN", accessToken);
                if (!string.IsNullOrEmpty(profileId))
                {
                    propertyList.Add("MYACCNT_PROFILEID", profileId);
                }
                if (!string.IsNullOrEmpty(providerType))
                {
                    propertyList.Add("PROVIDER_TYPE", providerType);
                }
            }
            else
            {
                // An empty previous company falls back to the device's company. The previous email
                // and phone are sent as given, even when empty.
                propertyWebCase.Add("PrevCompanyName", !string.IsNullOrEmpty(prevCompany) ? prevCompany : deviceDetails.Company);
                propertyWebCase.Add("PrevEmailAddress", prevEmail);
                propertyWebCase.Add("PrevPhoneNumber", prevPhoneNumber);
            }
            // The header's RequestId is "register_request", the same as RegistrationRequest, so
            // the server sees an update as another REGISTER_CLIENT call.
            sourceHeader.Properties = ToPropertyType(propertyList);
            sourceHeader.RequestId = "register_request";
            // When an access token was given, propertyWebCase is still empty, so the operation
            // carries an empty Properties array.
            var webCaseOperation = new WebCaseOperationType { Operation = "REGISTER_CLIENT", Properties = ToPropertyType(propertyWebCase) };
            return new AlertOperationRequest
            {
                SourceHeader = sourceHeader,
                CustomerHeader = customer.ToCustomerHeaderType(),
                WebCaseOperation = webCaseOperation
            };
        }
        #endregion

        #region Sub Object Conversion

        /// <summary>
        /// Converts a DeviceDetails To SourceHeaderType
        /// </summary>
        /// <param name="deviceDetails"></param>
        /// <param name="registrionId"></param>
        /// <returns></returns>
        public static SourceHeaderType ToSourceHeaderType(this DeviceDetails deviceDetails, string registrionId)
        {
            // The main header builder. A null device gives a null header, which the request
            // builders then dereference when setting RequestId or Properties.
            bool isCommercial = ApplicationConfiguration.AppSettings.IsCommercial;
            if (deviceDetails == null)
            {
                return null;
            }
            return new SourceHeaderType
            {
                ClientId = registrionId,
                ClientHostName = isCommercial ? (deviceDetails.IdentificationInformation != null && deviceDetails.IdentificationInformation.ToUpper().Equals("FALSE")) ? "TOKEN" : deviceDetails.Name : deviceDetails.Name,
                ClientIPAddress = isCommercial ? (deviceDetails.IdentificationInformation != null && deviceDetails.IdentificationInformation.ToUpper().Equals("FALSE")) ? "0.0.0.0" : GetIpAddress() : GetIpAddress(),
                ClientType = !string.IsNullOrEmpty(deviceDetails.ClientType) ? deviceDetails.ClientType : "SAAGENT",
                ClientVersion = deviceDetails.Version,
                SubClientType = ApplicationConfiguration.AppSettings.IsCommercial ? Enum.GetName(typeof(AgentSourceType), (AgentSourceType)AgentSourceType.COMMERCIAL) : Enum.GetName(typeof(AgentSourceType), (AgentSourceType)AgentSourceType.CONSUMER)
            };
        }

        /// <summary>
        /// Converts a DeviceDetails To SourceHeaderType
        /// </summary>
        /// <param name="deviceDetails"></param>
        /// <returns></returns>
        public static SourceHeaderType ToSourceHeaderType(this DeviceDetails deviceDetails)
        {
            // Used by requests made before registration or not tied to it, so ClientId is an empty
            // string rather than null.
            return deviceDetails.ToSourceHeaderType(string.Empty);
        }

        /// <summary>
        /// Converts a Customer To CustomerHeaderType
        /// </summary>
        /// <param name="customer"></param>
        /// <returns></returns>
        public static CustomerHeaderType ToCustomerHeaderType(this Customer customer)
        {
            // A null customer gives a null customer header; the request builders assign it as is.
            if (customer == null)
            {
                return null;
            }
            // Initializers run in order, so ToContactType runs on the primary contact before
            // ToShippingAddressType. It gives a contact with no shipping address an empty one,
            // which ToShippingAddressType then turns into a null shipping contact because City is
            // empty. EmailOptIn is true only when the primary contact exists and its nullable flag
            // is true.
            return new CustomerHeaderType
            {
                CompanyName = customer.Company,
                CountryCodeISO = customer.CountryISO,
                EmailOptIn = customer.PrimaryContact?.SubscribeToEmail == true,
                PrimaryContact = customer.PrimaryContact.ToContactType(),
                SecondaryContact = customer.SecondaryContact.ToContactType(),
                ShippingContact = customer.PrimaryContact.ToShippingAddressType()
            };
        }

        /// <summary>
        ///  Converts a CustomerContact To AddressType
        /// </summary>
        /// <param name="customerContact"></param>
        /// <returns></returns>
        public static AddressType ToShippingAddressType(this CustomerContact customerContact)
        {
            // A shipping contact is produced only when both city and zip or postal code are filled
            // in; any missing piece gives null, and the server request carries no shipping
            // contact.
            if (customerContact == null || customerContact.ShippingAddress == null || string.IsNullOrEmpty(customerContact.ShippingAddress.City) || string.IsNullOrEmpty(customerContact.ShippingAddress.ZipOrPostalCode))
            {
                return null;
            }

            return new AddressType
            {
                FirstName = customerContact.FirstName,
                LastName = customerContact.LastName,
                PhoneNumber1 = customerContact.PrimaryNumber,
                AddressLine1 = customerContact.ShippingAddress.AddressLine1,
                AddressLine2 = customerContact.ShippingAddress.AddressLine2,
                AddressLine3 = string.IsNullOrEmpty(customerContact.ShippingAddress.AddressLine4) ? customerContact.ShippingAddress.AddressLine3 : $"{customerContact.ShippingAddress.AddressLine3},{customerContact.ShippingAddress.AddressLine4}",

                City = customerContact.ShippingAddress.City,
                State = customerContact.ShippingAddress.StateCode,
                Zip = customerContact.ShippingAddress.ZipOrPostalCode,
                Country = customerContact.ShippingAddress.Country
            };
        }

        /// <summary>
        /// Converts a CustomerContact To ContactType
        /// </summary>
        /// <param name="customerContact"></param>
        /// <returns></returns>
        public static ContactType ToContactType(this CustomerContact customerContact)
        {
            // The caller's contact is changed here: a missing shipping address is replaced with an
            // empty Address, so the time zone and country reads below cannot fail. That change
            // stays on the contact after this call.
            if (customerContact != null && customerContact.ShippingAddress == null)
            {
                customerContact.ShippingAddress = new Address();
            }

            if (customerContact == null)
            {
                return null;
            }

            // When FirstName is empty, the contact method, language and timeframe are sent as
            // empty strings, whatever the contact holds. With a first name, an empty timeframe is
            // sent as null rather than "", so it can be left out of the serialized request.
            return new ContactType
            {
                FirstName = customerContact.FirstName,
                LastName = customerContact.LastName,
                TimeZone = customerContact.ShippingAddress.TimeZone,
                Country = customerContact.ShippingAddress.Country,
                PhoneNumber1 = customerContact.PrimaryNumber,
                PhoneNumber2 = customerContact.AltrenatePhoneNumber,
                EmailAddress = customerContact.Email,
                AlternateEmailAddress = customerContact.AltrenateEmail,
                PreferContactMethod = string.IsNullOrEmpty(customerContact.FirstName) ? string.Empty : customerContact.PreferedContactMethod,
                PreferLanguage = string.IsNullOrEmpty(customerContact.FirstName) ? string.Empty : customerContact.PreferedLanguage,
                PreferContactTimeframe = string.IsNullOrEmpty(customerContact.FirstName) ? string.Empty : string.IsNullOrEmpty(customerContact.PreferedContactTimeFrame) ? null : customerContact.PreferedContactTimeFrame
            };
        }

        /// <summary>
        /// Converts a Customer To ClientInfoType
        /// </summary>
        /// <param name="customer"></param>
        /// <param name="deviceDetails"></param>
        /// <returns></returns>
        public static ClientInfoType ToClientInfoType(this Customer customer, DeviceDetails deviceDetails)
        {
            // The customer's primary contact must be non-null, and in commercial mode
            // deviceDetails must be non-null too. The IP follows the same masking rule as
            // ToSourceHeaderType.
            bool isCommercial = ApplicationConfiguration.AppSettings.IsCommercial;
            if (customer == null)
            {
                return null;
            }
            // The primary contact is read without a null check, so a customer with no primary
            // contact throws here.
            return new ClientInfoType
            {
                CompanyName = customer.Company,
                ClientIPAddress = isCommercial ? (deviceDetails.IdentificationInformation != null && deviceDetails.IdentificationInformation.ToUpper().Equals("FALSE")) ? "0.0.0.0" : GetIpAddress() : GetIpAddress(),
                PrimaryEmailAddress = customer.PrimaryContact.Email,
                PrimaryPhoneNumber = customer.PrimaryContact.PrimaryNumber
            };
        }

        /// <summary>
        /// Converts SupportAssist.DomainModel.Alert to PhoneHomeServerApi.AlertDataType
        /// </summary>
        /// <param name="alerts"></param>
        /// <param name="deviceDetails"></param>
        /// <param name="fusId"></param>
        /// <returns></returns>
        public static AlertDataType[] ToAlertDataType(this IEnumerable<Alert> alerts, DeviceDetails deviceDetails, string fusId)
        {
            // Converts the whole sequence at once with ToArray, so the per-alert changes (flag and
            // added properties) happen on every alert as soon as the request is built.
            return alerts.Select(alert => alert.ToAlertDataType(deviceDetails, fusId)).ToArray();
        }

        /// <summary>
        /// Converts an SupportAssist.DomainModel.Alert to an PhoneHomeServerApi.AlertDataType
        /// </summary>
        /// <param name="alert"></param>
        /// <param name="deviceDetails"></param>
        /// <param name="fusId"></param>
        /// <returns></returns>
        public static AlertDataType ToAlertDataType(this Alert alert, DeviceDetails deviceDetails, string fusId)
        {
            // Alerts from "DDV" or "EPSA", and "PCDR" alerts of type SELFDIAGNOSIS, are flagged as
            // scheduled. The flag is only ever set to true here, so an alert already flagged keeps
            // its flag; any other alert is sent as MONITOR.
            if (alert.EventSource == "DDV" || alert.EventSource == "EPSA")
            {
                alert.IsScheduledOrMonitoredAlert = true;
            }
            else if (alert.EventSource == "PCDR" && !string.IsNullOrEmpty(alert.AlertType))
            {
                if (alert.AlertType == UtilityFiles.AlertTypes.SELFDIAGNOSIS.ToString())
                {
                    alert.IsScheduledOrMonitoredAlert = true;
                }
            }
            // In commercial mode, the user and MAC address are written into the alert's own
            // Properties dictionary, which must be non-null. These properties are also sent with
            // the alert below.
            bool isCommercial = ApplicationConfiguration.AppSettings.IsCommercial;
            if (isCommercial)
            {
                // Queries WMI for the logged-on user of this computer each time an alert is
                // converted. First() throws if the query returns no row, and UserName can be null
                // when no one is logged on interactively.
                string user = (string)new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem")
                .Get().Cast<ManagementBaseObject>().First()["UserName"];
                // An existing LOGGED_USER value is never overwritten, so converting the same alert
                // again, for example for recommendations and then case creation, does not add a
                // duplicate key to the dictionary.
                if (alert.Properties.Any(x => x.Key == "LOGGED_USER") == false)
                {
                    string userName = deviceDetails.IdentificationInformation != null && deviceDetails.IdentificationInformation.ToUpper().Equals("FALSE") ? "TOKEN" : user;
                    // A blank or missing WMI user is also sent as "TOKEN", so LOGGED_USER is never
                    // empty.
                    userName = string.IsNullOrWhiteSpace(userName) ? "TOKEN" : userName;
                    alert.Properties.Add("LOGGED_USER", userName);
                }
                // MAC_ADDRESS is added only when the device has one, and, like LOGGED_USER, only
                // if the alert does not already carry it; it is masked with "TOKEN" under the same
                // rule.
                if (!string.IsNullOrEmpty(deviceDetails.MacAddress))
                {
                    if (alert.Properties.Any(x => x.Key == "MAC_ADDRESS") == false)
                    {
                        var macAddresses = deviceDetails.IdentificationInformation != null && deviceDetails.IdentificationInformation.ToUpper().Equals("FALSE") ? "TOKEN" : deviceDetails.MacAddress;
                        alert.Properties.Add("MAC_ADDRESS", macAddresses);
                    }
                }
            }

            if (alert == null)
            {
                return null;
            }

            // Create an alert data type
            AlertDataType alertDataType = new AlertDataType
            {
                EventId = alert.EventId,
                TrapId = alert.TrapId,
                EventSource = alert.EventSource,
                Severity = alert.Severity.ToString(),
                Message = alert.Message,
                Timestamp = alert.TimeStamp.ToString(DateTimeFormat),

                // get values from device
                ServiceTag = string.IsNullOrEmpty(deviceDetails.ServiceTag) ? alert.ServiceTag : deviceDetails.ServiceTag,
                DeviceName = isCommercial ? (deviceDetails.IdentificationInformation != null && deviceDetails.IdentificationInformation.ToUpper().Equals("FALSE")) ? "TOKEN" : deviceDetails.Name : deviceDetails.Name,
                DeviceIP = isCommercial ? (deviceDetails.IdentificationInformation != null && deviceDetails.IdentificationInformation.ToUpper().Equals("FALSE")) ? "0.0.0.0" : GetIpAddress() : GetIpAddress(),
                DeviceModel = deviceDetails.Model,
                DeviceType = deviceDetails.Type,
                OS = deviceDetails.OperatingSystem,

                CaseSeverity = alert.CaseSeverity.ToString(),
                PartSerialNo = alert.EPpid,
                Code = alert.EpsaValidationCode,
                RecommendationId = alert.RecommendationDetails != null && alert.RecommendationDetails.RecommendationId != null ? alert.RecommendationDetails.RecommendationId : string.Empty,

                FileToken = string.IsNullOrEmpty(alert.fusId) ? fusId : alert.fusId,
                AlertType = alert.IsScheduledOrMonitoredAlert ? PhoneHomeServerApi.AlertTypes.SCHEDULEDSCAN : PhoneHomeServerApi.AlertTypes.MONITOR,
                AlertTypeSpecified = true,
                AgentSource = isCommercial ? AgentSourceType.COMMERCIAL : AgentSourceType.CONSUMER,
                RequestTechnician = alert.RequestTechnician == null ? false : alert.RequestTechnician.Value,
                RequestTechnicianSpecified = alert.RequestTechnician != null,
                Properties = ToPropertyType(alert.Properties)
            };
            // The alert's service tag is used only when the device has none, and its own fusId
            // overrides the one passed in. RequestTechnicianSpecified is true only when the
            // nullable value exists, so a missing value is sent as not specified rather than as
            // false. Timestamp uses DateTimeFormat, so its K part depends on the alert time's
            // Kind.
            return alertDataType;
        }

        /// <summary>
        /// Converts a Dictionary of key value pairs to a PropertyType array
        /// </summary>
        /// <param name="properties"></param>
        /// <returns></returns>
        public static PropertyType[] ToPropertyType(this Dictionary<string, string> properties)
        {
            // Makes one PropertyType per dictionary entry with the same name and value; an empty
            // dictionary gives an empty array, not null.
            return properties.Select(property => ToPropertyType(property.Key, property.Value)).ToArray();
        }

        /// <summary>
        /// Converts a key value pair To a PropertyType
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static PropertyType ToPropertyType(string name, string value)
        {
            // Values are copied as given, including null or the literal "null" used for anonymous
            // upload tokens.
            return new PropertyType
            {
                Name = name,
                Value = value
            };
        }

        /// <summary>
        /// Converts a array of CaseResponseDataType To a CaseDetails object
        /// </summary>
        /// <param name="caseResponseDataTypes"></param>
        /// <returns></returns>
        public static CaseDetails[] ToCaseDetails(this CaseResponseDataType[] caseResponseDataTypes)
        {
            // Each response adds at least one CaseDetails. For example, one response with three
            // CaseInfos and one with null CaseInfos give four entries. The input array must be
            // non-null.
            List<CaseDetails> caseDetailsList = new List<CaseDetails>();
            foreach (CaseResponseDataType caseResponseDataType in caseResponseDataTypes)
            {
                // The single-response overload below decides whether this response adds one entry
                // or one per case.
                caseDetailsList.AddRange(ToCaseDetails(caseResponseDataType));
            }
            return caseDetailsList.ToArray();
        }

        /// <summary>
        /// Converts a array of CaseResponseDataType To a CaseDetails object
        /// </summary>
        /// <param name="caseResponseDataType"></param>
        /// <returns></returns>
        public static CaseDetails[] ToCaseDetails(this CaseResponseDataType caseResponseDataType)
        {
            // A response whose CaseInfos is null still gives one entry that carries the device's
            // warranty and case status with empty case fields. A non-null but empty CaseInfos
            // gives no entries.
            List<CaseDetails> caseDetailsList = new List<CaseDetails>();

            // Take each CaseInfoType and add into new CaseDetails object.
            if (caseResponseDataType.CaseInfos != null)
            {
                // Every case in the response gets the same service tag, warranty status, case
                // status and retry flag, copied from the response.
                caseDetailsList.AddRange(caseResponseDataType.CaseInfos.Select(caseInfoType => ToCaseDetails(caseResponseDataType, caseInfoType)));
            }
            else
            {
                // The cast picks the private two-argument overload, and the null CaseInfoType
                // fills every case field with an empty string.
                caseDetailsList.Add(ToCaseDetails(caseResponseDataType, (CaseInfoType)null));
            }

            return caseDetailsList.ToArray();
        }

        /// <summary>
        /// Converts a CaseResponseDataType and CaseInfoType To a CaseDetails object
        /// </summary>
        /// <param name="caseResponseDataType"></param>
        /// <param name="caseInfoType"></param>
        /// <returns></returns>
        private static CaseDetails ToCaseDetails(CaseResponseDataType caseResponseDataType, CaseInfoType caseInfoType)
        {
            // Returns null for a null response; the public overloads read CaseInfos first, so a
            // null response never gets this far through them.
            if (caseResponseDataType == null)
            {
                return null;
            }

            // Both statuses are converted through their string form with EnumUtility, so the
            // server and domain enums are matched by member name text.
            return new CaseDetails
            {
                // Take from CaseResponseDataType
                ServiceTag = caseResponseDataType.ServiceTag,
                WarrantyStatus = EnumUtility<EWarrantyStatus>.Parse(caseResponseDataType.WarrantyStatus.ToString()),
                CaseStatus = EnumUtility<ECaseStatus>.Parse(caseResponseDataType.CaseStatus.ToString()),

                // Take from CaseInfoType
                CaseId = caseInfoType != null ? caseInfoType.CaseId : string.Empty,
                Title = caseInfoType != null ? caseInfoType.Title : string.Empty,
                Status = caseInfoType != null ? caseInfoType.Status : string.Empty,
                SubStatus = caseInfoType != null ? caseInfoType.SubStatus : string.Empty,
                CaseSource = caseInfoType != null ? caseInfoType.CaseSource : string.Empty,
                Severity = caseInfoType != null ? caseInfoType.Severity : string.Empty,
                CreatedOn = caseInfoType != null ? caseInfoType.CreatedOn : string.Empty,
                ClosedOn = caseInfoType != null ? caseInfoType.ClosedOn : string.Empty,
                LastUpdated = caseInfoType != null ? caseInfoType.LastUpdatedOn : string.Empty,
                IsProcessRetryRequired = caseResponseDataType.ProcessRetryRequired
            };
        }

        /// <summary>
        /// Converts ContactInfoData to CustomerContact
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public static List<CustomerContact> ToCustomerContact(this GetRegistrationInfoOperationResponse response)
        {
            // A missing response or missing contact data gives null; otherwise the list always
            // holds exactly two contacts, primary first and secondary second.
            if (response == null || response.ContactInfoData == null)
            {
                return null;
            }
            // Callers can rely on the order: index 0 is the primary contact and index 1 is the
            // secondary.
            List<CustomerContact> customerContactList = new List<CustomerContact>();
            var contactData = response.ContactInfoData;
            // A missing primary contact fills each field with an empty string. A missing shipping
            // contact gives an empty Address, not null, so later reads of ShippingAddress do not
            // fail.
            CustomerContact primary = new CustomerContact()
            {
                CompanyName = contactData.CompanyName,
                FirstName = contactData.PrimaryContact != null ? contactData.PrimaryContact.FirstName : string.Empty,
                LastName = contactData.PrimaryContact != null ? contactData.PrimaryContact.LastName : string.Empty,
                Email = contactData.PrimaryContact != null ? contactData.PrimaryContact.EmailAddress : string.Empty,
                AltrenateEmail = contactData.PrimaryContact != null ? contactData.PrimaryContact.AlternateEmailAddress : string.Empty,
                PreferedLanguage = contactData.PrimaryContact != null ? contactData.PrimaryContact.PreferLanguage : string.Empty,
                PrimaryNumber = contactData.PrimaryContact != null ? contactData.PrimaryContact.PhoneNumber1 : string.Empty,
                AltrenatePhoneNumber = contactData.PrimaryContact != null ? contactData.PrimaryContact.PhoneNumber2 : string.Empty,
                PreferedContactMethod = contactData.PrimaryContact != null ? contactData.PrimaryContact.PreferContactMethod : string.Empty,
                PreferedContactTimeFrame = contactData.PrimaryContact != null ? contactData.PrimaryContact.PreferContactTimeframe : string.Empty,
                ShippingAddress = contactData.ShippingContact == null ? new Address() : new Address
                {
                    AddressLine1 = contactData.ShippingContact.AddressLine1,
                    AddressLine2 = contactData.ShippingContact.AddressLine2,
                    AddressLine3 = contactData.ShippingContact.AddressLine3,
                    City = contactData.ShippingContact.City,
                    Country = contactData.ShippingContact.Country,
                    StateCode = contactData.ShippingContact.State,
                    ZipOrPostalCode = contactData.ShippingContact.Zip
                },

            };

            // The registration id is taken from the ClientId in the response's source header and
            // stored only on the primary contact.
            if (response.ResponseHeader != null && response.ResponseHeader.SourceHeader != null)
            {
                primary.PhRegistrationId = response.ResponseHeader.SourceHeader.ClientId;
            }

            // Both contacts are always added, even when the response had no data for one of them,
            // in which case its fields are empty strings.
            customerContactList.Add(primary);

            // The secondary contact gets no company, contact timeframe, shipping address or
            // registration id; those stay at CustomerContact's defaults.
            CustomerContact secondary = new CustomerContact()
            {
                FirstName = contactData.SecondaryContact != null ? contactData.SecondaryContact.FirstName : string.Empty,
                LastName = contactData.SecondaryContact != null ? contactData.SecondaryContact.LastName : string.Empty,
                Email = contactData.SecondaryContact != null ? contactData.SecondaryContact.EmailAddress : string.Empty,
                AltrenateEmail = contactData.SecondaryContact != null ? contactData.SecondaryContact.AlternateEmailAddress : string.Empty,
                PreferedLanguage = contactData.SecondaryContact != null ? contactData.SecondaryContact.PreferLanguage : string.Empty,
                PrimaryNumber = contactData.SecondaryContact != null ? contactData.SecondaryContact.PhoneNumber1 : string.Empty,
                AltrenatePhoneNumber = contactData.SecondaryContact != null ? contactData.SecondaryContact.PhoneNumber2 : string.Empty,
                PreferedContactMethod = contactData.SecondaryContact != null ? contactData.SecondaryContact.PreferContactMethod : string.Empty
            };
            // Added after the primary, so it is the second list entry.
            customerContactList.Add(secondary);
            return customerContactList;
        }

        /// <summary>
        /// Converts GetRecommendationOperationResponse to SupportAssist.DomainModel.Alert
        /// </summary>
        /// <param name="response"></param>
        /// <param name="filteredAlerts"></param>
        /// <returns>Alert data type</returns>
        public static IEnumerable<Alert> ToAlertType(this GetRecommendationOperationResponse response, IEnumerable<Alert> filteredAlerts)
        {
            // Null is returned for a null response or null response data; the alerts are then left
            // untouched.
            if (response == null || response.RecommendationResponseData == null)
            {
                return null;
            }

            // Every recommendation is checked against every alert. If two recommendations match
            // the same alert, the later one replaces the earlier, because RecommendationDetails is
            // assigned anew each time.
            foreach (var recommendationResponseDataType in response.RecommendationResponseData)
            {
                // ValidationUtility.IsValidAlert compares the alert's event source, event id and
                // trap id with the recommendation's to decide whether they belong together.
                foreach (var filteredAlert in filteredAlerts.Where(filteredAlert => ValidationUtility.IsValidAlert(filteredAlert.EventSource, filteredAlert.EventId, filteredAlert.TrapId, recommendationResponseDataType.EventSource, recommendationResponseDataType.EventId, recommendationResponseDataType.TrapId)))
                {
                    // The alert object itself is changed. Code and Message come only from the
                    // first response message, or are empty strings when there are none. The status
                    // is parsed from the server value's string form.
                    filteredAlert.RecommendationDetails = new RecommendationDetails
                    {
                        RecommendationId = recommendationResponseDataType.RecommendationId,
                        Code = recommendationResponseDataType.RecomResponseMessages.Any() ? recommendationResponseDataType.RecomResponseMessages[0].Code : string.Empty,
                        Message = recommendationResponseDataType.RecomResponseMessages.Any() ? recommendationResponseDataType.RecomResponseMessages[0].Message : string.Empty,
                        Status = EnumUtility<ERecommendationStatus>.Parse(Convert.ToString(recommendationResponseDataType.RecommendationStatus)),
                        ODEDiagnosticId = recommendationResponseDataType.ODEDiagnosticId,
                        IsProcessRetryRequired = recommendationResponseDataType.ProcessRetryRequired
                    };
                    // Replaceable unit and service types are filled in only for an AVAILABLE
                    // recommendation; for any other status they keep their defaults from the new
                    // RecommendationDetails.
                    if (filteredAlert.RecommendationDetails.Status == ERecommendationStatus.AVAILABLE)
                    {
                        filteredAlert.RecommendationDetails.ReplacebleUnit = EnumUtility<EReplacebleUnitType>.Parse(Convert.ToString(recommendationResponseDataType.ReplacebleUnit));
                        filteredAlert.RecommendationDetails.RecommendedServiceType = EnumUtility<EServiceType>.Parse(Convert.ToString(recommendationResponseDataType.RecommendedServiceType));
                        filteredAlert.RecommendationDetails.ServiceType = EnumUtility<EServiceType>.Parse(Convert.ToString(recommendationResponseDataType.ServiceType));
                    }
                }
            }
            // The same sequence is returned. The assignments above persist only if the sequence
            // gives back the same alert objects each time it is enumerated, as a list or array
            // does.
            return filteredAlerts;
        }

        /// <summary>
        /// Converts List<AssetResponse> To List<AssetAssetDetails>
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public static List<AssetDetails> ToAssetDeviceDetails(this List<AssetResponse> response)
        {
            // A null or empty response gives an empty list rather than null.
            List<AssetDetails> assetDetails = new List<AssetDetails>();
            if (response != null && response.Any())
            {
                response.ForEach(x =>
                {

                    // Shipped dates are parsed with the invariant culture, unlike the warranty
                    // dates, which use the current culture. Text that cannot be parsed throws to
                    // the caller. Retail info is null when the asset has none.
                    var assetDetail = new AssetDetails
                    {
                        CompanyNumber = x.companyNumber,
                        LocalChannel = x.localChannel,
                        ProductLOB = x.productLOB,
                        RetailInfo = x.retailInfo != null ? new RetailInfo(x.retailInfo.retailTag, x.retailInfo.retailTagRegistration) : null,
                        ShippedDate = Convert.ToDateTime(x.shippedDate, CultureInfo.InvariantCulture),
                        ProductLineDescription = x.productLineDescription
                    };
                    assetDetails.Add(assetDetail);
                });
            }
            // One AssetDetails per response item, in the same order as the response.
            return assetDetails;
        }


        #endregion Sub Object Conversion
    }
}
