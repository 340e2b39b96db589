/*
 * Each public job seeds the database through IDataAccess, sometimes also writes rows directly with
 * Execute, then reads back through IDataAccess or Stored and returns what it found as strings, so
 * the caller compares plain text. All jobs share one IDataAccess and one database file, and only
 * NotificationDefinitionsMerge clears anything before it writes. The static helpers Alert,
 * Feature, Project and Warranty build the input objects; Stored and Execute reach the file through
 * TestDatabase, beside the data layer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DomainModel.CDM;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using Unity;
using Notification = Torritix.Services.SupportAssist.Persistence.IoTEntities.Notification;

namespace Torritix.Services.SupportAssist.DataAccessLayer.Tests
{
    /// <summary>
    /// Runs inside the test class's application domain: the data layer as the agent assembles it
    /// (Unity: unit of work, key provider, encryption, DataAccess by property injection) over the
    /// domain's database. Each job returns what it read back as text.
    /// </summary>
    public sealed class DataLayerProbe : MarshalByRefObject
    {
        /// <summary>
        /// Resolved once in the constructor; every job goes through this one instance.
        /// </summary>
        private readonly IDataAccess dataAccess;
        /// <summary>
        /// Read once at construction; Stored, Execute and NotificationDefinitionsMerge pass it to
        /// TestDatabase to read or write rows directly.
        /// </summary>
        private readonly string db = ApplicationConfiguration.AppSettings.DatabasePath;

        /// <summary>
        /// RegisterInstance makes every resolution share the one UnitOfWork, while the RegisterType
        /// entries have no lifetime manager, so Unity builds a new key provider and encryption
        /// object for each resolution.
        /// </summary>
        public DataLayerProbe()
        {
            var container = new UnityContainer();
            container.RegisterInstance<IUnitOfWork>(new UnitOfWork());
            container.RegisterType<IKeyProvider, SupportAssistKeyProvider>();
            container.RegisterType<IEncryptionDecryption, EncryptionDecryption>();
            container.RegisterType<IDataAccess, DataAccess>();
            dataAccess = container.Resolve<IDataAccess>();
        }

        /// <summary>
        /// Returning null gives this remoted object an unlimited lease, so its proxy is not
        /// disconnected when the default lease runs out between test calls.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            // Null means no lease, not a missing one.
            return null;
        }

        /// <summary>
        /// Saves the cached OS facts and a ProSupport warranty, then one mapping per feature, and
        /// asks IsSAFeatureAvailable for each.
        /// </summary>
        public string[] FeatureGating()
        {
            // The OS facts as SaveSystemInfo caches them from WMI.
            dataAccess.SaveAppSettingValue(EAppSetting.OSLanguage, "1033", false);
            dataAccess.SaveAppSettingValue(EAppSetting.OSCountryCode, "49", false);
            dataAccess.SaveAppSettingValue(EAppSetting.OSArchitecture, "64-bit", false);
            dataAccess.SaveAppSettingValue(EAppSetting.OSVersion, "10.0.19045", false);
            // The default warranty list of Feature names ProSupport, so this warranty matches
            // every mapping that keeps that default.
            dataAccess.SaveWarranty(Warranty(EWarrantyStatus.ProSupport));
            // DriverManagement keeps all defaults; each later mapping changes exactly one field
            // against the saved facts: Security needs a Premium warranty, CleanFiles the
            // Commercial project, manual diagnostics excludes two OS names, scheduled diagnostics
            // excludes language 1033, manual maintenance excludes country 49, and scheduled
            // maintenance wants 32-bit.
            dataAccess.SaveFeatureAvailbilityMapping(new FeatureMapping
            {
                Mappings = new[]
                {
                    Feature(ESupportAssistFeatures.DriverManagement),
                    Feature(ESupportAssistFeatures.Security, warranty: "Premium,PremiumPlus"),
                    Feature(ESupportAssistFeatures.CleanFiles, project: "Commercial"),
                    Feature(ESupportAssistFeatures.HardwareDiagnosticManual, excludeOs: "WinLegacy,Win10RS3Plus"),
                    Feature(ESupportAssistFeatures.HardwareDiagnosticScheduled, excludeLanguage: "1031,1033"),
                    Feature(ESupportAssistFeatures.SoftwareMaintainanceManual, excludeCountry: "49"),
                    Feature(ESupportAssistFeatures.SoftwareMaintainanceScheduled, architecture: "32-bit"),
                }
            });
            // Eight lines "Feature=True" or "=False" in this order; AntiVirusScanUserContext is
            // asked with no mapping saved for it.
            return new[]
            {
                ESupportAssistFeatures.DriverManagement, ESupportAssistFeatures.Security, ESupportAssistFeatures.CleanFiles,
                ESupportAssistFeatures.HardwareDiagnosticManual, ESupportAssistFeatures.HardwareDiagnosticScheduled,
                ESupportAssistFeatures.SoftwareMaintainanceManual, ESupportAssistFeatures.SoftwareMaintainanceScheduled,
                ESupportAssistFeatures.AntiVirusScanUserContext,
            }.Select(feature => feature + "=" + dataAccess.IsSAFeatureAvailable(feature)).ToArray();
        }

        /// <summary>
        /// Compares warranty entitlement with the admin and non-admin behaviour lists, both read
        /// after a ProSupport warranty is saved.
        /// </summary>
        public string[] EntitlementAndBehaviour()
        {
            dataAccess.SaveWarranty(Warranty(EWarrantyStatus.ProSupport));
            // DriverManagement's warranty list is written with a space after the comma, and
            // Security names only PremiumSupport, which the saved ProSupport warranty is not.
            dataAccess.SaveFeatureAvailablityBasedOnWarrenty(new WarrantyFeatureMappings
            {
                Mappings = new[]
                {
                    new WarrantyFeatureMappingsMappings { WarrantyType = "ProSupport, ProSupportPlus", FeatureType = "DriverManagement" },
                    new WarrantyFeatureMappingsMappings { WarrantyType = "PremiumSupport", FeatureType = "Security" },
                }
            });
            // Admins get both features, non-admins only DriverManagement.
            dataAccess.SaveBehaviourMapping(new BehaviourMappings { Admin = new[] { "DriverManagement", "Security" }, NonAdmin = new[] { "DriverManagement" } });

            var read = new List<string>
            {
                "DriverManagement=" + dataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.DriverManagement),
                "Security=" + dataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.Security),
            };
            // An elevated warranty counts as expired.
            dataAccess.UpdateElevatedStatus(true);
            read.Add("elevated DriverManagement=" + dataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.DriverManagement));
            // Turned off again before the behaviour queries, so they and any later job see a
            // warranty that is not elevated.
            dataAccess.UpdateElevatedStatus(false);
            // The second argument picks the admin list when true and the non-admin list when
            // false.
            read.Add("admin Security=" + dataAccess.IsBehaviourAvailable(ESupportAssistFeatures.Security, true));
            read.Add("user Security=" + dataAccess.IsBehaviourAvailable(ESupportAssistFeatures.Security, false));
            read.Add("user DriverManagement=" + dataAccess.IsBehaviourAvailable(ESupportAssistFeatures.DriverManagement, false));
            return read.ToArray();
        }

        /// <summary>
        /// Saves four rule sets, reports whether each save succeeded, then reads back one value
        /// from each.
        /// </summary>
        public string[] RuleSets()
        {
            // Both projects define SupportUrl with different values, so the value read back shows
            // which project's entry was kept for EProjectType.Consumer.
            bool constants = dataAccess.SaveConstantsMapping(new ConstantsMappings
            {
                Constants = new ConstantsMappingsConstants
                {
                    Projects = new[]
                    {
                        Project("Commercial", "SupportUrl", "commercial"),
                        Project("Consumer", "SupportUrl", "consumer"),
                    }
                }
            }, EProjectType.Consumer);
            // The retry count of 4 is later read through the PeriodicUploadRetryCount app setting,
            // not from the stored configuration.
            bool configuration = dataAccess.SaveConfigurationDetails(new SupportAssistAgentConfiguration
            {
                Version = "1.0",
                PeriodicConfiguration = new PeriodicConfiguration
                {
                    AnonymousConfig = new[] { new RenewablePeriodConfig { ModelName = "Inspiron", TermExtension = 30 } },
                    HeartBeatConfig = new[] { new RenewablePeriodConfig { ModelName = "XPS", TermExtension = 7 } },
                    RetryCountForPeriodicUpload = 4,
                    ClickFeedPeriodicUploadInterval = 6,
                }
            });
            // Regions are read back sorted, so their stored order does not change the output.
            bool outOfPlan = dataAccess.SaveOutOfPlanDetailsDetails(new SupportAssistOutofPlanConfiguration
            {
                OutOfPlanConfiguration = new SupportAssistOutofPlanConfigurationOutOfPlanConfiguration
                {
                    SystemAge = 4,
                    RegionInclude = new[] { "en-US", "de-DE" },
                    CommodityInclude = new[] { "Battery" },
                    LOB = new[] { "Inspiron" },
                }
            });
            bool featureSettings = dataAccess.SaveSupportAssistFeatureSettings(new SupportAssistFeatureSettings
            {
                DSSNotification = new SupportAssistFeatureSettingsDSSNotification
                {
                    RegionInclude = new[] { "en-US" },
                    LOB = new[] { "XPS" },
                    EntitlementInclude = new[] { "All" },
                }
            });

            // Both reads happen after all four saves.
            SupportAssistAgentConfiguration stored = dataAccess.GetConfigurationDetails();
            SupportAssistOutofPlanConfigurationOutOfPlanConfiguration plan = dataAccess.GetOutofPlanConfiguration().OutOfPlanConfiguration;
            // The lines are: the four save results, the SupportUrl constant, anonymous then
            // heartbeat entries as "model:term", the retry setting, the out-of-plan plan as
            // "age:regions:commodities:lines", and the DSS region list.
            return new[]
            {
                $"{constants},{configuration},{outOfPlan},{featureSettings}",
                "SupportUrl=" + dataAccess.GetConstantValue("SupportUrl"),
                string.Join(",", stored.PeriodicConfiguration.AnonymousConfig.Concat(stored.PeriodicConfiguration.HeartBeatConfig).Select(x => x.ModelName + ":" + x.TermExtension)),
                "retry=" + dataAccess.GetAppSettingValue(EAppSetting.PeriodicUploadRetryCount),
                plan.SystemAge + ":" + string.Join(",", plan.RegionInclude.OrderBy(x => x)) + ":" + string.Join(",", plan.CommodityInclude) + ":" + string.Join(",", plan.LOB),
                "DSS=" + string.Join(",", dataAccess.GetSupportAssistFeatureSettings(EFeatureCollectionType.DSS, EFeatureSettingsType.Region)),
            };
        }

        /// <summary>
        /// Saves one value with the third argument true and one with it false, plus a preference
        /// and an extension value that is then deleted.
        /// </summary>
        public string[] SettingsStore()
        {
            dataAccess.SaveAppSettingValue(EAppSetting.Saced, "s3cret", true);
            dataAccess.SaveAppSettingValue(EAppSetting.ServiceTagRegularExpression, "^[A-Z0-9]{7}$", false);
            dataAccess.SavePreferenceValue(EPreference.HardwareID, "hw-1");
            dataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.PassiveDriverScanDeferCount, "2", true);
            // Read before the deletion, so the fifth output line is "value before:value after"
            // deletion.
            string extension = dataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.PassiveDriverScanDeferCount);
            dataAccess.DeleteAppSettingExtensionValue(EAppExtensionSetting.PassiveDriverScanDeferCount);
            return new[]
            {
                dataAccess.GetAppSettingValue(EAppSetting.Saced),
                Stored("SELECT Value FROM AppSettings WHERE Key = @p0", EAppSetting.Saced.ToString()),
                dataAccess.GetAppSettingValue(EAppSetting.ServiceTagRegularExpression),
                dataAccess.GetPreferenceValue(EPreference.HardwareID),
                extension + ":" + dataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.PassiveDriverScanDeferCount),
                "missing=" + dataAccess.GetAppSettingValue(EAppSetting.IsBradburyEnabled),
            };
        }

        /// <summary>
        /// Saves a device, warranty with one active entitlement, primary contact, proxy, tokens,
        /// profile id and asset, then reads each back and finally inspects four raw columns.
        /// </summary>
        public string[] DeviceWarrantyAndAccount()
        {
            // The entitlement runs from yesterday to thirty days ahead, so it is current when
            // read.
            var entitlement = new ExclusiveEntitlementDetail
            {
                ServiceLevelCode = ExclusiveEntitlementType.DSS_Subscription.ToString(), DisplayName = "DSS", Status = "Active",
                StartDate = DateTime.Now.AddDays(-1), EndDate = DateTime.Now.AddDays(30),
            };
            dataAccess.SaveDeviceDetails(new DeviceDetails { ServiceTag = "ABC1234", Model = "Inspiron 5000", Name = "desk" });
            // A tag that is not seven characters long and an empty model keep the stored values.
            dataAccess.SaveDeviceDetails(new DeviceDetails { ServiceTag = "XY12", Model = "", Name = "desk-2" });
            dataAccess.SaveWarranty(Warranty(EWarrantyStatus.ProSupport, entitlement));
            // The address goes in through the constructor; the expected line shows its city and
            // time zone coming back.
            dataAccess.SaveContactDetails(new CustomerContact(new Address { City = "Austin", TimeZone = "CST" })
            {
                ContactType = EContactType.Primary, FirstName = "Ada", Email = "ada@example.org",
            }, null);
            dataAccess.SaveProxyDetails(new Proxy { ProxyType = "Manual", ProxyAddress = "127.0.0.1", ProxyPort = 3128, ProxyUserName = "user", ProxySecretCode = "pass" }, false);
            // The profile id is saved by its own call, yet GetTokens is expected to return it with
            // the two tokens.
            dataAccess.SaveTokens(new MyAccountToken { RefereshToken = "refresh", AccessToken = "access" }, false);
            dataAccess.SaveProfileId("profile");
            dataAccess.SaveAssetDetails(new AssetDetails { ProductLOB = "Inspiron", ShippedDate = DateTime.Now.AddYears(-2), RetailInfo = new RetailInfo(true, false) });

            // All reads come after all saves, so each shows the final stored state.
            DeviceDetails device = dataAccess.GetDeviceDetails();
            Warranty warranty = dataAccess.GetWarranty();
            CustomerContact contact = dataAccess.GetContactDetails().Single();
            Proxy proxy = dataAccess.GetProxy();
            MyAccountToken tokens = dataAccess.GetTokens();
            AssetDetails asset = dataAccess.GetAssetDetails();
            // The last line checks each raw column is non-empty and differs from the value saved;
            // Stored gives an empty string for a null column, which fails the length check.
            return new[]
            {
                $"{device.ServiceTag}:{device.Model}:{device.Name}",
                $"{warranty.Status}:{warranty.ExpiryDate > DateTime.Now}",
                string.Join(",", dataAccess.GetAllExclusiveEntitlements().Select(x => x.ServiceLevelCode + ":" + x.Status)),
                $"{contact.FirstName}:{contact.Email}:{contact.ShippingAddress.City}:{contact.ShippingAddress.TimeZone}",
                $"{proxy.ProxyOption}:{proxy.ProxyAddress}:{proxy.ProxyPort}:{proxy.ProxyUserName}:{proxy.ProxySecretCode}",
                $"{tokens.RefereshToken}:{tokens.AccessToken}:{tokens.ProfileId}",
                $"{asset.ProductLOB}:{asset.RetailInfo.RetailTag}",
                // As stored: the warranty, the proxy address and the tokens are kept encrypted.
                string.Join(",", new[]
                {
                    Stored("SELECT Status FROM WarrantyDetails"), Stored("SELECT Address FROM ProxySettings"),
                    Stored("SELECT RefreshToken FROM MyAccountDetails"), Stored("SELECT ProfileId FROM MyAccountDetails"),
                }.Select(x => x.Length > 0 && x != "ProSupport" && x != "127.0.0.1" && x != "refresh" && x != "profile")),
            };
        }

        /// <summary>
        /// Saves three alerts in one batch, two of them for the same trap and event, marks the
        /// batch synced, and links the alerts chosen for case creation to one case.
        /// </summary>
        public string[] AlertToCase()
        {
            // The batch id given here is the one UpdateAlertStatus uses on the next line.
            bool saved = dataAccess.SaveAlertDetails(new[] { Alert("trap-1", "event-1"), Alert("trap-1", "event-1"), Alert("trap-2", "event-2") }, false, "batch-1", true);
            dataAccess.UpdateAlertStatus("batch-1", EAlertStatus.Synced);
            List<Alert> forCase = dataAccess.GetAlertDetailsForCaseCreation();
            // The alerts are linked to SR-9 before the case record itself is saved.
            dataAccess.UpdateCaseDetailsInAlerts("SR-9", forCase);
            dataAccess.SaveCaseDetails(new List<CaseDetails>
            {
                new CaseDetails { CaseId = "SR-9", Status = "Open", CaseStatus = ECaseStatus.CaseCreated, TrapId = "trap-1", EventId = "event-1" },
            });
            // Case-creation alerts are sorted by trap id and linked alerts by trap id, so neither
            // line depends on row order; the printed code is the "C-" plus trap id set by Alert.
            return new[]
            {
                "saved=" + saved,
                string.Join(",", forCase.OrderBy(x => x.TrapId).Select(x => $"{x.TrapId}:{x.batchId}:{x.RecommendationDetails.Code}")),
                string.Join(",", dataAccess.GetCaseDetails().Select(x => x.CaseId + ":" + x.Status)),
                string.Join(",", dataAccess.GetAlertDetailsforWMICase("SR-9").Select(x => x.TrapId).OrderBy(x => x)),
            };
        }

        /// <summary>
        /// Stores a scan and a fix under one scanning id, then reads the history under a warranty
        /// mapping that excludes ProSupport and then one that includes it.
        /// </summary>
        public string[] CleanFilesHistory()
        {
            dataAccess.SaveWarranty(Warranty(EWarrantyStatus.ProSupport));
            // Scan details: Temp 10 MB in 3 files and Cache 5 MB in 2; the expected result line
            // reads 5 files and 15 MB from these sums.
            dataAccess.SaveCleanFile(new CleanFile { ScanningID = "scan-1", ScanType = ScanType.Scan.ToString(), Status = "Completed", LaunchContext = "UserRequestPortal" },
                new List<CleanFileDetails> { new CleanFileDetails { ID = "Temp", Size = 10, Count = 3 }, new CleanFileDetails { ID = "Cache", Size = 5, Count = 2 } });
            // The fix covers only Temp, giving the expected 3 deleted files and 10 MB recovered.
            dataAccess.SaveCleanFile(new CleanFile { ScanningID = "scan-1", ScanType = ScanType.Fix.ToString(), Status = "Completed", LaunchContext = "UserRequestPortal" },
                new List<CleanFileDetails> { new CleanFileDetails { ID = "Temp", Size = 10, Count = 3 } });

            // The history shows a clean-up only where the warranty entitles the feature.
            dataAccess.SaveFeatureAvailablityBasedOnWarrenty(new WarrantyFeatureMappings
            {
                Mappings = new[] { new WarrantyFeatureMappingsMappings { WarrantyType = "Premium", FeatureType = "CleanFiles" } }
            });
            // Only Premium is entitled here, so the saved ProSupport warranty is expected to leave
            // the history empty.
            int refused = dataAccess.GetCleanFilesHistory(DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1)).Count;
            dataAccess.SaveFeatureAvailablityBasedOnWarrenty(new WarrantyFeatureMappings
            {
                Mappings = new[] { new WarrantyFeatureMappingsMappings { WarrantyType = "Premium,ProSupport", FeatureType = "CleanFiles" } }
            });
            // Single throws unless the scan and fix come back as exactly one result.
            ScanResult result = dataAccess.GetCleanFilesHistory(DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1)).Single();
            return new[]
            {
                "refused=" + refused,
                $"{result.ScanName}:{result.Triggered}:{result.FinalResult}:{result.ScannedFiles}:{result.DeletedFiles}:{result.PotentialRecoveryInMB}:{result.RecoveredStorageInMB}",
            };
        }

        /// <summary>
        /// Saves two network analyses, each as name, status, id and an empty last field, then reads
        /// both histories over the same two-day window.
        /// </summary>
        public string[] DiyNetworkHistory()
        {
            dataAccess.SaveDIYNetworkAnalysis(new[] { "DIY6", DIYScanStatus.CompleteWithSuccess.ToString(), "diy-1", "" });
            // The null status is expected to come back as an empty result, not to drop the record.
            dataAccess.SaveDIYNetworkAnalysis(new[] { "DIY13", null, "diy-2", "" });
            DateTime start = DateTime.Now.AddDays(-1), end = DateTime.Now.AddDays(1);
            return new[]
            {
                string.Join(",", dataAccess.GetDIYNetworkHistory(start, end).Select(x => x.ScanName + ":" + x.FinalResult)),
                string.Join(",", dataAccess.GetAggregatedOptimizeNetworkHistory(start, end).Select(x => x.Type + ":" + x.FinalResult)),
            };
        }

        /// <summary>
        /// Stores a manual scan with one critical and one optional driver, then reads the last scan
        /// record under three parse core versions.
        /// </summary>
        public string[] DriverScan()
        {
            dataAccess.SaveDriverDetails(new DriverScanDetails { ScanType = EDriverScanType.Manual, ScanSource = EDriverScanSource.Manual.ToString(), Status = EDriverScanStatus.Completed },
                new List<DriverDetails>
                {
                    new DriverDetails { DriverId = "D1", DriverTitle = "Chipset", DriverImportanceLevel = EDriverImportanceLevel.Critical.ToString(), DriverTypeName = "Driver" },
                    new DriverDetails { DriverId = "D2", DriverTitle = "Audio", DriverImportanceLevel = EDriverImportanceLevel.Optional.ToString(), DriverTypeName = "Driver" },
                });
            var read = new List<string> { string.Join(",", dataAccess.GetLastScanAllDriverDetails().Select(x => x.DriverId + ":" + x.DriverTitle)) };

            // A parse core older than 3.3 installed after the scan hides the scan from the last
            // scan record; from 3.3 on the seven-day window alone counts.
            Execute("INSERT INTO InstallDetails (Key, Value, ModifiedTime, ModifiedTimeUnixFormat) VALUES (@p0, @p1, @p2, @p3)",
                EInstallSetting.ParseCoreVersion.ToString(), "2.5.0", DateTime.Now, DateTime.Now.AddHours(1).ToUnixTimeStamp());
            // Expected critical counts: 0, 0, then 1 for the single critical driver D1.
            foreach (string version in new[] { "2.5.0", "3.2.9", "3.3.0" })
            {
                Execute("UPDATE InstallDetails SET Value = @p0 WHERE Key = @p1", version, EInstallSetting.ParseCoreVersion.ToString());
                SoftwareScanLastScanTime record = dataAccess.GetDnDLastScanRecord();
                read.Add($"{version}:{record.DriverCritical}");
            }
            return read.ToArray();
        }

        /// <summary>
        /// Four drivers give one critical, one recommended and two optional for the record to
        /// count.
        /// </summary>
        public string DriverCountsByImportance()
        {
            dataAccess.SaveDriverDetails(new DriverScanDetails { ScanType = EDriverScanType.Manual, ScanSource = EDriverScanSource.Manual.ToString(), Status = EDriverScanStatus.Completed },
                new List<DriverDetails>
                {
                    new DriverDetails { DriverId = "C1", DriverTitle = "Chipset", DriverImportanceLevel = EDriverImportanceLevel.Critical.ToString(), DriverTypeName = "Driver" },
                    new DriverDetails { DriverId = "R1", DriverTitle = "Audio", DriverImportanceLevel = EDriverImportanceLevel.Recommended.ToString(), DriverTypeName = "Driver" },
                    new DriverDetails { DriverId = "O1", DriverTitle = "Tool", DriverImportanceLevel = EDriverImportanceLevel.Optional.ToString(), DriverTypeName = "Driver" },
                    new DriverDetails { DriverId = "O2", DriverTitle = "App", DriverImportanceLevel = EDriverImportanceLevel.Optional.ToString(), DriverTypeName = "Driver" },
                });
            SoftwareScanLastScanTime record = dataAccess.GetDnDLastScanRecord();
            return $"critical={record.DriverCritical} recommended={record.DriverRecommended} optional={record.DriverOptional}";
        }

        /// <summary>
        /// Three failure paths: a null case reply, a feature-settings save that throws part way,
        /// and a primary contact sent without an address.
        /// </summary>
        public string[] CaseSyncAndFeatureSettingsFailures()
        {
            // The only open case, which the null update below should leave in place.
            dataAccess.SaveCaseDetails(new List<CaseDetails> { new CaseDetails { CaseId = "SR-OPEN", Status = "Open" } });
            // A null reply (the backend call failed) leaves the open case as it is.
            dataAccess.UpdateCaseDetails(null);

            // The DSS block has regions but no LOB list, so its save throws after APOS was queued.
            bool saved = dataAccess.SaveSupportAssistFeatureSettings(new SupportAssistFeatureSettings
            {
                APOSNotification = new SupportAssistFeatureSettingsAPOSNotification { RegionInclude = new[] { "en-US" }, LOB = new[] { "XPS" } },
                DSSNotification = new SupportAssistFeatureSettingsDSSNotification { RegionInclude = new[] { "en-US" } },
            });

            // A primary contact sent without an address updates the stored one.
            dataAccess.SaveContactDetails(new CustomerContact(new Address { City = "Austin", TimeZone = "CST" }) { ContactType = EContactType.Primary, FirstName = "Ada" }, null);
            // The first name read back shows whether the second save replaced the first contact.
            dataAccess.SaveContactDetails(new CustomerContact { ContactType = EContactType.Primary, FirstName = "Bob", ShippingAddress = null }, null);
            return new[]
            {
                string.Join(",", dataAccess.GetCaseDetails().Select(x => x.CaseId + ":" + x.Status)),
                "featureSettings=" + saved,
                "contact=" + dataAccess.GetContactDetails().Single(x => x.ContactType == EContactType.Primary).FirstName,
            };
        }

        /// <summary>
        /// Saves a takeover notification before and after its "pcdr" template exists, queues and
        /// updates a notification, and queues the takeover and an unknown name.
        /// </summary>
        public string[] Notifications()
        {
            var pcdr = new TakeOverNotification { NotificationID = "PCDR_1", Title = "Battery", ShortText = "Replace", Criticality = ETakeoverNotificationCriticality.High };
            // Without the "pcdr" definition there is nothing to copy: false, and the store stays usable.
            bool withoutTemplate = dataAccess.SavePCdrNotification(pcdr);
            // The "pcdr" definition carries the priority, Windows flags and persistence duration
            // that the queued takeover is printed with.
            bool defined = dataAccess.SaveNotificationDefinations(new List<Notification>
            {
                new Notification { Name = "Welcome", Priority = 2, TitleId = "WelcomeTitle", DescriptionID = "WelcomeText", IsWin10 = true, IsPreWIn10 = true },
                new Notification { Name = "pcdr", Priority = 3, IsWin10 = true, IsPreWIn10 = false, IsFromPcDr = true, PersistanceDuration = 5 },
            });
            // Same takeover as before, now with the template defined.
            bool withTemplate = dataAccess.SavePCdrNotification(pcdr);

            NotificationModel queued = dataAccess.SaveNotificationQueue("Welcome");
            // The status and both flags are read back by queue id on the next line.
            bool updated = dataAccess.UpdateNotificatinQueueStatus(queued.QueueId, ENotificationStatus.Displayed, true, true);
            NotificationModel shown = dataAccess.GetNotificationQueueById(queued.QueueId);
            // Queued by the takeover's notification id, not by a definition name.
            NotificationModel takeover = dataAccess.SaveNotificationQueue("PCDR_1");
            return new[]
            {
                $"{withoutTemplate},{defined},{withTemplate},{updated}",
                $"{queued.Name}:{queued.Status}:{queued.TitleId}",
                $"{shown.Status}:{shown.IsClicked}:{shown.IsShownToUser}",
                $"{takeover.Name}:{takeover.TitleId}:{takeover.DescriptionID}:{takeover.Priority}:{takeover.IsWin10}:{takeover.IsPreWIn10}:{takeover.PersistanceDuration}",
                "unknown=" + (dataAccess.SaveNotificationQueue("Nothing") == null),
            };
        }

        /// <summary>
        /// Back-dates one of two open cases past the purge age, then migrates string dates: one
        /// valid, one unparsable, and one in SystemChanges.
        /// </summary>
        public string[] Housekeeping()
        {
            dataAccess.SaveCaseDetails(new List<CaseDetails>
            {
                new CaseDetails { CaseId = "SR-OLD", Status = "Open" },
                new CaseDetails { CaseId = "SR-NEW", Status = "Open" },
            });
            // 45 days back exceeds the 30 given to DeleteCaseDetails, so only SR-OLD is old
            // enough; SR-NEW keeps the time it was saved with.
            Execute("UPDATE CaseDetails SET ModifiedTimeUnixFormat = @p0 WHERE SRNo = @p1", DateTime.Now.AddDays(-45).ToUnixTimeStamp(), "SR-OLD");
            bool purged = dataAccess.DeleteCaseDetails(30);

            dataAccess.SaveAppSettingValue(EAppSetting.SRStartTime, "2020-01-02 03:04:05", false);
            dataAccess.SaveAppSettingValue(EAppSetting.IoTAgentRunDate, "not a date", false);
            // Inserted directly, with the date as text, for the migration to convert.
            Execute("INSERT INTO SystemChanges (Status, Date) VALUES (@p0, @p1)", "Changed", "2020-01-02 03:04:05");
            // The last three output lines show each of these dates after the migration.
            dataAccess.MigrateStringDateToUnixTimeStamp();
            return new[]
            {
                "purged=" + purged,
                string.Join(",", dataAccess.GetCaseDetails().Select(x => x.CaseId)),
                dataAccess.GetAppSettingValue(EAppSetting.SRStartTime),
                "unparsed=" + dataAccess.GetAppSettingValue(EAppSetting.IoTAgentRunDate),
                Stored("SELECT Date FROM SystemChanges"),
            };
        }

        /// <summary>
        /// Saves one migration twice under the same id, from started to completed, adds its
        /// settings and file records, and saves a second run without them.
        /// </summary>
        public string[] DataMigration()
        {
            DateTime start = DateTime.Now.AddHours(-2);
            var migration = new CDMDataMigration { Id = "M-1", ComponentType = ECDMComponentType.Migration, SourcePC = "OLD-PC", StartDate = start, EndDate = start, MigrationStatus = ECDMMigrationStatus.Started };
            // Start and end are equal in this first save; the second save below moves the end one
            // hour later and sets the status and elapsed time.
            dataAccess.SaveCDMDataMigration(migration);
            migration.EndDate = DateTime.Now.AddHours(-1);
            migration.MigrationStatus = ECDMMigrationStatus.Completed;
            migration.TimeElapsedInSeconds = 3723000;
            dataAccess.SaveCDMDataMigration(migration);
            dataAccess.SaveDataMigrationSettings(new DataMigrationSettings { DataMigrationId = "M-1", SuccessSettingsCount = 5, SkippedSettingsCount = 1, DataTransferredInBytes = 10 });
            dataAccess.SaveDataMigrationCommonFiles(new DataMigrationCommonFiles { DataMigrationId = "M-1", SuccessFileCount = 7, SkippedFileCount = 2, DataTransferredInBytes = 2048, FileBackedUpOrReplacedCount = 1 });
            // A run without settings and common-file records stays out of the history.
            dataAccess.SaveCDMDataMigration(new CDMDataMigration { Id = "M-2", ComponentType = ECDMComponentType.BackUp, StartDate = start, EndDate = start, MigrationStatus = ECDMMigrationStatus.Completed });

            // Details are sorted by id; the history covers the last day, up to now.
            return new[]
            {
                string.Join(",", dataAccess.GetMigrationDetails().OrderBy(x => x.Id).Select(x => $"{x.Id}:{x.ComponentType}:{x.MigrationStatus}:{x.SourcePC}")),
                string.Join(",", dataAccess.GetDataMigrationHistory(DateTime.Now.AddDays(-1), DateTime.Now).Select(x =>
                    $"{x.MigrationId}:{x.FinalResult}:{x.FilesCopied}:{x.SettingsCopied}:{x.DataTransferred}:{x.TimeElapsed}:{x.FilesBackedup}:{x.FilesNotCopied}")),
            };
        }

        /// <summary>
        /// Each inner array is one save; after each, the names in the table are read sorted and
        /// joined, so the lines show how the saves add up.
        /// </summary>
        public string[] NotificationDefinitionsMerge(params string[][] saves)
        {
            // Clears earlier definitions so only this job's saves are counted.
            Execute("DELETE FROM Notification");
            return saves.Select(names =>
            {
                // Only the name "pcdr" is marked as coming from PC doctor; every definition is
                // Windows 10.
                dataAccess.SaveNotificationDefinations(names.Select(name => new Notification { Name = name, IsFromPcDr = name == "pcdr", IsWin10 = true }).ToList());
                return string.Join(",", TestDatabase.Rows(db, "SELECT Name FROM Notification ORDER BY Name"));
            }).ToArray();
        }

        /// <summary>
        /// Saves tokens and an anonymous-mode start date once, then asks IsUserRegistered with the
        /// anonymous flag off and on.
        /// </summary>
        public string[] UserRegistration()
        {
            dataAccess.SaveTokens(new MyAccountToken { RefereshToken = "refresh", AccessToken = "access" }, false);
            dataAccess.SaveAppSettingValue(EAppSetting.AnonymousModeStartDate, "2024-01-01", false);
            var read = new List<string>();
            foreach (bool anonymous in new[] { false, true })
            {
                dataAccess.SaveAppSettingValue(EAppSetting.IsAnonymousRegistration, anonymous.ToString(), false);
                // The self-healing setting says nothing about registration.
                dataAccess.SaveAppSettingValue(EAppSetting.SelfHealingEnabled, anonymous ? "False" : "True", false);
                // Lines read "anonymous=False:…" then "anonymous=True:…".
                read.Add($"anonymous={anonymous}:{dataAccess.IsUserRegistered()}");
            }
            return read.ToArray();
        }

        /// <summary>
        /// The alert's constructor argument is the same tag the device records use; recommendation
        /// id and code are "R-" and "C-" plus the trap id.
        /// </summary>
        private static Alert Alert(string trapId, string eventId)
        {
            return new Alert("ABC1234")
            {
                TrapId = trapId, EventId = eventId, EventSource = "Diagnostics", Severity = ESeverity.CRITICAL, Message = "Hard drive failing",
                TimeStamp = DateTime.Now, Commodity = "HardDrive",
                RecommendationDetails = new RecommendationDetails { RecommendationId = "R-" + trapId, Code = "C-" + trapId, Status = ERecommendationStatus.Pending },
            };
        }

        /// <summary>
        /// Defaults match everything the FeatureGating facts need; Platform is always All and
        /// cannot be changed by callers.
        /// </summary>
        private FeatureMappingMappings Feature(ESupportAssistFeatures feature, string warranty = "ProSupport,ProSupportPlus", string project = "All",
            string excludeOs = "", string excludeLanguage = "", string excludeCountry = "", string architecture = "All")
        {
            return new FeatureMappingMappings
            {
                Feature = feature.ToString(), WarrantyType = warranty, ProjectType = project, ExcludeOS = excludeOs,
                ExcludeLanguage = excludeLanguage, ExcludeCountry = excludeCountry, Architecture = architecture, Platform = "All",
            };
        }

        /// <summary>
        /// One key and value per project.
        /// </summary>
        private static ConstantsMappingsConstantsProjectType Project(string name, string key, string value)
        {
            return new ConstantsMappingsConstantsProjectType
            {
                ProjectName = name,
                KeyValue = new[] { new ConstantsMappingsConstantsProjectTypeKeyValue { Key = key, Value = value } },
            };
        }

        /// <summary>
        /// Valid from a year ago to a year ahead, so ExpiryDate is later than now; with no
        /// entitlements passed the list is empty, not null.
        /// </summary>
        private static Warranty Warranty(EWarrantyStatus status, params ExclusiveEntitlementDetail[] entitlements)
        {
            return new Warranty
            {
                Status = status,
                DisplayName = status.ToString(),
                StartDate = DateTime.Now.AddYears(-1),
                ExpiryDate = DateTime.Now.AddYears(1),
                ExclusiveEntitlements = entitlements.ToList(),
            };
        }

        /// <summary>
        /// A column as stored in the database file.
        /// </summary>
        private string Stored(string sql, params object[] values)
        {
            // Invariant culture keeps numbers and dates the same on any machine; a null or DBNull
            // result becomes an empty string.
            return Convert.ToString(TestDatabase.Scalar(db, sql, values), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes to the database file as another part of the agent (or time) would.
        /// </summary>
        private void Execute(string sql, params object[] values)
        {
            // The affected row count is not returned, so a statement that matches no row goes
            // unnoticed.
            TestDatabase.Execute(db, sql, values);
        }
    }
}
