// Contracts of the agent core's (033) helpers that parts below it also take by injection: the driver
// manager (015) takes ISupportAssistHelper, the phone-home client (032) ILanguageProvider. The
// implementations are 033's SupportAssistHelper and LanguageProvider.
namespace Torritix.Services.SupportAssist.SupportAssistInfrastructure
{
    using System;
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.UtilityFiles;

    /// <summary>
    /// Rule-set and end-of-life helpers of the agent: feature settings by region/model/entitlement,
    /// out-of-plan configuration, periodic configuration files, system end of life and warranty expiry.
    /// </summary>
    public interface ISupportAssistHelper
    {
        void PeriodicConfigurationDetailsUpdate();

        void SaveSupportAssistFeatureSettingsConfiguration();

        void SaveOutofPlanConfiguration();

        bool CheckRegionModelVersionDetails(EFeatureCollectionType type);

        void SaveSystemEOL();

        int GetSystemEndOfLifeRemainingDays();

        DateTime GetLongestWarrantyExpiryDate(Warranty warrantyDetails = null);

        AssetDetails GetAssetDetails();
    }

    /// <summary>
    /// The UI/diagnostics language and culture of the agent.
    /// </summary>
    public interface ILanguageProvider
    {
        LanguageDetails GetPcDrLanguageDetails();

        LanguageDetails GetLanguageDetails();

        string GetCulture(string language);
    }
}
