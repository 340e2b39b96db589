// Stand-in for the room-system (meeting room) agent pipe "TeamsWindowsAgentPipe" that part 023's
// MTRPipeClientRunner talks to: one JSON request a line ({"id","request","parameters"}) answered with
// {"id","response":{"status","data"}}. Register records the client's name; GetDeviceId gives the agent's
// device id; Subscribe (registered clients only) gives the room's current state (the status, settings and
// devices the agent was made with), and so does Ping, which keeps the link up; Unsubscribe answers Success
// with no data.
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LocalAgent
{
    public sealed class RoomSystemAgent : PipeServer
    {
        public const string DefaultPipeName = "TeamsWindowsAgentPipe";

        private readonly JObject _currentState;
        private readonly string _deviceId;
        private readonly ConcurrentDictionary<int, string> _registered = new ConcurrentDictionary<int, string>();

        /// <param name="currentState">The room's state: {"status":{..},"settings":{..},"devices":{..}}.</param>
        public RoomSystemAgent(JObject currentState, string deviceId, string pipeName = DefaultPipeName) : base(pipeName)
        {
            _currentState = currentState ?? new JObject();
            _deviceId = deviceId;
        }

        /// <summary>
        /// The requests received, in order.
        /// </summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        protected override string Answer(int client, string line)
        {
            JObject request;
            try
            {
                request = JObject.Parse(line);
            }
            catch (JsonException)
            {
                return Reply(null, "MalformedRequest", null);
            }

            string id = (string)request["id"];
            string name = (string)request["request"];
            Requests.Enqueue(name);
            switch (name)
            {
                case "Register":
                    _registered[client] = (string)request["parameters"]?["name"] ?? string.Empty;
                    return Reply(id, "Success", null);
                case "GetDeviceId":
                    return Reply(id, "Success", new JObject { ["deviceId"] = _deviceId });
                case "Subscribe":
                case "Ping":
                    return _registered.ContainsKey(client)
                        ? Reply(id, "Success", new JObject { ["currentState"] = _currentState.DeepClone() })
                        : Reply(id, "NotRegistered", null);
                case "Unsubscribe":
                    return Reply(id, "Success", null);
                default:
                    return Reply(id, "UnknownRequest", null);
            }
        }

        private static string Reply(string id, string status, JToken data) =>
            new JObject { ["id"] = id, ["response"] = new JObject { ["status"] = status, ["data"] = data ?? JValue.CreateNull() } }.ToString(Formatting.None);
    }
}
