/*
 * Runs the Telemetry engine against a local HTTP server whose base URL is put into an environment
 * variable, with a fresh SQLite file under a per-test temp folder. An engine is assembled from the
 * database provider, a global-data provider and an out-of-band provider built on it, plus an
 * upload provider. That provider is either a built-in HTTP one or a managed subclass that counts
 * its callbacks. Tests push records and then check what reached the server or the counter. They
 * also cover how refused or opted-out uploads stay stored, how the throttle configuration drops
 * repeated record types, and how the daily out-of-band GET is gated.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Common;
using Telemetry;
using Xunit;

// The stand-in library finds the stand-in server through one process-wide setting, so these tests
// run one after the other.
[CollectionDefinition("endpoint", DisableParallelization = true)]
public class EndpointCollection { }

/// <summary>Records reach the engine and leave it at once (the override hooks of IConfiguration).</summary>
class ImmediateConfig : IConfiguration
{
    /// <summary>
    /// A zero cached-threshold sends each pushed record at once, which lets tests assert right
    /// after pushRecord.
    /// </summary>
    public override optionalChronoMilliseconds uploadCachedThresholdTime() => optionalChronoMilliseconds.makeOptional(TimeSpan.Zero);
    public override uint uploadFailureRetryCount() => 1;
}

/// <summary>A managed upload provider: the engine calls back into its override.</summary>
class CountingUploader : IUploadProvider
{
    /// <summary>
    /// Counts every uploadData callback; it reports success only for non-empty data, so an empty
    /// payload would count as a failed upload.
    /// </summary>
    public int Calls;
    public override bool uploadData(VectorUint8 data) { Calls++; return data.Count > 0; }
}

class ProductParameters : IOutOfBandProductParameterProvider
{
    /// <summary>
    /// Builds a fresh map on each call; its dl=false pair later shows up in the out-of-band query
    /// string.
    /// </summary>
    public override MapStringString parameters()
    {
        var m = new MapStringString();
        m.Add("dl", "false");
        return m;
    }
}

[Collection("endpoint")]
public class TelemetryTests : IDisposable
{
    /// <summary>
    /// A new GUID per test instance keeps each test's database apart; Dispose deletes the folder.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "telemetry-" + Guid.NewGuid());
    readonly TelemetryServer.Server server;

    public TelemetryTests()
    {
        // Binding port 0 makes the OS pick a free loopback port; the listener is stopped again so
        // the server can bind that port.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        server = new TelemetryServer.Server(port);
        Environment.SetEnvironmentVariable("TELEMETRY_NATIVE_ENDPOINT", server.BaseUrl);
    }

    public void Dispose()
    {
        // The server is stopped first, then the variable is cleared and the folder with the
        // database is deleted.
        server.Dispose();
        Environment.SetEnvironmentVariable("TELEMETRY_NATIVE_ENDPOINT", null);
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
    }

    /// <summary>
    /// Every call opens the same datastore/telemetry.db path with system id sys-1, so two calls in
    /// one test share the stored records.
    /// </summary>
    SQLiteDatabaseAndRecordBufferProvider Db() => SQLiteDatabaseAndRecordBufferProvider.create(Path.Combine(dir, "datastore", "telemetry.db"), optionalString.makeOptional("sys-1"));

    /// <summary>
    /// Both the global-data and the out-of-band provider are built over db, and db is passed for
    /// two further parameters; config falls back to ImmediateConfig, and the overload without a
    /// throttle provider is used when none is given.
    /// </summary>
    ITelemetry Engine(SQLiteDatabaseAndRecordBufferProvider db, IUploadProvider upload, IConfiguration config = null, IThrottleConfigurationProvider throttle = null)
    {
        var global = DefaultGlobalDataProvider.create(db);
        var oob = OutOfBandProvider.create(db, global);
        return throttle == null
            ? TelemetryDotNetShared.createTelemetry(config ?? new ImmediateConfig(), oob, global, upload, db, db)
            : TelemetryDotNetShared.createTelemetry(config ?? new ImmediateConfig(), oob, global, upload, db, db, throttle);
    }

    /// <summary>
    /// A Click with page home, tracking id addon-7 and addon version 3; RecordsKeepTheirFields
    /// reads the 3 back.
    /// </summary>
    static Click Click(string id) =>
        new Click(id, "home", optionalString.makeOptional("addon-7"), optionalUint32.makeOptional(3), "press", optionalString.none(), optionalMapStringString.none());

    [Fact]
    public void PushedRecordIsUploadedWithTheGlobalData()
    {
        var db = Db();
        var telemetry = Engine(db, new FirehoseUploadProvider());

        telemetry.pushRecord(Click("btn-scan"));

        // The request may arrive after pushRecord returns, so the test waits up to 10 s for it
        // before asserting.
        var got = server.WaitFor(r => r.Count > 0, TimeSpan.FromSeconds(10));
        Assert.Single(got);
        Assert.Equal("POST", got[0].Method);
        Assert.Equal("/firehose", got[0].Path);
        Assert.Contains("\"objectId\":\"btn-scan\"", got[0].Text);
        Assert.Contains("\"trackingId\":\"addon-7\"", got[0].Text);
        // systemGuid comes from the sys-1 passed to Db(), which shows that the global data is
        // attached to each record.
        Assert.Contains("\"systemGuid\":\"sys-1\"", got[0].Text);
        // With nothing left in the store, uploadStoredRecords still reports true.
        Assert.True(telemetry.uploadStoredRecords());
    }

    [Fact]
    public void RefusedUploadIsStoredAndSentByUploadStoredRecords()
    {
        var db = Db();
        var telemetry = Engine(db, new S3UploadProvider("key-id", "secret", "region", "bucket", "records/"));
        // With uploads refused, the error record stays in the database, uploadStoredRecords
        // returns false and the server logs no request.
        server.RefuseUploads = true;

        telemetry.createAndPushRecordError("scanner", optionalString.none(), optionalInt64.makeOptional(42), optionalString.makeOptional("disk"), optionalString.none(), optionalString.none());
        Assert.False(telemetry.uploadStoredRecords());
        Assert.Empty(server.Requests);

        // The stored record survives a new provider on the same file.
        server.RefuseUploads = false;
        // A second provider and engine over the same file upload the stored record; a later call
        // finds nothing, sends no new request and still returns true.
        var again = Engine(Db(), new S3UploadProvider("key-id", "secret", "region", "bucket", "records/"));
        Assert.True(again.uploadStoredRecords());
        var got = server.Requests;
        Assert.Single(got);
        // The request path is made from the bucket and prefix given to the S3UploadProvider
        // constructor.
        Assert.Equal("/s3/bucket/records/", got[0].Path);
        Assert.Contains("\"type\":\"ErrorRecord\"", got[0].Text);
        Assert.Contains("\"code\":42", got[0].Text);
        Assert.True(again.uploadStoredRecords());
        Assert.Single(server.Requests);
    }

    [Fact]
    public void OptedOutMachineSendsNothing()
    {
        // The third argument false creates the store with upload disabled; the store still reports
        // a system id even though none was passed.
        var db = SQLiteDatabaseAndRecordBufferProvider.create(Path.Combine(dir, "t.db"), optionalString.none(), false);
        var telemetry = Engine(db, new FirehoseUploadProvider());
        Assert.False(db.dataUploadEnabled().get());
        Assert.True(db.systemId().isPresent());

        telemetry.pushRecord(Click("a"));
        Assert.False(telemetry.uploadStoredRecords());

        // The enabled flag is written to the file: a new provider on the same path reads it back
        // as true. The record pushed while disabled is not sent afterwards, since the server sees
        // no request.
        Assert.True(db.setDataUploadEnabled(true));
        Assert.True(SQLiteDatabaseAndRecordBufferProvider.create(Path.Combine(dir, "t.db"), optionalString.none(), false).dataUploadEnabled().get());
        Assert.True(telemetry.uploadStoredRecords());
        Assert.Empty(server.Requests);
    }

    [Fact]
    public void ManagedUploadProviderReceivesTheRecords()
    {
        var uploader = new CountingUploader();
        var telemetry = Engine(Db(), uploader);

        telemetry.pushRecord(new View("page", optionalString.none(), optionalUint32.none(), optionalString.makeOptional("root")));
        telemetry.pushRecord(new ClientEvent("ui", "start", optionalString.none(), optionalString.none()));

        // Both records reach the managed override with no wait, so Calls is already 2 when
        // pushRecord has returned.
        Assert.Equal(2, uploader.Calls);
        Assert.True(telemetry.uploadStoredRecords());
    }

    [Fact]
    public void ThrottleWindowDropsRepeatedRecordTypes()
    {
        // The server hands out the throttle XML with ETag "v1"; Click gets a 3600-second window.
        server.Serve("throttle.xml", "<ThrottleConfiguration><Record type=\"Click\" timeWindow=\"3600\"/></ThrottleConfiguration>", "\"v1\"");
        var db = Db();
        var throttle = new XMLThrottleConfigurationProvider(db, server.BaseUrl + "throttle.xml");
        var window = throttle.timeWindow().get();
        Assert.True(window.isPresent());
        Assert.Equal(TimeSpan.FromHours(1), window.get()["Click"]);
        // Fetching the configuration stores both the parsed window and the ETag in db.
        Assert.Equal("\"v1\"", db.readThrottleConfiguration().get().optETag.get());

        var uploader = new CountingUploader();
        var telemetry = Engine(db, uploader, throttle: throttle);
        telemetry.pushRecord(Click("a"));
        telemetry.pushRecord(Click("b"));
        telemetry.pushRecord(new View("page", optionalString.none(), optionalUint32.none(), optionalString.none()));
        // Two Clicks inside one hour let only the first through; View has no window, so 2 uploads
        // in total.
        Assert.Equal(2, uploader.Calls);

        // A later fetch sends the ETag, gets 304 and answers from the stored copy.
        var cached = new XMLThrottleConfigurationProvider(db, server.BaseUrl + "throttle.xml").timeWindow().get();
        Assert.Equal(TimeSpan.FromHours(1), cached.get()["Click"]);
        // Malformed XML gives an empty optional rather than an exception.
        Assert.False(new XMLThrottleConfigurationParser().parseConfiguration("<not xml").isPresent());
    }

    [Fact]
    public void OutOfBandGetCarriesMachineAndProductParametersOncePerDay()
    {
        var db = Db();
        var global = DefaultGlobalDataProvider.create(db);
        Assert.Equal("sys-1", global.globalData().systemGuid().get());
        // The provider is built with the product parameters and the server's oob URL, so its query
        // carries dl=false next to the machine values.
        var oob = OutOfBandProvider.create(new ProductParameters(), db, global, server.BaseUrl + "oob");

        Assert.True(oob.checkGetRequestAllowed());
        Assert.True(oob.issueGetRequest());
        // After one successful GET the once-per-day gate closes: both the check and a second
        // request return false.
        Assert.False(oob.checkGetRequestAllowed());
        Assert.False(oob.issueGetRequest());
        // The extra true argument lets this new provider send a GET while the gate is closed,
        // which is the second of the 2 requests counted below.
        Assert.True(OutOfBandProvider.create(new ProductParameters(), db, global, server.BaseUrl + "oob", true).issueGetRequest());

        var got = server.Requests;
        Assert.Equal(2, got.Count);
        Assert.Equal("/oob", got[0].Path);
        Assert.Contains("guid=sys-1", got[0].Query);
        Assert.Contains("dl=false", got[0].Query);
        Assert.Contains("upload=true", got[0].Query);
    }

    [Fact]
    public void RecordsKeepTheirFields()
    {
        // String_Vector and ExceptionRecord are disposable, so the using blocks release them when
        // the checks are done.
        using (var stack = new String_Vector(new[] { "at A", "at B" }))
        using (var e = new ExceptionRecord("boom", optionalString.makeOptional("src"), stack, optionalString.none(), optionalString.none()))
        {
            Assert.Equal("boom", e.message());
            Assert.Equal(new[] { "at A", "at B" }, e.stackTrace().ToArray());
            Assert.False(e.data().isPresent());
        }
        var click = Click("x");
        Assert.Equal(3u, click.addonVersion().get());
        // utcTimestamp is a span since the Unix epoch, taken when the Click is built; it must lie
        // within a minute of now.
        Assert.True(Math.Abs((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) - click.utcTimestamp()).TotalMinutes) < 1);
        var proxy = new Proxy();
        Assert.False(proxy.Host.isPresent());
        // Proxy.Host is a settable optional property that starts empty.
        proxy.Host = optionalString.makeOptional("proxy.local");
        Assert.Equal("proxy.local", proxy.Host.get());
    }
}
