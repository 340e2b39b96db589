/*
 * Adapts the commercial daily workflow. Server updates and warranty updates go to the processor,
 * and the hash database update goes through Communication. Case query, driver scan, auto upgrade
 * and site configuration sync are empty overrides, so those daily steps do nothing here.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    public class PromanageDailyWorkflowTask : CommercialDailyWorkflowTask
    {
        internal override void UpdateServer()
        {
            SupportAssistProcessor.UpdateServer();
        }

        /// <summary>
        /// The empty body makes this step a no-op whenever the base workflow calls it.
        /// </summary>
        internal override void ExecuteCaseQuery()
        {
            // NA
        }

        internal override void UpdateWarranty()
        {
            SupportAssistProcessor.UpdateWarranty();
        }

        internal override void AutoUpdateHashDB()
        {
            Communication.TriggerAutoUpdateForHashDB();
        }

        internal override void ProcessDriverScan()
        {
            // NA
        }

        internal override void InitiateAutoUpgrade()
        {
            // NA
        }

        internal override void SyncSiteConfiguration()
        {
            // NA
        }
    }
}
