/*
 * Builds the outgoing service tag broadcast: CheckForPassiveRemoteCommands fetches the tag list
 * from the injected ISupportAssistTechDirectService, joins it with commas, passes it through
 * EncryptedMessage and hands the result to SendMessage.
 */
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.RemoteCommandExecution
{
    public class SupportAssistBroadCastPublisher : SupportAssistInfrastructure.RemoteCommandExecution.ISupportAssistBroadCastPublisher
    {
        /// <summary>
        /// Unity sets this property after construction, so the object must come from the container
        /// before CheckForPassiveRemoteCommands is called.
        /// </summary>
        [Dependency]
        public ISupportAssistTechDirectService SupportAssistTechDirectService { get; set; }

        public void CheckForPassiveRemoteCommands()
        {
            //Get Service tag
            var resp = SupportAssistTechDirectService.GetServiceTagList();
            var tags = resp.Tags;

            // get list of service tags and join it with comma 
            var TagsUnderSelectedGroup = string.Join(",", tags);

            var encryptedString = EncryptedMessage(TagsUnderSelectedGroup);

            SendMessage(encryptedString);
        }

        private string EncryptedMessage(string incomingMessage)
        {
            //Dummy method to return service tag string
            return incomingMessage;
        }

        public void SendMessage(string message)
        {
        }

        public void CheckMessages()
        {
        }
    }
}
