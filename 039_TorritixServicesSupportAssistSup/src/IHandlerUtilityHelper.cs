/*
 * Declares 17 helper queries for handlers, mostly returning bools, paths or status values; none
 * takes a BaseModel except IsNotificationExists, where it is optional.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.Models;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public interface IHandlerUtilityHelper
    {
        FeaturesBasedOnPrivilege GetFeaturesBasedOnPrivilege();

        int GetUserConsentAvailability();

        /// <summary>
        /// Reduces a hardware status and three caller-supplied flags to one yes/no answer.
        /// </summary>
        bool IsHardwareStatusSubtitle(EHardwareStatus hwStatus, bool isShowSkip, bool isValidAlertToProcess, bool caseExist);

        /// <summary>
        /// TO get launch process argument
        /// </summary>
        /// <param name="launchArgument"></param>
        /// <returns></returns>
        string GetLaunchProcessArgument(string launchArgument);

        bool IsUILaunch();

        int GetAntiVirusAvailability();

        /// <summary>
        /// Takes a warranty status and returns one of the same type, so an implementer can map it
        /// or pass it through.
        /// </summary>
        EWarrantyStatus GetWarrantyStatus(EWarrantyStatus warrantyStatus);
        bool IsAutoScanEnabledOrNonScheduleScan();

        string GetSoftwareActivityLogPath();

        string GetHardwareActivityLogPath();

        string GetToolKitPath();

        bool IsCurrentUserAdmin();

        bool IsSprinklrChatBotEnabled();

        DSSSubscription GetActiveDSSSubscription();

        /// <summary>
        /// The request is optional and defaults to null, so callers may check without one.
        /// </summary>
        bool IsNotificationExists(BaseModel baseModel = null);

        bool IsUploadLogActivityAvailable(LaunchContext launchContext);

        /// <summary>
        /// Maps a LaunchContext to a ClientSource.
        /// </summary>
        ClientSource GetSourceFromLaunchContext(LaunchContext launchContext);
    }

}
