namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// The API keys sent to the phone home services, chosen by the environment the settings name.
    /// </summary>
    public interface IPhoneHomeServerKeyProvider
    {
        string GetProManageCaseServicesEApiKey();

        string GetProManageCaseServicesSACKey();

        string GetProManageClientServicesEApiKey();

        string GetProManageClientServicesSACKey();

        string GetProManageRecommendationServicesEApiKey();

        string GetProManageRecommendationServicesSACKey();

        string GetProManageWarrantyServicesEApiKey();

        string GetProManageWarrantyServicesSACKey();

        string GetProManageHBServicesEApiKey();
    }
}
