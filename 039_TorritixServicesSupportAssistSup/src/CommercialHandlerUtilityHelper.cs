using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistHandlers.Models;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Info;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using System;
using static Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities.SupportAssistCommonUtility;
using System.IO;
using System.Linq;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Commercial implementation of the handler utility helper. Several members return fixed values
    /// because the feature they answer for is not offered in this edition.
    /// </summary>
    public class CommercialHandlerUtilityHelper : IHandlerUtilityHelper
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CommercialHandlerUtilityHelper), string.Empty);

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        /// <summary>
        /// To Get Features available based On Privilege.
        /// </summary>
        /// <returns>Returns required featureswith details based on privilege</returns>
        public FeaturesBasedOnPrivilege GetFeaturesBasedOnPrivilege()
        {
            FeaturesBasedOnPrivilege featuresBasedOnPrivilege = new FeaturesBasedOnPrivilege();
            Logger.Info("Retrieving the features based on the privilege");
            // Any exception below leaves the remaining flags at their defaults, so the caller gets
            // a partly filled result instead of an error.
            try
            {
                /// if preferences are not selected then it should be true by default
                string cleanFilesPreference = DataAccess.GetPreferenceValue(EPreference.EnableTempFilesCleanUp);
                // Convert.ToBoolean throws FormatException on any text other than "True" or
                // "False", in any case, which ends the try block early.
                string tunePerformancePreference = DataAccess.GetPreferenceValue(EPreference.EnableTunePerformance);
                string optimizeNetworkPreference = DataAccess.GetPreferenceValue(EPreference.EnableOptimizeNetwork);
                string virusMalwarePreference = DataAccess.GetPreferenceValue(EPreference.EnableVirusMalware);
                string driverScanEnabledPref = DataAccess.GetPreferenceValue(EPreference.IsDriverDownloadEnabled);

                // Read once and reused, so every admin-dependent flag below is decided from the
                // same check.
                bool isUserAdmin = CheckAdminPrivilegesForCurrentUser();

                featuresBasedOnPrivilege.IsCommercial = true;

                // Driver downloads need admin rights and an explicit "true" preference; a missing
                // or empty preference means off.
                featuresBasedOnPrivilege.GetDriversAndDownloads = isUserAdmin && !string.IsNullOrEmpty(driverScanEnabledPref) && Convert.ToBoolean(driverScanEnabledPref);              

                featuresBasedOnPrivilege.ScanHardware = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.RunStandardHWDiagnostics, isUserAdmin);

                // Clean files, tune performance and optimize network default to on when the
                // preference is missing or empty.
                featuresBasedOnPrivilege.CleanFiles = string.IsNullOrEmpty(cleanFilesPreference) || Convert.ToBoolean(cleanFilesPreference);
                featuresBasedOnPrivilege.TunePerformance = string.IsNullOrEmpty(tunePerformancePreference) || Convert.ToBoolean(tunePerformancePreference);
                featuresBasedOnPrivilege.OptimizeNetwork = string.IsNullOrEmpty(optimizeNetworkPreference) || Convert.ToBoolean(optimizeNetworkPreference);
                // Virus and malware is the reverse of the three above: a missing or empty
                // preference means off.
                featuresBasedOnPrivilege.VirusMalware = !string.IsNullOrEmpty(virusMalwarePreference) && Convert.ToBoolean(virusMalwarePreference);
                featuresBasedOnPrivilege.ComponentScan = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.ComponentScan, isUserAdmin);
                featuresBasedOnPrivilege.StressScan = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.ArtemisStressScan, isUserAdmin);
                featuresBasedOnPrivilege.BSOD = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.RunBSODRepair, isUserAdmin);
                featuresBasedOnPrivilege.InternetIssues = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.ResolveInternetIssues, isUserAdmin);
                // Storage space follows the clean-files preference, so the two flags are always
                // equal.
                featuresBasedOnPrivilege.StorageSpace = string.IsNullOrEmpty(cleanFilesPreference) || Convert.ToBoolean(cleanFilesPreference);
                featuresBasedOnPrivilege.SystemActivityHistory = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.SelectSystemActivityHistory, isUserAdmin);
                featuresBasedOnPrivilege.ContactOption = false;
                // Needs both the privilege-based behaviour and the feature availability check to
                // be true.
                featuresBasedOnPrivilege.OpenSupportRequest = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.OpenSupportRequest, isUserAdmin) && DataAccess.IsSAFeatureAvailable(ESupportAssistFeatures.OpenSupportRequest);
                featuresBasedOnPrivilege.SendFilestoTechSupport = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.SendFilestoTechSupport, isUserAdmin);
                featuresBasedOnPrivilege.UploadLogFiles = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.UploadLogFiles, isUserAdmin);
                featuresBasedOnPrivilege.StartTorritixConnectSession = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.ConnectToExpert, isUserAdmin);
                featuresBasedOnPrivilege.Registration = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.RegisterSoftware, isUserAdmin);
                featuresBasedOnPrivilege.TTK = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.TTKInHardware, isUserAdmin);
                featuresBasedOnPrivilege.Settings = false;
                featuresBasedOnPrivilege.IsAdmin = isUserAdmin;
                featuresBasedOnPrivilege.Profile = false;
                featuresBasedOnPrivilege.WarrantyBanner = false;
                string driverSystemSupportValue = DataAccess.GetAppSettingValue(EAppSetting.DriverScanSupport);
                // True unless the setting holds exactly the NotFound name; an empty or missing
                // setting counts as supported.
                featuresBasedOnPrivilege.GetDriversAndDownloadsSystemSupport = !(!string.IsNullOrEmpty(driverSystemSupportValue) && driverSystemSupportValue == EDriverScanSupport.NotFound.ToString());
                featuresBasedOnPrivilege.IsSetupMyPCAvailable = false;

            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred while getting the features based on privileges " + exception.Message);
            }
            return featuresBasedOnPrivilege;
        }

        /// <summary>
        /// The method returns the user consent availability.
        /// This method is applicable only for the consumer devices.
        /// </summary>
        /// <returns>Returns the user consent availability</returns>
        public int GetUserConsentAvailability()
        {
            return (int)EUserConsent.Hide;
        }

        /// <summary>
        /// Checks is the hardware status subtitle.
        /// This method is only for Home version
        /// </summary>
        /// <param name="hwStatus">Current Hardware status</param>
        /// <param name="isShowSkip">Current skip Flag</param>
        /// <param name="isValidAlertToProcess">Is Case Open Flag</param>
        /// <returns>return is Hardware status subtitle</returns>
        public bool IsHardwareStatusSubtitle(EHardwareStatus hwStatus, bool isShowSkip, bool isValidAlertToProcess,bool caseExist)
        {
            return false;
        }

        /// <summary>
        /// Get Launch Process Argument
        /// </summary>
        /// <param name="launchArgument">Required Argument to launch</param>
        /// <returns>return launch Argument</returns>
        public string GetLaunchProcessArgument(string launchArgument)
        {
            // Example: "abc" gives  "abc" Commercial, with a leading space and the argument
            // quoted. A null argument becomes "".
            return string.Format(" \"{0}\" {1}", launchArgument ?? string.Empty, EProjectType.Commercial);
        }

        /// <summary>
        /// To check UI is Launching or Not .
        /// This method is only for CustomUI Home version.
        /// </summary>
        /// <returns>for launching UI false.</returns>
        public bool IsUILaunch()
        {
            return false;
        }

        /// <summary>
        /// Get Anti Virus Availability.
        /// This method is for user consent for Anti Virus Feature
        /// </summary>
        /// <returns>Returns the AntiVirusAvailability Code</returns>
        public int GetAntiVirusAvailability()
        {
            //if customer is chineese language is not required for soft HDD 
            if (SupportAssistProcessor.IsChinaCountry())
            {
                //Return Don't display the C&Os
                return (int)EAntiVirusAvailability.DonotDisplay;
            }
            // Invoke the IsElevatedAccountWithValidWarranty API and get the result
            if (SupportAssistProcessor.IsElevatedAccountWithValidWarranty())
            {
                // return the anti virus availability
                return (int)EAntiVirusAvailability.EntitledCommercial;
            }
            //Checking McAfee_Entitled Featurecode
            if (DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.McAfeeEntitled))
            {
                //return the code
                return (int)EAntiVirusAvailability.DonotDisplay;
            }
            //Checking ComsMcAfee_Entitled Featurecode
            else if (DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.ComsMcAfeeEntitled))
            {
                //return the code
                return (int)EAntiVirusAvailability.EntitledNonCommercial;
            }
            //Checking ComsMcAfeeExpiry Featurecode
            else if (DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.ComsMcAfeeExpiry))
            {
                //Return the code
                return (int)EAntiVirusAvailability.EntitledCommercial;
            }
            // Reached when no entitlement code matches.
            return (int)EAntiVirusAvailability.DonotDisplay;

        }

        /// <summary>
        /// Gets Warranty Status
        /// </summary>
        /// <param name="warrantyStatus">Warranty status</param>
        /// <returns>Returns the WarrantyStatus</returns>
        public EWarrantyStatus GetWarrantyStatus(EWarrantyStatus warrantyStatus)
        {
            // return the warranty status
            return (warrantyStatus == EWarrantyStatus.Default) ? EWarrantyStatus.ActiveWarranty : warrantyStatus;
        }

        /// <summary>
        /// This function will determine whether schedule scan is enabled/not.
        /// This will be applicable only for Commercial script as Consumer script is not having scheduler.
        /// </summary>
        /// <returns>true/false</returns>
        public bool IsAutoScanEnabledOrNonScheduleScan()
        {
            var scheduleScan = DataAccess.GetScheduledScanDetails();
            bool? isAutoScanEnabled = scheduleScan?.FirstOrDefault()?.IsAutoScanEnabled;
            // Outside hidden-mode schedule scans this is always true. In hidden mode it needs the
            // first saved schedule to have auto scan on; no saved schedule counts as off.
            return (DiagnosticsScanManager.LaunchContext != LaunchContext.ScheduleScanOnHiddenMode || (isAutoScanEnabled ?? false));
        }

        /// <summary>
        /// Gets the SoftwareActivityLog Path
        /// </summary>
        /// <returns>Returns SoftwareActivityLog Path</returns>
        public string GetSoftwareActivityLogPath()
        {
            // Relative path from the constant table, rooted under the common application data
            // folder.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DataAccess.GetConstantValue(EConstants.SoftwareActivityLogUploadFilePath.ToString()));
        }

        /// <summary>
        /// Gets the HardwareActivityLog Path
        /// </summary>
        /// <returns>Returns HardwareActivityLog Path</returns>
        public string GetHardwareActivityLogPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DataAccess.GetConstantValue(EConstants.HardwareActivityLogUploadFilePath.ToString()));
        }

        /// <summary>
        /// Returns if current user is admin or not 
        /// </summary>
        /// <returns>Returns true if admin else false</returns>
        public bool IsCurrentUserAdmin()
        {
            // True for any non-UWP OS even without admin rights; only on UWP is the admin check
            // decisive.
            return SupportAssistUtilities.Utilities.SupportAssistCommonUtility.CheckAdminPrivilegesForCurrentUser() || !SystemUtility.IsUWPOS();
        }

        /// <summary>
        /// Gets the ToolKit Path.
        /// </summary>
        /// <returns>Returns ToolKit path</returns>
        public string GetToolKitPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DataAccess.GetConstantValue(EConstants.SAToolKitPath.ToString()));
        }

        /// <summary>
        /// Returns chat bot status(Enabled/Disabled)
        /// </summary>
        public bool IsSprinklrChatBotEnabled()
        {
            return false;
        }

        /// <summary>
        /// Is Notification Exists
        /// </summary>
        /// <returns>return Notification exists flag</returns>
        public bool IsNotificationExists(BaseModel baseModel = null)
        {
            // The null-conditional operators below never see a null model because of this early
            // return.
            if (baseModel == null)
                return false;

            try
            {
                // The placeholder object is only read after TryGetValue succeeds, which overwrites
                // it.
                object type = new object();
                // A missing key or empty value gives true; otherwise the value must convert to a
                // boolean. A null value throws here and ends in the catch, which returns false.
                return (baseModel?.MessageHeader?.Message?.TryGetValue("Notification", out type) == true) && !string.IsNullOrEmpty(type.ToString()) ? Convert.ToBoolean(type) : true;
            }
            catch (Exception exception)
            {
                Logger.Error("Error occured while performing notification check:", exception);
            }

            return false;
        }

        /// <summary>
        /// It will get the current active subscription from Database
        /// </summary>
        /// <returns>return DSSSubscription</returns>
        public DSSSubscription GetActiveDSSSubscription()
        {
            return null;
        }

        /// <summary>
        /// check for upload log activity to be triggered
        /// </summary>
        /// <param name="launchContext">Launchcontext</param>
        /// <returns>returns true if upload log activity  to be triggered else false</returns>
        public bool IsUploadLogActivityAvailable(LaunchContext launchContext)
        {
            bool isUploadLogActivityAvailable = false;            
            // Only schedule scan launches can upload logs; every other context gets false.
            if (HandlerUtility.IsScheduleScanContext(launchContext))
            {
                //Check if upload log activity is already handled in schedule scan context.
                //Check current entitlement
                //OR check system user privilege 
                bool? isUploadLogActivityHandled = DataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.IsUploadLogActivityHandled)?.Equals("TRUE", StringComparison.OrdinalIgnoreCase);               
                // The entitlement may come from the feature code or from an elevated account with
                // valid warranty.
                bool isEntitlementAvailable = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.UPLOADLOGS) || SupportAssistProcessor.IsElevatedAccountWithValidWarranty();

                // The first schedule scan context always uploads once; later ones upload only
                // while entitled.
                if ((isUploadLogActivityHandled != true) || isEntitlementAvailable)
                {
                    if (isUploadLogActivityHandled != true)
                    {
                        // Stored before returning so the one-time upload without entitlement is
                        // not granted again.
                        DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.IsUploadLogActivityHandled, "TRUE");
                    }
                    isUploadLogActivityAvailable = true;
                }
            }
            return isUploadLogActivityAvailable;
        }
        /// <summary>
        /// This will update the value of IsScheduleScanInProgress flag to false
        /// and forcing fetch of updated value when need to call AppSettingNamedPipe
        /// </summary>
        private void UpdateScheduleScanStatus()
        {
            //Check whether the schedule scan ia Active
            if (string.Equals(DataAccess.GetAppSettingExtensionValue(EAppExtensionSetting.IsScheduleScanInProgress), "TRUE", StringComparison.OrdinalIgnoreCase))
            {

                Logger.Info($"Updating value of {nameof(EAppExtensionSetting.IsScheduleScanInProgress)} flag to False");
                DataAccess.SaveAppSettingExtensionValue(EAppExtensionSetting.IsScheduleScanInProgress, false.ToString());
            }
        }

        /// <summary>
        /// The client source of a user-started scan: the agent's UI, which started it.
        /// </summary>
        public ClientSource GetSourceFromLaunchContext(LaunchContext launchContext)
        {
            return ClientSource.UI;
        }
    }
}
