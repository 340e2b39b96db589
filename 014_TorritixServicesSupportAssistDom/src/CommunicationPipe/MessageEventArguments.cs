using System;

namespace Torritix.Services.SupportAssist.CommunicationPipe
{
    /// <summary>
    /// Event data carrying one message as text: a reply handed on by a websocket client message
    /// dispatcher, or a notice of the hosted page ("true"/"false" for the SRE and backdrop states).
    /// Distinct from DomainModel.MessageEventArguments, which carries a BaseModel.
    /// </summary>
    public class MessageEventArguments : EventArgs, IMessageEventArguments
    {
        public MessageEventArguments(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }

    /// <summary>
    /// Text message of an event.
    /// </summary>
    public interface IMessageEventArguments
    {
        string Message { get; set; }
    }
}
