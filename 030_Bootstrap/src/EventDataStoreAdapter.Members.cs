/*
 * Converts native datastore logs into the V1 and V2 records of the event-store adapter interface.
 * EventDataStoreAdapterImpl keeps the store it was built with and maps each query's results
 * through small function-object classes. These classes call the static transform methods. An alert
 * is expanded with its key/value and tip logs, fetched from the same store by alert id. The query
 * results are mapped lazily through SeqModule.Map, so conversion and those extra per-alert queries
 * run as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static IEventDataStoreAdapter.V1;
using static IEventDataStoreAdapter.V2;

// The event-store adapter's V2 queries and the record converters it uses.
public static partial class EventDataStoreAdapter
{
    /// <summary>
    /// Field-for-field copy; the V1 record keeps the log's field order.
    /// </summary>
    public static TestRunResultLogV1 transformTestRunResultLog(datastore.TestRunResultLog log) =>
        new TestRunResultLogV1(log.testRunId(), log.scriptId(), log.testName(), log.deviceType(), log.deviceName(), log.deviceGuid(), log.result(), log.startTime(), log.endTime());

    public static TestRunEventResultLogV1 transformTestRunEventResultLog(datastore.TestRunEventResultLog log) =>
        new TestRunEventResultLogV1(log.testRunId(), log.eventType(), log.code(), log.message(), log.time());

    /// <summary>
    /// Copies every script-log field, totalPasses included.
    /// </summary>
    internal static ScriptResultLogV1 transformScriptResultLog(datastore.ScriptResultLog log) =>
        new ScriptResultLogV1(log.scriptId(), log.guid(), log.name(), log.result(), log.startTime(), log.endTime(), log.totalPasses());

    /// <summary>
    /// Each alert causes two more store queries keyed by its alertId, both read into lists when
    /// this alert is converted.
    /// </summary>
    internal static SystemAlertV2 transformAlertResultLog(datastore.EventDataStore store, datastore.AlertResultLog alert) =>
        new SystemAlertV2(alert.type(), alert.guid(), alert.title(), alert.message(), alert.timeTriggered(),
            SeqModule.Map(new AlertKeyValuesMapper(), store.alertKeyValueResultLogs(alert.alertId())).ToList(),
            SeqModule.Map(new AlertTipV2Mapper(), store.alertTipResultLogs(alert.alertId())).ToList());

    public partial class EventDataStoreAdapterImpl
    {
        /// <summary>
        /// The store given here is the one every query below reads.
        /// </summary>
        public EventDataStoreAdapterImpl(datastore.EventDataStore eventDataStore) { EventDataStore = eventDataStore; }

        /// <summary>Script runs in the optional time window, newest first, at most limitResultsTo of them.</summary>
        public IEnumerable<ScriptResultLogV1> GetScriptResultLog(FSharpOption<DateTime> fromTime, FSharpOption<DateTime> toTime, FSharpOption<int> limitResultsTo)
        {
            // Some time becomes a bounded time point; None falls back to none(), meaning no lower
            // bound.
            datastore.optionalTimePoint from = OptionModule.DefaultValue(datastore.optionalTimePoint.none(), OptionModule.Map(new DateTimeToOptionalTimePoint(), fromTime));
            // Same conversion for the upper bound, so None leaves the window open-ended.
            datastore.optionalTimePoint to = OptionModule.DefaultValue(datastore.optionalTimePoint.none(), OptionModule.Map(new DateTimeToOptionalTimePointAlt(), toTime));
            // None means no limit; Some 20 caps the query at 20 logs.
            Common.optionalInt limit = limitResultsTo == null ? Common.optionalInt.none() : Common.optionalInt.makeOptional(limitResultsTo.Value);
            // The store query runs now, but each log is converted only as the caller enumerates
            // the result.
            return SeqModule.Map(new ScriptResultLogV1Converter(), EventDataStore.scriptResultLogs(from, to, limit));
        }

        /// <summary>
        /// Each alert is expanded, with its two extra queries, only when the caller reaches it
        /// during enumeration.
        /// </summary>
        public IEnumerable<SystemAlertV2> GetSystemAlerts(DateTime since) =>
            SeqModule.Map(new AlertResultToSystemAlertMapperOne(EventDataStore), EventDataStore.alertResultLogs(since));
    }

    internal sealed partial class AlertTipV2Mapper { public override AlertTipV2 Invoke(datastore.TipResultLog tip) => new AlertTipV2(tip.key(), tip.text()); }
    internal sealed partial class AlertKeyValuesMapper { public override AlertKeyValuesV2 Invoke(datastore.AlertKeyValueResultLog kv) => new AlertKeyValuesV2(kv.key(), kv.value()); }
    internal sealed partial class DateTimeToOptionalTimePoint { public override datastore.optionalTimePoint Invoke(DateTime time) => datastore.optionalTimePoint.makeOptional(time); }
    internal sealed partial class DateTimeToOptionalTimePointAlt { public override datastore.optionalTimePoint Invoke(DateTime time) => datastore.optionalTimePoint.makeOptional(time); }
    internal sealed partial class StringToOptionalStringFirst { public override Common.optionalString Invoke(string s) => Common.optionalString.makeOptional(s); }
    internal sealed partial class StringToOptionalStringSecond { public override Common.optionalString Invoke(string s) => Common.optionalString.makeOptional(s); }
    internal sealed partial class ScriptResultLogV1Converter { public override ScriptResultLogV1 Invoke(datastore.ScriptResultLog log) => transformScriptResultLog(log); }
    internal sealed partial class ScriptResultLogV1Mapper { public override ScriptResultLogV1 Invoke(datastore.ScriptResultLog log) => transformScriptResultLog(log); }
    internal sealed partial class AlertResultToSystemAlertMapperOne { public override SystemAlertV2 Invoke(datastore.AlertResultLog alert) => transformAlertResultLog(EventDataStore, alert); }
    internal sealed partial class AlertResultToSystemAlertMapperTwo { public override SystemAlertV2 Invoke(datastore.AlertResultLog alert) => transformAlertResultLog(EventDataStore, alert); }
    internal sealed partial class AlertResultToSystemAlertMapperThree { public override SystemAlertV2 Invoke(datastore.AlertResultLog alert) => transformAlertResultLog(EventDataStore, alert); }
    internal sealed partial class AlertResultToSystemAlertMapperFour { public override SystemAlertV2 Invoke(datastore.AlertResultLog alert) => transformAlertResultLog(EventDataStore, alert); }
    internal sealed partial class AlertResultToSystemAlertMapperFive { public override SystemAlertV2 Invoke(datastore.AlertResultLog alert) => transformAlertResultLog(EventDataStore, alert); }
}
