// The agent's (033's) own servers on 127.0.0.1, started by the tests: its websocket server and its web API host,
// with the workflow engine the full agent sets them on played by AgentEngine (it records what the servers hand it
// and sends the answer the test gives, to the client it is addressed to, as the engine routes replies).
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistWebServer;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession;

namespace SupportAssistUI.Tests
{
    public sealed class AgentEngine : IWorkflowEngineManager, IDisposable
    {
        private readonly Func<BaseModel, BaseModel> _answer;
        private readonly WebSocketServerManager _webSocket;
        private readonly ApiMessageCommunicator _communicator;
        private readonly IDisposable _webApi;

        /// <summary>
        /// Starts the agent's websocket server (ws, no certificate) and, with a key, its web API on WebApiPort.
        /// </summary>
        public AgentEngine(Func<BaseModel, BaseModel> answer, byte[] webApiKey = null)
        {
            _answer = answer;
            _webSocket = new WebSocketServerManager { WorkflowEngineManager = this, AppSettings = new AppSettings { WssPort = "0" } };
            _webSocket.StartServer();
            if (webApiKey != null)
            {
                _communicator = new ApiMessageCommunicator { WorkflowEngineManager = this };
                SupportAssistWebApi.Instance.ApiMessageCommunicator = _communicator;
                SupportAssistWebApi.Instance.KeyProvider = new SupportAssistKeyProvider { Key = webApiKey };
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                WebApiPort = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                _webApi = WebApp.Start<global::SupportAssistWebServer.Startup>(new StartOptions("http://127.0.0.1:" + WebApiPort));
            }
        }

        public string Url => "ws://127.0.0.1:" + _webSocket.Port + "/";

        public int WebApiPort { get; }

        /// <summary>What the servers handed the engine.</summary>
        public BlockingCollection<BaseModel> Received { get; } = new BlockingCollection<BaseModel>();

        public IWorkflowSessionManager SessionManager => null;

        public void Execute(BaseModel request)
        {
            Received.Add(request);
            BaseModel reply = _answer(request);
            if (reply != null)
            {
                SendResponse(reply);
            }
        }

        /// <summary>To the web API's caller, else to the websocket connection the target last sent from.</summary>
        public void SendResponse(BaseModel response)
        {
            if (response.MetaData.Target == ClientSource.WebUI)
            {
                _communicator.ReceiveResponse(response);
                return;
            }
            _webSocket.SendMessage(_webSocket.GetSessionId(response.MetaData.Target), JsonConvert.SerializeObject(response));
        }

        public void SendAcknowledgementAsync(BaseModel request)
        {
        }

        public void TerminateSession(BaseModel request)
        {
        }

        public void Dispose()
        {
            _webApi?.Dispose();
            _webSocket.StopServer();
        }
    }
}
