namespace Torritix.Services.SupportAssist.SupportAssistInfrastructure
{
    /// <summary>
    /// Starts the agent service's servers on demand (the detect service asks for them when it
    /// runs inside the service). Implemented by the agent core's ServiceStart.
    /// </summary>
    public interface IServiceStart
    {
        void StartWebSocketServer();

        void StartKatanaServer();
    }
}
