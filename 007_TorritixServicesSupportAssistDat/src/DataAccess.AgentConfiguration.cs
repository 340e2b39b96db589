/*
 * Persists antivirus hash-database metadata, reads the last day's alerts for the heartbeat, and
 * saves and rebuilds the agent configuration, all through the shared UnitOfWork. Every public
 * method follows one pattern: BeginTransaction, work through the repositories, Complete, and on
 * any exception log the message and Rollback, returning null, false or nothing. Hash database rows
 * are found by their DbType string, one Differential row and one Hourly row.
 * SaveConfigurationDetails replaces all ConfigurationDetails rows with the commercial or the
 * consumer branch of the configuration, chosen by the IsSupportAssistEnabled app setting, then
 * writes several app settings. GetConfigurationDetails turns those rows back into a configuration
 * object.
 */
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using System;
using System.Linq;
using PersistenceEntities = Torritix.Services.SupportAssist.Persistence.IoTEntities;
using DomainContracts = Torritix.Services.SupportAssist.DomainModel;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Torritix.Services.SupportAssist.DataAccessLayer
{ 
    /// <summary>
    /// The Data Access class for agent telemetry information
    /// </summary>
    public partial class DataAccess : IDataAccess
    {
        /// <summary>
        /// This method will update the Hash Db details in the database
        /// </summary>
        /// <param name="baseDbDetials">The base db details</param>
        /// <param name="updateDbDetials">The update db details.</param>
        public void UpdateHashDbDetails(AntiVirusHashDb baseDbDetials, AntiVirusHashDb updateDbDetials)
        {
            // The base and update halves are independent: either argument may be null and only the
            // non-null one is written, but both changes commit together at Complete, so a failure
            // in either half rolls back both.
            try
            {
                //Starting the transaction
                this.UnitOfWork.BeginTransaction();

                // The base database details are stored under the Differential type, not under a
                // type named after the argument.
                if (baseDbDetials != null)
                {
                    // Only the first row with this DbType is read, so if duplicate Differential
                    // rows exist, only one of them is updated.
                    var differentialDetails = this.UnitOfWork.HashDbDetails.GetAll().FirstOrDefault(x => x.DbType == EHashEbType.Differential.ToString());

                    // With no existing Differential row, a new one is inserted; otherwise the
                    // existing row is changed in place below.
                    if (differentialDetails == null)
                    {
                        this.UnitOfWork.HashDbDetails.Add(new PersistenceEntities.HashDbDetails
                        {
                            DbType = EHashEbType.Differential.ToString(),
                            Version = baseDbDetials.Version,
                            Path = baseDbDetials.Path,
                            LastUpdatedDateUnixFormat = DateTime.Now.ToUnixTimeStamp(),
                            IsSREShared = false
                        });
                    }
                    else
                    {
                        // Writing a new version always clears IsSREShared, so the row counts as
                        // not shared until UpdateIsSRESharedHashDbDetails sets the flag again.
                        differentialDetails.Version = baseDbDetials.Version;
                        differentialDetails.LastUpdatedDateUnixFormat = DateTime.Now.ToUnixTimeStamp();
                        differentialDetails.Path = baseDbDetials.Path;
                        differentialDetails.IsSREShared = false;
                    }
                    
                }

                // The update database details map to the Hourly row and follow the same
                // insert-or-update rule as the Differential row above.
                if (updateDbDetials != null)
                {
                    var updateDetails = this.UnitOfWork.HashDbDetails.GetAll().FirstOrDefault(x => x.DbType == EHashEbType.Hourly.ToString());

                    if (updateDetails == null)
                    {
                        this.UnitOfWork.HashDbDetails.Add(new PersistenceEntities.HashDbDetails
                        {
                            DbType = EHashEbType.Hourly.ToString(),
                            Version = updateDbDetials.Version,
                            Path = updateDbDetials.Path,
                            LastUpdatedDateUnixFormat = DateTime.Now.ToUnixTimeStamp(),
                            IsSREShared = false
                        });
                    }
                    else
                    {
                        // As with the Differential row, the timestamp is refreshed and IsSREShared
                        // is reset to false on every update.
                        updateDetails.Version = updateDbDetials.Version;
                        updateDetails.LastUpdatedDateUnixFormat = DateTime.Now.ToUnixTimeStamp();
                        updateDetails.Path = updateDbDetials.Path;
                        updateDetails.IsSREShared = false;
                    }

                }

                // Complete commits the inserts and updates from both halves in one transaction.
                this.UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                // The exception is logged and not rethrown, and the rollback discards the changes
                // to both rows.
                Logger.Error(string.Format("Error Occurred while saving hash db details {0}", exception.Message));
                this.UnitOfWork.Rollback();
            }
        }


        /// <summary>
        /// This method will update the Hash Db details in the database
        /// </summary>
        public void UpdateIsSRESharedHashDbDetails(bool isSREShared)
        {
            // Sets the same IsSREShared value on the Differential and Hourly rows. A row that does
            // not exist is skipped and never created, so with neither row present the transaction
            // commits with no changes.
            try
            {
                //Starting the transaction
                this.UnitOfWork.BeginTransaction();

                // Rows are found by the same DbType strings that UpdateHashDbDetails writes.
                var differentialDetails = this.UnitOfWork.HashDbDetails.GetAll().FirstOrDefault(x => x.DbType == EHashEbType.Differential.ToString());

                if (differentialDetails != null)
                {
                    differentialDetails.IsSREShared = isSREShared;
                }

                var updateDetails = this.UnitOfWork.HashDbDetails.GetAll().FirstOrDefault(x => x.DbType == EHashEbType.Hourly.ToString());

                if (updateDetails != null)
                {
                    updateDetails.IsSREShared = isSREShared;
                }                

                this.UnitOfWork.Complete();
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Error Occurred while saving hash db details IsSREShared {0}", exception.Message));
                this.UnitOfWork.Rollback();
            }
        }

        /// <summary>
        /// This method will return the alert information of the last day from the telemetry data.
        /// </summary> 
        public List<Alert> GetAlertInformationforHB()
        {
            try
            {
                //Starting the transaction
                this.UnitOfWork.BeginTransaction();
                // Keeps alerts whose modified time is at most one day before now. Example:
                // modified 23 hours ago gives 0.96 days and is kept; 25 hours ago gives 1.04 and
                // is dropped. A modified time in the future gives a negative span and is also
                // kept.
                var alertDetails = this.UnitOfWork.AlertDetails.GetAll().Where(x => (DateTime.Now - x.ModifiedTimeUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp()).TotalDays <= 1d);

                // The Where and Select are deferred LINQ, so the filtering and projection run when
                // ToList enumerates them below.
                this.UnitOfWork.Complete();

                // Alerts whose AutoCaseType equals DISABLED, ignoring case, are left out. A null
                // AutoCaseType does not compare equal and is kept.
                return (from alert in alertDetails.Where(item => string.Compare(item.AutoCaseType, "DISABLED", true) != 0)
                        select new Alert(string.Empty)
                        {
                            // Each persisted row is copied field by field into a domain Alert; the
                            // two timestamps are converted from Unix format back to DateTime.
                            TrapId = alert.TrapID,
                            EventId = alert.EventID,
                            Message = alert.AlertMessage,
                            TimeStamp = alert.AlertTimeStampUnixFormat.ConvertToSystemDateTimeFromUnixTimeStamp(),
                            EventSource = alert.EventSource,
                            Severity = EnumUtility<ESeverity>.Parse(alert.Severity),
                            Commodity = alert.Commodity,
                            AutoCaseType = alert.AutoCaseType
                        }).ToList();
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occured While Reading the alert details : " + exception.Message);
                this.UnitOfWork.Rollback();
            }

            // Null is returned only on failure; with no matching alerts the list above is empty
            // rather than null.
            return null;
        }

        /// <summary>
        ///  This method will save the configuration values in the database
        /// </summary>
        /// <param name="configuration">The agent configuration</param>
        /// <returns>Success if the periodic config was saved to database</returns>
        public bool SaveConfigurationDetails(SupportAssistAgentConfiguration configuration)
        {
            try
            {
                // Get SupportAssist Enabled
                string supportAssistEnabledType = GetAppSettingValue(EAppSetting.IsSupportAssistEnabled);
                // A missing or empty setting counts as not enabled. Text that Convert.ToBoolean
                // cannot parse throws, lands in the catch, and makes the method return false.
                var isSupportAssistEnabled = !string.IsNullOrEmpty(supportAssistEnabledType) && Convert.ToBoolean(supportAssistEnabledType);

                // Starting the transaction
                this.UnitOfWork.BeginTransaction();

                // Removing the current configuration
                var configurationDetails = this.UnitOfWork.ConfigurationDetails.GetAll();
                // Every existing configuration row is removed first, so after Complete the table
                // holds only the rows from this configuration. The removals and the additions
                // below commit together.
                if (configurationDetails != null)
                {
                    foreach (var item in configurationDetails)
                    {
                        UnitOfWork.ConfigurationDetails.Remove(item);
                    }
                }

                // Get anon data list
                var listOfAnonymousData = isSupportAssistEnabled ? configuration.CommercialPeriodicConfiguration.AnonymousConfig : configuration.PeriodicConfiguration.AnonymousConfig;
                // A null list only logs an error, and the other configuration types are still
                // saved. A null CommercialPeriodicConfiguration or PeriodicConfiguration object
                // throws on the line above instead and aborts the whole save.
                if (listOfAnonymousData != null)
                {
                    // Save Anonymous Config
                    foreach (var item in listOfAnonymousData)
                    {
                        // Each item becomes one row tagged with a ConfigType string;
                        // GetConfigurationDetails filters on these same strings to rebuild the
                        // lists.
                        UnitOfWork.ConfigurationDetails.Add(new Persistence.IoTEntities.ConfigurationDetails
                        {
                            ConfigType = ERenewablePeriodFlow.Anonymous.ToString(),
                            ModelName = item.ModelName,
                            TermExtenstion = item.TermExtension
                        });
                    }
                }
                else
                {
                    Logger.Error("AnonymousConfig is null while saving the Configuration details value");
                }

                // Get periodic config list
                var listOfPeriodicData = isSupportAssistEnabled ? configuration.CommercialPeriodicConfiguration.PeriodicConfig : configuration.PeriodicConfiguration.PeriodicConfig;
                // Periodic entries are saved in the same way under the Periodic type.
                if (listOfPeriodicData != null)
                {
                    // Save Periodic Config
                    foreach (var item in listOfPeriodicData)
                    {
                        UnitOfWork.ConfigurationDetails.Add(new Persistence.IoTEntities.ConfigurationDetails
                        {
                            ConfigType = ERenewablePeriodFlow.Periodic.ToString(),
                            ModelName = item.ModelName,
                            TermExtenstion = item.TermExtension
                        });
                    }
                }
                else
                {
                    Logger.Error("PeriodicConfig is null while saving the Configuration details value");
                }

                // Get Alert config list
                var listOfAlertData = isSupportAssistEnabled ? configuration.CommercialPeriodicConfiguration.AlertConfig : configuration.PeriodicConfiguration.AlertConfig;
                // Alert entries are stored under the AlertConfig type.
                if (listOfAlertData != null)
                {
                    // Save Alert AlertConfig
                    foreach (var item in listOfAlertData)
                    {
                        UnitOfWork.ConfigurationDetails.Add(new Persistence.IoTEntities.ConfigurationDetails
                        {
                            ConfigType = ERenewablePeriodFlow.AlertConfig.ToString(),
                            ModelName = item.ModelName,
                            TermExtenstion = item.TermExtension
                        });
                    }
                }
                else
                {
                    Logger.Error("AlertConfig is null while saving the Configuration details value");
                }

                // Get heartbeat config list
                var listOfHeartbeatData = isSupportAssistEnabled ? configuration.CommercialPeriodicConfiguration.HeartBeatConfig : configuration.PeriodicConfiguration.HeartBeatConfig;
                // Heartbeat entries are stored under the HeartBeat type.
                if (listOfHeartbeatData != null)
                {
                    // Save HeartBeat Config
                    foreach (var item in listOfHeartbeatData)
                    {
                        UnitOfWork.ConfigurationDetails.Add(new Persistence.IoTEntities.ConfigurationDetails
                        {
                            ConfigType = ERenewablePeriodFlow.HeartBeat.ToString(),
                            ModelName = item.ModelName,
                            TermExtenstion = item.TermExtension
                        });
                    }
                }
                else
                {
                    Logger.Error("HeartBeatConfig is null while saving the Configuration details value");
                }

                // Get ClickStreamUpload config list
                var listOfClickStreamUploadData = isSupportAssistEnabled ? configuration.CommercialPeriodicConfiguration.ClickStreamUploadConfig : configuration.PeriodicConfiguration.ClickStreamUploadConfig;
                // Click stream upload entries are stored under the ClickStreamUpload type.
                if (listOfClickStreamUploadData != null)
                {
                    // Save ClickStreamUpload Config
                    foreach (var item in listOfClickStreamUploadData)
                    {
                        UnitOfWork.ConfigurationDetails.Add(new Persistence.IoTEntities.ConfigurationDetails
                        {
                            ConfigType = ERenewablePeriodFlow.ClickStreamUpload.ToString(),
                            ModelName = item.ModelName,
                            TermExtenstion = item.TermExtension
                        });
                    }
                }
                else
                {
                    Logger.Error("ClickStreamUploadConfig is null while saving the Configuration details value");
                }

                // Save the configuration to database
                this.UnitOfWork.Complete();

                // Check for installed version in SRE excluded version list
                bool isSredisabledForCurrentVersion = !(isSupportAssistEnabled ? this.CheckSreIsEnabledForSpecificVersionForCommercial(configuration, GetInstalledVersion()) : this.CheckSreIsEnabledForSpecificVersion(configuration, GetInstalledVersion()));
                // Stores the inverse of the version check on the line above, which uses the
                // commercial or the consumer exclusion list according to the same enabled flag.
                // This and the following settings are written after Complete, so they are outside
                // the row transaction.
                SaveAppSettingValue(EAppSetting.IsSREConfigDisabledForCurrentVersion, isSredisabledForCurrentVersion.ToString(), false);
                // Records when this configuration was saved, as a Unix timestamp.
                SaveAppSettingValue(EAppSetting.PeriodicConfigurationSavedTime, DateTime.Now.ToUnixTimeStamp().ToString(), false);

                string periodicUploadRetryCount = string.Empty;
                string clickStreamPeriodicUploadInterval = string.Empty;
                string isBradburyEnabled = string.Empty;
                // The commercial branch takes all three values straight from the configuration;
                // only the consumer branch can override the retry count.
                if (isSupportAssistEnabled)
                {
                    periodicUploadRetryCount = configuration.CommercialPeriodicConfiguration.RetryCountForPeriodicUpload.ToString();
                    clickStreamPeriodicUploadInterval = configuration.CommercialPeriodicConfiguration.ClickFeedPeriodicUploadInterval.ToString();
                    isBradburyEnabled = configuration.CommercialPeriodicConfiguration.IsBradburyEnabled.ToString();
                }
                else
                {
                    bool isPeriodicRetryCountEnabled;
                    // If the PeriodicUploadRetryCountEnabled setting parses as true, the retry
                    // count is fixed at 3. A missing, unparseable or false setting falls back to
                    // the configured value. Example: the setting "True" with a configured count of
                    // 5 stores "3"; the setting "False" stores "5".
                    periodicUploadRetryCount =
                        bool.TryParse(
                            GetAppSettingValue(EAppSetting.PeriodicUploadRetryCountEnabled),
                            out isPeriodicRetryCountEnabled) && isPeriodicRetryCountEnabled
                            ? 3.ToString()
                            : configuration.PeriodicConfiguration.RetryCountForPeriodicUpload.ToString();

                    clickStreamPeriodicUploadInterval = configuration.PeriodicConfiguration.ClickFeedPeriodicUploadInterval.ToString();
                    isBradburyEnabled = configuration.PeriodicConfiguration.IsBradburyEnabled.ToString();
                }

                // The values chosen above are stored as strings.
                SaveAppSettingValue(EAppSetting.PeriodicUploadRetryCount, periodicUploadRetryCount, false);
                SaveAppSettingValue(EAppSetting.ClickStreamPeriodicUploadTimeInterval, clickStreamPeriodicUploadInterval, false);
                SaveAppSettingValue(EAppSetting.IsBradburyEnabled, isBradburyEnabled, false);
                // Stamps the circuit breaker's last access time with the current time on every
                // successful save.
                SaveAppSettingValue(EAppSetting.CircuitBreakerLastFeatureAccessTime, DateTime.Now.ToUnixTimeStamp().ToString(), false);
            }
            catch (Exception exception)
            {
                Logger.Error("Exception encountered while saving the Configuration details value : " + exception.Message);
                this.UnitOfWork.Rollback();
                // False covers failures both before Complete and during the app-setting writes
                // after it. In the second case the configuration rows are already committed.
                return false;
            }

            // True is returned even when some lists were null and only logged.
            return true;
        }

        /// <summary>
        /// Check if SRE is enabled for installed version
        /// </summary>
        /// <param name="periodicConfig">Configuration</param>
        /// <param name="installedVersion">Installed SupportAssist version</param>
        /// <returns>True/False</returns>
        private bool CheckSreIsEnabledForSpecificVersion(SupportAssistAgentConfiguration periodicConfig, string installedVersion)
        {
            // A null or empty exclusion list means the feature is enabled for every installed
            // version.
            if (periodicConfig.PeriodicConfiguration.SreExcludeVersions == null || periodicConfig.PeriodicConfiguration.SreExcludeVersions.Length == 0)
            {
                // Config version list element is empty. SRE should be enabled for all versions
                return true;
            }

            var versionList = periodicConfig.PeriodicConfiguration.SreExcludeVersions.ToList();
            foreach (string configVersion in versionList)
            {
                // Each entry is used as a regular expression, lowercased and unanchored, so it
                // matches anywhere in the installed version. Example: the entry 4.1 matches 4.10.2
                // and 14.1.0, because the dot matches any character and no anchors are used. An
                // invalid pattern, a null entry or a null installed version throws, and the
                // exception is caught by SaveConfigurationDetails.
                Regex regexPattern = new Regex(configVersion.ToLower());
                if (regexPattern.IsMatch(installedVersion.ToLower()))
                {
                    // Return false if installed version is in SRE excluded version list
                    return false;
                }
            }

            // Return true if installed version is not part of the excluded SRE config version list
            return true;
        }

        /// <summary>
        /// Check if SRE is enabled for installed version
        /// </summary>
        /// <param name="periodicConfig">Configuration</param>
        /// <param name="installedVersion">Installed SupportAssist version</param>
        /// <returns>True/False</returns>
        private bool CheckSreIsEnabledForSpecificVersionForCommercial(SupportAssistAgentConfiguration periodicConfig, string installedVersion)
        {
            // Identical to CheckSreIsEnabledForSpecificVersion, but reads the exclusion list from
            // CommercialPeriodicConfiguration; a null or empty list enables the feature for every
            // version.
            if (periodicConfig.CommercialPeriodicConfiguration.SreExcludeVersions == null || periodicConfig.CommercialPeriodicConfiguration.SreExcludeVersions.Length == 0)
            {
                // Config version list element is empty. SRE should be enabled for all versions
                return true;
            }

            var versionList = periodicConfig.CommercialPeriodicConfiguration.SreExcludeVersions.ToList();
            foreach (string configVersion in versionList)
            {
                Regex regexPattern = new Regex(configVersion.ToLower());
                // As in the consumer check, the first matching pattern returns false, and the
                // remaining entries are not tested.
                if (regexPattern.IsMatch(installedVersion.ToLower()))
                {
                    // Return false if installed version is in SRE excluded version list
                    return false;
                }
            }

            // Return true if installed version is not part of the excluded SRE config version list
            return true;
        }

        /// <summary>
        /// Get the configuration details from the database
        /// </summary>
        /// <returns>Returns supportassist configuration details.</returns>
        public SupportAssistAgentConfiguration GetConfigurationDetails()
        {
            try
            {
                //Starting the transaction
                this.UnitOfWork.BeginTransaction();

                // All configuration rows are read inside the transaction, and the filtering below
                // happens after Complete.
                var configurationDetails = this.UnitOfWork.ConfigurationDetails.GetAll();

                this.UnitOfWork.Complete();

                // Rows are split by the ConfigType strings that SaveConfigurationDetails writes;
                // only the Anonymous, Periodic, AlertConfig and HeartBeat types are selected here.
                var anonConfig = configurationDetails.Where(x => x.ConfigType == ERenewablePeriodFlow.Anonymous.ToString());
                var periodicConfig = configurationDetails.Where(x => x.ConfigType == ERenewablePeriodFlow.Periodic.ToString());
                var alertConfig = configurationDetails.Where(x => x.ConfigType == ERenewablePeriodFlow.AlertConfig.ToString());
                var heartbeatConfig = configurationDetails.Where(x => x.ConfigType == ERenewablePeriodFlow.HeartBeat.ToString());

                // Each Select is deferred and runs when ToArray is called in the initializer
                // below.
                IEnumerable<RenewablePeriodConfig> anonymousConfig = anonConfig.Select((PersistenceEntities.ConfigurationDetails alert) => new RenewablePeriodConfig()
                    {
                        ModelName = alert.ModelName,
                        TermExtension = alert.TermExtenstion
                    });

                IEnumerable<RenewablePeriodConfig> periodicConfigList = periodicConfig.Select((PersistenceEntities.ConfigurationDetails alert) => new RenewablePeriodConfig()
                    {
                        ModelName = alert.ModelName,
                        TermExtension = alert.TermExtenstion
                    });

                IEnumerable<RenewablePeriodConfig> alertConfigList = alertConfig.Select((PersistenceEntities.ConfigurationDetails alert) => new RenewablePeriodConfig()
                    {
                        ModelName = alert.ModelName,
                        TermExtension = alert.TermExtenstion
                    });

                IEnumerable<RenewablePeriodConfig> heartbeatConfigList = heartbeatConfig.Select((PersistenceEntities.ConfigurationDetails alert) => new RenewablePeriodConfig()
                    {
                        ModelName = alert.ModelName,
                        TermExtension = alert.TermExtenstion
                    });

                // The rebuilt object always has version 1.0 and only its PeriodicConfiguration
                // set, whichever branch the rows came from. A type with no rows yields an empty
                // array, not null.
                SupportAssistAgentConfiguration configuration = new SupportAssistAgentConfiguration()
                {
                    Version = "1.0",
                    PeriodicConfiguration = new PeriodicConfiguration()
                    {
                        AnonymousConfig = anonymousConfig.ToArray(),
                        PeriodicConfig = periodicConfigList.ToArray(),
                        AlertConfig = alertConfigList.ToArray(),
                        HeartBeatConfig = heartbeatConfigList.ToArray()
                    }
                };

                return configuration;
            }
            catch (Exception exception)
            {
                Logger.Error(string.Format("Error occurred while fetching Configuration Details {0}", exception.Message));
                this.UnitOfWork.Rollback();
            }

            // Null signals that reading failed; a readable but empty table still returns a
            // configuration whose arrays are all empty.
            return null;
        }
    }
}
