// Stand-in for the SRE optimisation engine (SRE.exe, which the agent's LaunchSREFlow starts after checking its
// signature). Started with the arguments the agent gives it: language, certificate, "host:port" of the
// agent's websocket, session signature, debug flag. It connects to the websocket (plain ws; wss when the
// port's server speaks TLS is not needed here), introduces itself with SRE/Init and answers the steps the
// agent's handlers send it:
// - <Scan>/Scan (CleanFiles, TunePerformance, OptimizeNetwork): an Ack with its job id, progress
//   (<Scan>/ScanStatus: CurrentTask, CurrValue/MaxValue) and <Scan>/ScanComplete with FixesAvailable and
//   ElapsedTime. CleanFiles counts the files of the folder it cleans (SRE_CLEAN_FOLDER, else the temp
//   folder): one entry {ID, Size (MB), Description, Count}. It has no performance or network checks:
//   those scans find nothing.
// - <Scan>/Fix: an Ack, progress (<Scan>/FixStatus) and <Scan>/FixComplete with FixesDone (CleanFiles
//   deletes the files it found).
// - SoftwareScan/CancelScan: an Ack; Terminate/ShutDownSRE: an Ack, then it exits.
// Each message it receives is printed on its output, one line each.
// To run it where the agent finds it running (the agent looks for a process named "Sre"), start it with a
// copy of the mono runtime named Sre: ./Sre SRE.exe en "" 127.0.0.1:<WssPort> <signature> false
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SRE
{
    public static class Program
    {
        private static readonly string[] Scans = { "CleanFiles", "TunePerformance", "OptimizeNetwork" };

        private static ClientWebSocket socket;
        private static string signature;
        private static int sequence;

        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: SRE.exe <language> <certificate> <host:port> <session signature> [debug]");
                return 1;
            }
            signature = args[3];
            socket = new ClientWebSocket();
            socket.ConnectAsync(new Uri("ws://" + args[2] + "/"), CancellationToken.None).Wait();
            Send("SRE", "Init", "Request", new JObject());
            string text;
            while ((text = WebSocketText.Receive(socket)) != null)
            {
                Console.WriteLine(text);
                JObject message = JObject.Parse(text);
                string messageId = (string)message["MessageHeader"]?["MessageID"];
                string command = (string)message["MessageHeader"]?["Command"];
                string type = (string)message["MetaData"]?["MessageType"];
                if (type == "Ack" || type == "0" || type == "Acknowledgement" || type == "7")
                {
                    continue;
                }
                if (Scans.Contains(messageId) && (command == "Scan" || command == "Fix"))
                {
                    Run(messageId, command);
                }
                else if (messageId == "SoftwareScan" && command == "CancelScan")
                {
                    Send(messageId, command, "Ack", new JObject());
                }
                else if (messageId == "Terminate" && command == "ShutDownSRE")
                {
                    Send(messageId, command, "Ack", new JObject());
                    break;
                }
            }
            socket.Dispose();
            return 0;
        }

        /// <summary>
        /// A scan or fix: its Ack, one progress message, then its result.
        /// </summary>
        private static void Run(string scan, string step)
        {
            var watch = Stopwatch.StartNew();
            Send(scan, step, "Ack", new JObject { ["JobId"] = Guid.NewGuid().ToString() });
            string status = step == "Scan" ? "ScanStatus" : "FixStatus";
            Send(scan, status, "Request", new JObject { ["CurrentTask"] = scan }, new JObject { ["CurrValue"] = 0, ["MaxValue"] = 1 });
            JArray found = scan == "CleanFiles" ? CleanFiles(step == "Fix") : new JArray();
            Send(scan, status, "Request", new JObject { ["CurrentTask"] = scan }, new JObject { ["CurrValue"] = 1, ["MaxValue"] = 1 });
            Send(scan, step == "Scan" ? "ScanComplete" : "FixComplete", "Request", new JObject
            {
                [step == "Scan" ? "FixesAvailable" : "FixesDone"] = found,
                ["ElapsedTime"] = (int)watch.Elapsed.TotalSeconds
            });
        }

        /// <summary>
        /// The files of the folder cleaned (deleted on a fix), as one finding; none when it is empty.
        /// </summary>
        private static JArray CleanFiles(bool delete)
        {
            string folder = Environment.GetEnvironmentVariable("SRE_CLEAN_FOLDER") ?? Path.GetTempPath();
            FileInfo[] files = Directory.Exists(folder) ? new DirectoryInfo(folder).GetFiles("*", SearchOption.AllDirectories) : new FileInfo[0];
            if (files.Length == 0)
            {
                return new JArray();
            }
            long bytes = files.Sum(f => f.Length);
            if (delete)
            {
                foreach (FileInfo file in files)
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (IOException)
                    {
                        // In use: left.
                    }
                }
            }
            return new JArray(new JObject { ["ID"] = "TemporaryFiles", ["Size"] = bytes / (1024 * 1024), ["Description"] = "Temporary files", ["Count"] = files.Length });
        }

        private static void Send(string messageId, string command, string type, JObject message, JObject progress = null)
        {
            var model = new JObject
            {
                ["MetaData"] = new JObject
                {
                    ["SequenceNumber"] = Interlocked.Increment(ref sequence),
                    ["Source"] = "SRE",
                    ["Target"] = "SupportAssistAgent",
                    ["Version"] = "1.0.0",
                    ["MessageType"] = type,
                    ["SessionSignature"] = signature,
                    ["AckRequired"] = false
                },
                ["MessageHeader"] = new JObject
                {
                    ["MessageID"] = messageId,
                    ["Command"] = command,
                    ["Status"] = true,
                    ["Message"] = message,
                    ["Progress"] = progress ?? new JObject()
                }
            };
            byte[] bytes = Encoding.UTF8.GetBytes(model.ToString(Formatting.None));
            socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }
    }
}
