/*
 * Loads three downloaded XML configuration files into the database folder and saves their contents
 * through DataAccess. It also checks stored feature settings against the device's locale, model,
 * warranty status and OS version. Other methods write fixed default feature and out-of-plan
 * settings, compute and cache an end-of-life timestamp from the warranty start or ship date, and
 * pick the latest warranty expiry. DataAccess, AutoUpdateSettings and ConfigurationReaderWriter
 * are injected properties and must be set before any public method runs.
 * GetSystemEndOfLifeRemainingDays calls SaveSystemEOL, which calls GetAssetDetails, which may
 * resolve a processor from NotificationUnityResolver's container to fill in asset details.
 */
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Notification;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using Unity;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;


namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// Class provides the functionality to set the Artifacts Configuration.
    /// </summary>
    public class SupportAssistHelper : ISupportAssistHelper
    {
        /// <summary>
        /// Filled by the Unity container through property injection when this class is resolved
        /// from it. Every method here reads and writes settings, device, warranty and configuration
        /// data through this property.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Supplies the TemporaryDownloadPath from which PeriodicConfigurationDetailsUpdate moves
        /// the three XML files.
        /// </summary>
        [Dependency]
        public IAutoUpdateSettings AutoUpdateSettings { get; set; }

        /// <summary>
        /// Parses the configuration files from a directory. PeriodicConfigurationDetailsUpdate
        /// reads them only after moving them into that directory.
        /// </summary>
        [Dependency]
        public IConfigurationReaderWriter ConfigurationReaderWriter { get; set; }

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SupportAssistHelper), "");


        /// <summary>
        /// Provides functionality to Set the Periodic Configuration
        /// </summary>
        public void PeriodicConfigurationDetailsUpdate()
        {
            // The order is move, then read all three files, then save each part separately. A
            // failed agent save does not stop the out-of-plan or feature settings from being
            // saved, but any exception skips all remaining steps and is only logged.
            Logger.Info("Starting workflow periodic Configuration update");
            try
            {
                // The database folder from app settings is both where the files are moved to and
                // where the reader parses them, so the moves must come before the Read calls
                // below.
                string DbBackupDir = DataAccess.GetAppSettingValue(EAppSetting.SupportAssistDataBasePath);

                // Each file keeps its name. It is deleted from this folder only after its contents
                // save successfully, so a file whose save fails is left in place by this method.
                UtilityFiles.FileUtility.MoveFile(Path.Combine(AutoUpdateSettings.TemporaryDownloadPath, "SupportAssistOutOfPlanConfiguration.xml"), Path.Combine(DbBackupDir, "SupportAssistOutOfPlanConfiguration.xml"));

                UtilityFiles.FileUtility.MoveFile(Path.Combine(AutoUpdateSettings.TemporaryDownloadPath, "SupportAssistAgentConfiguration.xml"), Path.Combine(DbBackupDir, "SupportAssistAgentConfiguration.xml"));

                UtilityFiles.FileUtility.MoveFile(Path.Combine(AutoUpdateSettings.TemporaryDownloadPath, "SupportAssistFeatureSettings.xml"), Path.Combine(DbBackupDir, "SupportAssistFeatureSettings.xml"));


                // Any of the three results may be null. The agent configuration decides whether
                // the method goes on, while the other two are checked separately further down.
                SupportAssistAgentConfiguration AgentConfiguration = ConfigurationReaderWriter.Read(DbBackupDir);
                SupportAssistOutofPlanConfiguration OOPConfiguration = ConfigurationReaderWriter.ReadOOPConfiguration(DbBackupDir);
                SupportAssistFeatureSettings FeatureSettingsConfiguration = ConfigurationReaderWriter.ReadFeatureSettings(DbBackupDir);
               
                // Returning here also skips the out-of-plan and feature settings even when they
                // were read, so neither of those files is deleted.
                if (AgentConfiguration == null)
                {
                    Logger.Info("File not exits . Periodic Configuration stopped");
                    return;
                }
                PeriodicConfiguration periodicConfiguration = AgentConfiguration.PeriodicConfiguration;

                // If PeriodicConfiguration is absent or disabled, the agent values are not saved,
                // but the out-of-plan and feature settings below are still saved.
                if (periodicConfiguration != null && periodicConfiguration.IsConfigurationEnabled)
                {

                    // Every save runs whatever the earlier results were, because each result goes
                    // into its own flag and the flags are combined only afterwards. Numeric values
                    // are stored as strings via Convert.ToString.
                    bool isDdvArchiveDaysUpdated = DataAccess.SaveAppSettingValue(EAppSetting.SupportAssistSchedulerRetentionDays, Convert.ToString(periodicConfiguration.DDVArchiveDataNumberOfDays));

                    bool isIdleTimeUpdated = DataAccess.SaveAppSettingValue(EAppSetting.SupportAssistNotificationIdleTime, Convert.ToString(periodicConfiguration.NotificationIdleTime));
                    Logger.Debug("NotificationIdleTime Saved Value: " + Convert.ToString(periodicConfiguration.NotificationIdleTime));

                    bool isAgentMinimumTimeUpdated = DataAccess.SaveAppSettingValue(EAppSetting.SupportAssistHeartBeatRandomTimeMinimumMinutes, Convert.ToString(periodicConfiguration.RangeMinimumValue));

                    bool isAgentMaximumTimeUpdated = DataAccess.SaveAppSettingValue(EAppSetting.SupportAssistHeartBeatRandomTimeMaximumMinutes, Convert.ToString(periodicConfiguration.RangeMaximumValue));

                    bool isValidServiceTagRegexUpdated = DataAccess.SaveAppSettingValue(EAppSetting.ServiceTagRegularExpression, periodicConfiguration.ServiceTagRegularExpression);

                    bool isAzureFileUploadUpdated = DataAccess.SaveAppSettingValue(EAppSetting.IsAzureFileUpload, Convert.ToString(periodicConfiguration.AzureFileUpload));

                    // The whole agent configuration object is saved as well as the individual app
                    // settings taken from it above.
                    bool bIsConfigurationSaved = DataAccess.SaveConfigurationDetails(AgentConfiguration);

                    // The agent file is deleted only when all seven saves returned true. If any
                    // one failed, the file stays, yet the log line below still reports the update.
                    if (isDdvArchiveDaysUpdated && isAgentMinimumTimeUpdated &&
                        isAgentMaximumTimeUpdated && isValidServiceTagRegexUpdated
                        && bIsConfigurationSaved && isIdleTimeUpdated && isAzureFileUploadUpdated)
                    {
                        UtilityFiles.FileUtility.DeleteFile(Path.Combine(DbBackupDir, "SupportAssistAgentConfiguration.xml"));

                    }
                    Logger.Info("Periodic Configuration Updated");
                }
                else
                {
                    Logger.Info("Either no configuration file found or Configuration is not enabled");
                }
                // This section is saved even when the agent section above was skipped for being
                // disabled, and its file is removed only after a successful save.
                if (OOPConfiguration != null)
                {

                    if (DataAccess.SaveOutOfPlanDetailsDetails(OOPConfiguration))
                    {
                        UtilityFiles.FileUtility.DeleteFile(Path.Combine(DbBackupDir, "SupportAssistOutOfPlanConfiguration.xml"));
                    }
                    Logger.Info("OutOfPlan Configuration Updated");
                }

                // Follows the same save-then-delete rule as the out-of-plan file.
                if (FeatureSettingsConfiguration != null)
                {
                    if (DataAccess.SaveSupportAssistFeatureSettings(FeatureSettingsConfiguration))
                    {
                        UtilityFiles.FileUtility.DeleteFile(Path.Combine(DbBackupDir, "SupportAssistFeatureSettings.xml"));
                    }

                    Logger.Info("Support Assist Feature Settings Updated");
                }
                else
                {
                    Logger.Info("No Support Assist Feature Settings Configuration file found");
                }

            }
            catch (Exception ex)
            {
                // Only the message is logged, so the stack trace and any inner exception are not
                // recorded.
                Logger.Error("An exception occurred in Periodic Config Details Update :" + ex.Message);
            }
        }

        /// <summary>
        /// Builds a fixed default feature-settings object and saves it through DataAccess without
        /// reading anything first, so every call writes the same defaults. Most features allow the
        /// en-US region and every EModels name as LOB. The chat bot entry holds only the literal
        /// None, and SDU allows All regions with every SDUModels name.
        /// </summary>
        public void SaveSupportAssistFeatureSettingsConfiguration()
        {
            try
            {
                SupportAssistFeatureSettings featureSettingsConfiguration = null;

                // CheckRegionModelVersionDetails treats the literal All, in any case, as a
                // wildcard that accepts any locale, model or entitlement.
                const string AllRegion = "All";

                // Enum.GetNames fills LOB with every declared name of the enum, so a member added
                // to EModels or SDUModels widens these defaults the next time they are saved.
                featureSettingsConfiguration = new SupportAssistFeatureSettings()
                {
                    APOSNotification = new SupportAssistFeatureSettingsAPOSNotification()
                    {
                        RegionInclude = new string[] { "en-US" },
                        LOB = Enum.GetNames(typeof(EModels))
                    },
                    DSSNotification = new SupportAssistFeatureSettingsDSSNotification()
                    {
                        RegionInclude = new string[] { "en-US" },
                        LOB = Enum.GetNames(typeof(EModels)),
                        EntitlementInclude = new string[] { AllRegion }
                    },
                    DataMigration = new SupportAssistFeatureSettingsDataMigration()
                    {
                        RegionInclude = new string[] { "en-US" },
                        LOB = Enum.GetNames(typeof(EModels)),
                        EntitlementInclude = new string[] { AllRegion }
                    },
                    SprinklrChatBot = new SupportAssistFeatureSettingsSprinklrChatBot()
                    {
                        RegionInclude = new string[] { "None" },
                        LOB = new string[] { "None" },
                        EntitlementInclude = new string[] { "None" }
                    },
                    SDU = new SupportAssistFeatureSettingsSDU()
                    {                        
                        RegionInclude = new string[] { AllRegion },
                        LOB = Enum.GetNames(typeof(SDUModels)),
                        EntitlementInclude = new string[] { AllRegion }
                    }
                };
               
                if (featureSettingsConfiguration != null)
                {
                    DataAccess.SaveSupportAssistFeatureSettings(featureSettingsConfiguration);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error Occurred while adding Support Assist Feature Settings: " + ex.Message + " ");
            }
        }

        /// <summary>
        /// Writes a fixed out-of-plan default: SystemAge 5, every ECommodities and EModels name,
        /// and the en-US region.
        /// </summary>
        public void SaveOutofPlanConfiguration()
        {
            try
            {
                SupportAssistOutofPlanConfiguration SupportAssistOutOfplanConfig = null;
                SupportAssistOutOfplanConfig = new SupportAssistOutofPlanConfiguration()
                {
                    OutOfPlanConfiguration = new SupportAssistOutofPlanConfigurationOutOfPlanConfiguration()
                    {
                        SystemAge = 5,
                        CommodityInclude = Enum.GetNames(typeof(ECommodities)),
                        LOB = Enum.GetNames(typeof(EModels)),
                        RegionInclude = new string[1] { "en-US" }
                    }
                };

                if (SupportAssistOutOfplanConfig != null)
                {
                    DataAccess.SaveOutOfPlanDetailsDetails(SupportAssistOutOfplanConfig);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error Occurred while adding OutOfPlanDetails: " + ex.Message + " ");
            }
        }

        //To check the LOB, OS and LOCALE Details. 
        public bool CheckRegionModelVersionDetails(EFeatureCollectionType type)
        {
            // Starts as false, so an exception, a type with no case below, or any failed check all
            // return false.
            bool IsValidLOB = false;   
           try
            {
                //Get Locale
                string OSLocale = SupportAssistCommonUtility.GetOSLocale();
                //Get DeviceDetails name from device details
                string deviceModel = DataAccess.GetDeviceDetails().Model;
                // Null becomes an empty string so the ToLower calls below do not throw. An empty
                // model then matches only through All or an empty list entry.
                deviceModel = string.IsNullOrEmpty(deviceModel) ? "" : deviceModel;

                //Get Version from Appsettings
                string OSVersion = DataAccess.GetAppSettingValue(EAppSetting.ApplicationOSVersion);             
                               
                // Get EntitlementStatus from Warranty.
                string entitlementStatus = string.Empty;
                // Without warranty data, entitlementStatus stays empty, which makes
                // IsValidEntitlement false below.
                Warranty WarrantyDetails = DataAccess.GetWarranty();                

                if (WarrantyDetails != null)
                {
                    // The status enum's name becomes the text matched against the entitlement
                    // list.
                    entitlementStatus = WarrantyDetails.Status.ToString();
                }


                Logger.Info(string.Format("Locale: {0} deviceModel : {1} OSVersion :  {2} Entitlement: {3} ", OSLocale, deviceModel, OSVersion, entitlementStatus));

                //Regions
                List<string> Regions = DataAccess.GetSupportAssistFeatureSettings(type, EFeatureSettingsType.Region)?.ToList();

                //Models
                List<string> models = DataAccess.GetSupportAssistFeatureSettings(type, EFeatureSettingsType.Model)?.ToList();

                //Services
                List<string> entitlements = DataAccess.GetSupportAssistFeatureSettings(type, EFeatureSettingsType.Entitlements)?.ToList();

                // Each check is false when its list is null or empty. Region needs an exact match
                // with the OS locale, ignoring case. Model and entitlement only need the list
                // entry to appear inside the value: a device model "Model 7000" passes with an
                // entry "model 7". A list holding All passes any value.
                bool IsValidRegion = Regions != null && Regions.Count > 0 ? Regions.Contains("All", StringComparer.OrdinalIgnoreCase) || Regions.Any(region => OSLocale.Equals(region, StringComparison.OrdinalIgnoreCase)) : false;
                bool IsValidModel = models != null && models.Count > 0 ? models.Contains("All", StringComparer.OrdinalIgnoreCase) || models.Any(model => deviceModel.ToLower().Contains(model.ToLower())) : false;
                bool IsValidEntitlement = entitlementStatus != string.Empty && entitlements != null && entitlements.Count > 0 ? entitlements.Contains("All", StringComparer.OrdinalIgnoreCase) || entitlements.Any(warranty => entitlementStatus.ToLower().Contains(warranty.ToLower())) : false;

                // APOS needs only region and model. DSS and SDU also need entitlement.
                // DataMigration adds the OS version check, and the chat bot type adds the
                // application-language check. The single & evaluates every operand, while && skips
                // the extra check once the left side is already false.
                switch (type)
                {
                    case EFeatureCollectionType.CollectionsForAPOS:
                        IsValidLOB = IsValidRegion & IsValidModel;
                        break;
                    case EFeatureCollectionType.CollectionsForDSS:
                        IsValidLOB = IsValidRegion & IsValidModel & IsValidEntitlement;
                        break;                   
                    case EFeatureCollectionType.CollectionsForDataMigration:
                        IsValidLOB = IsValidRegion & IsValidModel & IsValidEntitlement && CheckOsVersionForDataMigration(OSVersion);
                        break;
                    case EFeatureCollectionType.CollectionsForSprinklr:
                        IsValidLOB = IsValidRegion & IsValidModel & IsValidEntitlement && IsAppLanguageEqualsRegionSetting(Regions);
                        break;
                    case EFeatureCollectionType.CollectionsForSDU:
                        IsValidLOB = IsValidRegion & IsValidModel & IsValidEntitlement;
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error while validation {0} Region, Version and Model : {1} ", type, ex.Message));
            }
            return IsValidLOB;
        }
        private bool CheckOsVersionForDataMigration(string osVersion)
        {
            // The skip setting must read true, in any casing, to bypass the version check; any
            // other value leads to parsing the version string.
            bool IsEligible = false;
            try
            {
                var val = DataAccess.GetAppSettingValue(EAppSetting.IsSkipOSVersionCheckForDataMigration);

                if (!string.IsNullOrEmpty(val) && val.ToLower().Equals("true"))
                {
                    IsEligible = true;
                }
                else
                {
                    // Stays as three zeros when osVersion is null or empty, which fails the
                    // comparison below because 0 is neither 10 nor greater.
                    int[] version = new int[3];
                    if (!string.IsNullOrEmpty(osVersion))
                    {
                        // Every dot-separated part must be an integer. A non-numeric part makes
                        // int.Parse throw, which is caught and returns false, and a string with
                        // fewer than three parts fails the length check.
                        version = osVersion.Split('.').Select(int.Parse).ToArray();
                    }

                    if (version.Count() >= 3)
                    {
                        // Eligible for version 10.0.10240 or later: 10.0.19045, 10.1.0 and
                        // 11.0.22000 pass, while 10.0.9999 and 6.3.9600 fail. Any parts after the
                        // third are ignored.
                        IsEligible = version[0] > 10 || (version[0] == 10 && version[1] > 0) || (version[0] == 10 && version[1] == 0 && version[2] >= 10240);
                    }
                }

                Logger.Info(string.Format("Is Locale , Model  and OS Version Supported for Data Migration: {0}", IsEligible.ToString()));
            }
            catch (Exception ex)
            {
                Logger.Error("Error while validation CDM Region and Model: " + ex.Message + " ");
            }

            return IsEligible;
        }
        /// <summary>
        /// Takes the caller's region list but compares it with the stored application language
        /// instead of the OS locale. An exact match ignoring case is needed unless the list
        /// contains All.
        /// </summary>
        private bool IsAppLanguageEqualsRegionSetting(List<string> regionDetails)
        {
            try
            {
               
                var applicationLanguage = DataAccess.GetAppSettingValue(EAppSetting.ApplicationLanguage);
                return regionDetails != null && regionDetails.Count > 0 ? regionDetails.Contains("All", StringComparer.OrdinalIgnoreCase) || regionDetails.Any(region => applicationLanguage.Equals(region, StringComparison.OrdinalIgnoreCase)) : false;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error while validation App Language with OS Locale for Sprinklr.", ex);
                return false;
            }
        }

        /// <summary>
        /// The end-of-life timestamp is computed only while the setting is empty; once it holds a
        /// value, this method does nothing.
        /// </summary>
        public void SaveSystemEOL()
        {            
            //Get System EOL from Appsettings.
            if (String.IsNullOrEmpty(DataAccess.GetAppSettingValue(EAppSetting.SystemEOLTimestamp)))
            {
                // Despite its name, this value is used as the year count when no list entry
                // matches.
                int month = 4;
                int years;
                try
                {
                    var deviceDetails = DataAccess.GetDeviceDetails();
                    var warranty = DataAccess.GetWarrantyList();

                    var deviceModel = deviceDetails?.Model;
                    var OSLocale = SupportAssistCommonUtility.GetOSLocale();
                    // Takes the term of the first list entry whose Brand appears in the device
                    // model and whose OSLocale equals the OS locale, both ignoring case.
                    // FirstOrDefault gives 0 when nothing matches, and the next line replaces 0 or
                    // any non-positive term with 4.
                    years = ApplicationConstant.EModelEoslList.Where(m => !string.IsNullOrEmpty(deviceModel) && deviceModel.ToLower().Contains(m.Brand.ToLower()) && !string.IsNullOrEmpty(OSLocale) && OSLocale.ToLower() == m.OSLocale.ToLower()).Select(y => y.TermYears).FirstOrDefault();

                    years = years > 0 ? years : month;

                    // When warranty records exist, the earliest StartDate is the anchor. Each
                    // StartDate goes through Convert.ToDateTime, so an unparsable value throws and
                    // nothing is saved.
                    if (warranty != null && warranty.Any())
                    {
                        var WarrantyStartDate = warranty.OrderBy(e => Convert.ToDateTime(e.StartDate)).Select(s => Convert.ToDateTime(s.StartDate)).FirstOrDefault();
                        // .Date drops the time of day before the years are added. A start date
                        // plus a 4-year term gives midnight on the same calendar day four years
                        // later, stored as a Unix timestamp string.
                        var EOL = WarrantyStartDate.Date.AddYears(years).ToUnixTimeStamp().ToString();

                        DataAccess.SaveAppSettingValue(EAppSetting.SystemEOLTimestamp, EOL);
                    }
                    else
                    {
                        // Without warranty records, the asset ship date is the anchor, and
                        // GetAssetDetails may trigger asset processing to fill it in. A ship date
                        // equal to DateTime.MinValue counts as unknown, so nothing is saved and
                        // the setting stays empty.
                        AssetDetails assetDetails = GetAssetDetails();
                        if(assetDetails != null && assetDetails.ShippedDate.Date != DateTime.MinValue.Date)
                        {
                            var EOL = assetDetails.ShippedDate.Date.AddYears(years).ToUnixTimeStamp().ToString();
                            DataAccess.SaveAppSettingValue(EAppSetting.SystemEOLTimestamp, EOL);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception thrown while verifying the End of life of System using warranty Start Date.. " + ex.Message + " ");
                }
            }
        }

        /// <summary>
        /// Returns the days from today to the stored end-of-life date, which is negative once that
        /// date has passed. It returns int.MaxValue when no date can be determined and 0 when
        /// reading or converting throws.
        /// </summary>
        public int GetSystemEndOfLifeRemainingDays()
        {
            try
            {
                string eoldate = DataAccess.GetAppSettingValue(EAppSetting.SystemEOLTimestamp);
                if (string.IsNullOrEmpty(eoldate))
                {
                    // Computes the timestamp once and then rereads it, because SaveSystemEOL
                    // returns nothing and keeps its result only in the app setting.
                    SaveSystemEOL();
                    eoldate = DataAccess.GetAppSettingValue(EAppSetting.SystemEOLTimestamp);
                }

                // Without a known end of life (no warranty start, no ship date), the system is not at
                // its end: no day count is made against today.
                if (string.IsNullOrEmpty(eoldate))
                {
                    return int.MaxValue;
                }

                DateTime EOL = Convert.ToInt64(eoldate).ConvertToSystemDateTimeFromUnixTimeStamp().Date;
                // Both dates are cut to midnight, so the difference is in whole days: an end of
                // life ten days ahead gives 10, and one that was yesterday gives -1.
                int eolRemdays = Convert.ToInt32((EOL - DateTime.Now.Date).TotalDays);

                Logger.Debug($"End Of Life Remaining Days.. {eolRemdays} ");

                return eolRemdays;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception thrown while Getting System End Of Life Remaining Days.. " + ex.Message + " ");
                // Returns 0 on error, which is the same value as an end of life falling today.
                return 0;
            }
        }
        
        /// <summary>
        /// Compares the expiry of the given warranty, or the stored one when none is passed, with
        /// the latest expiry among all warranty records. Records whose service level code matches
        /// an exclusive entitlement are left out of that comparison.
        /// </summary>
        public DateTime GetLongestWarrantyExpiryDate(Warranty warrantyDetails = null)
        {
          
            try
            {     
                warrantyDetails = warrantyDetails == null ? DataAccess.GetWarranty() : warrantyDetails;
                List<Warranty> listOfAllWarrantyDetails = DataAccess.GetWarrantyList();
                List<ExclusiveEntitlementDetail> lstExclusiveEntitlements = DataAccess.GetAllExclusiveEntitlements();

                // Codes are lowercased here and compared with lowercased warranty codes, so the
                // removal ignores case. A null ServiceLevelCode on either side throws, and the
                // method then returns DateTime.MinValue.
                List<string> exclusiveEntilementsServiceLevelCodes = lstExclusiveEntitlements != null && lstExclusiveEntitlements.Any() ? lstExclusiveEntitlements.Select(s => s.ServiceLevelCode.ToLower()).ToList() : null;
                if(exclusiveEntilementsServiceLevelCodes != null && exclusiveEntilementsServiceLevelCodes.Any() && listOfAllWarrantyDetails != null && listOfAllWarrantyDetails.Any())
                {
                    foreach (string exclusiveServiceLevelCode in exclusiveEntilementsServiceLevelCodes)
                    {
                        // Removes every record with that code, so a list holding only exclusive
                        // entitlements ends up empty and the primary warranty's expiry is used.
                        listOfAllWarrantyDetails.RemoveAll(s => s.ServiceLevelCode.ToLower() == exclusiveServiceLevelCode.ToString());
                    }
                }

                // With a null or empty filtered list, this falls back to
                // warrantyDetails.ExpiryDate. That throws when warrantyDetails is also null, so
                // the case returns DateTime.MinValue from the catch.
                DateTime LatestExpiryDateFromActiveWarrantyDetails = listOfAllWarrantyDetails != null && listOfAllWarrantyDetails.Any()
                    ? listOfAllWarrantyDetails.OrderByDescending(x => x.ExpiryDate).Select(x => x.ExpiryDate).FirstOrDefault() : warrantyDetails.ExpiryDate;

                // The later expiry wins only when the primary warranty's status is not
                // ServiceLevelUpgraded and the later date is past the primary's date. A primary
                // expiring a year before another record returns that record's expiry, unless the
                // primary is ServiceLevelUpgraded.
                return warrantyDetails == null ? DateTime.MinValue : warrantyDetails.Status != EWarrantyStatus.ServiceLevelUpgraded && LatestExpiryDateFromActiveWarrantyDetails.Date > warrantyDetails.ExpiryDate.Date ? LatestExpiryDateFromActiveWarrantyDetails : warrantyDetails.ExpiryDate;
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception thrown while checking longest warranty expiry date.. " + ex.Message + " ");
                return DateTime.MinValue;
            }
            
        }


        /// <summary>
        /// GetAssetDetails to get the asset details from the database.
        /// </summary>
        /// <returns>returns asset details object read from the database</returns>
        public AssetDetails GetAssetDetails()
        {           
            try
            {                
                AssetDetails assetDetails = DataAccess.GetAssetDetails();
                // When no asset record is stored, the processor fills in device asset details and
                // the record is read once more. If it is still missing, null is returned.
                if (assetDetails == null)
                {
                    // Resolved from NotificationUnityResolver's static container rather than
                    // injected, so that container must be set up before this runs. A failed
                    // resolve throws and is caught, which returns null.
                    var supportAssistProcessor = NotificationUnityResolver.UnityContainer.Resolve<ISupportAssistProcessor>();
                    if (supportAssistProcessor != null)
                    {
                        supportAssistProcessor.ProcessDeviceAssetDetails();
                        assetDetails = DataAccess.GetAssetDetails();
                    }
                }               

                return assetDetails;
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception thrown while processing or getting the Asset Details.. " + ex.Message + " ");
                return null;
            }
        }

    }

}
