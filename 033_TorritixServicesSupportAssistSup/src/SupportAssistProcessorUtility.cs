using System;
using System.Linq;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// The renewable-period control logic of the uploads (how long after the entitlement's end the
    /// agent keeps sending each kind of data) and the system's country and OS details.
    /// </summary>
    public class SupportAssistProcessorUtility : ISupportAssistProcessorUtility
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SupportAssistProcessorUtility), string.Empty);

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public ISupportAssistHelper SupportAssistHelper { get; set; }

        /// <summary>
        /// True while the job of that kind may run: before the end of the renewable period, which starts
        /// at RenewableWarrantyStartTime (else at the end of the longest entitlement, else at the first
        /// boot) and lasts the TermExtension days the configuration gives the device's model line ("All"
        /// fits every line). Without a configuration for the kind the job may run.
        /// </summary>
        public bool CheckControlLogic(ERenewablePeriodFlow renewablePeriodFlow)
        {
            try
            {
                PeriodicConfiguration configuration = DataAccess.GetConfigurationDetails()?.PeriodicConfiguration;
                RenewablePeriodConfig[] terms = TermsOf(configuration, renewablePeriodFlow);
                if (terms == null || terms.Length == 0)
                {
                    return true;
                }
                DeviceDetails device = DataAccess.GetDeviceDetails();
                string model = device?.Model ?? string.Empty;
                RenewablePeriodConfig term = terms.FirstOrDefault(t => !string.IsNullOrEmpty(t.ModelName) && model.IndexOf(t.ModelName, StringComparison.OrdinalIgnoreCase) >= 0)
                    ?? terms.FirstOrDefault(t => string.Equals(t.ModelName, "All", StringComparison.OrdinalIgnoreCase));
                if (term == null)
                {
                    return true;
                }
                DateTime start = PeriodStart(device);
                bool isInPeriod = DateTime.Now <= start.AddDays(term.TermExtension);
                Logger.Info($"{renewablePeriodFlow}: renewable period from {start} for {term.TermExtension} days, in period: {isInPeriod}");
                return isInPeriod;
            }
            catch (Exception ex)
            {
                Logger.Error("Error while checking the renewable period of " + renewablePeriodFlow, ex);
                return false;
            }
        }

        /// <summary>
        /// Saves the system's country, language and OS version as the feature settings compare them.
        /// </summary>
        public void SaveSystemCountryInformation()
        {
            DataAccess.GetSystemInfo(out string language, out string countryCode, out string architecture, out string osVersion);
            if (!string.IsNullOrEmpty(countryCode))
            {
                DataAccess.SaveAppSettingValue(EAppSetting.SystemCountry, countryCode, false);
            }
            if (!string.IsNullOrEmpty(language))
            {
                DataAccess.SaveAppSettingValue(EAppSetting.ApplicationLanguage, language, false);
            }
            if (!string.IsNullOrEmpty(osVersion))
            {
                DataAccess.SaveAppSettingValue(EAppSetting.ApplicationOSVersion, osVersion, false);
            }
        }

        private DateTime PeriodStart(DeviceDetails device)
        {
            string renewableStart = DataAccess.GetAppSettingValue(EAppSetting.RenewableWarrantyStartTime);
            if (long.TryParse(renewableStart, out long seconds))
            {
                return seconds.ConvertToSystemDateTimeFromUnixTimeStamp();
            }
            DateTime expiry = SupportAssistHelper.GetLongestWarrantyExpiryDate();
            return expiry != DateTime.MinValue ? expiry : device?.FirstBootDate ?? DateTime.MinValue;
        }

        private static RenewablePeriodConfig[] TermsOf(PeriodicConfiguration configuration, ERenewablePeriodFlow flow)
        {
            if (configuration == null)
            {
                return null;
            }
            switch (flow)
            {
                case ERenewablePeriodFlow.AnonymousRegistration:
                case ERenewablePeriodFlow.Anonymous:
                    return configuration.AnonymousConfig;
                case ERenewablePeriodFlow.PeriodicUpload:
                case ERenewablePeriodFlow.Periodic:
                    return configuration.PeriodicConfig;
                case ERenewablePeriodFlow.AlertUpload:
                case ERenewablePeriodFlow.AlertConfig:
                case ERenewablePeriodFlow.SendOutOfEntitlementAlerts:
                    return configuration.AlertConfig;
                case ERenewablePeriodFlow.ClickFeedUpload:
                case ERenewablePeriodFlow.ClickStreamUpload:
                    return configuration.ClickStreamUploadConfig;
                default:
                    return configuration.HeartBeatConfig;
            }
        }
    }

    /// <summary>
    /// The signed-in account's refresh token: checked with the account service (and renewed when it asks
    /// for it) before the agent calls a server on the account's behalf.
    /// </summary>
    public class ValidationProcess : IValidationProcess
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ValidationProcess), string.Empty);

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public WebServiceInfrastructure.IMyAccount MyAccount { get; set; }

        public bool ValidateAndSaveRefreshToken(DeviceDetails deviceDetails)
        {
            try
            {
                MyAccountToken tokens = DataAccess.GetTokens();
                if (string.IsNullOrEmpty(tokens?.RefereshToken))
                {
                    Logger.Info("No account is signed in");
                    return false;
                }
                if (!MyAccount.IsRefreshTokenValid(tokens.RefereshToken, tokens.AccessToken, tokens.ModifiedTime, deviceDetails, true))
                {
                    Logger.Info("The refresh token is no longer valid");
                    return false;
                }
                MyAccountToken renewed = MyAccount.GetTokens(tokens.RefereshToken, false);
                if (renewed != null && !string.IsNullOrEmpty(renewed.AccessToken))
                {
                    DataAccess.SaveTokens(renewed, false);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Error while validating the refresh token", ex);
                return false;
            }
        }
    }
}
