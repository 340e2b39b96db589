/*
 * Exposes an event data store through versioned adapter interfaces and converts its records into
 * the V1 and V2 shapes by way of F# function objects. EventDataStoreAdapterImpl holds the store
 * and implements both interface versions. Its two V1 queries turn optional time bounds and an
 * optional limit into one matching store call, then pass each returned record through a converter
 * with Seq.map. The other nested FSharpFunc subclasses convert dates, strings, script logs and
 * alert logs, and the five alert mappers each carry their own store reference.
 */
using System;
using Microsoft.FSharp.Core;

public static partial class EventDataStoreAdapter {

  [System.Serializable]
  internal sealed partial class AlertTipV2Mapper : Microsoft.FSharp.Core.FSharpFunc<datastore.TipResultLog, IEventDataStoreAdapter.V2.AlertTipV2> {
    /// <summary>
    /// The DebuggerNonUserCode attribute on this and the other constructors makes a debugger step
    /// over them instead of stopping inside.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal AlertTipV2Mapper() {}
  }

  [System.Serializable]
  internal sealed partial class AlertKeyValuesMapper : Microsoft.FSharp.Core.FSharpFunc<datastore.AlertKeyValueResultLog, IEventDataStoreAdapter.V2.AlertKeyValuesV2> {
    /// <summary>
    /// A function object typed from the datastore key-value alert log to the V2 key-values record,
    /// built without arguments.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal AlertKeyValuesMapper() {}
  }

  [System.Serializable]
  public partial class EventDataStoreAdapterImpl : IEventDataStoreAdapter.V2.IEventDataStoreAdapterV2, IEventDataStoreAdapter.V1.IEventDataStoreAdapterV1 {
    /// <summary>
    /// Both V1 queries read this field and nothing here assigns it, so it must be set before either
    /// query is called; a null value makes them throw NullReferenceException.
    /// </summary>
    internal datastore.EventDataStore EventDataStore;

    /// <summary>
    /// Takes logs for one script id and picks one of four store overloads from the three options.
    /// Example: fromTime None, toTime Some t1 and limit None calls the three-argument form with
    /// DateTime.MinValue and t1.
    /// </summary>
    System.Collections.Generic.IEnumerable<IEventDataStoreAdapter.V1.TestRunResultLogV1> 
      IEventDataStoreAdapter.V1.IEventDataStoreAdapterV1.GetTestRunResultLog(long scriptId, FSharpOption<System.DateTime> fromTime, FSharpOption<System.DateTime> toTime, FSharpOption<int> limitResultsTo) {
      datastore.TestRunResultLog_Vector t212;
      // An absent FSharpOption arrives as null, so these null checks test for None. An end time or
      // a limit takes the windowed query, where a missing start or end leaves that side open.
      if (toTime != null || limitResultsTo != null) {
        // MinValue and MaxValue stand in for an open bound so that one windowed overload covers
        // every mix of present and absent times.
        var from = fromTime != null ? fromTime.Value : System.DateTime.MinValue;
        var to = toTime != null ? toTime.Value : System.DateTime.MaxValue;
        // The limit decides the arity. With a limit of Some 10 and no end time, the call gets
        // from, DateTime.MaxValue and 10.
        if (limitResultsTo == null) {
          t212 = EventDataStore.testRunResultLogs(scriptId, from, to);
        }
        else {
          t212 = EventDataStore.testRunResultLogs(scriptId, from, to, limitResultsTo.Value);
        }
      }
      else if (fromTime != null) {
        // A start time alone filters by the start time.
        t212 = EventDataStore.testRunResultLogs(scriptId, fromTime.Value);
      }
      else {
        // Without any filter or limit every log for the script is returned.
        t212 = EventDataStore.testRunResultLogs(scriptId);
      }
      // Seq.map is lazy, so the store query runs here but each record is converted only when the
      // caller enumerates, and again on each new enumeration.
      var t213 = Microsoft.FSharp.Collections.SeqModule.Map<datastore.TestRunResultLog, IEventDataStoreAdapter.V1.TestRunResultLogV1>(new EventDataStoreAdapter.TestRunResultLogConverter(), t212);
      
      return t213;
      
    }
    
    /// <summary>
    /// Same branching as the script query, but it is keyed by a test run id and reads event logs
    /// instead of run logs.
    /// </summary>
    System.Collections.Generic.IEnumerable<IEventDataStoreAdapter.V1.TestRunEventResultLogV1> 
      IEventDataStoreAdapter.V1.IEventDataStoreAdapterV1.GetTestRunEventResultLog(long testRunId, FSharpOption<System.DateTime> fromTime, FSharpOption<System.DateTime> toTime, FSharpOption<int> limitResultsTo) {
      datastore.TestRunEventResultLog_Vector t1ed;
      // Same option rules as the script query: an end time or a limit takes the windowed query
      // with any missing side left open, and None is tested as null.
      if (toTime != null || limitResultsTo != null) {
        var from = fromTime != null ? fromTime.Value : System.DateTime.MinValue;
        var to = toTime != null ? toTime.Value : System.DateTime.MaxValue;
        if (limitResultsTo == null) {
          t1ed = EventDataStore.testRunEventResultLogs(testRunId, from, to);
        }
        else {
          t1ed = EventDataStore.testRunEventResultLogs(testRunId, from, to, 
            limitResultsTo.Value);
        }
      }
      else if (fromTime != null) {
        // A start time alone filters by the start time.
        t1ed = EventDataStore.testRunEventResultLogs(testRunId, fromTime.Value);
      }
      else {
        // Without any filter or limit every event log for the run is returned.
        t1ed = EventDataStore.testRunEventResultLogs(testRunId);
      }
      // Conversion is deferred to enumeration here too, one TestRunEventResultLogConverter call
      // per record.
      var t1ee = Microsoft.FSharp.Collections.SeqModule.Map<datastore.TestRunEventResultLog, IEventDataStoreAdapter.V1.TestRunEventResultLogV1>(new EventDataStoreAdapter.TestRunEventResultLogConverter(), t1ed);
      
      return t1ee;
      
    }
  }
  
  /// <summary>
  /// Connects the store's run log type to the V1 record so Seq.map can take it as an F# function;
  /// it holds no state, and the query above builds a new one per call.
  /// </summary>
  [System.Serializable]
  internal sealed class TestRunResultLogConverter : Microsoft.FSharp.Core.FSharpFunc<datastore.TestRunResultLog, IEventDataStoreAdapter.V1.TestRunResultLogV1> {
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal TestRunResultLogConverter() {}
    
    /// <summary>
    /// Runs once per element while the mapped sequence is enumerated and returns whatever
    /// transformTestRunResultLog builds.
    /// </summary>
    public override IEventDataStoreAdapter.V1.TestRunResultLogV1 Invoke(datastore.TestRunResultLog trrl) {
      var t1c = EventDataStoreAdapter.transformTestRunResultLog(trrl);
      return t1c;
    }
  }
  
  /// <summary>
  /// The event log counterpart of TestRunResultLogConverter, used by GetTestRunEventResultLog.
  /// </summary>
  [System.Serializable]
  internal sealed class TestRunEventResultLogConverter : Microsoft.FSharp.Core.FSharpFunc<datastore.TestRunEventResultLog, IEventDataStoreAdapter.V1.TestRunEventResultLogV1> {
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal TestRunEventResultLogConverter() {}
    
    /// <summary>
    /// Called per element during enumeration, with the result coming from
    /// transformTestRunEventResultLog.
    /// </summary>
    public override IEventDataStoreAdapter.V1.TestRunEventResultLogV1 Invoke(datastore.TestRunEventResultLog trerl) {
      var t1c = EventDataStoreAdapter.transformTestRunEventResultLog(trerl);
      return t1c;
    }
  }
  
  [System.Serializable]
  internal sealed partial class DateTimeToOptionalTimePoint : Microsoft.FSharp.Core.FSharpFunc<System.DateTime, datastore.optionalTimePoint> {
    /// <summary>
    /// One of two function types with the same DateTime to optionalTimePoint signature; they are
    /// separate classes, so each can carry its own Invoke.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal DateTimeToOptionalTimePoint() {}
  }
  
  [System.Serializable]
  internal sealed partial class DateTimeToOptionalTimePointAlt : Microsoft.FSharp.Core.FSharpFunc<System.DateTime, datastore.optionalTimePoint> {
    /// <summary>
    /// Same signature as DateTimeToOptionalTimePoint, kept as its own type.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal DateTimeToOptionalTimePointAlt() {}
  }
  
  [System.Serializable]
  internal sealed partial class StringToOptionalStringFirst : Microsoft.FSharp.Core.FSharpFunc<string, Common.optionalString> {
    /// <summary>
    /// One of two function types from string to Common.optionalString.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal StringToOptionalStringFirst() {}
  }
  
  [System.Serializable]
  internal sealed partial class StringToOptionalStringSecond : Microsoft.FSharp.Core.FSharpFunc<string, Common.optionalString> {
    /// <summary>
    /// Second string to optionalString function type, separate from StringToOptionalStringFirst.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal StringToOptionalStringSecond() {}
  }
  
  [System.Serializable]
  internal sealed partial class ScriptResultLogV1Converter : Microsoft.FSharp.Core.FSharpFunc<datastore.ScriptResultLog, IEventDataStoreAdapter.V1.ScriptResultLogV1> {
    /// <summary>
    /// One of two function types from the store's script log to ScriptResultLogV1.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal ScriptResultLogV1Converter() {}
  }
  
  [System.Serializable]
  internal sealed partial class ScriptResultLogV1Mapper : Microsoft.FSharp.Core.FSharpFunc<datastore.ScriptResultLog, IEventDataStoreAdapter.V1.ScriptResultLogV1> {
    /// <summary>
    /// Same signature as ScriptResultLogV1Converter under a separate type.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal ScriptResultLogV1Mapper() {}
  }
  
  [System.Serializable]
  internal sealed partial class AlertResultToSystemAlertMapperOne : Microsoft.FSharp.Core.FSharpFunc<datastore.AlertResultLog, IEventDataStoreAdapter.V2.SystemAlertV2> {
    /// <summary>
    /// The store handed to the constructor is kept here for use while mapping; DebuggerBrowsable
    /// Never hides this public field from debugger variable views.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public datastore.EventDataStore EventDataStore;
    
    /// <summary>
    /// Requires a store at construction, unlike the stateless converters above.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal AlertResultToSystemAlertMapperOne(datastore.EventDataStore eds) {
      this.EventDataStore = eds;
    }
  }
  
  [System.Serializable]
  internal sealed partial class AlertResultToSystemAlertMapperTwo : Microsoft.FSharp.Core.FSharpFunc<datastore.AlertResultLog, IEventDataStoreAdapter.V2.SystemAlertV2> {
    /// <summary>
    /// Same layout as AlertResultToSystemAlertMapperOne: an alert log to SystemAlertV2 function
    /// that carries its own store field.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public datastore.EventDataStore EventDataStore;
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal AlertResultToSystemAlertMapperTwo(datastore.EventDataStore eds) {
      this.EventDataStore = eds;
    }
  }
  
  [System.Serializable]
  internal sealed partial class AlertResultToSystemAlertMapperThree : Microsoft.FSharp.Core.FSharpFunc<datastore.AlertResultLog, IEventDataStoreAdapter.V2.SystemAlertV2> {
    /// <summary>
    /// Third alert mapper, also built with a store that it keeps in this hidden field.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public datastore.EventDataStore EventDataStore;
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal AlertResultToSystemAlertMapperThree(datastore.EventDataStore eds) {
      this.EventDataStore = eds;
    }
  }
  
  [System.Serializable]
  internal sealed partial class AlertResultToSystemAlertMapperFour : Microsoft.FSharp.Core.FSharpFunc<datastore.AlertResultLog, IEventDataStoreAdapter.V2.SystemAlertV2> {
    /// <summary>
    /// Fourth alert mapper with the same store field and constructor shape.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public datastore.EventDataStore EventDataStore;
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal AlertResultToSystemAlertMapperFour(datastore.EventDataStore eds) {
      this.EventDataStore = eds;
    }
  }
  
  [System.Serializable]
  internal sealed partial class AlertResultToSystemAlertMapperFive : Microsoft.FSharp.Core.FSharpFunc<datastore.AlertResultLog, IEventDataStoreAdapter.V2.SystemAlertV2> {
    /// <summary>
    /// Fifth alert mapper; like the other four, it keeps the store passed in at construction.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    public datastore.EventDataStore EventDataStore;
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal AlertResultToSystemAlertMapperFive(datastore.EventDataStore eds) {
      this.EventDataStore = eds;
    }
  }
}
