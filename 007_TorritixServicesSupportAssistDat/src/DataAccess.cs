/*
 * Decides whether a support feature is enabled on this machine, and reads and writes the settings,
 * preferences and constants tables those decisions rely on. Database access goes through
 * UnitOfWork as BeginTransaction, a lookup or change, then Complete, with Rollback in the catch,
 * and most methods report failure as an empty string, null or false instead of throwing.
 * IsSAFeatureAvailable loads the feature's mapping row and gets the cached OS language, country
 * code, architecture and version; SaveSystemInfo refreshes these from WMI when any is empty. It
 * then ANDs the per-criterion checks. Each check splits a comma-separated column of the mapping
 * row, where the literal "All" means every value for an inclusion list and every value excluded
 * for an exclusion list. Settings flagged as encrypted are stored encrypted and decrypted on read
 * through helpers in the rest of this partial class.
 */
using System;
using System.Linq;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using Unity;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{
    /// <summary>
    ///  implements SA DataAccessLayer functions.
    /// </summary>
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// Key passed to EncryptionDecryption when a feature mapping's warranty column is stored
        /// encrypted.
        /// </summary>
        private readonly IKeyProvider _supportAssistKeyProvider;
        /// <summary>
        /// Wildcard entry recognised in the comma-separated mapping columns; it is matched exactly,
        /// so "all" or " All" is not treated as the wildcard.
        /// </summary>
        public const string All = "All";
        private bool isCommercial;
        private string passed = PcdrScanResults.Passed.ToString().ToLower();

        /// <summary>
        /// UnityContainer class member to store the instance
        /// </summary>
        [Dependency]
        public IUnitOfWork UnitOfWork { get; set; }

        /// <summary>
        /// Accepts the EncryptionDecryption instance as a dependency
        /// </summary>
        [Dependency]
        public IEncryptionDecryption EncryptionDecryption { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAccess"/> class.
        /// </summary>
        /// <param name="supportAssistKeyProvider">Argument specifies the <see cref="IKeyProvider"/> instance for SupportAssist</param>
        public DataAccess(IKeyProvider supportAssistKeyProvider)
        {
            // Unity fills UnitOfWork and EncryptionDecryption by property injection after
            // construction, so the constructor stores only the key provider and cannot use them.
            _supportAssistKeyProvider = supportAssistKeyProvider;
        }

        /// <summary>
        /// Implementaion of checking the availability of the featue by Warranty
        /// </summary>
        public bool IsFeatureAvailableForWarranty(FeatureMappingEntity featureMappingEntity)
        {
            // Unlike the other criterion checks, a failure here, such as a null column or an error
            // getting warranty details, makes the feature unavailable rather than available.
            try
            {
                // Read before the mapping is parsed, so a failure to get warranty details ends the
                // check through the catch.
                var warrantyDetails = GetWarranty();

                // Fetch the warranty type for given feature from DB.
                string warrantyType = featureMappingEntity.WarrantyType;
                // Only this column is decrypted here; the row's other columns are split as stored.
                if (featureMappingEntity.IsEncrypted)
                {
                    warrantyType = EncryptionDecryption.DecryptString(featureMappingEntity.WarrantyType, _supportAssistKeyProvider);
                }

                // Comma separated values of Warranty Types specified in XMLs
                var warrantyTypes = warrantyType.Split(',');

                // If the feature is avaialbe for all Warranty, we have to add "All" in the XML
                //else we have to specify the Warranty types in Coma separated format
                //Requested feature is available
                if (warrantyTypes.Contains(All) || warrantyTypes.Contains(warrantyDetails.Status.ToString()))
                {
                    // Entries are compared to the warranty status name exactly, with no trimming
                    // or case folding; e.g. a column "A,B" accepts statuses named A or B, but "A,
                    // B" accepts only A because the second entry is " B".
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error occurred while chcking availability of feature based on warranty " + e.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Implementaion of checking the availability of the featue by Project Type
        /// </summary>
        public bool IsFeatureAvailableForProject(FeatureMappingEntity featureMappingEntity)
        {
            try
            {
                // This local shadows the field of the same name; the setting holds boolean text,
                // and a missing or empty value leaves the machine counted as Consumer.
                var isCommercial = GetAppSettingValue(EAppSetting.IsPartnerUseOnly);
                string projectType = EProjectType.Consumer.ToString();
                if (!string.IsNullOrEmpty(isCommercial))
                {
                    // Convert.ToBoolean throws on text other than true or false
                    // (case-insensitive), which sends control to the catch and makes the feature
                    // available.
                    if (Convert.ToBoolean(isCommercial))
                        projectType = EProjectType.Commercial.ToString();
                }

                // Comma separated values of Project Types specified in XMLs
                var projectTypes = featureMappingEntity.ProjectType.Split(',');

                // If the feature is avaialbe for all Warranty, we have to add "All" in the XML
                //else we have to specify the Warranty types in Coma separated format
                //Requested feature is available
                if (projectTypes.Contains(All) || projectTypes.Contains(projectType))
                {
                    // e.g. a ProjectType of "Commercial" passes when IsPartnerUseOnly is "true"
                    // and fails when the setting is empty, because the machine then counts as
                    // Consumer.
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                Logger.Error("Error occurred while chcking availability of feature based on project type " + e.StackTrace);
            }

            // Any exception, such as a null ProjectType column, is treated as no restriction.
            return true;
        }

        /// <summary>
        /// Implementaion of checking the availability of the featue by Language
        /// </summary>
        public bool IsFeatureAvailableForLanguage(FeatureMappingEntity featureMappingEntity, string language)
        {
            try
            {
                // Exclusion list; language is the text GetSystemInfo cached from WMI's OSLanguage,
                // and it is compared exactly to each entry.
                var excludedLanguages = featureMappingEntity.ExcludeLanguage.Split(',');

                // If the feature is avaialbe for all Warranty, we have to add "All" in the XML
                //else we have to specify the Warranty types in Coma separated format
                if (!excludedLanguages.Contains(All) && !(excludedLanguages.Contains(language)))
                {
                    // Available only when neither "All" nor the exact language string appears;
                    // e.g. an ExcludeLanguage of "X,Y" blocks language "Y" but not "Z".
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                Logger.Error("Error occurred while chcking availability of feature based on 10S OS" + e.StackTrace);
            }

            // A missing column or other failure leaves the feature enabled, as in the project,
            // architecture, OS and country checks.
            return true;
        }

        /// <summary>
        /// Implementaion of checking the availability of the featue by Architecture
        /// </summary>
        public bool IsFeatureAvailableForArchitecture(FeatureMappingEntity featureMappingEntity, string osArchitecture)
        {
            try
            {
                // Inclusion list compared exactly against the OSArchitecture text that
                // SaveSystemInfo cached from WMI.
                var architectures = featureMappingEntity.Architecture.Split(',');

                // If the feature is avaialbe for all Warranty, we have to add "All" in the XML
                //else we have to specify the Warranty types in Coma separated format
                //Requested feature is available
                if (architectures.Contains(All) || architectures.Contains(osArchitecture))
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                Logger.Error("Error occurred while chcking availability of feature based on 10S OS" + e.StackTrace);
            }

            return true;
        }

        /// <summary>
        /// method for getting system OS Detail
        /// </summary>
        public EOS GetSystemOSDetail(string osVersion)
        {
            // Order of decisions: a major version of "6" gives Win7 whatever else is set;
            // otherwise a true IsWin10S setting gives Win10S; otherwise the third dotted part is
            // ranged against the WIN10RS1 and WIN10RS3 thresholds.
            try
            {
                // Expects at least three dot-separated parts, such as "10.0.N"; with fewer parts
                // the index throws and the catch returns Win10RS3Plus.
                string[] OSDetails = osVersion.Split('.');

                // For OS 6, active mode is always Win7
                if (OSDetails[0] == "6")
                {
                    return EOS.Win7;
                }
                // Checked before the build tests, so a machine flagged as 10 S never reaches them.
                var isWin10S = GetAppSettingValue(EAppSetting.IsWin10S);
                if (!string.IsNullOrEmpty(isWin10S))
                {
                    if (Convert.ToBoolean(isWin10S))
                    {
                        return EOS.Win10S;
                    }

                }
                // Convert.ToInt16 caps the third part at 32767; a larger or non-numeric value
                // throws, and the catch yields Win10RS3Plus.
                if (Convert.ToInt16(OSDetails[2]) >= Convert.ToInt16(SystemUtility.OSVersion.WIN10RS3))
                {
                    return EOS.Win10RS3Plus;
                }
                else if (Convert.ToInt16(OSDetails[2]) < Convert.ToInt16(SystemUtility.OSVersion.WIN10RS1))
                {
                    // Builds below the RS1 threshold count as legacy.
                    return EOS.WinLegacy;
                }
                else if (Convert.ToInt16(OSDetails[2]) < Convert.ToInt16(SystemUtility.OSVersion.WIN10RS3))
                {
                    // The remaining builds, at or above RS1 and below RS3, land here.
                    return EOS.WinRS1RS2;
                }
            }
            catch (Exception e)
            {

                Logger.Error("Error occurred while OS Details" + e.StackTrace);
            }
            // Reached after an exception, or when no branch above matched; Win10RS3Plus is the
            // fallback.
            return EOS.Win10RS3Plus;
        }

        /// <summary>
        ///  Implementaion of checking the availability of the featue by OS
        /// </summary>
        public bool IsFeatureAvailableForOs(FeatureMappingEntity featureMappingEntity, string osVersion)
        {
            try
            {
                // Exclusion list matched against the EOS name; e.g. an ExcludeOS of
                // "Win7,WinLegacy" hides the feature for a version "6.1.x", because that maps to
                // Win7.
                var excludedOs = featureMappingEntity.ExcludeOS.Split(',');
                // GetSystemOSDetail catches its own errors, and it reads the IsWin10S setting,
                // which opens a separate UnitOfWork transaction.
                EOS currentOs = GetSystemOSDetail(osVersion);

                // If the feature is avaialbe for all Warranty, we have to add "All" in the XML
                //else we have to specify the Warranty types in Coma separated format
                //Requested feature is available
                if (!excludedOs.Contains(All) && !(excludedOs.Contains(currentOs.ToString())))
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                Logger.Error("Error occurred while chcking availability of feature based on 10S OS" + e.StackTrace);
            }

            return true;
        }

        /// <summary>
        /// Implementaion of checking the availability of the featue by Country Code
        /// </summary>
        public bool IsFeatureAvailableForCountryCode(FeatureMappingEntity featureMappingEntity, string countryCode)
        {
            try
            {
                // The country code is compared exactly against the CountryCode text cached from
                // WMI; an "All" entry hides the feature in every country.
                var excludedCountryCodes = featureMappingEntity.ExcludeCountry.Split(',');

                // If the feature is avaialbe for all Warranty, we have to add "All" in the XML
                //else we have to specify the Warranty types in Coma separated format
                //Requested feature is available
                if (!excludedCountryCodes.Contains(All) && !(excludedCountryCodes.Contains(countryCode)))
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                Logger.Error("Error occurred while chcking availability of feature based on Country Code" + e.StackTrace);
            }

            return true;
        }

        /// <summary>
        /// This method saves system information in DB, which are retrieved from WMI.
        /// </summary>
        public void SaveSystemInfo()
        {
            // These start empty, so if WMI returns no rows, empty strings are saved, and
            // GetSystemInfo queries WMI again on its next call.
            string osLanguage = string.Empty;
            string osCountryCode = string.Empty;
            string osArchitecture = string.Empty;
            string osVersion = string.Empty;

            try
            {
                // Query system for Operating System information
                System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");

                // If several instances come back, the values from the last one are kept.
                foreach (System.Management.ManagementObject queryObj in searcher.Get())
                {
                    osLanguage = Convert.ToString(queryObj["OSLanguage"]);
                    osCountryCode = Convert.ToString(queryObj["CountryCode"]);
                    osArchitecture = Convert.ToString(queryObj["OSArchitecture"]);
                    osVersion = Convert.ToString(queryObj["Version"]);
                }
            
             // Saved unencrypted, one transaction per setting; a failed save only returns false,
             // which is not checked here, so the cache can end up partly filled.
             SaveAppSettingValue(EAppSetting.OSLanguage, osLanguage, false);
                SaveAppSettingValue(EAppSetting.OSCountryCode, osCountryCode, false);
                SaveAppSettingValue(EAppSetting.OSArchitecture, osArchitecture, false);
                SaveAppSettingValue(EAppSetting.OSVersion, osVersion, false);
            }
            catch (Exception e)
            {
                // Also catches WMI query failures; nothing is saved in that case.
                Logger.Error("Error occurred while getting OS language" + e.StackTrace);
            }
        }

        /// <summary>
        /// Finds the mapping row whose Feature name equals the enum name, ignoring case through
        /// ToLower. Returns the first match, or null when none matches or the query fails.
        /// </summary>
        public FeatureMappingEntity GetFeatureDetials(ESupportAssistFeatures feature)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                // A row with a null Feature throws here, which rolls back and returns null.
                var feturemappingEntity = UnitOfWork.FeatureMappingEntity.GetAll().FirstOrDefault(x => x.Feature.ToLower().Equals(feature.ToString().ToLower()));
                UnitOfWork.Complete();
                return feturemappingEntity;
            }
            catch (Exception e)
            {
                UnitOfWork.Rollback();
                Logger.Error("Error occurred while getting feature details: " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Reads the four cached OS values from app settings; when any is empty it queries WMI once
        /// through SaveSystemInfo and rereads all four. The values can still be empty afterwards if
        /// WMI failed.
        /// </summary>
        public void GetSystemInfo(out string language, out string countryCode, out string architecture, out string osVersion)
        {
            language = GetAppSettingValue(EAppSetting.OSLanguage);
            countryCode = GetAppSettingValue(EAppSetting.OSCountryCode);
            architecture = GetAppSettingValue(EAppSetting.OSArchitecture);
            osVersion = GetAppSettingValue(EAppSetting.OSVersion);

            if (string.IsNullOrEmpty(language) || string.IsNullOrEmpty(countryCode) || string.IsNullOrEmpty(architecture) || string.IsNullOrEmpty(osVersion))
            {
                SaveSystemInfo();
                language = GetAppSettingValue(EAppSetting.OSLanguage);
                countryCode = GetAppSettingValue(EAppSetting.OSCountryCode);
                architecture = GetAppSettingValue(EAppSetting.OSArchitecture);
                osVersion = GetAppSettingValue(EAppSetting.OSVersion);
            }
        }

        /// <summary>
        /// helper method for saving constants
        /// </summary>
        private void SaveConstants(System.Collections.Generic.List<ConstantsMappingsConstantsProjectTypeKeyValue> keyValuePairs)
        {
            // Replaces the constants table inside one transaction: every existing row is removed,
            // then one row is added per pair. There is no catch here; a failure propagates to
            // SaveConstantsMapping, which rolls back.
            UnitOfWork.BeginTransaction();
            var constantEntity = UnitOfWork.ConstantsEntity.GetAll();
            if (constantEntity != null && constantEntity.Any())
            {
                foreach (var constant in constantEntity)
                {
                    UnitOfWork.ConstantsEntity.Remove(constant);
                }
            }
            foreach (var columns in keyValuePairs)
            {
                UnitOfWork.ConstantsEntity.Add(new Constants() { Key = columns.Key, Value = columns.Value });
            }
            // This single Complete commits the removals and the additions together.
            UnitOfWork.Complete();
        }

        /// <summary>
        /// Chooses the project section named "Win10S" when the IsWin10S setting is true, and
        /// otherwise the one named after projectType, then replaces the constants with that
        /// section's pairs. Returns false after a rollback if no section matches (FirstOrDefault
        /// gives null and the KeyValue access throws) or if the setting is not a valid boolean.
        /// </summary>
        public bool SaveConstantsMapping(ConstantsMappings constantsMappings, EProjectType projectType)
        {
            try
            {
                // Read through GetAppSettingValue, whose transaction completes before
                // SaveConstants begins its own.
                var isWin10S = GetAppSettingValue(EAppSetting.IsWin10S);
                if (!string.IsNullOrEmpty(isWin10S))
                {
                    if (Convert.ToBoolean(isWin10S))
                    {
                        var keyValuePairs = constantsMappings.Constants.Projects.Where(x => x.ProjectName.Equals(EOS.Win10S.ToString())).ToList().FirstOrDefault().KeyValue.ToList();
                        SaveConstants(keyValuePairs);
                    }
                    else
                    {
                        var keyValuePairs = constantsMappings.Constants.Projects.Where(x => x.ProjectName.Equals(projectType.ToString())).FirstOrDefault().KeyValue.ToList();
                        SaveConstants(keyValuePairs);
                    }
                }
                else
                {
                    // A missing or empty IsWin10S setting falls back to the caller's project type,
                    // the same as a false one.
                    var keyValuePairs = constantsMappings.Constants.Projects.Where(x => x.ProjectName.Equals(projectType.ToString())).FirstOrDefault().KeyValue.ToList();
                    SaveConstants(keyValuePairs);
                }

                return true;
            }
            catch (Exception e)
            {
                UnitOfWork.Rollback();
                Logger.Error("Erorr occurred while saving Constants in DB" + e.Message);
            }
            return false;
        }

        /// <summary>
        /// False when the setting is missing, empty or not a boolean; a parse error is logged, not
        /// thrown.
        /// </summary>
        public bool IsWin10S
        {
            get
            {
                var isWin10S = false;
                try
                {
                    var win10s = GetAppSettingValue(EAppSetting.IsWin10S);
                    if (!string.IsNullOrEmpty(win10s))
                    {
                        isWin10S = Convert.ToBoolean(win10s);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(string.Format("Error occured while getting os information. {0}", e.Message));
                }

                return isWin10S;
            }
        }

        /// <summary>
        /// Returns true only when a mapping row exists and every criterion passes. The &amp;&amp;
        /// chain short-circuits in the order warranty, project, OS, architecture, country,
        /// platform, language, so once a check fails, the later ones, including the platform
        /// check's device lookup, never run.
        /// </summary>
        public bool IsSAFeatureAvailable(ESupportAssistFeatures feature)
        {
            bool isFeatureAvailable = false;
            try
            {
                // Null means the feature has no mapping row; this case returns early, so the "not
                // part of this product" message is logged once.
                FeatureMappingEntity featureMappingDetails = GetFeatureDetials(feature);
                if (featureMappingDetails == null)
                {
                    Logger.Info(string.Format("Requested feature: {0} is not part of this product", feature.ToString()));
                    return isFeatureAvailable;
                }

                string osLanguage = string.Empty;
                string osCountryCode = string.Empty;
                string osArchitecture = string.Empty;
                string osVersion = string.Empty;

                // On first use this may run a WMI query and four settings writes before any
                // criterion is evaluated.
                GetSystemInfo(out osLanguage, out osCountryCode, out osArchitecture, out osVersion);

                // Warranty and platform fail closed on error, while project, OS, architecture,
                // country and language fail open, so a malformed column blocks the feature only in
                // the first two.
                isFeatureAvailable = (IsFeatureAvailableForWarranty(featureMappingDetails) && IsFeatureAvailableForProject(featureMappingDetails)
                        && IsFeatureAvailableForOs(featureMappingDetails, osVersion) && IsFeatureAvailableForArchitecture(featureMappingDetails, osArchitecture)
                        && IsFeatureAvailableForCountryCode(featureMappingDetails, osCountryCode) && IsFeatureAvailableForPlatform(featureMappingDetails) && IsFeatureAvailableForLanguage(featureMappingDetails, osLanguage));
            }
            catch (Exception e)
            {
                // Errors are logged at Info level and leave the result false.
                Logger.Info("Error occurred while checking availability of feature" + e.StackTrace);
            }

            // This also runs after a caught exception.
            if (isFeatureAvailable == false)
            {
                Logger.Info(string.Format("Requested feature: {0} is not part of this product", feature.ToString()));
            }
            return isFeatureAvailable;
        }

        /// <summary>
        /// Implementaion of checking the availability of the featue by Platform
        /// </summary>
        private bool IsFeatureAvailableForPlatform(FeatureMappingEntity featureMappingEntity)
        {
            // This is the only criterion that matches partially and ignores case: an entry matches
            // when the lowercased device model contains it.
            try
            {
                var platform = featureMappingEntity.Platform.Split(',');

                // If the feature is avaialbe for all system, we have to add "All" in the XML
                //else System Family, which is case insensitive, has to be added.
                if (platform.Contains(All))
                {
                    // The wildcard is checked before lowercasing, so "all" is not a wildcard; it
                    // is treated as an ordinary entry and matched against the model.
                    return true;
                }

                // Lowercased so that case is ignored on both sides; entries are not trimmed.
                var platforms = platform.Select(s => s.ToLower()).ToArray();

                // When the device details are null, the feature is unavailable.
                var deviceDetails = GetDeviceDetails();

                if (deviceDetails != null)
                {
                    // Substring test; e.g. an entry "abc" matches a model "ABC 15". An empty entry
                    // from a trailing or doubled comma matches every model, since every string
                    // contains "". A null Model throws, and the catch returns false.
                    if (platforms.Any(deviceDetails.Model.ToLower().Contains))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error occurred while chcking availability of feature based on platform " + e.StackTrace);
            }

            // Reached when no entry matched, when the details were null, or after an error.
            return false;
        }

        #region Constants

        /// <summary>
        /// Exact, case-sensitive key match against the table SaveConstants fills; the first row
        /// wins if a key repeats. Returns an empty string when the key is missing or the read
        /// fails.
        /// </summary>
        public string GetConstantValue(string key)
        {
            string result = string.Empty;
            try
            {
                Logger.Info("Getting the constant mapping for the key:" + key);
                UnitOfWork.BeginTransaction();
                var constantEntity = UnitOfWork.ConstantsEntity.GetAll().Where(x => x.Key.Equals(key)).FirstOrDefault();
                UnitOfWork.Complete();
                if (constantEntity != null)
                {
                    result = constantEntity.Value;
                }
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occurred at the time of getting constant mapped value:" + exception.Message);
                result = string.Empty;
                UnitOfWork.Rollback();
            }
            
            return result;
        }

        #endregion Constants

        #region AppSettings
        
        /// <summary>
        /// Represents method for getting AppSettings value from the DB
        /// </summary>
        public string GetAppSettingValue(EAppSetting appSetting)
        {
            // Looks up the row by enum name and decrypts it when it is flagged encrypted. Returns
            // an empty string when the row is missing or any step fails, so callers cannot tell a
            // missing setting from an empty one.
            try
            {
                UnitOfWork.BeginTransaction();
                var appSettingsKey = UnitOfWork.AppSettings.GetAll().FirstOrDefault(x => x.Key == appSetting.ToString());
                UnitOfWork.Complete();

                string result = string.Empty;

                if (appSettingsKey != null)
                {
                    result = appSettingsKey.IsEncrypted ? DecryptSaString(appSettingsKey.Value) : appSettingsKey.Value;
                }

                // Encrypted values are masked in the debug log; plain ones are logged as read.
                Logger.Debug("AppSetting key " + appSetting.ToString() + " Value " + (appSettingsKey != null && appSettingsKey.IsEncrypted ? "******" : result));
                return result;
            }
            catch (Exception exception)
            {
                Logger.Error("GetAppSettingValues : " + exception.Message);
                UnitOfWork.Rollback();
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the whole row rather than its value. For an encrypted row, Value is overwritten
        /// in memory with the decrypted text while IsEncrypted stays true. Returns null when the
        /// key is missing or the read fails.
        /// </summary>
        public AppSettings GetAppSetting(EAppSetting eAppSetting)
        {
            try
            {
                UnitOfWork.BeginTransaction();
                var appSetting = UnitOfWork.AppSettings.GetAll().FirstOrDefault(x => x.Key == eAppSetting.ToString());
                UnitOfWork.Complete();

                if (appSetting != null && appSetting.IsEncrypted)
                    appSetting.Value = DecryptSaString(appSetting.Value);

                return appSetting;
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Error while getting AppSetting for {0} : ", eAppSetting), exception);
                UnitOfWork.Rollback();
            }

            return null;
        }

        /// <summary>
        /// Same lookup, decryption and empty-on-failure rules as GetAppSettingValue, applied to the
        /// extension table keyed by the EAppExtensionSetting name.
        /// </summary>
        public string GetAppSettingExtensionValue(EAppExtensionSetting appExtensionSetting)
        {

            try
            {
                UnitOfWork.BeginTransaction();
                var appSettingsExtensionKey = UnitOfWork.AppSettingsExtension.GetAll().FirstOrDefault(x => x.Key == appExtensionSetting.ToString());
                UnitOfWork.Complete();

                string result = string.Empty;

                if (appSettingsExtensionKey != null)
                {
                    result = appSettingsExtensionKey.IsEncrypted ? DecryptSaString(appSettingsExtensionKey.Value) : appSettingsExtensionKey.Value;
                    // Logs the row's Value as stored, which for an encrypted row is the stored
                    // encrypted text, not the decrypted result.
                    Logger.Debug("AppExtensionSetting key " + appExtensionSetting.ToString() + " appSettingExtensionKey.Value " + appSettingsExtensionKey.Value);
                }

                Logger.Debug("AppExtensionSetting key " + appExtensionSetting.ToString() + " Value " + (appSettingsExtensionKey != null && appSettingsExtensionKey.IsEncrypted ? "******" : result));
                return result;
            }
            catch (Exception exception)
            {
                Logger.Error("GetAppSettingExtensionValue : " + exception.Message);
                UnitOfWork.Rollback();
            }

            return string.Empty;  
            
        }
        /// <summary>
        /// Represents method for saving value to appSettings table in the DB
        /// </summary>
        public bool SaveAppSettingValue(EAppSetting appSetting, string value, bool needsEncryption)
        {
            // Upsert: updates the first row with the key, or adds one, encrypting first when
            // needsEncryption is set and recording whether it did. The flag is rewritten on every
            // save, so saving a formerly encrypted setting with needsEncryption false stores plain
            // text from then on. Returns false after a rollback on any failure.
            try
            {
                UnitOfWork.BeginTransaction();

                var appSettingsKey = UnitOfWork.AppSettings.GetAll().FirstOrDefault(x => x.Key.Equals(appSetting.ToString()));

                if (appSettingsKey != null)
                {
                    appSettingsKey.Value = needsEncryption ? EncryptSaString(value) : value;
                    appSettingsKey.IsEncrypted = needsEncryption;
                    appSettingsKey.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp(); // Setting the modified time as well in the epoch time format
                    Logger.Debug("Updating AppSetting value of " + appSetting.ToString() + " value as" + (needsEncryption ? "******" : value));
                }
                else
                {
                    UnitOfWork.AppSettings.Add(new AppSettings() { Key = appSetting.ToString(), Value = needsEncryption ? EncryptSaString(value) : value, IsEncrypted = needsEncryption, ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp() });
                    Logger.Debug("Inserting AppSetting value of " + appSetting.ToString() + " value as" + (needsEncryption ? "******" : value));
                }

                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error("Exception encountered while saving the AppSettings value : " + exception.Message);
                UnitOfWork.Rollback();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Represents method for saving value to AppSettingsExtension(Newer)
        /// </summary>
        public bool SaveAppSettingExtensionValue(EAppExtensionSetting appExtensionSetting, string value, bool needsEncryption)
        {
            // Same upsert rules as SaveAppSettingValue, for the extension table; here only inserts
            // are logged, and updates are silent.
            try
            {
                UnitOfWork.BeginTransaction();

                var appSettingsExtensionKey = UnitOfWork.AppSettingsExtension.GetAll().FirstOrDefault(x => x.Key.Equals(appExtensionSetting.ToString()));

                if (appSettingsExtensionKey != null)
                {
                    appSettingsExtensionKey.Value = needsEncryption ? EncryptSaString(value) : value;
                    appSettingsExtensionKey.IsEncrypted = needsEncryption;
                    appSettingsExtensionKey.ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp(); // Setting the modified time as well in the epoch time format
                }
                else
                {
                    UnitOfWork.AppSettingsExtension.Add(new AppSettingsExtension() { Key = appExtensionSetting.ToString(), Value = needsEncryption ? EncryptSaString(value) : value, IsEncrypted = needsEncryption, ModifiedTimeUnixFormat = DateTime.Now.ToUnixTimeStamp() });
                    Logger.Debug("Inserting AppSettingsExtension value of " + appExtensionSetting.ToString() + " value as" + (needsEncryption ? "******" : value));
                }

                UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error("Exception encountered while saving the AppSettingsExtension value : " + exception.Message);
                UnitOfWork.Rollback();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Represents method for deleting the value corresponding to the key from appSettings table in the DB
        /// </summary>
        public bool DeleteAppSettingExtensionValue(EAppExtensionSetting appExtensionSetting)
        {
            // Returns true whether or not a row with the key existed; only the first matching row
            // is removed.
            try
            {
                UnitOfWork.BeginTransaction();

                var appSettingExtensionKey = UnitOfWork.AppSettingsExtension.GetAll().FirstOrDefault(x => x.Key.Equals(appExtensionSetting.ToString())); 

                if (appSettingExtensionKey != null)
                    UnitOfWork.AppSettingsExtension.Remove(appSettingExtensionKey);

                UnitOfWork.Complete();
                return true;
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred while deleting AppSettingExtensionValue in database : {0}", exception);
                UnitOfWork.Rollback();
                return false;
            }
        }

        #endregion AppSettings

        #region Preferences

        /// <summary>
        /// Represents method for getting Preference value from the DB
        /// </summary>
        public string GetPreferenceValue(EPreference preference)
        {
            // Preferences are returned as stored, with no decryption step; an empty string means
            // the key is missing or the read failed.
            try
            {
                UnitOfWork.BeginTransaction();
                var preferenceKey = UnitOfWork.Preferences.GetAll().FirstOrDefault(x => x.Key == preference.ToString());
                UnitOfWork.Complete();

                string result = string.Empty;

                if (preferenceKey != null)
                {
                    result = preferenceKey.Value;
                }

                return result;
            }
            catch (Exception exception)
            {
                Logger.Error("GetPreferenceValue : " + exception.Message);
                UnitOfWork.Rollback();
            }

            return string.Empty;
        }

        #endregion Preferences
    }
}
