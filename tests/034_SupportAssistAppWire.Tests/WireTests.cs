using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Xunit;

// The tests share the test process's app service registrations (an environment variable): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SupportAssistAppWire.Tests
{
    /// <summary>
    /// SupportAssistAppWire.exe run under Mono, with the test process as the packaged UI and as the agent.
    /// </summary>
    public class WireTests
    {
        private const string BackgroundPackage = "TorritixInc.SupportAssistBackground_htrsf667h5kn2";
        private const string LaunchRequest = "GetSupportAssistLaunchArguments&9001&1.2.3&false";

        [Fact]
        public void TheFirstArgumentPicksTheIdleOrStateQuery_WhichAskWindowsOwnLibraries()
        {
            // Jobs 2 and 3 P/Invoke kernel32/user32 and shell32, which Linux lacks: the wire gets as far as those calls.
            using (var wire = new Wire())
            {
                wire.Start("state");
                Assert.True(wire.WaitForExit(out _));
                Assert.Contains("SHQueryUserNotificationState", wire.Output);
            }
            using (var wire = new Wire())
            {
                wire.Start("isidle 120");
                Assert.True(wire.WaitForExit(out _));
                Assert.Contains("GetConsoleWindow", wire.Output);
                Assert.DoesNotContain("SHQueryUserNotificationState", wire.Output);
            }
        }

        [Fact]
        public void NotificationArguments_GoAsOneMessageToTheBackgroundToastServiceOfThePackageProvidingIt()
        {
            using (var wire = new Wire())
            {
                wire.Provide(BackgroundPackage, "CommonBackground.ShowNotificn");
                wire.Start("queueid=7", "titleid=T1", "descriptionid=D1", "snoozingduration=30", "persistanceduration=60",
                    "isshowntouser=false", "name=Scan", "sessionid=S1", "modifieddate=2024-01-02", "typeid=3");
                var expected = new Dictionary<string, string>
                {
                    { "QueueId", "7" }, { "TitleId", "T1" }, { "DescriptionID", "D1" }, { "SnoozingDuration", "30" },
                    { "PersistanceDuration", "60" }, { "IsShownToUser", "false" }, { "Name", "Scan" }, { "SessionId", "S1" },
                    { "ModifiedDate", "2024-01-02" }, { "TypeId", "3" }
                };
                foreach (KeyValuePair<string, string> entry in expected)
                    Assert.Equal(entry.Value, wire.Next(entry.Key));
            }
        }

        [Fact]
        public void TheUIGetsLaunchArgumentsFromTheAgentsPipe_OpensTheAgentsWebSocket_AndClosesTheWire()
        {
            using (var wire = new Wire())
            using (var pipe = new AgentPipeServer(wire.PipePath, request => LaunchArguments(wire)))
            using (var socket = Socket(wire, request => null))
            {
                wire.Provide(Wire.UIPackage, "CommunicationService");
                wire.Start("-", "-", "SupportAssistUI");
                wire.WaitForConnection();

                wire.Send("GetLaunchArguments", LaunchRequest);
                LaunchArgs launch = JsonConvert.DeserializeObject<LaunchArgs>(wire.Next("GetLaunchArguments_" + LaunchRequest));
                Assert.Equal("session-1", launch.SessionSignature);
                ClientRequest asked = pipe.Received.Take();
                Assert.Equal("GetLaunchArguments", asked.RequestType);
                Assert.Equal(new[] { "UWPPortNumber=9001", "CurrentAppxVersion=1.2.3", "WSSRestart=false", "ClientSource=UWP" },
                    asked.RequestArguments.Select(a => a.Key + "=" + a.Value));

                // No agent on that port, then the agent's websocket (wss://127.0.0.1:<port>).
                wire.Send("SetUpWebSocket", FreePort() + "_restart");
                Assert.Equal("WebSocketError", wire.Next("FromSocket"));
                wire.Send("SetUpWebSocket", socket.Port + "_restart");
                Assert.Equal("WebSocketOpened", wire.Next("FromSocket"));

                wire.Send("ValidateUrl", "https://www.torritix.com/support");
                Assert.Equal("True", wire.Next("ValidateUrl"));
                wire.Send("ValidateUrl", "https://www.example.com/support");
                Assert.Equal("False", wire.Next("ValidateUrl"));

                wire.Send("CloseUI", "now");
                Assert.True(wire.WaitForExit(out int exitCode));
                Assert.Equal(0, exitCode);
            }
        }

        [Fact]
        public void TheBridgeCarriesTheUIsRequestsToTheAgentsCore_AndTheAgentsOtherMessagesToTheUI()
        {
            using (var wire = new Wire())
            using (var pipe = new AgentPipeServer(wire.PipePath, request => LaunchArguments(wire)))
            using (var socket = Socket(wire, request => request.RequestType == "GetNotificationData"
                ? new List<Arguments> { new Arguments { Key = "GetNotificationData", Value = "notification " + request.RequestArguments[0].Value } }
                : new List<Arguments>()))
            {
                StartUI(wire, socket);

                wire.Send("InvokeWebSocket", "GetNotificationData&42");
                Assert.Equal("notification 42", wire.Next("InvokeWebSocket_GetNotificationData"));
                BaseModel sent = socket.Received.Take();
                Assert.Equal("session-1", sent.MetaData.SessionSignature);
                Assert.Equal(ClientSource.UI, sent.MetaData.Source);
                ClientRequest request = JsonConvert.DeserializeObject<ClientRequest>(sent.MessageHeader.Message["ClientRequest"].ToString());
                Assert.Equal("GetNotificationData", request.RequestType);
                Assert.Equal("GetNotificationData=42", string.Join(",", request.RequestArguments.Select(a => a.Key + "=" + a.Value)));

                // A reply with no entries gives the UI nothing, and the wire goes on.
                wire.Send("InvokeWebSocket", "RunPassiveMaintenanceScan");
                Assert.Contains("RunPassiveMaintenanceScan", socket.Received.Take().MessageHeader.Message["ClientRequest"].ToString());

                const string page = "{\"MetaData\":{\"Source\":\"UI\"},\"MessageHeader\":{\"MessageID\":\"UIHomePage\",\"Command\":\"GetNotifications\"}}";
                wire.Send("InvokeWebSocketUI", page);
                BaseModel atAgent = socket.Received.Take();
                Assert.Equal("UIHomePage GetNotifications", atAgent.MessageHeader.MessageID + " " + atAgent.MessageHeader.Command);
                var push = new BaseModel { MetaData = new MetaData { Target = ClientSource.UI }, MessageHeader = new MessageHeader { MessageID = "UIInstance", Command = "Redirect" } };
                socket.SendResponse(push);
                Assert.Equal(JsonConvert.SerializeObject(push), wire.Next("FromSocket"));
            }
        }

        [Fact]
        public void LocalhostRequestsGoToThePcdrNotificationPortTheAgentNames_GetAsIs_OthersWithTheWholeRequestAsBody()
        {
            using (var notifications = new LocalHttp((method, path, body) => Encoding.UTF8.GetBytes(method + " answered " + path)))
            using (var wire = new Wire())
            using (var pipe = new AgentPipeServer(wire.PipePath, request => LaunchArguments(wire)))
            using (var socket = Socket(wire, request => request.RequestType == "GetPcdrNotificationPortNumber"
                ? new List<Arguments> { new Arguments { Key = "GetPcdrNotificationPortNumber", Value = notifications.Port.ToString() } }
                : new List<Arguments>()))
            {
                StartUI(wire, socket);

                wire.Send("localhost", "GET /notify?id=3 HTTP/1.1\nHost: 127.0.0.1");
                Assert.Equal("GET answered /notify", wire.Next("localhostResponse"));
                Assert.Equal("GET /notify ", notifications.Received.Take());

                const string post = "POST /acknowledge HTTP/1.1\nContent-Type: application/json\n\n{\"id\":3}";
                wire.Send("localhost", post);
                Assert.Equal("POST answered /acknowledge", wire.Next("localhostResponse"));
                Assert.Equal("POST /acknowledge " + post, notifications.Received.Take());
            }
        }

        [Fact]
        public void ABackgroundRequestAsksTheCoreForTheNotification_ButTheToastProcessHasNoSocketToIt()
        {
            using (var wire = new Wire())
            {
                wire.Provide(BackgroundPackage, "CommonBackground.ShowNotificn");
                wire.Start("queueid=7", "titleid=T1", "descriptionid=D1", "snoozingduration=30", "persistanceduration=60",
                    "isshowntouser=false", "name=Scan", "sessionid=S1", "modifieddate=2024-01-02", "typeid=3");
                wire.WaitForConnection();
                wire.Next("QueueId");

                wire.Send("request", "7");
                wire.WaitForLog("Client request GetNotificationData sent before the websocket was connected", Wire.Wait);
            }
        }

        [Fact]
        public void AutoUpgradeDownloadsTheInstallerNamedInTheSettings_AndRunsItOnlyWhenSigned_OrTellsTheUIWhereItFailed()
        {
            byte[] installer = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FakeInstaller.exe"));
            bool published = false;
            using (var server = new LocalHttp((method, path, body) => published && path == "/catalog/SupportAssistInstaller.exe" ? installer : null))
            {
                string url = "http://127.0.0.1:" + server.Port + "/catalog/SupportAssistInstaller.exe";
                using (var wire = new Wire(url))
                {
                    string installed = Path.Combine(wire.Root, "installed.txt");
                    wire.Variables["FAKE_INSTALLER_LOG"] = installed;
                    wire.Provide(Wire.UIPackage, "CommunicationService");
                    wire.Start("-", "-", "SupportAssistUI");
                    wire.WaitForConnection();

                    wire.Send("AutoUpgrade", "start");
                    Assert.Equal(url, wire.Next("DownLoadFailed"));

                    published = true;
                    wire.Send("AutoUpgrade", "start");
                    // The downloaded installer is not signed by the maker: it is not run, and the UI is told.
                    Assert.Equal(url, wire.Next("DownLoadFailed"));
                    // <user folder>\Downloads on Windows: the first three parts of the package's local folder path.
                    string folder = Path.Combine(wire.LocalAppData, "Packages", Wire.UIPackage, "Downloads", "SupportAssistAgent", "AutoUpdate");
                    Assert.Equal(installer, File.ReadAllBytes(Path.Combine(folder, "SupportAssistInstaller.exe")));
                    Assert.False(File.Exists(installed));
                }
            }
        }

        [Fact]
        public void AddVirtualHarwareIdRegistersTheDeviceWithTheGateway_AndWaitsForItsVerdict()
        {
            using (var wire = new Wire())
            {
                wire.Start("-", "-", "AddVirtualHarwareId");
                string request = null;
                DateTime end = DateTime.UtcNow + Wire.Wait;
                while ((request = Directory.GetFiles(wire.Gateway, "*.request").FirstOrDefault()) == null && DateTime.UtcNow < end)
                    Thread.Sleep(200);
                Assert.NotNull(request);
                Assert.Equal(new[] { "TorritixSupportAssist", @"ACPI\TORRITIX0031" }, File.ReadAllLines(request));
                wire.WaitForLog("Device state : Pending", Wire.Wait);

                File.WriteAllText(Path.ChangeExtension(request, ".status"), "Accepted");
                // The wire looks again every 20 seconds.
                wire.WaitForLog("Existing loop since Device state : Accepted", TimeSpan.FromSeconds(60));
            }
        }

        [Fact]
        public void TheUIAsksForSModeFromWmi_AndForTheAgentsInstallFromTheRegistry()
        {
            using (var wire = new Wire())
            {
                string repository = Path.Combine(wire.Root, "wmi.xml");
                File.WriteAllText(repository, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WmiRepository.xml"))
                    .Replace("<property name=\"OperatingSystemSKU\" type=\"uint32\">48<", "<property name=\"OperatingSystemSKU\" type=\"uint32\">178<"));
                wire.Variables["WMI_REPOSITORY"] = repository;
                wire.Provide(Wire.UIPackage, "CommunicationService");
                wire.Start("-", "-", "SupportAssistUI");
                wire.WaitForConnection();

                wire.Send("Is10S", string.Empty);
                Assert.Equal("True", wire.Next("Is10S"));
                Assert.Equal(Path.Combine(wire.Root, "App"), wire.Next("AppPath"));

                wire.Send("ServiceStatus", string.Empty);
                Assert.Equal("False", wire.Next("ServiceStatus"));
                string key = Path.Combine(wire.Registry, "LocalMachine", "software", "torritix", "supportassistagent");
                Directory.CreateDirectory(key);
                File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"Version\" type=\"string\">3.9.0</value></values>");
                wire.Send("ServiceStatus", string.Empty);
                Assert.Equal("True", wire.Next("ServiceStatus"));
            }
        }

        /// <summary>The agent's answer to GetLaunchArguments: the launch arguments in JSON as its one entry.</summary>
        private static List<Arguments> LaunchArguments(Wire wire) => new List<Arguments>
        {
            new Arguments { Key = "GetLaunchArguments", Value = JsonConvert.SerializeObject(new LaunchArgs { SessionSignature = "session-1", CertificatePath = Path.Combine(wire.Root, "agent.cer") }) }
        };

        /// <summary>The agent's websocket; the core answers client requests with the entries core returns.</summary>
        private static AgentSocket Socket(Wire wire, Func<ClientRequest, List<Arguments>> core)
        {
            return new AgentSocket(Path.Combine(wire.Config, ".mono", "new-certs", "Trust"), Path.Combine(wire.Root, "agent.cer"), received =>
            {
                if (received.MessageHeader.MessageID != "ClientRequest" || received.MessageHeader.Command != "GetApiResponse")
                    return null;
                var request = JsonConvert.DeserializeObject<ClientRequest>(received.MessageHeader.Message["ClientRequest"].ToString());
                request.Response = core(request);
                BaseModel message = JsonConvert.DeserializeObject<BaseModel>(JsonConvert.SerializeObject(received));
                message.MetaData.Target = received.MetaData.Source;
                message.MessageHeader.Message["ClientRequest"] = request;
                return message;
            });
        }

        /// <summary>Starts the wire for the UI and has it fetch its launch arguments and open the agent's websocket.</summary>
        private static void StartUI(Wire wire, AgentSocket socket)
        {
            wire.Provide(Wire.UIPackage, "CommunicationService");
            wire.Start("-", "-", "SupportAssistUI");
            wire.WaitForConnection();
            wire.Send("GetLaunchArguments", LaunchRequest);
            wire.Next("GetLaunchArguments_" + LaunchRequest);
            wire.Send("SetUpWebSocket", socket.Port + "_restart");
            Assert.Equal("WebSocketOpened", wire.Next("FromSocket"));
        }

        private static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
