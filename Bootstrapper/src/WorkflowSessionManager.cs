using System;
using System.Collections.Concurrent;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Unity;

namespace Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession
{
    /// <summary>
    /// The session of the agent's clients: one signature (handed to the programs the agent starts, which
    /// send it back) that each new session replaces, a message sequence per client, and the websocket
    /// connection each client last sent from.
    /// </summary>
    public class WorkflowSessionManager : IWorkflowSessionManager
    {
        private readonly ConcurrentDictionary<ClientSource, int> _sequenceNumbers = new ConcurrentDictionary<ClientSource, int>();

        private string _signature = Guid.NewGuid().ToString();

        [Dependency]
        public IUnityContainer Container { get; set; }

        public void CreateSession()
        {
            _signature = Guid.NewGuid().ToString();
            _sequenceNumbers.Clear();
        }

        public string GetSessionSignature(ClientSource client)
        {
            return _signature;
        }

        public int GetSequenceNumer(ClientSource client)
        {
            return _sequenceNumbers.AddOrUpdate(client, 1, (c, number) => number + 1);
        }

        public bool IsClientConnected(ClientSource client)
        {
            return !string.IsNullOrEmpty(GetWebSocketSessionId(client));
        }

        public string GetWebSocketSessionId(ClientSource client)
        {
            return Container.Resolve<IWebSocketServerManager>().GetSessionId(client);
        }

        public void TerminateSession(ClientSource client)
        {
            _sequenceNumbers.TryRemove(client, out int number);
        }
    }
}
