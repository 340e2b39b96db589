// Serves ISupportAssistProcessor (through SupportAssistProcessorBase) and ISupportAssistCommercialProcessor
// in the Commercial edition: register this one instance under both interfaces (ProManage: its subclass
// PromanageSupportAssistProcessor).
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.LormeNo;
using Torritix.Services.SupportAssist.Notification;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.SupportAssistDTO;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using Unity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Commercial
{
    /// <summary>
    /// The business logic of the commercial (managed device) agent: the policy the administrator deployed
    /// (MST settings, site configuration) rules the UI and the uploads, the desktop UI is the only UI (no
    /// store app), the device is registered with the phone home server rather than anonymously, and the
    /// TechDirect remote commands run their scans through the handlers.
    /// </summary>
    public class CommercialSupportAssistProcessor : SupportAssistProcessorBase, ISupportAssistCommercialProcessor
    {
        /// <summary>
        /// The reason IsSytemReadyForTDExecution gives for critical alerts; the remote sessions compare it
        /// as written and create a case for them.
        /// </summary>
        internal const string CriticalAlertsReason = "Critical alerts present on the box";

        internal const string ReadyReason = "NONE";

        private const long MaximumFileSize = 2L * 1024 * 1024 * 1024;

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CommercialSupportAssistProcessor), "");

        private static readonly string[] DDVServices = { "DDVCollectorSVCAPi", "DDVRulesProcessor", "DDVDATACollector" };

        private static readonly object DDVLock = new object();

        public CommercialSupportAssistProcessor(IKeyProvider supportAssistKeyProvider) : base(supportAssistKeyProvider)
        {
        }

        /// <summary>
        /// The agent's own web API, which answers whether the handlers run a TechDirect scan.
        /// </summary>
        [Dependency]
        public IWebApiClient WebApiClient { get; set; }

        /// <summary>
        /// The agent's data folder of this edition (under common application data).
        /// </summary>
        internal virtual string DataRoot => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssistBusinessClient", "Client");

        /// <summary>
        /// The product folder of this edition under Program Files (Torritix\...).
        /// </summary>
        internal virtual string ProductFolder => "SupportAssistBusinessClient";

        #region Edition hooks

        public override bool SaveAppSettingsValue(EAppSetting key, string value, bool isEncryptionRequired)
        {
            return DataAccess.SaveAppSettingValue(key, value, isEncryptionRequired);
        }

        /// <summary>
        /// The stored warranty, fetched again when there is none, it waits for validation, a valid one has
        /// expired, or any other one is older than a day.
        /// </summary>
        public override Warranty ValidateWarranty()
        {
            Warranty warranty = DataAccess.GetWarranty();
            try
            {
                bool isValid = warranty != null && (warranty.Status == EWarrantyStatus.Valid || warranty.Status == EWarrantyStatus.FailSafe);
                if (warranty == null || warranty.Status == EWarrantyStatus.ValidationRequired
                    || (isValid && warranty.ExpiryDate < DateTime.Now)
                    || (!isValid && warranty.ModifiedDate.AddHours(24) < DateTime.Now))
                {
                    warranty = ForcilyUpdateWarranty(out bool isInternetAvailable);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while validating the warranty: " + ex.Message);
            }
            return warranty;
        }

        public override bool CheckControlLogic(ERenewablePeriodFlow renewablePeriodFlow)
        {
            return supportAssistProcessorUtility.CheckControlLogic(renewablePeriodFlow);
        }

        /// <summary>
        /// Starts the silent upgrade of a commercial installation (installer argument plus the Premium
        /// installation type), once the installer passes its signature check. IsAutoUpgradeInitialized is
        /// TRUE while the installer runs.
        /// </summary>
        public override void InitiateAutoUpgrade(EProcessArgument processArgument)
        {
            string installationFolder = DataAccess.GetInstallationDir();
            if (!CertificateUtility.ValidateCertificateSignatureAndSubject(Path.Combine(installationFolder, "SupportAssistInstaller.exe")))
            {
                Logger.Error("The installer failed its signature check; no upgrade");
                return;
            }
            DataAccess.SaveAppSettingValue(EAppSetting.IsAutoUpgradeInitialized, "true", false);
            string arguments = processArgument + " " + EProjectType.Premium;
            new Thread(() =>
            {
                try
                {
                    ServiceWindowLauncher.StartProcess(installationFolder, "SupportAssistInstaller.exe", arguments);
                }
                finally
                {
                    DataAccess.SaveAppSettingValue(EAppSetting.IsAutoUpgradeInitialized, "false", false);
                }
            }).Start();
        }

        /// <summary>
        /// The data migration home page belongs to the consumer agent.
        /// </summary>
        public override void AutoLaunchMigrationHomePage()
        {
            Logger.Debug("No data migration page in the commercial agent");
        }

        /// <summary>
        /// The commercial agent has no store app to launch.
        /// </summary>
        public override void AutoLaunchUWPApp()
        {
            Logger.Debug("No store app in the commercial agent");
        }

        /// <summary>
        /// True when there is no warranty yet or the last warranty call failed.
        /// </summary>
        public override bool RetryWarrantyCall(Enum type)
        {
            return DataAccess.GetWarranty() == null
                || string.Equals(DataAccess.GetAppSettingValue(EAppSetting.WarrantyLastCheckFailed), "TRUE", StringComparison.OrdinalIgnoreCase);
        }

        public override bool DeRegisterFromServer()
        {
            return Communication.DeRegisterFromServer(DataAccess.GetTokens()?.AccessToken);
        }

        /// <summary>
        /// Asks the handlers (through the agent's web API) whether a TechDirect scan runs.
        /// </summary>
        public override bool IsTechDirectScanInProgress()
        {
            string answer = WebApiClient?.InvokeWebAPI(new SAWebApiCommand { ApiName = ClientApi.CheckIfTDScanIsInProgress.ToString() });
            return bool.TryParse(answer, out bool isInProgress) && isInProgress;
        }

        /// <summary>
        /// Launches the desktop UI beside the agent (there is no store app), once it passes its signature
        /// check.
        /// </summary>
        public override void LaunchUIProcess(string arg)
        {
            Logger.Info("Launching the UI with arguments: " + arg);
            LaunchProcessArguments.ExePath = Path.Combine(GetFolderPath("InstallDIR"), UIProcessName + ".exe");
            LaunchProcessArguments.Arguments = string.Format(" \"launch\"{0}", arg);
            if (arg.ToLower().Contains("esupport") || arg.ToLower().Contains(ApplicationConstant.LaunchAction.LaunchTSR.ToString().ToLower()))
            {
                ApplicationConstant.IsWebScan = true;
            }
            if (!CertificateUtility.ValidateCertificateSignatureAndSubject(LaunchProcessArguments.ExePath))
            {
                Logger.Error("The UI failed its signature check: " + LaunchProcessArguments.ExePath);
                return;
            }
            LaunchProcessArguments.NoWindow = false;
            ServiceWindowLauncher.LaunchProcessAndReadStdOutputUI(LaunchProcessArguments);
        }

        /// <summary>
        /// The optimize take-over notification is a consumer one.
        /// </summary>
        public override void OptimizeSystemTakeOverNotification(bool isFromDailyTask = false)
        {
            Logger.Debug("No optimize take-over notification in the commercial agent");
        }

        public override bool CheckForOpenCases()
        {
            return (DataAccess.GetOpenCaseDetails() ?? new List<CaseDetails>()).Any(c => c.Status != ECaseStatus.Closed.ToString());
        }

        /// <summary>
        /// Stores the cases the server reported (no toast: the administrator follows them in TechDirect).
        /// </summary>
        public override void CheckCaseStatusandPushNotification(List<CaseDetails> lstPhCaseDetails)
        {
            if (lstPhCaseDetails != null && lstPhCaseDetails.Any())
            {
                DataAccess.UpdateCaseDetails(lstPhCaseDetails);
            }
        }

        /// <summary>
        /// The deployed policy ShowUserInterface (shown unless it says FALSE).
        /// </summary>
        public override bool IsShowUserInterface()
        {
            return !IsPolicyOff(EPreference.ShowUserInterface);
        }

        /// <summary>
        /// The deployed policy ShowScheduleScanUserInterface (shown unless it says FALSE).
        /// </summary>
        public override bool IsScheduleScanUIEnabled()
        {
            return !IsPolicyOff(EPreference.ShowScheduleScanUserInterface);
        }

        public override bool ManualUpgrade()
        {
            return IsFeatureAvailable(ESupportAssistFeatures.ManualUpgrade) && IsAutoUpgradeAllowedByPreference();
        }

        /// <summary>
        /// True while the last case query attempt (LastCaseQueryAttempted) is less than a day old: the
        /// daily task then skips the case query.
        /// </summary>
        public override bool IsCaseQueryRunBeyond24Hours()
        {
            return long.TryParse(DataAccess.GetAppSettingValue(EAppSetting.LastCaseQueryAttempted), out long lastAttempt)
                && lastAttempt.ConvertToSystemDateTimeFromUnixTimeStamp().AddHours(24) > DateTime.Now;
        }

        /// <summary>
        /// The commercial case query runs in the daily task (phone home and TechDirect).
        /// </summary>
        public override void CreateCaseandPushNotifications()
        {
            Logger.Debug("The commercial case query runs in the daily task");
        }

        internal override string GetFolderPath(string key)
        {
            switch (key)
            {
                case "InstallDIR":
                    return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                case "DNDConfig":
                    string configuration = DataAccess.GetAppSettingValue(EAppSetting.AppConfigurationPath);
                    return string.IsNullOrEmpty(configuration) ? Path.Combine(DataRoot, "Agent", "Config") : configuration;
                case "TechnicianToolkit":
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace("(x86)", string.Empty).Trim(),
                        "Torritix", ProductFolder, "TechnicianToolkit", "TechnicianToolkit.exe");
                case "ClickFeed":
                    return ApplicationConstant.ClickFeedLogFilePath;
                case "Driver":
                    return ApplicationConstant.DriverLogFilePath;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The commercial configuration: the periodic configuration, also as the commercial one.
        /// </summary>
        internal override SupportAssistAgentConfiguration GetSupportAssistAgentConfiguration(Dictionary<string, List<RenewablePeriodConfig>> renewablePeriodConfig)
        {
            var periodic = new CommercialPeriodicConfiguration
            {
                AnonymousConfig = renewablePeriodConfig["AnonymousRegistrationConfiguration"].ToArray(),
                PeriodicConfig = renewablePeriodConfig["PeriodicUploadConfiguration"].ToArray(),
                AlertConfig = renewablePeriodConfig["AlertUploadConfiguration"].ToArray(),
                HeartBeatConfig = renewablePeriodConfig["HeartBeatUploadConfiguration"].ToArray(),
                ClickStreamUploadConfig = renewablePeriodConfig["ClickFeedUploadConfiguration"].ToArray(),
                ClickFeedPeriodicUploadInterval = 2
            };
            return new SupportAssistAgentConfiguration { Version = "1.0", PeriodicConfiguration = periodic, CommercialPeriodicConfiguration = periodic };
        }

        internal override string GetVersion()
        {
            return Convert.ToString(Assembly.GetAssembly(typeof(SupportAssistProcessorBase)).GetName().Version);
        }

        /// <summary>
        /// Writes the metadata file of the newest technician toolkit log (its content as Details) into
        /// the toolkit's logs folder, then removes that log.
        /// </summary>
        internal override void SoftwareScanMetaDataPreparation()
        {
            string logs = Path.Combine(ApplicationConstant.ToolKitFolderPath, "logs");
            FileInfo newest = DirectoryUtility.GetFileInfosForJson(logs).OrderByDescending(f => f.CreationTime).FirstOrDefault();
            if (newest == null)
            {
                return;
            }
            try
            {
                TorritixConnectDetails connectDetails = DataAccess.GetTorritixConnectDetails();
                string timeStamp = connectDetails?.ToolKitTimeStamp.ToString("yyyy/MM/dd HH:mm:ss zzz", CultureInfo.InvariantCulture) ?? string.Empty;
                string eula = DataAccess.GetAppSettingValue(EAppSetting.EulaAcceptanceConsent);
                string userConsent = DataAccess.GetAppSettingValue(EAppSetting.UserConsent);
                var metaData = new ToolKitMetaData
                {
                    LogType = "Toolkit",
                    Version = DataAccess.GetInstalledVersion(),
                    Mode = "Manual",
                    StartTime = timeStamp,
                    EndTime = timeStamp,
                    ServiceTag = GetServiceTag(),
                    UserConsent = string.IsNullOrEmpty(userConsent) || Convert.ToBoolean(userConsent),
                    EULA = string.IsNullOrEmpty(eula) || Convert.ToBoolean(eula),
                    Entitlement = DataAccess.GetWarranty()?.Status.ToString() ?? string.Empty,
                    Registered = IsRegisteredWithServer(),
                    Details = JsonConvert.DeserializeObject(File.ReadAllText(newest.FullName))
                };
                JsonFileWriter.WriteJsonFileData(Path.Combine(logs, "Toolkit_" + DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".json"), metaData);
                FileUtility.DeleteFile(newest.FullName);
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to write the toolkit metadata", ex);
            }
        }

        /// <summary>
        /// The consent of a managed device comes with its deployment (MST): nothing is set here.
        /// </summary>
        internal override void SetUserConsent(Warranty warranty)
        {
        }

        internal override bool SaveFailureUploads(Uploads uploads, bool isPeriodicUpload)
        {
            return DataAccess.SaveFailureUploads(new Uploads { BatchId = uploads.BatchId, FileType = EFileType.Logzip, FileName = uploads.FileName, IsToolKitLog = !isPeriodicUpload });
        }

        /// <summary>
        /// Uploads a package of the registered device (registering it first when needed); an empty FusId
        /// when it is not registered or the upload failed.
        /// </summary>
        internal override FusDetails UploadFile(string logFileUploadPackage, CustomerContact customerContact, bool isPeriodicUpload, string accessToken, DeviceDetails deviceDetails, bool isAzureUploadAvailable, bool isClickFeedUpload = false)
        {
            if (!EnsureRegistration())
            {
                return new FusDetails { FusId = string.Empty };
            }
            IBaseFileUpload upload = isAzureUploadAvailable ? (IBaseFileUpload)Communication.AzureFileUpload : Communication.FileUpload;
            return upload.UploadFile(logFileUploadPackage, customerContact, isPeriodicUpload, string.Empty, accessToken, deviceDetails, isClickFeedUpload, string.Empty);
        }

        internal override void CheckRegistrationAndUploadFiles(IEnumerable<Uploads> pendingUploads, CustomerContact customerContact, string accessToken, DeviceDetails deviceDetails)
        {
            if (!EnsureRegistration())
            {
                return;
            }
            foreach (Uploads pendingUpload in pendingUploads)
            {
                FusDetails fusDetails = ((IBaseFileUpload)Communication.FileUpload).UploadFile(pendingUpload.FileName, customerContact, false, string.Empty, accessToken, deviceDetails, false, string.Empty);
                // A failed upload stays in the database for the next pass.
                if (!string.IsNullOrEmpty(fusDetails?.FusId))
                {
                    DataAccess.DeleteFailureUploads(pendingUpload.BatchId);
                    DataAccess.SaveFusDetails(fusDetails, pendingUpload.BatchId);
                    DataAccess.SaveAppSettingValue(EAppSetting.LastSuccessfulUploadTime, DateTime.Now.ToUnixTimeStamp().ToString(), false);
                }
            }
        }

        internal override string GetSourceType()
        {
            try
            {
                return Repository.GetValue<string>(RegistryEnum.ClientKey, "Source");
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to read the installation source: " + ex.Message);
                return ESourceType.Unknown.ToString();
            }
        }

        internal override bool IsValidCommandLineArgs(string commandLineArgs)
        {
            return !string.IsNullOrWhiteSpace(commandLineArgs);
        }

        internal override bool CheckNotificationStatus(CommandLineArgs args)
        {
            return isToasterClickForPcDr;
        }

        internal override bool CheckActionStatus(CommandLineArgs args)
        {
            return args.Action.ToLower().Contains("esupport");
        }

        /// <summary>
        /// The desktop UI always takes its arguments as separate words.
        /// </summary>
        internal override bool CheckStatusToFormArguments(CommandLineArgs args)
        {
            return true;
        }

        internal override bool CheckAdminPrivilege()
        {
            return SupportAssistCommonUtility.CheckAdminPrivilegesForCurrentUser();
        }

        internal override string CheckSRECertificate()
        {
            return "Prinevo";
        }

        internal override void SetNotificationDetails(ref NotificationModel notification)
        {
            if (!notification.IsFromPcDr)
            {
                notification.TitleId = NotificationUtility.GetResourceStringValue(notification.TitleId);
                notification.DescriptionID = NotificationUtility.GetResourceStringValue(notification.DescriptionID);
            }
        }

        /// <summary>
        /// A new service tag (replaced system board): the device details are stored and the device is
        /// registered again under its new tag.
        /// </summary>
        internal override void TriggerServiceTagChangeActions(DeviceDetails device)
        {
            DataAccess.SaveDeviceDetails(device);
            if (!RegistrationWithServer())
            {
                Logger.Error("Registration under the new service tag failed; it is tried again with the next alert or heartbeat");
            }
        }

        #endregion

        #region ISupportAssistCommercialProcessor

        /// <summary>
        /// True when the file is at most 2 GB and its drive has more free space than its size.
        /// </summary>
        bool ISupportAssistCommercialProcessor.CheckAvailableSpace(string filePath)
        {
            try
            {
                var file = new FileInfo(filePath);
                return file.Exists && file.Length <= MaximumFileSize
                    && new DriveInfo(Path.GetPathRoot(file.FullName)).AvailableFreeSpace > file.Length;
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to check the space for " + filePath + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Saves the deployment's settings: contacts, proxy, refresh token, policy preferences, origin and
        /// device group. True when every save succeeded.
        /// </summary>
        public bool SaveMstSettings(DeploymentSettings mstDeploymentSettings)
        {
            if (mstDeploymentSettings == null)
            {
                return false;
            }
            DeploymentSettings s = mstDeploymentSettings;
            bool saved = true;
            try
            {
                var address = new Address
                {
                    AddressLine1 = s.AddressLine1, AddressLine2 = s.AddressLine2, AddressLine3 = s.AddressLine3, AddressLine4 = s.AddressLine4,
                    City = s.City, Country = s.Country, StateCode = s.StateCode, StateDecsription = s.StateDecsription,
                    ZipOrPostalCode = s.ZipOrPostalCode, TimeZone = s.TimeZone, Cnpj = s.Cnpj, Ie = s.Ie
                };
                var primary = new CustomerContact(address)
                {
                    ContactType = EContactType.Primary, CompanyName = s.CompanyName, FirstName = s.FirstName, LastName = s.LastName, Email = s.Email,
                    AltrenateEmail = s.AltrenateEmail, PrimaryNumber = s.PrimaryNumber, AltrenatePhoneNumber = s.AltrenatePhoneNumber, PreferedContactMethod = s.PreferedContactMethod
                };
                CustomerContact secondary = string.IsNullOrEmpty(s.SecEmail) && string.IsNullOrEmpty(s.SecFirstName) ? null : new CustomerContact(address)
                {
                    ContactType = EContactType.Secondary, CompanyName = s.CompanyName, FirstName = s.SecFirstName, LastName = s.SecLastName, Email = s.SecEmail,
                    AltrenateEmail = s.SecAltrenateEmail, PrimaryNumber = s.SecPrimaryNumber, AltrenatePhoneNumber = s.SecAltrenatePhoneNumber, PreferedContactMethod = s.SecPreferedContactMethod
                };
                if (!string.IsNullOrEmpty(s.Email) || !string.IsNullOrEmpty(s.FirstName))
                {
                    saved &= DataAccess.SaveContactDetails(primary, secondary);
                }
                if (Enum.TryParse(s.ProxyOption, true, out EProxyOption proxyOption))
                {
                    int.TryParse(s.ProxyPort, out int port);
                    saved &= DataAccess.SaveProxyDetails(new Proxy
                    {
                        ProxyOption = proxyOption, ProxyType = proxyOption.ToString(), ProxyAddress = s.ProxyAddress, ProxyPort = port,
                        ProxyUserName = s.ProxyUserName, ProxySecretCode = s.ProxySecretCode, IsAuthenticationRequired = s.IsAuthenticationRequired
                    });
                }
                if (!string.IsNullOrEmpty(s.RefreshToken))
                {
                    saved &= DataAccess.SaveTokens(new MyAccountToken { RefereshToken = s.RefreshToken, ModifiedTime = DateTime.Now, RefreshTokenModifiedTime = DateTime.Now }, false);
                }
                var preferences = new Dictionary<EPreference, string>
                {
                    { EPreference.AcceptInstallUpdate, s.AcceptInstallUpdate }, { EPreference.SwInfoCollection, s.SwInfoCollection },
                    { EPreference.IdentificationInformation, s.IdentificationInformation }, { EPreference.ShowNotification, s.ShowNotification },
                    { EPreference.ShowUserInterface, s.ShowUserInterface }, { EPreference.ManageDriver, s.ManageDriver },
                    { EPreference.ScheduleScan, s.ScheduleScan }, { EPreference.CleanFiles, s.CleanFile },
                    { EPreference.TunePerformance, s.TunePerformance }, { EPreference.NetworkOptimization, s.NetworkOptimization },
                    { EPreference.VirusDetection, s.VirusDetection }
                };
                foreach (KeyValuePair<EPreference, string> preference in preferences.Where(p => !string.IsNullOrEmpty(p.Value)))
                {
                    saved &= DataAccess.SavePreferenceValue(preference.Key, preference.Value);
                }
                if (!string.IsNullOrEmpty(s.Origin))
                {
                    saved &= DataAccess.SaveAppSettingValue(EAppSetting.Origin, s.Origin, false);
                }
                if (!string.IsNullOrEmpty(s.DeviceGroupName))
                {
                    saved &= DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.DeviceGroupName, s.DeviceGroupName, false);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to save the deployment settings", ex);
                return false;
            }
            return saved;
        }

        /// <summary>
        /// Tests the service's link: whether the device is registered with the server and the network is
        /// available; true when both are.
        /// </summary>
        public bool TestService(out bool isRegistered, out bool isNetworkConnection)
        {
            isRegistered = IsRegisteredWithServer();
            isNetworkConnection = Communication.IsNetworkConnectionAvailable();
            return isRegistered && isNetworkConnection;
        }

        /// <summary>
        /// Compares the site details of the registered device with the server's and sends them to the
        /// server when it holds other (or default) ones.
        /// </summary>
        public virtual void CheckAndSycSiteConfigurations(bool isScheduled)
        {
            Logger.Info("Site configuration check (" + (isScheduled ? "scheduled" : "on demand") + ")");
            if (!IsRegisteredWithServer() || !Communication.IsNetworkConnectionAvailable())
            {
                Logger.Info("Not registered or no network: the site configuration is checked later");
                return;
            }
            if (UpdateSiteConfiguration(out bool isUpdateServer) && isUpdateServer)
            {
                DataAccess.SaveAppSettingValue(EAppSetting.ServerSettingUpdated, EServerSettingUpdated.Yes.ToString(), false);
                SendSiteContactsToServer();
            }
        }

        /// <summary>
        /// The site details are the contacts the deployment stored here; the server keeps a copy. False
        /// when neither holds a contact (no case can be opened). isUpdateServer: the server holds other or
        /// default details and should get the local ones. Without local contacts the server's are taken.
        /// </summary>
        public bool UpdateSiteConfiguration(out bool isUpdateServer)
        {
            isUpdateServer = false;
            List<CustomerContact> local = (DataAccess.GetContactDetails() ?? new List<CustomerContact>()).Where(IsSiteContact).ToList();
            List<CustomerContact> server = null;
            if (IsRegisteredWithServer() && Communication.IsNetworkConnectionAvailable())
            {
                server = (GetServerContacts(DataAccess.GetTokens()?.AccessToken, DataAccess.GetDeviceDetails()) ?? new List<CustomerContact>()).Where(IsSiteContact).ToList();
            }
            if (!local.Any())
            {
                if (server == null || !server.Any())
                {
                    Logger.Info("No site contacts, here or on the server");
                    return false;
                }
                return DataAccess.SaveContactDetails(server[0], server.Skip(1).FirstOrDefault());
            }
            isUpdateServer = server != null && (!server.Any() || !SameContact(local[0], server[0]));
            return true;
        }

        /// <summary>
        /// Applies the performance mode of the DDV collector that its settings ask for.
        /// </summary>
        public void DDVPerformanceMode()
        {
            DDVPerfSettings settings = DataAccess.GetDDVPerfSettings();
            if (settings == null || !settings.PerformanceModeEnabled)
            {
                return;
            }
            var performanceMode = new LormeNo.DDVPerformanceMode();
            performanceMode.SetDDVPerformanceMode(performanceMode.IsDDVPerformanceModeEnabled(settings));
        }

        /// <summary>
        /// Starts the scan a TechDirect command asks for: a TechDirectScan request to the handlers with the
        /// scan's optimization type, the session's mode and the command's drivers and spyware groups. Its
        /// result comes back to the session through the handlers.
        /// </summary>
        public void RunTechDirectDiagnostics(EOptimizationType eOptimizationType, RemoteCommandExecutionModeEnum mode, CommandData commandData = null)
        {
            var message = new Dictionary<string, object>
            {
                { "EOptimizationType", GetTechDirectScanType(eOptimizationType).ToString() },
                { "RemoteCommandExecutionMode", mode.ToString() }
            };
            if (commandData?.Drivers != null)
            {
                message["DriverIds"] = commandData.Drivers.Select(d => d.Id).ToList();
            }
            if (commandData?.Spyware != null)
            {
                message["FixParam"] = commandData.Spyware.Select(s => s.Group).ToList();
            }
            Logger.Info($"TechDirect {mode} scan {eOptimizationType} started");
            WorkflowEngineManager.Execute(new BaseModel
            {
                MetaData = new MetaData { Source = ClientSource.SupportContentService, Target = ClientSource.SupportAssistAgent, MessageType = MessageType.Request, Version = "1.0.0", AckRequired = false },
                MessageHeader = new MessageHeader { MessageID = "TechDirectScan", Command = "Start", Status = true, Message = message }
            });
        }

        /// <summary>
        /// Whether a remote session of the mode may run now; responseReason is NONE, or why not. Critical
        /// alerts are checked last, so that once a case took them, the system is otherwise ready.
        /// </summary>
        public bool IsSytemReadyForTDExecution(RemoteCommandExecutionModeEnum mode, out string responseReason)
        {
            if (IsSystemInMaintenanceMode())
            {
                responseReason = "System is in maintenance mode";
            }
            else if (IsScheduleScanInProgress())
            {
                responseReason = "Scheduled scan in progress";
            }
            else if (mode == RemoteCommandExecutionModeEnum.Passive && IsUIRunning())
            {
                responseReason = "SupportAssist UI is open";
            }
            else if ((DataAccess.GetCriticalAlerts()?.Any()).GetValueOrDefault())
            {
                responseReason = CriticalAlertsReason;
            }
            else
            {
                responseReason = ReadyReason;
            }
            Logger.Info($"System readiness for {mode} remote commands: {responseReason}");
            return responseReason == ReadyReason;
        }

        /// <summary>
        /// Sends the software activity logs (the scans the session ran) to the server: a log package takes
        /// them along.
        /// </summary>
        public void UploadSoftwareActivityFiles()
        {
            if (!DirectoryUtility.GetFileInfosForJson(SupportAssistPackage.GetFolderPath("SoftwareActivity")).Any())
            {
                Logger.Info("No software activity to upload");
                return;
            }
            if (!UploadForceLogFile())
            {
                Logger.Info("Software activity upload failed; it is kept for a retry");
            }
        }

        /// <summary>
        /// Starts the DDV collector's services that are stopped, then has it write a new summary. Repeat
        /// calls find the services running and only ask for the summary again.
        /// </summary>
        public void VerifyDDVProcess()
        {
            lock (DDVLock)
            {
                foreach (string name in DDVServices)
                {
                    try
                    {
                        var service = new ServiceController(name);
                        if (service.Status == ServiceControllerStatus.Stopped || service.Status == ServiceControllerStatus.StopPending)
                        {
                            Logger.Info("Starting " + name);
                            service.Start();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Unable to start " + name + ": " + ex.Message);
                    }
                }
                GenerateDDVSummaryFileimmediately();
            }
        }

        /// <summary>
        /// When the WMI service (Winmgmt) started: the creation time of its process; MinValue when unknown.
        /// </summary>
        public DateTime WMIStartTime()
        {
            try
            {
                uint processId = 0;
                using (var services = new ManagementObjectSearcher("SELECT ProcessId FROM Win32_Service WHERE Name = 'Winmgmt'"))
                {
                    foreach (ManagementBaseObject service in services.Get())
                    {
                        processId = Convert.ToUInt32(service["ProcessId"]);
                    }
                }
                if (processId == 0)
                {
                    return DateTime.MinValue;
                }
                using (var processes = new ManagementObjectSearcher("SELECT CreationDate FROM Win32_Process WHERE ProcessId = " + processId))
                {
                    foreach (ManagementBaseObject process in processes.Get())
                    {
                        string created = Convert.ToString(process["CreationDate"]);
                        if (!string.IsNullOrEmpty(created))
                        {
                            return ManagementDateTimeConverter.ToDateTime(created);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to read the start time of WMI: " + ex.Message);
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// The recommendation scan buttons are disabled while a scheduled scan or an upgrade runs.
        /// </summary>
        public bool GetRecommendationScanButtonsDisableStatus()
        {
            return IsScheduleScanInProgress() || IsAutoUpgradeInProgress();
        }

        /// <summary>
        /// Takes the configuration of a deployment (MST): its settings as JSON, Base64 encoded. The content
        /// is kept as DeploymentContent once its settings are saved.
        /// </summary>
        public bool SetMstConfiguration(DeploymentEncodedContent content)
        {
            if (string.IsNullOrEmpty(content?.EncodedData))
            {
                return false;
            }
            try
            {
                var settings = JsonConvert.DeserializeObject<DeploymentSettings>(Encoding.UTF8.GetString(Convert.FromBase64String(content.EncodedData)));
                if (!SaveMstSettings(settings))
                {
                    return false;
                }
                return DataAccess.SaveAppSettingValue(EAppSetting.DeploymentContent, content.EncodedData, false);
            }
            catch (Exception ex)
            {
                Logger.Error("The deployment content could not be read: " + ex.Message);
                return false;
            }
        }

        #endregion

        /// <summary>
        /// The contacts the server keeps for the registered device (the phone home service).
        /// </summary>
        internal virtual List<CustomerContact> GetServerContacts(string accessToken, DeviceDetails device)
        {
            return Communication.PhoneHomeServer.GetContacts(accessToken, device);
        }

        /// <summary>
        /// Registered with the phone home server: a registration id is stored.
        /// </summary>
        internal bool IsRegisteredWithServer()
        {
            return !string.IsNullOrEmpty(DataAccess.GetAppSettingValue(EAppSetting.PhoneHomeRegistrationId));
        }

        private bool EnsureRegistration()
        {
            if (IsRegisteredWithServer() || RegistrationWithServer())
            {
                return true;
            }
            Logger.Info("The device is not registered; no upload");
            return false;
        }

        private bool IsPolicyOff(EPreference preference)
        {
            return string.Equals(DataAccess.GetPreferenceValue(preference), bool.FalseString, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsSiteContact(CustomerContact contact)
        {
            return contact != null && !string.IsNullOrEmpty(contact.Email) && !string.Equals(contact.FirstName, "Anonymous", StringComparison.OrdinalIgnoreCase);
        }

        private static bool SameContact(CustomerContact a, CustomerContact b)
        {
            return string.Equals(a.Email, b.Email, StringComparison.OrdinalIgnoreCase)
                && string.Equals(a.FirstName ?? string.Empty, b.FirstName ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                && string.Equals(a.LastName ?? string.Empty, b.LastName ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                && string.Equals(a.PrimaryNumber ?? string.Empty, b.PrimaryNumber ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sends the local site contacts to the server for the registered device.
        /// </summary>
        private void SendSiteContactsToServer()
        {
            List<CustomerContact> contacts = DataAccess.GetContactDetails() ?? new List<CustomerContact>();
            if (!contacts.Any())
            {
                return;
            }
            bool updated = Communication.UpdateContactsWithPhoneHomeServer(new PhoneHomeServerDto
            {
                PrimaryContact = contacts[0],
                SecondaryContact = contacts.Skip(1).FirstOrDefault(),
                DeviceDetails = DataAccess.GetDeviceDetails(),
                PhoneHomeRegistrationId = DataAccess.GetAppSettingValue(EAppSetting.PhoneHomeRegistrationId),
                OldProfileId = DataAccess.GetProfileId(),
                AccessToken = DataAccess.GetTokens()?.AccessToken ?? string.Empty
            });
            Logger.Info("Site contacts sent to the server: " + updated);
        }

        /// <summary>
        /// The scan type of the handlers (TechDirectScan's EOptimizationType) for a command's optimization
        /// type; a type the handlers already name passes as it is.
        /// </summary>
        private static EOptimizationType GetTechDirectScanType(EOptimizationType commandType)
        {
            switch (commandType)
            {
                case EOptimizationType.HardwareScan: return EOptimizationType.HardwareTest;
                case EOptimizationType.CleanFiles: return EOptimizationType.CleanTemporaryFiles;
                case EOptimizationType.NetworkOptimization: return EOptimizationType.ConnectivityTest;
                case EOptimizationType.PerformanceTuning: return EOptimizationType.OptimizePerformance;
                case EOptimizationType.AntiVirusScan: return EOptimizationType.Antivirus;
                case EOptimizationType.SpywareScan: return EOptimizationType.Antimalware;
                case EOptimizationType.DriversScan: return EOptimizationType.DriversAndDownloadScan;
                case EOptimizationType.DriverFix: return EOptimizationType.DriversAndDownloadFix;
                default: return commandType;
            }
        }
    }
}
