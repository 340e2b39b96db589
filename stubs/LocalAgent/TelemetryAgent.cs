// Stand-in for the local telemetry agent (the provider pipe "LHAgent2ServerForProvider" that part 023's
// TechPulsePipeClient signs in to): a client signs in with its name and protocol version
// ({"type":"SignIn","client","protocol"}; accepted when the protocol is the one the agent speaks) and then
// hands over messages ({"type":"Message","client","payload"}), which the agent keeps in Messages. Each request
// is answered with {"type":"Response","request","result"}. Nothing is forwarded anywhere.
using System;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LocalAgent
{
    public sealed class TelemetryAgent : PipeServer
    {
        public const string DefaultPipeName = "LHAgent2ServerForProvider";
        public const string DefaultProtocol = "ProviderProtocol.v3.2014-09-15";

        private readonly string _protocol;
        private readonly ConcurrentDictionary<int, string> _signedIn = new ConcurrentDictionary<int, string>();

        public TelemetryAgent(string pipeName = DefaultPipeName, string protocol = DefaultProtocol) : base(pipeName)
        {
            _protocol = protocol;
        }

        /// <summary>
        /// Names of the clients that signed in, in order.
        /// </summary>
        public ConcurrentQueue<string> SignIns { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// The payloads signed-in clients sent, in order.
        /// </summary>
        public ConcurrentQueue<string> Messages { get; } = new ConcurrentQueue<string>();

        public event Action<string, string> MessageReceived;

        protected override string Answer(int client, string line)
        {
            JObject request;
            try
            {
                request = JObject.Parse(line);
            }
            catch (JsonException)
            {
                return Response("Unknown", "MalformedJson");
            }

            string type = (string)request["type"];
            string name = (string)request["client"];
            switch (type)
            {
                case "SignIn":
                    if (string.IsNullOrWhiteSpace(name) || (string)request["protocol"] != _protocol)
                        return Response(type, "ProtocolNotSupported");
                    _signedIn[client] = name;
                    SignIns.Enqueue(name);
                    return Response(type, "Success");
                case "Message":
                    if (!_signedIn.ContainsKey(client))
                        return Response(type, "ApplicationIsNotConnected");
                    string payload = (string)request["payload"] ?? string.Empty;
                    Messages.Enqueue(payload);
                    MessageReceived?.Invoke(name, payload);
                    return Response(type, "Success");
                default:
                    return Response(type ?? "Unknown", "MalformedOrUnknownMessage");
            }
        }

        private static string Response(string request, string result) =>
            new JObject { ["type"] = "Response", ["request"] = request, ["result"] = result }.ToString(Formatting.None);
    }
}
