/*
 * Tests the service on top of the shared fixture. One test starts the built program as a separate
 * mono process and checks that it refuses a pipe client and exits cleanly when its standard input
 * closes. The others drive single agents directly: the enumeration-cache countdown against a
 * call-recording proxy, the daily sync agent checked through the settings agent and the recorded
 * telemetry, the notification web server over HTTP, and the OOBE flag in the app-state store.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using SydeVel;
using Xunit;
using InitSettings = SydeVel.MessageTypeHelpers.Validated.Incoming.Init.Settings;
using Web = NotificationWebserver.NotificationWebserver;

/// <summary>
/// Sharing the "service" collection gives this class the fixture's single service and keeps its
/// tests from running in parallel with other tests of that collection.
/// </summary>
[Collection("service")]
public class ServiceTests
{
    private readonly ServiceFixture service;
    public ServiceTests(ServiceFixture service) { this.service = service; }

    /// <summary>
    /// The program as the README starts it: it serves the pipe, refuses a client that fails the
    /// signed-client check (on Linux no client can pass it) and stops when its input ends.
    /// </summary>
    [Fact]
    public void The_program_runs_the_service_refuses_an_untrusted_client_and_stops()
    {
        // A Unix socket path is short (108 bytes), so the program's folder is too.
        string root = Path.Combine(Path.GetTempPath(), "zp-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        Directory.CreateDirectory(root);
        // Runs ZENRILIN.exe from the test output folder under mono with --console. Standard input
        // is redirected so that the test can later close it.
        var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZENRILIN.exe") + "\" --console")
        {
            UseShellExecute = false, RedirectStandardInput = true, RedirectStandardError = true, RedirectStandardOutput = true
        };
        start.EnvironmentVariables["ProgramData"] = root;
        // With TMPDIR pointing into the short root, the socket the test waits for below appears at
        // root/CoreFxPipe_Torritix-SupportAssist-HardwareModule.
        start.EnvironmentVariables["TMPDIR"] = root + "/";
        // Mono's IOMAP setting makes path lookups case-insensitive and maps Windows-style
        // separators.
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (Process program = Process.Start(start))
        {
            var log = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // Standard error lines are kept to serve as the failure message if the client's read
            // never finishes.
            program.ErrorDataReceived += (s, e) => log.Enqueue(e.Data);
            program.BeginErrorReadLine();
            // Standard output is drained even though it is never read, so the child cannot block
            // on a full output buffer.
            program.BeginOutputReadLine();
            string socket = Path.Combine(root, "CoreFxPipe_Torritix-SupportAssist-HardwareModule");
            Assert.True(Wait.Until(() => File.Exists(socket), 60000), "the service's pipe did not appear");
            using (var client = new NamedPipeClientStream(".", socket, PipeDirection.InOut))
            {
                client.Connect(10000);
                // The service closes the connection without reading a message.
                // Read on a thread of its own: the thread pool may be busy with the other tests' agents.
                string line = "(nothing read)";
                var reader = new Thread(() => line = new StreamReader(client).ReadLine()) { IsBackground = true };
                reader.Start();
                // Join gives the read thread 30 s; if it times out, the collected stderr lines
                // become the assertion message.
                Assert.True(reader.Join(30000), string.Join("\n", log));
                // A null line means end of stream: the service closed the connection without
                // sending anything.
                Assert.Null(line);
            }
            program.StandardInput.Close();
            Assert.True(program.WaitForExit(60000), "the service did not stop");
            // A clean stop after standard input closes must end with exit code 0.
            Assert.Equal(0, program.ExitCode);
        }
        // Only IOException is swallowed during cleanup.
        try { Directory.Delete(root, true); } catch (IOException) { }
    }

    /// <summary>Records the calls made on an interface.</summary>
    private sealed class Recorder<T> : RealProxy
    {
        public readonly System.Collections.Concurrent.ConcurrentQueue<Tuple<string, object[]>> Calls = new System.Collections.Concurrent.ConcurrentQueue<Tuple<string, object[]>>();
        /// <summary>
        /// RealProxy needs T to be an interface or a MarshalByRefObject type; GetTransparentProxy
        /// then routes every call on Instance to Invoke.
        /// </summary>
        public Recorder() : base(typeof(T)) { }
        public T Instance => (T)GetTransparentProxy();
        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            Calls.Enqueue(Tuple.Create(call.MethodName, call.Args));
            // Each call is recorded with its name and arguments. Methods that return bool get
            // true, and all others get null.
            object result = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType == typeof(bool) ? (object)true : null;
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }

    [Fact]
    public void The_enumeration_cache_countdown_caches_with_the_remaining_ttl_then_flushes()
    {
        var phobos = new Recorder<PhobosInterface.IPhobos>();
        var ttl = LifetimeState.createTTLAgent();
        // The TTL agent starts with 3600, which the countdown reads when it caches.
        ttl.Post(LifetimeState.TTLAction.NewStart(3600));
        var countdown = Termination.createTTLTermination(ttl);
        countdown.Post(Termination.PhobosCacheEnumeration.NewStartCountdown(1, phobos.Instance));
        Assert.True(Wait.Until(() => phobos.Calls.Any(c => c.Item1 == "FlushEnumerationData")));
        var cache = phobos.Calls.Single(c => c.Item1 == "CacheEnumerationData");
        // The first argument of CacheEnumerationData is taken as an expiry in Unix seconds. If the
        // countdown starts at second S and caches S+3600, a check at S+2 expects the range S+3502
        // to S+3603, which leaves 100 s of slack for elapsed time.
        double expiry = Convert.ToDouble(cache.Item2[0]);
        double now = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        Assert.InRange(expiry, now + 3500, now + 3601);
        // Exactly two calls are allowed, with the cache call before the flush.
        Assert.Equal(new[] { "CacheEnumerationData", "FlushEnumerationData" }, phobos.Calls.Select(c => c.Item1).ToArray());
    }

    [Fact]
    public void A_stopped_countdown_leaves_the_enumeration_data_alone()
    {
        var phobos = new Recorder<PhobosInterface.IPhobos>();
        var countdown = Termination.createTTLTermination(LifetimeState.createTTLAgent());
        countdown.Post(Termination.PhobosCacheEnumeration.NewStartCountdown(1, phobos.Instance));
        // The stop is posted right behind the start, and the 2.5 s sleep then outlasts the
        // countdown of 1 that was started.
        countdown.Post(Termination.PhobosCacheEnumeration.StopCountdown);
        Thread.Sleep(2500);
        Assert.Empty(phobos.Calls);
    }

    [Fact]
    public void The_daily_sync_runs_when_due_and_stores_the_next_time_readably()
    {
        var dailySync = DailySync.createDailySyncMBP(service.State);
        // A time one minute in the past makes the sync due as soon as it is registered.
        dailySync.Post(DailySync.DailySyncMsg.NewRegisterTime(DateTime.UtcNow.AddMinutes(-1)));
        InitSettings settings = null;
        Assert.True(Wait.Until(() =>
        {
            // The fixture's shared settings agent is asked for its settings on each poll until
            // DailySyncTime holds a value, for up to 60 s.
            settings = service.State.jobInitSettings.PostAndReply(FSharpFunc<FSharpAsyncReplyChannel<InitSettings>, MessageInitSettings.InitSettingsData>.FromConverter(rc => MessageInitSettings.InitSettingsData.NewGetSettings(rc)), null);
            return settings.DailySyncTime.IsValue;
        }, 60000));
        // The stored time is a string that must parse as ISO 8601 and lie in the future.
        string stored = ((JsonHelper.JsonSetting<string>.Value)settings.DailySyncTime).Item;
        FSharpOption<DateTime> next = StringUtil.parseISO8601(stored);
        Assert.NotNull(next);
        Assert.True(next.Value.ToUniversalTime() > DateTime.UtcNow);
        ((IDisposable)dailySync).Dispose();
    }

    [Fact]
    public void After_a_daily_sync_the_next_timer_is_registered_and_its_sync_runs()
    {
        var dailySync = DailySync.createDailySyncMBP(service.State);
        // The telemetry queue is shared by every test in the collection, so the test counts the
        // events already there and waits for one more, then two more.
        int before = service.Telemetry.ClientEvents.Count(e => e == "syncreached_dailysync");
        dailySync.Post(DailySync.DailySyncMsg.NewRegisterTime(DateTime.UtcNow.AddMinutes(-1)));
        Assert.True(Wait.Until(() => service.Telemetry.ClientEvents.Count(e => e == "syncreached_dailysync") == before + 1, 60000));
        // The next time comes (set to now, as the agent registers it after a sync).
        dailySync.Post(DailySync.DailySyncMsg.NewRegisterTime(DateTime.UtcNow.AddMinutes(-1)));
        Assert.True(Wait.Until(() => service.Telemetry.ClientEvents.Count(e => e == "syncreached_dailysync") == before + 2, 60000));
        // This checks the whole shared queue, so a blocked_dailysync event recorded by any earlier
        // test fails this one too.
        Assert.DoesNotContain("blocked_dailysync", service.Telemetry.ClientEvents);
        ((IDisposable)dailySync).Dispose();
    }

    [Fact]
    public void The_notification_web_server_serves_stored_html_only_with_the_security_guid()
    {
        // getAvailableTCPPort supplies the port to listen on; the telemetry function passed in
        // drops every message.
        ushort port = TCPUtil.getAvailableTCPPort();
        Web.startWebserver(service.Phobos, IPAddress.Loopback, port, FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Unit>.FromConverter(_ => null));
        // The HTML is stored under the key BuildKeyForNotification builds from id "n-1" and
        // version 2; the requests below address it with id and version query parameters.
        Web.notificationWsHtmlMBP.Post(Web.NotificationWebServerHtmlMsgs.NewAddNotificationHtml(Tuple.Create(Web.BuildKeyForNotification("n-1", 2), "<p>hello</p>")));
        Guid si = Web.securityGuid();
        using (var http = new HttpClient())
        {
            string url = "http://127.0.0.1:" + port + Web.notificationViewEndpoint;
            // The right id, version and security GUID give 200 with the stored HTML.
            HttpResponseMessage ok = http.GetAsync(url + "?id=n-1&version=2&si=" + si).Result;
            Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
            Assert.Equal("<p>hello</p>", ok.Content.ReadAsStringAsync().Result);
            // A fresh random GUID in place of the security GUID gives 403, an id with nothing
            // stored gives 404, and the callback endpoint also gives 404 for that unknown id.
            Assert.Equal(HttpStatusCode.Forbidden, http.GetAsync(url + "?id=n-1&version=2&si=" + Guid.NewGuid()).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, http.GetAsync(url + "?id=n-2&version=2&si=" + si).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, http.GetAsync("http://127.0.0.1:" + port + Web.notificationCallbackEndpoint + "?id=n-2&version=2&si=" + si).Result.StatusCode);
        }
        Web.notificationWSLifetime.Post(Web.NotificationWebServerMsgs.UnregisterAllWS);
    }

    [Fact]
    public void The_oobe_check_remembers_a_completed_setup_in_the_app_state()
    {
        Assert.False(Helper.Win32.isInOobe());
        // The query must return exactly one row (Single throws otherwise), and a None value
        // becomes null through ?. so the comparison fails.
        Assert.Equal("true", service.Phobos.AppStateDatastoreEntryQuery(new[] { Helper.dbKeyOobeModeComplete }).Single().Item2?.Value);
    }
}
