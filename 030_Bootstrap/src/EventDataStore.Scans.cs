/*
 * Reads scan history and alerts back from the datastore and reshapes them into scan, device and
 * alert records for the client. requestSystemScan and requestSystemScanByGuid fetch script result
 * logs and hand each to retrieveScanDetails. populateHardwareScanDetails and
 * determineOverallResult rank the same result strings (FAIL, USER ABORTED, TEST NOT STARTED) to
 * summarise a device or a whole scan. A missing store, None, which is null, yields an empty list,
 * None or empty alert details instead of a query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using datastore;
using Microsoft.FSharp.Core;
using PhobosInterface;
using static SystemInformationRecords;

// Scan history and alerts read back from the event store.
public static partial class EventDataStore
{
    /// <summary>Every scan started since the date, newest first; empty without a store.</summary>
    public static IEnumerable<ScanDetails> requestSystemScan(DateTime retrievalDate, bool includeEventsAndTips, FSharpOption<datastore.EventDataStore> eventDataStore)
    {
        Logger.Log.Info("System scans requested since {0:u}", retrievalDate);
        // F# None arrives as null, so no store means an empty result without any query.
        if (eventDataStore == null) return Enumerable.Empty<ScanDetails>();
        // The window runs from retrievalDate with no upper bound and no count limit; ToList reads
        // everything now, so later enumeration does not query the store again.
        return eventDataStore.Value.scriptResultLogs(optionalTimePoint.makeOptional(retrievalDate), optionalTimePoint.none(), Common.optionalInt.none())
            .Select(script => retrieveScanDetails(eventDataStore, includeEventsAndTips, script)).ToList();
    }

    public static FSharpOption<ScanDetails> requestSystemScanByGuid(string scriptGuid, bool includeEventsAndTips, FSharpOption<datastore.EventDataStore> eventDataStore)
    {
        Logger.Log.Info("System scan requested for {0}", scriptGuid);
        // The null-conditional covers a missing store; when several logs share the guid, only the
        // first is used.
        ScriptResultLog script = eventDataStore?.Value.scriptResultLogs(scriptGuid).FirstOrDefault();
        return script == null ? null : FSharpOption<ScanDetails>.Some(retrieveScanDetails(eventDataStore, includeEventsAndTips, script));
    }

    /// <summary>
    /// Ranking for a device's result, most severe first: FAIL beats USER ABORTED, which beats TEST
    /// NOT STARTED.
    /// </summary>
    private static readonly string[] WorstFirst = { "FAIL", "USER ABORTED", "TEST NOT STARTED" };

    /// <summary>The tests one device went through, with the events and tips of those tests.</summary>
    public static HardwareScanDetails populateHardwareScanDetails(TestEvent[] events, TestTip[] tips, Tuple<string, string> device, IEnumerable<TestRunResultLog> testRuns)
    {
        // Materialised once because the runs are walked several times below.
        var runs = testRuns.ToList();
        var runIds = new HashSet<long>(runs.Select(r => r.testRunId()));
        // A test's code is the code of the first event with its run id, or "" when it has no
        // events.
        var tests = runs.Select(r => new TestHistory(r.testName(), r.result(), events.Where(e => e.TestRunId == r.testRunId()).Select(e => e.Code).FirstOrDefault() ?? "")).ToList();
        // Results [PASS, USER ABORTED, FAIL] give FAIL. [PASS, SKIP] matches no ranked string, so
        // the first run's result, PASS, is used. No runs at all give "PASS".
        string result = WorstFirst.FirstOrDefault(w => runs.Any(r => r.result() == w)) ?? runs.Select(r => r.result()).FirstOrDefault() ?? "PASS";
        // Only the events and tips whose run id belongs to this device's runs are attached.
        return new HardwareScanDetails(device.Item1, device.Item2, result, tests, events.Where(e => runIds.Contains(e.TestRunId)).ToList(), tips.Where(t => runIds.Contains(t.TestRunId)).ToList());
    }

    /// <summary>Cancelled or interrupted when any test was; else Critical for a failed hardware test, Warning for a failed software test.</summary>
    public static ScanStatus determineOverallResult(IEnumerable<SoftwareScanDetails> softwareScans, IEnumerable<HardwareScanDetails> hardwareScans)
    {
        // Hardware counts each test's result, while software counts one result per scan.
        var hardware = hardwareScans.SelectMany(h => h.Tests.Select(t => t.TestResult)).ToList();
        var software = softwareScans.Select(s => s.ScanResult).ToList();
        var all = hardware.Concat(software).ToList();
        // Precedence: any abort makes the scan Cancelled before anything else is checked. For
        // example, a hardware FAIL plus a software USER ABORTED gives Cancelled.
        if (all.Contains("USER ABORTED")) return ScanStatus.Cancelled;
        if (all.Contains("TEST NOT STARTED")) return ScanStatus.Interrupted;
        if (hardware.Contains("FAIL")) return ScanStatus.Critical;
        if (software.Contains("FAIL")) return ScanStatus.Warning;
        return ScanStatus.Healthy;
    }

    /// <summary>
    /// An ordinal, case-sensitive prefix test: "scheduledscan_daily" is Scheduled, while
    /// "ScheduledScan" is OnDemand.
    /// </summary>
    public static string determineScanType(ScriptResultLog scriptResult) =>
        scriptResult.name().StartsWith("scheduledscan", StringComparison.Ordinal) ? "Scheduled" : "OnDemand";

    public static TestTip convertTip(TipResultLog tip) => new TestTip(tip.testRunId(), tip.key(), tip.text(), tip.title(), tip.type(), tip.extendedText());

    public static TestEvent convertEvent(TestRunEventResultLog testEvent) =>
        new TestEvent(testEvent.testRunId(), testEvent.eventType(), testEvent.code(), testEvent.message(), testEvent.time());

    /// <summary>The alert with its key/value details and tips (none without a store).</summary>
    public static SystemAlert populateSystemAlerts(AlertResultLog resultLog, FSharpOption<datastore.EventDataStore> eventDataStore)
    {
        // Without a store, the alert keeps empty key/value and tip lists; otherwise both are
        // loaded by the alert's id and read now.
        var keyValues = eventDataStore == null ? new List<Tuple<string, string>>()
            : eventDataStore.Value.alertKeyValueResultLogs(resultLog.alertId()).Select(kv => Tuple.Create(kv.key(), kv.value())).ToList();
        var tips = eventDataStore == null ? new List<AlertTip>()
            : eventDataStore.Value.alertTipResultLogs(resultLog.alertId()).Select(t => new AlertTip(t.key(), t.text(), t.title(), t.type(), t.extendedText())).ToList();
        return new SystemAlert(resultLog, keyValues, tips);
    }
}
