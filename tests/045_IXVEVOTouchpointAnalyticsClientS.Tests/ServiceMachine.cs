/*
 * Sets up one temporary machine for every test in the "Service" collection and starts the service
 * on it. Environment variables send ProgramData, ProgramFiles, Mono's registry store and the WMI
 * mock's repository into a fresh folder under the temp path. That folder is then seeded with a
 * minidump and its registry entry, the installed version, the test plug-in DLL, a shell script
 * standing in for the client program, and the stored configuration. The constructor then starts
 * ServiceManager. Static helpers let tests change the registry, read plug-in traces, poll for
 * results and push new configurations to the running service. Dispose stops the service and tries
 * to remove the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Security;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Service;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Service.Tests
{
    /// <summary>
    /// A machine with the service installed and running: its folders under a temp root, the
    /// configuration the client stored, a WMI repository with a plugged-in camera, a minidump, the
    /// test plug-ins in the Providers folder and a client program that notes each start.
    /// </summary>
    public sealed class ServiceMachine : IDisposable
    {
        /// <summary>
        /// The camera's ids appear in the WMI repository below. The PnP test expects the same two
        /// strings in the DeviceLog trace.
        /// </summary>
        public const string CameraId = @"USB\VID_0001&PID_0003\5&1F2E3D4C&0&2";
        public const string CameraParent = @"USB\ROOT_HUB30\4&2A3B4C5D&0&0";

        public ServiceMachine()
        {
            // A GUID in "N" form (32 hex digits, no dashes) keeps each run's root separate.
            Root = Path.Combine(Path.GetTempPath(), "ta045-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            // These variables are set before any step below touches the client's folders, the
            // registry or WMI.
            Environment.SetEnvironmentVariable("ProgramData", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(Root, "pf"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", Path.Combine(Root, "wmi.xml"));
            File.WriteAllText(Path.Combine(Root, "wmi.xml"), WmiRepository);

            // One dump is placed in a folder registered as MinidumpDir. DriverCrashDumpsAreCopied
            // expects it copied with the text "MDMP crash".
            string dumps = Directory.CreateDirectory(Path.Combine(Root, "Minidump")).FullName;
            File.WriteAllText(Path.Combine(dumps, "010124-1234-01.dmp"), "MDMP crash");
            SetRegistry(@"SYSTEM\CurrentControlSet\Control\CrashControl", "MinidumpDir", dumps);
            SetInstalledVersion("1.0.0.0");

            string providers = Directory.CreateDirectory(Path.Combine(TouchpointAnalyticsClientConstants.ProgramFilesFolder, "Providers")).FullName;
            // The plug-in DLL is copied from the test output into Providers.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestPlugins.dll"), Path.Combine(providers, "TestPlugins.dll"));

            ClientRuns = Path.Combine(Root, "client-runs.txt");
            string client = Path.Combine(TouchpointAnalyticsClientConstants.ProgramFilesFolder, TouchpointAnalyticsClientConstants.ExeName);
            // The client program is a shell script that appends "run" to client-runs.txt, so the
            // number of lines counts the client starts.
            File.WriteAllText(client, "#!/bin/sh\necho run >> '" + ClientRuns + "'\n");
            // The script is made executable, and the constructor waits for chmod to finish before
            // the service can start the script.
            Process.Start("chmod", "+x \"" + client + "\"").WaitForExit();

            // The configuration is stored encrypted with its hash, and the downloader is attached
            // before it processes the file. The assert stops the collection at setup if no content
            // was loaded.
            StoreConfiguration(Configuration);
            TaConfigDownloader.Instance.Attach(TaConfigurationFile.Instance);
            TaConfigDownloader.Instance.ProcessLocalConfig();
            Assert.NotNull(TaConfigDownloader.Instance.Content);

            SchedulerFile = Path.Combine(Root, "Scheduler", "NextSchedule.json");
            // The service is given a scheduler on this file, which the scheduler test later
            // reopens.
            Service = new ServiceManager(new ClientScheduler(SchedulerFile));
            Service.Start();
        }

        public string Root { get; }

        public string ClientRuns { get; }

        public string SchedulerFile { get; }

        public ServiceManager Service { get; }

        public static void SetRegistry(string path, string name, string value)
        {
            // Opens the 64-bit view of HKLM. CreateSubKey opens the path or creates it, and the
            // using block disposes the subkey after the value is set.
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(path))
                key.SetValue(name, value);
        }

        public static void SetInstalledVersion(string version) =>
            SetRegistry(@"SOFTWARE\MellaDor\IXVEVO Touchpoint Analytics Client", "Version", version);

        /// <summary>What a plug-in wrote (see TestPlugins.Trace), a line each.</summary>
        public static string[] Trace(string name)
        {
            // A missing file gives an empty array, so pollers can keep probing until the plug-in
            // first writes.
            string file = Path.Combine(TouchpointAnalyticsClientConstants.ProviderDataFolderPath, name + ".txt");
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        /// <summary>
        /// Probes once, then every 200 ms until done is true or the timeout passes. It returns the
        /// last value either way, so callers assert on that value. With 20 s, that is about 100
        /// more probes at most.
        /// </summary>
        public static T WaitFor<T>(Func<T> probe, Func<T, bool> done, TimeSpan timeout)
        {
            var clock = Stopwatch.StartNew();
            T value = probe();
            while (!done(value) && clock.Elapsed < timeout)
            {
                Thread.Sleep(200);
                value = probe();
            }
            return value;
        }

        /// <summary>A new configuration reaching the running service, as the client's download leaves it.</summary>
        public static void ApplyConfiguration(JObject configuration)
        {
            // The same steps as in the constructor, except the attach, which has already happened.
            StoreConfiguration(configuration);
            TaConfigDownloader.Instance.ProcessLocalConfig();
        }

        /// <summary>The configuration as the client keeps it once verified: encrypted, its hash recorded.</summary>
        private static void StoreConfiguration(JObject configuration)
        {
            var file = new FileInfo(Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "Configuration", "Application", "v2", "config.json"));
            // The write must succeed, and the hash is updated after it so that the recorded hash
            // matches the new encrypted content.
            Assert.True(FileSystemUtils.WriteLine(file, configuration.ToString(), plainText: false));
            HashStore.Instance.UpdateHash(file.FullName);
        }

        /// <summary>
        /// A new object is parsed on each read, so a test that edits it (the Gate toggle) leaves
        /// the shared one unchanged. Load is available and Gate is not. Ticks fires on a time
        /// trigger, PnP "detected" events go to DeviceLog, Heartbeat runs at frequency 1, and
        /// forced collection is enabled.
        /// </summary>
        public static JObject Configuration => JObject.Parse(@"{
  'cccConfigDefaults': { 'deviceHealth': true, 'swInventory': false, 'byod': false, 'webActivity': false },
  'dataCollector': { 'enable': false },
  'monitorGroups': [ { 'description': 'Load', 'groupVersion': '1', 'available': true, 'samplePeriod': 1, 'aggregationPeriod': 1,
                       'samplePointsMin': 1, 'transferData': 1, 'aggregationType': 'NotAligned', 'transferType': 'Synched',
                       'monitors': [ 'LoadMonitor' ] },
                     { 'description': 'Gate', 'groupVersion': '1', 'available': false, 'samplePeriod': 1, 'aggregationPeriod': 1,
                       'samplePointsMin': 1, 'transferData': 1, 'aggregationType': 'NotAligned', 'transferType': 'Synched',
                       'monitors': [ 'GateMonitor' ] } ],
  'monitorGroupV2': [ { 'name': 'Ticks', 'version': '2', 'type': 'Event', 'aggregation': 'HourByHour', 'transfer': 'Immediate',
                        'minSamples': 1, 'available': true, 'eventTriggers': [ { 'type': 'time', 'settings': '1' } ], 'monitors': [ '9.102' ] } ],
  'eventMonitorGroup-v2': [ { 'name': 'Devices', 'publishers': [ { 'type': 'PnPDeviceChanged', 'setting': [
      { 'subscriber': 'PnPEntityModel', 'available': true, 'args': { 'events': 'detected' }, 'allowedSubscribers': [ 'DeviceLog' ] } ] } ] } ],
  'service': {
    'providers': { 'Heartbeat': { 'available': true, 'sampleFrequency': 1 } },
    'clientScheduling': { 'enableForceCollection': true },
    'driverCrashRecorder': { 'timerInterval': 1, 'retryCount': 3 }
  }
}");

        /// <summary>
        /// The device ids contain '&amp;', which must be escaped for the XML to parse.
        /// </summary>
        private static string Xml(string text) => System.Security.SecurityElement.Escape(text);

        /// <summary>
        /// One Win32_PnPEntity for the camera, whose GetDeviceProperties returns the parent id, and
        /// one __InstanceCreationEvent wrapping the same camera for the PnP publisher.
        /// </summary>
        private static readonly string WmiRepository = @"<?xml version='1.0' encoding='utf-8'?>
<repository>
  <namespace name='root\CIMV2'>
    <class name='Win32_PnPEntity'>
      <instance>
        <property name='DeviceID' type='string' key='true'>" + Xml(CameraId) + @"</property>
        <property name='Name' type='string'>USB Video Device</property>
        <property name='ClassGuid' type='string'>{ca3e7ab9-b4c3-4ae6-8251-579ef933890f}</property>
        <method name='GetDeviceProperties'>
          <in name='devicePropertyKeys' type='string[]'/>
          <out name='deviceProperties' type='object[]'>
            <instance class='Win32_PnPDeviceProperty'>
              <property name='KeyName' type='string'>DEVPKEY_Device_Parent</property>
              <property name='Data' type='string'>" + Xml(CameraParent) + @"</property>
            </instance>
          </out>
          <out name='ReturnValue' type='uint32'>0</out>
        </method>
      </instance>
    </class>
    <class name='__InstanceCreationEvent'>
      <instance>
        <property name='TargetInstance' type='object'>
          <instance class='Win32_PnPEntity'>
            <property name='DeviceID' type='string'>" + Xml(CameraId) + @"</property>
            <property name='Name' type='string'>USB Video Device</property>
            <property name='ClassGuid' type='string'>{ca3e7ab9-b4c3-4ae6-8251-579ef933890f}</property>
          </instance>
        </property>
      </instance>
    </class>
  </namespace>
</repository>";

        public void Dispose()
        {
            // The service is stopped before the folder is deleted. A failed delete is ignored.
            Service.Stop();
            try
            {
                Directory.Delete(Root, true);
            }
            catch (Exception)
            {
                // Files still open by the service's loops.
            }
        }
    }

    /// <summary>
    /// xUnit builds one ServiceMachine for all classes marked [Collection("Service")] and disposes
    /// it after the last of them.
    /// </summary>
    [CollectionDefinition("Service")]
    public sealed class ServiceCollection : ICollectionFixture<ServiceMachine>
    {
    }
}
