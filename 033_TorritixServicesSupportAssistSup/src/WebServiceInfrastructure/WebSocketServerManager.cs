// The agent's WebSocket server (RFC 6455 over a TCP listener on the loopback address; TLS with the
// agent's self-signed certificate when its PKCS#12 file is there, as 041's client expects for wss).
// HttpListener's WebSocket support is missing under Mono, hence the small server of its own.
namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Authentication;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Torritix.Services.SupportAssist.ApplicationSettings;
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Torritix.Services.SupportAssist.WorkflowEngine;
    using Unity;

    public class WebSocketServerManager : IWebSocketServerManager
    {
        private const string HandshakeGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(WebSocketServerManager), string.Empty);

        private readonly ConcurrentDictionary<string, Connection> _connections = new ConcurrentDictionary<string, Connection>();

        private readonly ConcurrentDictionary<ClientSource, string> _sessions = new ConcurrentDictionary<ClientSource, string>();

        private TcpListener _listener;

        private X509Certificate2 _certificate;

        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public IAppSettings AppSettings { get; set; }

        /// <summary>
        /// The port the server listens on once started.
        /// </summary>
        public int Port { get; private set; }

        public void StartServer()
        {
            if (_listener != null)
            {
                return;
            }
            int port = int.TryParse(AppSettings.WssPort, out int configured) ? configured : ApplicationConstant.WebSocketPort;
            string certificateFile = Path.Combine(AppSettings.SupportAssistAppDataPath ?? string.Empty, (AppSettings.FriendlyName ?? string.Empty) + ".pfx");
            _certificate = File.Exists(certificateFile) ? new X509Certificate2(certificateFile) : null;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            ApplicationConstant.WebSocketPort = Port;
            Task.Run(() => AcceptLoop(_listener));
            Logger.Info($"WebSocket server listening on 127.0.0.1:{Port} ({(_certificate != null ? "wss" : "ws")})");
        }

        public void StopServer()
        {
            TcpListener listener = Interlocked.Exchange(ref _listener, null);
            listener?.Stop();
            foreach (Connection connection in _connections.Values)
            {
                connection.Close();
            }
            _connections.Clear();
            _sessions.Clear();
        }

        public bool SendMessage(string sessionId, string message)
        {
            return sessionId != null && _connections.TryGetValue(sessionId, out Connection connection) && connection.Send(Opcode.Text, Encoding.UTF8.GetBytes(message ?? string.Empty));
        }

        public string GetSessionId(ClientSource client)
        {
            return _sessions.TryGetValue(client, out string sessionId) && _connections.ContainsKey(sessionId) ? sessionId : string.Empty;
        }

        private async Task AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return; // stopped
                }
                // Each connection's loop blocks for its whole life: a thread of its own, not one of the pool's.
                Task serve = Task.Factory.StartNew(() => Serve(client), TaskCreationOptions.LongRunning);
            }
        }

        private void Serve(TcpClient client)
        {
            var connection = new Connection(client);
            try
            {
                Stream stream = client.GetStream();
                if (_certificate != null)
                {
                    var ssl = new SslStream(stream, false);
                    ssl.AuthenticateAsServer(_certificate, false, SslProtocols.Tls12, false);
                    stream = ssl;
                }
                connection.Stream = stream;
                if (!Handshake(stream))
                {
                    connection.Close();
                    return;
                }
                _connections[connection.SessionId] = connection;
                ReceiveLoop(connection);
            }
            catch (Exception ex)
            {
                Logger.Debug("WebSocket connection ended: " + ex.Message);
            }
            finally
            {
                _connections.TryRemove(connection.SessionId, out connection);
                connection?.Close();
            }
        }

        private static bool Handshake(Stream stream)
        {
            var header = new StringBuilder();
            while (!header.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0 || header.Length > 16384)
                {
                    return false;
                }
                header.Append((char)b);
            }
            string[] lines = header.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string Header(string name) => lines.Skip(1).Select(l => l.Split(new[] { ':' }, 2)).Where(p => p.Length == 2 && p[0].Trim().Equals(name, StringComparison.OrdinalIgnoreCase)).Select(p => p[1].Trim()).FirstOrDefault();
            string key = Header("Sec-WebSocket-Key");
            if (key == null || !(Header("Upgrade") ?? string.Empty).Equals("websocket", StringComparison.OrdinalIgnoreCase))
            {
                byte[] refusal = Encoding.ASCII.GetBytes("HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\n\r\n");
                stream.Write(refusal, 0, refusal.Length);
                return false;
            }
            string accept;
            using (SHA1 sha1 = SHA1.Create())
            {
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + HandshakeGuid)));
            }
            string protocol = Header("Sec-WebSocket-Protocol")?.Split(',')[0].Trim();
            string response = "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n"
                + (string.IsNullOrEmpty(protocol) ? string.Empty : "Sec-WebSocket-Protocol: " + protocol + "\r\n") + "\r\n";
            byte[] bytes = Encoding.ASCII.GetBytes(response);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
            return true;
        }

        private void ReceiveLoop(Connection connection)
        {
            var message = new MemoryStream();
            while (true)
            {
                Frame frame = connection.ReadFrame();
                if (frame == null || frame.Opcode == Opcode.Close)
                {
                    connection.Send(Opcode.Close, new byte[0]);
                    return;
                }
                if (frame.Opcode == Opcode.Ping)
                {
                    connection.Send(Opcode.Pong, frame.Payload);
                    continue;
                }
                if (frame.Opcode == Opcode.Pong)
                {
                    continue;
                }
                message.Write(frame.Payload, 0, frame.Payload.Length);
                if (frame.IsFinal)
                {
                    string text = Encoding.UTF8.GetString(message.ToArray());
                    message.SetLength(0);
                    Dispatch(connection, text);
                }
            }
        }

        private void Dispatch(Connection connection, string text)
        {
            try
            {
                BaseModel request = JsonConvert.DeserializeObject<BaseModel>(text);
                if (request?.MetaData == null || request.MessageHeader == null)
                {
                    Logger.Error("WebSocket message is not a message of the agent: " + text);
                    return;
                }
                _sessions[request.MetaData.Source] = connection.SessionId;
                Task.Run(() => WorkflowEngineManager.Execute(request));
            }
            catch (JsonException ex)
            {
                Logger.Error("WebSocket message could not be read: " + ex.Message);
            }
        }

        private enum Opcode
        {
            Continuation = 0,
            Text = 1,
            Binary = 2,
            Close = 8,
            Ping = 9,
            Pong = 10
        }

        private sealed class Frame
        {
            public bool IsFinal { get; set; }

            public Opcode Opcode { get; set; }

            public byte[] Payload { get; set; }
        }

        private sealed class Connection
        {
            private readonly object _sendLock = new object();

            private readonly TcpClient _client;

            public Connection(TcpClient client)
            {
                _client = client;
            }

            public string SessionId { get; } = Guid.NewGuid().ToString();

            public Stream Stream { get; set; }

            public Frame ReadFrame()
            {
                byte[] head = ReadExactly(2);
                if (head == null)
                {
                    return null;
                }
                long length = head[1] & 0x7F;
                if (length == 126)
                {
                    byte[] extended = ReadExactly(2);
                    length = extended == null ? -1 : (extended[0] << 8) | extended[1];
                }
                else if (length == 127)
                {
                    byte[] extended = ReadExactly(8);
                    length = extended == null ? -1 : extended.Aggregate(0L, (value, b) => (value << 8) | b);
                }
                if (length < 0 || length > 64 * 1024 * 1024)
                {
                    return null;
                }
                byte[] mask = (head[1] & 0x80) != 0 ? ReadExactly(4) : null;
                byte[] payload = ReadExactly((int)length);
                if (payload == null)
                {
                    return null;
                }
                if (mask != null)
                {
                    for (int i = 0; i < payload.Length; i++)
                    {
                        payload[i] ^= mask[i % 4];
                    }
                }
                return new Frame { IsFinal = (head[0] & 0x80) != 0, Opcode = (Opcode)(head[0] & 0x0F), Payload = payload };
            }

            public bool Send(Opcode opcode, byte[] payload)
            {
                try
                {
                    var frame = new MemoryStream();
                    frame.WriteByte((byte)(0x80 | (int)opcode));
                    if (payload.Length < 126)
                    {
                        frame.WriteByte((byte)payload.Length);
                    }
                    else if (payload.Length <= ushort.MaxValue)
                    {
                        frame.WriteByte(126);
                        frame.WriteByte((byte)(payload.Length >> 8));
                        frame.WriteByte((byte)payload.Length);
                    }
                    else
                    {
                        frame.WriteByte(127);
                        for (int shift = 56; shift >= 0; shift -= 8)
                        {
                            frame.WriteByte((byte)((long)payload.Length >> shift));
                        }
                    }
                    frame.Write(payload, 0, payload.Length);
                    lock (_sendLock)
                    {
                        Stream.Write(frame.ToArray(), 0, (int)frame.Length);
                        Stream.Flush();
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Debug("WebSocket send failed: " + ex.Message);
                    return false;
                }
            }

            public void Close()
            {
                try
                {
                    Stream?.Dispose();
                    _client.Close();
                }
                catch (Exception)
                {
                    // already closed
                }
            }

            private byte[] ReadExactly(int count)
            {
                var buffer = new byte[count];
                int read = 0;
                while (read < count)
                {
                    int n = Stream.Read(buffer, read, count - read);
                    if (n <= 0)
                    {
                        return null;
                    }
                    read += n;
                }
                return buffer;
            }
        }
    }
}
