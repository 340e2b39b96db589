/*
 * Implements the consumer-side processor on top of SupportAssistProcessorBase: it reads and writes
 * settings, warranty, case and upload records through DataAccess and reaches servers through
 * Communication. Several methods check stored settings before they act, then change a setting so
 * the action does not repeat, as the auto-launch and migration home page flags do. Uploads run
 * only after anonymous registration, and failed ones are kept as records for a later retry. Case
 * handling queries the phone-home server, compares the result with stored cases and turns new ones
 * into takeover notifications. A service tag change backs up entities, recreates the database,
 * restores the entities, then ends the process.
 */
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.FactoryHelper;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Notification;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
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
using System.Reflection;
using System.Threading;
using IoTEntities = Torritix.Services.SupportAssist.Persistence.IoTEntities;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// The business logic implementation in the consumer side
    /// </summary>
    public class ConsumerSupportAssistProcessor : SupportAssistProcessorBase
    {
        /// <summary>
        /// Static logger shared by every instance of the class; exceptions this class catches are
        /// written here.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ConsumerSupportAssistProcessor), "");

        /// <summary>
        /// Static, so one lock covers every processor instance in the process. AutoLaunchUWPApp
        /// holds it for its whole check, launch and reset sequence.
        /// </summary>
        private static readonly object AutoLaunchLock = new object();

        /// <summary>
        /// Instance representing unit of work helper
        /// </summary>
        [Dependency]
        public ISupportAssistHelper SupportAssistHelper { get; set; }

        /// <summary>
        /// Instance representing unit of work
        /// </summary>
        [Dependency]
        public IUnitOfWork UnitOfWork { get; set; }

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ConsumerSupportAssistProcessor class
        /// </summary>
        /// <param name="supportAssistKeyProvider">SupportAssistKeyProvider instance</param>
        public ConsumerSupportAssistProcessor(IKeyProvider supportAssistKeyProvider) : base(supportAssistKeyProvider)
        {
        }

        #endregion Constructor

        /// <summary>
        /// Saves the application settings value in DB
        /// </summary>
        /// <param name="key">Keys used for saving.</param>
        /// <param name="value">Value used for saving.</param>
        /// <param name="isEncryptionRequired">To specify whether encryption required or not</param>
        /// <returns>Returns true for success else false.</returns>
        public override bool SaveAppSettingsValue(EAppSetting key, string value, bool isEncryptionRequired)
        {
            // Pass-through to DataAccess; the encryption flag is forwarded as given.
            return DataAccess.SaveAppSettingValue(key, value, isEncryptionRequired);
        }

        /// <summary>
        /// Validate the warranty for the system
        /// </summary>
        /// <returns>Warranty details.</returns>
        public override Warranty ValidateWarranty()
        {
            Logger.Info("Validating the warranty for the system");
            bool isForceUpdate = false;
            // The stored warranty is the starting value. It is returned unchanged unless a rule
            // below asks for a refresh, and it is also what comes back if the refresh throws.
            Warranty warranty = DataAccess.GetWarranty();

            try
            {
                // A missing record, or one flagged ValidationRequired, always forces a server
                // refresh.
                if ((warranty == null) || (warranty.Status == EWarrantyStatus.ValidationRequired))
                {
                    isForceUpdate = true;
                }
                else
                {
                    // Valid and FailSafe records are kept until their expiry date passes; every
                    // other status is rechecked once 24 hours have passed since ModifiedDate.
                    if ((warranty.Status == EWarrantyStatus.Valid) || (warranty.Status == EWarrantyStatus.FailSafe))
                    {
                        if (warranty.ExpiryDate < DateTime.Now)
                        {
                            // Refresh warranty details once the expiry date has passed
                            isForceUpdate = true;
                        }
                    }
                    else
                    {
                        // Making a call to warranty details if 24 hours is passed
                        var warrantyModifiedDateTime = warranty.ModifiedDate.AddHours(24);
                        // Example: a ModifiedDate of 09:00 gives a threshold of 09:00 the next
                        // day. A call at 10:00 that next day forces the refresh; a call at 08:00
                        // does not.
                        if (warrantyModifiedDateTime < DateTime.Now)
                        {
                            isForceUpdate = true;
                        }
                    }
                }

                if (isForceUpdate)
                {
                    bool isValidationRequired = false;
                    // Updated the warranty call when it is null or unknown
                    warranty = ForcilyUpdateWarranty(out isValidationRequired);
                }
            }
            catch (Exception ex)
            {
                // The method still returns the warranty it held before the failing step, so
                // callers get the stored record rather than an exception.
                Logger.Error(string.Format("Exception while Validating warranty : {0}", ex.StackTrace));
            }
            return warranty;
               
        }

        /// <summary>
        /// To call to check whether the renewable period job needs to run or not
        /// </summary>
        /// <param name="renewablePeriodFlow">ERenewablePeriodFlow of the renewable period.</param>
        /// <returns>Returns true if job to be executed else false</returns>
        public override bool CheckControlLogic(ERenewablePeriodFlow renewablePeriodFlow)
        {
            // Delegates entirely to the shared processor utility; the consumer side adds no rule
            // of its own.
            return supportAssistProcessorUtility.CheckControlLogic(renewablePeriodFlow);
        }

        /// <summary>
        /// Initiates Auto upgrade
        /// </summary>
        /// <param name="processArgument">EProcessArgument instance</param>
        public override void InitiateAutoUpgrade(EProcessArgument processArgument)
        {
            // The installer is looked for directly in the installation directory that DataAccess
            // reports.
            string pathIncludingFileName = DataAccess.GetInstallationDir();

            // The installer is started only when its signature and subject check passes; otherwise
            // the method returns with nothing logged.
            if (CertificateUtility.ValidateCertificateSignatureAndSubject(Path.Combine(pathIncludingFileName, "SupportAssistInstaller.exe"), null))
            {
                // The launch runs on a new thread, so this call returns without waiting for the
                // installer process. The process argument is passed as the enum member's name.
                Thread thread = new Thread(
                                            delegate ()
                                            {
                                                ServiceWindowLauncher.StartProcess(pathIncludingFileName, "SupportAssistInstaller.exe", processArgument.ToString(), false, null);
                                            });
                thread.Start();
            }
        }

        /// <summary>
        /// Auto launch data migration homepage post OOBE eula accept or completion
        /// </summary>
        public override void AutoLaunchMigrationHomePage()
        {
            try
            {
                Logger.Info("Checking Auto launch DataMigration Home page as part of workflow");
                // All launch criteria live in IsReadyToAutoLaunchMigrationPage; when any of them
                // fails, only an info line is written.
                if (IsReadyToAutoLaunchMigrationPage())
                {
                    CommandLineArgs commandLineArgs = new CommandLineArgs();
                    // Opens the UI maximized on the backup-and-restore action, with Notification
                    // set to false.
                    commandLineArgs.Action = ApplicationConstant.LaunchAction.BackupAndRestore.ToString();
                    commandLineArgs.Mode = ApplicationConstant.LaunchMode.Maximized.ToString();
                    commandLineArgs.Notification = false;
                    //Launch the SupportAssist UI with recommendations string as argument and process it accordingly
                    LaunchUI(commandLineArgs);
                    // Saved after LaunchUI, so the flag is set only if launching did not throw.
                    // Once it is TRUE, IsReadyToAutoLaunchMigrationPage returns false and the page
                    // is not opened again.
                    DataAccess.SaveAppSettingValue(EAppSetting.IsDataMigrationHomePageShown, "TRUE", false);
                    Logger.Info("Saved IsDataMigrationHomePageShown value in appsettings as TRUE");
                }
                else
                {
                    Logger.Info("Criteria not met for Auto launch of DataMigration Home page");
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from LaunchUI, is logged and swallowed. The shown
                // flag stays unset, so a later call can try again.
                Logger.Error("Unexpected error occurred while Auto launching DataMigration Homepage after OOBE complete", ex);
            }
        }

        /// <summary>
        /// Auto Launch SA UWP after Patch install
        /// </summary>
        public override void AutoLaunchUWPApp()
        {
            // One lock for all calls, so two callers can't both launch the app.
            lock (AutoLaunchLock)
            {
                Logger.Debug(">AutoLaunchUWPApp");
                try
                {
                    // Both conditions must hold. IsAutoLaunchSAWithHomePage must read TRUE in any
                    // letter case, and GetImpersonatedIdentity(true) must return an identity. A
                    // missing setting (null) fails the Equals check.
                    if (
                        ("TRUE".Equals(DataAccess.GetAppSettingValue(EAppSetting.IsAutoLaunchSAWithHomePage), StringComparison.OrdinalIgnoreCase))
                        && (ServiceWindowLauncher.GetImpersonatedIdentity(true) != null)
                       )
                    {
                        Logger.Info("Auto Launch SA with Home page.");
                        //it is required since AppShell page is not getting loaded in UWP when Manually we are launching SA. Hence sending special arguments.
                        CommandLineArgs commandLineArgs = new CommandLineArgs()
                        {
                            Action = ApplicationConstant.LaunchAction.Default.ToString(),
                            Mode = ApplicationConstant.LaunchMode.Maximized.ToString(),
                        };
                        LaunchUI(commandLineArgs);
                        // Resetting the setting to FALSE inside the lock makes the launch
                        // one-shot. A second caller waiting on AutoLaunchLock then reads FALSE and
                        // skips the launch.
                        DataAccess.SaveAppSettingValue(EAppSetting.IsAutoLaunchSAWithHomePage, "FALSE", false);
                    }
                }
                catch (Exception ca)
                {
                    // A failure in LaunchUI skips the reset, so the setting stays TRUE for the
                    // next call.
                    Logger.Error("Unexpected error occurred while Auto Launching SA with Homepage.", ca);
                }
                Logger.Debug("<AutoLaunchUWPApp");
            }
        }

        /// <summary>
        /// Checks the procedure to retry the warranty call 
        /// </summary>
        /// <param name="type">Retry type</param>
        /// <returns>True for retry else false.</returns>
        public override bool RetryWarrantyCall(Enum type)
        {
            Logger.Info("Retry warranty call");
            // retryWarranty true means the attempt budget for this call source is used up.
            // warrantyLicenseStatus true means the stored status code is one of the values
            // accepted below.
            bool retryWarranty = false;
            bool warrantyLicenseStatus = false;
            try
            {
                // Convert to handle null
                int warrantyRetryCount = Convert.ToInt32(string.IsNullOrEmpty(DataAccess.GetAppSettingValue(EAppSetting.WarrantyRetryCount)) ?
                                                                             ("0") :
                                                                             (DataAccess.GetAppSettingValue(EAppSetting.WarrantyRetryCount)));
                // An empty or missing WarrantyRetryCount counts as 0. A non-numeric value throws
                // into the catch, and the method then returns false.
                Warranty warranty = DataAccess.GetWarranty();

                // Only EWarrantyCallSource values are evaluated. Any other enum type leaves
                // retryWarranty false, so the result then depends only on the status code check.
                if (type is EWarrantyCallSource)
                {
                    switch ((EWarrantyCallSource)type)
                    {
                        case EWarrantyCallSource.FirstTime:
                            const int TotalTenRetries = 10;
                            // FirstTime owns attempts 0 to 9: counts below 10 allow a retry, and
                            // 10 or more mark the budget as spent. Example: count 4 gives false
                            // here, count 10 gives true.
                            retryWarranty = warrantyRetryCount < TotalTenRetries ? false : true;
                            break;
                        case EWarrantyCallSource.SAStartup:
                            const int TwentiethTry = 20;
                            // SAStartup owns attempts 10 to 19. The const from the FirstTime case
                            // is in scope because all switch sections share one block. Example:
                            // count 12 allows a retry; counts 5 and 20 do not.
                            retryWarranty = (warrantyRetryCount >= TotalTenRetries && warrantyRetryCount < TwentiethTry) ? false : true;
                            break;
                    }
                }
                // A null StatusCode or either of the two listed codes qualifies. A null warranty
                // record throws here, the catch leaves warrantyLicenseStatus false, and the method
                // returns false.
                if (warranty.StatusCode == null || warranty.StatusCode == "5003" || warranty.StatusCode == "5008")
                {
                    warrantyLicenseStatus = true;
                }
            }
            catch (Exception exception)
            {
                Logger.Error("An exception occurred in Retry Warranty Call :" + exception.Message);
            }

            // True only when the budget is not spent and the status code qualifies. Example:
            // FirstTime with count 3 and a null StatusCode returns true; the same call with count
            // 11 returns false.
            return (!retryWarranty && warrantyLicenseStatus) ? true : false;
        }

        /// <summary>
        /// Retrieves the folder path based on the specified key
        /// </summary>
        /// <param name="key">folder path to be retrieved</param>
        /// <returns>Returns key value</returns>
        internal override string GetFolderPath(string key)
        {
            string filePath = "";

            // An unrecognised key matches no case, and the method returns the empty string.
            switch (key)
            {
                case "InstallDIR":
                    // The folder of the running assembly, not the installation directory recorded
                    // in DataAccess.
                    filePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    break;
                case "DNDConfig":
                    filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist",
                                          "Client", "Agent", "Config");
                    break;
                case "TechnicianToolkit":
                    // Stripping (x86) makes a 32-bit process point at the 64-bit Program Files
                    // folder. "C:\Program Files (x86)" becomes "C:\Program Files " and Trim
                    // removes the trailing space before the tool path is appended with forward
                    // slashes.
                    filePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace("(x86)", string.Empty).Trim() + "/Torritix/SupportAssistAgent/TechnicianToolkit/TechnicianToolkit.exe";
                    break;
                case "ClickFeed":
                    filePath = ApplicationConstant.ClickFeedLogFilePath;
                    break;
                case "Driver":
                    filePath = ApplicationConstant.DriverLogFilePath;
                    break;
            }

            return filePath;
        }

        /// <summary>
        /// Gets the SupportAssist agent configuration.
        /// </summary>
        /// <param name="renewablePeriodConfig">The custom renewable period configuration.</param>
        /// <returns></returns>
        internal override SupportAssistAgentConfiguration GetSupportAssistAgentConfiguration(Dictionary<string, List<RenewablePeriodConfig>> renewablePeriodConfig)
        {
            // All five dictionary keys must be present. The indexer throws KeyNotFoundException
            // for a missing one, and this method does not catch it.
            SupportAssistAgentConfiguration supportAssistAgentConfiguration = new SupportAssistAgentConfiguration()
            {
                Version = "1.0",
                PeriodicConfiguration = new PeriodicConfiguration()
                {
                    AnonymousConfig = renewablePeriodConfig["AnonymousRegistrationConfiguration"].ToArray(),
                    PeriodicConfig = renewablePeriodConfig["PeriodicUploadConfiguration"].ToArray(),
                    AlertConfig = renewablePeriodConfig["AlertUploadConfiguration"].ToArray(),
                    HeartBeatConfig = renewablePeriodConfig["HeartBeatUploadConfiguration"].ToArray(),
                    ClickStreamUploadConfig = renewablePeriodConfig["ClickFeedUploadConfiguration"].ToArray(),
                    SreExcludeVersions = null,
                    RetryCountForPeriodicUpload = 0,
                    ClickFeedPeriodicUploadInterval = 2
                },
            };

            return supportAssistAgentConfiguration;
        }

        /// <summary>
        /// Save Upload configuration as required in the consumer model.
        /// </summary>
        public override void SaveUploadConfiguration()
        {
            // The base configuration is saved first, so the 180 written next is the last value
            // stored for RetryTimerInterval and wins over any value the base call writes.
            base.SaveUploadConfiguration();
            DataAccess.SaveAppSettingValue(EAppSetting.RetryTimerInterval, Convert.ToString(180), false);
        }

        /// <summary>
        /// To Get Version
        /// </summary>
        /// <returns>Version</returns>
        internal override string GetVersion()
        {
            // Reads the version of the assembly that defines SupportAssistProcessorBase and
            // formats it as its default dotted string.
            return Convert.ToString(Assembly.GetAssembly(typeof(SupportAssistProcessorBase)).GetName().Version);
        }

        /// <summary>
        /// Prepares the SupportAssist toolKit Metadata file with serviceTag, Version, EULA and write the file in 
        /// specified location.
        /// </summary>
        internal override void SoftwareScanMetaDataPreparation()
        {
            // All settings and records are read before any folder check, so these reads happen
            // even when the method returns early.
            string eulaAcceptanceConsent = DataAccess.GetAppSettingValue(EAppSetting.EulaAcceptanceConsent);
            DeviceDetails deviceDetails = DataAccess.GetDeviceDetails();
            Warranty warranty = DataAccess.GetWarranty();
            // An empty UserConsent or EulaAcceptanceConsent is reported as true in the metadata
            // below. A value that is not a boolean string makes Convert.ToBoolean throw outside
            // the try block.
            string userConsent = DataAccess.GetAppSettingValue(EAppSetting.UserConsent);

            string sourceFilePath = Path.Combine(ApplicationConstant.ToolKitFolderPath, "logs");
            // With no logs folder there is nothing to package, so the method returns without
            // writing anything.
            if (!Directory.Exists(sourceFilePath))
            {
                // error log file does not exist !!!
                return;
            }

            // The metadata file is written back into the same logs folder the source log is read
            // from.
            string destinationFolder = sourceFilePath;
            if (!Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder);
            }

            DirectoryInfo sourceDirectory = new DirectoryInfo(sourceFilePath);
            // Sorting newest first by creation time lets FirstOrDefault pick the most recent .json
            // log; older logs are left untouched.
            var sourceLogFileList = sourceDirectory.GetFiles("*.json").OrderByDescending(f => f.CreationTime);

            //.. Fetching the last log file as it consists of service tag
            FileInfo sourceLogFileInfo = sourceLogFileList.FirstOrDefault();
            // A folder with no .json files ends the method with nothing written.
            if (sourceLogFileInfo == null)
            {
                return;
            }

            // StartTime and EndTime below both come from the single ToolKitTimeStamp in this
            // record, and both are empty when no record exists. Missing device or warranty records
            // likewise give empty strings.
            TorritixConnectDetails torritixConnectDetails = DataAccess.GetTorritixConnectDetails();

            //.......Writing the logs for Toolkit Upload
            ToolKitMetaData toolKitMetaData = new ToolKitMetaData
            {
                LogType = "Toolkit",
                Version = DataAccess.GetInstalledVersion(),
                Mode = "Manual",
                StartTime = torritixConnectDetails != null ? torritixConnectDetails.ToolKitTimeStamp.ToString("yyyy/MM/dd HH:mm:ss zzz", CultureInfo.InvariantCulture) : string.Empty,
                EndTime = torritixConnectDetails != null ? torritixConnectDetails.ToolKitTimeStamp.ToString("yyyy/MM/dd HH:mm:ss zzz", CultureInfo.InvariantCulture) : string.Empty,
                ServiceTag = deviceDetails != null ? deviceDetails.ServiceTag : string.Empty,
                UserConsent = (string.IsNullOrEmpty(userConsent) || Convert.ToBoolean(userConsent)),
                EULA = (string.IsNullOrEmpty(eulaAcceptanceConsent) || Convert.ToBoolean(eulaAcceptanceConsent)),
                Entitlement = (warranty != null) ? warranty.Status.ToString() : string.Empty,
                Registered = IsUserRegistered(),
            };

            try
            {
                using (StreamReader reader = new StreamReader(sourceLogFileInfo.FullName.ToString()))
                {
                    // The whole source log is parsed and embedded as a JSON object in Details. A
                    // log that is not valid JSON throws here, and the source file is kept.
                    toolKitMetaData.Details = JsonConvert.DeserializeObject(reader.ReadToEnd());
                    reader.Close();
                }

                // The name carries 14 date-time digits plus six fractional-second digits, so files
                // sort by creation time and differ even for calls within the same second.
                string destinationFileName = Path.Combine(destinationFolder, "Toolkit_" + DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".json");
                JsonFileWriter.WriteJsonFileData(destinationFileName, toolKitMetaData);
                // The source log is deleted only after the metadata file is written, so a failed
                // write leaves it in place for the next run.
                FileUtility.DeleteFile(sourceLogFileInfo.FullName);
            }
            catch (Exception ex)
            {
                // The exception is logged with its inner exception when there is one; nothing is
                // rethrown.
                Logger.Error(ex.ToString() + Environment.NewLine + ex.InnerException?.ToString());
            }
        }

        /// <summary>
        /// Validates the warranty and the exclusive entitlement and sets the UserConsent to true if they are not
        /// out of warranty.
        /// </summary>
        /// <param name="warranty">The eligibility details of the device.</param>
        internal override void SetUserConsent(Warranty warranty)
        {
            // Consent is only ever defaulted, never cleared: an existing UserConsent value,
            // whatever it holds, is left alone.
            string userConsentFlag = DataAccess.GetAppSettingValue(EAppSetting.UserConsent);
            List<ExclusiveEntitlementDetail> exclusiveEntitlementList = DataAccess.GetAllExclusiveEntitlements();
            // Takes the first exclusive entitlement whose ServiceLevelCode equals the CL name. A
            // null list gives a null detail through the ?. operator.
            ExclusiveEntitlementDetail exclusiveEntitlementDetail = exclusiveEntitlementList?.FirstOrDefault(x => x.ServiceLevelCode == ExclusiveEntitlementType.CL.ToString());

            if (string.IsNullOrEmpty(userConsentFlag) && warranty != null)
            {
                // Consent becomes TRUE when the warranty is Valid or FailSafe. It also becomes
                // TRUE when the CL entitlement's EndDate has not passed and its Status equals
                // Active in any letter case, so a warranty in another status can still set consent
                // through an active entitlement.
                if (warranty.Status == EWarrantyStatus.Valid || warranty.Status == EWarrantyStatus.FailSafe ||
                    ((exclusiveEntitlementDetail != null) && exclusiveEntitlementDetail.EndDate >= DateTime.Now
                    && string.Compare(exclusiveEntitlementDetail.Status, "Active", true) == 0))
                {
                    Logger.Info("Setting default value of UserConsent as true during call to UpdateWarranty.");
                    userConsentFlag = "TRUE";
                    DataAccess.SaveAppSettingValue(EAppSetting.UserConsent, userConsentFlag, false);
                }
            }
        }

        /// <summary>
        /// SaveFailureUploads is used to save the Failed uploads record
        /// </summary>
        /// <param name="uploads">uploads containing the record to store</param>
        /// <param name="isPeriodicUpload">If True denotes the logzip is for PeriodicUpload</param>
        /// <returns>True if records are saved successfully or False</returns>
        internal override bool SaveFailureUploads(Uploads uploads, bool isPeriodicUpload)
        {
            // A new record is built, so only BatchId and FileName carry over from the caller.
            // FileType is always Logzip, IsToolKitLog is the inverse of isPeriodicUpload, and the
            // caller's object is not changed.
            uploads = new Uploads()
            {
                BatchId = uploads.BatchId,
                FileType = EFileType.Logzip,
                FileName = uploads.FileName,
                IsToolKitLog = !isPeriodicUpload
            };

            return DataAccess.SaveFailureUploads(uploads);
        }

        /// <summary>
        /// UploadFile is used to Upload the File to SupportAssist Server.
        /// </summary>
        /// <param name="logFileUploadPackage">path of the file to upload</param>
        /// <param name="customerContact">The customer contact instance</param>
        /// <param name="isPeriodicUpload">Denotes if this is PeriodicUpload or ToolKitLog Upload</param>
        /// <param name="accessToken">SA server access token</param>
        /// <param name="deviceDetails">Instance contains the ServieTag and Product line type.</param>
        /// <param name="isAzureUploadAvailable">Boolean contains the azure upload is available or not.</param>
        /// <param name="isClickFeedUpload">Boolean conntains True for click feed upload else False.</param>
        /// <returns>Return FusDetails like FusID and serviceBearer Token</returns>
        internal override FusDetails UploadFile(string logFileUploadPackage, CustomerContact customerContact, bool isPeriodicUpload, string accessToken, DeviceDetails deviceDetails, bool isAzureUploadAvailable, bool isClickFeedUpload = false)
        {
            FusDetails fusDetails = new FusDetails();

            // Anonymous registration runs before every upload, with the same two flags that
            // CheckRegistrationAndUploadFiles passes.
            if (anonymousRegistration.DoAnonymousRegistration(false, true))
            {
                // isAzureUploadAvailable selects the Azure uploader, otherwise the standard one;
                // both are called through IBaseFileUpload with empty strings for the customer
                // context and the other string argument.
                IBaseFileUpload upload = !isAzureUploadAvailable
                                         ? Communication.FileUpload
                                         : Communication.AzureFileUpload;
                fusDetails = upload.UploadFile(logFileUploadPackage, customerContact, 
                                                     isPeriodicUpload, string.Empty, accessToken, deviceDetails, isClickFeedUpload, customerContext:string.Empty);
            }
            else
            {
                Logger.Info("Registration is not completed, hence halting file uplaod.");
                // An empty FusId is the failure signal for callers;
                // CheckRegistrationAndUploadFiles uses the same test to decide success.
                fusDetails.FusId = string.Empty;
            }

            return fusDetails;
        }

        /// <summary>
        /// Checks the anonymous registration and then uploads the pending files in the DB with fileType as Logzip.
        /// </summary>
        /// <param name="pendingUploads">The failed uploads.</param>
        /// <param name="customerContact">The customer contact.</param>
        /// <param name="accessToken">The access token.</param>
        /// <param name="deviceDetails"></param>
        internal override void CheckRegistrationAndUploadFiles(IEnumerable<Uploads> pendingUploads, CustomerContact customerContact, string accessToken, DeviceDetails deviceDetails)
        {
            bool isRegistered = false;

            // Registration is checked once for the whole batch, not once per file.
            if (anonymousRegistration.DoAnonymousRegistration(false, true))
            {
                isRegistered = true;
            }
            else
            {
                Logger.Info("Registration is not completed, hence halting file uplaod.");
            }

            if (isRegistered)
            {
                // Files are uploaded one after another through the standard uploader only, never
                // the Azure one. Exceptions from an upload are not caught here, so one throwing
                // upload stops the rest of the batch.
                foreach (Uploads pendingUpload in pendingUploads)
                {
                    FusDetails fusDetails = new FusDetails();
                    fusDetails = ((IBaseFileUpload)Communication.FileUpload).UploadFile(pendingUpload.FileName,
                                                                     customerContact,
                                                                     false,
                                                                     string.Empty,
                                                                     accessToken,
                                                                     deviceDetails,
                                                                     false,
                                                                     string.Empty);

                    // An empty FusId leaves the failure record in place, so that file is retried
                    // on a later pass. Only success runs the bookkeeping below.
                    if (!(string.IsNullOrEmpty(fusDetails.FusId)))
                    {
                        // The failure record is removed, and the new FUS details are stored under
                        // the same BatchId, which links the retry to its original batch.
                        DataAccess.DeleteFailureUploads(pendingUpload.BatchId);
                        DataAccess.SaveFusDetails(fusDetails, pendingUpload.BatchId);

                        // The success time is stored as a Unix timestamp string.
                        DataAccess.SaveAppSettingValue(EAppSetting.LastSuccessfulUploadTime, ExtensionUtility.ToUnixTimeStamp(DateTime.Now).ToString(), false);

                        // Only records saved with IsToolKitLog true, meaning non-periodic uploads
                        // from SaveFailureUploads, update the toolkit upload status.
                        if (pendingUpload.IsToolKitLog)
                        {
                            DataAccess.SaveTorritixConnectDetails(new DomainModel.TorritixConnectDetails { FileUploadStatus = true });
                        }

                        // A successful upload also records the network as reachable, stored as the
                        // text True.
                        DataAccess.SaveAppSettingValue(EAppSetting.NetworkConnectionStatus, true.ToString(), false);
                        Logger.Info(string.Format("Log file successfully uploaded. FUS Id returned : {0}", fusDetails.FusId));
                    }
                }
            }
        }

        /// <summary>
        /// Get the Source of the installation. The Source of the installation is got from the registry
        /// </summary>
        /// <returns>Returns the Source for the installation.</returns>
        internal override string GetSourceType()
        {
            // Starts as the text Unknown, so a registry failure returns that value instead of
            // throwing.
            string customerSource = ESourceType.Unknown.ToString();
            try
            {
                // Reads the Source value under the client registry key; whatever GetValue returns
                // replaces the default.
                customerSource = this.Repository.GetValue<string>(RegistryEnum.ClientKey, "Source");
                Logger.Info("The source of the installation is " + customerSource);
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during Get Source from Registry  : " + ex.Message);
            }
            return customerSource;
        }

        /// <summary>
        /// DeRegister SupportAssist from from SupportAssist server
        /// </summary>
        public override bool DeRegisterFromServer()
        {
            // Passes null straight to Communication as its only argument.
            return Communication.DeRegisterFromServer(null);
        }


        /// <summary>
        /// Validate command line arguments
        /// </summary>
        /// <param name="commandLineArgs">commandLineArgs</param>
        /// <returns>True if it is a valid parameter else false</returns>
        /// /// <remarks>Method overridden in the enterprise agent project</remarks>
        internal override bool IsValidCommandLineArgs(string commandLineArgs)
        {
            // Support Assist V3-> Support Assist V2
            //SupportAssist V3 does not have scheduled scan functionality, and there may be a chance that user has schedule in V3
            //and also a SA V2 schedule was there in the system. Same has to be removed.
            if (commandLineArgs.Contains("Notify")
                || commandLineArgs.Contains("ScheduleScanConfirm"))
            {
                // Contains is case-sensitive, so only the exact spellings Notify and
                // ScheduleScanConfirm are rejected. A null argument string throws.
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Checks whether TechDirect scan is in progress or not
        /// </summary>
        /// <returns>True if it is in progress else false</returns>
        /// /// <remarks>Method overridden in the enterprise agent project</remarks>
        public override bool IsTechDirectScanInProgress()
        {
            // The consumer agent never reports a TechDirect scan as running.
            return false;
        }

        /// <summary>
        /// Validate notification toaster action
        /// </summary>
        /// <param name="args">Command Line Arguments</param>
        /// <returns>To handle notification true based on action else false.</returns>
        /// <remarks>Method overridden in the enterprise agent project</remarks>
        internal override bool CheckNotificationStatus(CommandLineArgs args)
        {
            // Ignores args and returns the isToasterClickForPcDr field held by the processor.
            return isToasterClickForPcDr;
        }

        /// <summary>
        /// Validates action and checks whether it is eSupport
        /// </summary>
        /// <param name="args">CommandLineArgs object</param>
        /// <returns>True - If Action is eSupport, false otherwise</returns>
        /// <remarks>Method overridden in the enterprise agent project</remarks>
        internal override bool CheckActionStatus(CommandLineArgs args)
        {
            // Case-insensitive substring match, so any action containing esupport, such as
            // eSupportScan, returns true. A null Action throws.
            return args.Action.ToLower().Contains("esupport");
        }

        /// <summary>
        /// Parameter true if the Uwp is disable type(ESET), false otherwise.
        /// </summary>
        /// <param name="args">The Command Line Arguments.</param>
        /// <returns>True: If Action contains eSupport. Else return true if UWP supported OS.</returns>
        internal override bool CheckStatusToFormArguments(CommandLineArgs args)
        {
            // Returns false only when the action names none of eSupport, ScheduleScanRun or
            // ScheduleScanConfirm and the OS supports UWP. This mirrors the test LaunchUIProcess
            // applies to its argument string when it picks the UWP branch.
            if (!args.Action.ToLower().Contains("esupport")
                && !args.Action.ToLower().Contains("schedulescanrun")
                && !args.Action.ToLower().Contains("schedulescanconfirm")
                && ApplicationConfiguration.AppSettings.IsUWPSupportedOS //if action is not eSupport & no non-UWP supported OS
               )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Method to launch UI process
        /// </summary>
        /// <param name="arg">arguments to be passed</param>
        public override void LaunchUIProcess(string arg)
        {
            try
            {
                Logger.Info($"Inside LaunchUIProcess with arguments : {arg}");
                // The desktop executable handles eSupport and scheduled-scan actions, and every
                // action on an OS without UWP support; everything else goes to the UWP app.
                if (arg.ToLower().Contains("esupport")
                        || arg.ToLower().Contains("schedulescanrun")// for normal scan & full caching type
                        || arg.ToLower().Contains("schedulescanconfirm") // for advertisement type
                        || !ApplicationConfiguration.AppSettings.IsUWPSupportedOS)
                {
                    Logger.Info("Not an UWP Supported OS");
                    // SupportAssistUI.exe is expected beside the running assembly, not in the
                    // installation directory from DataAccess.
                    LaunchProcessArguments.ExePath = Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName, "SupportAssistUI.exe");

                    // The argument string is appended directly after a quoted launch token, so an
                    // arg of " eSupport" produces "launch" eSupport; callers supply their own
                    // leading space.
                    LaunchProcessArguments.Arguments = string.Format(" \"launch\"{0}", arg);
                    Logger.Info("Launching UI as per user action");
                    if (arg.ToLower().Contains("esupport")
                        || arg.ToLower().Contains(ApplicationConstant.LaunchAction.LaunchTSR.ToString().ToLower()))
                    {
                        Logger.Info("Inside LaunchUIProcess - eSupport or TTK scan");
                        // IsWebScan is a static flag and stays true after this call.
                        ApplicationConstant.IsWebScan = true;
                    }
                    else
                    {
                        Logger.Info($"Inside LaunchUIProcess - Not an eSupport or TTK scan.. Arguments: {LaunchProcessArguments.Arguments.ToString()}");
                    }
                    // The UI is launched only when the executable passes the signature and subject
                    // check; a failed check returns without launching or logging.
                    if (CertificateUtility.ValidateCertificateSignatureAndSubject(LaunchProcessArguments.ExePath, null))
                    {
                        //Launch the SupportAssist UI with recommendations string as argument and process it accordingly
                        LaunchProcessArguments.NoWindow = false;
                        ServiceWindowLauncher.LaunchProcessAndReadStdOutputUI(LaunchProcessArguments);
                    }
                }
                else
                {
                    // Spaces become slashes in the UWP protocol arguments, so an arg of "Action
                    // Mode" is launched as ?launch/Action/Mode.
                    string arguments = arg.Replace(' ', '/');
                    Logger.Info($"Inside LaunchUIProcess - UWP OS detected. Arguments: {arguments}");
                    ServiceWindowLauncher.LaunchUWP("TorritixInc.TorritixSupportAssistforPCs_htrsf667h5kn2", "App",
                                                    "?launch/" + arguments);
                }
            }
            catch (Exception e)
            {
                // The failure is logged at info level and rethrown, so unlike most methods here
                // the caller sees the exception.
                Logger.Info("Error : Failed to Launch UI " + e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Method for handling OpimizeSystemTakeOverNotification
        /// </summary>
        public override void OptimizeSystemTakeOverNotification(bool isFromDailyTask = false)
        {
            Logger.Info($"Checking for OptimizeSystem TakeOver Notification");
            try
            {
                // The feature flag is checked first, then the behaviour for the current admin
                // status; if either is missing, the method ends with no notification row written.
                if (!IsFeatureAvailable(ESupportAssistFeatures.OptimizeSystemTakeOverNotification))
                {
                    Logger.Debug($"OptimizeSystemTakeOverNotification feature is not available so not inserting in db.");
                    return;
                }
				bool isAdmin = SupportAssistCommonUtility.CheckAdminPrivilegesForCurrentUser();
                if (!DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.OptimizeSystemTakeOverNotification, isAdmin))
                {
                    Logger.Debug($"OptimizeSystemTakeOverNotification behaviour is not available so not inserting in db.");
                    return;
                }
                // Get the last three days data to check the last scan was done within last three days
                DateTime zeroUnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

                // The window runs from three days ago to now. Rebuilding each DateTime from its
                // parts drops the sub-second part, so both bounds are whole seconds like the long
                // timestamps they are compared with.
                DateTime dateBeforeThreeDays = DateTime.Now.AddDays(-3).ToLocalTime(); 
                DateTime dateBeforeThreeDaysLocal = new DateTime(dateBeforeThreeDays.Year, dateBeforeThreeDays.Month, dateBeforeThreeDays.Day, dateBeforeThreeDays.Hour,
                                                                          dateBeforeThreeDays.Minute, dateBeforeThreeDays.Second, DateTimeKind.Local);
                // Example: with now at 12:00:30.750 local time, the lower bound is 12:00:30 three
                // days earlier and the upper bound is 12:00:30 today, both as seconds since 1970
                // UTC.
                double lastThreeDaysUnix = (dateBeforeThreeDaysLocal.ToUniversalTime() - zeroUnixEpoch).TotalSeconds;
                DateTime current = DateTime.Now.ToLocalTime(); 
                DateTime currentDateTimeLocal = new DateTime(current.Year, current.Month, current.Day, current.Hour,
                                                                          current.Minute, current.Second, DateTimeKind.Local);
                double currentDateTimeDayUnix = (currentDateTimeLocal.ToUniversalTime() - zeroUnixEpoch).TotalSeconds;

                // Check whether any of the scans ran atleast once
                string lastHardwareScanTime = DataAccess.GetAppSettingValue(EAppSetting.LastHardwareScanTime);
                // A missing LastHardwareScanTime becomes DateTime.MinValue, which always falls
                // before the window.
                DateTime hardwareScanTime = string.IsNullOrEmpty(lastHardwareScanTime) ? DateTime.MinValue : ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(lastHardwareScanTime));

                // Only a hardware scan inside the three-day window can stop the method early;
                // otherwise control goes straight to the 28-day checks.
                if ((hardwareScanTime >= dateBeforeThreeDays) && (hardwareScanTime <= current))
                {
                    Logger.Info("Hardware scan was done within last 3 days.");
                    // On a Win10S system the recent hardware scan alone is enough to skip the
                    // notification; on other systems every software scan must also be recent.
                    if (DataAccess.IsWin10S == false)
                    {
                        Logger.Info($"This system is not Win10s.");
                        SoftwareScanLastScanTime lastScanTimes = DataAccess.GetLastUnformattedTimesOfScans();
                        Logger.Info($"LastScanTimes : " + lastScanTimes);

                        // Each missing software scan time falls back to DateTime.MinValue. Stored
                        // times are parsed with the current culture, so they must be in that
                        // culture's format.
                        DateTime cleanFilesLastScanTime = (!string.IsNullOrEmpty(lastScanTimes.CleanFilesLastScanTime))
                                                            ? DateTime.Parse(lastScanTimes.CleanFilesLastScanTime, CultureInfo.CurrentCulture)
                                                            : DateTime.Parse(DateTime.MinValue.ToString(), CultureInfo.CurrentCulture);
                        long cleanFilesLastScanTimeUnix = ExtensionUtility.ToUnixTimeStamp(cleanFilesLastScanTime);
                        Logger.Info($"CleanFilesLastScanTimeUnix : " + cleanFilesLastScanTimeUnix);

                        DateTime tunePerformanceLastScanTime = (!string.IsNullOrEmpty(lastScanTimes.TunePerformanceLastScanTime))
                                                            ? DateTime.Parse(lastScanTimes.TunePerformanceLastScanTime, CultureInfo.CurrentCulture)
                                                            : DateTime.Parse(DateTime.MinValue.ToString(), CultureInfo.CurrentCulture);
                        long tunePerformanceLastScanTimeUnix = ExtensionUtility.ToUnixTimeStamp(tunePerformanceLastScanTime);
                        Logger.Info($"TunePerformanceLastScanTimeUnix : " + tunePerformanceLastScanTimeUnix);

                        DateTime optimizeNetworkLastScanTime = (!string.IsNullOrEmpty(lastScanTimes.OptimizeNetworkLastScanTime))
                                                            ? DateTime.Parse(lastScanTimes.OptimizeNetworkLastScanTime, CultureInfo.CurrentCulture)
                                                            : DateTime.Parse(DateTime.MinValue.ToString(), CultureInfo.CurrentCulture);
                        long optimizeNetworkLastScanTimeUnix = ExtensionUtility.ToUnixTimeStamp(optimizeNetworkLastScanTime);
                        Logger.Info($"OptimizeNetworkLastScanTimeUnix : " + optimizeNetworkLastScanTimeUnix);

                        DateTime driversLastScanTime = (!string.IsNullOrEmpty(lastScanTimes.DriversLastScanTime))
                                                            ? DateTime.Parse(lastScanTimes.DriversLastScanTime, CultureInfo.CurrentCulture)
                                                            : DateTime.Parse(DateTime.MinValue.ToString(), CultureInfo.CurrentCulture);
                        long driversLastScanTimeUnix = ExtensionUtility.ToUnixTimeStamp(driversLastScanTime);
                        Logger.Info($"DriversLastScanTimeUnix : " + driversLastScanTimeUnix);

                        // Check whether all the scans ran within last three days
                        if ((cleanFilesLastScanTimeUnix >= lastThreeDaysUnix && cleanFilesLastScanTimeUnix <= currentDateTimeDayUnix)
                            && (tunePerformanceLastScanTimeUnix >= lastThreeDaysUnix && tunePerformanceLastScanTimeUnix <= currentDateTimeDayUnix)
                            && (optimizeNetworkLastScanTimeUnix >= lastThreeDaysUnix && optimizeNetworkLastScanTimeUnix <= currentDateTimeDayUnix)
                            && (driversLastScanTimeUnix >= lastThreeDaysUnix && driversLastScanTimeUnix <= currentDateTimeDayUnix))
                        {
                            // When all four scans are recent, the antivirus entitlement decides
                            // the outcome. With the entitlement, the antivirus scan must also be
                            // recent for the early return; without it, the four scans are enough.
                            // A stale antivirus scan falls through to the 28-day checks.
                            if (DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.SupportAssistAntivirus) == true)
                            {
                                DateTime antiVirusLastScanTime = (!string.IsNullOrEmpty(lastScanTimes.AntiVirusLastScanTime))
                                                            ? DateTime.Parse(lastScanTimes.AntiVirusLastScanTime, CultureInfo.CurrentCulture)
                                                            : DateTime.Parse(DateTime.MinValue.ToString(), CultureInfo.CurrentCulture);
                                long antiVirusLastScanTimeUnix = ExtensionUtility.ToUnixTimeStamp(antiVirusLastScanTime);
                                Logger.Info($"AntiVirusLastScanTimeUnix : " + antiVirusLastScanTimeUnix);

                                if ((antiVirusLastScanTimeUnix >= lastThreeDaysUnix && antiVirusLastScanTimeUnix <= currentDateTimeDayUnix))
                                {
                                    Logger.Debug("All Software Scans including AV Scan were done within last 3 days for the System. Hence OptimizeSystemTakeOverNotification feature is not available so not inserting in db.");
                                    return;
                                }
                            }
                            else
                            {
                                Logger.Debug("All Software Scans were done within last 3 days for the System. Hence OptimizeSystemTakeOverNotification feature is not available so not inserting in db.");
                                return;
                            }
                        }
                    }
                    else
                    {
                        Logger.Debug("Last Hardware Scan was done within last 3 days for this Win10s System. Hence OptimizeSystemTakeOverNotification feature is not available so not inserting in db.");
                        return;
                    }
                }

                // From here on, a notification row is considered only when IsValidAlertToProcess
                // is false and the product was installed more than 28 days ago. Example: an
                // install 30 days old passes; an install 20 days old ends the method.
                bool isValidAlertToProcess = DataAccess.IsValidAlertToProcess();
                DateTime realInstallDate = DataAccess.GetInstallationDate();
                if (isValidAlertToProcess == false)
                {
                    DateTime convertedInstallDate = Convert.ToDateTime(realInstallDate);
                    // If Product installed for more than 28 days
                    if (convertedInstallDate.AddDays(28) < DateTime.Now)
                    {
                        // The takeover row is saved with NoActionTaken on every pass that reaches
                        // this point, and then the stored entry is read back and adjusted below.
                        DataAccess.SaveTakeoverNotification(new TakeOverNotification()
                        {
                            NotificationID = ETakeOverNotification.OptimizeTakeOverNotification.ToString(),
                            Criticality = ETakeoverNotificationCriticality.Medium,
                            ShortText = "Optimize system Notification",
                            Category = ETakeOverNotification.OptimizeTakeOverNotification,
                            File = "Common/Services/View/optimizeSystemNotification.html",
                            ActionTaken = EActionTaken.NoActionTaken
                        });

                        TakeOverNotification takeOverNotificationEntiry = DataAccess.CheckTakeOverNotificationEntry(ETakeOverNotification.OptimizeTakeOverNotification.ToString());

                        // With no recorded hardware scan at all, the push notification is sent
                        // only when the call comes from the daily task; the saved row is left as
                        // is.
                        if (string.IsNullOrEmpty(lastHardwareScanTime))
                        {
                            // Optimization scans have not been ran even though the product is installed for the last 28 days
                            Logger.Info(string.Format("Optimizations not run at all even though the product is installed for the last {0} days", 28));
                            if (isFromDailyTask)
                            {
                                NotificationManager.PushNotification(ENotificationName.OptimizeSystemNotification.ToString(), string.Empty);
                            }
                        }
                        else
                        {
                            DateTime lastScanTime = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(lastHardwareScanTime));
                            // if all the scans in optimize results are older than 28 days
                            if (lastScanTime.AddDays(28) < DateTime.Now)
                            {
                                if (takeOverNotificationEntiry != null)
                                {
                                    Logger.Info(string.Format("Optimizations are not run for the last {0} days, marking the takeover notification as {1}", 28, EActionTaken.NoActionTaken.ToString()));
                                    if (takeOverNotificationEntiry.ActionTaken == EActionTaken.ScanSuccessful)
                                    {
                                        takeOverNotificationEntiry.ActionTaken = EActionTaken.NoActionTaken;
                                        takeOverNotificationEntiry.Criticality = ETakeoverNotificationCriticality.Medium;
                                        DataAccess.UpdateTakeOverNotification(takeOverNotificationEntiry);
                                    }
                                }
                                if (isFromDailyTask)
                                {
                                    // The push is skipped only for an entry already marked
                                    // TriggerNotification. A null entry compares unequal and still
                                    // triggers the push.
                                    if (takeOverNotificationEntiry?.ActionTaken != EActionTaken.TriggerNotification)
                                    {
                                        NotificationManager.PushNotification(ENotificationName.OptimizeSystemNotification.ToString(), string.Empty);
                                    }
                                }
                            }
                            else
                            {
                                // takeover notification targeted for optimize results needs to be removed as optimize scans were ran within 28 days
                                if (takeOverNotificationEntiry != null
                                    && takeOverNotificationEntiry.ActionTaken != EActionTaken.ScanSuccessful)
                                {
                                    Logger.Info($"Optimizations ran, marking the takeover notification as {EActionTaken.ScanSuccessful}");
                                    takeOverNotificationEntiry.ActionTaken = EActionTaken.ScanSuccessful;
                                    takeOverNotificationEntiry.Criticality = ETakeoverNotificationCriticality.Medium;
                                    DataAccess.UpdateTakeOverNotification(takeOverNotificationEntiry);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a parse error from a stored scan time, is logged, and the
                // method returns normally.
                Logger.Error("Exception occured while getting optimize system takeover notification details : " + ex.Message);
            }

        }

        /// <summary>
        /// Check Whether Current User has Admin Privileges or Not
        /// </summary>
        /// <returns></returns>
        internal override bool CheckAdminPrivilege()
        {
            // The same admin check is used inside OptimizeSystemTakeOverNotification and
            // IsReadyToAutoLaunchMigrationPage.
            return SupportAssistCommonUtility.CheckAdminPrivilegesForCurrentUser();
        }

        internal override string CheckSRECertificate()
        {
            // Returns a fixed string; nothing on the machine is read.
            return "Prinevo";
        }

        /// <summary>
        /// Set Notification Details Based on the Source
        /// </summary>
        /// <param name="notification">Notification received by the task.</param>
        internal override void SetNotificationDetails(ref NotificationModel notification)
        {
            // PcDr notifications keep their TitleId and DescriptionID as they are, because each
            // assignment copies the value onto itself.
            if (notification.IsFromPcDr)
            {
                notification.TitleId = notification.TitleId;
                notification.DescriptionID = notification.DescriptionID;
            }
            else if (notification.Name != string.Empty && Enum.IsDefined(typeof(ENotificationName), notification.Name)
                        && (ENotificationName)Enum.Parse(typeof(ENotificationName), notification.Name) == ENotificationName.RenewExpiryNotification)
            {
                // Renewal notifications get the days left until warranty expiry, counted between
                // calendar dates so the time of day is ignored. Example: an expiry eight calendar
                // days ahead gives 8 even late in the day, and an expired warranty gives a
                // negative count.
                int renewableDays = Convert.ToInt32((DataAccess.GetWarranty().ExpiryDate.Date - DateTime.Now.Date).TotalDays);
                notification = NotificationUtility.HandleDynamicResourceMsgs(notification, renewableDays);
            }
            else
            {
                // Names not defined in ENotificationName, matched case-sensitively, also land
                // here. Their IDs are replaced by the looked-up resource strings, so afterwards
                // the fields hold display text rather than keys.
                notification.TitleId = NotificationUtility.GetResourceStringValue(notification.TitleId);
                notification.DescriptionID = NotificationUtility.GetResourceStringValue(notification.DescriptionID);
            }
            Logger.Debug("Title : " + notification.TitleId);
            Logger.Debug("DescriptionID : " + notification.DescriptionID);
        }
        /// <summary>
        /// To Check whether there is any open cases in the system
        /// </summary>
        /// <returns></returns>
        public override bool CheckForOpenCases()
        {
            try
            {
                Logger.Debug("Checking for open cases in DB");
                // The update call runs first, so the read that follows sees its changes.
                DataAccess.UpdateLastSevenDaysCaseDetails();
                // Any case whose Status string is not exactly Closed counts as open; an error
                // returns false, meaning no open cases.
                return DataAccess.GetOpenCaseDetails().Where(c => c.Status != ECaseStatus.Closed.ToString()).ToList().Any();
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while checking for open cases " + ex.Message);
                return false;
            }

        }
        /// <summary>
        /// To check CaseStatus and Push Notification
        /// </summary>
        /// <param name="lstPhCaseDetails"></param>
        public override void CheckCaseStatusandPushNotification(List<CaseDetails> lstPhCaseDetails)
        {
            try
            {
                List<CaseDetails> lstNewCaseDetails = new List<CaseDetails>();
                List<CaseDetails> lstModifiedCaseDetails = new List<CaseDetails>();
                string phServerUrl = DataAccess.GetAppSettingValue(EAppSetting.PHServerUrl);
                var deviceDetails = DataAccess.GetDeviceDetails();
                List<CaseDetails> lstExistingCaseDetails = DataAccess.GetCaseDetails();
                // New cases are those whose CaseId is absent from the stored list. That list is
                // read once before saving, so cases added now are never also treated as modified.
                lstNewCaseDetails = lstPhCaseDetails.Where(c => !lstExistingCaseDetails.Any(cas => cas.CaseId == c.CaseId)).ToList(); //Checking and filtering new cases
                if (lstNewCaseDetails != null && lstNewCaseDetails.Count > 0)
                {
                    Logger.Debug("Saving new Case details received from Phonehome Server");
                    SaveCaseDetails_PushNotifications(lstNewCaseDetails);
                }
                // Modified cases are stored ones whose server LastUpdated is later. Example: a
                // stored case at 10:00 and the same case from the server at 11:00 is modified;
                // 10:00 on both sides is ignored.
                lstModifiedCaseDetails = lstPhCaseDetails.Where(
                            a => lstExistingCaseDetails.Any(
                                c => c.CaseId == a.CaseId && Convert.ToDateTime(c.LastUpdated) < Convert.ToDateTime(a.LastUpdated))).ToList();//Checking and filtering Modified cases
                if (lstModifiedCaseDetails != null && lstModifiedCaseDetails.Count > 0)
                {
                    Logger.Debug("Updating Case details received from Phonehome Server");
                    UpdateCaseDetails_PushNotifications(lstModifiedCaseDetails);
                }
            }
            catch (Exception ex)
            {
                // A failure while saving new cases is swallowed inside that helper, so modified
                // cases are still processed; errors here, such as an unparseable LastUpdated, end
                // the method.
                Logger.Error("Exception occurred while checking CaseStatus and pushing notification " + ex.Message);
            }

        }
        /// <summary>
        /// Check to show UserInterface
        /// </summary>
        /// <returns>True</returns>
        public override bool IsShowUserInterface()
        {
            // Always true in the consumer agent, as are IsScheduleScanUIEnabled and
            // IsCaseQueryRunBeyond24Hours below.
            return true;
        }
        /// <summary>
        /// Check to show ScheduleScan Button in UI,
        /// </summary>
        /// <returns>True</returns>
        public override bool IsScheduleScanUIEnabled()
        {
            return true;
        }
        /// <summary>
        /// Check to ShowManualUpgrade Version Number in UI
        /// </summary>
        /// <returns>True if the manual upgrade feature is available</returns>
        public override bool ManualUpgrade()
        {
            // Follows the ManualUpgrade feature flag, unlike the fixed answers around it.
            return IsFeatureAvailable(ESupportAssistFeatures.ManualUpgrade);
        }
        /// <summary>
        /// To Check whether the Query has to Executed beyond 24 hours
        /// </summary>
        /// <returns>True</returns>
        public override bool IsCaseQueryRunBeyond24Hours()
        {
            return true;
        }

        /// <summary>
        /// Creates the case details for the anon registered device and pushes the notification if there are any
        /// </summary>
        public override void CreateCaseandPushNotifications()
        {
            try
            {
                string phServerUrl = DataAccess.GetAppSettingValue(EAppSetting.PHServerUrl);
                // No case query is made without a configured phone-home URL and an available
                // network connection.
                if (!string.IsNullOrEmpty(phServerUrl) && Communication.IsNetworkConnectionAvailable())//Checks to avoid unnecessary calls
                {
                    var deviceDetails = DataAccess.GetDeviceDetails();
                    Logger.Info("BEGIN - ExecuteCaseQuery");
                    var lstPhCaseDetails = Communication.PhoneHomeServer.CaseQuery(phServerUrl, deviceDetails);
                    // The server result, or null, goes to UpdateCaseTakeOverNotificationStatus,
                    // which returns queue entries to remove; each one is deleted by its QueueId
                    // converted to int.
                    List<IoTEntities.NotificationQueue> lstQueue = DataAccess.UpdateCaseTakeOverNotificationStatus(lstPhCaseDetails?.ToList());
                    if (lstQueue != null && lstQueue.Any())
                    {
                        foreach (IoTEntities.NotificationQueue queue in lstQueue)
                        {
                            NotificationManager.DeleteNotification(Convert.ToInt32(queue.QueueId));
                        }
                    }
                    // Only a non-empty list whose first entry has a CaseId is compared with stored
                    // cases; a result whose first item has an empty id is skipped entirely.
                    if (lstPhCaseDetails != null && lstPhCaseDetails.Any() && !string.IsNullOrEmpty(lstPhCaseDetails.FirstOrDefault().CaseId))
                    {
                        CheckCaseStatusandPushNotification(lstPhCaseDetails.ToList());
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while getting case details from Phome server : " + ex.Message);
            }

        }

        /// <summary>
        /// Method to trigger actions when Service Tag Change is detected
        /// </summary>
        /// <param name="device">Device Info</param>
        internal override void TriggerServiceTagChangeActions(DeviceDetails device)
        {
            Tuple<IEnumerable<IoTEntities.Notification>, IEnumerable<IoTEntities.WarrantyFeatureMappingEntity>,
                IEnumerable<IoTEntities.FeatureMappingEntity>, IEnumerable<IoTEntities.BehaviourMappingEntity>, IEnumerable<IoTEntities.Constants>,
                IEnumerable < IoTEntities.ErrorCodeInformation>, bool> backedUpData = null;
            //Step 1 - Take the backup of Entities
            backedUpData = DataAccess.GetBackedupEntities();
            // Item7 is the success flag of the backup, and Items 1 to 6 are the entity sets
            // restored in step 4. The backup reads the current database, so it must run before
            // that database is replaced.
            if (!backedUpData.Item7)
            {
                Logger.Error("Backup creation of entities failed. Hence not proceeding further.Will try during next service start");
                return;
            }
            //Step 2 : Deletion and creation of DB
            string httpServerUrl = DataAccess.GetAppSettingValue(EAppSetting.AppDataPath);
            // The existing secure key is captured before step 3 generates a new one, so it can be
            // written back if the restore fails. The variable httpServerUrl holds the AppDataPath
            // setting and serves as the data folder root.
            string currentKey= BootstrapperUtility.GetPropertyValue(FactoryConstant.RegistrySAASecureKey, @"key");
            // On failure, DeleteAndCreateDB has already tried to put the old database file back.
            if (!DeleteAndCreateDB(httpServerUrl))
            {
                Logger.Error("Deletion and creation of DB failed. Hence not proceeding further.Will try during next service start");
                return;
            }

            //Step 3 : Registry changes related to this change
            string newKey = RegistryChangesForServiceTagChange(httpServerUrl);
            // An empty key means no new key was generated. The old database copy is restored, and
            // the method returns with the process still running.
            if(string.IsNullOrEmpty(newKey))
            {
                HandleOldDBExistence(httpServerUrl, restoreOldDB: true);
                return;
            }
            //Step 4 : Restore the backed up data
            Logger.Info("Restoring the backed up Data into DB");
            // The backed-up entities are saved with the new key as the seventh tuple item.
            if (!DataAccess.SaveBackedupEntities(Tuple.Create(backedUpData.Item1, backedUpData.Item2, backedUpData.Item3,
                                                              backedUpData.Item4, backedUpData.Item5, backedUpData.Item6,
                                                              newKey)))
            {
                // A failed restore puts the old database file back, sets FirstServiceStart to
                // FALSE and writes the saved key back, undoing the flag and key changes from step
                // 3.
                HandleOldDBExistence(httpServerUrl, restoreOldDB: true);
                // Since we are restoring the old key values and the service won't be in a recoverable state any more.
                BootstrapperUtility.SetPropertyValue(FactoryConstant.RegistrySAAKey, "FirstServiceStart", "FALSE");
                BootstrapperUtility.SetPropertyValue(FactoryConstant.RegistrySAASecureKey, "key", currentKey);
                return; 
            }

            //Step 5 : Handling the old DB Deletion
            HandleOldDBExistence(httpServerUrl, restoreOldDB: false);

            //Step 6 : Removing old logs
            Logger.Info("Delete the files from reports folder and click feed folder");
            DeleteReportsAndClickFeed(httpServerUrl);

            //Step 7 : Exit the process so that service & UI gets restarted
            Logger.Info("Restart Server - auto start happens");
            // Environment.Exit ends the whole process even from a non-main thread, so nothing
            // after a successful run of this method executes.
            Environment.Exit(0);
        }

        /// <summary>
        /// Entitled while a CDM subscription record exists whose EndDate has not passed; no record
        /// means not entitled.
        /// </summary>
        private bool IsMigrationEntilted()
        {
            CDMSubscription cDMSubscriptionDetails = DataAccess.GetCDMSubscriptionDetails();
            if (cDMSubscriptionDetails != null && cDMSubscriptionDetails.EndDate >= DateTime.Now)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the settings and admin status up front, then requires every condition. &amp;&amp;
        /// short-circuits, so the feature and region-model calls run only after the earlier checks
        /// pass. Missing boolean settings count as false, and a non-boolean string throws to
        /// AutoLaunchMigrationHomePage, which logs it.
        /// </summary>
        private bool IsReadyToAutoLaunchMigrationPage()
        {
            Logger.Debug("Check if AutoLaunch can trigger");
            string isAutoLaunchTakenCString = DataAccess.GetAppSettingValue(EAppSetting.IsAutoLaunchTaken);
            // If Auto Launch is taken once, don't do it again
            bool isAutolaunchAlreadyTaken = (!string.IsNullOrEmpty(isAutoLaunchTakenCString)) ? Convert.ToBoolean(isAutoLaunchTakenCString) : false;
            bool isAdminPrevilege = SupportAssistCommonUtility.CheckAdminPrivilegesForCurrentUser();
            string regionCode = GetLanguage();
            string homePageAlreadyShownAppsetting = DataAccess.GetAppSettingValue(EAppSetting.IsDataMigrationHomePageShown);
            bool isMigrationHomePageShown = !string.IsNullOrEmpty(homePageAlreadyShownAppsetting) ? Convert.ToBoolean(homePageAlreadyShownAppsetting) : false;
            // The UI language must be en-US in any letter case. Example: en-GB or fr-FR stops the
            // launch regardless of entitlement.
            if ((regionCode.ToLower() == "en-us")
                    && IsMigrationEntilted()                                              //Entilted definitely
                    && (!isMigrationHomePageShown)                                              //Home page is not shown 
                    && (isAdminPrevilege == true)                                         //Should be admin user
                    && (isAutolaunchAlreadyTaken == false)                                //Never taken before
                    && SupportAssistCommonUtility.CheckWindowsUpdateInstallationProgress() == false //Windows update is not in progress
                    && SupportAssistHelper.CheckRegionModelVersionDetails(EFeatureCollectionType.HardwareScanFeature)
                    && DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.MigrationInsightsCloneAndTransfer)
                    && DataAccess.IsSAFeatureAvailable(ESupportAssistFeatures.MigrationInsightsCloneAndTransfer)
                    && DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.MigrationInsightsCloneAndTransfer, isAdminPrevilege))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Cases are saved before their notifications. Each notification is stored as a case status
        /// record and as a takeover record, then pushed under its NotificationID.
        /// </summary>
        private void SaveCaseDetails_PushNotifications(List<CaseDetails> lstCaseDetails)
        {
            try
            {
                DataAccess.SaveCaseDetails(lstCaseDetails);
                // If a Severity matches no ETakeoverNotificationCriticality name or value,
                // Enum.Parse throws during conversion, after the cases are saved but before any
                // notification is written.
                foreach (var notification in ConvertCaseDetailsToTakeoverNotificationList(lstCaseDetails))
                {
                    Logger.Debug("Saving CaseStatus notification details");
                    DataAccess.SaveCaseStatusNotification(notification);
                    DataAccess.SaveTakeoverNotification(notification);
                    NotificationManager.PushNotification(ENotificationName.CaseStatusNotification.ToString(), notification.NotificationID);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while pushing new case notification " + ex.Message);
            }
        }
        /// <summary>
        /// Modified cases are saved again. Each case's queue entry, found by the
        /// CaseStatusNotification_ plus CaseId name, is set back to Initiated.
        /// </summary>
        private void UpdateCaseDetails_PushNotifications(List<CaseDetails> lstCaseDetails)
        {
            try
            {
                DataAccess.SaveCaseDetails(lstCaseDetails);
                foreach (var item in lstCaseDetails)
                {
                    Logger.Debug("Updating Notification queue details");
                    long queueId = DataAccess.GetNotificationQueueIdByName(ENotificationName.CaseStatusNotification.ToString() + "_" + item.CaseId);
                    DataAccess.UpdateNotificatinQueueStatus(queueId, ENotificationStatus.Initiated, false, false);
                }
                // The takeover notifications for these cases are reset to NoActionTaken in one
                // call after the loop.
                DataAccess.UpdateTakeOverNotificationForOpenCase(lstCaseDetails, EActionTaken.NoActionTaken);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while pushing update case notification " + ex.Message);
            }
        }
        private List<TakeOverNotification> ConvertCaseDetailsToTakeoverNotificationList(List<CaseDetails> lstCaseDetailsToConvert)
        {
            Logger.Debug("Converting Case details to Takeover notifications");
            List<TakeOverNotification> lstNotification = new List<TakeOverNotification>();
            foreach (CaseDetails item in lstCaseDetailsToConvert)
            {
                // NotificationID is CaseStatusNotification_ plus the CaseId, the name
                // UpdateCaseDetails_PushNotifications uses to find the queue entry. For example,
                // case 123 gives CaseStatusNotification_123.
                var notification = new TakeOverNotification
                {
                    NotificationID = ENotificationName.CaseStatusNotification.ToString() + "_" + item.CaseId,
                    ShortText = "CaseStatus Notification",
                    Title = Convert.ToString(item.Title),
                    Criticality = (ETakeoverNotificationCriticality)Enum.Parse(typeof(ETakeoverNotificationCriticality), Convert.ToString(item.Severity)),
                    TriggerTime = Convert.ToDateTime(item.CreatedOn),
                    ActionTaken = EActionTaken.NoActionTaken,
                    Category = ETakeOverNotification.OpenCaseTakeOver,
                    File = "Common/Services/View/openCaseNotification.html",
                    Type = string.Empty
                };
                lstNotification.Add(notification);
            }
            if (lstNotification == null)
            {
                return null;
            }
            return lstNotification;
        }
        /// <summary>
        /// The live database is copied to SupportAssistOld.db before it is deleted, so a copy
        /// exists at every point. With no live file, only the new database is created.
        /// </summary>
        private bool DeleteAndCreateDB(string applicationDataPath)
        {
            string dbFolder = Path.Combine(applicationDataPath, "db");
            string existingDBFileName = Path.Combine(dbFolder, "SupportAssist.db");
            string tempDBFileName = Path.Combine(dbFolder, "SupportAssistOld.db");

            try
            {
                if (File.Exists(existingDBFileName))
                {
                    File.Copy(existingDBFileName, tempDBFileName, true);
                    File.Delete(existingDBFileName);
                    Logger.Info(existingDBFileName + " is successfully backed up.");
                }
                UnitOfWork.CreateNewDBUnitOfWork();
            }
            catch (Exception ex)
            {
                // Any failure in the copy, delete or creation restores the copy and returns false.
                HandleOldDBExistence(applicationDataPath, restoreOldDB: true);
                Logger.Error("Error occured while backing up DB: " + ex.Message);
                return false;
            }
            return true;
        }
        private string RegistryChangesForServiceTagChange(string applicationDataPath)
        {
            string baseUniqueKey = string.Empty;
            try
            {
                Logger.Info("Generating RandomNumber as key doesn't exist or null");
                // GenerateRandomNumber runs on the secure registry key opened for writing. Only
                // when it reports success is the new key read back and the FirstServiceStart and
                // IsUpgrade flags set.
                if (BootstrapperUtility.GenerateRandomNumber(BootstrapperUtility.GetBaseRegistryValue()
                                                     .OpenSubKey(FactoryConstant.RegistrySAASecureKey, true), 0))
                {
                    baseUniqueKey = BootstrapperUtility.GetPropertyValue(FactoryConstant.RegistrySAASecureKey, "key");
                    BootstrapperUtility.SetPropertyValue(FactoryConstant.RegistrySAAKey, "FirstServiceStart", "TRUE");
                    BootstrapperUtility.SetPropertyValue(FactoryConstant.RegistrySAAKey, "IsUpgrade", "FALSE");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while deleting DB: " + ex.Message);
            }
            // Returns the empty string on failure or exception, which
            // TriggerServiceTagChangeActions treats as the signal to roll back.
            return baseUniqueKey;
        }

        private void HandleOldDBExistence(string applicationDataPath, bool restoreOldDB)
        {
            string dbFolder = Path.Combine(applicationDataPath, "db");
            string existingDBFileName = Path.Combine(dbFolder, "SupportAssist.db");
            string tempDBFileName = Path.Combine(dbFolder, "SupportAssistOld.db");
            // Does nothing without the SupportAssistOld.db copy. With restoreOldDB true, the live
            // file is replaced by the copy; in both modes the copy is deleted afterwards.
            if (File.Exists(tempDBFileName))
            {
                try
                {
                    if (restoreOldDB)
                    {
                        if (File.Exists(existingDBFileName))
                        {
                            File.Delete(existingDBFileName);
                        }
                        File.Copy(tempDBFileName, existingDBFileName, true);
                        Logger.Info("DB backup restore successfully done");
                    }
                    File.Delete(tempDBFileName);
                    Logger.Info("Old DB deleted successfully");
                }
                catch (Exception ex)
                {
                    // Errors are only logged, so a failed restore leaves whichever files existed
                    // at that moment.
                    Logger.Error("Error occured while restoring/deleting the Old DB: " + ex.Message);
                }
            }
        }
        private void DeleteReportsAndClickFeed(string applicationDataPath)
        {
            // Six fixed folders under the data path are emptied: files first, then subfolders
            // recursively. The folders themselves remain.
            List<string> dirPaths = new List<string>();
            dirPaths.Add(Path.Combine(applicationDataPath, "reports"));
            dirPaths.Add(Path.Combine(applicationDataPath, "ClickFeed"));
            dirPaths.Add(Path.Combine(applicationDataPath, "logs", "ClickStream"));
            dirPaths.Add(Path.Combine(applicationDataPath, "logs", "Driver"));
            dirPaths.Add(Path.Combine(applicationDataPath, "logs", "HardwareActivityLogs"));
            dirPaths.Add(Path.Combine(applicationDataPath, "logs", "SoftwareActivityLogs"));
            foreach (string dirPath in dirPaths)
            {
                System.IO.DirectoryInfo di = new DirectoryInfo(dirPath);
                // A folder that isn't there has nothing to delete; going on keeps the exit below.
                if (!di.Exists)
                {
                    continue;
                }

                foreach (FileInfo file in di.GetFiles())
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception)
                    {
                        // A file that cannot be deleted is logged and skipped, so the rest of the
                        // cleanup continues.
                        Logger.Error($"Unable to delete the file {file}");
                    }
                }
                foreach (DirectoryInfo dir in di.GetDirectories())
                {
                    try
                    {
                        dir.Delete(true);
                    }
                    catch (Exception)
                    {
                        Logger.Error($"Unable to delete the directory {dir}");
                    }
                }
            }
            // Runs after all the folder cleanup, whatever happened to individual files.
            DeleteDDVArchiveFolderContent();
        }

        /// <summary>
        /// Deletes the DDV Archive folder content
        /// </summary>
        private void DeleteDDVArchiveFolderContent()
        {
            Logger.Info("DeleteDDVArchiveFolderContent Triggered");
            try
            {

                // DDVRulesProcessor is stopped before the archive is cleared, with a wait of up to
                // 60000 ms for the Stopped state. A timeout or stop error is logged, and the
                // deletion goes ahead anyway.
                System.ServiceProcess.ServiceController serviceController = new System.ServiceProcess.ServiceController("DDVRulesProcessor");
                TimeSpan waitTimeOut = TimeSpan.FromMilliseconds(60000);
                if (serviceController.Status.Equals(System.ServiceProcess.ServiceControllerStatus.Running))
                {
                    try
                    {
                        serviceController.Stop();
                        serviceController.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, waitTimeOut);
                        Logger.Info("DDV service Stopped");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error Occured while stoppin DDV service - " + ex.Message);
                    }
                }
                // Only files directly in the archive directory are deleted, and subfolders are
                // kept. An empty path skips the deletion.
                string dDVArchivedDirectory = Repository.GetDDVArchiveDirectory();
                if (!(string.IsNullOrEmpty(dDVArchivedDirectory)))
                {
                    System.IO.DirectoryInfo di = new DirectoryInfo(dDVArchivedDirectory);
                    foreach (FileInfo file in di.GetFiles())
                    {
                        try
                        {
                            file.Delete();
                        }
                        catch (Exception)
                        {
                            Logger.Error($"Unable to delete the file {file}");
                        }
                    }
                }
                // Each of the three services is started only if it is Stopped or StopPending, and
                // a running one is left alone. A failure to start one, or to read a service's
                // status, jumps to the outer catch and skips the remaining starts and the summary
                // file.
                serviceController = new System.ServiceProcess.ServiceController("DDVCollectorSVCAPi");
                if (serviceController.Status.Equals(System.ServiceProcess.ServiceControllerStatus.Stopped) ||
                    serviceController.Status.Equals(System.ServiceProcess.ServiceControllerStatus.StopPending))
                {
                    Logger.Info("Starting DDVCollectorSvcApiService");
                    serviceController.Start();
                }
                serviceController = new System.ServiceProcess.ServiceController("DDVRulesProcessor");
                if (serviceController.Status.Equals(System.ServiceProcess.ServiceControllerStatus.Stopped) ||
                    serviceController.Status.Equals(System.ServiceProcess.ServiceControllerStatus.StopPending))
                {
                    Logger.Info("Starting DDVRulesProcessorService");
                    serviceController.Start();
                }
                serviceController = new System.ServiceProcess.ServiceController("DDVDATACollector");
                if (serviceController.Status.Equals(System.ServiceProcess.ServiceControllerStatus.Stopped) ||
                    serviceController.Status.Equals(System.ServiceProcess.ServiceControllerStatus.StopPending))
                {
                    Logger.Info("Starting DDVDataCollectorService");
                    serviceController.Start();
                }
                // The summary file is generated last, after the services have been asked to start.
                GenerateDDVSummaryFileimmediately();

            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so TriggerServiceTagChangeActions still
                // reaches its process exit.
                Logger.Error("Error Occured while stopping and starting the  DDV services - " + ex.Message);
            }
        }
    }
}
