using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.WebsocketConnection;
using Newtonsoft.Json;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    /// <summary>
    /// Sends one request over the shared WebSocket wrapper and waits for its reply.
    /// </summary>
    public class ClientRequestUtility : IClientRequestUtility
    {
        /// <summary>
        /// Sends the given command and returns the first response value.
        /// </summary>
        public string GetWebApiResponseByCommand(string commandName)
        {
            ClientRequest clientRequest = this.CreateClientRequest();
            clientRequest.RequestType = commandName;
            ClientRequest clientResponse =
                JsonConvert.DeserializeObject<ClientRequest>(
                    WebSocketClientMessageWrapper.Instance.SendRequest(clientRequest));
            // No reply, or an empty or missing Response list, gives null. Otherwise only the first
            // entry's Value is returned and any further entries are ignored.
            return
                clientResponse?.Response == null || !clientResponse.Response.Any()
                   ? null
                   : clientResponse.Response[0].Value;

        }

        /// <summary>
        /// Creates the client request.
        /// </summary>
        /// <returns></returns>
        private ClientRequest CreateClientRequest()
        {
            // RequestArguments starts as an empty list rather than null.
            return new ClientRequest
            {
                RequestArguments = new List<Arguments>()
            };
        }
    }
}
