// The agent's servers on this machine: 033's websocket server over TLS with a self-signed certificate for 127.0.0.1 (AgentCertificate),
// started by the tests; 033's pipe server; and plain HTTP servers (the PCDR notification port, the installer's download server).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession;

namespace SupportAssistAppWire.Tests
{
    /// <summary>
    /// The agent's (033's) pipe server at the given path with the communicator the agent gives it, and the workflow
    /// engine behind them played by this class: Received holds the client requests the communicator hands the engine,
    /// each answered with the entries answer returns, as the agent's client API handler answers them.
    /// </summary>
    public sealed class AgentPipeServer : IWorkflowEngineManager, IDisposable
    {
        private readonly Func<ClientRequest, List<Arguments>> _answer;
        private readonly ApiMessageCommunicator _communicator;

        public AgentPipeServer(string path, Func<ClientRequest, List<Arguments>> answer)
        {
            _answer = answer;
            _communicator = new ApiMessageCommunicator { WorkflowEngineManager = this };
            CommunicationPipeServerHelper.Instance.PipeName = path;
            CommunicationPipeServerHelper.Instance.InitializePipeServer(_communicator);
        }

        public BlockingCollection<ClientRequest> Received { get; } = new BlockingCollection<ClientRequest>();

        public IWorkflowSessionManager SessionManager => null;

        public void Execute(BaseModel request)
        {
            var asked = JsonConvert.DeserializeObject<ClientRequest>(request.MessageHeader.Message["ClientRequest"].ToString());
            Received.Add(asked);
            asked.Response = _answer(asked);
            request.MetaData.Target = request.MetaData.Source;
            request.MessageHeader.Message["ClientRequest"] = asked;
            _communicator.ReceiveResponse(request);
        }

        public void SendResponse(BaseModel response)
        {
        }

        public void SendAcknowledgementAsync(BaseModel request)
        {
        }

        public void TerminateSession(BaseModel request)
        {
        }

        public void Dispose()
        {
            CommunicationPipeServerHelper.Instance.StopPipeService();
        }
    }

    /// <summary>
    /// The agent's (033's) websocket server over TLS, started here, with the workflow engine the full agent sets on it
    /// played by this class: Received holds the messages the server hands the engine, each answered with what answer
    /// returns, sent as the engine routes replies (to the connection their target last sent from). Its certificate
    /// (CN and address 127.0.0.1) is written where the server loads it (the agent's data folder, as its friendly
    /// name .pfx), to certificatePath, and trusted in Mono's root store under trustFolder (Mono's websocket client
    /// checks the server against the trusted roots only).
    /// </summary>
    public sealed class AgentSocket : IWorkflowEngineManager, IDisposable
    {
        private readonly Func<BaseModel, BaseModel> _answer;
        private readonly WebSocketServerManager _server;

        public AgentSocket(string trustFolder, string certificatePath, Func<BaseModel, BaseModel> answer)
        {
            _answer = answer;
            string data = Path.GetDirectoryName(certificatePath);
            File.WriteAllBytes(Path.Combine(data, "agent.pfx"), AgentCertificate.Create(trustFolder, certificatePath));
            _server = new WebSocketServerManager { WorkflowEngineManager = this, AppSettings = new AppSettings { WssPort = "0", SupportAssistAppDataPath = data, FriendlyName = "agent" } };
            _server.StartServer();
        }

        public int Port => _server.Port;

        public BlockingCollection<BaseModel> Received { get; } = new BlockingCollection<BaseModel>();

        public IWorkflowSessionManager SessionManager => null;

        public void Execute(BaseModel request)
        {
            Received.Add(request);
            BaseModel reply = _answer(request);
            if (reply != null)
                SendResponse(reply);
        }

        public void SendResponse(BaseModel response)
        {
            _server.SendMessage(_server.GetSessionId(response.MetaData.Target), JsonConvert.SerializeObject(response));
        }

        public void SendAcknowledgementAsync(BaseModel request)
        {
        }

        public void TerminateSession(BaseModel request)
        {
        }

        public void Dispose()
        {
            _server.StopServer();
        }
    }

    /// <summary>
    /// HTTP on a free port of 127.0.0.1: Received holds "METHOD path body" of each request, answered with what
    /// answer returns for it (404 for null).
    /// </summary>
    public sealed class LocalHttp : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LocalHttp(Func<string, string, string, byte[]> answer)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = _listener.GetContext();
                        string body;
                        using (var reader = new StreamReader(context.Request.InputStream))
                            body = reader.ReadToEnd();
                        Received.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + body);
                        byte[] reply = answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath, body);
                        if (reply == null)
                            context.Response.StatusCode = 404;
                        else
                            context.Response.OutputStream.Write(reply, 0, reply.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // Stopped.
                }
            }) { IsBackground = true }.Start();
        }

        public int Port { get; }

        public BlockingCollection<string> Received { get; } = new BlockingCollection<string>();

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
