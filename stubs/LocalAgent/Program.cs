// Runs the local agent stand-ins (TelemetryAgent.cs, RoomSystemAgent.cs) on their usual pipe names until
// Ctrl+C: LocalAgent.exe [room-state.json [device-id]]. The room's state file holds
// {"status":{..},"settings":{..},"devices":{..}}; without one the room agent is not started.
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace LocalAgent
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (var telemetry = new TelemetryAgent())
            using (RoomSystemAgent room = args.Length > 0 ? new RoomSystemAgent(JObject.Parse(File.ReadAllText(args[0])), args.Length > 1 ? args[1] : "local-room") : null)
            {
                telemetry.MessageReceived += (client, payload) => Console.WriteLine($"[{client}] {payload}");
                telemetry.Start();
                room?.Start();
                Console.WriteLine($"Telemetry agent on pipe '{telemetry.PipeName}'" + (room != null ? $", room agent on pipe '{room.PipeName}'" : string.Empty) + ". Ctrl+C stops.");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
