// The UI's websocket client to the agent (033's websocket server); 034 AppWire uses the same client.
//
// What travels on the socket:
// - the client opens url (app.config WebSocketURL, "wss://127.0.0.1:{0}" with the agent's websocket port) and
//   offers the sub-protocol named by Connect's second argument ("Basic"); the server may accept or ignore it;
// - wss: the agent's server presents its self-signed certificate; when Connect is given the path of that
//   certificate (LaunchArgs.CertificatePath, a .cer or .pfx file), a server certificate with the same
//   thumbprint is accepted, any other must pass the usual checks;
// - every message both ways is one UTF-8 text message holding one JSON-serialised BaseModel
//   (MetaData + MessageHeader [+ MessageDetails]); WebSocketClientMessageWrapper documents the client
//   requests and their replies; anything else the agent sends is handed to OnServerMessageReceived as text.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;

namespace Torritix.SupportAssist.WebSocketClient
{
    public class WebSocketClient : IWebSocketClient, IDisposable
    {
        private const int DefaultTimeoutSeconds = 30;
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(WebSocketClient), string.Empty);
        private static string _pinnedThumbprint;

        private readonly object _sendLock = new object();
        private ClientWebSocket _socket;

        public event EventHandler<WsClientConnectionState> OnConnected;
        public event EventHandler OnDisConnected;
        public event EventHandler<Exception> OnError;
        public event EventHandler<string> OnServerMessageReceived;

        public WsClientConnectionState ConnectionState { get; private set; } = WsClientConnectionState.None;

        public void Connect(string url, string authenticationType, string certificatePath)
        {
            Connect(url, authenticationType, certificatePath, DefaultTimeoutSeconds);
        }

        public void Connect(string url, string authenticationType, string certificatePath, int timeoutSeconds)
        {
            var socket = new ClientWebSocket();
            try
            {
                if (!string.IsNullOrEmpty(authenticationType))
                {
                    socket.Options.AddSubProtocol(authenticationType);
                }
                PinAgentCertificate(certificatePath);
                ConnectionState = WsClientConnectionState.Connecting;
                using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds > 0 ? timeoutSeconds : DefaultTimeoutSeconds)))
                {
                    socket.ConnectAsync(new Uri(url), timeout.Token).GetAwaiter().GetResult();
                }
            }
            catch (Exception e)
            {
                Logger.Error("Websocket connection to " + url + " failed: " + e.Message);
                socket.Dispose();
                ConnectionState = WsClientConnectionState.Closed;
                OnError?.Invoke(this, e);
                return;
            }
            _socket = socket;
            ConnectionState = WsClientConnectionState.Connected;
            Task.Run(() => ReceiveLoop(socket));
            OnConnected?.Invoke(this, ConnectionState);
        }

        public bool SendMessage(string message)
        {
            ClientWebSocket socket = _socket;
            if (socket == null || socket.State != WebSocketState.Open || message == null)
            {
                return false;
            }
            try
            {
                // One send at a time: the socket takes no concurrent sends.
                lock (_sendLock)
                {
                    socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Error("Websocket send failed: " + e.Message);
                Fail(socket, e);
                return false;
            }
        }

        public void Disconnect()
        {
            ClientWebSocket socket = Interlocked.Exchange(ref _socket, null);
            if (socket == null)
            {
                return;
            }
            try
            {
                // Says goodbye, waiting a little for the agent; the receive loop sees the agent's answer.
                socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait(5000);
            }
            catch (Exception e)
            {
                Logger.Debug("Websocket close: " + e.Message);
            }
            socket.Abort();
            socket.Dispose();
            ConnectionState = WsClientConnectionState.Closed;
            OnDisConnected?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Disconnect();
        }

        private async Task ReceiveLoop(ClientWebSocket socket)
        {
            var buffer = new byte[8192];
            var message = new MemoryStream();
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        if (Interlocked.CompareExchange(ref _socket, null, socket) == socket)
                        {
                            ConnectionState = WsClientConnectionState.Closed;
                            OnDisConnected?.Invoke(this, EventArgs.Empty);
                        }
                        return;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        string text = Encoding.UTF8.GetString(message.ToArray());
                        message.SetLength(0);
                        if (result.MessageType == WebSocketMessageType.Text)
                        {
                            OnServerMessageReceived?.Invoke(this, text);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Fail(socket, e);
            }
        }

        private void Fail(ClientWebSocket socket, Exception e)
        {
            // Only the socket still current reports its failure once.
            if (Interlocked.CompareExchange(ref _socket, null, socket) == socket)
            {
                ConnectionState = WsClientConnectionState.Closed;
                OnError?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Accepts the agent's self-signed server certificate when it is the one at certificatePath; any other
        /// certificate must pass the usual checks.
        /// </summary>
        private static void PinAgentCertificate(string certificatePath)
        {
            if (string.IsNullOrEmpty(certificatePath) || !File.Exists(certificatePath))
            {
                return;
            }
            using (var certificate = new X509Certificate2(certificatePath))
            {
                _pinnedThumbprint = certificate.Thumbprint;
            }
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                errors == SslPolicyErrors.None
                || (certificate != null && string.Equals(new X509Certificate2(certificate).Thumbprint, _pinnedThumbprint, StringComparison.OrdinalIgnoreCase));
        }
    }
}
