// Stand-in for the PcDr hardware-diagnostics engine host (the real one is 016's ZENRILIN service, whose licence
// and signed-client checks refuse here). It serves the engine's pipe "Torritix-SupportAssist-HardwareModule":
// a client writes one line of JSON {CertificateFile, PortNumber, SecurityGUID} and the engine opens its data
// connection to the client's websocket on 127.0.0.1:PortNumber (Connect does the same without the pipe). On
// the data connection it says PcDr/Init first, then answers with 016's message shapes (Source PcDr, Target
// Core, MessageType Ack for the acks and New for the rest, the job id under JobID):
// - HwDeviceList/GetSysInfo: an Ack, then HwDeviceList/GetSysInfoStatus at 100 with the device tree of this
//   machine (the system with its processor, from /proc/cpuinfo, and its memory, from /proc/meminfo), also
//   written as the system-info log (a DiagLog with SysInfo) named by FullResultsLocation/FilteredResultsLocation;
// - HwDiagList/GetDiagsInfo: an Ack, then HwDiagList/GetDiagsInfoStatus at 100 with one script ("quick") that
//   tests both devices, in the categories Processor and Memory;
// - HardwareTest/RunDiags: an Ack, then HardwareTest/RunDiagsProgress while the script's tests run (the
//   processor test computes a checksum twice and compares, the memory test writes a pattern into 16 MB and
//   reads it back, the bsod test passes when the crash folder holds no crash report) and at 100 with
//   TestsCompleted and Scripts {Result, ResultKey, FullResultsLocation: the scan log, a DiagLog with DiagInfo}.
//   A script named as a test's key ("processor", "memory", "bsod") runs that test, any other both device tests;
// - BSOD/Analyze: an Ack, then BSOD/Details with a BSOD for each crash report of the crash folder
//   (PCDR_CRASH_FOLDER, else /var/crash);
// - Terminate/Session: an Ack; the data connection ends.
// As a program: PcDrEngine.exe [pipe name or path] serves the pipe until Enter.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PcDrEngine
{
    public sealed class PcDrEngine : IDisposable
    {
        public const string PipeName = "Torritix-SupportAssist-HardwareModule";

        private const string Script = "quick";

        private readonly string pipeName;
        private readonly Thread pipeLoop;
        private readonly List<string> received = new List<string>();
        private volatile bool stopped;
        private ClientWebSocket socket;
        private string signature = string.Empty;
        private int sequence;

        /// <summary>
        /// Serves the pipe of that name (or socket path, under Mono).
        /// </summary>
        public PcDrEngine(string pipeName = PipeName)
        {
            this.pipeName = pipeName;
            pipeLoop = new Thread(ServePipe) { IsBackground = true, Name = "PcDrEngine pipe" };
            pipeLoop.Start();
        }

        /// <summary>
        /// Pipe clients that went away without asking for the data connection.
        /// </summary>
        public int RefusedPipeClients { get; private set; }

        /// <summary>
        /// The messages received on the data connection, as "MessageID/Command".
        /// </summary>
        public string[] Received
        {
            get
            {
                lock (received)
                {
                    return received.ToArray();
                }
            }
        }

        public static int Main(string[] args)
        {
            using (new PcDrEngine(args.Length > 0 ? args[0] : PipeName))
            {
                Console.WriteLine("PcDr engine stand-in serving its pipe; press Enter to stop.");
                Console.ReadLine();
            }
            return 0;
        }

        /// <summary>
        /// Opens the data connection to the agent's websocket, as a pipe request does.
        /// </summary>
        public void Connect(int port, string securityGuid)
        {
            signature = securityGuid ?? string.Empty;
            var client = new ClientWebSocket();
            client.ConnectAsync(new Uri("ws://127.0.0.1:" + port + "/"), CancellationToken.None).Wait(TimeSpan.FromSeconds(30));
            socket = client;
            Send(Message("PcDr", "Init", "New", new JObject()));
            new Thread(() => ServeDataConnection(client)) { IsBackground = true, Name = "PcDrEngine data" }.Start();
        }

        public void Dispose()
        {
            stopped = true;
            socket?.Abort();
            try
            {
                // Wakes the pipe loop's wait for a client.
                using (var wake = new NamedPipeClientStream(".", pipeName))
                {
                    wake.Connect(1000);
                }
            }
            catch (Exception)
            {
                // Already gone.
            }
        }

        private void ServePipe()
        {
            while (!stopped)
            {
                try
                {
                    using (var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1))
                    {
                        pipe.WaitForConnection();
                        if (stopped)
                        {
                            return;
                        }
                        string line = new StreamReader(pipe, Encoding.UTF8).ReadLine();
                        if (string.IsNullOrEmpty(line))
                        {
                            RefusedPipeClients++;
                            continue;
                        }
                        JObject request = JObject.Parse(line);
                        Connect((int)request["PortNumber"], (string)request["SecurityGUID"]);
                    }
                }
                catch (IOException)
                {
                    RefusedPipeClients++;
                }
            }
        }

        private void ServeDataConnection(ClientWebSocket client)
        {
            string text;
            while ((text = WebSocketText.Receive(client)) != null)
            {
                JObject message = JObject.Parse(text);
                string messageId = (string)message["MessageHeader"]?["MessageID"];
                string command = (string)message["MessageHeader"]?["Command"];
                string type = (string)message["MetaData"]?["MessageType"];
                lock (received)
                {
                    received.Add(messageId + "/" + command);
                }
                if (type == "Ack" || type == "0" || type == "Acknowledgement" || type == "7")
                {
                    continue;
                }
                switch (messageId + "/" + command)
                {
                    case "HwDeviceList/GetSysInfo":
                        string enumeration = Guid.NewGuid().ToString();
                        Send(Ack(messageId, command, enumeration));
                        JObject system = SystemDevice();
                        string sysInfo = Log(enumeration, new XElement("SysInfo", SysInfoDevice(system, 0)));
                        Send(Status(messageId, "GetSysInfoStatus", 100, new JObject
                        {
                            ["JobID"] = enumeration,
                            ["Duration"] = 0,
                            ["FullResultsLocation"] = sysInfo,
                            ["FilteredResultsLocation"] = sysInfo,
                            ["Devices"] = new JArray(system)
                        }));
                        break;
                    case "HwDiagList/GetDiagsInfo":
                        string listing = Guid.NewGuid().ToString();
                        Send(Ack(messageId, command, listing));
                        Send(Status(messageId, "GetDiagsInfoStatus", 100, new JObject
                        {
                            ["JobID"] = listing,
                            ["Duration"] = 0,
                            ["Scripts"] = new JArray(new JObject { ["Key"] = Script, ["Name"] = "Quick test", ["Interactive"] = "false", ["DurationEstimate"] = "1" }),
                            ["DiagCategories"] = new JArray(Category("Processor"), Category("Memory"))
                        }));
                        break;
                    case "HardwareTest/RunDiags":
                        string job = Guid.NewGuid().ToString();
                        Send(Ack(messageId, command, job));
                        RunDiags(job, (string)message["MessageHeader"]["Message"]?["Script"]);
                        break;
                    case "BSOD/Analyze":
                        string analysis = Guid.NewGuid().ToString();
                        Send(Ack(messageId, command, analysis));
                        Send(Message(messageId, "Details", "New", new JObject
                        {
                            ["JobID"] = analysis,
                            ["BSODs"] = new JArray(CrashReports().Select(f => new JObject
                            {
                                ["Key"] = Path.GetFileName(f),
                                ["Message"] = "Crash report " + f,
                                ["Date"] = File.GetLastWriteTime(f).ToString("o"),
                                ["BugCheckParams"] = new JArray()
                            })).ToString(Formatting.None)
                        }));
                        break;
                    case "Terminate/Session":
                        Send(Ack(messageId, command, null));
                        client.Abort();
                        return;
                }
            }
        }

        /// <summary>
        /// Runs the script's tests, reporting each as it starts and all of them at the end.
        /// </summary>
        private void RunDiags(string job, string script)
        {
            var watch = Stopwatch.StartNew();
            var all = new[] { Tuple.Create("Processor", "Processor checksum", (Func<bool>)ProcessorTest), Tuple.Create("Memory", "Memory pattern", (Func<bool>)MemoryTest),
                Tuple.Create("Bsod", "Crash reports", (Func<bool>)(() => !CrashReports().Any())) };
            var tests = all.Where(t => string.Equals(t.Item1, script, StringComparison.OrdinalIgnoreCase)).DefaultIfEmpty().ToArray();
            tests = tests[0] == null ? all.Take(2).ToArray() : tests;
            var completed = new JArray();
            var log = new XElement("DiagInfo");
            for (int i = 0; i < tests.Length; i++)
            {
                JObject test = new JObject { ["Key"] = tests[i].Item1.ToLowerInvariant(), ["Name"] = tests[i].Item2, ["Progress"] = new JObject { ["Current"] = 0 } };
                Send(Status("HardwareTest", "RunDiagsProgress", 100 * i / tests.Length, new JObject
                {
                    ["JobID"] = job,
                    ["TestsRunning"] = new JArray(new JObject { ["DeviceID"] = tests[i].Item1, ["Tests"] = new JArray(test) })
                }));
                var testWatch = Stopwatch.StartNew();
                string result = tests[i].Item3() ? "PASS" : "FAIL";
                test.Remove("Progress");
                test["Duration"] = ((int)testWatch.Elapsed.TotalSeconds).ToString();
                test["Result"] = result == "PASS" ? "Passed" : "Failed";
                test["ResultKey"] = result;
                test["CustomerErrorCode"] = result == "PASS" ? string.Empty : "2000-0" + tests[i].Item1.Length;
                completed.Add(new JObject { ["DeviceID"] = tests[i].Item1, ["Result"] = test["Result"], ["ResultKey"] = result, ["Tests"] = new JArray(test) });
                log.Add(new XElement("TestRun", new XElement("Test", new XAttribute("GUID", (string)test["Key"])),
                    new XElement("Device", new XAttribute("index", i + 1), new XElement("DeviceType", tests[i].Item1), new XElement("Description", tests[i].Item2)),
                    new XElement("TestResult", new XAttribute("EnglishResult", result), (string)test["Result"]),
                    new XElement("CustomerErrorCode", (string)test["CustomerErrorCode"])));
            }
            string overall = completed.All(d => (string)d["ResultKey"] == "PASS") ? "PASS" : "FAIL";
            Send(Status("HardwareTest", "RunDiagsProgress", 100, new JObject
            {
                ["JobID"] = job,
                ["Duration"] = ((int)watch.Elapsed.TotalSeconds).ToString(),
                ["TestsCompleted"] = completed,
                ["Scripts"] = new JObject
                {
                    ["Start"] = DateTime.UtcNow.ToString("o"),
                    ["Duration"] = ((int)watch.Elapsed.TotalSeconds).ToString(),
                    ["Result"] = overall == "PASS" ? "Passed" : "Failed",
                    ["ResultKey"] = overall,
                    ["FullResultsLocation"] = Log(job, log)
                }
            }));
        }

        /// <summary>
        /// Writes a log of the engine (a DiagLog) into the temp folder; its path.
        /// </summary>
        private static string Log(string job, XElement content)
        {
            string path = Path.Combine(Path.GetTempPath(), "PcDrEngine", job + ".xml");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            new XElement("DiagLog", content).Save(path);
            return path;
        }

        private static XElement SysInfoDevice(JObject device, int index)
        {
            return new XElement("Device", new XAttribute("index", index), new XElement("DeviceType", (string)device["Type"]), new XElement("Description", (string)device["Description"]),
                new XElement("Property", new XAttribute("name", "Name"), new XElement("Value", (string)device["Name"])),
                device["Devices"].Select((child, i) => SysInfoDevice((JObject)child, index * 10 + i + 1)));
        }

        private static string[] CrashReports()
        {
            string folder = Environment.GetEnvironmentVariable("PCDR_CRASH_FOLDER") ?? "/var/crash";
            return Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        }

        private static bool ProcessorTest()
        {
            return Checksum() == Checksum();
        }

        private static long Checksum()
        {
            long sum = 0;
            for (int i = 1; i < 5000000; i++)
            {
                sum = unchecked(sum * 31 + i);
            }
            return sum;
        }

        private static bool MemoryTest()
        {
            byte[] block = new byte[16 * 1024 * 1024];
            for (int i = 0; i < block.Length; i++)
            {
                block[i] = (byte)(i * 7);
            }
            for (int i = 0; i < block.Length; i++)
            {
                if (block[i] != (byte)(i * 7))
                {
                    return false;
                }
            }
            return true;
        }

        private static JObject SystemDevice()
        {
            return new JObject
            {
                ["Name"] = Environment.MachineName,
                ["Type"] = "System",
                ["Description"] = "System",
                ["Capabilities"] = new JArray(),
                ["DeviceID"] = "System",
                ["Devices"] = new JArray(
                    Device("Processor", ProcInfo("/proc/cpuinfo", "model name") ?? "Processor", Environment.ProcessorCount + " logical processors"),
                    Device("Memory", "Memory", ProcInfo("/proc/meminfo", "MemTotal") ?? string.Empty))
            };
        }

        private static JObject Device(string id, string name, string description)
        {
            return new JObject
            {
                ["Name"] = name,
                ["Type"] = id,
                ["Description"] = description,
                ["Capabilities"] = new JArray(id),
                ["DeviceID"] = id,
                ["Devices"] = new JArray()
            };
        }

        private static JObject Category(string device)
        {
            return new JObject
            {
                ["CategoryID"] = device.ToLowerInvariant(),
                ["Category"] = device,
                ["Devices"] = new JArray(new JObject { ["DeviceID"] = device, ["Scripts"] = new JArray(new JObject { ["Key"] = Script, ["Name"] = "Quick test", ["Interactive"] = "false" }) })
            };
        }

        /// <summary>
        /// The value of the first "key: value" line of the file starting with the key; null when none.
        /// </summary>
        private static string ProcInfo(string file, string key)
        {
            if (!File.Exists(file))
            {
                return null;
            }
            string line = File.ReadLines(file).FirstOrDefault(l => l.StartsWith(key, StringComparison.Ordinal));
            return line?.Substring(line.IndexOf(':') + 1).Trim();
        }

        private JObject Ack(string messageId, string command, string jobId)
        {
            return Message(messageId, command, "Ack", jobId == null ? new JObject() : new JObject { ["JobID"] = jobId });
        }

        private JObject Status(string messageId, string command, int progress, JObject body)
        {
            JObject message = Message(messageId, command, "New", body);
            message["MessageHeader"]["Progress"] = new JObject { ["MaxValue"] = 100, ["CurrValue"] = progress };
            return message;
        }

        private JObject Message(string messageId, string command, string type, JObject body)
        {
            return new JObject
            {
                ["MetaData"] = new JObject
                {
                    ["SequenceNumber"] = Interlocked.Increment(ref sequence),
                    ["Source"] = "PcDr",
                    ["Target"] = "Core",
                    ["Version"] = "1.0.0",
                    ["MessageType"] = type,
                    ["SessionSignature"] = signature,
                    ["AckRequired"] = false
                },
                ["MessageHeader"] = new JObject { ["MessageID"] = messageId, ["Command"] = command, ["Status"] = true, ["Message"] = body },
                ["MessageDetails"] = new JArray()
            };
        }

        private void Send(JObject message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
            lock (this)
            {
                socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).Wait(TimeSpan.FromSeconds(30));
            }
        }
    }
}
