// Stand-in for the native telemetry engine behind part 028's bindings: the record buffer and local
// store (a SQLite file where the code names one), the upload and out-of-band providers, throttling
// and the engine that joins them. Uploads and GET requests go to the local stand-in server that the
// TELEMETRY_NATIVE_ENDPOINT setting (environment variable) points at; no keys are used or sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Mono.Data.Sqlite;

namespace TelemetryNative
{
    /// <summary>enableLogging: one log file in the folder the caller names.</summary>
    public static class Log
    {
        static string file;
        static readonly object gate = new object();

        public static void Enable(string dir)
        {
            Directory.CreateDirectory(dir);
            file = Path.Combine(dir, "telemetry.log");
        }

        public static void Write(string line)
        {
            lock (gate) if (file != null) File.AppendAllText(file, DateTime.UtcNow.ToString("o") + " " + line + Environment.NewLine);
        }
    }

    /// <summary>HTTP to the stand-in server named by TELEMETRY_NATIVE_ENDPOINT.</summary>
    public static class Http
    {
        public const string EndpointSetting = "TELEMETRY_NATIVE_ENDPOINT";

        public static string Url(string path)
        {
            var b = Environment.GetEnvironmentVariable(EndpointSetting);
            return string.IsNullOrEmpty(b) ? null : b.TrimEnd('/') + "/" + path;
        }

        /// <summary>Returns the status code and body; a failed connection gives 0.</summary>
        public static Tuple<int, string, string> Send(string method, string url, byte[] body, Opt timeoutMs, Rec proxy, string etag = null)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = method;
                if (timeoutMs.Present) req.Timeout = (int)Math.Min((ulong)timeoutMs.Value, int.MaxValue);
                if (etag != null) req.Headers[HttpRequestHeader.IfNoneMatch] = etag;
                if (proxy != null && ((Opt)proxy["Host"]).Present)
                {
                    var wp = new WebProxy((string)((Opt)proxy["Host"]).Value, (int)(uint)((Opt)proxy["Port"]).Or(80u));
                    if (((Opt)proxy["UserName"]).Present)
                        wp.Credentials = new NetworkCredential((string)((Opt)proxy["UserName"]).Value, (string)((Opt)proxy["Password"]).Or(""));
                    req.Proxy = wp;
                }
                if (body != null)
                {
                    req.ContentType = "application/json";
                    using (var s = req.GetRequestStream()) s.Write(body, 0, body.Length);
                }
                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var r = new StreamReader(resp.GetResponseStream()))
                    return Tuple.Create((int)resp.StatusCode, r.ReadToEnd(), resp.Headers[HttpResponseHeader.ETag]);
            }
            catch (WebException e) when (e.Response is HttpWebResponse r)
            {
                return Tuple.Create((int)r.StatusCode, "", (string)null);
            }
            catch (Exception e) when (e is WebException || e is UriFormatException || e is NotSupportedException || e is ArgumentNullException)
            {
                Log.Write(method + " " + url + " failed: " + e.Message);
                return Tuple.Create(0, "", (string)null);
            }
        }
    }

    /// <summary>IConfiguration: the engine's settings, answered by managed overrides where connected.</summary>
    public class Configuration
    {
        public readonly Delegate[] Director = new Delegate[6];

        public uint BaseUploadFailureRetryCount() => 3;
        public Opt BaseUploadTimeout() => Opt.None;
        public bool BaseStoreThrottledRecords() => true;
        public Opt BaseUploadCachedThresholdTime() => Opt.None;
        public Opt BaseStoreCachedThresholdTime() => Opt.None;
        public Opt BaseUploadDatabaseThresholdTime() => Opt.None;

        public uint UploadFailureRetryCount => Director[0] != null ? (uint)H.Call(Director[0]) : BaseUploadFailureRetryCount();
        public Opt UploadTimeout => Director[1] != null ? (Opt)H.Call(Director[1]) ?? Opt.None : BaseUploadTimeout();
        public bool StoreThrottledRecords => Director[2] != null ? (bool)H.Call(Director[2]) : BaseStoreThrottledRecords();
        public Opt UploadCachedThresholdTime => Director[3] != null ? (Opt)H.Call(Director[3]) ?? Opt.None : BaseUploadCachedThresholdTime();
        public Opt StoreCachedThresholdTime => Director[4] != null ? (Opt)H.Call(Director[4]) ?? Opt.None : BaseStoreCachedThresholdTime();
        public Opt UploadDatabaseThresholdTime => Director[5] != null ? (Opt)H.Call(Director[5]) ?? Opt.None : BaseUploadDatabaseThresholdTime();
    }

    /// <summary>The record buffer, the local store and the settings, kept in memory.</summary>
    public class Store
    {
        readonly List<byte[]> buffer = new List<byte[]>();
        readonly SortedDictionary<long, byte[]> stored = new SortedDictionary<long, byte[]>();
        readonly List<byte[]> throttled = new List<byte[]>();
        readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        long nextId = 1;

        public virtual string Setting(string key) => settings.TryGetValue(key, out var v) ? v : null;
        public virtual void SetSetting(string key, string value) => settings[key] = value;
        public virtual void Append(string table, byte[] data)
        {
            if (table == "record_buffer") buffer.Add(data);
            else if (table == "stored_data") stored.Add(nextId++, data);
            else throttled.Add(data);
        }
        public virtual List<byte[]> TakeBuffered() { var l = buffer.ToList(); buffer.Clear(); return l; }
        public virtual List<KeyValuePair<long, byte[]>> ReadStored() => stored.ToList();
        public virtual void DeleteStored(IEnumerable<long> ids) { foreach (var id in ids) stored.Remove(id); }

        // IDatabaseProvider
        public bool StoreData(byte[] data) { Append("stored_data", data); return true; }
        public Opt DataUploadEnabled() => Setting("data_upload_enabled") is string v ? Opt.Of(v == "1") : Opt.None;
        public bool SetDataUploadEnabled(bool on) { SetSetting("data_upload_enabled", on ? "1" : "0"); return true; }
        public Opt SystemId() => Setting("system_id") is string v ? Opt.Of(v) : Opt.None;
        public Opt StoreThrottledRecordsEnabled() => Setting("store_throttled_records_enabled") is string v ? Opt.Of(v == "1") : Opt.None;
        public Opt LastRecordBufferReadTime() => Setting("last_record_buffer_read_time") is string v ? Opt.Of(ulong.Parse(v)) : Opt.None;
        public bool StoreThrottledData(byte[] data) { Append("throttled_data", data); return true; }

        // IRecordBufferProvider
        public bool WriteRecordData(byte[] data) { Append("record_buffer", data); return true; }
        public bool WriteBatchRecordData(IEnumerable<byte[]> data) { foreach (var d in data) Append("record_buffer", d); return true; }

        public bool StoreThrottleConfiguration(string etag, string xml)
        {
            SetSetting("throttle_etag", etag);
            SetSetting("throttle_xml", xml);
            return true;
        }

        public Opt ReadThrottleConfiguration()
        {
            var xml = Setting("throttle_xml");
            if (xml == null) return Opt.None;
            var etag = Setting("throttle_etag");
            return Opt.Of(new Rec("DatabaseThrottleConfiguration", "optETag", etag == null ? Opt.None : Opt.Of(etag), "optXMLContent", Opt.Of(xml)));
        }
    }

    /// <summary>SQLiteDatabaseAndRecordBufferProvider: the same store in a SQLite file.</summary>
    public sealed class SqliteStore : Store
    {
        static readonly string[] Tables = { "record_buffer", "stored_data", "throttled_data" };
        readonly string connectionString;

        public SqliteStore(string path, Opt systemId, bool defaultOptIn)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            connectionString = "Data Source=" + path;
            foreach (var t in Tables) Exec("CREATE TABLE IF NOT EXISTS " + t + " (id INTEGER PRIMARY KEY AUTOINCREMENT, data BLOB NOT NULL)");
            Exec("CREATE TABLE IF NOT EXISTS settings (key TEXT PRIMARY KEY, value TEXT)");
            if (systemId.Present) SetSetting("system_id", (string)systemId.Value);
            else if (Setting("system_id") == null) SetSetting("system_id", Guid.NewGuid().ToString());
            if (Setting("data_upload_enabled") == null) SetDataUploadEnabled(defaultOptIn);
        }

        T With<T>(string sql, Func<SqliteCommand, T> run, params object[] args)
        {
            lock (this)
                using (var c = new SqliteConnection(connectionString))
                {
                    c.Open();
                    using (var cmd = new SqliteCommand(sql, c))
                    {
                        for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
                        return run(cmd);
                    }
                }
        }

        void Exec(string sql, params object[] args) => With(sql, c => c.ExecuteNonQuery(), args);

        public override string Setting(string key) => With("SELECT value FROM settings WHERE key = @p0", c => c.ExecuteScalar() as string, key);
        public override void SetSetting(string key, string value) => Exec("INSERT OR REPLACE INTO settings (key, value) VALUES (@p0, @p1)", key, value);
        public override void Append(string table, byte[] data) => Exec("INSERT INTO " + Check(table) + " (data) VALUES (@p0)", data);

        public override List<byte[]> TakeBuffered()
        {
            var rows = Read("record_buffer");
            if (rows.Count > 0) Exec("DELETE FROM record_buffer WHERE id <= @p0", rows[rows.Count - 1].Key);
            return rows.Select(r => r.Value).ToList();
        }

        public override List<KeyValuePair<long, byte[]>> ReadStored() => Read("stored_data");

        public override void DeleteStored(IEnumerable<long> ids)
        {
            foreach (var id in ids) Exec("DELETE FROM stored_data WHERE id = @p0", id);
        }

        List<KeyValuePair<long, byte[]>> Read(string table) => With("SELECT id, data FROM " + Check(table) + " ORDER BY id", c =>
        {
            var l = new List<KeyValuePair<long, byte[]>>();
            using (var r = c.ExecuteReader())
                while (r.Read()) l.Add(new KeyValuePair<long, byte[]>(r.GetInt64(0), (byte[])r[1]));
            return l;
        });

        static string Check(string table) => Tables.Contains(table) ? table : throw new ArgumentException(table);
    }

    /// <summary>IGlobalDataProvider: the machine data every record carries.</summary>
    public class GlobalData
    {
        readonly Store db;
        public GlobalData(Store db) { this.db = db; }

        public virtual Rec Get()
        {
            var os = Environment.OSVersion.Version;
            var windows = new Rec("Windows", "releaseVersion", Opt.Of(os.ToString()), "buildNumber", Opt.Of(os.Build.ToString()));
            return new Rec("Global", "utcTimestamp", Rec.NowMs(), "build", Opt.None, "operatingSystem", Opt.Of(windows), "customer", Opt.None,
                "product", Opt.None, "systemGuid", db?.SystemId() ?? Opt.None, "systemSerial", Opt.None, "systemModel", Opt.None,
                "systemVersion", Opt.None, "systemFirmwareVersion", Opt.None, "boardSerial", Opt.None, "otherAttributes", new StrMap<string>());
        }
    }

    /// <summary>IOutOfBandProductParameterProvider: the product's own query parameters.</summary>
    public class ParameterProvider
    {
        public readonly Delegate[] Director = new Delegate[1];
        public StrMap<string> BaseParameters() => new StrMap<string>();
        public StrMap<string> Parameters => Director[0] != null ? (StrMap<string>)H.Call(Director[0]) ?? BaseParameters() : BaseParameters();
    }

    /// <summary>OutOfBandProvider: at most one GET a day (unless always allowed) with the machine's parameters.</summary>
    public class OutOfBand
    {
        static readonly TimeSpan Interval = TimeSpan.FromDays(1);
        readonly ParameterProvider parameters;
        readonly Store db;
        readonly GlobalData global;
        readonly string url;
        readonly bool alwaysAllow;

        public OutOfBand(ParameterProvider parameters, Store db, GlobalData global, string url, bool alwaysAllow)
        {
            this.parameters = parameters;
            this.db = db ?? new Store();
            this.global = global;
            this.url = url ?? Http.Url("oob");
            this.alwaysAllow = alwaysAllow;
        }

        public virtual bool CheckGetRequestAllowed()
        {
            if (alwaysAllow) return true;
            var last = db.Setting("oob_last_request");
            return last == null || DateTime.UtcNow - new DateTime(long.Parse(last), DateTimeKind.Utc) >= Interval;
        }

        public virtual bool IssueGetRequest()
        {
            if (url == null || !CheckGetRequestAllowed()) return false;
            var q = new StrMap<string>();
            var g = global?.Get();
            if (g != null)
            {
                Put(q, "model", (Opt)g["systemModel"]);
                Put(q, "guid", (Opt)g["systemGuid"]);
                Put(q, "serial", (Opt)g["systemSerial"]);
                if (((Opt)g["operatingSystem"]).Value is Rec os) Put(q, "os", (Opt)os["releaseVersion"]);
                if (((Opt)g["build"]).Value is Rec b) q["build"] = string.Join(".", b["major"], b["minor"], b["buildId"], b["revision"]);
            }
            var up = db.DataUploadEnabled();
            if (up.Present) q["upload"] = (bool)up.Value ? "true" : "false";
            if (parameters != null) foreach (var kv in parameters.Parameters) q[kv.Key] = kv.Value;
            var full = url + (url.Contains("?") ? "&" : "?") + string.Join("&", q.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
            var code = Http.Send("GET", full, null, Opt.None, null).Item1;
            if (code < 200 || code >= 300) return false;
            db.SetSetting("oob_last_request", DateTime.UtcNow.Ticks.ToString());
            return true;
        }

        static void Put(StrMap<string> q, string key, Opt v) { if (v.Present) q[key] = (string)v.Value; }
    }

    /// <summary>
    /// IUploadProvider. The Do* members are the native implementations the bindings call; the
    /// engine goes through the dispatching members, which prefer a connected managed override.
    /// </summary>
    public class UploadProvider
    {
        public readonly Delegate[] Director = new Delegate[6];
        protected Rec proxy;

        public void SetProxy(Rec p) { if (Director[0] != null) H.Call(Director[0], p); else DoSetProxy(p); }
        public bool UploadData(List<byte> d, Opt t) => Director[1] != null ? (bool)H.Call(Director[1], d, t) : DoUploadData(d, t);
        public bool UploadData(List<byte> d) => Director[2] != null ? (bool)H.Call(Director[2], d) : DoUploadData(d);
        public SortedDictionary<uint, List<byte>> BuildUploadDataBatch(SortedDictionary<uint, List<byte>> m) =>
            Director[3] != null ? (SortedDictionary<uint, List<byte>>)H.Call(Director[3], m) : DoBuildUploadDataBatch(m);
        public List<uint> UploadDataBatch(SortedDictionary<uint, List<byte>> m, Opt t) =>
            Director[4] != null ? (List<uint>)H.Call(Director[4], m, t) : DoUploadDataBatch(m, t);
        public List<uint> UploadDataBatch(SortedDictionary<uint, List<byte>> m) =>
            Director[5] != null ? (List<uint>)H.Call(Director[5], m) : DoUploadDataBatch(m);

        public virtual void DoSetProxy(Rec p) => proxy = p?.Clone();
        public virtual bool DoUploadData(List<byte> d, Opt t) => UploadData(d);
        public virtual bool DoUploadData(List<byte> d) => false;
        public virtual SortedDictionary<uint, List<byte>> DoBuildUploadDataBatch(SortedDictionary<uint, List<byte>> m) => (SortedDictionary<uint, List<byte>>)H.Copy(m);
        public virtual List<uint> DoUploadDataBatch(SortedDictionary<uint, List<byte>> m, Opt t) => m.Where(kv => UploadData(kv.Value, t)).Select(kv => kv.Key).ToList();
        public virtual List<uint> DoUploadDataBatch(SortedDictionary<uint, List<byte>> m) => UploadDataBatch(m, Opt.None);
    }

    /// <summary>The stream and object-store providers: a POST per record to the stand-in server.</summary>
    public sealed class HttpUploadProvider : UploadProvider
    {
        readonly string path;
        public HttpUploadProvider(string path) { this.path = path; }

        public override bool DoUploadData(List<byte> d, Opt t)
        {
            var url = Http.Url(path);
            if (url == null) return false;
            int code = Http.Send("POST", url, d.ToArray(), t, proxy).Item1;
            Log.Write("upload of " + d.Count + " bytes to " + url + ": " + code);
            return code >= 200 && code < 300;
        }

        public override bool DoUploadData(List<byte> d) => DoUploadData(d, Opt.None);
    }

    /// <summary>IThrottleConfigurationProvider: per record type, the time window in seconds.</summary>
    public class ThrottleProvider
    {
        readonly Task<Opt> fixedWindow;
        public ThrottleProvider(Opt window) { fixedWindow = Task.FromResult(window); }
        protected ThrottleProvider() { }
        public virtual Task<Opt> TimeWindow() => fixedWindow;

        /// <summary>
        /// The XML names each throttled record type with its window:
        /// &lt;ThrottleConfiguration&gt;&lt;Record type="Click" timeWindow="3600"/&gt;&lt;/ThrottleConfiguration&gt;.
        /// </summary>
        public static Opt Parse(string xml)
        {
            try
            {
                var map = new StrMap<ulong>();
                foreach (var e in XDocument.Parse(xml).Descendants())
                    if (e.Attribute("type") != null && e.Attribute("timeWindow") != null)
                        map[(string)e.Attribute("type")] = ulong.Parse((string)e.Attribute("timeWindow"));
                return Opt.Of(map);
            }
            catch (Exception e) when (e is System.Xml.XmlException || e is FormatException || e is OverflowException)
            {
                return Opt.None;
            }
        }
    }

    /// <summary>XMLThrottleConfigurationProvider: fetched once from a URL, cached in the store by ETag.</summary>
    public sealed class XmlThrottleProvider : ThrottleProvider
    {
        readonly Store db;
        readonly string url;
        Task<Opt> window;

        public XmlThrottleProvider(Store db, string url) { this.db = db ?? new Store(); this.url = url; }

        public override Task<Opt> TimeWindow()
        {
            lock (this) return window ?? (window = Task.Run(() => Fetch()));
        }

        Opt Fetch()
        {
            var cached = db.ReadThrottleConfiguration();
            var rec = cached.Value as Rec;
            var etag = rec == null ? null : ((Opt)rec["optETag"]).Or(null) as string;
            var r = Http.Send("GET", url, null, Opt.Of(30000ul), null, etag);
            if (r.Item1 >= 200 && r.Item1 < 300)
            {
                db.StoreThrottleConfiguration(r.Item3, r.Item2);
                return Parse(r.Item2);
            }
            return rec == null ? Opt.None : Parse((string)((Opt)rec["optXMLContent"]).Value);
        }
    }

    /// <summary>ITelemetry: records are buffered, stored and uploaded as the configuration says.</summary>
    public sealed class Engine
    {
        static readonly List<WeakReference<Engine>> All = new List<WeakReference<Engine>>();

        readonly Configuration config;
        readonly GlobalData global;
        readonly UploadProvider upload;
        readonly Store db, buffer;
        readonly ThrottleProvider throttle;
        readonly Dictionary<string, DateTime> lastAccepted = new Dictionary<string, DateTime>();
        DateTime lastStoredUpload = DateTime.MinValue;
        bool stopped;

        public Engine(Configuration config, GlobalData global, UploadProvider upload, Store db, Store buffer, ThrottleProvider throttle)
        {
            this.config = config ?? new Configuration();
            this.global = global;
            this.upload = upload ?? new UploadProvider();
            this.db = db ?? buffer ?? new Store();
            this.buffer = buffer ?? this.db;
            this.throttle = throttle;
            lock (All) All.Add(new WeakReference<Engine>(this));
        }

        bool UploadEnabled => db.DataUploadEnabled().Or(true) is bool b && b;

        public void Push(Rec record)
        {
            lock (this)
            {
                // An opted-out machine collects nothing.
                if (stopped || record == null || !UploadEnabled) return;
                var data = Encoding.UTF8.GetBytes(Json.Write(WithGlobal(record)));
                if (Throttled(record.Kind))
                {
                    if (config.StoreThrottledRecords && db.StoreThrottledRecordsEnabled().Or(true) is bool keep && keep) db.StoreThrottledData(data);
                    Log.Write("throttled " + record.Kind);
                    return;
                }
                buffer.WriteRecordData(data);
                var t = config.UploadCachedThresholdTime;
                var last = db.LastRecordBufferReadTime();
                if (t.Present && (!last.Present || Rec.NowMs() - (ulong)last.Value >= (ulong)t.Value)) FlushBuffer();
                var s = config.UploadDatabaseThresholdTime;
                if (s.Present && (DateTime.UtcNow - lastStoredUpload).TotalMilliseconds >= (ulong)s.Value) UploadStored();
            }
        }

        Rec WithGlobal(Rec record)
        {
            var r = record.Clone();
            if (global != null) r["global"] = global.Get();
            return r;
        }

        bool Throttled(string kind)
        {
            var w = throttle?.TimeWindow().Result ?? Opt.None;
            if (!(w.Value is StrMap<ulong> map) || !map.TryGetValue(kind, out ulong seconds)) return false;
            var now = DateTime.UtcNow;
            if (lastAccepted.TryGetValue(kind, out var at) && (now - at).TotalSeconds < seconds) return true;
            lastAccepted[kind] = now;
            return false;
        }

        /// <summary>Uploads what the buffer holds; what the upload refuses goes to the store.</summary>
        void FlushBuffer()
        {
            var records = buffer.TakeBuffered();
            db.SetSetting("last_record_buffer_read_time", Rec.NowMs().ToString());
            if (records.Count == 0) return;
            var ids = Enumerable.Range(0, records.Count).Select(i => (long)i).ToList();
            var accepted = Upload(ids, records);
            for (int i = 0; i < records.Count; i++) if (!accepted.Contains(i)) db.StoreData(records[i]);
        }

        /// <summary>Uploads the stored records and removes the ones accepted; true when none is left.</summary>
        bool UploadStored()
        {
            lastStoredUpload = DateTime.UtcNow;
            var rows = db.ReadStored();
            if (rows.Count == 0) return true;
            var accepted = Upload(rows.Select(r => r.Key).ToList(), rows.Select(r => r.Value).ToList());
            db.DeleteStored(accepted);
            return accepted.Count == rows.Count;
        }

        HashSet<long> Upload(List<long> ids, List<byte[]> data)
        {
            var pending = new SortedDictionary<uint, List<byte>>();
            var byKey = new Dictionary<uint, long>();
            for (int i = 0; i < ids.Count; i++) { pending[(uint)i] = new List<byte>(data[i]); byKey[(uint)i] = ids[i]; }
            var accepted = new HashSet<long>();
            uint attempts = Math.Max(1, config.UploadFailureRetryCount);
            for (uint a = 0; a < attempts && pending.Count > 0; a++)
            {
                var ok = upload.UploadDataBatch(upload.BuildUploadDataBatch(pending) ?? pending, config.UploadTimeout) ?? new List<uint>();
                foreach (var k in ok) if (pending.Remove(k)) accepted.Add(byKey[k]);
            }
            Log.Write("uploaded " + accepted.Count + " of " + ids.Count + " records");
            return accepted;
        }

        public bool UploadStoredRecords()
        {
            lock (this)
            {
                if (!UploadEnabled) return false;
                FlushBuffer();
                return UploadStored();
            }
        }

        public void Shutdown()
        {
            lock (this)
            {
                if (stopped) return;
                if (UploadEnabled) { FlushBuffer(); UploadStored(); }
                stopped = true;
            }
        }

        public static void ShutdownAll()
        {
            lock (All)
            {
                foreach (var w in All) if (w.TryGetTarget(out var e)) e.Shutdown();
                All.Clear();
            }
        }
    }
}
