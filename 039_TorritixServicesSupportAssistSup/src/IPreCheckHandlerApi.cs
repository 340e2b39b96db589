/*
 * Adds four pre-check members to the base handler contract; only the send-to-CDM call reports an
 * outcome, as a bool, and the others return void.
 */
using Torritix.Services.SupportAssist.SupportAssistUtilities;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// to handle precheck functionality
    /// </summary>
    public interface IPreCheckHandlerApi : IBaseHandlerApi
    {
        bool SendPrechekMigrationMessageToCdm();
        void SendUnProcessedMessageToUi();

        void NetworkNameToUi(string networkName);

        void UpdateProcessedMessages(string errorCategory, ECDMStage cdmStage);

    }
}
