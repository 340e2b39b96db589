using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistHandlers.Models;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.Services.SupportAssist.CommonUtilities;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// PromanageHandlerUtilityHelper
    /// </summary>
    public class PromanageHandlerUtilityHelper : IHandlerUtilityHelper
    {
        /// <summary>
        /// DataAccess
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// DiagnosticsScanManager
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }
        /// <summary>
        /// LogManager
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(PromanageHandlerUtilityHelper));

        /// <summary>
        /// Gets the features based on privilege
        /// </summary>
        /// <returns></returns>
        public FeaturesBasedOnPrivilege GetFeaturesBasedOnPrivilege()
        {
            // All flags start at their defaults; if any lookup throws, the flags set before it
            // stay and the rest keep the defaults, and the partial object is still returned.
            FeaturesBasedOnPrivilege featuresBasedOnPrivilege = new FeaturesBasedOnPrivilege();
            Logger.Info("Retrieving the features based on the privilege");
            try
            {
                // Admin status is read once so every behaviour check below uses the same answer.
                bool isCurrentUserAdmin = SupportAssistCommonUtility.CheckAdminPrivilegesForCurrentUser();
                featuresBasedOnPrivilege.ScanHardware = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.RunSystemScan, isCurrentUserAdmin);
                // Clean, tune, network and virus flags come from preferences rather than
                // privilege, so they ignore isCurrentUserAdmin.
                featuresBasedOnPrivilege.CleanFiles = IsScanFeatureEnabled(EPreference.CleanFilesBehavior);
                featuresBasedOnPrivilege.TunePerformance = IsScanFeatureEnabled(EPreference.TunePerformanceBehaviour);
                featuresBasedOnPrivilege.OptimizeNetwork = IsScanFeatureEnabled(EPreference.OptimizeNetworkBehaviour);
                featuresBasedOnPrivilege.VirusMalware = IsScanFeatureEnabled(EPreference.VirusAndMalwareBehaviour);
                featuresBasedOnPrivilege.BSOD = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.ResolveBluescreenError, isCurrentUserAdmin);
                featuresBasedOnPrivilege.InternetIssues = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.FixInternetIssues, isCurrentUserAdmin);
                featuresBasedOnPrivilege.UploadLogFiles = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.UploadLogFiles, isCurrentUserAdmin);
                featuresBasedOnPrivilege.IsAdmin = isCurrentUserAdmin;
            }
            catch (Exception exception)
            {
                // The exception is logged and swallowed, so callers never see a failure here, only
                // unset flags.
                Logger.Error("Exception occurred while getting the features based on privileges ", exception);
            }
            return featuresBasedOnPrivilege;
        }

        /// <summary>
        /// Gets the user consent
        /// </summary>
        /// <returns></returns>
        public int GetUserConsentAvailability()
        {
            // This edition never asks for data-collection consent.
            return (int)EDataCollectionConsent.NotNeeded;
        }

        /// <summary>
        /// Is Hardware issue and subtile
        /// </summary>
        /// <param name="hwStatus"></param>
        /// <param name="isShowSkip"></param>
        /// <param name="isValidAlertToProcess"></param>
        /// <param name="caseExist"></param>
        /// <returns></returns>
        public bool IsHardwareStatusSubtitle(EHardwareStatus hwStatus, bool isShowSkip, bool isValidAlertToProcess, bool caseExist)
        {
            // Always false here, whatever the status or flags passed in.
            return false;
        }

        /// <summary>
        /// Gets the launch process arguments
        /// </summary>
        /// <param name="launchArgument"></param>
        /// <returns></returns>
        public string GetLaunchProcessArgument(string launchArgument)
        {
            // The incoming argument is ignored; callers always get an empty string.
            string newLaunchArgument = string.Empty;
            return newLaunchArgument;
        }

        /// <summary>
        /// Check the hwsreport is ui or not
        /// </summary>
        /// <returns></returns>
        public bool IsUILaunch()
        {
            return false;
        }
        /// <summary>
        /// Check the antivirus availability
        /// </summary>
        /// <returns></returns>
        public int GetAntiVirusAvailability()
        {
            // Antivirus is always reported as not available in this edition.
            int antiVirusAvailability = (int)EAvailabilityStatus.NotAvailable;
            return antiVirusAvailability;
        }

        /// <summary>
        /// Gets the warranty status to be shown in the UI
        /// </summary>
        /// <param name="warrantyStatus">Warranty status of the system</param>
        /// <returns>Warranty status shown in the UI</returns>
        public EWarrantyStatus GetWarrantyStatus(EWarrantyStatus warrantyStatus)
        {
            // The status is passed through unchanged.
            return warrantyStatus;
        }

        /// <summary>
        /// This method checks whether the scan is an alert scan or auto scan is enabled
        /// </summary>
        /// <returns>isScanEnable</returns>

        public bool IsAutoScanEnabledOrNonScheduleScan()
        {
            // Only the first schedule entry is consulted; a null or empty list counts as auto scan
            // disabled.
            List<ScheduleScan> scheduleScans = this.DataAccess.GetScheduledScanDetails();
            
            // An alert scan counts as enabled even when auto scan is off.
            return this.DiagnosticsScanManager.LaunchContext == LaunchContext.AlertScan || scheduleScans?.FirstOrDefault()?.IsAutoScanEnabled == true;
        }

        /// <summary>
        /// GetSoftwareActivityLogPath
        /// </summary>
        /// <returns></returns>
        public string GetSoftwareActivityLogPath()
        {
            // Built under the machine-wide ProgramData folder, e.g. "C:\ProgramData" plus the
            // stored relative path; a rooted stored value would replace the base in Path.Combine.
            string softwareActivityLogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.DataAccess.GetConstantValue(EConstants.SoftwareActivitypath.ToString()));
            return softwareActivityLogPath;
        }

        /// <summary>
        /// GetHardwareActivityLogPath
        /// </summary>
        /// <returns></returns>
        public string GetHardwareActivityLogPath()
        {
            string hardwareActivityLogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), this.DataAccess.GetConstantValue(EConstants.HardwareActivitypath.ToString()));
            return hardwareActivityLogPath;
        }

        /// <summary>
        /// This method is used to check whether current user is administrator or not.
        /// </summary>
        /// <returns></returns>
        public bool IsCurrentUserAdmin()
        {
            // True on any non-UWP OS, even without admin rights; the admin check only matters on
            // UWP.
            return (SupportAssistCommonUtility.CheckAdminPrivilegesForCurrentUser() || !SystemUtility.IsUWPOS());
        }

        /// <summary>
        /// IsSprinklrChatBotEnabled
        /// </summary>
        /// <returns></returns>
        public bool IsSprinklrChatBotEnabled()
        {
            // The chat bot is always off in this edition.
            return false;
        }

        /// <summary>
        /// This method is used to retrieve the tool kit folder path
        /// </summary>
        /// <returns>returns the path of the Tool kit folder</returns>
        public string GetToolKitPath()
        {
            // Same base folder as the activity logs, so all three paths share one root.
            string toolKitPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DataAccess.GetConstantValue(EConstants.Toolkitpath.ToString()));
            return toolKitPath;
        }
        /// <summary>
        /// This method is used to retrieve the Active dss subscription.
        /// </summary>
        /// <returns>returns the active dss subscription</returns>
        public DSSSubscription GetActiveDSSSubscription()
        {
            // No subscription exists here, so callers get null.
            return null;
        }

        /// <summary>
        /// Identifying the case is exists or not for the service tag
        /// </summary>
        /// <param name="baseModel">Set model data</param>
        /// <returns>Returns true / false</returns>
        public bool IsNotificationExists(BaseModel baseModel = null)
        {
            // Always false; baseModel is not read.
            return false;
        }

        /// <summary>
        /// IsUploadLogActivityAvailable
        /// </summary>
        /// <param name="launchContext"></param>
        /// <returns></returns>
        public bool IsUploadLogActivityAvailable(LaunchContext launchContext)
        {
            // Upload-log activity is never offered, whatever the launch context.
            return false;
        }

        /// <summary>
        /// Method to retrieve the client source for user initiated scan
        /// </summary>
        /// <param name="launchContext"></param>
        /// <returns></returns>
        public ClientSource GetSourceFromLaunchContext(LaunchContext launchContext)
        {
            // Every launch context maps to the desktop source.
            return ClientSource.DESktop;
        }

        /// <summary>
        /// Method to read the scanhardware,cleanfiles and tuneperformance preference
        /// </summary>
        /// <param name="preference">name of the preference feature</param>
        /// <returns></returns>
        private bool IsScanFeatureEnabled(EPreference preference)
        {
            // A missing or non-boolean preference value fails to parse.
            if (bool.TryParse(DataAccess.GetPreferenceValue(preference), out var currentValue))
            {
                return currentValue;
            } 

            // Unparsable or absent preferences leave the feature enabled.
            return true;
        }
    }
}
