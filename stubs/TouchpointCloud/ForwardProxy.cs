// Stand-in for a forward HTTP proxy between the client and the cloud: listens on 127.0.0.1 and passes every
// request (absolute-URI form, as clients send them to a proxy) to one upstream server, rewritten to origin
// form, then relays the answer. Each proxied request line is recorded.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TouchpointCloud
{
    public sealed class ForwardProxy : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly string _upstreamHost;
        private readonly int _upstreamPort;

        public ForwardProxy(string upstreamHost, int upstreamPort, int port = 0)
        {
            _upstreamHost = upstreamHost;
            _upstreamPort = upstreamPort;
            _listener = new TcpListener(IPAddress.Loopback, port == 0 ? TouchpointCloudServer.FreePort() : port);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public string Address => $"http://127.0.0.1:{Port}/";

        public ConcurrentQueue<string> RequestLines { get; } = new ConcurrentQueue<string>();

        public ForwardProxy Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "ForwardProxy" }.Start();
            return this;
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Relay(client));
            }
        }

        private void Relay(TcpClient client)
        {
            using (client)
            using (var upstream = new TcpClient(_upstreamHost, _upstreamPort))
            {
                try
                {
                    NetworkStream downStream = client.GetStream();
                    string head = ReadHead(downStream);
                    string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    string[] requestLine = lines[0].Split(' ');
                    RequestLines.Enqueue(lines[0]);

                    var target = new Uri(requestLine[1]);
                    var rewritten = new StringBuilder($"{requestLine[0]} {target.PathAndQuery} {requestLine[2]}\r\n");
                    int contentLength = 0;
                    for (int i = 1; i < lines.Length && lines[i].Length > 0; i++)
                    {
                        string name = lines[i].Split(':')[0].Trim();
                        if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                            contentLength = int.Parse(lines[i].Substring(lines[i].IndexOf(':') + 1).Trim());
                        if (name.Equals("Host", StringComparison.OrdinalIgnoreCase) || name.StartsWith("Proxy-", StringComparison.OrdinalIgnoreCase) ||
                            name.Equals("Connection", StringComparison.OrdinalIgnoreCase) || name.Equals("Keep-Alive", StringComparison.OrdinalIgnoreCase))
                            continue;
                        rewritten.Append(lines[i]).Append("\r\n");
                    }
                    rewritten.Append($"Host: {_upstreamHost}:{_upstreamPort}\r\nConnection: close\r\n\r\n");

                    NetworkStream upStream = upstream.GetStream();
                    byte[] headBytes = Encoding.ASCII.GetBytes(rewritten.ToString());
                    upStream.Write(headBytes, 0, headBytes.Length);
                    Copy(downStream, upStream, contentLength);
                    upStream.CopyTo(downStream);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"ForwardProxy: {ex.Message}");
                }
            }
        }

        private static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    break;
                head.Append((char)b);
            }
            return head.ToString();
        }

        private static void Copy(Stream from, Stream to, int count)
        {
            var buffer = new byte[8192];
            while (count > 0)
            {
                int read = from.Read(buffer, 0, Math.Min(buffer.Length, count));
                if (read <= 0)
                    break;
                to.Write(buffer, 0, read);
                count -= read;
            }
        }
    }
}
