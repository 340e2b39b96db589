using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession;
using Unity;

namespace Torritix.Services.SupportAssist.WorkflowEngine
{
    /// <summary>
    /// The agent's workflow engine. A request goes to its handler as the command table names it: the
    /// MessageID is the handler's class name without "Handler", the Command its public method taking the
    /// BaseModel. An acknowledgement goes to the handler's Ack where the acknowledged command needs an
    /// action. A message that no handler takes or that is meant for a connected client, and every answer,
    /// goes to the client its MetaData.Target
    /// names: the local API clients (pipe, web API) through the API message communicator, the detect
    /// service (eSupport) through ResponseEventHandler, the others (UI, SRE, PcDr, CDM, ...) over the
    /// websocket connection they last sent from (under any of their names, see the session manager).
    /// The PcDr engine's Init tells the PcDr connection manager that the engine is there.
    /// </summary>
    public class WorkflowEngineManager : IWorkflowEngineManager
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(WorkflowEngineManager), string.Empty);

        private Dictionary<string, Type> _handlers;

        /// <summary>
        /// The agent's container: the servers and handlers are taken from it when a message comes (they
        /// depend on the engine in turn).
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IWorkflowSessionManager SessionManager { get; set; }

        public void Execute(BaseModel request)
        {
            if (request?.MetaData == null || request.MessageHeader == null)
            {
                Logger.Error("Message without MetaData or MessageHeader: " + request);
                return;
            }
            string messageId = request.MessageHeader.MessageID ?? string.Empty;
            if (messageId == CommandTable.PcDrInitHanlder.MessageID && request.MessageHeader.Command == CommandTable.PcDrInitHanlder.Command)
            {
                // The PcDr engine's first message on the data connection it opened for the agent.
                Run(() => Container.Resolve<IPcDrConnectionManager>().InitMessageReceived = true, request);
                return;
            }
            Handlers.TryGetValue(messageId, out Type handlerType);
            if (request.MetaData.MessageType == MessageType.Ack || request.MetaData.MessageType == MessageType.Acknowledgement)
            {
                if (handlerType != null && typeof(IAckHandler).IsAssignableFrom(handlerType) && Container.Resolve<IAckActionRequired>().CheckForActionNeeded(request))
                {
                    Run(() => ((IAckHandler)Container.Resolve(handlerType)).Ack(request), request);
                }
                return;
            }
            MethodInfo method = handlerType?.GetMethod(request.MessageHeader.Command ?? string.Empty, new[] { typeof(BaseModel) });
            // A message for a connected client (the agent's requests to the backup service, SRE, the UI, ...) goes
            // to it, not to the handler of its answer; one the service sends itself (UISA to UISA) goes to the handler.
            if (method == null || (request.MetaData.Target != ClientSource.SupportAssistAgent && request.MetaData.Target != request.MetaData.Source && !string.IsNullOrEmpty(Container.Resolve<IWebSocketServerManager>().GetSessionId(request.MetaData.Target))))
            {
                Deliver(request);
                return;
            }
            // The service's own request (its stop asks SRE to shut down just before the servers close) is
            // handled before Execute returns.
            Run(() => method.Invoke(Container.Resolve(handlerType), new object[] { request }), request, request.MetaData.Source == ClientSource.ServiceAgent);
        }

        public void SendResponse(BaseModel response)
        {
            if (response?.MetaData == null)
            {
                Logger.Error("Answer without MetaData: " + response);
                return;
            }
            // A client's request that its handler hands on (the UI's Terminate/ShutDownSRE, its troubleshooting
            // steps) goes on to SRE, which carries them out.
            if (response.MetaData.MessageType == MessageType.Request && response.MetaData.Target == ClientSource.SupportAssistAgent)
            {
                response.MetaData.Target = ClientSource.SRE;
            }
            Deliver(response);
        }

        /// <summary>
        /// Tells the sender that its request came, where it asked for it.
        /// </summary>
        public void SendAcknowledgementAsync(BaseModel request)
        {
            if (request?.MetaData == null || !request.MetaData.AckRequired)
            {
                return;
            }
            var ack = new BaseModel
            {
                MetaData = new MetaData
                {
                    SequenceNumber = request.MetaData.SequenceNumber,
                    Source = ClientSource.SupportAssistAgent,
                    Target = request.MetaData.Source,
                    Version = request.MetaData.Version,
                    MessageType = MessageType.Ack,
                    SessionSignature = request.MetaData.SessionSignature,
                    AckRequired = false
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = request.MessageHeader?.MessageID,
                    Command = request.MessageHeader?.Command,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
            Task.Run(() => Deliver(ack));
        }

        public void TerminateSession(BaseModel request)
        {
            if (request?.MetaData != null)
            {
                SessionManager.TerminateSession(request.MetaData.Source);
            }
        }

        private Dictionary<string, Type> Handlers
        {
            get
            {
                return _handlers ?? (_handlers = Container.Registrations.Select(r => r.RegisteredType)
                    .Where(t => t.IsClass && typeof(IRequestHandler).IsAssignableFrom(t) && t.Name.EndsWith("Handler", StringComparison.Ordinal))
                    .GroupBy(t => t.Name.Substring(0, t.Name.Length - "Handler".Length))
                    .ToDictionary(g => g.Key, g => g.First()));
            }
        }

        /// <summary>
        /// Runs the handler on a task of its own: a scan step hands its message on and marks itself done
        /// before the handler, which may resume the chain, takes it.
        /// </summary>
        private static void Run(Action handle, BaseModel request, bool wait = false)
        {
            Task task = Task.Run(() =>
            {
                try
                {
                    handle();
                }
                catch (Exception ex)
                {
                    Logger.Error("Handler of " + request.MessageHeader.MessageID + "/" + request.MessageHeader.Command + " failed", (ex as TargetInvocationException)?.InnerException ?? ex);
                }
            });
            if (wait)
            {
                task.Wait();
            }
        }

        private void Deliver(BaseModel message)
        {
            ClientSource target = message.MetaData.Target;
            switch (target)
            {
                case ClientSource.Pipe:
                case ClientSource.WebUI:
                    Container.Resolve<IApiMessageCommunicator>().ReceiveResponse(message);
                    return;
                case ClientSource.HTML:
                case ClientSource.SupportContentService:
                    ResponseEventHandler.Response = message;
                    return;
            }
            if (!Container.Resolve<IWebSocketServerManager>().SendMessage(SessionManager.GetWebSocketSessionId(target), JsonConvert.SerializeObject(message)))
            {
                Logger.Info($"{target} is not connected: {message.MessageHeader?.MessageID}/{message.MessageHeader?.Command} not delivered");
            }
        }
    }
}
