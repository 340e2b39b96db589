using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.HPTechpulseClientLib.TechPulsePipeClient
{
    /// <summary>
    /// The pipe a client holds to the local telemetry agent.
    /// </summary>
    public sealed class TechPulsePipe
    {
        private readonly NamedPipeClientStream _stream;

        internal TechPulsePipe(string pipeName, NamedPipeClientStream stream)
        {
            PipeName = pipeName;
            _stream = stream;
        }

        public string PipeName { get; }

        public bool IsConnected => _stream.IsConnected;
    }

    /// <summary>
    /// Client of the local telemetry agent's provider pipe. Every message is one line of JSON
    /// (UTF-8): the client signs in ({"type":"SignIn","client","protocol"}) and then sends messages
    /// ({"type":"Message","client","payload"}); the agent answers each request with
    /// {"type":"Response","request","result"} ("Success" when taken) and may send messages of its
    /// own ({"type":"Message","payload"}), which go to the onMessage callback.
    /// </summary>
    public class TechPulsePipeClient : IDisposable
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(TechPulsePipeClient));
        private const int ConnectTimeoutMs = 5000;
        private static readonly TimeSpan ResponseTimeout = TimeSpan.FromSeconds(10);

        private readonly string _clientName;
        private readonly string _protocolVersion;
        private readonly Func<string, bool> _onMessage;
        private readonly NamedPipeClientStream _stream;
        private readonly BlockingCollection<JObject> _responses = new BlockingCollection<JObject>();
        private readonly object _sendLock = new object();
        private StreamWriter _writer;
        private Thread _reader;
        private bool _signedIn;

        public TechPulsePipeClient(string clientName, string serverPipeName, string protocolVersion, Func<string, bool> onMessage)
        {
            _clientName = clientName;
            _protocolVersion = protocolVersion;
            _onMessage = onMessage;
            _stream = new NamedPipeClientStream(".", serverPipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            Pipe = new TechPulsePipe(serverPipeName, _stream);
        }

        public TechPulsePipe Pipe { get; }

        /// <summary>
        /// Connects to the agent's pipe; false when the agent does not answer in time.
        /// </summary>
        public bool Connect()
        {
            try
            {
                if (!_stream.IsConnected)
                {
                    _stream.Connect(ConnectTimeoutMs);
                    _writer = new StreamWriter(_stream, new UTF8Encoding(false)) { AutoFlush = true };
                    _reader = new Thread(ReadMessages) { IsBackground = true, Name = "TechPulse pipe reader" };
                    _reader.Start();
                }
                return _stream.IsConnected;
            }
            catch (Exception ex)
            {
                LOG.Warn($"Unable to connect to the agent pipe [{Pipe.PipeName}] :: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Signs the client in with its name and protocol version; true when the agent accepts it.
        /// </summary>
        public bool SignInToLHAgent()
        {
            _signedIn = Request("SignIn", new JObject { ["protocol"] = _protocolVersion });
            return _signedIn;
        }

        /// <summary>
        /// Hands the message to the agent; true when the agent took it.
        /// </summary>
        public bool SendMessage(string message)
        {
            return Request("Message", new JObject { ["payload"] = message });
        }

        /// <summary>
        /// True while the client is connected and signed in.
        /// </summary>
        public bool IsRunning()
        {
            return _signedIn && _stream.IsConnected && (_reader?.IsAlive ?? false);
        }

        public void Dispose()
        {
            _signedIn = false;
            _stream.Dispose();
        }

        private bool Request(string type, JObject content)
        {
            if (!_stream.IsConnected || _writer == null)
                return false;
            content["type"] = type;
            content["client"] = _clientName;
            try
            {
                lock (_sendLock)
                {
                    while (_responses.TryTake(out _))
                    {
                    }
                    _writer.WriteLine(content.ToString(Formatting.None));
                    if (!_responses.TryTake(out JObject response, ResponseTimeout))
                    {
                        LOG.Warn($"The agent did not answer [{type}].");
                        return false;
                    }
                    return string.Equals((string)response["result"], "Success", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                LOG.Warn($"Unable to send [{type}] to the agent :: {ex.Message}");
                return false;
            }
        }

        private void ReadMessages()
        {
            try
            {
                using (var reader = new StreamReader(_stream, Encoding.UTF8, false, 4096, true))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        JObject message;
                        try
                        {
                            message = JObject.Parse(line);
                        }
                        catch (JsonException)
                        {
                            LOG.Warn("Unreadable message from the agent.");
                            continue;
                        }
                        if ((string)message["type"] == "Response")
                            _responses.Add(message);
                        else
                            _onMessage?.Invoke((string)message["payload"] ?? line);
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Info($"Agent pipe closed :: {ex.Message}");
            }
            _signedIn = false;
        }
    }
}
