namespace Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ph.services.torritix.com/Server/")]
    public enum AlertTypes {
        
        Scheduled,
        
        OnDemand,
        
        RealTime,
        
        SCHEDULEDSCAN,
        
        MONITOR,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ph.services.torritix.com/Server/")]
    public enum CaseType {
        
        Dispatch,
        
        Create,
        
        Case,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ph.services.torritix.com/Server/")]
    public enum CaseStatusType {
        
        CaseServiceUnavailable,
        
        CaseAccessException,
        
        NoCaseUpdated,
        
        NoCaseDiagnosticsOnly,
        
        CaseCreated,
        
        CaseAppended,
        
        CaseAppendedDispatchAddressUpdateFailed,
        
        CaseExists,
        
        NoCaseExists,
        
        CaseInvalidData,
        
        InProgress,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ph.services.torritix.com/Server/")]
    public enum ConnectionStatus {
        
        UP,
        
        DOWN,
        
        UNKNOWN,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ph.services.torritix.com/Server/")]
    public enum PhomeCustomRecommendationStatusType {
        
        NO,
        
        DP,
        
        CA,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ph.services.torritix.com/Server/")]
    public enum RatingType {
        
        HighlyUnsatisfied,
        
        Unsatisfied,
        
        Ok,
        
        Satisfied,
        
        HighlySatisfied,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ph.services.torritix.com/Server/")]
    public enum RecommendationActionType {
        
        None,
        
        Dispatch,
        
        Case,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ph.services.torritix.com/Server/")]
    public enum RecommendationSubActionType {
        
        Auto,
        
        Manual,
        
        Case,
        
        SpecialCase,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ph.services.torritix.com/Server/")]
    public enum ReplacebleUnitType {
        
        CRU,
        
        FRU,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ph.services.torritix.com/Server/")]
    public enum SubCaseType {
        
        Auto,
        
        Manual,
        
        Case,
        
        SpecialCase,
    }
        
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ph.services.torritix.com/Server/")]
    public enum ServiceType {
        
        [System.Xml.Serialization.XmlEnumAttribute("Parts Only")]
        PartsOnly,
        
        [System.Xml.Serialization.XmlEnumAttribute("Parts and Labor")]
        PartsandLabor,
        
        [System.Xml.Serialization.XmlEnumAttribute("Mail-In")]
        MailIn,
        
        [System.Xml.Serialization.XmlEnumAttribute("Carry-In")]
        CarryIn,
        
        [System.Xml.Serialization.XmlEnumAttribute("Collect and Return")]
        CollectandReturn,
        
        [System.Xml.Serialization.XmlEnumAttribute("Labor Only")]
        LaborOnly,
        
        Other,
        
        [System.Xml.Serialization.XmlEnumAttribute("Return To Base")]
        ReturnToBase,
        
        Depot,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ph.services.torritix.com/Server/")]
    public enum WarrantyStatusType {
        
        UnknownWarranty,
        
        WarrantyAccessException,
        
        InvalidServiceTag,
        
        NoWarranty,
        
        ExpiredWarranty,
        
        DiagnosticWarranty,
        
        CaseWarranty,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ph.services.torritix.com/Server/")]
    public enum AgentSourceType {
        
        SAAGENT,
        
        SAWEB,
        
        OME,
        
        ESUPPORT_DIAGNOSTIC,
        
        COMMERCIAL,
        
        CONSUMER,
        
        SCOM,
        
        ENTERPRISE,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class WebCaseGenerationClient : System.ServiceModel.ClientBase<WebCaseGeneration>, WebCaseGeneration {
        
        public WebCaseGenerationClient() {
        }
        
        public WebCaseGenerationClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public WebCaseGenerationClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WebCaseGenerationClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WebCaseGenerationClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AlertOperationResponse WebCaseGeneration.AlertOperation(AlertOperationRequest request) {
            return base.Channel.AlertOperation(request);
        }
        
        public ResponseHeaderType AlertOperation(SourceHeaderType SourceHeader, CustomerHeaderType CustomerHeader, AlertDataType[] AlertData, WebCaseOperationType WebCaseOperation, out CaseResponseDataType[] Responses) {
            AlertOperationRequest inValue = new AlertOperationRequest();
            inValue.SourceHeader = SourceHeader;
            inValue.CustomerHeader = CustomerHeader;
            inValue.AlertData = AlertData;
            inValue.WebCaseOperation = WebCaseOperation;
            AlertOperationResponse retVal = ((WebCaseGeneration)(this)).AlertOperation(inValue);
            Responses = retVal.Responses;
            return retVal.ResponseHeader;
        }
        
        public System.Threading.Tasks.Task<AlertOperationResponse> AlertOperationAsync(AlertOperationRequest request) {
            return base.Channel.AlertOperationAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AssetOperationResponse WebCaseGeneration.AssetOperation(AssetOperationRequest request) {
            return base.Channel.AssetOperation(request);
        }
        
        public ResponseHeaderType AssetOperation(SourceHeaderType SourceHeader, ClientInfoType ClientInfo, AssetRequestDataType[] AssetInfo, out string TotalAssetCount, out AssetResponseDataType[] AssetStatusResponse) {
            AssetOperationRequest inValue = new AssetOperationRequest();
            inValue.SourceHeader = SourceHeader;
            inValue.ClientInfo = ClientInfo;
            inValue.AssetInfo = AssetInfo;
            AssetOperationResponse retVal = ((WebCaseGeneration)(this)).AssetOperation(inValue);
            TotalAssetCount = retVal.TotalAssetCount;
            AssetStatusResponse = retVal.AssetStatusResponse;
            return retVal.ResponseHeader;
        }
        
        public System.Threading.Tasks.Task<AssetOperationResponse> AssetOperationAsync(AssetOperationRequest request) {
            return base.Channel.AssetOperationAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeRegisterOperationResponse WebCaseGeneration.DeRegisterOperation(DeRegisterOperationRequest request) {
            return base.Channel.DeRegisterOperation(request);
        }
        
        public ResponseHeaderType DeRegisterOperation(SourceHeaderType SourceHeader, ClientInfoType ClientInfo, ReasonType Reason) {
            DeRegisterOperationRequest inValue = new DeRegisterOperationRequest();
            inValue.SourceHeader = SourceHeader;
            inValue.ClientInfo = ClientInfo;
            inValue.Reason = Reason;
            DeRegisterOperationResponse retVal = ((WebCaseGeneration)(this)).DeRegisterOperation(inValue);
            return retVal.ResponseHeader;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeRegisterOperationResponse> WebCaseGeneration.DeRegisterOperationAsync(DeRegisterOperationRequest request) {
            return base.Channel.DeRegisterOperationAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeRegisterOperationResponse> DeRegisterOperationAsync(SourceHeaderType SourceHeader, ClientInfoType ClientInfo, ReasonType Reason) {
            DeRegisterOperationRequest inValue = new DeRegisterOperationRequest();
            inValue.SourceHeader = SourceHeader;
            inValue.ClientInfo = ClientInfo;
            inValue.Reason = Reason;
            return ((WebCaseGeneration)(this)).DeRegisterOperationAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeviceOperationResponse WebCaseGeneration.DeviceOperation(DeviceOperationRequest request) {
            return base.Channel.DeviceOperation(request);
        }
        
        public ResponseHeaderType DeviceOperation(SourceHeaderType SourceHeader, ClientInfoType ClientInfo, DeviceRequestDataType[] DeviceInfo, out string TotalDeviceCount, out DeviceResponseDataType[] DeviceProcessResponse) {
            DeviceOperationRequest inValue = new DeviceOperationRequest();
            inValue.SourceHeader = SourceHeader;
            inValue.ClientInfo = ClientInfo;
            inValue.DeviceInfo = DeviceInfo;
            DeviceOperationResponse retVal = ((WebCaseGeneration)(this)).DeviceOperation(inValue);
            TotalDeviceCount = retVal.TotalDeviceCount;
            DeviceProcessResponse = retVal.DeviceProcessResponse;
            return retVal.ResponseHeader;
        }
        
        public System.Threading.Tasks.Task<DeviceOperationResponse> DeviceOperationAsync(DeviceOperationRequest request) {
            return base.Channel.DeviceOperationAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetTorritixConnectPasscodeOperationResponse WebCaseGeneration.GetTorritixConnectPasscodeOperation(GetTorritixConnectPasscodeOperationRequest request) {
            return base.Channel.GetTorritixConnectPasscodeOperation(request);
        }
        
        public ResponseHeaderType GetTorritixConnectPasscodeOperation(SourceHeaderType SourceHeader, GetTorritixConnectPasscodeRequestDataType GetTorritixConnectPasscodeRequestData, out GetTorritixConnectPasscodeResponseDataType GetTorritixConnectPasscodeResponseData) {
            GetTorritixConnectPasscodeOperationRequest inValue = new GetTorritixConnectPasscodeOperationRequest();
            inValue.SourceHeader = SourceHeader;
            inValue.GetTorritixConnectPasscodeRequestData = GetTorritixConnectPasscodeRequestData;
            GetTorritixConnectPasscodeOperationResponse retVal = ((WebCaseGeneration)(this)).GetTorritixConnectPasscodeOperation(inValue);
            GetTorritixConnectPasscodeResponseData = retVal.GetTorritixConnectPasscodeResponseData;
            return retVal.ResponseHeader;
        }
        
        public System.Threading.Tasks.Task<GetTorritixConnectPasscodeOperationResponse> GetTorritixConnectPasscodeOperationAsync(GetTorritixConnectPasscodeOperationRequest request) {
            return base.Channel.GetTorritixConnectPasscodeOperationAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetDiagRecommendationOperationResponse WebCaseGeneration.GetDiagRecommendationOperation(GetDiagRecommendationOperationRequest request) {
            return base.Channel.GetDiagRecommendationOperation(request);
        }
        
        public ResponseHeaderType GetDiagRecommendationOperation(SourceHeaderType SourceHeader, DiagRecommendationRequestDataType DiagRecommendationRequestData, out DiagRecommendationResponseDataType DiagRecommendationResponseData) {
            GetDiagRecommendationOperationRequest inValue = new GetDiagRecommendationOperationRequest();
            inValue.SourceHeader = SourceHeader;
            inValue.DiagRecommendationRequestData = DiagRecommendationRequestData;
            GetDiagRecommendationOperationResponse retVal = ((WebCaseGeneration)(this)).GetDiagRecommendationOperation(inValue);
            DiagRecommendationResponseData = retVal.DiagRecommendationResponseData;
            return retVal.ResponseHeader;
        }
        
        public System.Threading.Tasks.Task<GetDiagRecommendationOperationResponse> GetDiagRecommendationOperationAsync(GetDiagRecommendationOperationRequest request) {
            return base.Channel.GetDiagRecommendationOperationAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetRecommendationOperationResponse WebCaseGeneration.GetRecommendationOperation(GetRecommendationOperationRequest request) {
            return base.Channel.GetRecommendationOperation(request);
        }
        
        public ResponseHeaderType GetRecommendationOperation(SourceHeaderType SourceHeader, AlertDataType[] AlertData, out RecommendationResponseDataType[] RecommendationResponseData) {
            GetRecommendationOperationRequest inValue = new GetRecommendationOperationRequest();
            inValue.SourceHeader = SourceHeader;
            inValue.AlertData = AlertData;
            GetRecommendationOperationResponse retVal = ((WebCaseGeneration)(this)).GetRecommendationOperation(inValue);
            RecommendationResponseData = retVal.RecommendationResponseData;
            return retVal.ResponseHeader;
        }
        
        public System.Threading.Tasks.Task<GetRecommendationOperationResponse> GetRecommendationOperationAsync(GetRecommendationOperationRequest request) {
            return base.Channel.GetRecommendationOperationAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetRegistrationInfoOperationResponse WebCaseGeneration.GetRegistrationInfoOperation(GetRegistrationInfoOperationRequest request) {
            return base.Channel.GetRegistrationInfoOperation(request);
        }
        
        public ResponseHeaderType GetRegistrationInfoOperation(SourceHeaderType SourceHeader, ClientInfoType ClientInfo, RegistrationRequestDataType RegistrationRequestData, out ContactInfoDataType ContactInfoData) {
            GetRegistrationInfoOperationRequest inValue = new GetRegistrationInfoOperationRequest();
            inValue.SourceHeader = SourceHeader;
            inValue.ClientInfo = ClientInfo;
            inValue.RegistrationRequestData = RegistrationRequestData;
            GetRegistrationInfoOperationResponse retVal = ((WebCaseGeneration)(this)).GetRegistrationInfoOperation(inValue);
            ContactInfoData = retVal.ContactInfoData;
            return retVal.ResponseHeader;
        }
        
        public System.Threading.Tasks.Task<GetRegistrationInfoOperationResponse> GetRegistrationInfoOperationAsync(GetRegistrationInfoOperationRequest request) {
            return base.Channel.GetRegistrationInfoOperationAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetSupportRecommendationOperationResponse WebCaseGeneration.GetSupportRecommendationOperation(GetSupportRecommendationOperationRequest request) {
            return base.Channel.GetSupportRecommendationOperation(request);
        }
        
        public ResponseHeaderType GetSupportRecommendationOperation(SourceHeaderType SourceHeader, AlertDataType[] AlertData, out SupportRecommendationResponseDataType[] SupportRecommendationResponseData) {
            GetSupportRecommendationOperationRequest inValue = new GetSupportRecommendationOperationRequest();
            inValue.SourceHeader = SourceHeader;
            inValue.AlertData = AlertData;
            GetSupportRecommendationOperationResponse retVal = ((WebCaseGeneration)(this)).GetSupportRecommendationOperation(inValue);
            SupportRecommendationResponseData = retVal.SupportRecommendationResponseData;
            return retVal.ResponseHeader;
        }
        
        public System.Threading.Tasks.Task<GetSupportRecommendationOperationResponse> GetSupportRecommendationOperationAsync(GetSupportRecommendationOperationRequest request) {
            return base.Channel.GetSupportRecommendationOperationAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetWarrantyInfoOperationResponse WebCaseGeneration.GetWarrantyInfoOperation(GetWarrantyInfoOperationRequest request) {
            return base.Channel.GetWarrantyInfoOperation(request);
        }
        
        public ResponseHeaderType GetWarrantyInfoOperation(SourceHeaderType SourceHeader, WarrantyRequestDataType WarrantyRequestData, out WarrantyInfoType[] WarrantyResponses) {
            GetWarrantyInfoOperationRequest inValue = new GetWarrantyInfoOperationRequest();
            inValue.SourceHeader = SourceHeader;
            inValue.WarrantyRequestData = WarrantyRequestData;
            GetWarrantyInfoOperationResponse retVal = ((WebCaseGeneration)(this)).GetWarrantyInfoOperation(inValue);
            WarrantyResponses = retVal.WarrantyResponses;
            return retVal.ResponseHeader;
        }
        
        public System.Threading.Tasks.Task<GetWarrantyInfoOperationResponse> GetWarrantyInfoOperationAsync(GetWarrantyInfoOperationRequest request) {
            return base.Channel.GetWarrantyInfoOperationAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        QueryCaseOperationResponse WebCaseGeneration.QueryCaseOperation(QueryCaseOperationRequest request) {
            return base.Channel.QueryCaseOperation(request);
        }
        
        public ResponseHeaderType QueryCaseOperation(SourceHeaderType SourceHeader, string[] ServiceTags, out CaseResponseDataType[] Responses) {
            QueryCaseOperationRequest inValue = new QueryCaseOperationRequest();
            inValue.SourceHeader = SourceHeader;
            inValue.ServiceTags = ServiceTags;
            QueryCaseOperationResponse retVal = ((WebCaseGeneration)(this)).QueryCaseOperation(inValue);
            Responses = retVal.Responses;
            return retVal.ResponseHeader;
        }
        
        public System.Threading.Tasks.Task<QueryCaseOperationResponse> QueryCaseOperationAsync(QueryCaseOperationRequest request) {
            return base.Channel.QueryCaseOperationAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        RegisterForCloudUIResponse WebCaseGeneration.RegisterForCloudUI(RegisterForCloudUIRequest request) {
            return base.Channel.RegisterForCloudUI(request);
        }
        
        public ResponseHeaderType RegisterForCloudUI(SourceHeaderType SourceHeader, ClientInfoType ClientInfo, out RegistrationDetailsType RegistrationDetails) {
            RegisterForCloudUIRequest inValue = new RegisterForCloudUIRequest();
            inValue.SourceHeader = SourceHeader;
            inValue.ClientInfo = ClientInfo;
            RegisterForCloudUIResponse retVal = ((WebCaseGeneration)(this)).RegisterForCloudUI(inValue);
            RegistrationDetails = retVal.RegistrationDetails;
            return retVal.ResponseHeader;
        }
        
        public System.Threading.Tasks.Task<RegisterForCloudUIResponse> RegisterForCloudUIAsync(RegisterForCloudUIRequest request) {
            return base.Channel.RegisterForCloudUIAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SetTorritixConnectPasscodeOperationResponse WebCaseGeneration.SetTorritixConnectPasscodeOperation(SetTorritixConnectPasscodeOperationRequest request) {
            return base.Channel.SetTorritixConnectPasscodeOperation(request);
        }
        
        public ResponseHeaderType SetTorritixConnectPasscodeOperation(SourceHeaderType SourceHeader, SetTorritixConnectPasscodeRequestDataType SetTorritixConnectPasscodeRequestData) {
            SetTorritixConnectPasscodeOperationRequest inValue = new SetTorritixConnectPasscodeOperationRequest();
            inValue.SourceHeader = SourceHeader;
            inValue.SetTorritixConnectPasscodeRequestData = SetTorritixConnectPasscodeRequestData;
            SetTorritixConnectPasscodeOperationResponse retVal = ((WebCaseGeneration)(this)).SetTorritixConnectPasscodeOperation(inValue);
            return retVal.ResponseHeader;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SetTorritixConnectPasscodeOperationResponse> WebCaseGeneration.SetTorritixConnectPasscodeOperationAsync(SetTorritixConnectPasscodeOperationRequest request) {
            return base.Channel.SetTorritixConnectPasscodeOperationAsync(request);
        }
        
        public System.Threading.Tasks.Task<SetTorritixConnectPasscodeOperationResponse> SetTorritixConnectPasscodeOperationAsync(SourceHeaderType SourceHeader, SetTorritixConnectPasscodeRequestDataType SetTorritixConnectPasscodeRequestData) {
            SetTorritixConnectPasscodeOperationRequest inValue = new SetTorritixConnectPasscodeOperationRequest();
            inValue.SourceHeader = SourceHeader;
            inValue.SetTorritixConnectPasscodeRequestData = SetTorritixConnectPasscodeRequestData;
            return ((WebCaseGeneration)(this)).SetTorritixConnectPasscodeOperationAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SupportOperationResponse WebCaseGeneration.SupportOperation(SupportOperationRequest request) {
            return base.Channel.SupportOperation(request);
        }
        
        public ResponseHeaderType SupportOperation(SourceHeaderType SourceHeader, CustomerHeaderType CustomerHeader, AlertDataType[] AlertData, out SupportResponseDataType[] SupportResponseData) {
            SupportOperationRequest inValue = new SupportOperationRequest();
            inValue.SourceHeader = SourceHeader;
            inValue.CustomerHeader = CustomerHeader;
            inValue.AlertData = AlertData;
            SupportOperationResponse retVal = ((WebCaseGeneration)(this)).SupportOperation(inValue);
            SupportResponseData = retVal.SupportResponseData;
            return retVal.ResponseHeader;
        }
        
        public System.Threading.Tasks.Task<SupportOperationResponse> SupportOperationAsync(SupportOperationRequest request) {
            return base.Channel.SupportOperationAsync(request);
        }
    }
}
