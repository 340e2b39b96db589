using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.WebsocketConnection;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    /// <summary>
    /// Hands the agent's replies to client requests (the serialised ClientRequest) to the waiting
    /// WebSocketClientMessageWrapper.
    /// </summary>
    public class UIClientMessageDispatcher : IWebSocketClientMessageDispatcher
    {
        public event System.EventHandler<MessageEventArguments> OnMessageReceived;

        public void SetResponse(string responseData)
        {
            OnMessageReceived?.Invoke(this, new MessageEventArguments(responseData));
        }
    }
}
