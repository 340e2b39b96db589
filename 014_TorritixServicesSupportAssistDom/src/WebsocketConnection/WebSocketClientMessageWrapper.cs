// Synchronous client requests to the agent over the UI's websocket (033's websocket server, 039's
// ClientRequestHandler behind it). One request at a time:
// - request: a text message holding a BaseModel with MetaData { SequenceNumber (counting up from 1), Source (the
//   ClientSource given to Initialize), Target SupportAssistClient, Version "1.0.0", MessageType Request,
//   SessionSignature (given to Initialize, LaunchArgs.SessionSignature), AckRequired false } and MessageHeader
//   { MessageID "ClientRequest", Command "GetApiResponse", Message { "ClientRequest": the ClientRequest object
//   (RequestType, RequestArguments) } };
// - reply: a BaseModel with the same MessageID and Command whose Message["ClientRequest"] is a ClientRequest
//   with its Response list filled in. The socket's owner (the window holding the IWebSocketClient) hands the
//   serialised ClientRequest of such a reply to the dispatcher (UIClientMessageDispatcher.SetResponse);
//   SendRequest returns the first reply that comes after its request, or an empty string when the socket is
//   not open or no reply came within 30 seconds.
using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using MessageEventArguments = Torritix.Services.SupportAssist.CommunicationPipe.MessageEventArguments;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.WebsocketConnection
{
    /// <summary>
    /// Hands on the agent's replies to client requests, as the serialised ClientRequest.
    /// </summary>
    public interface IWebSocketClientMessageDispatcher
    {
        event EventHandler<MessageEventArguments> OnMessageReceived;
    }

    public sealed class WebSocketClientMessageWrapper
    {
        public const string ClientRequestMessageId = "ClientRequest";
        public const string ClientRequestCommand = "GetApiResponse";
        private const int ReplyTimeoutMilliseconds = 30000;
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(WebSocketClientMessageWrapper), string.Empty);

        private readonly object _requestLock = new object();
        private IWebSocketClient _client;
        private IWebSocketClientMessageDispatcher _dispatcher;
        private ClientSource _source;
        private string _sessionSignature;
        private int _sequenceNumber;

        private WebSocketClientMessageWrapper()
        {
        }

        public static WebSocketClientMessageWrapper Instance { get; } = new WebSocketClientMessageWrapper();

        /// <summary>
        /// Points the wrapper at a connected client and the dispatcher its replies come through; called again
        /// on every (re)connect.
        /// </summary>
        public void Initialize(IWebSocketClient client, IWebSocketClientMessageDispatcher dispatcher, ClientSource source, string sessionSignature)
        {
            lock (_requestLock)
            {
                _client = client;
                _dispatcher = dispatcher;
                _source = source;
                _sessionSignature = sessionSignature;
            }
        }

        /// <summary>
        /// Sends the request and waits for its reply (the serialised ClientRequest); empty when there is none.
        /// </summary>
        public string SendRequest(ClientRequest clientRequest)
        {
            lock (_requestLock)
            {
                if (_client == null || _dispatcher == null)
                {
                    Logger.Error("Client request " + clientRequest?.RequestType + " sent before the websocket was connected");
                    return string.Empty;
                }
                string reply = null;
                using (var received = new ManualResetEventSlim())
                {
                    EventHandler<MessageEventArguments> onReply = (sender, e) =>
                    {
                        reply = e.Message;
                        received.Set();
                    };
                    _dispatcher.OnMessageReceived += onReply;
                    try
                    {
                        var request = new BaseModel
                        {
                            MetaData = new MetaData
                            {
                                SequenceNumber = Interlocked.Increment(ref _sequenceNumber),
                                Source = _source,
                                Target = ClientSource.SupportAssistClient,
                                Version = "1.0.0",
                                MessageType = MessageType.Request,
                                SessionSignature = _sessionSignature,
                                AckRequired = false
                            },
                            MessageHeader = new MessageHeader
                            {
                                MessageID = ClientRequestMessageId,
                                Command = ClientRequestCommand,
                                Message = new Dictionary<string, object> { { ClientRequestMessageId, clientRequest } }
                            }
                        };
                        if (!_client.SendMessage(JsonConvert.SerializeObject(request)))
                        {
                            Logger.Error("Client request " + clientRequest.RequestType + " could not be sent");
                            return string.Empty;
                        }
                        if (!received.Wait(ReplyTimeoutMilliseconds))
                        {
                            Logger.Error("No reply to client request " + clientRequest.RequestType);
                            return string.Empty;
                        }
                        return reply ?? string.Empty;
                    }
                    finally
                    {
                        _dispatcher.OnMessageReceived -= onReply;
                    }
                }
            }
        }
    }
}
