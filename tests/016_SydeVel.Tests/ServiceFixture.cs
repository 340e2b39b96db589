/*
 * Builds one running service that all tests in the "service" collection share, along with the
 * helpers those tests use. The constructor points ProgramData and the engine description setting
 * at a fresh temporary folder and seeds the event database. It then starts the telemetry agent,
 * builds MainState from it, initializes Phobos through its agent and hands the resulting interface
 * to the settings agent, in that order because each step needs the previous step's result.
 * PipeClient attaches the service's connection loop to a private named pipe and exchanges
 * newline-delimited JSON envelopes with it. RecordingTelemetry keeps only client event names and
 * init-ack settings, Wait polls a condition, and Sql writes rows with dates stored as UTC ticks.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using FSharp.Data;
using FSharp.Data.Runtime;
using FSharp.Data.Runtime.BaseTypes;
using FSharpx.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using PhobosTelemetry;
using SydeVel;
using TorritixChannel;
using Xunit;

/// <summary>
/// xUnit gives every test class marked [Collection("service")] the same ServiceFixture instance,
/// built before the first of those tests and disposed after the last, and runs the tests of one
/// collection one at a time.
/// </summary>
[CollectionDefinition("service")]
public class ServiceCollection : ICollectionFixture<ServiceFixture> { }

/// <summary>
/// One service for the test project, made as the program makes it (telemetry agent, the agents
/// of MainState, Phobos over the engine stand-in, the settings): the engine host and its
/// app-state store exist once per process. Its data folder (%ProgramData%) and engine
/// description are temporary.
/// </summary>
public sealed class ServiceFixture : IDisposable
{
    /// <summary>
    /// A GUID in "N" format (32 hex digits, no dashes) makes the folder unique per run, and
    /// everything the fixture creates goes beneath it so that Dispose can remove it in one call.
    /// </summary>
    public readonly string Root = Path.Combine(Path.GetTempPath(), "zenrilin-tests-" + Guid.NewGuid().ToString("N"));
    public readonly RecordingTelemetry Telemetry = new RecordingTelemetry();
    public readonly TelemetryHelper.TelemetryAutoCancelAgent TelemetryAgent;
    public readonly MessageHandler.MainState State;
    public readonly PhobosInterface.IPhobos Phobos;
    /// <summary>
    /// Because ProgramData is set to Root, the tests expect the service's data under
    /// Root/PCDr/SydeVel, with the event database in its datastore folder.
    /// </summary>
    public string DataDir => Path.Combine(Root, "PCDr", "SydeVel");
    public string EventDb => Path.Combine(DataDir, "datastore", "event.db");
    /// <summary>
    /// A fixed UTC instant for the seeded rows, so tests can compare exact times; its Kind is Utc,
    /// so Sql.Run stores its ticks unchanged.
    /// </summary>
    public static readonly DateTime T0 = new DateTime(2024, 2, 1, 10, 0, 0, DateTimeKind.Utc);

    public ServiceFixture()
    {
        // The service's agents, the blocking PostAndReply calls and the pipe loops all tie up pool
        // threads; a higher minimum lets the pool hand out up to 64 threads at once instead of
        // slowly injecting them while tests wait.
        ThreadPool.SetMinThreads(64, 64);
        Directory.CreateDirectory(Root);
        // This changes the variable only for the current process, and it has to happen before any
        // service code derives a path from ProgramData.
        Environment.SetEnvironmentVariable("ProgramData", Root);
        string description = Path.Combine(Root, "reaver.xml");
        // The description file is written before its path is published in the setting below, so it
        // exists whenever that setting is read.
        File.WriteAllText(description, Description);
        Environment.SetEnvironmentVariable(reaver.ReaverFactory.DescriptionSetting, description);
        // The event rows are in place before any service agent is created.
        SeedEventStore();
        // The recording telemetry goes in as Some; the other three arguments are passed as null.
        TelemetryAgent = TelemetryHelper.startTelemetryAgent(FSharpOption<global::Telemetry.ITelemetry>.Some(Telemetry), null, null, null);
        State = ZENRILIN.WindowsService.TorritixWindowsService.createMainState(TelemetryAgent);
        // The callback forwards each communication message to the notification handler agent;
        // returning null is how C# produces F# unit here.
        State.phobos.Post(MessageHandler.PhobosMsgs.NewInitializePhobos(FSharpFunc<PhobosCommunicator.PhobosCommunicationMessages, Unit>.FromConverter(m => { State.notificationMsgHandler.Post(m); return null; }), TelemetryAgent));
        // PostAndReply blocks until the Phobos agent replies, and the null timeout argument is F#
        // None. A reply of None is a null option, so .Value throws and construction of the fixture
        // fails.
        Phobos = State.phobos.PostAndReply(FSharpFunc<FSharpAsyncReplyChannel<FSharpOption<PhobosInterface.IPhobos>>, MessageHandler.PhobosMsgs>.FromConverter(rc => MessageHandler.PhobosMsgs.NewGetPhobos(rc)), null).Value;
        // Post does not wait, so the settings may still be in flight when the constructor returns;
        // tests that need them ask the agent with GetSettings.
        State.jobInitSettings.Post(MessageInitSettings.InitSettingsData.NewInitSettings(Phobos));
    }

    /// <summary>
    /// Creates the database schema, then adds one failed quickTest script run with two test rows
    /// (one PASS, one FAIL) and two alerts, only the first of which has a key/value pair.
    /// </summary>
    private void SeedEventStore()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(EventDb));
        datastore.EventDataStore.create(EventDb);
        // The run is logged as starting at T0 and ending five minutes later; each DateTime
        // parameter becomes UTC ticks in Sql.Run.
        Sql.Run(EventDb, "INSERT INTO ScriptResultLog VALUES (1, 'g-1', 'quickTest', 'FAIL', @p0, @p1, 1)", T0, T0.AddMinutes(5));
        // The second value, 1, matches the first value of the script row above, and the two test
        // rows are logged at T0 and T0 plus two minutes.
        Sql.Run(EventDb, "INSERT INTO TestRunResultLog VALUES (1, 1, 'CPU stress', 'Processor', 'CPU', 'cpu', 'PASS', @p0, @p0)", T0);
        Sql.Run(EventDb, "INSERT INTO TestRunResultLog VALUES (2, 1, 'Disk scan', 'Storage', 'Disk', 'disk', 'FAIL', @p0, @p0)", T0.AddMinutes(2));
        Sql.Run(EventDb, "INSERT INTO AlertResultLog VALUES (7, 'BSOD', 'al-1', 'Stop error', 'IRQL_NOT_LESS_OR_EQUAL', @p0)", T0.AddDays(1));
        // This key/value row is joined to alert 7 above by its first value.
        Sql.Run(EventDb, "INSERT INTO AlertKeyValueResultLog VALUES (7, 'code', '0x0A')");
        Sql.Run(EventDb, "INSERT INTO AlertResultLog VALUES (8, 'Application_Crash', 'al-2', 'Editor', 'Editor stopped working', @p0)", T0.AddDays(1));
    }

    /// <summary>
    /// The engine description the service reads: a root device with cpu and disk children, two
    /// change records, an enumeration.ttl setting of 3600, and two scripts. quickTest reports one
    /// progress step and a passed result, while stressTest reports nine progress steps and carries
    /// delayMs='300'.
    /// </summary>
    private const string Description = @"<reaver os='WIN10' cpu='X64' idle='true'>
  <locale language='en' customer='TORRITIX' variant='default'/>
  <version major='3' minor='1' build='4567'/>
  <setting basename='phobos' key='enumeration.ttl' value='3600'/>
  <string id='LocalizedString.enumeration.progress' lang='en' value='Scanning'/>
  <string id='LocalizedString.enumeration.completed' lang='en' value='Scan done'/>
  <string id='LocalizedString.diagcategory.processor' lang='en' value='Processors'/>
  <device id='root' name='Laptop' type='System' description='The system'>
    <capability name='System'/>
    <property key='OEMServiceTag' name='Service Tag' categories='MODEL'><value>ABC123</value></property>
    <device id='cpu' name='CPU' type='Processor' description='Main processor'>
      <capability name='Processor'/>
      <property key='Name' name='Name'><value>FastChip</value></property>
    </device>
    <device id='disk' name='Disk' type='Storage' description='Main disk'/>
  </device>
  <change kind='HardwareAdded' device='disk' time='2024-03-01T00:00:00Z'/>
  <change kind='StartupAdded' name='updater' status='enabled' time='2024-03-02T00:00:00Z'/>
  <script name='quickTest' description='Quick hardware test' result='passed' resultName='Passed' passes='1'>
    <progress percent='50'/>
    <test key='cpu' name='CPU test' device='cpu' result='passed' resultName='Passed'/>
  </script>
  <script name='stressTest' description='Stress test' delayMs='300'>
    <progress percent='10'/><progress percent='20'/><progress percent='30'/><progress percent='40'/><progress percent='50'/>
    <progress percent='60'/><progress percent='70'/><progress percent='80'/><progress percent='90'/>
    <test key='cpu' name='CPU stress' device='cpu' result='passed' resultName='Passed'/>
  </script>
</reaver>";

    /// <summary>
    /// Any exception during the recursive delete is swallowed, so a file still held open does not
    /// fail the run. The environment variables set in the constructor are left as they are.
    /// </summary>
    public void Dispose()
    {
        try { Directory.Delete(Root, true); } catch (Exception) { }
    }
}

/// <summary>
/// A client of the service on its named pipe (a Unix socket under Mono). The service side is the
/// service's own connection loop for a client already registered: by the service's registration
/// (the licence state asked of Phobos) or, just behind that licence check, with the callback the
/// registration makes, given an authenticated state.
/// </summary>
public sealed class PipeClient : IDisposable
{
    private readonly NamedPipeClientStream client;
    private readonly StreamReader reader;
    private readonly StreamWriter writer;
    private readonly Thread server;
    /// <summary>
    /// Send pre-increments this field, so the first message a new client sends carries sequence
    /// number 101, the next 102, and so on.
    /// </summary>
    public int Sequence = 100;

    /// <summary>
    /// Creates a one-instance pipe under a unique name, connects both ends within 5 s each, and
    /// then registers the connection id with the service in one of two ways. The authenticated
    /// branch registers a receiver whose callback runs handleMessage and stores the returned
    /// sequence number, while the other branch uses the service's own registerClient. Finally it
    /// starts the connection loop on a dedicated thread.
    /// </summary>
    public PipeClient(ServiceFixture service, bool authenticated)
    {
        string name = "zenrilin-test-" + Guid.NewGuid().ToString("N");
        var pipe = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        // The server starts waiting before the client connects; otherwise the synchronous Connect
        // below would have nothing to connect to.
        var connected = pipe.WaitForConnectionAsync();
        client = new NamedPipeClientStream(".", name, PipeDirection.InOut);
        client.Connect(5000);
        Assert.True(connected.Wait(5000));
        Guid id = Guid.NewGuid();
        FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend = FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit>.FromConverter(m => { service.TelemetryAgent.agent.Post(m); return null; });
        if (authenticated)
        {
            AutoCancelAgent<SequenceNumber.CoreSeqMsg> sequence = SequenceNumber.CoreSeqNumberMBP();
            var callback = FSharpFunc<IJsonDocument, CallbackReturn>.FromConverter(json =>
            {
                // handleMessage returns a pair: Item1 is the callback's answer to the connection
                // loop, and Item2 is the sequence number that becomes the agent's new current
                // value.
                var result = MessageHandler.handleMessage(true, service.State.torritixSendingFunc, service.Phobos, json, sequence, service.State, telemetrySend, service.TelemetryAgent);
                sequence.Post(SequenceNumber.CoreSeqMsg.NewSet(result.Item2));
                return result.Item1;
            });
            // The receiver is registered with the callback, the connection id and the sequence
            // agent, so the loop started below can find it by the same id.
            service.State.torritixReceiver.Post(TorritixClientData.NewRegisterTorritixReceiver(Tuple.Create(callback, id, sequence)));
        }
        else
        {
            Communication.NamedPipeServer.registerClient(telemetrySend, service.State, service.Phobos, service.TelemetryAgent, id);
        }
        server = new Thread(() =>
        {
            // The using block disposes the server end when serveConnection returns. The thread is
            // a background thread so that a loop that never ends cannot keep the test process
            // alive.
            using (pipe) Communication.NamedPipeServer.serveConnection(pipe, id, FSharpFunc<IJsonDocument, Unit>.FromConverter(_ => null), service.State);
        }) { IsBackground = true };
        server.Start();
        // Passing false omits the byte-order mark, so the first line the service reads starts
        // directly with the JSON.
        var encoding = new UTF8Encoding(false);
        reader = new StreamReader(client, encoding);
        // AutoFlush pushes each WriteLine onto the pipe at once, and "\n" is the line end each
        // message ends with.
        writer = new StreamWriter(client, encoding) { AutoFlush = true, NewLine = "\n" };
    }

    /// <summary>
    /// Builds the envelope by plain concatenation, so the string arguments are not escaped and must
    /// contain no quotes or backslashes, while message is inserted as raw JSON. For example,
    /// Envelope("m-1", "Ping") yields a header of {"MessageID":"m-1","Command":"Ping"} followed by
    /// an empty MessageDetails array. Every envelope gets a fresh SessionSignature GUID.
    /// </summary>
    public static string Envelope(string messageId, string command, string message = null, string type = "New", int sequence = 1, string source = "Core", string target = "PcDr") =>
        "{\"MetaData\":{\"SequenceNumber\":" + sequence + ",\"Source\":\"" + source + "\",\"Target\":\"" + target + "\",\"Version\":\"1.0\",\"MessageType\":\"" + type + "\",\"AckRequired\":true," +
        "\"SessionSignature\":\"" + Guid.NewGuid() + "\"},\"MessageHeader\":{\"MessageID\":\"" + messageId + "\",\"Command\":\"" + command + "\"" +
        (message == null ? "" : ",\"Message\":" + message) + "},\"MessageDetails\":[]}";

    /// <summary>Sends a New message with the next sequence number.</summary>
    public void Send(string messageId, string command, string message = null) => SendRaw(Envelope(messageId, command, message, sequence: ++Sequence));

    public void SendRaw(string json) => writer.WriteLine(json);

    /// <summary>The next message from the service (null when it closed the connection).</summary>
    public JsonValue Read(int timeoutMs = 20000)
    {
        var line = reader.ReadLineAsync();
        Assert.True(line.Wait(timeoutMs), "no message from the service in time");
        // ReadLineAsync yields null at end of stream, which is how a closed connection shows up as
        // a null message.
        return line.Result == null ? null : JsonValue.Parse(line.Result);
    }

    /// <summary>The next message with the id and command (others are skipped).</summary>
    public JsonValue ReadUntil(string messageId, string command, int timeoutMs = 30000)
    {
        // The deadline is shared by all the reads, so skipped messages use up the budget. For
        // example, with 30000 ms, if 12 s go to skipped messages, the next read gets about 18000
        // ms, and it never gets less than 1 ms.
        var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (true)
        {
            JsonValue message = Read((int)Math.Max(1, (deadline - DateTime.UtcNow).TotalMilliseconds));
            // A closed connection fails the test here instead of looping until the deadline.
            Assert.NotNull(message);
            if (Header(message, "MessageID") == messageId && Header(message, "Command") == command) return message;
        }
    }

    /// <summary>
    /// TryGetProperty returns an F# option whose None value is null, so the null-conditional gives
    /// null for a missing header field.
    /// </summary>
    public static string Header(JsonValue message, string name) => message.GetProperty("MessageHeader").TryGetProperty(name)?.Value.AsString();
    public static JsonValue Body(JsonValue message) => message.GetProperty("MessageHeader").GetProperty("Message");
    /// <summary>
    /// Returns null when Status is missing (the null option fails the type pattern) or is JSON
    /// null, and otherwise the field read as a boolean.
    /// </summary>
    public static bool? Status(JsonValue message) => message.GetProperty("MessageHeader").TryGetProperty("Status") is FSharpOption<JsonValue> s && !s.Value.Equals(JsonValue.Null) ? s.Value.AsBoolean() : (bool?)null;
    /// <summary>
    /// Throws if ErrorDetails or ErrorNumber is missing, so call this only on a message known to
    /// carry an error.
    /// </summary>
    public static int ErrorNumber(JsonValue message) => message.GetProperty("MessageHeader").GetProperty("ErrorDetails").GetProperty("ErrorNumber").AsInteger();

    public void Dispose()
    {
        // Closing the client end lets the server-side loop see the pipe close. The join waits at
        // most 5 s and its result is ignored.
        client.Dispose();
        server.Join(5000);
    }
}

/// <summary>
/// Implements the telemetry interface but keeps only two kinds of record: the event name of each
/// ClientEvent and each JsonInitAckSettings, in thread-safe queues that tests read while agents
/// write. Every other record is dropped, and uploadStoredRecords reports true.
/// </summary>
public class RecordingTelemetry : global::Telemetry.ITelemetry
{
    public readonly ConcurrentQueue<string> ClientEvents = new ConcurrentQueue<string>();
    public readonly ConcurrentQueue<global::Telemetry.JsonInitAckSettings> InitAckSettings = new ConcurrentQueue<global::Telemetry.JsonInitAckSettings>();

    public HandleRef GetInterfaceCPtr() => new HandleRef(null, IntPtr.Zero);
    public void shutdown() { }
    public void pushRecord(global::Telemetry.ClientEvent record) => ClientEvents.Enqueue(record._event());
    public void pushRecord(global::Telemetry.JsonInitAckSettings record) => InitAckSettings.Enqueue(record);
    public void pushRecord(global::Telemetry.View record) { }
    public void pushRecord(global::Telemetry.Addon record) { }
    public void pushRecord(global::Telemetry.Click record) { }
    public void pushRecord(global::Telemetry.ErrorRecord record) { }
    public void pushRecord(global::Telemetry.ExceptionRecord record) { }
    public void pushRecord(global::Telemetry.InstallUninstall record) { }
    public void pushRecord(global::Telemetry.AddonAction record) { }
    public void pushRecord(global::Telemetry.Warranty record) { }
    public void pushRecord(global::Telemetry.JsonError record) { }
    public void pushRecord(global::Telemetry.JsonMessage record) { }
    public void pushRecord(global::Telemetry.JsonNotification record) { }
    public void pushRecord(global::Telemetry.Alert record) { }
    public void pushRecord(global::Telemetry.ApplicationCrash record) { }
    public void pushRecord(global::Telemetry.DriverIssue record) { }
    public void pushRecord(global::Telemetry.OSCrash record) { }
    public void pushRecord(global::Telemetry.OSHibernateTime record) { }
    public void pushRecord(global::Telemetry.OSShutdownTime record) { }
    public void pushRecord(global::Telemetry.OSSleepTime record) { }
    public void pushRecord(global::Telemetry.OSStartupTime record) { }
    public void pushRecord(global::Telemetry.OSUnexpectedShutdown record) { }
    public void pushRecord(global::Telemetry.UpdaterLaunched record) { }
    public void pushRecord(global::Telemetry.UpdaterAvailableProductUpdate record) { }
    public void pushRecord(global::Telemetry.UpdaterDownloadProductUpdate record) { }
    public void pushRecord(global::Telemetry.UpdaterExecuteInstaller record) { }
    public void pushRecord(global::Telemetry.SystemInformationCollection record) { }
    public void createAndPushRecordError(string component, Common.optionalString source, Common.optionalInt64 code, Common.optionalString message, Common.optionalString description, Common.optionalString details) { }
    public bool uploadStoredRecords() => true;
}

static class Wait
{
    /// <summary>
    /// Polls every 50 ms until the deadline and then checks once more, so a condition that becomes
    /// true right at the deadline still counts; with a timeout of 0 it is a single check.
    /// </summary>
    public static bool Until(Func<bool> condition, int timeoutMs = 20000)
    {
        var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (DateTime.UtcNow < deadline)
        {
            if (condition()) return true;
            Thread.Sleep(50);
        }
        return condition();
    }
}

/// <summary>
/// Before executing, every DateTime argument is converted to UTC and replaced by its Ticks
/// (100-nanosecond units). A Local time is shifted to UTC first, and an Unspecified one is treated
/// as local by ToUniversalTime.
/// </summary>
static class Sql
{
    /// <summary>Runs a statement on the database; a date goes in as its UTC ticks.</summary>
    public static void Run(string dbPath, string sql, params object[] args) =>
        TestDatabase.Execute(dbPath, sql, args.Select(arg => arg is DateTime t ? (object)t.ToUniversalTime().Ticks : arg).ToArray());
}
