using System;
using System.Collections.Concurrent;
using System.Linq;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Unity;

namespace Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession
{
    /// <summary>
    /// The session of the agent's clients: one signature (handed to the programs the agent starts, which
    /// send it back) that each new session replaces, a message sequence per client, and the websocket
    /// connection each client last sent from. The handlers name each outside client by several
    /// ClientSource names: a client connected under one of its names is connected under all.
    /// </summary>
    public class WorkflowSessionManager : IWorkflowSessionManager
    {
        private static readonly ClientSource[][] Clients =
        {
            new[] { ClientSource.UI, ClientSource.UIProcess, ClientSource.Ui, ClientSource.UIClient, ClientSource.UIInstance, ClientSource.UI_CLIENT, ClientSource.UISA,
                ClientSource.SupportAssist, ClientSource.SupportAssistUI, ClientSource.SUPPORTASSISTUI, ClientSource.SUPPORT_ASSIST_UI, ClientSource.BASEUI, ClientSource.RegUI,
                ClientSource.LocalSupportAssistUIService, ClientSource.MigrationUI, ClientSource.Core, ClientSource.DriverAgent, ClientSource.InitializationClient },
            new[] { ClientSource.SRE, ClientSource.Sre, ClientSource.SUPPORTASSIST, ClientSource.LocalSupportAssistSREService, ClientSource.SREService },
            new[] { ClientSource.PcDr, ClientSource.PCDR, ClientSource.ESupportDiagnostics, ClientSource.DiagnosticHandler, ClientSource.PCDrHandler,
                ClientSource.SUPPORTASSIST_CLIENT, ClientSource.Manageability },
            new[] { ClientSource.CDM, ClientSource.Cdm, ClientSource.ECDM, ClientSource.DELLDATAMANAGER, ClientSource.CDMInterface, ClientSource.EcdmPlugin,
                ClientSource.ClientDiagnosticManager }
        };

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
            var webSocket = Container.Resolve<IWebSocketServerManager>();
            return new[] { client }.Concat(Clients.FirstOrDefault(names => names.Contains(client)) ?? new ClientSource[0])
                .Select(webSocket.GetSessionId).FirstOrDefault(id => !string.IsNullOrEmpty(id)) ?? string.Empty;
        }

        public void TerminateSession(ClientSource client)
        {
            _sequenceNumbers.TryRemove(client, out int number);
        }
    }
}
