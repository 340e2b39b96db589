// The message and data types of the WebCaseGeneration service reference (the generated half that
// PhonehomeServer.cs and WebCaseGeneration.cs use), written from their uses: each request and response
// is a wrapped message named as its class, its parts in the order the client sets them; a data type
// holds only the members the conversions and the clients read or set.
namespace Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi
{
    using System;
    using System.ServiceModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Holds the single XML namespace that every data type, message wrapper and body member in this
    /// file is qualified with; changing it moves all of them into a different namespace at once,
    /// and elements under the old namespace would no longer match.
    /// </summary>
    internal static class PhoneHomeServerNamespace
    {
        /// <summary>
        /// A const is needed because attribute arguments must be compile-time constants; each use
        /// is copied into the attribute where it appears.
        /// </summary>
        public const string Value = "http://ph.services.torritix.com/Server/";
    }

    #region Data types

    [Serializable]
    [XmlType(Namespace = PhoneHomeServerNamespace.Value)]
    public partial class PropertyType
    {
        /// <summary>
        /// Name and value are plain strings with no constraint on either; this pair is the item
        /// type of the Properties arrays on SourceHeaderType, WebCaseOperationType and
        /// AlertDataType, so extra values travel as pairs rather than as typed members.
        /// </summary>
        public string Name { get; set; }

        public string Value { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = PhoneHomeServerNamespace.Value)]
    public partial class SourceHeaderType
    {
        /// <summary>
        /// The sender and request description that is body part 0 of every request message below,
        /// and ResponseHeaderType wraps the same type, so a change to its members alters both
        /// directions. Each member serializes as an element named after its property, so renaming
        /// one changes the wire name.
        /// </summary>
        public string ClientId { get; set; }

        public string ClientType { get; set; }

        public string SubClientType { get; set; }

        public string ClientVersion { get; set; }

        public string ClientHostName { get; set; }

        /// <summary>
        /// Kept as text, so an IPv4 or IPv6 address, or any other string, passes through with no
        /// parsing or format check.
        /// </summary>
        public string ClientIPAddress { get; set; }

        public string RequestId { get; set; }

        /// <summary>
        /// XmlSerializer leaves a null array out of the XML entirely, while an empty array is still
        /// written, as an empty Properties element.
        /// </summary>
        public PropertyType[] Properties { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = PhoneHomeServerNamespace.Value)]
    public partial class ResponseHeaderType
    {
        /// <summary>
        /// Its only part is a SourceHeaderType, the same shape the requests send as part 0; every
        /// response message below carries this type as its part 0.
        /// </summary>
        public SourceHeaderType SourceHeader { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = PhoneHomeServerNamespace.Value)]
    public partial class ContactType
    {
        /// <summary>
        /// Every member is a string, so time zone, country, language and contact time frame pass
        /// through as set, with no validation or fixed list of values; this type fills both the
        /// primary and the secondary contact in CustomerHeaderType and ContactInfoDataType.
        /// </summary>
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string TimeZone { get; set; }

        public string Country { get; set; }

        public string PhoneNumber1 { get; set; }

        public string PhoneNumber2 { get; set; }

        public string EmailAddress { get; set; }

        public string AlternateEmailAddress { get; set; }

        public string PreferContactMethod { get; set; }

        public string PreferLanguage { get; set; }

        public string PreferContactTimeframe { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = PhoneHomeServerNamespace.Value)]
    public partial class AddressType
    {
        /// <summary>
        /// Used only as ShippingContact; it carries one phone number and none of the preference
        /// members that ContactType has.
        /// </summary>
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string PhoneNumber1 { get; set; }

        public string AddressLine1 { get; set; }

        public string AddressLine2 { get; set; }

        public string AddressLine3 { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Zip { get; set; }

        public string Country { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = PhoneHomeServerNamespace.Value)]
    public partial class CustomerHeaderType
    {
        /// <summary>
        /// The customer part, sent as part 1 of AlertOperationRequest and SupportOperationRequest.
        /// </summary>
        public string CompanyName { get; set; }

        public string CountryCodeISO { get; set; }

        /// <summary>
        /// A bool with no EmailOptInSpecified companion, so the element is always written, and an
        /// unset value goes out as false rather than being left out.
        /// </summary>
        public bool EmailOptIn { get; set; }

        /// <summary>
        /// A null contact is left out of the XML rather than written as an empty element; the same
        /// holds for the other two contact members.
        /// </summary>
        public ContactType PrimaryContact { get; set; }

        public ContactType SecondaryContact { get; set; }

        public AddressType ShippingContact { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = PhoneHomeServerNamespace.Value)]
    public partial class ContactInfoDataType
    {
        /// <summary>
        /// The contact data returned by GetRegistrationInfoOperationResponse: the same company and
        /// contact members as CustomerHeaderType, without the country code and the e-mail opt-in
        /// flag.
        /// </summary>
        public string CompanyName { get; set; }

        public ContactType PrimaryContact { get; set; }

        public ContactType SecondaryContact { get; set; }

        public AddressType ShippingContact { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = PhoneHomeServerNamespace.Value)]
    public partial class ClientInfoType
    {
        /// <summary>
        /// The client description sent as part 1 of the asset, de-registration, device,
        /// registration-info and cloud UI registration requests; all four members are free text.
        /// </summary>
        public string CompanyName { get; set; }

        public string ClientIPAddress { get; set; }

        public string PrimaryEmailAddress { get; set; }

        public string PrimaryPhoneNumber { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = PhoneHomeServerNamespace.Value)]
    public partial class WebCaseOperationType
    {
        /// <summary>
        /// Sent only as part 3 of AlertOperationRequest; Operation is a free string, so whatever
        /// text is set goes out unchecked, with any further values in Properties.
        /// </summary>
        public string Operation { get; set; }

        public PropertyType[] Properties { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = PhoneHomeServerNamespace.Value)]
    public partial class AlertDataType
    {
        /// <summary>
        /// One alert as sent in AlertOperationRequest, GetRecommendationOperationRequest,
        /// GetSupportRecommendationOperationRequest and SupportOperationRequest. EventSource,
        /// EventId and TrapId together form the key that ValidationUtility.IsValidAlert compares
        /// against the same three members of an answer, the source ignoring case and both ids
        /// exactly, so changing how they are filled changes which answers match the alert.
        /// </summary>
        public string EventSource { get; set; }

        public string EventId { get; set; }

        public string TrapId { get; set; }

        /// <summary>
        /// Severity and CaseSeverity are separate strings, and nothing here ties one to the other.
        /// </summary>
        public string Severity { get; set; }

        public string CaseSeverity { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// The time stays a string, so its format is whatever the sender puts in; nothing here
        /// parses or normalises it.
        /// </summary>
        public string Timestamp { get; set; }

        public string ServiceTag { get; set; }

        public string DeviceName { get; set; }

        public string DeviceIP { get; set; }

        public string DeviceModel { get; set; }

        public string DeviceType { get; set; }

        public string OS { get; set; }

        public string PartSerialNo { get; set; }

        public string Code { get; set; }

        public string RecommendationId { get; set; }

        public string FileToken { get; set; }

        /// <summary>
        /// Written only when AlertTypeSpecified is true: XmlSerializer treats a bool property named
        /// after a member plus "Specified" as that member's presence flag, so setting AlertType
        /// alone leaves the element out.
        /// </summary>
        public AlertTypes AlertType { get; set; }

        /// <summary>
        /// XmlIgnore keeps the flag itself off the wire; when reading, XmlSerializer sets it to
        /// true if an AlertType element was present.
        /// </summary>
        [XmlIgnore]
        public bool AlertTypeSpecified { get; set; }

        /// <summary>
        /// Unlike AlertType and RequestTechnician, this member has no Specified flag beside it.
        /// </summary>
        public AgentSourceType AgentSource { get; set; }

        /// <summary>
        /// Example: RequestTechnician = true with RequestTechnicianSpecified left false sends no
        /// RequestTechnician element at all, so the true never reaches the wire; both must be set.
        /// </summary>
        public bool RequestTechnician { get; set; }

        /// <summary>
        /// Kept off the wire like AlertTypeSpecified; on reading it shows whether the element was
        /// present, which tells an absent value apart from an explicit false.
        /// </summary>
        [XmlIgnore]
        public bool RequestTechnicianSpecified { get; set; }

        public PropertyType[] Properties { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = PhoneHomeServerNamespace.Value)]
    public partial class CaseInfoType
    {
        /// <summary>
        /// One case as returned inside CaseResponseDataType.CaseInfos; every member is a string,
        /// the three timestamps included, so no date conversion happens on deserialization, and a
        /// missing element reads as null while an empty one reads as an empty string.
        /// </summary>
        public string CaseId { get; set; }

        public string Title { get; set; }

        public string Status { get; set; }

        public string SubStatus { get; set; }

        public string CaseSource { get; set; }

        public string Severity { get; set; }

        public string CreatedOn { get; set; }

        public string ClosedOn { get; set; }

        public string LastUpdatedOn { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = PhoneHomeServerNamespace.Value)]
    public partial class CaseResponseDataType
    {
        /// <summary>
        /// The answer item of both AlertOperationResponse and QueryCaseOperationResponse, so a
        /// change here affects both operations.
        /// </summary>
        public string ServiceTag { get; set; }

        public WarrantyStatusType WarrantyStatus { get; set; }

        public CaseStatusType CaseStatus { get; set; }

        /// <summary>
        /// A bool with no Specified flag: if the element is absent from the answer it reads as
        /// false, so a missing flag and an explicit false look the same.
        /// </summary>
        public bool ProcessRetryRequired { get; set; }

        /// <summary>
        /// Reads as null when the element is absent and as an empty array when the element is
        /// present with no items.
        /// </summary>
        public CaseInfoType[] CaseInfos { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = PhoneHomeServerNamespace.Value)]
    public partial class RecomResponseMessageType
    {
        /// <summary>
        /// One code and message pair as listed in
        /// RecommendationResponseDataType.RecomResponseMessages; both are strings with no fixed set
        /// of values here.
        /// </summary>
        public string Code { get; set; }

        public string Message { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = PhoneHomeServerNamespace.Value)]
    public partial class RecommendationResponseDataType
    {
        /// <summary>
        /// The answer item of GetRecommendationOperationResponse; its EventSource, EventId and
        /// TrapId are the answer side of ValidationUtility.IsValidAlert. Example: an answer with
        /// EventSource "abc", EventId "12", TrapId "7" matches an alert with "ABC", "12", "7" but
        /// not one with EventId "012", because only the source comparison ignores case and the ids
        /// are compared as text, not as numbers.
        /// </summary>
        public string EventSource { get; set; }

        public string EventId { get; set; }

        public string TrapId { get; set; }

        public string RecommendationId { get; set; }

        public string RecommendationStatus { get; set; }

        public string ODEDiagnosticId { get; set; }

        /// <summary>
        /// As on CaseResponseDataType, an absent element reads as false.
        /// </summary>
        public bool ProcessRetryRequired { get; set; }

        /// <summary>
        /// The property name is the element name, spelling included, so renaming the property stops
        /// the incoming element from binding to it.
        /// </summary>
        public ReplacebleUnitType ReplacebleUnit { get; set; }

        /// <summary>
        /// Two members of the same ServiceType type, told apart only by their element names.
        /// </summary>
        public ServiceType RecommendedServiceType { get; set; }

        public ServiceType ServiceType { get; set; }

        public RecomResponseMessageType[] RecomResponseMessages { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = PhoneHomeServerNamespace.Value)]
    public partial class RegistrationRequestDataType
    {
        /// <summary>
        /// Part 2 of GetRegistrationInfoOperationRequest; the access token travels as an ordinary
        /// string element in the message body, beside the service tag.
        /// </summary>
        public string ServiceTag { get; set; }

        public string MyAccountAccessToken { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = PhoneHomeServerNamespace.Value)]
    public partial class WarrantyRequestDataType
    {
        /// <summary>
        /// An array despite the singular name; with no XmlElement attribute, XmlSerializer writes
        /// it as one ServiceTag element that wraps an item element per tag, not as repeated
        /// ServiceTag elements.
        /// </summary>
        public string[] ServiceTag { get; set; }

        /// <summary>
        /// The request time goes as a string, so its format is set by whoever fills it, not by this
        /// type.
        /// </summary>
        public string Timestamp { get; set; }
    }

    // Parts of operations the agent does not call; no member of them is read or set.
    [Serializable, XmlType(Namespace = PhoneHomeServerNamespace.Value)] public partial class ReasonType { }
    [Serializable, XmlType(Namespace = PhoneHomeServerNamespace.Value)] public partial class AssetRequestDataType { }
    [Serializable, XmlType(Namespace = PhoneHomeServerNamespace.Value)] public partial class AssetResponseDataType { }
    [Serializable, XmlType(Namespace = PhoneHomeServerNamespace.Value)] public partial class DeviceRequestDataType { }
    [Serializable, XmlType(Namespace = PhoneHomeServerNamespace.Value)] public partial class DeviceResponseDataType { }
    [Serializable, XmlType(Namespace = PhoneHomeServerNamespace.Value)] public partial class GetTorritixConnectPasscodeRequestDataType { }
    [Serializable, XmlType(Namespace = PhoneHomeServerNamespace.Value)] public partial class GetTorritixConnectPasscodeResponseDataType { }
    [Serializable, XmlType(Namespace = PhoneHomeServerNamespace.Value)] public partial class SetTorritixConnectPasscodeRequestDataType { }
    [Serializable, XmlType(Namespace = PhoneHomeServerNamespace.Value)] public partial class DiagRecommendationRequestDataType { }
    [Serializable, XmlType(Namespace = PhoneHomeServerNamespace.Value)] public partial class DiagRecommendationResponseDataType { }
    [Serializable, XmlType(Namespace = PhoneHomeServerNamespace.Value)] public partial class SupportRecommendationResponseDataType { }
    [Serializable, XmlType(Namespace = PhoneHomeServerNamespace.Value)] public partial class SupportResponseDataType { }
    [Serializable, XmlType(Namespace = PhoneHomeServerNamespace.Value)] public partial class WarrantyInfoType { }
    [Serializable, XmlType(Namespace = PhoneHomeServerNamespace.Value)] public partial class RegistrationDetailsType { }

    #endregion

    #region Messages

    [MessageContract(WrapperName = "AlertOperationRequest", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class AlertOperationRequest
    {
        /// <summary>
        /// IsWrapped = true puts the parts inside one AlertOperationRequest element in the service
        /// namespace, and Order fixes their sequence in that wrapper from 0 up; renumbering changes
        /// the element order in the body.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public SourceHeaderType SourceHeader;
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public CustomerHeaderType CustomerHeader;
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 2)] public AlertDataType[] AlertData;
        /// <summary>
        /// Part 3 appears only in this request; SupportOperationRequest has the same first three
        /// parts without it.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 3)] public WebCaseOperationType WebCaseOperation;
    }

    [MessageContract(WrapperName = "AlertOperationResponse", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class AlertOperationResponse
    {
        /// <summary>
        /// The answer to AlertOperationRequest: the header, then one array of CaseResponseDataType,
        /// the same item type QueryCaseOperationResponse uses.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public ResponseHeaderType ResponseHeader;
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public CaseResponseDataType[] Responses;
    }

    [MessageContract(WrapperName = "AssetOperationRequest", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class AssetOperationRequest
    {
        /// <summary>
        /// The AssetInfo item type has no members, so each item of the array goes out as an empty
        /// element; only the source header and the client info carry data.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public SourceHeaderType SourceHeader;
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public ClientInfoType ClientInfo;
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 2)] public AssetRequestDataType[] AssetInfo;
    }

    [MessageContract(WrapperName = "AssetOperationResponse", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class AssetOperationResponse
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public ResponseHeaderType ResponseHeader;
        /// <summary>
        /// The count arrives as a string, not a number, so nothing here parses it.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public string TotalAssetCount;
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 2)] public AssetResponseDataType[] AssetStatusResponse;
    }

    [MessageContract(WrapperName = "DeRegisterOperationRequest", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class DeRegisterOperationRequest
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public SourceHeaderType SourceHeader;
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public ClientInfoType ClientInfo;
        /// <summary>
        /// ReasonType has no members, so this part carries no data of its own.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 2)] public ReasonType Reason;
    }

    [MessageContract(WrapperName = "DeRegisterOperationResponse", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class DeRegisterOperationResponse
    {
        /// <summary>
        /// The only part is the response header; a de-registration answer has nothing else to read.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public ResponseHeaderType ResponseHeader;
    }

    [MessageContract(WrapperName = "DeviceOperationRequest", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class DeviceOperationRequest
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public SourceHeaderType SourceHeader;
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public ClientInfoType ClientInfo;
        /// <summary>
        /// As with AssetInfo, each DeviceInfo item is an empty element.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 2)] public DeviceRequestDataType[] DeviceInfo;
    }

    [MessageContract(WrapperName = "DeviceOperationResponse", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class DeviceOperationResponse
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public ResponseHeaderType ResponseHeader;
        /// <summary>
        /// Again a count held as a string rather than a number.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public string TotalDeviceCount;
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 2)] public DeviceResponseDataType[] DeviceProcessResponse;
    }

    [MessageContract(WrapperName = "GetTorritixConnectPasscodeOperationRequest", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class GetTorritixConnectPasscodeOperationRequest
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public SourceHeaderType SourceHeader;
        /// <summary>
        /// Part 1 is a single member-less object rather than an array, unlike the asset and device
        /// requests.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public GetTorritixConnectPasscodeRequestDataType GetTorritixConnectPasscodeRequestData;
    }

    [MessageContract(WrapperName = "GetTorritixConnectPasscodeOperationResponse", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class GetTorritixConnectPasscodeOperationResponse
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public ResponseHeaderType ResponseHeader;
        /// <summary>
        /// Holds the header and one member-less data object, so nothing past the header can be read
        /// from this answer.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public GetTorritixConnectPasscodeResponseDataType GetTorritixConnectPasscodeResponseData;
    }

    [MessageContract(WrapperName = "GetDiagRecommendationOperationRequest", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class GetDiagRecommendationOperationRequest
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public SourceHeaderType SourceHeader;
        /// <summary>
        /// Same shape as the passcode request: the header, then one single data object.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public DiagRecommendationRequestDataType DiagRecommendationRequestData;
    }

    [MessageContract(WrapperName = "GetDiagRecommendationOperationResponse", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class GetDiagRecommendationOperationResponse
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public ResponseHeaderType ResponseHeader;
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public DiagRecommendationResponseDataType DiagRecommendationResponseData;
    }

    [MessageContract(WrapperName = "GetRecommendationOperationRequest", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class GetRecommendationOperationRequest
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public SourceHeaderType SourceHeader;
        /// <summary>
        /// Sends the same AlertDataType array as AlertOperationRequest, but as part 1 and with no
        /// customer header.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public AlertDataType[] AlertData;
    }

    [MessageContract(WrapperName = "GetRecommendationOperationResponse", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class GetRecommendationOperationResponse
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public ResponseHeaderType ResponseHeader;
        /// <summary>
        /// Each item carries EventSource, EventId and TrapId, so it can be matched to its alert
        /// with ValidationUtility.IsValidAlert whatever its position in the array.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public RecommendationResponseDataType[] RecommendationResponseData;
    }

    [MessageContract(WrapperName = "GetRegistrationInfoOperationRequest", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class GetRegistrationInfoOperationRequest
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public SourceHeaderType SourceHeader;
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public ClientInfoType ClientInfo;
        /// <summary>
        /// Three parts: the header, the client info, then the registration data with the service
        /// tag and access token.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 2)] public RegistrationRequestDataType RegistrationRequestData;
    }

    [MessageContract(WrapperName = "GetRegistrationInfoOperationResponse", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class GetRegistrationInfoOperationResponse
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public ResponseHeaderType ResponseHeader;
        /// <summary>
        /// Answered with a single ContactInfoDataType, not an array.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public ContactInfoDataType ContactInfoData;
    }

    [MessageContract(WrapperName = "GetSupportRecommendationOperationRequest", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class GetSupportRecommendationOperationRequest
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public SourceHeaderType SourceHeader;
        /// <summary>
        /// Same two parts as GetRecommendationOperationRequest; only the wrapper name tells the two
        /// operations apart in the body.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public AlertDataType[] AlertData;
    }

    [MessageContract(WrapperName = "GetSupportRecommendationOperationResponse", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class GetSupportRecommendationOperationResponse
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public ResponseHeaderType ResponseHeader;
        /// <summary>
        /// The items have no members, so this answer yields only its header.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public SupportRecommendationResponseDataType[] SupportRecommendationResponseData;
    }

    [MessageContract(WrapperName = "GetWarrantyInfoOperationRequest", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class GetWarrantyInfoOperationRequest
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public SourceHeaderType SourceHeader;
        /// <summary>
        /// The data part is a single object whose ServiceTag array holds every tag asked about.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public WarrantyRequestDataType WarrantyRequestData;
    }

    [MessageContract(WrapperName = "GetWarrantyInfoOperationResponse", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class GetWarrantyInfoOperationResponse
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public ResponseHeaderType ResponseHeader;
        /// <summary>
        /// WarrantyInfoType has no members, so the items here hold nothing readable.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public WarrantyInfoType[] WarrantyResponses;
    }

    [MessageContract(WrapperName = "QueryCaseOperationRequest", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class QueryCaseOperationRequest
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public SourceHeaderType SourceHeader;
        /// <summary>
        /// The service tags are sent directly as part 1, as a string array with no data type around
        /// them.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public string[] ServiceTags;
    }

    [MessageContract(WrapperName = "QueryCaseOperationResponse", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class QueryCaseOperationResponse
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public ResponseHeaderType ResponseHeader;
        /// <summary>
        /// Same item type as AlertOperationResponse, so both answers share one shape.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public CaseResponseDataType[] Responses;
    }

    [MessageContract(WrapperName = "RegisterForCloudUIRequest", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class RegisterForCloudUIRequest
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public SourceHeaderType SourceHeader;
        /// <summary>
        /// Only the header and the client info are sent.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public ClientInfoType ClientInfo;
    }

    [MessageContract(WrapperName = "RegisterForCloudUIResponse", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class RegisterForCloudUIResponse
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public ResponseHeaderType ResponseHeader;
        /// <summary>
        /// RegistrationDetailsType has no members, so only the header of this answer holds values.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public RegistrationDetailsType RegistrationDetails;
    }

    [MessageContract(WrapperName = "SetTorritixConnectPasscodeOperationRequest", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class SetTorritixConnectPasscodeOperationRequest
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public SourceHeaderType SourceHeader;
        /// <summary>
        /// The header, then one member-less data object; the matching response carries the header
        /// alone.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public SetTorritixConnectPasscodeRequestDataType SetTorritixConnectPasscodeRequestData;
    }

    [MessageContract(WrapperName = "SetTorritixConnectPasscodeOperationResponse", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class SetTorritixConnectPasscodeOperationResponse
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public ResponseHeaderType ResponseHeader;
    }

    [MessageContract(WrapperName = "SupportOperationRequest", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class SupportOperationRequest
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public SourceHeaderType SourceHeader;
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public CustomerHeaderType CustomerHeader;
        /// <summary>
        /// Same first three parts, in the same order, as AlertOperationRequest, without the web
        /// case operation part.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 2)] public AlertDataType[] AlertData;
    }

    [MessageContract(WrapperName = "SupportOperationResponse", WrapperNamespace = PhoneHomeServerNamespace.Value, IsWrapped = true)]
    public partial class SupportOperationResponse
    {
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 0)] public ResponseHeaderType ResponseHeader;
        /// <summary>
        /// SupportResponseDataType has no members, so only the header of this answer holds values.
        /// </summary>
        [MessageBodyMember(Namespace = PhoneHomeServerNamespace.Value, Order = 1)] public SupportResponseDataType[] SupportResponseData;
    }

    #endregion
}
