namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// InstallAppxPackage handles both first install and update; isUpdate selects which one.
    /// </summary>
    public interface IAppxHelper
    {
        void SubscribeToAppxInstallUninstall();

        /// <summary>
        /// Check Appx Package Version And Update
        /// </summary>
        /// <param name="isUpgradeServiceRequired">Is Upgrade Service Required</param>
        void CheckAppxVersionAndUpdateForCurrentUser(bool isUpgradeServiceRequired);

        /// <summary>
        /// Install Appx Package
        /// </summary>
        /// <param name="isUpdate">is Update Type</param>
        void InstallAppxPackage(bool isUpdate);
    }
}
