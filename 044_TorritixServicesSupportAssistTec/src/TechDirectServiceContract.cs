// The service half of the TechDirect service reference, written beside the data contracts of
// TechDirectServiceReference.cs: the part list item they name (PartInfo), the case record of the case
// query, and the service contract (SOAP 1.1 document/literal, actions named as the operations).
namespace Torritix.Services.SupportAssist.TechDirectServer.TechDirectServiceReference
{
    using System.Runtime.Serialization;
    using System.ServiceModel;

    /// <summary>
    /// A part of a dispatch. No member of it is set by the agent; what the service sends is kept as
    /// extension data.
    /// </summary>
    [DataContract(Name = "PartInfo", Namespace = "http://www.dosd.torritix.com/")]
    public partial class PartInfo : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>
    /// A support case the service holds for a service tag.
    /// </summary>
    [DataContract(Name = "SupportAssistCaseInfo", Namespace = "http://www.dosd.torritix.com/")]
    public partial class SupportAssistCaseInfo : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 0)] public string CaseId { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 1)] public string Title { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 2)] public string Status { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 3)] public string Severity { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 4)] public string CreatedOn { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 5)] public string LastUpdatedOn { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 6)] public string DispatchNumber { get; set; }
    }

    [ServiceContract(Namespace = "http://www.dosd.torritix.com/", ConfigurationName = "TechDirectServiceReference.TechDirectServiceSoap")]
    public interface TechDirectServiceSoap
    {
        /// <summary>
        /// Whether the MyAccount user of the access token has a TechDirect account.
        /// </summary>
        [OperationContract(Action = "http://www.dosd.torritix.com/IsTechDirectUser", ReplyAction = "*")]
        bool IsTechDirectUser(string accessToken);

        /// <summary>
        /// The cases of the service tag that the user of the access token may see.
        /// </summary>
        [OperationContract(Action = "http://www.dosd.torritix.com/GetCases", ReplyAction = "*")]
        SupportAssistCaseInfo[] GetCases(string accessToken, string serviceTag);

        [OperationContract(Action = "http://www.dosd.torritix.com/SupportAssistCreateDispatch", ReplyAction = "*")]
        SupportAssistCreateDispatchResult SupportAssistCreateDispatch(SupportAssistDispatchInfo dispatchInfo);

        [OperationContract(Action = "http://www.dosd.torritix.com/SupportAssistCreateTechSupportCase", ReplyAction = "*")]
        SupportAssistCreateDispatchResult SupportAssistCreateTechSupportCase(SupportAssistCreateTechSupportCaseRequest caseRequest);
    }
}
