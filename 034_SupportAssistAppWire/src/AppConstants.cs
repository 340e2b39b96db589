namespace Torritix.Services.SupportAssist.WebsocketHelper
{
    /// <summary>
    /// Constants of the wire's websocket side.
    /// </summary>
    public static class AppConstants
    {
        /// <summary>
        /// Source name the wire's log lines carry.
        /// </summary>
        public const string WSS_S_EVENT_SOURCE = "SupportAssistAppWire";
    }
}
