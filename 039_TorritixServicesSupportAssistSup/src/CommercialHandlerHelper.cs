namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    using AutoUpgradeHelper;
    using DataAccessLayer;
    using DomainModel;
    using Logger;
    using Unity;
    using Models;
    using Persistence.Helpers;
    using Repository;
    using SupportAssistAgentCore;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using UtilityFiles;

    /// <summary>
    /// Implements IHandlerHelper.
    /// </summary>
    public class CommercialHandlerHelper : IHandlerHelper
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CommercialHandlerHelper), string.Empty);

        /// <summary>
        /// Gets or sets Data Access.
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// Gets or sets communication.
        /// </summary>
        [Dependency]
        public ICommunication Communication { get; set; }

        /// <summary>
        /// Gets or sets the supportassist processor.
        /// </summary>
        [Dependency]
        public ISupportAssistProcessor SupportAssistProcessor { get; set; }

        /// <summary>
        /// Gets or sets the Auto Update.
        /// </summary>
        [Dependency]
        public IAutoUpdate AutoUpdate { get; set; }

        /// <summary>
        /// Gets or sets Repository
        /// </summary>
        [Dependency]
        public IRepository Repository { get; set; }

        /// <summary>
        /// Gets the base directory path.
        /// </summary>
        /// <returns>Returns root directory.</returns>
        public string GetRootDirectoryPath()
        {
            // The reports folder is under
            // CommonApplicationData\SupportAssistBusinessClient\Client\Agent\reports, shared by
            // all users of the machine.
            string saRootDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            string path = Path.Combine(saRootDirectory, "SupportAssistBusinessClient");
            path = Path.Combine(path, "Client");
            path = Path.Combine(path, "Agent");
            path = Path.Combine(path, "reports");
            return path;
        }

        /// <summary>
        /// This method gets the end tile name.
        /// </summary>
        /// <returns>Returns the appropriate end tile name.</returns>
        public string GetEndTileNameBasedOnEntitlement()
        {
            // Hardware is the default and also the fallback on error.
            string endTileName = EUITileName.Hardware.ToString();
            try
            {
                // The checks below run in increasing priority; a later enabled preference
                // overwrites an earlier one, so the last match wins. For example, with TempCache
                // and OptimizeNetwork both on, the result is OptimizeNetwork.
                bool isFileProtectFeatureAvailable = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.FileGuard);

                if (HandlerUtility.IsValidPreferenceValue(EPreference.TempCache))
                {
                    endTileName = EUITileName.CleanFiles.ToString();
                }

                if (HandlerUtility.IsValidPreferenceValue(EPreference.RunDiskCleanup))
                {
                    endTileName = EUITileName.TunePerformance.ToString();
                }

                if (HandlerUtility.IsValidPreferenceValue(EPreference.OptimizeNetwork))
                {
                    endTileName = EUITileName.OptimizeNetwork.ToString();
                }

                // RemoveVirus needs both the FileGuard entitlement and the Malwarescan preference.
                if (HandlerUtility.ConvertToBool(isFileProtectFeatureAvailable.ToString()) && HandlerUtility.IsValidPreferenceValue(EPreference.Malwarescan))
                {
                    endTileName = EUITileName.RemoveVirus.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured during GetEndTile : ", ex);
                endTileName = EUITileName.Hardware.ToString();
            }

            Logger.Info("EndTile of SRE Optimizations: " + endTileName);
            return endTileName;
        }

        /// <summary>
        /// This method checks for SA update.
        /// </summary>
        /// <param name="version">Current version.</param>
        /// <returns>Whether to update or not.</returns>
        public bool IsSAUpdateAvailable(string version)
        {
            // The version is compared only when the auto-update preference is on, because && skips
            // the call otherwise.
            return HandlerUtility.IsValidPreferenceValue(EPreference.SaAutoUpdate) && this.AutoUpdate.CheckForHigherVersion(version);
        }

        /// <summary>
        /// Update the privacy settings.
        /// </summary>
        /// <param name="request">Request message instance</param>
        /// <returns>Returns the result.</returns>
        public bool UpdatePrivacySettings(BaseModel request)
        {
            // Both privacy settings are always stored as "TRUE", whatever the request holds, and
            // the method always returns true.
            this.DataAccess.SaveAppSettingValue(EAppSetting.HardwareData, true.ToString().ToUpper(), false);
            this.DataAccess.SaveAppSettingValue(EAppSetting.ConfigurationData, true.ToString().ToUpper(), false);
            return true;
        }

        /// <summary>
        /// This method checks whether factory can be added or not.
        /// </summary>
        /// <param name="preference">The preference.</param>
        /// <param name="launchContext">The Launch Context.</param>
        /// <returns>Whether TRUE/FALSE.</returns>
        public bool CanAddFactory(EPreference preference, LaunchContext launchContext)
        {
            // DriverScan and PreOSValidation are always added, without a feature check.
            if ((preference == EPreference.DriverScan) || (preference == EPreference.PreOSValidation))
            {
                return true;
            }
            else
            {
                return HandlerUtility.FeatureValidationForScanFactory(preference, launchContext);
            }
        }

        /// <summary>
        /// Launches the and run schedule scan.
        /// </summary>
        /// <returns>returns the result.</returns>
        public bool LaunchAndRunScheduleScan()
        {
            this.SupportAssistProcessor.TriggerRunAllScan();
            return true;
        }

        /// <summary>
        /// Saves the UI busy in persistence.
        /// </summary>
        public void SaveUIBusyAppSettingValue()
        {
            DataAccess.SaveAppSettingValue(EAppSetting.UiIsOpeningBecauseSupportAssistHomeTileClick, "TRUE", false);
        }

        /// <summary>
        /// This method checks PCDr upgrade scenario.
        /// </summary>
        /// <returns>Returns Whether true/false.</returns>
        public bool CheckPcDrforUpgrade()
        {
            return HandlerUtility.ConvertToBool(this.Repository.GetValue<string>(RegistryEnum.SupportAssistSettings, "IsPCDrInstalled"));
        }

        /// <summary>
        /// Adds the message to responce.
        /// </summary>
        /// <param name="Response">The Base Model response.</param>
        public void AddMessageToResponce(ref BaseModel Response)
        {
            // Add throws if either key is already in the message, so this must run only once per
            // response.
            Response.MessageHeader.Message.Add(EInitMessage.IsCommercialUser.ToString(), "TRUE");
            Response.MessageHeader.Message.Add(EInitMessage.IsDriverEnabled.ToString(), HandlerUtility.IsValidPreferenceValue(EPreference.UpdateDrivers));
        }

        /// <summary>
        /// Determines whether [is cru onsite checked].
        /// </summary>
        /// <param name="request">The Base model request.</param>
        /// <returns>Returns Whether true/false.</returns>
        public bool IsCRUOnsiteChecked(BaseModel request)
        {
            return false;
        }

        /// <summary>
        /// Adds the purchase URL message to responce.
        /// </summary>
        /// <param name="Response">The Base Model response</param>
        /// <param name="HardwareIssues">The hardware issues.</param>
        public void AddPurchaseUrlMessageToResponce(ref BaseModel Response, List<HwIssue> HardwareIssues)
        {
            Response.MessageHeader.Message.Add(EHardwareIssue.CRUOnsite.ToString(), false);
        }

        /// <summary>
        /// Determines whether [is phone home server update contacts] [the specified primary contact].
        /// </summary>
        /// <param name="PrimaryContact">The primary contact.</param>
        /// <param name="SecondaryContact">The secondary contact.</param>
        /// <param name="PrevCompany">The previous company.</param>
        /// <param name="AccessToken">The access token.</param>
        /// <param name="DeviceDetails">The device details.</param>
        /// <param name="RegistrationId">The registration    identifier.</param>
        /// <param name="ProfileID">The profile identifier.</param>
        /// <param name="RegId">The reg identifier.</param>
        /// <returns>
        ///   <c>true</c> if [is phone home server update contacts] [the specified primary contact]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsPhoneHomeServerUpdateContacts(CustomerContact PrimaryContact, CustomerContact SecondaryContact, string PrevCompany, string AccessToken, DeviceDetails DeviceDetails, string RegistrationId, string ProfileID, out string RegId)
        {
            // The contact update passes a fixed placeholder email and phone number; a null or
            // empty registration ID counts as failure.
            RegId = this.Communication.PhoneHomeServer.UpdateContacts(PrimaryContact, SecondaryContact, PrevCompany, "anonymous@anonymous.com", "9999999999", AccessToken, DeviceDetails, RegistrationId, ProfileID, EProviderType.AuthService.ToString());

            if (!string.IsNullOrEmpty(RegId))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// De registers the specified my account profile identifier.
        /// </summary>
        /// <param name="MyAccountProfileId">My account profile identifier.</param>
        /// <param name="PhoneHomeServerRegistrationId">The phone home    server registration identifier.</param>
        /// <param name="DeviceDetails">The device details.</param>
        /// <returns>Returns (TRUE/FALSE).</returns>
        public bool DeRegister(string MyAccountProfileId, string PhoneHomeServerRegistrationId, DeviceDetails DeviceDetails)
        {
            return this.Communication.PhoneHomeServer.DeRegister(MyAccountProfileId, PhoneHomeServerRegistrationId, DeviceDetails);
        }

        /// <summary>
        /// This method checks diagnostic information and returns failure when DiagnosticsScanInformation is Null.
        /// </summary>
        /// <returns>Returns whether TRUE/FALSE.</returns>
        public bool IsDiagnosticScanInformationNull()
        {
            return false;
        }

        /// <summary>
        /// Determines whether the proxy address is null or empty.
        /// </summary>
        /// <param name="ProxyAddress">The proxy address.</param>
        /// <returns>
        ///   <c>true</c> if the specified proxy address is null or empty; otherwise, <c>false</c>.
        /// </returns>
        public bool IsProxyAddressNull(string ProxyAddress)
        {
            return string.IsNullOrEmpty(ProxyAddress);
        }

        /// <summary>
        /// Sets the repository value.
        /// </summary>
        public void SetRepositoryValue()
        {
            this.Repository.SetValue<string>("IsPCDrInstalled", "FALSE");
        }

        /// <summary>
        /// Determines whether [is hard ware status failed].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is hard ware status failed]; otherwise, <c>false</c>.
        /// </returns>
        public bool CheckIsHardwareStatusFailed()
        {
            bool ispremium, migrateHasUpdate;
            // Only the status is used; the premium and migrate flags that come out are ignored.
            EHardwareStatus hwStatus = DataAccess.GetHardWareStatus(out ispremium, out migrateHasUpdate);
            return hwStatus != EHardwareStatus.NoAlert;
        }

        /// <summary>
        /// Determines whether [is case exist].
        /// </summary>
        /// <returns>Returns whether a case exists.</returns>
        public bool IsCaseExist()
        {
            return DataAccess.IsCaseExist();
        }

        /// <summary>
        /// This method checks for warranty on UI launch; if the warranty is unknown or hasn't updated for 24 hours, then
        /// retrieve the same.
        /// </summary>
        public void CheckWarrantyOnUILaunch()
        {
            Warranty warranty = DataAccess.GetWarranty();
            bool isValidWarranty = false;
            // A missing or Unknown warranty always forces a full fetch; the 24-hour age rule
            // applies only with the UiLaunchWarrantyCheck entitlement. For example, a record
            // modified at 09:00 becomes stale at 09:00 the next day.
            if (warranty == null || warranty.Status == EWarrantyStatus.Unknown)
            {
                isValidWarranty = true;
            }
            else if (DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.UiLaunchWarrantyCheck))
            {
                if (warranty.ModifiedDate.AddHours(24) <= DateTime.Now)
                {
                    isValidWarranty = true;
                }
            }

            // Both branches run the check on a background thread so the UI launch does not wait,
            // and the thread does not keep the process alive. The flag passed is the opposite of
            // isValidWarranty.
            if (isValidWarranty)
            {
                Thread thread = new Thread(() =>
                                            {
                                                HandlerUtility.CheckForWarranty(false);
                                            })
                {
                    IsBackground = true
                };
                thread.Start();
            }
            else
            {
                Thread thread = new Thread(() =>
                {
                    HandlerUtility.CheckForWarranty(true);
                })
                {
                    IsBackground = true
                };
                thread.Start();
            }
        }

        /// <summary>
        /// Checking for updates on UI launch is not supported here.
        /// </summary>
        /// <param name="request">The Base Model request.</param>
        public void CheckForUpdateOnUILaunch(BaseModel request)
        {
            //// Do nothing. It is unsupported.
        }

        /// <summary>
        /// This method checks whether task is valid to execute
        /// </summary>
        /// <returns>Returns TRUE or FALSE.</returns>
        public bool IsValidToExecute()
        {
            return false;
        }

        /// <summary>
        /// Get the TTKAgent Installation Path
        /// </summary>
        /// <returns>return the TTKAgent Installation Path</returns>
        public string GetTTKAgentPath()
        {
            // This is the same base as GetRootDirectoryPath, without the reports folder.
            string saRootDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            string path = Path.Combine(saRootDirectory, "SupportAssistBusinessClient");
            path = Path.Combine(path, "Client");
            path = Path.Combine(path, "Agent");
            return path;
        }
    }
}
