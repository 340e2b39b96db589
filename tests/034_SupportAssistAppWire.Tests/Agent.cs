// Small servers speaking the formats of the agent's (033's) servers on this machine, until 033's own server classes
// build: its named pipe (the format of 014's CommunicationPipeClientHelper: one JSON ClientRequest line, one reply
// line), its websocket over TLS with a self-signed certificate for 127.0.0.1 (RFC 6455 text messages, each a JSON
// BaseModel), and plain HTTP servers (the PCDR notification port, the installer's download server).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.CommunicationPipe;

namespace SupportAssistAppWire.Tests
{
    /// <summary>
    /// The agent's pipe at the given path: each request is recorded and answered with what answer returns.
    /// </summary>
    public sealed class AgentPipe : IDisposable
    {
        private volatile bool _stopped;
        private NamedPipeServerStream _pipe;

        public AgentPipe(string path, Func<ClientRequest, string> answer)
        {
            new Thread(() =>
            {
                while (!_stopped)
                {
                    using (var pipe = _pipe = new NamedPipeServerStream(path, PipeDirection.InOut))
                    {
                        try
                        {
                            pipe.WaitForConnection();
                            var reader = new StreamReader(pipe, new UTF8Encoding(false));
                            var writer = new StreamWriter(pipe, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                var request = JsonConvert.DeserializeObject<ClientRequest>(line);
                                Received.Add(request);
                                writer.WriteLine(answer(request));
                            }
                        }
                        catch (Exception)
                        {
                            // The client went, or the pipe was closed.
                        }
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public BlockingCollection<ClientRequest> Received { get; } = new BlockingCollection<ClientRequest>();

        public void Dispose()
        {
            _stopped = true;
            _pipe?.Dispose();
        }
    }

    /// <summary>
    /// The agent's websocket over TLS, one client at a time: Received holds the client's text messages, each answered
    /// with the texts answer returns; Send pushes a message of the agent's own. Its certificate (CN and address
    /// 127.0.0.1) is written to certificatePath and trusted in Mono's root store under trustFolder (Mono's
    /// websocket client checks the server against the trusted roots only).
    /// </summary>
    public sealed class AgentSocket : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly object _sendLock = new object();
        private readonly X509Certificate2 _certificate;
        private TcpClient _client;
        private Stream _stream;

        public AgentSocket(string trustFolder, string certificatePath, Func<string, IEnumerable<string>> answer)
        {
            _certificate = CreateCertificate(trustFolder, certificatePath);
            _listener.Start();
            new Thread(() => Serve(answer)) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public BlockingCollection<string> Received { get; } = new BlockingCollection<string>();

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
            _client?.Close();
        }

        private static X509Certificate2 CreateCertificate(string trustFolder, string certificatePath)
        {
            var key = new RSACryptoServiceProvider(2048);
            var builder = new Mono.Security.X509.X509CertificateBuilder(3)
            {
                SerialNumber = Guid.NewGuid().ToByteArray(),
                IssuerName = "CN=127.0.0.1",
                SubjectName = "CN=127.0.0.1",
                NotBefore = DateTime.UtcNow.AddDays(-1),
                NotAfter = DateTime.UtcNow.AddDays(1),
                SubjectPublicKey = key,
                Hash = "SHA256"
            };
            builder.Extensions.Add(new Mono.Security.X509.Extensions.SubjectAltNameExtension(null, new[] { "127.0.0.1" }, new[] { "127.0.0.1" }, null));
            byte[] certificate = builder.Sign(key);
            File.WriteAllBytes(certificatePath, certificate);

            // OpenSSL's hashed name of the subject: SHA-1 of its canonical DER (SET { SEQUENCE { CN, UTF8String } }).
            byte[] canonical = new byte[] { 0x31, 0x12, 0x30, 0x10, 0x06, 0x03, 0x55, 0x04, 0x03, 0x0c, 0x09 };
            byte[] hash;
            using (var sha1 = SHA1.Create())
                hash = sha1.ComputeHash(Combine(canonical, Encoding.ASCII.GetBytes("127.0.0.1")));
            Directory.CreateDirectory(trustFolder);
            File.WriteAllText(Path.Combine(trustFolder, (hash[0] | hash[1] << 8 | hash[2] << 16 | hash[3] << 24).ToString("x8") + ".0"),
                "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(certificate, Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");

            var pkcs12 = new Mono.Security.X509.PKCS12 { Password = "agent" };
            pkcs12.AddCertificate(new Mono.Security.X509.X509Certificate(certificate));
            pkcs12.AddPkcs8ShroudedKeyBag(key);
            return new X509Certificate2(pkcs12.GetBytes(), "agent");
        }

        private static byte[] Combine(byte[] first, byte[] second)
        {
            var all = new byte[first.Length + second.Length];
            first.CopyTo(all, 0);
            second.CopyTo(all, first.Length);
            return all;
        }

        private void Serve(Func<string, IEnumerable<string>> answer)
        {
            while (true)
            {
                try
                {
                    _client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                try
                {
                    TcpClient client = _client;
                    var tls = new SslStream(client.GetStream());
                    tls.AuthenticateAsServer(_certificate, false, SslProtocols.Tls12, false);
                    _stream = tls;
                    Handshake();
                    Receive(answer);
                }
                catch (Exception)
                {
                    // This connection broke or ended; wait for the next.
                }
            }
        }

        private void Handshake()
        {
            string key = null, line;
            while (!string.IsNullOrEmpty(line = ReadLine()))
            {
                if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                    key = line.Substring(18).Trim();
            }
            string accept;
            using (var sha1 = SHA1.Create())
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            lock (_sendLock)
                _stream.Write(reply, 0, reply.Length);
        }

        private void Receive(Func<string, IEnumerable<string>> answer)
        {
            while (true)
            {
                int opcode = ReadExactly(1)[0] & 0x0F;
                long length = ReadExactly(1)[0] & 0x7F;
                if (length == 126)
                {
                    byte[] shortLength = ReadExactly(2);
                    length = (shortLength[0] << 8) | shortLength[1];
                }
                else if (length == 127)
                {
                    length = 0;
                    foreach (byte b in ReadExactly(8))
                        length = (length << 8) | b;
                }
                byte[] mask = ReadExactly(4);
                byte[] payload = ReadExactly((int)length);
                for (int i = 0; i < payload.Length; i++)
                    payload[i] ^= mask[i % 4];
                if (opcode == 8)
                {
                    lock (_sendLock)
                        _stream.Write(new byte[] { 0x88, 0x00 }, 0, 2);
                    return;
                }
                string text = Encoding.UTF8.GetString(payload);
                Received.Add(text);
                foreach (string reply in answer(text))
                    Send(reply);
            }
        }

        private string ReadLine()
        {
            var line = new StringBuilder();
            int c;
            while ((c = _stream.ReadByte()) >= 0 && c != '\n')
            {
                if (c != '\r')
                    line.Append((char)c);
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
                    throw new EndOfStreamException();
                read += n;
            }
            return data;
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
