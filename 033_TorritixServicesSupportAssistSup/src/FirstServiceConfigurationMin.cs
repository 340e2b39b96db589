/*
 * Runs the one-time setup a service performs on its first start after installation. This covers
 * folder and registry permissions, installation and device records, seeded application settings, a
 * product scan update and an auto-update task. Derived classes supply the data folder through
 * GetDataPath, which feeds both the folder permission step and the stored path settings.
 * Initialization calls the steps in a fixed order. The two seeding methods here catch and log
 * their own errors, so a failure inside them does not stop the steps after them.
 */
#region references
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using Torritix.Services.SupportAssist.FactoryHelper;
using Torritix.Services.SupportAssist.SecurityUtility;
#endregion

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    ///  Initializes required data on the first service start after setup
    /// </summary>
    public abstract class FirstServiceConfigurationMin : ServiceBaseMin, IFirstServiceConfigurationMin
    {
        #region Private Declarations

        /// <summary>
        /// First Service Configuration Logger
        /// </summary>
        internal static readonly ILogger Logger = LogManager.GetLogger(typeof(FirstServiceConfigurationMin));

        #endregion

        #region Protected methods

        /// <summary>
        /// Gets the Data Path of the Application i.e., ProgramData Folder
        /// </summary>
        /// <returns>Data Path as string value</returns>
        internal abstract string GetDataPath();

        #endregion

        #region Public Methods

        /// <summary>
        /// Invokes methods that does Setup Initialization Process
        /// </summary>
        public void Initialization()
        {
            Logger.Info("First Service Start Configuration method called");
            // An exception that escapes any call in this block skips every call after it. The
            // catch below only logs it and does not rethrow, so the caller never sees the failure.
            try
            {
                SetFolderPermission(GetDataPath());
                SetSecureRegistryKeyPermission();
                SaveInstallationDetails(false);
                SaveDeviceDetails();
                FirstSeedInfo();
                UpdateProductScan();
                CreateAutoUpdateTaskSchedule();
            }
            catch (Exception ex)
            {
                Logger.Error($"Excepion occured during First service start {ex}");
            }
        }

        /// <summary>
        /// Check whether DSD port can be enabled. 
        /// </summary>
        /// <returns>true: dsd port can be enabled</returns>
        public virtual bool CanEnableDsdPort()
        {
            // The default allows the port; derived classes can override this virtual method to
            // refuse it.
            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Seeds the First Service Configuration Information on the Setup.
        /// </summary>
        /// 
        private void FirstSeedInfo()
        {
            try
            {
                // A ConfigIE proxy is stored only when no proxy record exists or its ProxyType is
                // null or empty, so a proxy choice already saved survives a repeated run.
                if (string.IsNullOrEmpty(DataAccess.GetProxy()?.ProxyType))
                {
                    DataAccess.SaveProxyDetails(new Proxy { ProxyType = EProxyOption.ConfigIE.ToString() });
                }

                DataAccess.SaveAppSettingValue(EAppSetting.IsCommercial, ApplicationConfiguration.AppSettings.IsCommercial.ToString());
                // IsPromanage is stored upper-cased, while IsCommercial keeps the casing its
                // ToString produces.
                DataAccess.SaveAppSettingValue(EAppSetting.IsPromanage, ApplicationConfiguration.AppSettings.IsPromanage.ToString().ToUpper());
                DataAccess.SaveAppSettingValue(EAppSetting.IsFirstUserInstallDialog, "TRUE".ToString());

                // TempFilePath is the machine-wide common application data folder joined with the
                // configured SupportAssistAppDataPath, not the folder returned by GetDataPath.
                string applicationData = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ApplicationConfiguration.AppSettings.SupportAssistAppDataPath);

                DataAccess.SaveAppSettingValue(EAppSetting.TempFilePath, applicationData);
                // The agent's data folders the other parts read (packages, log purge, rebuild, rule sets).
                string dataPath = GetDataPath();
                DataAccess.SaveAppSettingValue(EAppSetting.WorkingDirectory, dataPath);
                DataAccess.SaveAppSettingValue(EAppSetting.AppDataPath, dataPath);
                DataAccess.SaveAppSettingValue(EAppSetting.CommonApplicationData, dataPath);
                // Example: if GetDataPath returns D:\Data, the database path is D:\Data\db and the
                // configuration path is D:\Data\Agent\Config.
                DataAccess.SaveAppSettingValue(EAppSetting.SupportAssistDataBasePath, Path.Combine(dataPath, "db"));
                DataAccess.SaveAppSettingValue(EAppSetting.AppConfigurationPath, Path.Combine(dataPath, "Agent", "Config"));
                DataAccess.SaveAppSettingValue(EAppSetting.InstallationFolder, DataAccess.GetInstallationDir());
                DataAccess.SaveRestorPoint();
                // OpenSubKey returns null when the key is absent, and IntegratePCDr is then left
                // unwritten. Because the key is opened for writing, denied access throws and lands
                // in the catch below, skipping every setting after this line.
                if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PC-Doctor\PC-Doctor for Windows", true) != null)
                {
                    DataAccess.SaveAppSettingValue(EAppSetting.IntegratePCDr, "TRUE");
                }
                DataAccess.SaveAppSettingValue(EAppSetting.IsInstallDateTimeUpdatedForScan, "TRUE");
                DataAccess.SaveAppSettingValue(EAppSetting.IsHttpsDisabled, "FALSE");
                DataAccess.SaveAppSettingValue(EAppSetting.SecureEnclaveSupportStatus, "TRUE");
                DataAccess.SaveAppSettingValue(EAppSetting.BiosLockStatus, "TRUE");
                DataAccess.SaveAppSettingValue(EAppSetting.SecureBootStatus, "TRUE");

                // FirstServiceStart goes to the repository rather than through DataAccess. Since
                // it comes after most saves, an exception earlier in this method means it is never
                // written.
                Repository.SetValue("FirstServiceStart", "FALSE");
                DataAccess.SaveAppSettingValue(EAppSetting.IsDeleteLogDetected, "FALSE");
                DataAccess.SaveAppSettingValue(EAppSetting.MaxLogArchiveNumber, "");
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so Initialization still goes on to
                // UpdateProductScan and CreateAutoUpdateTaskSchedule.
                Logger.Error(string.Format("Error occurrd in FirstSeedInfo method {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Saves the device details.
        /// </summary>
        private void SaveDeviceDetails()
        {
            try
            {

                DeviceDetails deviceDetails = DeviceDetailsProvider.GetDeviceDetails();

                deviceDetails.Version = BootstrapperUtility.GetPropertyValue(FactoryConstant.RegistrySAAKey, "Version");

                // Creating the Guid for Installation ID and it is stored in the database.
                var installId = CreateGuid.GenerateSipHashGuidForServiceTag(deviceDetails.ServiceTag);

                // The install ID is derived from the service tag. When that yields null or empty,
                // InstallID keeps whatever value the device details already carried.
                if (!string.IsNullOrEmpty(installId))
                {
                    deviceDetails.InstallID = installId;
                }

                DataAccess.SaveDeviceDetails(deviceDetails);

                // The first boot date is stored as a Unix timestamp in string form.
                DataAccess.SaveAppSettingValue(EAppSetting.InstallFirstBootDateTime, deviceDetails.FirstBootDate.ToUnixTimeStamp().ToString());

            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace. The failure does not
                // stop FirstSeedInfo from running next.
                Logger.Error("Error Occurrd while saving the device details." + ex.Message);
            }
        }

        #endregion
    }
}
