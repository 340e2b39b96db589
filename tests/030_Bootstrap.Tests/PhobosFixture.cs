/*
 * Builds the environment that all Phobos tests in a class share: a temp root used as ProgramData,
 * an engine description XML written there and named by an environment setting, a local file
 * server, recording telemetry and upload objects wired into a telemetry agent, and a seeded event
 * database. The constructor has to keep this order, because the description needs the server's
 * base URL and the agent needs the database provider created just before it. Dispose stops the
 * agent and the server, then removes the root.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using Microsoft.FSharp.Core;
using PhobosTelemetry;

/// <summary>
/// One data folder (%ProgramData%), one engine description and one local server for the test
/// class: the host's app-state store is created once per process, so the tests share it.
/// </summary>
public sealed class PhobosFixture : IDisposable
{
    /// <summary>
    /// A new GUID per fixture keeps the root apart from other runs.
    /// </summary>
    public readonly string Root = Path.Combine(Path.GetTempPath(), "phobos-tests-" + Guid.NewGuid().ToString("N"));
    public readonly LocalServer Server = new LocalServer();
    public readonly RecordingTelemetry Telemetry = new RecordingTelemetry();
    public readonly RecordingUploader Uploader = new RecordingUploader();
    public readonly TelemetryHelper.TelemetryAutoCancelAgent TelemetryAgent;
    /// <summary>
    /// These paths are built from Root, the same folder the constructor sets as ProgramData.
    /// </summary>
    public string DataDir => Path.Combine(Root, "PCDr", "SydeVel");
    public string AddonDir => Path.Combine(DataDir, "addons");
    public string EventDb => Path.Combine(DataDir, "datastore", "event.db");
    /// <summary>
    /// The test add-on is expected next to the test binaries; PhobosTests copies it into AddonDir.
    /// </summary>
    public string AddonAssembly => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestAddon.dll");
    /// <summary>
    /// Base time for the seeded rows; the tests query relative to it.
    /// </summary>
    public static readonly DateTime T0 = new DateTime(2024, 2, 1, 10, 0, 0, DateTimeKind.Utc);

    public PhobosFixture()
    {
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("ProgramData", Root);
        string description = Path.Combine(Root, "reaver.xml");
        // Every URL setting in the description points at this server's base URL.
        File.WriteAllText(description, Description(Server.BaseUrl));
        Environment.SetEnvironmentVariable(reaver.ReaverFactory.DescriptionSetting, description);
        // Served at the test.download.url address; the add-on test expects this exact text back.
        Server.Files["hello.txt"] = Encoding.UTF8.GetBytes("hello from the server");
        var db = global::Telemetry.SQLiteDatabaseAndRecordBufferProvider.create(Path.Combine(Root, "telemetry.db"), Common.optionalString.makeOptional("sys-1"));
        // The F# agent takes options, so each object is wrapped with Some.
        TelemetryAgent = TelemetryHelper.startTelemetryAgent(FSharpOption<global::Telemetry.ITelemetry>.Some(Telemetry),
            FSharpOption<global::Telemetry.SQLiteDatabaseAndRecordBufferProvider>.Some(db), FSharpOption<global::Telemetry.IUploadProvider>.Some(Uploader));
        SeedEventStore();
    }

    private void SeedEventStore()
    {
        datastore.EventDataStore.create(EventDb);
        // One scan run with GUID g-1 and id 1, starting at T0 and ending at T0+5 min, with three
        // test runs at T0, T0+2 and T0+4 min.
        Sql.Run(EventDb, "INSERT INTO ScriptResultLog VALUES (1, 'g-1', 'quickTest', 'FAIL', @p0, @p1, 1)", T0, T0.AddMinutes(5));
        Sql.Run(EventDb, "INSERT INTO TestRunResultLog VALUES (1, 1, 'CPU stress', 'Processor', 'CPU', 'cpu', 'PASS', @p0, @p0)", T0);
        Sql.Run(EventDb, "INSERT INTO TestRunResultLog VALUES (2, 1, 'Disk scan', 'Storage', 'Disk', 'disk', 'FAIL', @p0, @p0)", T0.AddMinutes(2));
        Sql.Run(EventDb, "INSERT INTO TestRunResultLog VALUES (3, 1, 'quickTestNoVideo', 'System', 'Laptop', 'root', 'PASS', @p0, @p0)", T0.AddMinutes(4));
        // Test run 2 (the disk) gets one event at T0+3 min and one tip.
        Sql.Run(EventDb, "INSERT INTO TestRunEventResultLog VALUES (2, 'error', '2000-0142', 'Disk error', @p0)", T0.AddMinutes(3));
        Sql.Run(EventDb, "INSERT INTO TipResultLog VALUES (2, NULL, 'replace', 'Replace the disk', 'Disk', 'Text', 'Call support')");
        // Alert 7 comes a day after T0, with one key-value pair and a tip; a TipResultLog row
        // fills either the test-run or the alert column, with the other left NULL.
        Sql.Run(EventDb, "INSERT INTO AlertResultLog VALUES (7, 'Thermal', 'al-1', 'Hot', 'CPU is hot', @p0)", T0.AddDays(1));
        Sql.Run(EventDb, "INSERT INTO AlertKeyValueResultLog VALUES (7, 'temperature', '95')");
        Sql.Run(EventDb, "INSERT INTO TipResultLog VALUES (NULL, 7, 'fans', 'Clean the fans', 'Fans', 'Text', '')");
        // A service change two days after T0, inside the three-day window that the history test
        // queries.
        Sql.Run(EventDb, "INSERT INTO SystemChangeLog VALUES ('ServiceAdded', 'spooler', 'Print spooler', '', '', '', @p0)", T0.AddDays(2));
    }

    /// <summary>
    /// The description holds OS, locale and build 4567, settings whose three URLs point at the
    /// local server, en and de strings, and a device tree root with cpu and disk. It also has one
    /// alert, realtime events that add a USB device and update the CPU Name, two change entries,
    /// and three scripts; slow has a 300 ms delay and nine progress steps for the abort test.
    /// </summary>
    private static string Description(string baseUrl) => $@"<reaver os='WIN10' cpu='X64' idle='true'>
  <locale language='en' customer='TORRITIX' variant='default'/>
  <version major='3' minor='1' build='4567'/>
  <setting basename='wick' key='proxy.base.url' value='{baseUrl}proxy/'/>
  <setting basename='wick' key='addon.manifest.url' value='{baseUrl}manifest.xml'/>
  <setting basename='wick' key='test.download.url' value='{baseUrl}hello.txt'/>
  <setting basename='app' key='color' value='blue'/>
  <string id='LocalizedString.hello' lang='en' value='Hello'/>
  <string id='LocalizedString.hello' lang='de' value='Hallo'/>
  <device id='root' name='Laptop' type='System' description='The system'>
    <capability name='System'/>
    <property key='OEMServiceTag' name='Service Tag' categories='MODEL'><value>ABC123</value></property>
    <device id='cpu' name='CPU' type='Processor' description='Main processor'>
      <property key='Name' name='Name'><value>FastChip</value></property>
    </device>
    <device id='disk' name='Disk' type='Storage' description='Main disk'/>
  </device>
  <alert type='Battery' guid='b-1' title='Battery' message='Battery low' time='2024-01-01T00:00:00Z'><value key='level' value='5'/></alert>
  <realtime>
    <device id='usb' name='USB stick' type='Storage'/>
    <deviceAdded device='usb'/>
    <devicePropertyUpdated device='cpu' property='Name'/>
  </realtime>
  <change kind='HardwareAdded' device='disk' time='2024-03-01T00:00:00Z'/>
  <change kind='StartupAdded' name='updater' status='enabled' time='2024-03-02T00:00:00Z'/>
  <script name='quick' description='Quick test' result='passed' resultName='Passed' passes='1'>
    <progress percent='50'/>
    <test key='cpu' name='CPU test' device='cpu' result='passed' resultName='Passed'/>
  </script>
  <script name='memory' description='Memory test' result='failed' resultName='Failed'>
    <progress percent='30'/>
    <test key='memory' name='Memory test' device='root' result='failed' resultName='Failed'/>
  </script>
  <script name='slow' description='Slow test' delayMs='300'>
    <progress percent='10'/><progress percent='20'/><progress percent='30'/><progress percent='40'/><progress percent='50'/>
    <progress percent='60'/><progress percent='70'/><progress percent='80'/><progress percent='90'/>
  </script>
</reaver>";

    public void Dispose()
    {
        // Agent first, then server; an IOException while deleting the root is ignored so Dispose
        // does not throw.
        TelemetryAgent.Dispose();
        Server.Dispose();
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}
