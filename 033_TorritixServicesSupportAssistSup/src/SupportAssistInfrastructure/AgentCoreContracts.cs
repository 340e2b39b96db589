// Contracts of the agent core's own services (first-run set-up, connectivity, service status,
// mapping file readers, periodic configuration download); the implementations stand beside them in
// this part and the service start (or the bootstrapper) resolves them by these interfaces.
namespace Torritix.Services.SupportAssist.SupportAssistInfrastructure
{
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;

    public interface IFirstServiceConfiguration
    {
        void Initialization();
    }

    public interface IFirstServiceConfigurationMin
    {
        void Initialization();

        bool CanEnableDsdPort();
    }

    public interface INetworkConnectivityProcessor
    {
        bool IsNetworkConnectionAvailable(Proxy proxy);
    }

    public interface IServiceStatusProvider
    {
        void UpdateTorritixSpecificServices(string path);
    }

    public interface IFeatureMappingFileReader
    {
        FeatureMapping GetFeatureMappingDetails(string fileName);
    }

    public interface IWarrantyFeatureMappingFileReader
    {
        WarrantyFeatureMappings GetWarrantyFeatureMappingDetails(string fileName);
    }

    public interface IBehaviourMappingFileReader
    {
        BehaviourMappings GetBehaviourMappingDetails(string fileName);
    }

    public interface IConstantsMappingFileReader
    {
        ConstantsMappings GetConstantsMappingDetails(string fileName);
    }

    public interface IPCDRScriptMappingFileReader
    {
        PCDRScriptMapping GetScriptMapping(string fileName);
    }

    public interface IAutoUpdatePeriodicConfig
    {
        SupportAssistAgentConfiguration TriggerAutoUpdatePeriodicConfig();
    }
}
