/*
 * Serves as the consumer-edition helper behind IHandlerHelper, which the agent's handlers call to
 * answer feature and entitlement questions, read request flags and fill response messages. Almost
 * every answer comes from the injected DataAccess, Communication, AutoUpdate and Repository
 * services. Several members simply return fixed values. On UI launch it can start a background
 * thread that checks for a newer version and sends an InstanceRedirect request through
 * WorkflowEngineManager. Unity fills the dependencies through [Dependency] properties, so an
 * instance must be built up by the container before any member is called.
 */
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.Models;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using Unity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public class ConsumerHandlerHelper : IHandlerHelper
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ConsumerHandlerHelper));
        /// <summary>
        /// Format string with two positional slots: {0} takes the device service tag and {1} the
        /// commodity, both filled by GetPurchaseUrl.
        /// </summary>
        private string purchaseUrl = "https://www.vendor-support.example/support/home/oow-service?serviceTag={0}&device={1}&appName=SupportAssist";

        /// <summary>
        /// Property injection: these stay null when the class is created with new rather than
        /// resolved through the Unity container.
        /// </summary>
        [Dependency]
        public IEntitlementChecker EntitlementChecker { get; set; }

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        [Dependency]
        public IAutoUpdate AutoUpdate { get; set; }

        [Dependency]
        public ICommunication Communication { get; set; }

        [Dependency]
        public IRepository Repository { get; set; }

        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        public string GetEndTileNameBasedOnEntitlement()
        {
            // Defaults to OptimizeNetwork and switches to RemoveVirus only when the entitlement
            // includes VirusThreatProtection.
            string result = EUITileName.OptimizeNetwork.ToString();
            if (DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.VirusThreatProtection))
            {
                result = EUITileName.RemoveVirus.ToString();
            }
            return result;
        }

        public string GetRootDirectoryPath()
        {
            // Builds the reports folder under the machine-wide application data folder, so every
            // user of the machine gets the same path.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist", "Client", "Agent", "reports");
        }

        public bool IsSAUpdateAvailable(string Version)
        {
            return this.AutoUpdate.CheckForHigherVersion(Version);
        }

        public bool UpdatePrivacySettings(BaseModel Request)
        {
            // Both keys must be present with non-null values; a missing key throws
            // KeyNotFoundException from the indexer, so the method returns true only when both
            // values were saved.
            DataAccess.SaveAppSettingValue(EAppSetting.PrivacyUpload, Request.MessageHeader.Message[ESettings.PrivacyUpload.ToString()].ToString());
            DataAccess.SaveAppSettingValue(EAppSetting.PrivacyDownload, Request.MessageHeader.Message[ESettings.PrivacyDownload.ToString()].ToString());
            return true;
        }

        public bool CanAddFactory(EPreference Preference, LaunchContext LaunchContext)
        {

            bool IsWin10S = DataAccess.IsWin10S;
            // On Windows 10 S both SecurityScan and every unlisted preference are refused, while
            // WarrantyScan is allowed on any OS and ScheduleScan is never allowed.
            switch (Preference)
            {
                case EPreference.SecurityScan:
                    return IsWin10S ? false : EntitlementChecker.IsServiceEntitled(StepType.SecurityScanFlow, LaunchContext);
                case EPreference.ScheduleScan:
                    return false;
                case EPreference.WarrantyScan:
                    return true;
                default:
                    return IsWin10S ? false : true;
            }

        }

        public bool LaunchAndRunScheduleScan()
        {
            return false;
        }

        public void SaveUIBusyAppSettingValue()
        {
            DataAccess.SaveAppSettingValue(EAppSetting.ISUIBusy, "TRUE");
        }

        public bool CheckPcDrforUpgrade()
        {
            return false;
        }

        public void AddMessageToResponce(ref BaseModel Response)
        {
        }

        public bool IsCRUOnsiteChecked(BaseModel request)
        {
            // The value is compared after ToUpper, so "true" and "True" both count; a null value
            // throws NullReferenceException rather than returning false.
            if (!(request.MessageHeader.Message.ContainsKey(EHardwareIssue.CRUOnsiteChecked.ToString()))) return false;
            if (!(request.MessageHeader.Message[EHardwareIssue.CRUOnsiteChecked.ToString()].ToString().ToUpper() == "TRUE")) return false;
            return true;
        }
        public void AddPurchaseUrlMessageToResponce(ref BaseModel Response, List<HwIssue> HardwareIssues)
        {
            Warranty warranty = DataAccess.GetWarranty();
            // Dictionary.Add throws on a duplicate key, so this must run only once on a given
            // response.
            Response.MessageHeader.Message.Add(EHardwareIssue.CRUOnsite.ToString(), ShowCRUCheckBox());
            // RedirectToPurchase is true only for OutOfWarranty or EndOfSupport, and only then are
            // PurchaseUrl and AlertId added.
            Response.MessageHeader.Message.Add(EHardwareIssue.RedirectToPurchase.ToString(), warranty.Status == EWarrantyStatus.OutOfWarranty || warranty.Status == EWarrantyStatus.EndOfSupport);
            if (warranty.Status == EWarrantyStatus.OutOfWarranty || warranty.Status == EWarrantyStatus.EndOfSupport)
            {

                // Only the first hardware issue is used; a null list yields an empty commodity,
                // but an empty non-null list makes First throw InvalidOperationException.
                Response.MessageHeader.Message.Add(EHardwareIssue.PurchaseUrl.ToString(), GetPurchaseUrl(HardwareIssues != null ? HardwareIssues.First().Commodity : ""));
                Response.MessageHeader.Message.Add(EHardwareIssue.AlertId.ToString(), HardwareIssues != null ? HardwareIssues.First().Issue : "");
            }
        }
        public bool IsPhoneHomeServerUpdateContacts(CustomerContact PrimaryContact, CustomerContact SecondaryContact, string PrevCompany, string AccessToken, DeviceDetails DeviceDetails, string RegistrationId, string ProfileID, out string RegId)
        {
            // Sends fixed email and phone strings in place of contact-specific ones; registration
            // counts as successful when the server returns a non-empty id.
            RegId = Communication.PhoneHomeServer.UpdateContacts(PrimaryContact, SecondaryContact, PrevCompany, "anonymous@anonymous.com", "9999999999", AccessToken, DeviceDetails, RegistrationId, ProfileID, EProviderType.Utils.ToString());
            return !string.IsNullOrEmpty(RegId);
        }
        public bool DeRegister(string MyAccountProfileId, string PhoneHomeServerRegistrationId, DeviceDetails DeviceDetails)
        {
            return Communication.PhoneHomeServer.DeRegister(MyAccountProfileId, PhoneHomeServerRegistrationId, DeviceDetails);
        }

        public bool IsDiagnosticScanInformationNull()
        {
           return false;
        }

        public bool IsProxyAddressNull(string ProxyAddress)
        {
            return string.IsNullOrEmpty(ProxyAddress);
        }

        public void SetRepositoryValue()
        {
            // Stores the string "FALSE" rather than a bool, so readers of "IsPCDrInstalled" must
            // parse text.
            Repository.SetValue<string>("IsPCDrInstalled", "FALSE");
        }

        public bool CheckIsHardwareStatusFailed()
        {
            bool outofWarranty;
            bool endOfSupport;
            EHardwareStatus value = DataAccess.GetHardWareStatus(out outofWarranty, out endOfSupport);
            // Any hardware status but NoAlert counts as failed; the two outputs are ignored.
            return value != EHardwareStatus.NoAlert;
        }
        public bool IsCaseExist()
        {
            return DataAccess.IsCaseExist();
        }
        public void CheckWarrantyOnUILaunch()
        {
        }
        public void CheckForUpdateOnUILaunch(BaseModel request)
        {
            // Whether auto-update self-heal is available depends on the current user's admin
            // rights as well as on the feature set.
            bool IsAutoUpdate = DataAccess.IsBehaviourAvailable(ESupportAssistFeatures.AutoUpdateSelfHeal, SupportAssistCommonUtility.CheckAdminPrivilegesForCurrentUser());

            // The update check runs only when LaunchSource is DESKTOP, PROTOCOL, LANGUAGECHANGE or
            // NOTIFICATION (in any case), auto-update is available and the OS is not Windows 10 S.
            if ((request.MessageHeader.Message != null && request.MessageHeader.Message.ContainsKey("LaunchSource") && (request.MessageHeader.Message["LaunchSource"].ToString().ToUpper() == "DESKTOP" || request.MessageHeader.Message["LaunchSource"].ToString().ToUpper() == "PROTOCOL" || request.MessageHeader.Message["LaunchSource"].ToString().ToUpper() == "LANGUAGECHANGE" || request.MessageHeader.Message["LaunchSource"].ToString().ToUpper() == "NOTIFICATION")) && IsAutoUpdate &&
                !(DataAccess.IsWin10S))
            {

                // A background thread does not keep the process alive, so an unfinished check ends
                // when the process exits.
                Thread thread = new Thread(CheckForUpdate);
                thread.IsBackground = true;
                thread.Start();
            }

            // Runs on every launch, whatever the update conditions; the task is not awaited, so
            // any exception inside it is not seen here.
            Task.Run(() =>
            {
                SupportAssistProcessor.CreateCaseandPushNotifications();
            });

        }
        public bool IsValidToExecute()
        {
            return true;
        }
        public string GetTTKAgentPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist", "Client", "Agent");
        }
        private bool ShowCRUCheckBox()
        {
            // A null alert list means no checkbox.
            List<Alert> CRUAlerts = DataAccess.GetAlertDetailsForProcess();
            if (CRUAlerts == null)
            {
                return false;
            }
            // Keeps only pending recommendations for customer-replaceable units; the null check on
            // RecommendationDetails in the first filter keeps the second filter from dereferencing
            // null.
            IEnumerable<Alert> lstCRUAlerts = CRUAlerts.Where(x => x.RecommendationDetails != null && x.RecommendationDetails.Status == ERecommendationStatus.pending).Where(x => x.RecommendationDetails.ReplacebleUnit == EReplacebleUnitType.CRU);
            if ((lstCRUAlerts != null) && (lstCRUAlerts.Any()))
            {
                // The checkbox is shown only if some such alert needs a required service whose
                // recommended type is onsite.
                if (lstCRUAlerts.Any(x => x.RecommendationDetails.ServiceType == EServiceType.Required && x.RecommendationDetails.RecommendedServiceType == EServiceType.Onsite))
                {
                    return true;
                }
            }
            return false;
        }
        private string GetPurchaseUrl(string comodity)
        {
            try
            {
                // Any failure here, including a null result from GetDeviceDetails, is logged and
                // gives an empty URL instead of an exception.
                DeviceDetails deviceDetails = DataAccess.GetDeviceDetails();
                return String.Format(purchaseUrl, deviceDetails.ServiceTag, comodity);
            }
            catch (Exception exp)
            {
                Logger.Error("Error occurred while creating purchase Url", exp);
            }
            return string.Empty;
        }
        private void CheckForUpdate()
        {
            try
            {
                string sourceVersion = string.Empty;
                sourceVersion = DataAccess.GetInstalledVersion();

                if (ApplicationConstant.IsFullPackageInstalled && !string.IsNullOrEmpty(sourceVersion))
                {
                    string[] version = sourceVersion.Split('.');
                    // A version with fewer than four parts or a non-numeric fourth part throws
                    // here; the outer catch logs it and no update check follows.
                    version[3] = Convert.ToString(Convert.ToInt32(version[3]) + 1);
                    sourceVersion = string.Join(".", version);
                }

                // Builds a Shell-to-SupportAssist InstanceRedirect request; its message dictionary
                // starts empty and is filled only when an update is found.
                BaseModel inputParams = new BaseModel
                {
                    MetaData = new MetaData()
                    {
                        Source = ClientSource.Shell,
                        Target = ClientSource.SupportAssist,
                        Version = "1.0.0",
                        MessageType = MessageType.Request,
                        AckRequired = true
                    },
                    MessageHeader = new MessageHeader()
                    {
                        Command = CommandTable.InstanceRedirect.Command,
                        MessageID = CommandTable.InstanceRedirect.MessageID,
                        Message = new Dictionary<string, object>(),
                        Status = true
                    }
                };

                // Without a network connection nothing is checked or sent.
                if (Communication.IsNetworkConnectionAvailable())
                {

                    bool isUpdateAvailable = AutoUpdate.CheckForHigherVersion(sourceVersion);
                    string isUIBusy = DataAccess.GetAppSettingValue(EAppSetting.ISUIBusy);
                    // A missing setting counts as not busy. Convert.ToBoolean accepts "TRUE" in
                    // any case, as written by SaveUIBusyAppSettingValue, and throws
                    // FormatException for other text, which the catch below logs.
                    bool IsUIBusy = !string.IsNullOrEmpty(isUIBusy) ? Convert.ToBoolean(isUIBusy) : false;
                    Logger.Info("Check for Update UI Launch - IsUpdateAvailable: " + isUpdateAvailable + ", IsUIBusy: " + IsUIBusy.ToString());

                    if (isUpdateAvailable && !IsUIBusy)
                    {
                        // Tells the UI to open the aboutUs page and reports internet and update
                        // availability there.
                        inputParams.MessageHeader.Message.Add(ERedirectToPage.Page.ToString(), "aboutUs");
                        inputParams.MessageHeader.Message.Add(EManualUpdate.IsInternetavailable.ToString(), true);
                        inputParams.MessageHeader.Message.Add(EManualUpdate.IsUpdateAvailable.ToString(), isUpdateAvailable);
                        WorkflowEngineManager.SendResponse(inputParams);
                    }
                }

            }
            catch (Exception exp)
            {
                // Every exception stops here and is only logged, so the background thread ends
                // without crashing the process.
                Logger.Error("Exception occurred in while processing CheckForUpdate request while launching UI", exp);
            }
        }
    }

}
