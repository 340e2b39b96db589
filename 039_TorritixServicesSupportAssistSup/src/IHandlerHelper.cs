using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistHandlers.Models;
using Torritix.Services.SupportAssist.UtilityFiles;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Interface for handler helper functions
    /// </summary>
    public interface IHandlerHelper
    {
        /// <summary>
        /// check if the device is fit for preference item
        /// </summary>
        /// <param name="Preference"></param>
        /// <returns></returns>
        bool CanAddFactory(EPreference Preference, LaunchContext LaunchContext);
        /// <summary>
        /// Save UIBusy status to File
        /// </summary>
        void SaveUIBusyAppSettingValue();
        /// <summary>
        /// function to get root directory path in case of abook
        /// </summary>
        /// <returns></returns>
        string GetRootDirectoryPath();

        /// <summary>
        /// Chooses the end tile name from the device's entitlement.
        /// </summary>
        string GetEndTileNameBasedOnEntitlement();

        /// <summary>
        /// Launches SchedulerEngine in task scheduler to get started with ScheduleScan
        /// </summary>
        bool LaunchAndRunScheduleScan();

        /// <summary>
        /// Check update for Service Assist application
        /// </summary>
        /// <returns></returns>
        bool IsSAUpdateAvailable(string Version);

        /// <summary>
        /// [TD] Update Privacy Settings
        /// </summary>
        /// <param name="Request"></param>
        bool UpdatePrivacySettings(BaseModel Request);

        /// <summary>
        /// Checks whether PcDr needs an upgrade.
        /// </summary>
        bool CheckPcDrforUpgrade();

        /// <summary>
        /// Response is passed by ref, so the implementation may replace the caller's message as
        /// well as add to it.
        /// </summary>
        void AddMessageToResponce(ref BaseModel Response);

        /// <summary>
        /// Reads whether the CRU onsite option is checked in the request.
        /// </summary>
        bool IsCRUOnsiteChecked(BaseModel request);

        /// <summary>
        /// Response is passed by ref; the purchase URL message is built from the given hardware
        /// issues.
        /// </summary>
        void AddPurchaseUrlMessageToResponce(ref BaseModel Response, List<HwIssue> HardwareIssues);
        /// <summary>
        /// IsPhoneHomeServerUpdateContacts
        /// </summary>
        /// <param name="PrimaryContact"></param>
        /// <param name="SecondaryContact"></param>
        /// <param name="PrevCompany"></param>
        /// <param name="AccessToken"></param>
        /// <param name="DeviceDetails"></param>
        /// <param name="RegistrationId"></param>
        /// <param name="ProfileID"></param>
        /// <param name="RegId"></param>
        bool IsPhoneHomeServerUpdateContacts(CustomerContact PrimaryContact, CustomerContact SecondaryContact, string PrevCompany, string AccessToken, DeviceDetails DeviceDetails, string RegistrationId, string ProfileID, out string RegId);
        /// <summary>
        /// When Delete user, de register the current context
        /// </summary>
        /// <param name="MyAccountProfileId"></param>
        /// <param name="PhoneHomeServerRegistrationId"></param>
        /// <param name="DeviceDetails"></param>
        bool DeRegister(string MyAccountProfileId, string PhoneHomeServerRegistrationId, DeviceDetails DeviceDetails);
        /// <summary>
        /// To check Diagnostic Scan Information is null or not
        /// </summary>
        /// <returns></returns>
        bool IsDiagnosticScanInformationNull();

        /// <summary>
        /// Check Proxy address null or not
        /// </summary>
        /// <param name="ProxyAddress"></param>
        /// <returns></returns>
        bool IsProxyAddressNull(string ProxyAddress);
        /// <summary>
        /// To set Repository Value for File Case
        /// </summary>
        void SetRepositoryValue();

        /// <summary>
        /// To check is Hardware Status Failed based on last scan
        /// </summary>
        /// <returns></returns>
        bool CheckIsHardwareStatusFailed();
        /// <summary>
        /// For check case exist or not
        /// </summary>
        /// <returns></returns>
        bool IsCaseExist();
        /// <summary>
        /// To check warranty status on UI Launch
        /// </summary>
        void CheckWarrantyOnUILaunch();
        /// <summary>
        /// To  check update on ui launch
        /// </summary>
        void CheckForUpdateOnUILaunch(BaseModel request);
        /// <summary>
        /// To check request is valid or not in UIHandler
        /// </summary>
        /// <returns></returns>
        bool IsValidToExecute();

        /// <summary>
        /// To get TTK Agent path based on UI status
        /// </summary>
        /// <returns></returns>
        string GetTTKAgentPath();
    }
}
