/*
 * Holds a fixed set of CommandTable mappings and answers whether an incoming message's header
 * matches one of them. The constructor fills the list once per instance, and CheckForActionNeeded
 * then scans it for an entry whose MessageID and Command both equal the header's values. The list
 * is private and readonly and is only read after construction, so every call on one instance sees
 * the same entries. The class exposes this check through the IAckActionRequired interface it
 * implements.
 */
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// The AckActionsRequiredList class maintain list of commands
    /// which are not supposed to return action required command response
    /// </summary>
    public class AckActionRequiredList : IAckActionRequired
    {
        /// <summary>
        /// maintain list of commands which are not 
        /// supposed to return action required response
        /// </summary>
        private readonly List<CommandMapping> ackActionRequired = new List<CommandMapping>();
        /// <summary>
        /// Fills the lookup list from static CommandTable mappings. The order of the Add calls has
        /// no effect on the result, because the check only asks whether any entry matches. An entry
        /// added more than once changes nothing, since one match is enough.
        /// </summary>
        public AckActionRequiredList()
        {
            ackActionRequired.Add(CommandTable.SRETerminateHandler);
            ackActionRequired.Add(CommandTable.PrepStepHandler);
            ackActionRequired.Add(CommandTable.CleanFilesScanHandler);
            ackActionRequired.Add(CommandTable.CleanFilesFixSREHandler);
            ackActionRequired.Add(CommandTable.OptimizeNetworkScanHandler);
            ackActionRequired.Add(CommandTable.OptimizeNetworkFixSREHandler);
            ackActionRequired.Add(CommandTable.TunePerformanceScanHandler);
            ackActionRequired.Add(CommandTable.TunePerformanceFixSREHandler);
            ackActionRequired.Add(CommandTable.DIY15SRETroubleShootHandler);
            ackActionRequired.Add(CommandTable.DIY6TroubleShootHandler);
            ackActionRequired.Add(CommandTable.SecurityScanHandler);
            ackActionRequired.Add(CommandTable.SecurityFixHandler);
            ackActionRequired.Add(CommandTable.SecurityScanStopSRE);
            ackActionRequired.Add(CommandTable.PcDrGetSettingsHandler);
            ackActionRequired.Add(CommandTable.DIY1SRETroubleShootHandler);
            ackActionRequired.Add(CommandTable.DIY1SRETroubleshootWiredHandler);
            ackActionRequired.Add(CommandTable.DIY1SRETroubleshootWirelessHandler);
            ackActionRequired.Add(CommandTable.DIY1SRERecheckHandler);
            ackActionRequired.Add(CommandTable.DIY15SRETroubleShootHandler);
            ackActionRequired.Add(CommandTable.DIY3SRETroubleShootHandler);
            ackActionRequired.Add(CommandTable.DIY4SRETroubleShootHandler);
            ackActionRequired.Add(CommandTable.DIY5SRETroubleShootHandler);
            ackActionRequired.Add(CommandTable.DIY15SRETroubleShootHandler);
            ackActionRequired.Add(CommandTable.DIY6TroubleShootHandler);
            ackActionRequired.Add(CommandTable.DIY13TroubleShootHandler);
            ackActionRequired.Add(CommandTable.UIHomePageHandler);
            ackActionRequired.Add(CommandTable.PcDrGetNotificationHandler);
            ackActionRequired.Add(CommandTable.PcDrCompleteNotificationHandler);
            ackActionRequired.Add(CommandTable.PCDrBSODAnalyze);
            ackActionRequired.Add(CommandTable.PcDrGetJobStatus);
            ackActionRequired.Add(CommandTable.PcDrHardwareTestRunDiags);
            ackActionRequired.Add(CommandTable.PcDrTerminateSession);
            ackActionRequired.Add(CommandTable.PcDrScheduledScanReadyHandler);
            ackActionRequired.Add(CommandTable.PcDrNotificationsHandler);
            ackActionRequired.Add(CommandTable.HwDeviceListHandler);
            ackActionRequired.Add(CommandTable.HwDiagListHandler);
            ackActionRequired.Add(CommandTable.PcDrCancelJob);
            ackActionRequired.Add(CommandTable.PcDrScheduledScanCheckHandler);
            ackActionRequired.Add(CommandTable.MigrationStartHandler);
            ackActionRequired.Add(CommandTable.MigrationInfoSetDriveMapping);
            ackActionRequired.Add(CommandTable.MigrationInfoUIDetailsHandler);
            ackActionRequired.Add(CommandTable.MigrationStop);
            ackActionRequired.Add(CommandTable.CDMGetJobStatus);
        }


        /// <summary>
        /// Method to check if the commands are present in the list
        /// supposed to return action required commands and 
        /// find out that an action required should be returned or not
        /// </summary>
        /// <param name="message">takes message object as input</param>
        /// <returns>true or false based on the command</returns>
        public bool CheckForActionNeeded(BaseModel message)
        {
            // An entry matches only when both its MessageID and its Command equal the header's
            // values, so a mapping with the same MessageID but a different Command does not count.
            // FirstOrDefault scans the list in order and yields null when nothing matches, which
            // gives false. The lambda reads message.MessageHeader on each entry it checks, and the
            // list is never empty, so a null message or header throws instead of returning false.
            if (ackActionRequired.FirstOrDefault(item => item.MessageID == message.MessageHeader.MessageID && item.Command == message.MessageHeader.Command) == null)
                return false;

            // Reached only when some entry matched both fields. For example, a header whose
            // MessageID and Command equal those of the PcDrCancelJob mapping gives true.
            return true;
        }

    }
}
