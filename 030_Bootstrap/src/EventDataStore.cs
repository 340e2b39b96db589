/*
 * Builds scan summaries and system-alert lists from an optional event data store, substituting
 * empty results when the store is absent (an F# None arrives as null). retrieveScanDetails splits
 * a script's test runs into software scans, matched by script id in isSoftwareScan, and hardware
 * scans grouped per device. Events and tips are loaded only on request, through
 * retrieveEventsAndTips. requestSystemEvents reports start and completion to telemetry around the
 * alert lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using datastore;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Reflection;
using PhobosInterface;
using PhobosTelemetry;
using static SystemInformationRecords;

public static partial class EventDataStore
{
    /// <summary>
    /// Returns the single instance from StaticBuilders instead of allocating a builder per access.
    /// </summary>
    public static FSharpx.Option.MaybeBuilder maybe
    {
        [CompilationMapping(SourceConstructFlags.Value)]
        get
        {
            return Bootstrap.StaticBuilders.Maybe;
        }
    }

    /// <summary>
    /// Returns true if the given scriptid corresponds to a software scan
    /// </summary>
    public static bool isSoftwareScan(string _arg1)
    {
        if (string.Equals(_arg1, "quickTestNoVideo"))
        {
            return true;
        }

        if (string.Equals(_arg1, "quickTestNoVideo-v2"))
        {
            return true;
        }

        if (string.Equals(_arg1, "hardwarescan"))
        {
            return true;
        }

        if (string.Equals(_arg1, "scheduledscan"))
        {
            return true;
        }

        return string.Equals(_arg1, "scheduledscan-v2");
    }

    public static ScanDetails retrieveScanDetails(FSharpOption<datastore.EventDataStore> eventDataStore, bool includeEventsAndTips, ScriptResultLog scriptResult)
    {
        // A null option means no store, so an empty vector stands in and every scan list ends up
        // empty.
        TestRunResultLog_Vector testRuns = eventDataStore == null
            ? new TestRunResultLog_Vector()
            : eventDataStore.Value.testRunResultLogs(scriptResult.scriptId());

        Tuple<TestEvent[], TestTip[]> eventsAndTips = includeEventsAndTips && eventDataStore != null
            ? retrieveEventsAndTips(eventDataStore.Value, scriptResult)
            : Tuple.Create(new TestEvent[0], new TestTip[0]);

        TestTip[] tips = eventsAndTips.Item2;
        TestEvent[] events = eventsAndTips.Item1;
        IEnumerable<TestRunResultLog> runs = (IEnumerable<TestRunResultLog>)testRuns;

        // These queries are deferred, so runs is re-enumerated each time determineOverallResult or
        // ScanDetails walks them.
        IEnumerable<SoftwareScanDetails> softwareScans = runs
            .Where(testRun => isSoftwareScan(testRun.testName()))
            .Select(softwareScan => new SoftwareScanDetails(softwareScan.testName(), softwareScan.result()));

        IEnumerable<HardwareScanDetails> hardwareScans = runs
            .Where(testRun => !isSoftwareScan(testRun.testName()))
            .GroupBy(hardwareRun => Tuple.Create(hardwareRun.deviceType() + " - " + hardwareRun.deviceName(), hardwareRun.deviceGuid()))
            .Select(group => populateHardwareScanDetails(events, tips, group.Key, group));

        ScanStatus overallResult = determineOverallResult(softwareScans, hardwareScans);
        string name = scriptResult.name();
        string scanType = determineScanType(scriptResult);
        string result = scriptResult.result();
        // Times are normalised to UTC; a value of unspecified kind is treated as local time by
        // ToUniversalTime.
        DateTime endTime = scriptResult.endTime().ToUniversalTime();
        DateTime startTime = scriptResult.startTime().ToUniversalTime();

        return new ScanDetails(hardwareScans, softwareScans, overallResult, name, scanType, result, endTime, startTime, scriptResult.totalPasses(), scriptResult.guid());
    }

    private static Tuple<TestEvent[], TestTip[]> retrieveEventsAndTips(datastore.EventDataStore store, ScriptResultLog scriptResult)
    {
        // Each conversion is materialised with ToArray before its vector is disposed, since the
        // arrays outlive the using blocks.
        using (TipResultLog_Vector tipLogs = store.scriptRunTipResultLogs(scriptResult.scriptId()))
        {
            TestTip[] tips = ((IEnumerable<TipResultLog>)tipLogs).Select(tip => convertTip(tip)).ToArray();

            using (TestRunEventResultLog_Vector eventLogs = store.scriptRunEventResultLogs(scriptResult.scriptId()))
            {
                TestEvent[] events = ((IEnumerable<TestRunEventResultLog>)eventLogs).Select(testEvent => convertEvent(testEvent)).ToArray();
                // Returned as (events, tips), the reverse of the order they are read.
                return Tuple.Create(events, tips);
            }
        }
    }

    public static IEnumerable<SystemAlert> requestSystemEvents(DateTime retrievalDate, FSharpOption<datastore.EventDataStore> eventDataStore, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
    {
        Logger.Log.Trace("requestSystemEvents");
        string requestMessage = string.Format("System events requested since: {0:yyyy-MM-dd h:mm:ss tt} (UTC)", retrievalDate);
        Logger.Log.Info(requestMessage);
        telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushClientEvent(
            new Tuple<string, FSharpOption<string>, FSharpOption<string>>("start_request_system_events", null, FSharpOption<string>.Some(requestMessage))));

        AlertResultLog_Vector alertLogs = eventDataStore == null
            ? new AlertResultLog_Vector()
            : eventDataStore.Value.alertResultLogs(retrievalDate);

        string retrievedMessage = string.Format("Retrieved {0} alert result logs", alertLogs.Count);
        Logger.Log.Info(retrievedMessage);
        telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushClientEvent(
            new Tuple<string, FSharpOption<string>, FSharpOption<string>>("complete_request_system_events", null, FSharpOption<string>.Some(retrievedMessage))));

        // Lazy: populateSystemAlerts runs per log only when the caller enumerates, after the
        // completion telemetry has already been sent.
        return ((IEnumerable<AlertResultLog>)alertLogs).Select(resultLog => populateSystemAlerts(resultLog, eventDataStore));
    }
}
