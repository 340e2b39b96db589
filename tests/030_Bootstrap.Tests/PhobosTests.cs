/*
 * Drives PhobosClass.Phobos through IPhobos using the shared fixture. Each test instance builds
 * hosts whose client messages and realtime requests are captured in queues, and it disposes every
 * host it made. Tests start work on a host, then poll with Wait.Until for results from callbacks,
 * the app-state store, the fixture's recording telemetry and uploader, or the local server.
 * Coverage spans diagnostic scripts, enumeration and its cache, realtime changes, event-store
 * history, add-ons and notifications, proxy GUIDs, telemetry, process launching, locale and
 * settings, and XML diagnostic loggers. The app-state store and event database are shared, so
 * add-on tests first clear the keys they read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Phobos.Reaver.ScriptObserver;
using PhobosInterface;
using Xunit;
using static PhobosCommunicator;
using static ProxyGuidRecords;

/// <summary>The jobs of the Phobos host, each through PhobosClass.Phobos over the engine and datastore stand-ins.</summary>
public class PhobosTests : IClassFixture<PhobosFixture>, IDisposable
{
    private readonly PhobosFixture env;
    /// <summary>
    /// Filled from the host's callbacks while the test thread reads it, hence a concurrent queue.
    /// </summary>
    private readonly ConcurrentQueue<PhobosCommunicationMessages> sent = new ConcurrentQueue<PhobosCommunicationMessages>();
    private readonly ConcurrentQueue<RealtimeAdapter.RealTimeMsgs> realtimeRequests = new ConcurrentQueue<RealtimeAdapter.RealTimeMsgs>();
    /// <summary>
    /// Every host created, including extra ones from NewPhobos, so Dispose can release them all.
    /// </summary>
    private readonly List<IDisposable> started = new List<IDisposable>();
    private readonly IPhobos phobos;

    public PhobosTests(PhobosFixture env)
    {
        this.env = env;
        phobos = NewPhobos();
    }

    private IPhobos NewPhobos()
    {
        // Each F# callback queues its message and returns null, the .NET form of F# unit; the
        // fourth argument is passed as null.
        var host = new PhobosClass.Phobos(
            FSharpFunc<PhobosCommunicationMessages, Unit>.FromConverter(m => { sent.Enqueue(m); return null; }),
            FSharpFunc<RealtimeAdapter.RealTimeMsgs, Unit>.FromConverter(m => { realtimeRequests.Enqueue(m); return null; }),
            env.TelemetryAgent, null);
        started.Add(host);
        return host;
    }

    public void Dispose() => started.ForEach(p => p.Dispose());

    /// <summary>
    /// Wraps a value as an F# option; where these tests pass null instead, F# reads it as None.
    /// </summary>
    private static FSharpOption<T> Some<T>(T value) => FSharpOption<T>.Some(value);

    private static FSharpFunc<ScriptObserverResults, Unit> Collect(ConcurrentQueue<ScriptObserverResults> results) =>
        FSharpFunc<ScriptObserverResults, Unit>.FromConverter(r => { results.Enqueue(r); return null; });

    /// <summary>
    /// Queries a single key; Item2 is null when the key is absent, which is why callers use
    /// ?.Value.
    /// </summary>
    private FSharpOption<string> AppState(string key) => phobos.AppStateDatastoreEntryQuery(new[] { key }).Single().Item2;

    /// <summary>The test add-on alone in the add-on folder, no master manifest and no results of earlier runs.</summary>
    private void PrepareAddonFolder(bool copyAddon = true)
    {
        // Recreating the folder drops add-ons left by earlier tests, and removing the master
        // manifest key and the testaddon marker keys keeps stale values from satisfying the waits.
        if (Directory.Exists(env.AddonDir)) Directory.Delete(env.AddonDir, true);
        Directory.CreateDirectory(env.AddonDir);
        if (copyAddon) File.Copy(env.AddonAssembly, Path.Combine(env.AddonDir, "TestAddon.dll"));
        phobos.AppStateDatastoreEntryRemove(new[] { AddonLoader.MasterManifestKey, "testaddon.ran", "testaddon.checkup.disposed", "testaddon.reminder.disposed", "testaddon.realtime.0" });
    }

    [Fact]
    public void DiagnosticScriptReportsProgressThenCompletion()
    {
        var results = new ConcurrentQueue<ScriptObserverResults>();
        // The call returns true once the run is accepted; results arrive later through Collect.
        Assert.True(phobos.RunDiagnosticScript(Collect(results), Some("<script name='quick'/>"), null, Some(4242)));
        Assert.True(Wait.Until(() => results.Any(r => r.IsCompletion)));

        // The quick script declares one progress step at 50 and one passed CPU test, so exactly
        // one of each is expected.
        Assert.Equal(50u, results.OfType<ScriptObserverResults.Progress>().Single().Item.PercentComplete);
        var completion = results.OfType<ScriptObserverResults.Completion>().Single().Item;
        Assert.Equal("passed", completion.Result.Key);
        Assert.Equal("CPU", completion.MultipassTestRuns.Single().Device.Name);
    }

    [Fact]
    public void ScriptThatCannotRunIsReportedAsError()
    {
        var unknown = new ConcurrentQueue<ScriptObserverResults>();
        // An unknown script name is still accepted, but its only result is an error.
        Assert.True(phobos.RunDiagnosticScript(Collect(unknown), Some("<script name='nope'/>"), null, null));
        Assert.True(Wait.Until(() => unknown.Any()));
        Assert.True(unknown.Single().IsError);

        var noDeviceScript = new ConcurrentQueue<ScriptObserverResults>();
        // Waits for the previous run to end before starting the next one.
        Assert.True(Wait.Until(() => !phobos.RequestScriptRunning()));
        // A run by device alone: no script test targets disk, so it also ends in an error.
        Assert.True(phobos.RunDiagnosticScript(Collect(noDeviceScript), null, Some("disk"), null));
        Assert.True(Wait.Until(() => noDeviceScript.Any()));
        Assert.True(noDeviceScript.Single().IsError);
    }

    [Fact]
    public void AbortStopsTheRunningScript()
    {
        var results = new ConcurrentQueue<ScriptObserverResults>();
        // slow has nine progress steps and a 300 ms delay, which leaves time to abort while it
        // runs.
        Assert.True(phobos.RunDiagnosticScript(Collect(results), Some("<script name='slow'/>"), null, null));
        Assert.True(Wait.Until(() => results.Any()));
        Assert.True(phobos.RequestScriptRunning());

        Assert.True(phobos.AbortDiagnosticScript());

        Assert.True(Wait.Until(() => results.Any(r => r.IsCompletion)));
        Assert.Equal("aborted", results.OfType<ScriptObserverResults.Completion>().Single().Item.Result.Key);
        // Fewer than all nine progress results shows that the run stopped early.
        Assert.True(results.OfType<ScriptObserverResults.Progress>().Count() < 9);
        Assert.True(Wait.Until(() => !phobos.RequestScriptRunning()));
        // With nothing running, abort returns false.
        Assert.False(phobos.AbortDiagnosticScript());
    }

    [Fact]
    public void MergedScriptsRunAsOne()
    {
        var results = new ConcurrentQueue<ScriptObserverResults>();
        Assert.True(phobos.RunDiagnosticScriptsAsMerged(Collect(results), new[] { "<script name='quick'/>", "<script name='memory'/>" }, null, null));
        Assert.True(Wait.Until(() => results.Any(r => r.IsCompletion)));

        var completion = results.OfType<ScriptObserverResults.Completion>().Single().Item;
        // The merged run is named by joining the names with +, its result is failed because memory
        // failed, and the tests appear in input order.
        Assert.Equal("quick+memory", completion.Name);
        Assert.Equal("failed", completion.Result.Key);
        Assert.Equal(new[] { "CPU test", "Memory test" }, completion.MultipassTestRuns.Select(t => t.LocalizedName));
    }

    [Fact]
    public void ScriptSpecsAreReadFromTheOfferedScripts()
    {
        // The broken provider is not a script and is left out rather than failing the call; the
        // categories are split at the comma with spaces trimmed.
        var specs = phobos.RequestScriptSpecsFromScriptProviders(new[]
        {
            new ScriptProvider("quick", "<script name='quick' description='Quick test' interactive='true'><test key='cpu' name='CPU test' categories='Processor, Thermal'/></script>"),
            new ScriptProvider("broken", "not a script")
        }).ToList();

        var spec = Assert.Single(specs);
        Assert.Equal("quick", spec.Item1);
        Assert.True(spec.Item2.Interactive);
        Assert.Equal(new[] { "Processor", "Thermal" }, spec.Item2.TestRunSpecs.Single().Categories);
    }

    private sealed class EnumerationWatcher : reaver.IEnumerationObserver
    {
        /// <summary>
        /// Volatile so the test thread sees the flag written by the observer callback.
        /// </summary>
        public volatile bool Completed;
        public override void enumerationComplete(bool success) => Completed = success;
    }

    [Fact]
    public void SystemInformationIsEnumeratedWhenMissing()
    {
        var watcher = new EnumerationWatcher();
        Assert.True(phobos.RegisterEnumObserver(watcher));

        // The observer has already been told when the check returns, since Completed is asserted
        // without waiting.
        Assert.True(phobos.CheckSystemInformationPresent());

        Assert.True(watcher.Completed);
        // 4567 is the build in the description's version element.
        Assert.Equal(4567u, phobos.GetReaverVersion().Value.buildId);
    }

    [Fact]
    public void EnumerationCacheIsStoredAndLoadedWhileItsTtlHolds()
    {
        string[] keys = { Phobos.EnumerationDataCache.enumerationDataKey, Phobos.EnumerationDataCache.enumerationTTLKey, Phobos.EnumerationDataCache.enumerationGUIDKey };
        Assert.True(phobos.CheckSystemInformationPresent());
        // TTL one hour ahead, in Unix seconds.
        long ttl = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds();

        // Stores the data, TTL and GUID under three app-state keys; the TTL is saved as its
        // decimal string, which stored[1] holds.
        Assert.True(phobos.CacheEnumerationData(ttl));

        var stored = phobos.AppStateDatastoreEntryQuery(keys).ToList();
        Assert.All(stored, entry => Assert.NotNull(entry.Item2));
        Assert.Equal(ttl.ToString(), stored[1].Item2.Value);
        phobos.FlushEnumerationData();

        int loadsBefore = env.Telemetry.ClientEvents.Count(e => e == "complete_load_enumeration_cache");
        // A new host finds a valid TTL and loads the cache, counted as one more
        // complete_load_enumeration_cache event.
        Assert.True(NewPhobos().CheckSystemInformationPresent());
        Assert.True(Wait.Until(() => env.Telemetry.ClientEvents.Count(e => e == "complete_load_enumeration_cache") == loadsBefore + 1));

        // Backdating the TTL by an hour makes the next host enumerate and store the cache again,
        // with no further load event.
        phobos.AppStateDatastoreEntryAdd(new[] { Tuple.Create(keys[1], DateTimeOffset.UtcNow.AddHours(-1).ToUnixTimeSeconds().ToString()) });
        var expired = NewPhobos();
        Assert.True(expired.CheckSystemInformationPresent());
        Assert.True(Wait.Until(() => env.Telemetry.ClientEvents.Contains("complete_store_enumeration_cache")));
        Assert.Equal(loadsBefore + 1, env.Telemetry.ClientEvents.Count(e => e == "complete_load_enumeration_cache"));
    }

    [Fact]
    public void RealtimeDeviceChangesReachTheClientAndTheAddons()
    {
        PrepareAddonFolder();
        // Add-ons are loaded before realtime starts so the test add-on sees the changes.
        phobos.ProcessAddons(false, CertStoreLocation.LocalMachine);
        Assert.NotNull(phobos.QueryAllNotification(CertStoreLocation.LocalMachine));
        var changes = new ConcurrentQueue<Phobos.Reaver.RealtimeObserver.RealtimeObserverResults>();

        Assert.True(phobos.StartRealTimeSystemInformation(FSharpFunc<Phobos.Reaver.RealtimeObserver.RealtimeObserverResults, Unit>.FromConverter(c => { changes.Enqueue(c); return null; })));

        // The description's realtime block yields two changes in order: the USB stick added, then
        // the CPU Name property updated.
        Assert.True(Wait.Until(() => changes.Count == 2));
        Assert.Equal(new[] { "USB stick", "CPU" }, changes.Select(c => c.Device.Name));
        Assert.Equal("Name", changes.Last().Property.Key);
        // The test add-on's effects: its app-state key becomes usb, and a ShowNotificationV4
        // request with id watcher reaches the realtime queue.
        Assert.True(Wait.Until(() => AppState("testaddon.realtime.0")?.Value == "usb"));
        Assert.True(Wait.Until(() => realtimeRequests.OfType<RealtimeAdapter.RealTimeMsgs.ShowNotificationV4>().Any(r => r.Item.Id == "watcher")));
        Assert.True(phobos.PauseRealTimeSystemInformation());
        Assert.True(phobos.ResumeRealTimeSystemInformation());
        Assert.True(phobos.ShutdownReaverConnection());
    }

    [Fact]
    public void SystemChangesComeFromTheProfilerAndTheEventStore()
    {
        // Live changes come from the description's change elements, and both fall inside this
        // window.
        var live = phobos.GetSystemChanges(new DateTime(2024, 2, 1), new DateTime(2024, 4, 1));
        Assert.Equal("Disk", live.HardwareChanges.HardwareAdded.Single().Device.Name);
        Assert.Equal("updater", live.PerformanceChanges.StartupProgramsAdded.Single().ProgramName);

        // History comes from SystemChangeLog: only the spooler row lies between T0 and T0+3 days,
        // so no hardware rows are returned.
        var history = phobos.GetHistoricalSystemChanges(PhobosFixture.T0, PhobosFixture.T0.AddDays(3)).Value;
        Assert.Equal("spooler", history.PerformanceChanges.ServicesAdded.Single().ServiceName);
        Assert.Empty(history.HardwareChanges.HardwareAdded);
    }

    [Fact]
    public void ScanHistoryAndAlertsAreReadFromTheEventStore()
    {
        // Starting one hour before T0 finds scan g-1; the root-device run quickTestNoVideo is
        // reported as a software scan, while cpu and disk appear as hardware scans.
        var scan = Assert.Single(phobos.GetSystemScans(PhobosFixture.T0.AddHours(-1), true));
        Assert.Equal(2, scan.Status.Tag);
        Assert.Equal("quickTestNoVideo", scan.SoftwareScans.Single().ScanName);
        var disk = scan.HardwareScans.Single(h => h.DeviceGuid == "disk");
        Assert.Equal("FAIL", disk.ScanResult);
        // The disk scan picks up the event and tip seeded for test run 2, while cpu has no events.
        Assert.Equal("2000-0142", disk.Tests.Single().ErrorCode);
        Assert.Equal("replace", disk.Tips.Single().Key);
        Assert.Empty(scan.HardwareScans.Single(h => h.DeviceGuid == "cpu").Events);

        Assert.NotNull(phobos.GetSystemScanByGuid("g-1", false));
        Assert.Null(phobos.GetSystemScanByGuid("unknown", false));
        // A start one hour after T0 is past the scan's T0 start, so nothing is returned.
        Assert.Empty(phobos.GetSystemScans(PhobosFixture.T0.AddHours(1), false));

        // From T0 the only event is alert 7, with its key-value pair and tip.
        var alert = Assert.Single(phobos.GetSystemEvents(PhobosFixture.T0));
        Assert.Equal("al-1", alert.Alert.guid());
        Assert.Equal(Tuple.Create("temperature", "95"), alert.AlertKeyValues.Single());
        Assert.Equal("fans", alert.AlertTips.Single().Key);
    }

    [Fact]
    public void AppStateEntriesAreAddedQueriedAndRemoved()
    {
        phobos.AppStateDatastoreEntryAdd(new[] { Tuple.Create("test.key", "value") });
        var found = phobos.AppStateDatastoreEntryQuery(new[] { "test.key", "test.missing" }).ToList();
        Assert.Equal("value", found[0].Item2.Value);
        // A missing key comes back as a null option, not as an empty string.
        Assert.Null(found[1].Item2);

        phobos.AppStateDatastoreEntryRemove(new[] { "test.key" });
        Assert.Null(AppState("test.key"));
    }

    [Fact]
    public void AddonsAreLoadedTriggeredCalledBackAndCancelled()
    {
        PrepareAddonFolder();
        // The test add-on offers one V1 notification (checkup), one V2 (reminder) and one V3
        // (tip).
        phobos.ProcessAddons(false, CertStoreLocation.LocalMachine);

        var notifications = phobos.QueryAllNotification(CertStoreLocation.LocalMachine).Value;
        var checkup = Assert.Single(notifications.V1);
        Assert.Equal("checkup", checkup.Id);
        Assert.Equal(AddOn.Interfaces.V1.NotificationCriticalityV1.Medium, checkup.Criticality);
        Assert.Equal("<p>checkup</p>", checkup.Html);
        Assert.Equal("tip", notifications.V3.Single().Id);

        // The event id CHECKUP reaches the checkup notification, so the match ignores case; the
        // test expects a completion and an HTML update that sets element answer to yes.
        phobos.PushNotificationEvent("CHECKUP", MapModule.OfSeq(new[] { Tuple.Create("answer", "yes") }));
        Assert.True(Wait.Until(() => sent.OfType<PhobosCommunicationMessages.CompletionMessage>().Any(m => m.Item.Id == "checkup")));
        Assert.Contains(sent.OfType<PhobosCommunicationMessages.HTMLUpdateMessage>(), m => m.Item.ElementId == "answer" && m.Item.ElementHtml == "yes");

        // For the tip notification the expected update sets element clicked to x=1, built from the
        // one pair passed.
        phobos.PushToolboxNotificationEvent("tip", 3, "clicked", MapModule.OfSeq(new[] { Tuple.Create("x", "1") }));
        Assert.True(Wait.Until(() => sent.OfType<PhobosCommunicationMessages.HTMLUpdateMessage>().Any(m => m.Item.Id == "tip" && m.Item.ElementId == "clicked" && m.Item.ElementHtml == "x=1")));

        // Cancelling disposes the add-on's notifications, which the add-on marks in app state.
        phobos.CancelAddons();
        Assert.True(Wait.Until(() => AppState("testaddon.checkup.disposed")?.Value == "true"));
    }

    [Fact]
    public void NotificationsOfTheV2ContractAreLoadedTriggeredAndCancelled()
    {
        PrepareAddonFolder();
        phobos.ProcessAddons(false, CertStoreLocation.LocalMachine);
        Assert.Equal("<p>reminder</p>", Assert.Single(phobos.QueryAllNotification(CertStoreLocation.LocalMachine).Value.V2).Html);

        phobos.PushNotificationEvent("reminder", MapModule.Empty<string, string>());
        Assert.True(Wait.Until(() => sent.OfType<PhobosCommunicationMessages.CompletionMessage>().Any(m => m.Item.Id == "reminder")));

        phobos.CancelAddons();
        Assert.True(Wait.Until(() => AppState("testaddon.reminder.disposed")?.Value == "true"));
    }

    [Fact]
    public void AddonsGetWorkingAdapters()
    {
        PrepareAddonFolder();
        phobos.ProcessAddons(false, CertStoreLocation.LocalMachine);

        // The add-on writes what its adapters gave it: locale en, the downloaded hello.txt text,
        // and 3 for test runs.
        Assert.True(Wait.Until(() => AppState("testaddon.ran")?.Value == "true"));
        Assert.Equal("en", AppState("testaddon.locale").Value);
        Assert.Equal("hello from the server", AppState("testaddon.download").Value);
        Assert.Equal("3", AppState("testaddon.testruns").Value);
    }

    [Fact]
    public void DownloadedAddonsLoadOnlyWhenTheManifestHashMatches()
    {
        byte[] addon = File.ReadAllBytes(env.AddonAssembly);
        string hash;
        // Lower-case hex SHA-256 of the add-on, put into the manifest that the description's
        // addon.manifest.url points to.
        using (var sha = SHA256.Create()) hash = string.Concat(sha.ComputeHash(addon).Select(b => b.ToString("x2")));
        env.Server.Files["manifest.xml"] = System.Text.Encoding.UTF8.GetBytes($"<manifest><addon name='TestAddon.dll' url='{env.Server.BaseUrl}TestAddon.dll' sha256='{hash}'/></manifest>");

        env.Server.Files["TestAddon.dll"] = addon;
        // With no local copy, a forced resync downloads the add-on; the hash matches, so it loads
        // and checkup is offered.
        PrepareAddonFolder(copyAddon: false);
        Assert.Equal("checkup", phobos.ForceResyncQueryAllNotifications(true, CertStoreLocation.LocalMachine).Value.V1.Single().Id);
        Assert.True(File.Exists(Path.Combine(env.AddonDir, "TestAddon.dll")));

        // One extra byte breaks the hash: the file is still written to the folder, but nothing
        // loads, so V1 is empty.
        env.Server.Files["TestAddon.dll"] = addon.Concat(new byte[] { 0 }).ToArray();
        PrepareAddonFolder(copyAddon: false);
        Assert.Empty(phobos.ForceResyncQueryAllNotifications(true, CertStoreLocation.LocalMachine).Value.V1);
        Assert.True(File.Exists(Path.Combine(env.AddonDir, "TestAddon.dll")));
    }

    /// <summary>
    /// A null capability or key becomes None, since Some is applied only to non-null values.
    /// </summary>
    private static ProxyGuidStruct Resource(string capability, string property, string keyOrValue) =>
        new ProxyGuidStruct(capability == null ? null : Some(capability), Some(property), keyOrValue == null ? null : Some(keyOrValue));

    [Fact]
    public void ProxyGuidsResolveToTheMatchingUrl()
    {
        Assert.True(phobos.CheckSystemInformationPresent());
        phobos.AppStateDatastoreEntryAdd(new[] { Tuple.Create("proxy.test.key", "from-appstate") });
        // Asks for locale and build values, two app-state keys (one of them absent), one client
        // value and the service-tag device property.
        var request = new ProxyGuidResources(Resource(null, "buildid", null), Resource(null, "country", null), Resource(null, "language", null), Resource(null, "oslanguage", null),
            Resource(null, "settingscountry", null), Resource(null, "variant", null), Resource(null, "variantname", null),
            new[] { Resource(null, "appvalue", "proxy.test.key"), Resource(null, "absent", "proxy.absent.key") }, new[] { Resource(null, "client", "c1") },
            new[] { Resource("System", "servicetag", "OEMServiceTag") });

        var resources = phobos.RequestProxyGuidResources(request);

        // Each returned entry has KeyOrValue filled; only one app-state entry comes back, because
        // proxy.absent.key has no value.
        Assert.Equal("4567", resources.BuildId.KeyOrValue.Value);
        Assert.Equal("en", resources.Language.KeyOrValue.Value);
        Assert.Equal("from-appstate", resources.AppstateMap.Single().KeyOrValue.Value);
        Assert.Equal("ABC123", resources.DeviceTreeMap.Single().KeyOrValue.Value);

        string guid = Guid.NewGuid().ToString();
        // Served as proxy/GUID.xml: the first match needs language fr and fails, and the second
        // needs en plus service tag ABC123. That second match's URL substitutes both values, and
        // the last url is a fallback.
        env.Server.Files["proxy/" + guid + ".xml"] = System.Text.Encoding.UTF8.GetBytes(
            "<proxy><match><locale type='language' value='fr'/><url value='http://wrong'/></match>" +
            "<match><locale type='language' value='en'/><sysinfo capability='System' property='servicetag' value='ABC123'/>" +
            "<url value='http://support.test/{lang}/{tag}'><substitute key='lang'><locale type='language'/></substitute>" +
            "<substitute key='tag'><sysinfo capability='System' property='servicetag'/></substitute></url></match>" +
            "<url value='http://fallback'/></proxy>");

        // An unknown GUID with no file on the server and a string that is not a GUID are left out
        // of the result, not given the fallback.
        var resolved = phobos.RequestProxyGuidResolve(resources, ListModule.OfSeq(new[] { "proxy://" + guid, "proxy://" + Guid.NewGuid(), "proxy://not-a-guid" })).ToList();

        Assert.Equal(Tuple.Create("proxy://" + guid, "http://support.test/en/ABC123"), Assert.Single(resolved));
    }

    [Fact]
    public void ProxyGuidDeviceValuesAreCapturedForEveryMapping()
    {
        Assert.True(phobos.CheckSystemInformationPresent());
        var request = new ProxyGuidResources(Resource(null, "buildid", null), Resource(null, "country", null), Resource(null, "language", null), Resource(null, "oslanguage", null),
            Resource(null, "settingscountry", null), Resource(null, "variant", null), Resource(null, "variantname", null),
            new ProxyGuidStruct[0], new ProxyGuidStruct[0],
            new[] { Resource("System", "servicetag", "OEMServiceTag"), Resource("Processor", "name", "Name") });

        var resources = phobos.RequestProxyGuidResources(request);

        // The values are sorted before comparing, since order is not part of the rule; mappings on
        // both the System and Processor devices are captured.
        Assert.Equal(new[] { "ABC123", "FastChip" }, resources.DeviceTreeMap.Select(r => r.KeyOrValue.Value).OrderBy(v => v));
    }

    [Fact]
    public void TelemetryRequestsReachTheTelemetryEngine()
    {
        // A TelemetryView with null parent becomes a View with no parentId and trackingId 1.2.3.
        phobos.RequestTelemetryUiView(new TelemetryRecords.TelemetryView("home", null, Some("1.2.3")));
        Assert.True(Wait.Until(() => env.Telemetry.Views.Any(v => v.objectId() == "home")));
        var view = env.Telemetry.Views.First(v => v.objectId() == "home");
        Assert.Equal("1.2.3", view.trackingId().get());
        Assert.False(view.parentId().isPresent());

        phobos.SetProxySettings(ProxyType.Manual, Some(new ProxySettings(Some("proxy.local"), null, Some(8080u), null)));
        // Manual proxy settings reach the uploader's host; NoProxy resets it to an empty string.
        Assert.True(Wait.Until(() => env.Uploader.ProxyHost == "proxy.local"));
        phobos.SetProxySettings(ProxyType.NoProxy, null);
        Assert.True(Wait.Until(() => env.Uploader.ProxyHost == ""));

        // The system id is the sys-1 given to the fixture's database.
        Assert.Equal("sys-1", phobos.RequestTelemetrySystemId());
    }

    [Fact]
    public void ProgramsAreLaunchedAsTheUser()
    {
        string impersonated = Path.Combine(env.Root, "impersonated.txt");
        string asProcessUser = Path.Combine(env.Root, "process-user.txt");

        // Both launches run /bin/sh to write a file, so this test needs a Unix shell; completion
        // is seen by both files existing.
        phobos.RunWithUserImpersonationAsync("/bin/sh", new[] { "-c", "echo hi > " + impersonated }, Some(77));
        phobos.runExecutableAsProcessUser(123, false, "/bin/sh", new[] { "-c", "echo hi > " + asProcessUser });

        Assert.True(Wait.Until(() => File.Exists(impersonated) && File.Exists(asProcessUser)));
        // A null argument array throws ArgumentNullException at once rather than failing later.
        Assert.Throws<ArgumentNullException>(() => phobos.RunWithUserImpersonationAsync("/bin/sh", null, null));
    }

    [Fact]
    public void LocaleSettingsAndStringsComeFromTheEngine()
    {
        var locale = phobos.GetLocale();
        // Language, customer and variant come from the description's locale element.
        Assert.Equal(new[] { "en", "TORRITIX", "default" }, new[] { locale.Language, locale.Customer, locale.Variant });
        var strings = new[] { new LocalizationRecord("LocalizedString.hello", false, null), new LocalizationRecord("LocalizedString.missing", false, null) };
        Assert.Equal("Hello", phobos.LocalizeString(strings).First().Value.Value);
        // A string id with no entry comes back with a null Value.
        Assert.Null(phobos.LocalizeString(strings).Last().Value);

        Assert.True(phobos.SetLanguage("de"));
        // After SetLanguage to de, the same id resolves to the de string of the description.
        Assert.Equal("Hallo", phobos.LocalizeString(strings).First().Value.Value);

        var settings = phobos.QuerySettings(new[] { new SettingRecord("app", "color", null), new SettingRecord("app", "size", null) }).ToList();
        Assert.Equal("blue", settings[0].Value.Value);
        // The app color setting exists and is blue; size is missing and comes back null.
        Assert.Null(settings[1].Value);
        Assert.False(phobos.QueryAuthentication());
        // The description sets idle to true, so the idle check returns true.
        Assert.True(phobos.RequestSystemIdleCheck());
    }

    [Fact]
    public void XmlDiagLoggersWriteTheSystemInformationWhenFlushed()
    {
        string output = Path.Combine(env.Root, "diag-" + Guid.NewGuid() + ".xml");
        Assert.True(phobos.CheckSystemInformationPresent());
        // The filter names the output file; the system information is written there on flush.
        Assert.True(phobos.ApplyXmlDiagLoggerWithFilter(new SystemInformationRecords.XMLDiagLoggerFilter(null, null, output, false)));

        Assert.True(phobos.FlushXmlDiagLoggers());
        Assert.Contains("FastChip", File.ReadAllText(output));

        Assert.True(phobos.RemoveAllXmlDiagLoggers());
        // Once all loggers are removed, flush reports false.
        Assert.False(phobos.FlushXmlDiagLoggers());
    }

    [Fact]
    public void TestRunLogsApplyEachGivenTimeAndTheLimit()
    {
        // An adapter opened directly on the event database, so these checks do not go through the
        // host.
        var adapter = (IEventDataStoreAdapter.V1.IEventDataStoreAdapterV1)new EventDataStoreAdapter.EventDataStoreAdapterImpl(datastore.EventDataStore.create(env.EventDb));

        // For scan 1, starting from T0+1 min with limit 10, the runs at T0+2 and T0+4 min give ids
        // 2 and 3.
        var runs = adapter.GetTestRunResultLog(1, Some(PhobosFixture.T0.AddMinutes(1)), null, Some(10)).Select(r => r.TestRunId);

        Assert.Equal(new long[] { 2, 3 }, runs);
        // Limit 1 keeps only the earliest match, id 2.
        Assert.Equal(new long[] { 2 }, adapter.GetTestRunResultLog(1, Some(PhobosFixture.T0.AddMinutes(1)), null, Some(1)).Select(r => r.TestRunId));
        // An upper bound of T0+3 min keeps the runs at T0 and T0+2 min.
        Assert.Equal(new long[] { 1, 2 }, adapter.GetTestRunResultLog(1, null, Some(PhobosFixture.T0.AddMinutes(3)), null).Select(r => r.TestRunId));
        Assert.Equal(1, adapter.GetTestRunResultLog(1, null, null, Some(1)).Count());
        // Run 2's event at T0+3 min is past an upper bound of T0+1 min, but falls within T0+4 min.
        Assert.Empty(adapter.GetTestRunEventResultLog(2, null, Some(PhobosFixture.T0.AddMinutes(1)), null));
        Assert.Single(adapter.GetTestRunEventResultLog(2, null, Some(PhobosFixture.T0.AddMinutes(4)), null));
    }
}
