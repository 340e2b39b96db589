using System;

namespace Torritix.Services.SupportAssist.SupportAssistInfrastructure
{
    /// <summary>
    /// Client side of the agent's local websocket (see Torritix.SupportAssist.WebSocketClient.WebSocketClient
    /// for what travels on it).
    /// </summary>
    public interface IWebSocketClient
    {
        /// <summary>Raised inside Connect once the socket is open.</summary>
        event EventHandler<WsClientConnectionState> OnConnected;

        /// <summary>Raised when the agent closes the socket or Disconnect is called.</summary>
        event EventHandler OnDisConnected;

        /// <summary>Raised when the connection fails or breaks.</summary>
        event EventHandler<Exception> OnError;

        /// <summary>Raised for every text message of the agent, with its text.</summary>
        event EventHandler<string> OnServerMessageReceived;

        WsClientConnectionState ConnectionState { get; }

        /// <summary>Opens the socket, waiting up to 30 seconds.</summary>
        void Connect(string url, string authenticationType, string certificatePath);

        /// <summary>Opens the socket, waiting up to timeoutSeconds.</summary>
        void Connect(string url, string authenticationType, string certificatePath, int timeoutSeconds);

        /// <summary>Sends one text message; false when the socket isn't open or the send fails.</summary>
        bool SendMessage(string message);

        void Disconnect();
    }

    /// <summary>
    /// State of a websocket client. Opened is the name other callers use for Connected.
    /// </summary>
    public enum WsClientConnectionState
    {
        None,
        Connecting,
        Connected,
        Opened = Connected,
        Closed
    }
}
