/*
 * Consumer hooks for the shared alert-processing flow of SupportAssistAlertProcessorBase. The
 * metadata file goes to the software activity log folder, and site configuration always validates.
 * Registration is anonymous, and the static MOF hooks do nothing. InvokeAlertFlowResult decides
 * from the filtered alerts, warranty match, entitlement settings and TD status whether to create a
 * support case. It pushes a notification for click-feed, dismiss and taskbar sources and returns a
 * GetAlertFlowResult with code 0, 1 or 4 and a target page. isExpiredWarranty hands off to
 * IsOutofPlan only for out-of-warranty or no-serial-number statuses.
 */
namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    using System.Collections.Generic;
    using DomainModel;
    using Logger;
    using Persistence.Helpers;
    using UtilityFiles;
    using Notification;
    using System;
    using System.Linq;
    
    /// <summary>
    /// SupportAssist Alert Processor
    /// </summary>
    public class ConsumerSupportAssistAlertProcessor : SupportAssistAlertProcessorBase
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ConsumerSupportAssistAlertProcessor));

        /// <summary>
        /// Create meta data file.
        /// </summary>
        internal override void CreateMetaDataFile(string batchId)
        {
            // batchId is passed through so the metadata file is tied to that batch in the software
            // activity log folder.
            SupportAssistProcessor.CreateMetaDataFile(ApplicationConstant.SoftwareActivityLogs, batchId);
        }

        /// <summary>
        /// ValidateSiteConfiguration
        /// </summary>
        internal override bool ValidateSiteConfiguration()
        {
            // Site configuration never blocks the consumer alert flow.
            return true;
        }

        /// <summary>
        /// Invokes the registration if it is required.
        /// </summary>
        /// <returns>Is registration successful</returns>
        internal override bool InvokeRegistration()
        {
            // The flags are passed as (false, true), the reverse of the daily workflow's (true,
            // false) call.
            return anonymousRegistration.DoAnonymousRegistration(false, true);
        }

        /// <summary>
        /// Statics  Mof Alert information
        /// </summary>
        internal override void StaticMofAlertInformation()
        {
        }

        /// <summary>
        /// Statics Mof Case information
        /// </summary>
        internal override void StaticMofCaseInformation()
        {
        }

        internal override AlertFlowStatus InvokeAlertFlowResult(IEnumerable<Alert> filteredAlerts, bool isExpiredWarrantyAndModelMatch, EAlertFlowSource source, bool isTdUser)
        {

            // Any alert with a pending recommendation blocks case creation. Alerts with null
            // RecommendationDetails are ignored here.
            bool isAajPendingAlert = filteredAlerts.Any(x => x.RecommendationDetails != null && x.RecommendationDetails.Status == XmlSchemaDefinition.Generated.ERecommendationStatus.Pending);

            // The setting is compared with "TRUE" ignoring case. A missing or other value means
            // not enterprise, and the feature check below narrows it further.
            bool isEnterprise = string.Equals(DataAccess.GetAppSettingValue(EAppSetting.IsPartOfEntitlement), "TRUE",
                                              StringComparison.InvariantCultureIgnoreCase);
            if (isEnterprise)
            {
                isEnterprise = DataAccess.IsFeatureAvailableForEntitlement(ESupportAssistFeatures.RSTePSALogCollection);
            }
            
            /// case will be created for all the eligible users
            /// 1 - Income model users
            /// 2 - TD users
            if (!isAajPendingAlert && (isTdUser || isEnterprise) && !isExpiredWarrantyAndModelMatch)
            {
                // All three conditions must hold. For example, a TD user with no pending
                // recommendation and no expired-warranty match reaches CreateCase, but the same
                // user with a pending alert goes to the else branch.
                bool isIOCreated;
                // isIOCreated is filled in but not used afterwards.
                IEnumerable<CaseDetails> listOfCases = CreateCase(out isIOCreated);

                if (listOfCases != null && listOfCases.Any())
                {
                    if (source == EAlertFlowSource.ClickFeed ||
                        source == EAlertFlowSource.DismissAlert ||
                        source == EAlertFlowSource.TaskBar)
                    {
                        NotificationManager.PushNotification(ENotificationName.CaseCreationNotification.ToString());
                    }
                    
                    // Only the first case's CaseId is checked. If it is empty, control falls
                    // through to the code-4 result at the end.
                    if (!string.IsNullOrEmpty(listOfCases.FirstOrDefault().CaseId))
                    {
                        return GetAlertFlowResult(source, 1, "", false, EPage.Warranty, true);
                    }
                    
                }
                else
                {
                    // A null or empty case list returns code 1, with the true flag and no target
                    // page.
                    return GetAlertFlowResult(source, 1, "", true, EPage.None, true);
                }
            }
            else
            {
                if (source == EAlertFlowSource.ClickFeed ||
                        source == EAlertFlowSource.DismissAlert ||
                        source == EAlertFlowSource.TaskBar)
                {
                    NotificationManager.PushNotification(ENotificationName.NoAlertChatType.ToString());
                }
                // Not eligible for a case returns code 0 and sends the user to the default page.
                return GetAlertFlowResult(source, 0, "", false, EPage.DefaultPage, true);
            }
            // Reached only when cases were created but the first has an empty CaseId.
            return GetAlertFlowResult(source, 4, "", false, EPage.None, true);
        }

        internal override bool isExpiredWarranty(Warranty warrantyType, IEnumerable<Alert> filteredAlerts)
        {
            // A null warranty, or any status other than the two listed, counts as not expired.
            if (warrantyType != null)
            {
                if (warrantyType.Status == EWarrantyStatus.OutOfWarranty || warrantyType.Status == EWarrantyStatus.NoSerialNumberFound)
                {
                    return IsOutofPlan(filteredAlerts);
                }
            }

            return false;
        }
    }
}
