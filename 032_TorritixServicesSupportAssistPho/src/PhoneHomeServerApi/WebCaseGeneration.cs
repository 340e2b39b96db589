namespace Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://ph.services.example/Server/", ConfigurationName="PhoneHomeServerApi.WebCaseGeneration")]
    public interface WebCaseGeneration {
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/AlertOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.AlertOperationResponse AlertOperation(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.AlertOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/AlertOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.AlertOperationResponse> AlertOperationAsync(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.AlertOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/AssetOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.AssetOperationResponse AssetOperation(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.AssetOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/AssetOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.AssetOperationResponse> AssetOperationAsync(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.AssetOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/DeRegisterOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.DeRegisterOperationResponse DeRegisterOperation(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.DeRegisterOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/DeRegisterOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.DeRegisterOperationResponse> DeRegisterOperationAsync(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.DeRegisterOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/DeviceOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.DeviceOperationResponse DeviceOperation(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.DeviceOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/DeviceOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.DeviceOperationResponse> DeviceOperationAsync(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.DeviceOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/GetTorritixConnectPasscodeOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetTorritixConnectPasscodeOperationResponse GetTorritixConnectPasscodeOperation(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetTorritixConnectPasscodeOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/GetTorritixConnectPasscodeOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetTorritixConnectPasscodeOperationResponse> GetTorritixConnectPasscodeOperationAsync(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetTorritixConnectPasscodeOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/GetDiagRecommendationOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetDiagRecommendationOperationResponse GetDiagRecommendationOperation(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetDiagRecommendationOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/GetDiagRecommendationOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetDiagRecommendationOperationResponse> GetDiagRecommendationOperationAsync(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetDiagRecommendationOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/GetRecommendationOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetRecommendationOperationResponse GetRecommendationOperation(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetRecommendationOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/GetRecommendationOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetRecommendationOperationResponse> GetRecommendationOperationAsync(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetRecommendationOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/GetRegistrationInfoOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetRegistrationInfoOperationResponse GetRegistrationInfoOperation(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetRegistrationInfoOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/GetRegistrationInfoOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetRegistrationInfoOperationResponse> GetRegistrationInfoOperationAsync(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetRegistrationInfoOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/GetSupportRecommendationOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetSupportRecommendationOperationResponse GetSupportRecommendationOperation(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetSupportRecommendationOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/GetSupportRecommendationOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetSupportRecommendationOperationResponse> GetSupportRecommendationOperationAsync(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetSupportRecommendationOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/GetWarrantyInfoOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetWarrantyInfoOperationResponse GetWarrantyInfoOperation(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetWarrantyInfoOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/GetWarrantyInfoOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetWarrantyInfoOperationResponse> GetWarrantyInfoOperationAsync(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.GetWarrantyInfoOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/QueryCaseOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.QueryCaseOperationResponse QueryCaseOperation(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.QueryCaseOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/QueryCaseOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.QueryCaseOperationResponse> QueryCaseOperationAsync(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.QueryCaseOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/RegisterForCloudUI", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.RegisterForCloudUIResponse RegisterForCloudUI(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.RegisterForCloudUIRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/RegisterForCloudUI", ReplyAction="*")]
        System.Threading.Tasks.Task<Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.RegisterForCloudUIResponse> RegisterForCloudUIAsync(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.RegisterForCloudUIRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/SetTorritixConnectPasscodeOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.SetTorritixConnectPasscodeOperationResponse SetTorritixConnectPasscodeOperation(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.SetTorritixConnectPasscodeOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/SetTorritixConnectPasscodeOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.SetTorritixConnectPasscodeOperationResponse> SetTorritixConnectPasscodeOperationAsync(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.SetTorritixConnectPasscodeOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/SupportOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.SupportOperationResponse SupportOperation(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.SupportOperationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ph.services.example/Server/SupportOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.SupportOperationResponse> SupportOperationAsync(Torritix.Services.SupportAssist.PhoneHomeServer.PhoneHomeServerApi.SupportOperationRequest request);
    }
}
