// Contracts of the agent service's workflow engine, shared by the agent core (033), the detect
// service (038) and the handlers (039). The engine itself is implemented with the service start.
namespace Torritix.Services.SupportAssist.WorkflowEngine
{
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession;

    /// <summary>
    /// Routes messages: requests to their handlers, responses and acknowledgements to the client
    /// named in the message's MetaData.Target.
    /// </summary>
    public interface IWorkflowEngineManager
    {
        IWorkflowSessionManager SessionManager { get; }

        void Execute(BaseModel request);

        void SendResponse(BaseModel response);

        void SendAcknowledgementAsync(BaseModel request);

        void TerminateSession(BaseModel request);
    }
}

namespace Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession
{
    using Torritix.Services.SupportAssist.UtilityFiles;

    /// <summary>
    /// The sessions of the connected clients: signature, message sequence and connection.
    /// </summary>
    public interface IWorkflowSessionManager
    {
        void CreateSession();

        string GetSessionSignature(ClientSource client);

        int GetSequenceNumer(ClientSource client);

        bool IsClientConnected(ClientSource client);

        string GetWebSocketSessionId(ClientSource client);

        void TerminateSession(ClientSource client);
    }
}

namespace Torritix.Services.SupportAssist.WorkflowEngine.Handler
{
    using Torritix.Services.SupportAssist.DomainModel;

    /// <summary>
    /// Marks a class whose public methods take the requests of one command.
    /// </summary>
    public interface IRequestHandler
    {
    }

    /// <summary>
    /// A handler that takes the acknowledgement of a message it sent.
    /// </summary>
    public interface IAckHandler
    {
        void Ack(BaseModel request);
    }

    /// <summary>
    /// Tells whether an acknowledged message needs a follow-up action.
    /// </summary>
    public interface IAckActionRequired
    {
        bool CheckForActionNeeded(BaseModel message);
    }
}
