using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DomainModel.ErrorCode;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// The configuration side of the processor: the rule-set files the agent ships (imported into the
    /// database once, then removed), language and country, upload configuration, device details.
    /// </summary>
    public abstract partial class SupportAssistProcessorBase
    {
        public const string FeatureMappingFile = "FeatureMapping.xml";

        public const string WarrantyFeatureMappingFile = "WarrantyFeatureMapping.xml";

        public const string BehaviourMappingFile = "BehaviourMapping.xml";

        public const string ConstantsMappingFile = "ConstantsMapping.xml";

        public const string ErrorCodeInfoFile = "ErrorCodeInfo.xml";

        public const string PCDRScriptMappingFile = "PCDRScriptMapping.xml";

        /// <summary>
        /// Days an upload keeps running after the entitlement's end, per model line (RenewablePeriodConfig).
        /// </summary>
        internal const double DefaultRenewableTermDays = 90;

        private static readonly ILogger ConfigurationLogger = LogManager.GetLogger(typeof(SupportAssistProcessorBase), "Configuration");

        #region Rule-set imports

        public void SaveFeatureMappings()
        {
            ImportRuleSet(FeatureMappingFile, file => DataAccess.SaveFeatureAvailbilityMapping(FeatureMappingFileReader.GetFeatureMappingDetails(file)));
        }

        public void SaveWarrantyFeatureMappings()
        {
            ImportRuleSet(WarrantyFeatureMappingFile, file =>
            {
                WarrantyFeatureMappings mappings = WarrantyFeatureMappingFileReader.GetWarrantyFeatureMappingDetails(file);
                DataAccess.RemoveAllWarrantyFeatureMapping();
                return DataAccess.SaveFeatureAvailablityBasedOnWarrenty(mappings);
            });
        }

        public void SaveBehaviourMapping()
        {
            ImportRuleSet(BehaviourMappingFile, file => DataAccess.SaveBehaviourMapping(BehaviourMappingFileReader.GetBehaviourMappingDetails(file)));
        }

        public void SaveConstantsMapping()
        {
            ImportRuleSet(ConstantsMappingFile, file => DataAccess.SaveConstantsMapping(ConstantsMappingFileReader.GetConstantsMappingDetails(file), DataAccess.GetProduct()));
        }

        public bool SaveErrorCodeInfo()
        {
            return ImportRuleSet(ErrorCodeInfoFile, file => DataAccess.SaveErrorCodeInfo(SerializeDeserializeUtility<ErrorInfoList>.DeSerialize(File.ReadAllText(file))));
        }

        /// <summary>
        /// The PC-Doctor script of a diagnostics flow (and script type, when the mapping names one); empty
        /// when the mapping has none.
        /// </summary>
        public string GetPcdrScriptMapping(DiagnosticFlowType scriptType = DiagnosticFlowType.BSOD, string iScriptType = null)
        {
            try
            {
                PCDRScriptMapping mapping = PCDRScriptMappingFileReader.GetScriptMapping(Path.Combine(GetFolderPath("InstallDIR"), PCDRScriptMappingFile));
                PCDRScriptMappingScript script = (mapping?.Script ?? new PCDRScriptMappingScript[0])
                    .Where(s => string.Equals(s.FlowType, scriptType.ToString(), StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(s => string.Equals(s.ScriptType, iScriptType, StringComparison.OrdinalIgnoreCase))
                    .FirstOrDefault(s => string.IsNullOrEmpty(s.ScriptType) || string.Equals(s.ScriptType, iScriptType, StringComparison.OrdinalIgnoreCase));
                return script?.Name ?? string.Empty;
            }
            catch (Exception ex)
            {
                ConfigurationLogger.Error("Unable to read the PC-Doctor script mapping: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Imports a rule-set file of the agent's folder into the database; the file is removed once it
        /// is saved, so the import runs once per delivered file. True when there was nothing to import or
        /// the import succeeded.
        /// </summary>
        internal bool ImportRuleSet(string fileName, Func<string, bool> save)
        {
            string file = Path.Combine(GetFolderPath("InstallDIR"), fileName);
            if (!File.Exists(file))
            {
                return true;
            }
            try
            {
                if (!save(file))
                {
                    ConfigurationLogger.Error("Unable to save the rule set " + fileName);
                    return false;
                }
                FileUtility.DeleteFile(file);
                ConfigurationLogger.Info("Rule set imported: " + fileName);
                return true;
            }
            catch (Exception ex)
            {
                ConfigurationLogger.Error("Unable to import the rule set " + fileName, ex);
                return false;
            }
        }

        #endregion

        #region Language and country

        public void SaveLanguage(string language)
        {
            DataAccess.SaveAppSettingValue(EAppSetting.Language, language, false);
        }

        /// <summary>
        /// The agent's language (e.g. "en-US"): the saved one, else the UI culture of the system.
        /// </summary>
        public string GetLanguage()
        {
            string language = DataAccess.GetAppSettingValue(EAppSetting.Language);
            return string.IsNullOrEmpty(language) ? CultureInfo.CurrentUICulture.Name : language;
        }

        public string GetLanguageInfo()
        {
            return GetLanguage();
        }

        public string GetPcDrLanguage()
        {
            LanguageDetails details = LanguageProvider.GetPcDrLanguageDetails();
            return details == null ? "en-US" : details.Language + "-" + details.Culture;
        }

        public void SaveSystemCountry(string countryCode)
        {
            DataAccess.SaveAppSettingValue(EAppSetting.SystemCountry, countryCode, false);
        }

        public void SaveSystemCountryInformation()
        {
            supportAssistProcessorUtility.SaveSystemCountryInformation();
        }

        #endregion

        #region Configuration

        public void SaveSystemDetails()
        {
            DataAccess.SaveSystemInfo();
        }

        /// <summary>
        /// Saves the agent configuration delivered in the configuration folder, if any.
        /// </summary>
        public void SaveConfigurationDetails()
        {
            SupportAssistAgentConfiguration configuration = new AutoUpgradeHelper.ConfigurationReaderWriter().Read(GetFolderPath("DNDConfig"));
            if (configuration != null)
            {
                DataAccess.SaveConfigurationDetails(configuration);
            }
        }

        /// <summary>
        /// Seeds the upload configuration: the renewable period of each upload kind (anonymous
        /// registration, periodic, alert, heartbeat, click feed) for every model line.
        /// </summary>
        public virtual void SaveUploadConfiguration()
        {
            List<RenewablePeriodConfig> terms = Enum.GetNames(typeof(EModels)).Select(model => new RenewablePeriodConfig { ModelName = model, TermExtension = DefaultRenewableTermDays }).ToList();
            var configuration = new Dictionary<string, List<RenewablePeriodConfig>>
            {
                { "AnonymousRegistrationConfiguration", terms },
                { "PeriodicUploadConfiguration", terms },
                { "AlertUploadConfiguration", terms },
                { "HeartBeatUploadConfiguration", terms },
                { "ClickFeedUploadConfiguration", terms }
            };
            if (DataAccess.GetConfigurationDetails() == null)
            {
                DataAccess.SaveConfigurationDetails(GetSupportAssistAgentConfiguration(configuration));
            }
            DataAccess.SaveAppSettingValue(EAppSetting.PeriodicUploadRetryCount, "0", false);
        }

        /// <summary>
        /// Saves the user's EULA choice; without one, the choice the installer left in the registry.
        /// </summary>
        public void UpdateSAEula(string isEulaAccepted = null)
        {
            string value = isEulaAccepted;
            if (value == null)
            {
                try
                {
                    value = Repository.GetValue<string>(RegistryEnum.Application, "EulaAccepted");
                }
                catch (Exception ex)
                {
                    ConfigurationLogger.Debug("No EULA choice in the registry: " + ex.Message);
                }
            }
            if (!string.IsNullOrEmpty(value))
            {
                DataAccess.SaveAppSettingValue(EAppSetting.EulaAcceptanceConsent, value.ToUpper(), false);
            }
        }

        /// <summary>
        /// isSAUpdate: the EULA was accepted in the agent itself; otherwise the installer's choice is taken.
        /// </summary>
        public void UpdateSAEula(bool isSAUpdate)
        {
            UpdateSAEula(isSAUpdate ? bool.TrueString : null);
        }

        /// <summary>
        /// Reads this system's details (and the DDV collector's view of them) and saves them; a new
        /// service tag (a replaced system board) rebuilds the agent's data instead.
        /// </summary>
        public void SaveDeviceDetails()
        {
            try
            {
                DeviceDetails device = DeviceDetailsProvider.GetDeviceDetails();
                if (device == null)
                {
                    return;
                }
                string summaryFile = Directory.Exists(DDVSettings?.DDVDataDirectory)
                    ? DirectoryUtility.GetFileInfos(DDVSettings.DDVDataDirectory, "*DCSA*.xml").Where(f => !f.Name.Split('_').Contains("Alerts")).OrderByDescending(f => f.CreationTime).FirstOrDefault()?.FullName
                    : null;
                if (summaryFile != null)
                {
                    DDVSummaryInfo.GetDeviceDetailsFromDDV(summaryFile, DDVSettings, ref device);
                }
                DeviceDetails stored = DataAccess.GetDeviceDetails();
                if (stored != null && !string.IsNullOrEmpty(stored.ServiceTag) && !string.IsNullOrEmpty(device.ServiceTag)
                    && !string.Equals(stored.ServiceTag, device.ServiceTag, StringComparison.OrdinalIgnoreCase))
                {
                    ConfigurationLogger.Info($"Service tag changed from {stored.ServiceTag} to {device.ServiceTag}");
                    TriggerServiceTagChangeActions(device);
                    return;
                }
                DataAccess.SaveDeviceDetails(device);
            }
            catch (Exception ex)
            {
                ConfigurationLogger.Error("Unable to save the device details", ex);
            }
        }

        #endregion
    }
}
