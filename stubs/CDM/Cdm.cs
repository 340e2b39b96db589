// Stand-in for the data-migration tool (TorritixDataManager.exe in the CDM folder beside the agent's
// installation folder, which LaunchCDMApi starts after checking its signature). Started with the arguments the
// agent gives it: locale, certificate, "host:port" of the agent's websocket, session signature, debug flag (the
// address is the argument with a ':'). It connects (plain ws), introduces itself with CDM/Init and answers:
// - PreCheck/Migration: PreCheck/MigrationResponse (asking for an ack) with the pre-check of this machine:
//   Network from the interfaces under <sysfs>/net (one up, not lo: Lan, or Wifi when it has a wireless folder;
//   none up: failure 102 ETHERNET_NOT_AVAILABLE, no interface: 103 DONT_HAVE_ADAPTER), Battery from the
//   supplies under <sysfs>/power_supply (a battery discharging below 30%: failure 1 BatteryStatusFailure), no
//   applications to close, OS, locale and firewall passing, the logged-in user; with JobID, Component, NewPC
//   and PreCheckSuccess. <sysfs> is CDM_SYSFS, else /sys/class. The numbers are those of 042's ECDMErrorCodes
//   and ECDMFailureCode.
// - Terminate/CDM: it exits.
// Each message it receives is printed on its output, one line each.
// To run it where the agent finds it running (a process named TorritixDataManager whose file is
// <parent of the installation folder>/CDM/TorritixDataManager.exe), start it with a copy of the mono runtime
// at that path: CDM/TorritixDataManager.exe CDM.exe en-US "" 127.0.0.1:<WssPort> <signature> False
using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CDM
{
    public static class Program
    {
        private static ClientWebSocket socket;
        private static string signature;
        private static int sequence;

        public static int Main(string[] args)
        {
            string address = args.FirstOrDefault(a => a.Contains(':'));
            if (address == null)
            {
                Console.Error.WriteLine("usage: CDM.exe <locale> <certificate> <host:port> <session signature> [debug]");
                return 1;
            }
            signature = args.SkipWhile(a => a != address).Skip(1).FirstOrDefault() ?? string.Empty;
            socket = new ClientWebSocket();
            socket.ConnectAsync(new Uri("ws://" + address + "/"), CancellationToken.None).Wait();
            Send("CDM", "Init", "Request", false, new JObject());
            string text;
            while ((text = WebSocketText.Receive(socket)) != null)
            {
                Console.WriteLine(text);
                JObject message = JObject.Parse(text);
                string messageId = (string)message["MessageHeader"]?["MessageID"];
                string command = (string)message["MessageHeader"]?["Command"];
                JToken body = message["MessageHeader"]?["Message"];
                if (messageId == "PreCheck" && command == "Migration")
                {
                    PreCheck(body);
                }
                else if (messageId == "Terminate" && command == "CDM")
                {
                    break;
                }
            }
            socket.Dispose();
            return 0;
        }

        private static void PreCheck(JToken request)
        {
            string sysfs = Environment.GetEnvironmentVariable("CDM_SYSFS") ?? "/sys/class";
            JObject network = Network(Path.Combine(sysfs, "net"));
            JObject battery = Battery(Path.Combine(sysfs, "power_supply"));
            var result = new JObject
            {
                ["Network"] = network,
                ["Battery"] = battery,
                ["Applications"] = new JObject { ["Success"] = true, ["FailureCode"] = string.Empty, ["ApplicationsList"] = new JArray() },
                ["OS"] = Passed(),
                ["Locale"] = Passed(),
                ["Firewall"] = Passed(),
                ["LoggedInUserInfo"] = new JObject { ["ProfileName"] = Environment.UserName, ["AccountPicture"] = string.Empty }
            };
            Send("PreCheck", "MigrationResponse", "Response", true, new JObject
            {
                ["PreCheckResultCDM"] = result,
                ["JobID"] = Guid.NewGuid().ToString(),
                ["Component"] = (string)request?["Component"] ?? string.Empty,
                ["NewPC"] = (string)request?["NewPC"] ?? "False",
                ["PreCheckSuccess"] = (bool)network["Success"] && (bool)battery["Success"]
            });
        }

        private static JObject Passed()
        {
            return new JObject { ["Success"] = true, ["FailureCode"] = string.Empty };
        }

        private static JObject Network(string folder)
        {
            string[] interfaces = Directory.Exists(folder) ? Directory.GetDirectories(folder).Where(d => Path.GetFileName(d) != "lo").ToArray() : new string[0];
            string up = interfaces.FirstOrDefault(d => Read(Path.Combine(d, "operstate")) == "up");
            if (up == null)
            {
                return new JObject { ["Success"] = false, ["FailureCode"] = interfaces.Length == 0 ? "103" : "102" };
            }
            string name = Path.GetFileName(up);
            JObject result = Passed();
            if (Directory.Exists(Path.Combine(up, "wireless")))
            {
                result["Wifi"] = new JObject { ["WifiName"] = name, ["Authenticated"] = true };
            }
            else
            {
                result["Lan"] = new JObject { ["LanName"] = name };
            }
            return result;
        }

        private static JObject Battery(string folder)
        {
            string battery = Directory.Exists(folder) ? Directory.GetDirectories(folder).FirstOrDefault(d => Read(Path.Combine(d, "type")) == "Battery") : null;
            bool low = battery != null && Read(Path.Combine(battery, "status")) == "Discharging" && int.TryParse(Read(Path.Combine(battery, "capacity")), out int capacity) && capacity < 30;
            return low ? new JObject { ["Success"] = false, ["FailureCode"] = "1" } : Passed();
        }

        private static string Read(string file)
        {
            return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        }

        private static void Send(string messageId, string command, string type, bool ackRequired, JObject message)
        {
            var model = new JObject
            {
                ["MetaData"] = new JObject
                {
                    ["SequenceNumber"] = Interlocked.Increment(ref sequence),
                    ["Source"] = "CDM",
                    ["Target"] = "SupportAssistAgent",
                    ["Version"] = "1.0.0",
                    ["MessageType"] = type,
                    ["SessionSignature"] = signature,
                    ["AckRequired"] = ackRequired
                },
                ["MessageHeader"] = new JObject { ["MessageID"] = messageId, ["Command"] = command, ["Status"] = true, ["Message"] = message }
            };
            byte[] bytes = Encoding.UTF8.GetBytes(model.ToString(Formatting.None));
            socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }
    }
}
