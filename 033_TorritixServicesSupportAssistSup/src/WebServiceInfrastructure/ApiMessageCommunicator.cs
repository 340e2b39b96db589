namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Threading;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Torritix.Services.SupportAssist.CommunicationPipe;
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Torritix.Services.SupportAssist.WorkflowEngine;
    using Unity;

    /// <summary>
    /// The bridge of the local API clients to the workflow engine: each request gets its own sequence
    /// number, and the reply carrying that number completes it.
    /// </summary>
    public class ApiMessageCommunicator : IApiMessageCommunicator
    {
        public const string ClientRequestMessageId = "ClientRequest";

        public const string ClientRequestCommand = "GetApiResponse";

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ApiMessageCommunicator), string.Empty);

        private readonly ConcurrentDictionary<int, PendingRequest> _pending = new ConcurrentDictionary<int, PendingRequest>();

        private int _sequenceNumber;

        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// How long a request waits for its reply.
        /// </summary>
        public TimeSpan ReplyTimeout { get; set; } = TimeSpan.FromSeconds(30);

        public ClientRequest SendRequest(ClientRequest request, ClientSource source)
        {
            int sequenceNumber = Interlocked.Increment(ref _sequenceNumber);
            var pending = new PendingRequest();
            _pending[sequenceNumber] = pending;
            try
            {
                WorkflowEngineManager.Execute(new BaseModel
                {
                    MetaData = new MetaData
                    {
                        SequenceNumber = sequenceNumber,
                        Source = source,
                        Target = ClientSource.SupportAssistAgent,
                        Version = "1.0.0",
                        MessageType = MessageType.Request,
                        AckRequired = false
                    },
                    MessageHeader = new MessageHeader
                    {
                        MessageID = ClientRequestMessageId,
                        Command = ClientRequestCommand,
                        Status = true,
                        Message = new Dictionary<string, object> { { ClientRequestMessageId, JsonConvert.SerializeObject(request) } }
                    }
                });
                if (!pending.Received.Wait(ReplyTimeout))
                {
                    Logger.Error("No reply to the client request " + request?.RequestType);
                    return null;
                }
                return pending.Reply;
            }
            finally
            {
                _pending.TryRemove(sequenceNumber, out pending);
                pending?.Received.Dispose();
            }
        }

        public void ReceiveResponse(BaseModel response)
        {
            if (response?.MetaData == null || !_pending.TryGetValue(response.MetaData.SequenceNumber, out PendingRequest pending))
            {
                return;
            }
            object reply = null;
            response.MessageHeader?.Message?.TryGetValue(ClientRequestMessageId, out reply);
            pending.Reply = reply == null ? null
                : reply as ClientRequest ?? (reply is JToken token ? token.ToObject<ClientRequest>() : JsonConvert.DeserializeObject<ClientRequest>(reply.ToString()));
            pending.Received.Set();
        }

        private sealed class PendingRequest
        {
            public ManualResetEventSlim Received { get; } = new ManualResetEventSlim();

            public ClientRequest Reply { get; set; }
        }
    }
}
