/*
 * Tests the CaaS orchestrator that the shared RoomDevice fixture started, all within the "Room"
 * collection. The tests cover the incident it sends to the telemetry agent for the plugged-in
 * speaker, its registration with the room agent, and how the pipe link reacts to a refused or
 * unanswered ping. They also cover peripheral classification from WMI, WMI queries on IDs that
 * contain backslashes, and the watchdog for the room application's INI folder. The orchestrator
 * works asynchronously, so results are polled with RoomDevice.WaitFor. A test that swaps the
 * static pipe fields restores them and reconnects.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.EventProcessing;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Models.ZoomRooms;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.PipeClientRunner;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Properties;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Utils;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.WMI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Tests
{
    [Collection("Room")]
    public class CaaSTests
    {
        /// <summary>
        /// Upper bound for each poll. The orchestrator links and reports in the background after
        /// the fixture returns.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
        private readonly RoomDevice _room;

        public CaaSTests(RoomDevice room)
        {
            _room = room;
        }

        [Fact]
        public void PluggedPeripheralIsReportedToTheTelemetryAgent()
        {
            // Polls every 100 ms for the first message. WaitFor returns null after the timeout,
            // and Assert.NotNull then reports that.
            string message = RoomDevice.WaitFor(() => _room.TelemetryAgent.Messages.FirstOrDefault(), m => m != null, Wait);

            Assert.NotNull(message);
            JObject incident = JObject.Parse(message);
            Assert.Equal("CaaSEvent", (string)incident["event_type"]);
            Assert.Equal("com.hp/caasIncident/v1", (string)incident["service_key"]);
            // The payload arrives as a JSON string inside the incident, so it is parsed a second
            // time.
            JObject payload = JObject.Parse((string)incident["payload"]);
            Assert.Equal(RoomDevice.SpeakerId, (string)payload["DevicePnPID"]);
            Assert.Equal(RoomDevice.SpeakerParent, (string)payload["ParentPnPID"]);
            Assert.Equal("detected", (string)payload["Detected"]);
            // The room agent chose the module's speakers as its default speakers (the built-in seed puts them in
            // the conference-speaker slot).
            Assert.Equal((int)PeripheralType.Speaker, (int)payload["PeripheralType"]);
            Assert.Equal("MTR", (string)payload["ApplicationType"]);
            Assert.Equal(@"MMDEVAPI\AudioEndpoints", (string)payload["HardwareID"]);
        }

        [Fact]
        public void AgentLinksRegisterAndTakeTheRoomBaseline()
        {
            // Waiting for a sign-in ensures the room agent has also seen the link's first
            // requests. The order must be Register and then Subscribe.
            RoomDevice.WaitFor(() => _room.TelemetryAgent.SignIns.Count, n => n > 0, Wait);

            Assert.Equal(new[] { "Register", "Subscribe" }, _room.RoomAgent.Requests.Take(2));
            Assert.Contains("CaaSClient", _room.TelemetryAgent.SignIns);
            Assert.True(MTRPipeClientRunner.IsRunning());
            // These default names match the values RoomState gives for audioRenderDefaultDevice
            // and audioCaptureCommunicationsDevice, so the baseline was taken from the room
            // agent's answer.
            Assert.Equal(RoomDevice.SpeakerName, PeripheralInfo.DefaultPeripherals[PeripheralType.Speaker]);
            Assert.Equal(RoomDevice.MicrophoneName, PeripheralInfo.DefaultPeripherals[PeripheralType.Microphone]);
        }

        [Fact]
        public void PingThatTheRoomAgentRefusesLeavesTheLinkDown()
        {
            // Waits until the orchestrator's own link is up before the test swaps the static pipe
            // fields.
            RoomDevice.WaitFor(() => _room.TelemetryAgent.Messages.FirstOrDefault(), m => m != null, Wait);
            // Keeps the live pipe and writer so the finally block can put them back.
            NamedPipeClientStream linked = MTRPipeClientRunner.MTRpipeClient;
            StreamWriter writer = MTRPipeClientRunner.MTRWriter;
            // A second link that never registered: the room agent answers its ping NotRegistered.
            var unregistered = new NamedPipeClientStream(".", MTRPipeClientRunner.MTRNamedPipeServerName, PipeDirection.InOut);
            unregistered.Connect(5000);
            MTRPipeClientRunner.MTRpipeClient = unregistered;
            MTRPipeClientRunner.MTRWriter = new StreamWriter(unregistered);
            try
            {
                // The room agent answers NotRegistered on this link. ConnectMTRNamedPipe must
                // return Error and leave the connected flag false.
                Assert.Equal(Response.Error, MTRPipeClientRunner.ConnectMTRNamedPipe());
                Assert.False(MTRPipeClientRunner.bIsMTRConnected);
                // An agent that reads the ping and closes the link: no reply at all.
                using (var agent = new NamedPipeServerStream("ta023-closed", PipeDirection.InOut))
                using (var closed = new NamedPipeClientStream(".", "ta023-closed", PipeDirection.InOut))
                {
                    // The server accepts the connection, reads the single ping line and disposes,
                    // so the client's read sees the end of the stream instead of a reply.
                    Task.Run(() => { agent.WaitForConnection(); new StreamReader(agent).ReadLine(); agent.Dispose(); });
                    closed.Connect(5000);
                    MTRPipeClientRunner.MTRpipeClient = closed;
                    MTRPipeClientRunner.MTRWriter = new StreamWriter(closed);
                    // The flag is set true first, so the false after the refresh proves the
                    // refresh cleared it.
                    MTRPipeClientRunner.bIsMTRConnected = true;
                    Assert.False(MTRPipeClientRunner.RefreshtheMTRConnection());
                    Assert.False(MTRPipeClientRunner.bIsMTRConnected);
                }
            }
            finally
            {
                MTRPipeClientRunner.MTRpipeClient = linked;
                MTRPipeClientRunner.MTRWriter = writer;
                // Reconnecting on the saved link leaves the link up again for the other tests in
                // the collection, and only then is the probe pipe disposed.
                MTRPipeClientRunner.ConnectMTRNamedPipe();
                unregistered.Dispose();
            }
        }

        [Fact]
        public void PeripheralsAreClassifiedByClassIdAndName()
        {
            // Loads every Win32_PnPEntity from the repository the fixture wrote.
            ManagementBaseObject[] devices = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity").Get().Cast<ManagementBaseObject>().ToArray();
            // Single throws if a name is missing or appears twice, so each lookup also checks the
            // repository's contents.
            PeripheralType TypeOf(string name) => PeripheralInfo.GetPeripheralType(devices.Single(d => (string)d["Name"] == name));

            Assert.Equal(PeripheralType.Camera, TypeOf("USB Video Device"));
            Assert.Equal(PeripheralType.CenterOfRoomConsole, TypeOf("Generic PnP Monitor"));
            Assert.Equal(PeripheralType.Microphone, TypeOf(RoomDevice.MicrophoneName));
            // Both speakers carry PNPClass AudioEndpoint in the repository, so the split between
            // ConfSpeaker and Speaker is made by name.
            Assert.Equal(PeripheralType.ConfSpeaker, TypeOf(RoomDevice.SpeakerName));
            Assert.Equal(PeripheralType.Speaker, TypeOf("Speakers (High Definition Audio Device)"));
            // The Keyboard class maps to no peripheral type, so the result is NotListed.
            Assert.Equal(PeripheralType.NotListed, TypeOf("HID Keyboard Device"));
        }

        [Fact]
        public void DeviceQueriesFindDevicesWhoseIdsHoldBackslashes()
        {
            // SpeakerId holds backslashes, which must be escaped inside WQL string literals. The
            // query must still find the device.
            ProviderDataQuery query = WMIQueries.GetWmiQueryResult(RoomDevice.SpeakerId);
            // A row exists only after MoveNext returns true; reading before that is not valid.
            Assert.True(query.MoveNext());
            Assert.Equal(RoomDevice.SpeakerName, query.ReadString("Name"));

            // Only the speaker's entity carries GetDeviceProperties with DEVPKEY_Device_Parent, so
            // this resolves the parent through that method.
            Assert.Equal(RoomDevice.SpeakerParent, EventProcessor.GetParentID(RoomDevice.SpeakerId));
            Assert.Equal(RoomDevice.SpeakerId, new ManagementObjectSearcher(WMIQueries.GetPeripheralsInfoUsingDeviceIDWMI(RoomDevice.SpeakerId)).Get()
                .Cast<ManagementBaseObject>().Single()["DeviceID"]);
            // The fragment ends both the speaker's and the microphone's names. The query may
            // return both, and filtering on "Speakers" leaves only the module's speaker.
            Assert.Equal(new[] { RoomDevice.SpeakerName }, new ManagementObjectSearcher(WMIQueries.GetPeripheralsDataWMI("IXVEVO Bang & Olufsen Audio Module)")).Get()
                .Cast<ManagementBaseObject>().Select(d => (string)d["Name"]).Where(n => n.StartsWith("Speakers")));
        }

        [Fact]
        public void ZoomRoomsWatchDogKeepsWatchingTheIniFolderAndNamesEndpoints()
        {
            // XDG_CONFIG_HOME points at the fixture's appdata folder. The data folder is created
            // first so the watchdog finds its INI path.
            string data = Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), "ZoomRooms", "data");
            Directory.CreateDirectory(data);
            var watchDog = new ZoomRoomsWatchDog();
            watchDog.InitWatchDog(() => { });
            Assert.True(Directory.Exists(watchDog.ZoomRoomsINIPath));

            watchDog.RunWatchTask = Task.Run(() => watchDog.TaskToWatchINIFile());

            // Wait(500) returns false while the task is still running, which shows the watch loop
            // keeps going instead of returning.
            Assert.False(watchDog.RunWatchTask.Wait(500));
            Assert.True(MTRPipeClientRunner.bIsZoomINICollect);
            Assert.Equal(RoomDevice.MicrophoneName, watchDog.MapIDwithFriendlyName(RoomDevice.MicrophoneEndpoint));
            // An endpoint ID absent from WMI maps to an empty string, not null.
            Assert.Equal(string.Empty, watchDog.MapIDwithFriendlyName("{0.0.1.00000000}.{unknown}"));
        }
    }
}
