/*
 * Answers the UI's questions about which features to show, which consent and anti-malware options
 * apply, where activity logs live and whether the system holds an active software support
 * subscription. Entitlement, behaviour and app-setting answers come from the injected data access
 * layer, combined with the current user's admin status. Other answers are fixed values, constants
 * or a pass-through of the argument. The three dependencies are set by Unity property injection,
 * so they are unset until the instance is resolved through the container. Exceptions are caught
 * and logged only in the feature map and the toolkit log copy; the other methods let them
 * propagate.
 */
using System;
using System.IO;
using System.Linq;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.SupportAssistHandlers.Models;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Unity;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Newtonsoft.Json;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Several members give fixed answers (true, ClientSource.UI, the argument passed in), so
    /// callers through the interface get the same result regardless of system state.
    /// </summary>
    public class ConsumerHandlerUtilityHelper : IHandlerUtilityHelper
    {
        /// <summary>
        /// Static logger shared by every instance of this helper.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ConsumerHandlerUtilityHelper), "");

        /// <summary>
        /// Filled by Unity after construction; backs the entitlement, behaviour, feature and
        /// app-setting lookups used throughout this class.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Supplies the UI-launch flag and the software-scan metadata used when building toolkit
        /// activity logs.
        /// </summary>
        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        /// <summary>
        /// Used only for the region and model check behind chat availability.
        /// </summary>
        [Dependency]
        public ISupportAssistHelper SupportAssistHelper { get; set; }

        /// <summary>
        /// Gets the features based on privileges.
        /// </summary>
        /// <returns></returns>
        public FeaturesBasedOnPrivilege GetFeaturesBasedOnPrivilege()
        {
            // Created before the try so a failure part-way through still returns an object: flags
            // set before the exception keep their values, and the rest keep whatever the type
            // initialises them to.
            FeaturesBasedOnPrivilege featuresBasedOnPrivilege = new FeaturesBasedOnPrivilege();
            Logger.Info("Retrieving the features based on the privilege");
            try
            {
                // Read once and applied to five features below (drivers and downloads, clean
                // files, tune performance, optimize network, virus and malware), which are turned
                // off in S mode even when the behaviour is allowed for the user.
                bool iswin10SMode = DataAccess.IsWin10S;
                // Computed once and passed to every behaviour check so all flags agree on one
                // privilege level; the same value is returned to the UI in IsAdmin.
                bool IsAdmin = SupportAssistCommonUtility.CheckAdminPrivilegesForCurrentUser();
                featuresBasedOnPrivilege.GetDriversAndDownloads = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.GetDriversAndDownloads, IsAdmin) && !iswin10SMode;
                featuresBasedOnPrivilege.ScanHardware = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.ScanForHardwareOnlyInUI, IsAdmin);
                featuresBasedOnPrivilege.CleanFiles = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.CleanFiles, IsAdmin) && !iswin10SMode;
                featuresBasedOnPrivilege.TunePerformance = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.TunePerformance, IsAdmin) && !iswin10SMode;
                featuresBasedOnPrivilege.OptimizeNetwork = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.OptimizeNetwork, IsAdmin) && !iswin10SMode;
                featuresBasedOnPrivilege.VirusMalware = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.VirusMalware, IsAdmin) && !iswin10SMode;
                featuresBasedOnPrivilege.ComponentScan = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.ComponentScan, IsAdmin);
                featuresBasedOnPrivilege.StressScan = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.StressScan, IsAdmin);
                featuresBasedOnPrivilege.BSOD = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.BSOD, IsAdmin);
                featuresBasedOnPrivilege.InternetIssues = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.InternetIssues, IsAdmin);
                featuresBasedOnPrivilege.StorageSpace = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.StorageSpace, IsAdmin);
                featuresBasedOnPrivilege.SystemActivityHistory = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.SystemActivityHistory, IsAdmin);
                featuresBasedOnPrivilege.ContactOption = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.ContactOption, IsAdmin);
                featuresBasedOnPrivilege.OpenSupportRequest = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.OpenSupportRequest, IsAdmin);
                featuresBasedOnPrivilege.SendFilestoTechSupport = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.SendFilestoTechSupport, IsAdmin);
                featuresBasedOnPrivilege.UploadLogFiles = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.UploadLogFiles, IsAdmin);
                featuresBasedOnPrivilege.StartTorritixConnectSession = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.StartTorritixConnectSession, IsAdmin);
                featuresBasedOnPrivilege.Registration = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.Registration, IsAdmin);
                // The TTK flag is driven by the TroubleShoot feature key, not by a key of the same
                // name.
                featuresBasedOnPrivilege.TTK = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.TroubleShoot, IsAdmin);
                featuresBasedOnPrivilege.Settings = DataAccess.IsBehaviourAvailable (ESupportAssistFeatures.Settings, IsAdmin);
                featuresBasedOnPrivilege.IsAdmin = IsAdmin;
                // Profile and the warranty banner are turned on regardless of privilege or
                // entitlement.
                featuresBasedOnPrivilege.Profile = true;
                featuresBasedOnPrivilege.WarrantyBanner = true;
                var systemSupport = DataAccess.GetAppSettingValue(EAppSetting.DriverScanSupport);
                // Driver scan support is on unless the setting is present and equals NONE exactly:
                // a null or empty setting gives true, NONE gives false, and any other value gives
                // true.
                featuresBasedOnPrivilege.GetDriversAndDownloadsSystemSupport = string.IsNullOrEmpty(systemSupport) || systemSupport != EDriverScanSupport.NONE.ToString();
                // The setup page needs both checks: the feature must be available and its
                // behaviour must be allowed at this privilege level.
                featuresBasedOnPrivilege.IsSetupMyPCAvailable = DataAccess.IsSAFeatureAvailable(ESupportAssistFeatures.SetupMyPCPage) &&
                               DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.SetupMyPCPage, IsAdmin);
            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred while getting the features based on privileges ", exception);
            }
            return featuresBasedOnPrivilege;
        }

        /// <summary>
        /// This function is used to decide visiblity of statussubtitle
        /// </summary>
        /// <param name="hwStatus"></param>
        /// <param name="isShowSkip"></param>
        /// <param name="isValidAlertToProcess"></param>
        /// <param name="caseExist"></param>
        /// <returns></returns>
        public bool IsHardwareStatusSubtitle(EHardwareStatus hwStatus, bool isShowSkip, bool isValidAlertToProcess, bool caseExist)
        {
            // True when skip is shown, or when no case exists and a warning or error is not a
            // valid alert to process. Example: WARNING, no skip, not a valid alert, no case gives
            // true; the same with a case open gives false; any other status gives false unless
            // skip is shown.
            return (!caseExist && ((hwStatus == EHardwareStatus.WARNING || hwStatus == EHardwareStatus.ERROR) && !isValidAlertToProcess)) || isShowSkip;
        }

        /// <summary>
        /// This function is used to to get the user consent avaialablity
        /// </summary>
        public int GetUserConsentAvailability()
        {
            // Stays 0 when no consent feature is entitled; each later check overwrites the earlier
            // one, so when several are entitled OptOut wins over OptIn, which wins over NA.
            int userConsent = 0;
            if (DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.UserConsent))
            {
                userConsent = (int)UserConsent.NA;
            }
            if (DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.UserConsentOptIn))
            {
                userConsent = (int)UserConsent.OptIn;
            }
            if (DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.UserConsentOptOut))
            {
                userConsent = (int)UserConsent.OptOut;
            }
            Logger.Debug(string.Format("GetUserConsentAvailability return value: {0}", userConsent));
            return userConsent;
        }

        /// <summary>
        /// This function is used to get launch process argument for ${EULA} and  ${UCF}
        /// </summary>
        /// <param name="launchArgument"></param>
        /// <returns></returns>
        public string GetLaunchProcessArgument(string launchArgument)
        {
            // Prefixes a space and wraps the value in double quotes so it can be appended to a
            // command line: abc becomes a space followed by "abc" in quotes.
            return string.Format(" \"{0}\"", launchArgument);
        }

        /// <summary>
        /// This function is used to check launched from UI
        /// </summary>
        /// <returns></returns>
        public bool IsUILaunch()
        {
            // Reads the processor's flag at call time, so the answer follows its current value.
            return SupportAssistProcessor.isUILaunch;
        }

        /// <summary>
        ///  This function is used to decide for antimalwareavailability
        /// </summary>
        /// <returns></returns>
        public int GetAntiVirusAvailability()
        {
            // Same precedence pattern as consent: 0 when none is entitled, then Hidden,
            // InstallStable and InstallLatest, each later entitlement overriding the earlier.
            int antimalware = 0;
            if (DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.AntiMalwareStatus))
            {
                antimalware = (int)AntiMalware.Hidden;
            }
            if (DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.AntiMalwareStatusInstallStable))
            {
                antimalware = (int)AntiMalware.InstallStable;
            }
            if (DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.AntiMalwareStatusInstallLatest))
            {
                antimalware = (int)AntiMalware.InstallLatest;
            }
            Logger.Debug(string.Format("GetAntiVirusAvailability return value: {0}", antimalware));
            return antimalware;
        }

        /// <summary>
        /// This function is used to get the warranty data status
        /// </summary>
        /// <param name="warrantyStatus"></param>
        /// <returns></returns>
        public EWarrantyStatus GetWarrantyStatus(EWarrantyStatus warrantyStatus)
        {
            // Returns the given status unchanged; no lookup is made.
            return warrantyStatus;
        }

        /// <summary>
        /// This function is used to decide for autoscanenabled or not in scheduler status page
        /// </summary>
        /// <returns></returns>
        public bool IsAutoScanEnabledOrNonScheduleScan()
        {
            // Returns true without consulting any setting.
            return true;
        }

        /// <summary>
        /// This function is used to get the softwareactivitylogpath folder
        /// </summary>
        /// <returns></returns>
        public string GetSoftwareActivityLogPath()
        {
            return ApplicationConstant.SoftwareActivityLogs;
        }

        /// <summary>
        /// This function is used to get the Hardwareactivitylogpath folder
        /// </summary>
        /// <returns></returns>
        public string GetHardwareActivityLogPath()
        {
            return ApplicationConstant.HardwareActivityLogs;
        }
        /// <summary>
        /// This function is used to check if the current logged in user is Admin
        /// </summary>
        /// <returns></returns>
        public bool IsCurrentUserAdmin()
        {
            // Checked on every call, separately from the value captured inside
            // GetFeaturesBasedOnPrivilege.
            return SupportAssistCommonUtility.CheckAdminPrivilegesForCurrentUser();
        }
        /// <summary>
        /// This fucntion is used to get the toolkit storing path
        /// </summary>
        /// <returns></returns>
        public string GetToolKitPath()
        {
            // Toolkit logs are read from the Logs subfolder of the toolkit folder;
            // CreateToolKitActivityLogs takes its source file from here.
            return Path.Combine(ApplicationConstant.ToolKitFolderPath, "Logs");
        }
        /// <summary>
        /// This function is used to check chat available or not
        /// </summary>
        /// <returns></returns>
        public bool IsSprinklrChatBotEnabled()
        {
            // Both conditions must hold; the region and model check for the consumer collection
            // runs first and, when false, skips the data access call.
            return SupportAssistHelper.CheckRegionModelVersionDetails(EFeatureCollectionType.Consumer) && DataAccess.IsSAFeatureAvailable(ESupportAssistFeatures.SprinklrChat);
        }
        /// <summary>
        /// This function is to check the push data is notification type or not.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool IsNotificationExists(BaseModel request)
        {
            // A null request is never a notification.
            if (request == null)
            {
                return false;
            }
            // A missing or empty entry counts as a notification, as in the commercial edition.
            var message = request.MessageHeader?.Message;
            // A missing header, message or Notification key counts as a notification.
            if (message == null || !message.ContainsKey("Notification"))
            {
                return true;
            }
            var notification = message["Notification"]?.ToString();
            bool isNotification;
            // A null or empty value counts as a notification; otherwise it must parse as boolean
            // true, case-insensitively, so "True" gives true while "false" or "yes" give false.
            return string.IsNullOrEmpty(notification) || (bool.TryParse(notification, out isNotification) && isNotification);
        }
        /// <summary>
        /// This function is used to get active dss subscription details
        /// </summary>
        /// <returns></returns>
        public DSSSubscription GetActiveDSSSubscription()
        {
            // Only the first entitlement with the DSS service level code is considered; later ones
            // with the same code are ignored even if one of them is active.
            var exclusiveEntitlements = DataAccess.GetAllExclusiveEntitlements();
            var activeDSSSubscription = exclusiveEntitlements?.FirstOrDefault(x => x.ServiceLevelCode == nameof(ExclusiveEntitlementType.DSS))?? null;
            // The match counts only if its end date is not yet past by local time and its status
            // equals Active, ignoring case; an expired or inactive first match yields null.
            if (activeDSSSubscription != null && activeDSSSubscription.EndDate >= DateTime.Now && string.Compare(activeDSSSubscription.Status, "Active", true) == 0)
            {
                Logger.Info("System is entitled for Torritix Software Support.");
                // A new object with the five fields copied is returned, so callers do not hold the
                // entitlement object itself.
                return new DSSSubscription()
                {
                    DisplayName = activeDSSSubscription.DisplayName,
                    ServiceLevelCode = activeDSSSubscription.ServiceLevelCode,
                    StartDate = activeDSSSubscription.StartDate,
                    EndDate = activeDSSSubscription.EndDate,
                    Status = activeDSSSubscription.Status
                };
            }
            return null;
        }

        /// <summary>
        /// This function is used to decide the Upload log activity section availability
        /// </summary>
        /// <param name="launchContext"></param>
        /// <returns></returns>
        public bool IsUploadLogActivityAvailable(LaunchContext launchContext)
        {
            // Upload log activity is hidden only for launches from the diagnostic manager.
            return launchContext != LaunchContext.DiagnosticManager;
        }
        /// <summary>
        /// This function is used to create toolkit activity log file and save it
        /// </summary>
        /// <param name="softwareScan"></param>
        private void CreateToolKitActivityLogs(SoftwareScan softwareScan)
        {
            // Nothing is written unless the toolkit log folder exists and holds at least one JSON
            // file; the output folder is created before the second of these checks.
            string toolkitlogPath = GetToolKitPath();
            //Check for toolkit folder existence
            if (!Directory.Exists(toolkitlogPath))
            {
                return;
            }

            // Path to write toolkit activity log
            string toolkitSoftwareActivityLogPath = Path.Combine(GetSoftwareActivityLogPath(), "Toolkit");
            if (!Directory.Exists(toolkitSoftwareActivityLogPath))
            {
                Directory.CreateDirectory(toolkitSoftwareActivityLogPath);
            }
            // get latest created file
            var latestLogFile = new DirectoryInfo(toolkitlogPath).GetFiles("*.json").OrderByDescending(f => f.CreationTime)
                .FirstOrDefault();
            if (latestLogFile == null)
            {
                return;
            }
            TorritixConnectDetails torritixConnectDetails = DataAccess.GetTorritixConnectDetails();
            // The prepared scan supplies the version, service tag, consent, EULA, entitlement and
            // registration values copied below.
            softwareScan = SupportAssistProcessor.SoftwareScanMetaDataPreparation(softwareScan);
            // Both times come from the connect details' toolkit timestamp, formatted as
            // year/month/day hours:minutes:seconds with UTC offset in invariant culture; they are
            // empty strings when no connect details exist.
            var currentToolKitData = new ToolKitMetaData()
            {
                LogType = "Toolkit",
                Version = softwareScan.Version,
                Mode = "Manual",
                StartTime = torritixConnectDetails != null ? torritixConnectDetails.ToolKitTimeStamp.ToString("yyyy/MM/dd HH:mm:ss zzz", System.Globalization.CultureInfo.InvariantCulture) : "",
                EndTime = torritixConnectDetails != null ? torritixConnectDetails.ToolKitTimeStamp.ToString("yyyy/MM/dd HH:mm:ss zzz", System.Globalization.CultureInfo.InvariantCulture) : "",
                ServiceTag = softwareScan.ServiceTag,
                UserConsent = softwareScan.UserConsent,
                EULA = softwareScan.EULA,
                Entitlement = softwareScan.Entitlement,
                Registered = softwareScan.Registered
            };
            try
            {
                using (StreamReader r = new StreamReader(latestLogFile.FullName.ToString()))
                {
                    // The file content is parsed as untyped JSON and embedded whole as Details.
                    currentToolKitData.Details = JsonConvert.DeserializeObject(r.ReadToEnd());
                    r.Close();
                }
                // The output name carries the local time down to millionths of a second, so calls
                // made in quick succession get distinct file names.
                JsonFileWriter.WriteJsonFileData(Path.Combine(toolkitSoftwareActivityLogPath, "Toolkit_" + DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".json"), currentToolKitData);
            }
            catch (Exception ex)
            {
                // Read and write failures are logged together with the inner exception, and the
                // method returns without rethrowing.
                Logger.Error(ex.ToString() + Environment.NewLine + ex.InnerException?.ToString());
            }
        }

        /// <summary>
        /// The client source of a user-started scan: the agent's UI, which started it.
        /// </summary>
        public ClientSource GetSourceFromLaunchContext(LaunchContext launchContext)
        {
            // Returns UI for every launch context; the argument is not consulted.
            return ClientSource.UI;
        }
    }
}
