/*
 * Performs first-run set-up tasks: scheduling the randomised auto-update task, saving installation
 * details, defaulting the product-scan setting and marking product setup done, replacing a
 * folder's access rules, and removing the Users group from the secure registry key. Unity injects
 * the collaborators through the [Dependency] properties. Each public method wraps its work in
 * try/catch and only logs failures, so one failed step does not stop a caller from running the
 * next.
 */
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using System;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Security.Principal;
using Torritix.Services.SupportAssist.FactoryHelper;
using Torritix.Services.SupportAssist.SystemDetailsProvider;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    public class ServiceBaseMin
    {
        private ILogger _logger;
        /// <summary>
        /// Created on first use and cached in _logger.
        /// </summary>
        private ILogger Logger => _logger ?? (_logger = LogManager.GetLogger(typeof(ServiceBaseMin), string.Empty));

        [Dependency]
        public IDataAccess DataAccess { get; set; }
        [Dependency]
        public IRepository Repository { get; set; }
        [Dependency]
        public IScheduler Scheduler { get; set; }
        [Dependency]
        public IDeviceDetailsProvider DeviceDetailsProvider { get; set; }

        /// <summary>
        /// Add autoupdatetask to scheduler. This method schedules the randomize helper task
        /// </summary>
        public virtual void CreateAutoUpdateTaskSchedule()
        {
            Logger.Info("Autoupdate Task Creation");

            try
            {
                string installDir = DataAccess.GetInstallationDir();
                // The stored install directory is passed on as read; unlike InstallAppx, there is
                // no fallback when it is empty.
                Scheduler.CreateRandomizeAutoUpdateTaskSchedule(installDir);
            }
            catch (Exception exception)
            {
                Logger.Error($"Exception occured while processing CreateAutoUpdateTaskSchedule. {exception.Message}");
            }
        }
        /// <summary>
        /// Method used for adding default entries in Db
        /// </summary>
        /// <param name="isUpgrade"></param>
        public void SaveInstallationDetails(bool isUpgrade)
        {
            Logger.Info("Saving Installation Details in DB");
            try
            {
                // Whether this is an upgrade is passed straight to the data layer, which decides
                // which default entries to write.
                DataAccess.SaveInstallationDetails(isUpgrade);
            }
            catch (Exception exception)
            {
                Logger.Error($"Exception occured while processing SaveInstallationDetails. {exception.Message}");
            }
        }

        /// <summary>
        /// Method used for updating productscan value in Db
        /// </summary>
        public void UpdateProductScan()
        {
            Logger.Info("Updating Product Scan enable value");
            try
            {
                var productScanValue = DataAccess.GetAppSettingValue(EAppSetting.ProductScanEnable);
                // Seeds None only when the value is null or empty, so a value already chosen
                // survives reinstalls.
                if (string.IsNullOrEmpty(productScanValue))
                {
                    DataAccess.SaveAppSettingValue(EAppSetting.ProductScanEnable, EDriverScanSupport.None.ToString(), isEncrypted: false);
                    Logger.Debug("Saving productscanenable value to None when Null or Empty");
                }

                // Written on every call, even when the setting already existed; it is skipped only
                // if an earlier save in this block throws.
                DataAccess.SaveAppSettingValue(EAppSetting.ProductSetupDone, "TRUE", isEncrypted: false);
            }
            catch (Exception exception)
            {
                Logger.Error($"Exception occured while processing UpdateProductScan. {exception.Message}");
            }
        }


        /// <summary>
        /// Method to set folder permission
        /// </summary>
        /// <param name="folderPath"></param>
         public void SetFolderPermission(string folderPath)
        {
            try
            {
                // A null, empty or missing folder path makes the method return without changes or
                // a log entry.
                if (!string.IsNullOrEmpty(folderPath) && System.IO.Directory.Exists(folderPath))
                {
                    // Well-known SIDs are used instead of account names, so localised group names
                    // do not matter.
                    SecurityIdentifier administrators = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                    System.Security.AccessControl.DirectorySecurity directorySecurity;
                    SecurityIdentifier localSystem = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                    SecurityIdentifier users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                    Logger.Info("Forming the new set of access defined for the folder");

                    // The existing ACL is read first, so the new rules are added alongside the
                    // entries already present.
                    directorySecurity = System.IO.Directory.GetAccessControl(folderPath);
                    // ContainerInherit with ObjectInherit and no propagation flags applies each
                    // rule to the folder, its subfolders and its files.
                    System.Security.AccessControl.FileSystemAccessRule administratorAccessFullControlRule = new System.Security.AccessControl.FileSystemAccessRule(
                    administrators,
                    System.Security.AccessControl.FileSystemRights.FullControl,
                    System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
                    System.Security.AccessControl.PropagationFlags.None,
                    System.Security.AccessControl.AccessControlType.Allow);

                    // Windows checks deny entries before allow entries in canonical order, so
                    // Administrators keep full control except for executing files.
                    System.Security.AccessControl.FileSystemAccessRule administratorAccessDenyExeucteFileRule = new System.Security.AccessControl.FileSystemAccessRule(
                    administrators,
                    System.Security.AccessControl.FileSystemRights.ExecuteFile,
                    System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
                    System.Security.AccessControl.PropagationFlags.None,
                    System.Security.AccessControl.AccessControlType.Deny);

                    System.Security.AccessControl.FileSystemAccessRule localSystemAccessFullControlRule = new System.Security.AccessControl.FileSystemAccessRule(
                    localSystem,
                    System.Security.AccessControl.FileSystemRights.FullControl,
                    System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
                    System.Security.AccessControl.PropagationFlags.None,
                    System.Security.AccessControl.AccessControlType.Allow);

                    // Gives SYSTEM the same pairing as Administrators: full control, minus the
                    // right to execute files.
                    System.Security.AccessControl.FileSystemAccessRule localSystemAccessDenyExecuteFileRule = new System.Security.AccessControl.FileSystemAccessRule(
                    localSystem,
                    System.Security.AccessControl.FileSystemRights.ExecuteFile,
                    System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
                    System.Security.AccessControl.PropagationFlags.None,
                    System.Security.AccessControl.AccessControlType.Deny);

                    // Users get read-only access; they have no write or execute rule.
                    System.Security.AccessControl.FileSystemAccessRule userAccessReadRule = new System.Security.AccessControl.FileSystemAccessRule(
                    users,
                    System.Security.AccessControl.FileSystemRights.Read,
                    System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
                    System.Security.AccessControl.PropagationFlags.None,
                    System.Security.AccessControl.AccessControlType.Allow);
                    directorySecurity.AddAccessRule(administratorAccessFullControlRule);
                    directorySecurity.AddAccessRule(administratorAccessDenyExeucteFileRule);
                    directorySecurity.AddAccessRule(localSystemAccessFullControlRule);
                    directorySecurity.AddAccessRule(localSystemAccessDenyExecuteFileRule);
                    directorySecurity.AddAccessRule(userAccessReadRule);

                    // The explicit rules are written before inheritance is cut, so the folder is
                    // never left with only inherited entries removed and no replacements.
                    System.IO.Directory.SetAccessControl(folderPath, directorySecurity);
                    Logger.Info("Removing the inherited Access");
                    directorySecurity = System.IO.Directory.GetAccessControl(folderPath);
                    // Protection with preserveInheritance false blocks inheritance from the parent
                    // and drops the inherited entries, leaving only explicit rules.
                    directorySecurity.SetAccessRuleProtection(true, false);
                    System.IO.Directory.SetAccessControl(folderPath, directorySecurity);
                    Logger.Info("Folder permissions set");
                }
            }
            catch (Exception ex)
            {
                Logger.Info("Restoring the inherited Access");
                // On failure, inheritance is turned back on so the folder stays reachable. A failure
                // of the restore too is only logged, so the first-run set-up goes on.
                try
                {
                    // Turns inheritance back on. When isProtected is false the second argument is
                    // ignored, so the parent's rules apply again.
                    System.Security.AccessControl.DirectorySecurity directorySecurity = System.IO.Directory.GetAccessControl(folderPath);
                    directorySecurity.SetAccessRuleProtection(false, true);
                    System.IO.Directory.SetAccessControl(folderPath, directorySecurity);
                }
                catch (Exception restoreException)
                {
                    Logger.Error($"Error occured while restoring the inherited access: {restoreException.Message}");
                }
                Logger.Error($"Error occured while Setting Folder Permission: {ex.Message}");
            }
        }

         /// <summary>
         /// Method to set registry key permission
         /// </summary>
        public void SetSecureRegistryKeyPermission()
        {
            try
            {
                // Opens the base registry key, and the secure subkey is then opened with the
                // rights needed to read permissions, change permissions and take ownership.
                var registryKey = BootstrapperUtility.GetBaseRegistryValue();
                var secureKey = registryKey.OpenSubKey(FactoryConstant.RegistrySAASecureKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.ReadPermissions | RegistryRights.ChangePermissions | RegistryRights.TakeOwnership);
                // A missing key is created through the bootstrapper and opened again. If it is
                // still missing, the method logs at Fatal and returns without changing anything.
                if (secureKey == null)
                {//Registry was not created. Create and Retrieve the SupportAssist secureKey
                    BootstrapperUtility.RegistryChangesOnFirstServiceStart(FactoryConstant.RegistrySAAKey, FactoryConstant.RegistrySAASecureKey, false);
                    secureKey = registryKey.OpenSubKey(FactoryConstant.RegistrySAASecureKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.ReadPermissions | RegistryRights.ChangePermissions | RegistryRights.TakeOwnership);
                    if (secureKey == null)
                    {
                        Logger.Fatal("Supportassist Profile Registry key not found");
                        return;
                    }
                }
                RegistrySecurity regKeySecurity = secureKey.GetAccessControl();
                // Protection with preserveInheritance true turns inherited rules into explicit
                // ones, so a Users rule inherited from the parent becomes removable here.
                regKeySecurity.SetAccessRuleProtection(true, true);
                secureKey.SetAccessControl(regKeySecurity);
                // The ACL is re-read so the loop sees the rules that were just converted to
                // explicit entries.
                regKeySecurity = secureKey.GetAccessControl();

                // The Users SID is turned into an NTAccount because the rules are listed as
                // NTAccount, and IdentityReference equality compares values.
                var baseAccountAccessUser = (NTAccount)new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null).Translate(typeof(NTAccount));
                foreach (RegistryAccessRule regAccessRule in regKeySecurity.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    if (regAccessRule.IdentityReference == baseAccountAccessUser)
                    {
                        // Each matching Users rule is removed and the ACL is written back after
                        // every removal.
                        regKeySecurity.RemoveAccessRuleSpecific(regAccessRule);
                        secureKey.SetAccessControl(regKeySecurity);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occured while registry permissions were being set. {ex.Message}");
            }
        }
    }
}
