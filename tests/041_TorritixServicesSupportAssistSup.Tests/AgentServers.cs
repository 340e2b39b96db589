// Small servers speaking the formats of the agent's (033's) servers, on 127.0.0.1, until the agent's own
// server classes build: its websocket (RFC 6455 text messages, each a JSON BaseModel) and its web API
// (POST /api/{name}, JSON array body).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SupportAssistUI.Tests
{
    /// <summary>
    /// Websocket server for one client: Received holds the client's text messages; each is answered with the
    /// texts Answer returns for it; Send pushes a message of the server's own.
    /// </summary>
    public sealed class AgentWebSocketServer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly object _sendLock = new object();
        private Stream _stream;

        public AgentWebSocketServer(Func<string, IEnumerable<string>> answer)
        {
            _listener.Start();
            Task.Run(() => Serve(answer));
        }

        public BlockingCollection<string> Received { get; } = new BlockingCollection<string>();

        public string Url => "ws://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port + "/";

        public void Send(string text)
        {
            lock (_sendLock)
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                var frame = new MemoryStream();
                frame.WriteByte(0x81);
                if (data.Length < 126)
                {
                    frame.WriteByte((byte)data.Length);
                }
                else
                {
                    frame.WriteByte(126);
                    frame.WriteByte((byte)(data.Length >> 8));
                    frame.WriteByte((byte)data.Length);
                }
                frame.Write(data, 0, data.Length);
                _stream.Write(frame.ToArray(), 0, (int)frame.Length);
                _stream.Flush();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            _stream?.Dispose();
        }

        private void Serve(Func<string, IEnumerable<string>> answer)
        {
            try
            {
                TcpClient client = _listener.AcceptTcpClient();
                _stream = client.GetStream();
                string key = null, line;
                while (!string.IsNullOrEmpty(line = ReadLine()))
                {
                    if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                    {
                        key = line.Substring(18).Trim();
                    }
                }
                string accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                _stream.Write(reply, 0, reply.Length);
                while (true)
                {
                    int opcode = _stream.ReadByte() & 0x0F;
                    int second = _stream.ReadByte();
                    long length = second & 0x7F;
                    if (length == 126)
                    {
                        byte[] shortLength = ReadExactly(2);
                        length = (shortLength[0] << 8) | shortLength[1];
                    }
                    else if (length == 127)
                    {
                        byte[] longLength = ReadExactly(8);
                        length = 0;
                        foreach (byte b in longLength)
                        {
                            length = (length << 8) | b;
                        }
                    }
                    byte[] mask = ReadExactly(4);
                    byte[] payload = ReadExactly((int)length);
                    for (int i = 0; i < payload.Length; i++)
                    {
                        payload[i] ^= mask[i % 4];
                    }
                    if (opcode == 8)
                    {
                        lock (_sendLock)
                        {
                            _stream.Write(new byte[] { 0x88, 0x00 }, 0, 2);
                        }
                        return;
                    }
                    string text = Encoding.UTF8.GetString(payload);
                    Received.Add(text);
                    foreach (string answerText in answer(text))
                    {
                        Send(answerText);
                    }
                }
            }
            catch (Exception)
            {
                // The listener or the connection was closed.
            }
        }

        private string ReadLine()
        {
            var line = new StringBuilder();
            int c;
            while ((c = _stream.ReadByte()) >= 0 && c != '\n')
            {
                if (c != '\r')
                {
                    line.Append((char)c);
                }
            }
            return line.ToString();
        }

        private byte[] ReadExactly(int count)
        {
            var data = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(data, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return data;
        }
    }

    /// <summary>
    /// Web API on a free port: Received holds "path body" of each POST, answered with an empty JSON string.
    /// </summary>
    public sealed class AgentWebApiServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public AgentWebApiServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _listener.Start();
            Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = _listener.GetContext();
                        using (var reader = new StreamReader(context.Request.InputStream))
                        {
                            Received.Add(context.Request.Url.AbsolutePath + " " + reader.ReadToEnd());
                        }
                        byte[] reply = Encoding.UTF8.GetBytes("\"\"");
                        context.Response.OutputStream.Write(reply, 0, reply.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // Stopped.
                }
            });
        }

        public int Port { get; }

        public BlockingCollection<string> Received { get; } = new BlockingCollection<string>();

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
