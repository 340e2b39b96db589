using PhoneHomeServer;

namespace Torritix.Services.SupportAssist.SupportAssistAgent.Tests
{
    /// <summary>
    /// Points the agent's server settings at the phone-home stand-in (its REST and SOAP services, TechDirect, the
    /// file upload and the connectivity test).
    /// </summary>
    public static class Servers
    {
        public static void PointAt(Agent agent, PhoneHomeServerStub server)
        {
            agent.ServerSetting("PhoneHomeServer", server.BaseUrl + "soap");
            agent.ServerSetting("PhoneHomeServerClientServicesRest", server.BaseUrl + "rest/client");
            agent.ServerSetting("PhoneHomeServerCreateCaseRest", server.BaseUrl + "rest/case");
            agent.ServerSetting("PhoneHomeServerRecommendationServicesRest", server.BaseUrl + "rest/recommendation");
            agent.ServerSetting("PhoneHomeServerAssetRest", server.BaseUrl + "rest/asset");
            agent.ServerSetting("TechDirectServer", server.BaseUrl + "techdirect");
            agent.ServerSetting("SupportAssistTechDirectServiceUrl", server.BaseUrl + "rest/techdirect");
            agent.ServerSetting("ConnectivityTestUrl", server.BaseUrl);
            agent.ServerSetting("FileUploadServer", server.BaseUrl + "rest/upload");
        }
    }
}
