/*
 * Builds the one device that all "Room" tests share. Paths and environment come first, then the
 * WMI repository, then a stored configuration with its hash recorded. The configuration is loaded
 * before the agents start, and the CaaS orchestrator is attached and started on the hub last.
 * Content is checked before the hub starts, so a configuration that failed to load stops the
 * fixture there. Dispose stops the hub before the agents it links to, then tries to delete the
 * temp root. WaitFor is the polling helper that tests use for results arriving asynchronously.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Handler.Monitor;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Security;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using LocalAgent;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Tests
{
    /// <summary>
    /// A meeting-room device: a slice model whose room-system agent has chosen its microphone and
    /// speakers, the local telemetry agent running, and the CaaS orchestrator on the service's hub.
    /// WMI (the stand-in's repository) reports the room's speakers being plugged in.
    /// </summary>
    public sealed class RoomDevice : IDisposable
    {
        public const string SpeakerName = "Speakers (IXVEVO Bang & Olufsen Audio Module)";
        /// <summary>
        /// The full device ID is the SWD\MMDEVAPI\ prefix plus an endpoint. MicrophoneEndpoint
        /// below is kept bare because MapIDwithFriendlyName takes the bare form, and the repository
        /// adds the prefix itself.
        /// </summary>
        public const string SpeakerId = @"SWD\MMDEVAPI\{0.0.0.00000000}.{6b1c2d3e-0000-4000-8000-000000000007}";
        public const string SpeakerParent = @"HDAUDIO\FUNC_01&VEN_10EC&DEV_0295\4&1C2B3A49&0&0001";
        public const string MicrophoneName = "Microphone (IXVEVO Bang & Olufsen Audio Module)";
        public const string MicrophoneEndpoint = "{0.0.1.00000000}.{6b1c2d3e-0000-4000-8000-000000000008}";

        public RoomDevice()
        {
            // A GUID in "N" format gives each fixture its own root folder name, without hyphens.
            Root = Path.Combine(Path.GetTempPath(), "ta023-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            // These are set before anything reads them, so data, install, registry and per-user
            // configuration folders all live under Root.
            Environment.SetEnvironmentVariable("ProgramData", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(Root, "pf"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "appdata"));
            UseWmi("IXVEVO Elite Slice G2");

            // Json.NET accepts the single-quoted names and strings. CaaS is enabled here, with
            // Version2 and ZREnable on.
            StoreConfiguration(JObject.Parse(@"{
  'cccConfigDefaults': { 'deviceHealth': true, 'swInventory': false, 'byod': false, 'webActivity': false },
  'CaaS': { 'available': true, 'providerName': 'PeripheralsProvider', 'dataClassKey': '9.200', 'Version2': true, 'ZREnable': true }
}"));
            TaConfigDownloader.Instance.Attach(TaConfigurationFile.Instance);
            // Reads back the encrypted file written just above. Its Content is checked before the
            // orchestrator starts using the configuration.
            TaConfigDownloader.Instance.ProcessLocalConfig();
            Assert.NotNull(TaConfigDownloader.Instance.Content);

            // Start returns a base type, hence the casts back to the concrete agents that the
            // tests inspect.
            TelemetryAgent = (TelemetryAgent)new TelemetryAgent().Start();
            RoomAgent = (RoomSystemAgent)new RoomSystemAgent(RoomState(), "room-0001").Start();

            Hub = new ServiceMonitorOrchestratorImpl();
            Hub.AttachOrchestrator(new CaaSOrchestrator());
            // Loading and starting come before the wait-and-notify step, so the orchestrator is
            // running by the time the constructor returns.
            Hub.LoadAndStartOrchestrator();
            Hub.WaitOrchestratorTaskAndNotify();
        }

        public string Root { get; }

        public TelemetryAgent TelemetryAgent { get; }

        public RoomSystemAgent RoomAgent { get; }

        public ServiceMonitorOrchestratorImpl Hub { get; }

        /// <summary>Points WMI at a repository of this machine with the given model.</summary>
        public void UseWmi(string model)
        {
            // The file name comes from the model's hash, so each model gets its own file and a
            // repeated model overwrites its file. WMI_REPOSITORY then points at the new file.
            string file = Path.Combine(Root, "wmi-" + Math.Abs(model.GetHashCode()) + ".xml");
            File.WriteAllText(file, WmiRepository(model));
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", file);
        }

        /// <summary>
        /// Probes once at once, then every 100 ms until done is true or the timeout passes. It
        /// returns the last value either way, so the caller's assertion reports a timeout: 20 s
        /// allows about 200 probes.
        /// </summary>
        public static T WaitFor<T>(Func<T> probe, Func<T, bool> done, TimeSpan timeout)
        {
            var clock = Stopwatch.StartNew();
            T value = probe();
            while (!done(value) && clock.Elapsed < timeout)
            {
                Thread.Sleep(100);
                value = probe();
            }
            return value;
        }

        /// <summary>The room as its agent reports it; the device lists make the answer longer than 2 KB.</summary>
        private static JObject RoomState()
        {
            // Builds 30 entries for i = 1 to 30. Doubled braces give literal braces, and {i:D8}
            // pads i to eight digits, so i = 7 gives 00000007.
            var microphones = new JArray(Enumerable.Range(1, 30).Select(i => new JObject { ["name"] = $"Microphone Array {i} (Generic USB Audio)", ["instanceId"] = $@"SWD\MMDEVAPI\{{0.0.1.00000000}}.{{{i:D8}-0000-4000-8000-000000000000}}", ["deviceId"] = $"mic-{i}" }));
            return new JObject
            {
                ["status"] = new JObject { ["teamsSignedIn"] = "true", ["appState"] = "Idle" },
                ["settings"] = new JObject
                {
                    ["audioCaptureCommunicationsDevice"] = MicrophoneName,
                    ["audioRenderCommunicationsDevice"] = "Headset (IXVEVO Elite Slice HD Audio)",
                    ["audioRenderDefaultDevice"] = SpeakerName,
                    ["contentCameraId"] = null,
                    ["theme"] = "Default"
                },
                ["devices"] = new JObject { ["displayCount"] = 1, ["connectedMicrophones"] = microphones }
            };
        }

        /// <summary>The configuration as the client keeps it once verified: encrypted, its hash recorded.</summary>
        private static void StoreConfiguration(JObject configuration)
        {
            // Path under the common data folder where the client keeps its version-2 application
            // configuration.
            var file = new FileInfo(Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "Configuration", "Application", "v2", "config.json"));
            // plainText false makes WriteLine encrypt the file. Its bool result is asserted so a
            // failed write stops the fixture.
            Assert.True(FileSystemUtils.WriteLine(file, configuration.ToString(), plainText: false));
            // The hash is recorded after the write, so it matches the file's final bytes.
            HashStore.Instance.UpdateHash(file.FullName);
        }

        /// <summary>
        /// Escapes XML special characters; the device names contain an ampersand.
        /// </summary>
        private static string Xml(string text) => System.Security.SecurityElement.Escape(text);

        /// <summary>
        /// Builds a Win32_PnPEntity instance. The HardwareID is a one-element array, and the
        /// PNPClass is inserted unescaped. A null parent omits the GetDeviceProperties method
        /// entirely; otherwise the method returns one DEVPKEY_Device_Parent property.
        /// </summary>
        private static string Entity(string id, string name, string pnpClass, string hardwareId, string parent) => @"
          <instance class='Win32_PnPEntity'>
            <property name='DeviceID' type='string'>" + Xml(id) + @"</property>
            <property name='PNPDeviceID' type='string'>" + Xml(id) + @"</property>
            <property name='Name' type='string'>" + Xml(name) + @"</property>
            <property name='PNPClass' type='string'>" + pnpClass + @"</property>
            <property name='Manufacturer' type='string'>Generic</property>
            <property name='Service' type='string' null='true'/>
            <property name='ClassGuid' type='string'>{c166523c-fe0c-4a94-a586-f1a80cfbbf3e}</property>
            <property name='ConfigManagerErrorCode' type='uint32'>0</property>
            <property name='Status' type='string'>OK</property>
            <property name='ErrorDescription' type='string' null='true'/>
            <property name='HardwareID' type='string[]'><value>" + Xml(hardwareId) + @"</value></property>" + (parent == null ? string.Empty : @"
            <method name='GetDeviceProperties'>
              <in name='devicePropertyKeys' type='string[]'/>
              <out name='deviceProperties' type='object[]'>
                <instance class='Win32_PnPDeviceProperty'>
                  <property name='KeyName' type='string'>DEVPKEY_Device_Parent</property>
                  <property name='Data' type='string'>" + Xml(parent) + @"</property>
                </instance>
              </out>
              <out name='ReturnValue' type='uint32'>0</out>
            </method>") + @"
          </instance>";

        /// <summary>
        /// Writes one Win32_ComputerSystem with the model, six PnP entities, and one creation
        /// event. The event's copy of the speaker has no parent method, so the ParentPnPID checked
        /// in CaaSTests has to come from the listed entity with the same ID.
        /// </summary>
        private static string WmiRepository(string model) => @"<?xml version='1.0' encoding='utf-8'?>
<repository>
  <namespace name='root\CIMV2'>
    <class name='Win32_ComputerSystem'>
      <instance><property name='Model' type='string'>" + Xml(model) + @"</property></instance>
    </class>
    <class name='Win32_PnPEntity'>" +
            Entity(SpeakerId, SpeakerName, "AudioEndpoint", @"MMDEVAPI\AudioEndpoints", SpeakerParent) +
            Entity(@"SWD\MMDEVAPI\" + MicrophoneEndpoint, MicrophoneName, "AudioEndpoint", @"MMDEVAPI\AudioEndpoints", null) +
            Entity(@"SWD\MMDEVAPI\{0.0.0.00000000}.{6b1c2d3e-0000-4000-8000-000000000009}", "Speakers (High Definition Audio Device)", "AudioEndpoint", @"MMDEVAPI\AudioEndpoints", null) +
            Entity(@"USB\VID_0001&PID_0003\5&1F2E3D4C&0&2", "USB Video Device", "Camera", @"USB\VID_0001&PID_0003&REV_0100", null) +
            Entity(@"DISPLAY\HPN3567\5&2B3C4D5E&0&UID4352", "Generic PnP Monitor", "Monitor", @"MONITOR\HPN3567", null) +
            Entity(@"HID\VID_046D&PID_C31C&MI_00\7&1A2B3C4D&0&0000", "HID Keyboard Device", "Keyboard", @"HID\VID_046D&PID_C31C&MI_00", null) + @"
    </class>
    <class name='__InstanceCreationEvent'>
      <instance>
        <property name='TargetInstance' type='object'>" + Entity(SpeakerId, SpeakerName, "AudioEndpoint", @"MMDEVAPI\AudioEndpoints", null) + @"
        </property>
      </instance>
    </class>
  </namespace>
</repository>";

        public void Dispose()
        {
            // The hub is stopped first, so the orchestrator lets go of the agents before they are
            // disposed.
            Hub.StopOrchestrator();
            TelemetryAgent.Dispose();
            RoomAgent.Dispose();
            try
            {
                Directory.Delete(Root, true);
            }
            catch (Exception)
            {
                // Files still open by the watchers.
            }
        }
    }

    /// <summary>
    /// xUnit creates one RoomDevice for every class in the "Room" collection, runs those classes
    /// one at a time, and disposes the fixture after the last one.
    /// </summary>
    [CollectionDefinition("Room")]
    public sealed class RoomCollection : ICollectionFixture<RoomDevice>
    {
    }
}
