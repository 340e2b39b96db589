using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    /// <summary>
    /// The workflow engine as the handlers see it: it keeps every message they hand it (answers,
    /// acknowledgements, commands to run) in order, and its sessions give each client a fixed
    /// signature; the clients named connected count as connected.
    /// </summary>
    public sealed class RecordingEngine : IWorkflowEngineManager, IWorkflowSessionManager
    {
        private readonly List<KeyValuePair<string, BaseModel>> sent = new List<KeyValuePair<string, BaseModel>>();

        public HashSet<ClientSource> Connected { get; } = new HashSet<ClientSource>();

        public IWorkflowSessionManager SessionManager => this;

        public void Execute(BaseModel request) => Record("Execute", request);

        public void SendResponse(BaseModel response) => Record("Response", response);

        public void SendAcknowledgementAsync(BaseModel request) => Record("Ack", request);

        public void TerminateSession(BaseModel request) => Record("Terminate", request);

        public void CreateSession()
        {
        }

        public string GetSessionSignature(ClientSource client) => "signature-" + client;

        public int GetSequenceNumer(ClientSource client) => 1;

        public bool IsClientConnected(ClientSource client)
        {
            lock (sent)
            {
                return Connected.Contains(client);
            }
        }

        public string GetWebSocketSessionId(ClientSource client) => "session-" + client;

        public void TerminateSession(ClientSource client)
        {
        }

        /// <summary>
        /// The messages kept so far, with their kind (Execute, Response, Ack, Terminate); forgets them.
        /// </summary>
        public List<KeyValuePair<string, BaseModel>> Take()
        {
            lock (sent)
            {
                var taken = sent.ToList();
                sent.Clear();
                return taken;
            }
        }

        /// <summary>
        /// A message as "kind MessageID/Command -> target".
        /// </summary>
        public static string Describe(KeyValuePair<string, BaseModel> message) =>
            $"{message.Key} {message.Value?.MessageHeader?.MessageID}/{message.Value?.MessageHeader?.Command} -> {message.Value?.MetaData?.Target}";

        private void Record(string kind, BaseModel message)
        {
            // A copy, as the handlers go on changing the models they send.
            BaseModel copy = message == null ? null : JsonConvert.DeserializeObject<BaseModel>(JsonConvert.SerializeObject(message));
            lock (sent)
            {
                sent.Add(new KeyValuePair<string, BaseModel>(kind, copy));
            }
        }
    }
}
