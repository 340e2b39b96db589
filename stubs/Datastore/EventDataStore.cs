// Stand-in for the native "datastore" library: the event store of script runs, test runs, their
// events and tips, and the alerts raised (SQLite tables written by the engine, read here).
using System;
using System.IO;
using System.Linq;

namespace datastore
{
    public class EventDataStore
    {
        internal const string Schema =
            "CREATE TABLE IF NOT EXISTS ScriptResultLog (ScriptId INTEGER PRIMARY KEY, Guid TEXT, Name TEXT, Result TEXT, StartTime INTEGER, EndTime INTEGER, TotalPasses INTEGER);" +
            "CREATE TABLE IF NOT EXISTS TestRunResultLog (TestRunId INTEGER PRIMARY KEY, ScriptId INTEGER, TestName TEXT, DeviceType TEXT, DeviceName TEXT, DeviceGuid TEXT, Result TEXT, StartTime INTEGER, EndTime INTEGER);" +
            "CREATE TABLE IF NOT EXISTS TestRunEventResultLog (TestRunId INTEGER, EventType TEXT, Code TEXT, Message TEXT, Time INTEGER);" +
            "CREATE TABLE IF NOT EXISTS TipResultLog (TestRunId INTEGER, AlertId INTEGER, Key TEXT, Text TEXT, Title TEXT, Type TEXT, ExtendedText TEXT);" +
            "CREATE TABLE IF NOT EXISTS AlertResultLog (AlertId INTEGER PRIMARY KEY, Type TEXT, Guid TEXT, Title TEXT, Message TEXT, TimeTriggered INTEGER);" +
            "CREATE TABLE IF NOT EXISTS AlertKeyValueResultLog (AlertId INTEGER, Key TEXT, Value TEXT);" +
            "CREATE TABLE IF NOT EXISTS SystemChangeLog (Kind TEXT, Name TEXT, Description TEXT, Status TEXT, DeviceGuid TEXT, OldDeviceGuid TEXT, Time INTEGER);";

        private const string TestRunColumns = "SELECT TestRunId, ScriptId, TestName, DeviceType, DeviceName, DeviceGuid, Result, StartTime, EndTime FROM TestRunResultLog ";
        private const string EventColumns = "SELECT TestRunId, EventType, Code, Message, Time FROM TestRunEventResultLog ";
        private const string ScriptColumns = "SELECT ScriptId, Guid, Name, Result, StartTime, EndTime, TotalPasses FROM ScriptResultLog ";
        private const string TipColumns = "SELECT TestRunId, Key, Text, Title, Type, ExtendedText FROM TipResultLog ";

        private readonly SqliteFile file;

        private EventDataStore(string path) { file = new SqliteFile(path, Schema); }

        /// <summary>Opens (or creates) event.db under the configured root folder.</summary>
        public static EventDataStore create() =>
            DataStoreSettings.EventPath == null ? null : create(Path.Combine(DataStoreSettings.EventPath, "event.db"));

        public static EventDataStore create(string path) => new EventDataStore(path);

        public TestRunResultLog_Vector testRunResultLogs(long scriptId) =>
            new TestRunResultLog_Vector(file.Query(TestRunResultLog.Read, TestRunColumns + "WHERE ScriptId = @p0 ORDER BY TestRunId", scriptId));

        public TestRunResultLog_Vector testRunResultLogs(long scriptId, DateTime fromTime) =>
            new TestRunResultLog_Vector(file.Query(TestRunResultLog.Read, TestRunColumns + "WHERE ScriptId = @p0 AND StartTime >= @p1 ORDER BY TestRunId", scriptId, fromTime));

        public TestRunResultLog_Vector testRunResultLogs(long scriptId, DateTime fromTime, DateTime toTime) =>
            new TestRunResultLog_Vector(file.Query(TestRunResultLog.Read, TestRunColumns + "WHERE ScriptId = @p0 AND StartTime >= @p1 AND StartTime <= @p2 ORDER BY TestRunId", scriptId, fromTime, toTime));

        public TestRunResultLog_Vector testRunResultLogs(long scriptId, DateTime fromTime, DateTime toTime, int limit) =>
            new TestRunResultLog_Vector(file.Query(TestRunResultLog.Read, TestRunColumns + "WHERE ScriptId = @p0 AND StartTime >= @p1 AND StartTime <= @p2 ORDER BY TestRunId LIMIT @p3", scriptId, fromTime, toTime, limit));

        public TestRunEventResultLog_Vector testRunEventResultLogs(long testRunId) =>
            new TestRunEventResultLog_Vector(file.Query(TestRunEventResultLog.Read, EventColumns + "WHERE TestRunId = @p0 ORDER BY Time", testRunId));

        public TestRunEventResultLog_Vector testRunEventResultLogs(long testRunId, DateTime fromTime) =>
            new TestRunEventResultLog_Vector(file.Query(TestRunEventResultLog.Read, EventColumns + "WHERE TestRunId = @p0 AND Time >= @p1 ORDER BY Time", testRunId, fromTime));

        public TestRunEventResultLog_Vector testRunEventResultLogs(long testRunId, DateTime fromTime, DateTime toTime) =>
            new TestRunEventResultLog_Vector(file.Query(TestRunEventResultLog.Read, EventColumns + "WHERE TestRunId = @p0 AND Time >= @p1 AND Time <= @p2 ORDER BY Time", testRunId, fromTime, toTime));

        public TestRunEventResultLog_Vector testRunEventResultLogs(long testRunId, DateTime fromTime, DateTime toTime, int limit) =>
            new TestRunEventResultLog_Vector(file.Query(TestRunEventResultLog.Read, EventColumns + "WHERE TestRunId = @p0 AND Time >= @p1 AND Time <= @p2 ORDER BY Time LIMIT @p3", testRunId, fromTime, toTime, limit));

        /// <summary>Script runs started in the optional time window, newest first, at most limit of them.</summary>
        public ScriptResultLog_Vector scriptResultLogs(optionalTimePoint fromTime, optionalTimePoint toTime, Common.optionalInt limit) =>
            new ScriptResultLog_Vector(file.Query(ScriptResultLog.Read, ScriptColumns + "WHERE StartTime >= @p0 AND StartTime <= @p1 ORDER BY StartTime DESC LIMIT @p2",
                fromTime.isPresent() ? fromTime.get() : DateTime.MinValue, toTime.isPresent() ? toTime.get() : DateTime.MaxValue, limit.isPresent() ? limit.get() : -1));

        public ScriptResultLog_Vector scriptResultLogs(string guid) =>
            new ScriptResultLog_Vector(file.Query(ScriptResultLog.Read, ScriptColumns + "WHERE Guid = @p0", guid));

        public TipResultLog_Vector scriptRunTipResultLogs(long scriptId) =>
            new TipResultLog_Vector(file.Query(TipResultLog.Read, TipColumns + "WHERE TestRunId IN (SELECT TestRunId FROM TestRunResultLog WHERE ScriptId = @p0)", scriptId));

        public TestRunEventResultLog_Vector scriptRunEventResultLogs(long scriptId) =>
            new TestRunEventResultLog_Vector(file.Query(TestRunEventResultLog.Read, EventColumns + "WHERE TestRunId IN (SELECT TestRunId FROM TestRunResultLog WHERE ScriptId = @p0) ORDER BY Time", scriptId));

        public AlertResultLog_Vector alertResultLogs(DateTime since) =>
            new AlertResultLog_Vector(file.Query(r => new AlertResultLog(r.GetInt64(0), r.GetString(1), r.GetString(2), r.GetString(3), r.GetString(4), SqliteFile.Time(r, 5)),
                "SELECT AlertId, Type, Guid, Title, Message, TimeTriggered FROM AlertResultLog WHERE TimeTriggered >= @p0 ORDER BY TimeTriggered", since));

        public AlertKeyValueResultLog_Vector alertKeyValueResultLogs(long alertId) =>
            new AlertKeyValueResultLog_Vector(file.Query(r => new AlertKeyValueResultLog(r.GetString(0), r.GetString(1)), "SELECT Key, Value FROM AlertKeyValueResultLog WHERE AlertId = @p0", alertId));

        /// <summary>The system changes the profiler logged in the time window, oldest first.</summary>
        public SystemChangeLog_Vector systemChangeLogs(DateTime fromTime, DateTime toTime) =>
            new SystemChangeLog_Vector(file.Query(r => new SystemChangeLog(r.GetString(0), r.GetString(1), r.GetString(2), r.GetString(3), r.IsDBNull(4) ? "" : r.GetString(4), r.IsDBNull(5) ? "" : r.GetString(5), SqliteFile.Time(r, 6)),
                "SELECT Kind, Name, Description, Status, DeviceGuid, OldDeviceGuid, Time FROM SystemChangeLog WHERE Time >= @p0 AND Time <= @p1 ORDER BY Time", fromTime, toTime));

        public TipResultLog_Vector alertTipResultLogs(long alertId) =>
            new TipResultLog_Vector(file.Query(TipResultLog.Read, TipColumns + "WHERE AlertId = @p0", alertId));
    }

    public class ScriptResultLog
    {
        private readonly long id; private readonly string g, n, r; private readonly DateTime start, end; private readonly int passes;
        internal ScriptResultLog(long id, string guid, string name, string result, DateTime start, DateTime end, int passes)
        { this.id = id; g = guid; n = name; r = result; this.start = start; this.end = end; this.passes = passes; }
        internal static ScriptResultLog Read(Mono.Data.Sqlite.SqliteDataReader x) =>
            new ScriptResultLog(x.GetInt64(0), x.GetString(1), x.GetString(2), x.GetString(3), SqliteFile.Time(x, 4), SqliteFile.Time(x, 5), x.GetInt32(6));
        public long scriptId() => id;
        public string guid() => g;
        public string name() => n;
        public string result() => r;
        public DateTime startTime() => start;
        public DateTime endTime() => end;
        public int totalPasses() => passes;
    }

    public class TestRunResultLog
    {
        private readonly long run, script; private readonly string test, type, device, dguid, r; private readonly DateTime start, end;
        internal TestRunResultLog(long run, long script, string test, string type, string device, string dguid, string result, DateTime start, DateTime end)
        { this.run = run; this.script = script; this.test = test; this.type = type; this.device = device; this.dguid = dguid; r = result; this.start = start; this.end = end; }
        internal static TestRunResultLog Read(Mono.Data.Sqlite.SqliteDataReader x) =>
            new TestRunResultLog(x.GetInt64(0), x.GetInt64(1), x.GetString(2), x.GetString(3), x.GetString(4), x.GetString(5), x.GetString(6), SqliteFile.Time(x, 7), SqliteFile.Time(x, 8));
        public long testRunId() => run;
        public long scriptId() => script;
        public string testName() => test;
        public string deviceType() => type;
        public string deviceName() => device;
        public string deviceGuid() => dguid;
        public string result() => r;
        public DateTime startTime() => start;
        public DateTime endTime() => end;
    }

    public class TestRunEventResultLog
    {
        private readonly long run; private readonly string type, c, m; private readonly DateTime t;
        internal TestRunEventResultLog(long run, string type, string code, string message, DateTime time) { this.run = run; this.type = type; c = code; m = message; t = time; }
        internal static TestRunEventResultLog Read(Mono.Data.Sqlite.SqliteDataReader x) =>
            new TestRunEventResultLog(x.GetInt64(0), x.GetString(1), x.GetString(2), x.GetString(3), SqliteFile.Time(x, 4));
        public long testRunId() => run;
        public string eventType() => type;
        public string code() => c;
        public string message() => m;
        public DateTime time() => t;
    }

    public class TipResultLog
    {
        private readonly long run; private readonly string k, tx, ti, ty, ext;
        internal TipResultLog(long run, string key, string text, string title, string type, string extended) { this.run = run; k = key; tx = text; ti = title; ty = type; ext = extended; }
        internal static TipResultLog Read(Mono.Data.Sqlite.SqliteDataReader x) =>
            new TipResultLog(x.IsDBNull(0) ? 0 : x.GetInt64(0), x.GetString(1), x.GetString(2), x.GetString(3), x.GetString(4), x.GetString(5));
        public long testRunId() => run;
        public string key() => k;
        public string text() => tx;
        public string title() => ti;
        public string type() => ty;
        public string extendedText() => ext;
    }

    public class AlertResultLog
    {
        private readonly long id; private readonly string ty, g, ti, m; private readonly DateTime t;
        internal AlertResultLog(long id, string type, string guid, string title, string message, DateTime time) { this.id = id; ty = type; g = guid; ti = title; m = message; t = time; }
        public long alertId() => id;
        public string type() => ty;
        public string guid() => g;
        public string title() => ti;
        public string message() => m;
        public DateTime timeTriggered() => t;
    }

    public class AlertKeyValueResultLog
    {
        private readonly string k, v;
        internal AlertKeyValueResultLog(string key, string value) { k = key; v = value; }
        public string key() => k;
        public string value() => v;
    }

    public class SystemChangeLog
    {
        private readonly string k, n, d, s, g, og; private readonly DateTime t;
        internal SystemChangeLog(string kind, string name, string description, string status, string deviceGuid, string oldDeviceGuid, DateTime time)
        { k = kind; n = name; d = description; s = status; g = deviceGuid; og = oldDeviceGuid; t = time; }
        public string kind() => k;
        public string name() => n;
        public string description() => d;
        public string status() => s;
        public string deviceGuid() => g;
        public string oldDeviceGuid() => og;
        public DateTime time() => t;
    }

    public class SystemChangeLog_Vector : ResultVector<SystemChangeLog> { public SystemChangeLog_Vector() { } internal SystemChangeLog_Vector(System.Collections.Generic.IEnumerable<SystemChangeLog> x) : base(x) { } }
    public class ScriptResultLog_Vector : ResultVector<ScriptResultLog> { public ScriptResultLog_Vector() { } internal ScriptResultLog_Vector(System.Collections.Generic.IEnumerable<ScriptResultLog> x) : base(x) { } }
    public class TestRunResultLog_Vector : ResultVector<TestRunResultLog> { public TestRunResultLog_Vector() { } internal TestRunResultLog_Vector(System.Collections.Generic.IEnumerable<TestRunResultLog> x) : base(x) { } }
    public class TestRunEventResultLog_Vector : ResultVector<TestRunEventResultLog> { public TestRunEventResultLog_Vector() { } internal TestRunEventResultLog_Vector(System.Collections.Generic.IEnumerable<TestRunEventResultLog> x) : base(x) { } }
    public class TipResultLog_Vector : ResultVector<TipResultLog> { public TipResultLog_Vector() { } internal TipResultLog_Vector(System.Collections.Generic.IEnumerable<TipResultLog> x) : base(x) { } }
    public class AlertResultLog_Vector : ResultVector<AlertResultLog> { public AlertResultLog_Vector() { } internal AlertResultLog_Vector(System.Collections.Generic.IEnumerable<AlertResultLog> x) : base(x) { } }
    public class AlertKeyValueResultLog_Vector : ResultVector<AlertKeyValueResultLog> { public AlertKeyValueResultLog_Vector() { } internal AlertKeyValueResultLog_Vector(System.Collections.Generic.IEnumerable<AlertKeyValueResultLog> x) : base(x) { } }
}
