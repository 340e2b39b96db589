/*
 * Implements a facade that turns each IPhobos request into a call on one of a few collaborators:
 * the reaver engine, a state agent, a telemetry agent, an optional event datastore and an addon
 * orchestrator. The static properties read data-store paths and the app-state store from
 * Bootstrap.AppStateBootstrap each time they are used. The many small FSharpFunc subclasses are
 * function values handed to OptionModule, SeqModule, agent PostAndReply calls and async builders.
 * Notification callbacks are found by id (and version for toolbox ones), then started as
 * fire-and-forget asyncs whose exceptions are caught, logged and pushed to telemetry. When both V3
 * and V4 toolbox handlers match, V3 runs first and V4 runs after it whatever V3's outcome.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Phobos;
using TelemetryRecords;

[CompilationMapping(SourceConstructFlags.Module)]
public static partial class PhobosClass
{
  /// <summary>
  /// Wraps the expected path in a PathMatchPredicate, giving an option-returning function: Some
  /// unit when PhobosClass.MatchesPath accepts a candidate path, None otherwise. This shape lets
  /// callers use it as an F# partial match or with Option helpers.
  /// </summary>
  internal static FSharpFunc<FSharpOption<string>, FSharpOption<Unit>> MakePathMatchPredicate(string s)
  {
    var clo1 = new PathMatchPredicate(s);
    return clo1;
  }

  /// <summary>
  /// Nothing is cached here: each read goes straight to Bootstrap.AppStateBootstrap.DataStorePath,
  /// so the value can change between reads if the bootstrap's does.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Value)]
  public static FSharpOption<string> datastorePath
  {
    get
    {
      return Bootstrap.AppStateBootstrap.DataStorePath;
    }
  }

  /// <summary>
  /// Reads Bootstrap.AppStateBootstrap.ResolvedDataStorePath on every access; None means the
  /// bootstrap has no resolved path for the app-state store.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Value)]
  public static FSharpOption<string> appStateDbPath
  {
    get
    {
      return Bootstrap.AppStateBootstrap.ResolvedDataStorePath;
    }
  }

  /// <summary>
  /// Reads Bootstrap.AppStateBootstrap.ResolvedEventDataStorePath on every access; None means no
  /// resolved event-store path is available.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Value)]
  public static FSharpOption<string> eventDbPath
  {
    get
    {
      return Bootstrap.AppStateBootstrap.ResolvedEventDataStorePath;
    }
  }

  /// <summary>
  /// The app-state store as an option. The IPhobos members test it for null (None) or pass it
  /// through OptionModule.Iterate, so while the bootstrap has no store, adds and removes do nothing
  /// and queries return an empty sequence.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Value)]
  public static FSharpOption<datastore.AppStateDataStore> appState
  {
    get
    {
      return Bootstrap.AppStateBootstrap.AppStateStore;
    }
  }

  /// <summary>
  /// Exposes the bootstrap's CreatedAppStateStore option, read fresh on each access like the other
  /// properties here.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Value)]
  internal static FSharpOption<datastore.AppStateDataStore> PendingAppStateDataStore
  {
    get
    {
      return Bootstrap.AppStateBootstrap.CreatedAppStateStore;
    }
  }

  /// <summary>
  /// Option-returning predicate that holds one expected path and tests candidate paths against it
  /// through PhobosClass.MatchesPath.
  /// </summary>
  [Serializable]
  internal sealed class PathMatchPredicate : FSharpFunc<FSharpOption<string>, FSharpOption<Unit>>
  {
    /// <summary>
    /// The path every invocation compares against; set once in the constructor.
    /// </summary>
    public string ExpectedPath;

    [DebuggerNonUserCode]
    internal PathMatchPredicate(string expectedPath)
    {
      this.ExpectedPath = expectedPath;
    }

    /// <summary>
    /// F# represents both unit and None as null, so the two branches differ only by the Some
    /// wrapper: a match yields Some(null) and a mismatch yields null (None).
    /// </summary>
    public override FSharpOption<Unit> Invoke(FSharpOption<string> path)
    {
      if (PhobosClass.MatchesPath(path, ExpectedPath))
      {
        return FSharpOption<Unit>.Some((Unit)null);
      }
      else
      {
        return null;
      }
    }

  }

  /// <summary>
  /// Function value that maps a directory to the app-state database file inside it, via
  /// PathUtil.Combine with the fixed file name "appstate.db".
  /// </summary>
  [Serializable]
  internal sealed class AppStateDbPathResolver : FSharpFunc<string, FSharpOption<string>>
  {
    [DebuggerNonUserCode]
    internal AppStateDbPathResolver()
    {
    }

    /// <summary>
    /// The result is whatever option PathUtil.Combine returns; for a directory D this is Combine(D,
    /// "appstate.db"), passed on unchanged.
    /// </summary>
    public override FSharpOption<string> Invoke(string p)
    {
      FSharpOption<string> clo1 = PathUtil.Combine(p, "appstate.db");
      return clo1;
    }

  }

  /// <summary>
  /// Function value that maps a directory to the event database file inside it, via
  /// PathUtil.Combine with the fixed file name "event.db".
  /// </summary>
  [Serializable]
  internal sealed class EventDbPathResolver : FSharpFunc<string, FSharpOption<string>>
  {
    [DebuggerNonUserCode]
    internal EventDbPathResolver()
    {
    }

    /// <summary>
    /// Like the app-state resolver, it returns PathUtil.Combine's option unchanged, so a failed
    /// combine surfaces as the caller's None.
    /// </summary>
    public override FSharpOption<string> Invoke(string p)
    {
      FSharpOption<string> clo1 = PathUtil.Combine(p, "event.db");
      return clo1;
    }

  }

  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public partial class Phobos : IDisposable, PhobosInterface.IPhobos
  {
    /// <summary>
    /// Send function for telemetry messages. It is passed to the helper modules (diagnostics,
    /// system information, event store) and invoked here to push client events and callback
    /// exception details.
    /// </summary>
    internal FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Unit> telemetrySend;

    /// <summary>
    /// Telemetry agent wrapper. SetProxySettings posts to its agent directly, and
    /// RequestTelemetrySystemId queries it with a timed reply.
    /// </summary>
    internal PhobosTelemetry.TelemetryHelper.TelemetryAutoCancelAgent telemetry;

    /// <summary>
    /// Engine interface behind most requests: settings, locale, device tree, alerts, XML diag
    /// loggers, enumeration data, process launching and connection lifetime.
    /// </summary>
    internal reaver.IReaver reaver;

    /// <summary>
    /// State agent whose messages are created by the *ActionFactory function values; realtime
    /// start, pause and resume, reaver shutdown and the system-info guid request all go through
    /// PostAndReply on it and wait for its reply.
    /// </summary>
    internal FSharpx.Control.AutoCancelAgent<global::Phobos.PhobosState.PhobosStateAction> phobosState;

    /// <summary>
    /// Holds the optional alert, diagnostic and system-snapshot telemetry objects; Dispose releases
    /// whichever of the three are present.
    /// </summary>
    internal TelemetryRecords.NativeTracking nativeTracking;

    /// <summary>
    /// Optional event store. It is passed as-is to the EventDataStore helpers and to the addon
    /// orchestrator; when it is None, GetHistoricalSystemChanges returns None without calling
    /// anything.
    /// </summary>
    internal FSharpOption<datastore.EventDataStore> eventDatastore;

    /// <summary>
    /// Owns the loaded addon notifications and their callbacks; it also receives realtime results
    /// forwarded by RealtimeEventPoster, and it is the first thing disposed.
    /// </summary>
    internal AddonOrchestrator.OrchestratorState addonOrchestrator;

    /// <summary>
    /// Delegates the whole batch to Localization.requestStringLocalization, which uses the reaver
    /// to translate the records.
    /// </summary>
    IEnumerable<PhobosInterface.LocalizationRecord> PhobosInterface.IPhobos.LocalizeString(IEnumerable<PhobosInterface.LocalizationRecord> stringsToLocalize)
    {
      IEnumerable<PhobosInterface.LocalizationRecord> result = global::Phobos.Localization.requestStringLocalization(stringsToLocalize, this.reaver);
      return result;
    }

    /// <summary>
    /// OptionModule.Iterate runs the adder only when appState is Some, so with no app-state store
    /// the pairs are not written and nothing is reported to the caller.
    /// </summary>
    void PhobosInterface.IPhobos.AppStateDatastoreEntryAdd(IEnumerable<Tuple<string, string>> keyValPairs)
    {
      OptionModule.Iterate<datastore.AppStateDataStore>(new AppStateEntryAdder(keyValPairs), PhobosClass.appState);
    }

    /// <summary>
    /// Same pattern as the add: removal runs only when the app-state store exists; otherwise the
    /// call returns without effect.
    /// </summary>
    void PhobosInterface.IPhobos.AppStateDatastoreEntryRemove(IEnumerable<string> keysToRemove)
    {
      OptionModule.Iterate<datastore.AppStateDataStore>(new AppStateEntryRemover(keysToRemove), PhobosClass.appState);
    }

    IEnumerable<Tuple<string, FSharpOption<string>>> PhobosInterface.IPhobos.AppStateDatastoreEntryQuery(IEnumerable<string> keysToQuery)
    {
      // A null option is None: with no app-state store the query returns an empty sequence rather
      // than one entry per key.
      if (PhobosClass.appState == null)
      {
        return SeqModule.Empty<Tuple<string, FSharpOption<string>>>();
      }
      else
      {
        FSharpOption<datastore.AppStateDataStore> s = PhobosClass.appState;
        // Only reached with a store present, so reading .Value cannot hit None.
        IEnumerable<Tuple<string, FSharpOption<string>>> result = AppStateDatastore.requestAppStateQueryEntry(keysToQuery, s.Value);
        return result;
      }
    }

    /// <summary>
    /// Presence check done by SystemInformation.checkSystemInformationPresent, which also receives
    /// the telemetry send function.
    /// </summary>
    bool PhobosInterface.IPhobos.CheckSystemInformationPresent()
    {
      bool result = global::Phobos.SystemInformation.checkSystemInformationPresent(this.reaver, telemetrySend);
      return result;
    }

    /// <summary>
    /// The engine's system information: its device tree (None before an enumeration), its alerts,
    /// and the enumeration TTL in seconds from the engine setting "phobos"/"enumeration.ttl".
    /// </summary>
    SystemInformationRecords.FullSysInfo PhobosInterface.IPhobos.RequestFullSysInfo()
    {
      reaver.optionalDevice tree = this.reaver.deviceTree();
      // The TTL stays None unless the engine setting exists and parses as an integer under
      // NumberStyles.Integer with invariant culture: "300" gives Some(300), " -5 " gives Some(-5)
      // because surrounding whitespace and a leading sign are allowed, and "5m", "1,000" or an
      // empty value give None.
      FSharpOption<long> ttl = null;
      Common.optionalString ttlSetting = this.reaver.setting("phobos", "enumeration.ttl");
      if (ttlSetting.isPresent() && long.TryParse(ttlSetting.get(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out long seconds))
      {
        ttl = FSharpOption<long>.Some(seconds);
      }
      // An absent device tree maps to null (None); a present one is converted with
      // DeviceAndTestRecords.convertDevice. The alerts are copied into a List at call time, so
      // later engine changes do not show up in the returned record.
      return new SystemInformationRecords.FullSysInfo(tree.isPresent() ? FSharpOption<DeviceAndTestRecords.Device>.Some(DeviceAndTestRecords.convertDevice(tree.get())) : null,
        System.Linq.Enumerable.ToList(this.reaver.alerts()), ttl);
    }

    /// <summary>
    /// Abort goes through Diagnostics.abortDiagnostic with the reaver and telemetry send; its
    /// boolean is returned unchanged.
    /// </summary>
    bool PhobosInterface.IPhobos.AbortDiagnosticScript()
    {
      bool result = Diagnostics.abortDiagnostic(this.reaver, telemetrySend);
      return result;
    }

    /// <summary>
    /// Logs the requested language before the reaver call and the boolean result after it, so a
    /// failed locale change can be traced in the log.
    /// </summary>
    bool PhobosInterface.IPhobos.SetLanguage(string language)
    {
      EnumerationDataCache.Log.Debug("Setting locale language to: {0}", language);
      bool result = this.reaver.setLocale(language);
      EnumerationDataCache.Log.Debug("Reaver setLocale result: {0}", result);
      return result;
    }

    bool PhobosInterface.IPhobos.QueryAuthentication()
    {
      return this.reaver.checkAuthentication();
    }

    /// <summary>
    /// Settings.requestSettingResource resolves the queried records against the reaver.
    /// </summary>
    IEnumerable<PhobosInterface.SettingRecord> PhobosInterface.IPhobos.QuerySettings(IEnumerable<PhobosInterface.SettingRecord> settingsToQuery)
    {
      IEnumerable<PhobosInterface.SettingRecord> result = Settings.requestSettingResource(settingsToQuery, this.reaver);
      return result;
    }

    /// <summary>
    /// The reaver's registration result is logged at debug level and returned; nothing else is kept
    /// here.
    /// </summary>
    bool PhobosInterface.IPhobos.RegisterEnumObserver(reaver.IEnumerationObserver enumObs)
    {
      bool result = this.reaver.registerEnumerationObserver(enumObs);
      EnumerationDataCache.Log.Debug("Registered enumeration observer: {0}", result);
      return result;
    }

    void PhobosInterface.IPhobos.SetProxySettings(PhobosInterface.ProxyType proxyType, FSharpOption<PhobosInterface.ProxySettings> updatedProxySettings)
    {
      // A fresh Proxy is built on every call and posted in every case. Only a Manual type with
      // settings attached fills it in; any other type, and Manual without settings (which logs an
      // error), posts the empty proxy.
      Telemetry.Proxy proxy = new Telemetry.Proxy();
      if (proxyType.Tag == PhobosInterface.ProxyType.Tags.Manual)
      {
        if (updatedProxySettings == null)
        {
          EnumerationDataCache.Log.Error("Received SetProxySettings without any proxy message attached");
        }
        else
        {
          PhobosInterface.ProxySettings value = updatedProxySettings.Value;
          EnumerationDataCache.Log.Debug("Applying manual proxy settings to Phobos's Telemetry");
          // Tuple positions map as Item1 host, Item2 password, Item3 port, Item4 user name; each
          // F# option is converted to the engine's optional type, so None stays unset.
          proxy.Host = PhobosTelemetry.TelemetryHelper.optionStringToOptional(value.Item1);
          proxy.Password = PhobosTelemetry.TelemetryHelper.optionStringToOptional(value.Item2);
          proxy.Port = PhobosTelemetry.TelemetryHelper.optionUintToOptional(value.Item3);
          proxy.UserName = PhobosTelemetry.TelemetryHelper.optionStringToOptional(value.Item4);
        }
      }
      else
      {
        EnumerationDataCache.Log.Debug("Clearing proxy settings from ZENRILIN's Telemetry, Manual type was not specified");
      }
      PhobosTelemetry.TelemetryHelper.TelemetryAutoCancelAgent telemetryWrapper = telemetry;
      // Post queues the proxy message on the telemetry agent and returns at once without waiting
      // for it to be applied.
      telemetryWrapper.agent.Post(PhobosTelemetry.TelemetryHelper.TelemetryMsgs.NewSetProxy(proxy));
    }

    bool PhobosInterface.IPhobos.RegisterScriptObserver(reaver.IScriptObserver scriptObs)
    {
      // On success nothing else happens; only the failure path logs and sends telemetry.
      if (this.reaver.registerScriptObserver(scriptObs))
      {
        return true;
      }
      else
      {
        EnumerationDataCache.Log.Error("Error registering script observer");
        // Pushes a client event named "failure_start_diagnostic" with None in the middle field and
        // the failure text in the last, then reports false to the caller.
        telemetrySend.Invoke(PhobosTelemetry.TelemetryHelper.TelemetryMsgs.NewPushClientEvent(new Tuple<string, FSharpOption<string>, FSharpOption<string>>("failure_start_diagnostic", (FSharpOption<string>)null, FSharpOption<string>.Some("Error registering script observer"))));
        return false;
      }
    }

    bool PhobosInterface.IPhobos.RunDiagnosticScript(FSharpFunc<global::Phobos.Reaver.ScriptObserver.ScriptObserverResults, Unit> callback, FSharpOption<string> xml, FSharpOption<string> deviceId, FSharpOption<int> parentId)
    {
      // A single script: the callback receives the observer results, and deviceId and parentId are
      // optional.
      bool result = Diagnostics.requestStartDiagnostic(callback, xml, deviceId, parentId, this.reaver, telemetrySend);
      return result;
    }

    bool PhobosInterface.IPhobos.RunDiagnosticScriptsAsMerged(FSharpFunc<global::Phobos.Reaver.ScriptObserver.ScriptObserverResults, Unit> callback, IEnumerable<string> xmlScripts, FSharpOption<string> deviceId, FSharpOption<int> parentId)
    {
      // Several XML scripts are handed over as one batch to
      // Diagnostics.requestStartDiagnosticSpec, with the same callback and target options as the
      // single-script form.
      bool result = Diagnostics.requestStartDiagnosticSpec(callback, xmlScripts, deviceId, parentId, this.reaver, telemetrySend);
      return result;
    }

    bool PhobosInterface.IPhobos.StartRealTimeSystemInformation(FSharpFunc<global::Phobos.Reaver.RealtimeObserver.RealtimeObserverResults, Unit> callback)
    {
      EnumerationDataCache.Log.Info("Requesting realtime start");
      var  orchestrator = addonOrchestrator;
      // Pairs the caller's callback with a function that forwards RealtimeAddonResults to the
      // addon orchestrator; both live in the AddonRealtimeObserver given to the state agent.
      var  func = new RealtimeEventPoster(orchestrator);
      global::Phobos.Reaver.RealtimeObserver.AddonRealtimeObserver realtimeObs = new global::Phobos.Reaver.RealtimeObserver.AddonRealtimeObserver(callback, func);
      // PostAndReply with a null timeout waits with no time limit until the state agent replies on
      // the channel inside the StartRealtime message.
      bool result = phobosState.PostAndReply<bool>(new StartRealtimeActionFactory(realtimeObs), (FSharpOption<int>)null);
      return result;
    }

    bool PhobosInterface.IPhobos.PauseRealTimeSystemInformation()
    {
      // Like start, this blocks until the state agent answers the PauseRealtime message.
      bool result = phobosState.PostAndReply<bool>(new PauseRealtimeActionFactory(), (FSharpOption<int>)null);
      return result;
    }

    bool PhobosInterface.IPhobos.ResumeRealTimeSystemInformation()
    {
      // Blocks until the state agent answers the ResumeRealtime message.
      bool result = phobosState.PostAndReply<bool>(new ResumeRealtimeActionFactory(), (FSharpOption<int>)null);
      return result;
    }

    bool PhobosInterface.IPhobos.ShutdownReaverConnection()
    {
      // Shutdown goes through the state agent rather than calling the reaver directly, so it is
      // queued behind any earlier state messages.
      bool result = phobosState.PostAndReply<bool>(new ShutdownReaverActionFactory(), (FSharpOption<int>)null);
      return result;
    }

    IEnumerable<PhobosInterface.ScanDetails> PhobosInterface.IPhobos.GetSystemScans(DateTime retrievalDate, bool includeEventsAndTips)
    {
      // The event-store option is passed through; how None is handled is up to
      // EventDataStore.requestSystemScan.
      IEnumerable<PhobosInterface.ScanDetails> result = EventDataStore.requestSystemScan(retrievalDate, includeEventsAndTips, eventDatastore);
      return result;
    }

    FSharpOption<PhobosInterface.ScanDetails> PhobosInterface.IPhobos.GetSystemScanByGuid(string scriptGuid, bool includeEventsAndTips)
    {
      // Looks up one scan by script guid; a missing scan comes back as None from the helper.
      FSharpOption<PhobosInterface.ScanDetails> result = EventDataStore.requestSystemScanByGuid(scriptGuid, includeEventsAndTips, eventDatastore);
      return result;
    }

    IEnumerable<SystemInformationRecords.SystemAlert> PhobosInterface.IPhobos.GetSystemEvents(DateTime retrievalDate)
    {
      // Unlike the scan queries, this helper also receives the telemetry send function.
      IEnumerable<SystemInformationRecords.SystemAlert> result = EventDataStore.requestSystemEvents(retrievalDate, eventDatastore, telemetrySend);
      return result;
    }

    bool PhobosInterface.IPhobos.RequestSystemIdleCheck()
    {
      EnumerationDataCache.Log.Info("SystemIdleCheck request received");
      // The idle check result is logged both ways and returned unchanged.
      bool systemIdle = this.reaver.checkSystemIdle();
      EnumerationDataCache.Log.Info("SystemIdleCheck returned: {0}", systemIdle);
      return systemIdle;
    }

    bool PhobosInterface.IPhobos.RequestScriptRunning()
    {
      EnumerationDataCache.Log.Info("ScriptRunning request received");
      // The running-script flag comes straight from the reaver and is logged before return.
      bool isScriptRunning = this.reaver.scriptRunning();
      EnumerationDataCache.Log.Info("Script running returned: {0}", isScriptRunning);
      return isScriptRunning;
    }

    SystemInformationRecords.SystemChanges PhobosInterface.IPhobos.GetSystemChanges(DateTime fromDate, DateTime toDate)
    {
      // Live diffs between fromDate and toDate, computed through the reaver rather than the event
      // store.
      SystemInformationRecords.SystemChanges result = global::Phobos.SystemInformation.getAllProfilerSnapshotDiffs(this.reaver, fromDate, toDate, telemetrySend);
      return result;
    }

    FSharpOption<SystemInformationRecords.SystemChanges> PhobosInterface.IPhobos.GetHistoricalSystemChanges(DateTime fromDate, DateTime toDate)
    {
      // OptionModule.Map runs HistoricalChangesQuery only when the event store exists; without one
      // the result is None rather than an empty change set.
      FSharpOption<SystemInformationRecords.SystemChanges> result = OptionModule.Map<datastore.EventDataStore, SystemInformationRecords.SystemChanges>(new HistoricalChangesQuery(this, fromDate, toDate), eventDatastore);
      return result;
    }

    bool PhobosInterface.IPhobos.ApplyXmlDiagLoggerWithFilter(SystemInformationRecords.XMLDiagLoggerFilter xmlDiagLoggerFilter)
    {
      EnumerationDataCache.Log.Info("ApplyXmlDiagloggerWithFilter request received");
      EnumerationDataCache.Log.Debug("Appender base filter: {0}", (object)xmlDiagLoggerFilter.FileNameBaseFilter);
      EnumerationDataCache.Log.Debug("Appender sysinfo filter: {0}", (object)xmlDiagLoggerFilter.FileNameSysinfoFilter);
      EnumerationDataCache.Log.Debug("Appender filter output: {0}", xmlDiagLoggerFilter.FileNameOutputXML);
      // The (object) cast tests the F# option for null (None); an absent base or sysinfo filter is
      // passed to the reaver as an empty string, while the output file name and the
      // internal-properties flag pass through unchanged.
      string arg00 = ((object)xmlDiagLoggerFilter.FileNameBaseFilter != null ? xmlDiagLoggerFilter.FileNameBaseFilter.Value : "");
      string arg1 = ((object)xmlDiagLoggerFilter.FileNameSysinfoFilter != null ? xmlDiagLoggerFilter.FileNameSysinfoFilter.Value : "");
      bool flag = this.reaver.applyXmlDiagLogAppender(arg00, arg1, xmlDiagLoggerFilter.FileNameOutputXML, xmlDiagLoggerFilter.IncludeInternalProperties);
      EnumerationDataCache.Log.Info("Applied XmlDiagLogAppender result: {0}", flag);
      bool result = flag;
      return result;
    }

    bool PhobosInterface.IPhobos.RemoveAllXmlDiagLoggers()
    {
      EnumerationDataCache.Log.Info("RemoveAllXmlDiagloggers request received");
      // Removes every XML diag appender the reaver has applied; the result is logged at info level
      // and returned.
      bool flag = this.reaver.removeAllAppliedXmlDiagLogAppenders();
      EnumerationDataCache.Log.Info("Removed all applied XmlDiagLogAppenders result: {0}", flag);
      bool result = flag;
      return result;
    }

    bool PhobosInterface.IPhobos.FlushXmlDiagLoggers()
    {
      EnumerationDataCache.Log.Info("FlushXmlDiagloggers request received");
      // Flush result from the reaver is logged at info level and returned unchanged.
      bool flag = this.reaver.flushXmlDiagLogAppenders();
      EnumerationDataCache.Log.Info("Flushed XmlDiagLogAppenders result: {0}", flag);
      bool result = flag;
      return result;
    }

    void PhobosInterface.IPhobos.FlushEnumerationData()
    {
      EnumerationDataCache.Log.Info("FlushEnumerationData request received");
      // The steps run in a fixed sequence (abort, clear, close, collect) and none stops the next:
      // only the clear result is checked, and a failure there just logs a warning.
      this.reaver.abortCurrentScript();
      if (!this.reaver.clearEnumerationData())
      {
        EnumerationDataCache.Log.Warn("Could not clear enumeration data");
      }
      // The close result is logged but not returned, since this method returns nothing.
      bool flag = this.reaver.closeConnection();
      EnumerationDataCache.Log.Debug("Close connection result from Reaver: {0}", flag);
      // Forces a full garbage collection on the calling thread before returning.
      GC.Collect();
      EnumerationDataCache.Log.Debug("Reaver completed clearing enumeration data");
    }

    string PhobosInterface.IPhobos.RequestTelemetrySystemId()
    {
      EnumerationDataCache.Log.Info("TelemetrySystemId request received");
      FSharpOption<FSharpOption<Telemetry.SQLiteDatabaseAndRecordBufferProvider>> dataBase;
      PhobosTelemetry.TelemetryHelper.TelemetryAutoCancelAgent telemetryWrapper = telemetry;
      // Two option layers decide the result. The outer is None when the telemetry agent does not
      // reply within 5000 ms; the inner is None when the agent has no database provider;
      // SystemIdExtractor can add a third None when the provider has no system id. All three cases
      // end as null.
      var  clo1 = new GetDatabaseProviderMessageFactory();
      FSharpOption<int> timeout = FSharpOption<int>.Some(5000);
      dataBase = telemetryWrapper.agent.TryPostAndReply<FSharpOption<Telemetry.SQLiteDatabaseAndRecordBufferProvider>>(clo1, timeout);
      if (dataBase != null)
      {
        FSharpOption<Telemetry.SQLiteDatabaseAndRecordBufferProvider> database = dataBase.Value;
        var  clo2 = new SystemIdExtractor();
        // Bind runs SystemIdExtractor only on a present provider, and DefaultValue turns any None
        // into a null string.
        string result = OptionModule.DefaultValue<string>((string)null, OptionModule.Bind<Telemetry.SQLiteDatabaseAndRecordBufferProvider, string>(clo2, database));
        return result;
      }
      else
      {
        return null;
      }
    }

    ProxyGuidRecords.ProxyGuidResources PhobosInterface.IPhobos.RequestProxyGuidResources(ProxyGuidRecords.ProxyGuidResources proxyGuidResources)
    {
      // Resolution uses both the reaver and the app-state option, so a missing store is passed
      // down rather than checked here.
      ProxyGuidRecords.ProxyGuidResources result = ProxyGuidResolver.getProxyResources(this.reaver, PhobosClass.appState, proxyGuidResources);
      return result;
    }

    IEnumerable<Tuple<string, string>> PhobosInterface.IPhobos.RequestProxyGuidResolve(ProxyGuidRecords.ProxyGuidResources proxyGuidResources, FSharpList<string> guidToResolve)
    {
      FSharpAsync<IEnumerable<Tuple<string, string>>> proxyGuidToLocation = ProxyGuidResolver.resolveProxyGuidBatchAsync(proxyGuidResources, guidToResolve, this.reaver, PhobosClass.appState);
      // RunSynchronously blocks the calling thread until the batch resolves, with no timeout and
      // no cancellation token.
      IEnumerable<Tuple<string, string>> result = FSharpAsync.RunSynchronously<IEnumerable<Tuple<string, string>>>(proxyGuidToLocation, (FSharpOption<int>)null, (FSharpOption<CancellationToken>)null);
      return result;
    }

    bool PhobosInterface.IPhobos.CacheEnumerationData(long? enumerationCacheTTL)
    {
      EnumerationDataCache.Log.Info("CacheEnumerationData request received");
      // The engine's saved enumeration data is converted to an F# option; None means the reaver
      // produced nothing to cache.
      reaver.optionalVectorUint8 res = this.reaver.saveEnumerationData();
      EnumerationDataCache.Log.Debug("Reaver completed cached enumeration data request");
      FSharpOption<Common.VectorUint8> cacheVector = global::Phobos.Helper.optionalVectorUint8ToOption(res);
      var  clo1 = new GetSystemInfoGuidActionFactory();
      // The system-info guid is fetched from the state agent before the data is checked, so this
      // blocking request happens even when nothing will be stored.
      FSharpOption<Guid> updatedSystemInfoGuid = phobosState.PostAndReply<FSharpOption<Guid>>(clo1, (FSharpOption<int>)null);
      // Storing needs both cached data and an app-state store; either one missing only logs at
      // info level.
      if (cacheVector != null)
      {
        if (PhobosClass.appState != null)
        {
          datastore.AppStateDataStore appStateDatastore = PhobosClass.appState.Value;
          Common.VectorUint8 cache = cacheVector.Value;
          // The optional guid, the bytes, the store, the caller's TTL and telemetry send all go to
          // EnumerationDataCache.storeEnumerationCache.
          EnumerationDataCache.storeEnumerationCache(updatedSystemInfoGuid, cache, appStateDatastore, enumerationCacheTTL, telemetrySend);
        }
        else
        {
          EnumerationDataCache.Log.Info("Enumeration cache data or appstate not available, not storing enumeration cache to appstate");
        }
      }
      else
      {
        EnumerationDataCache.Log.Info("Enumeration cache data or appstate not available, not storing enumeration cache to appstate");
      }
      // The result reflects only whether the reaver produced data: with data but no app-state
      // store nothing is stored, yet true is returned.
      bool result = !(cacheVector == null);
      EnumerationDataCache.Log.Info("CacheEnumerationData request complete");
      return result;
    }

    IEnumerable<Tuple<string, ScriptObserverRecords.ScriptSpec>> PhobosInterface.IPhobos.RequestScriptSpecsFromScriptProviders(IEnumerable<PhobosInterface.ScriptProvider> scriptSpecs)
    {
      // Each script provider is resolved through the reaver into a (string, ScriptSpec) pair by
      // Diagnostics.requestScriptSpecs.
      IEnumerable<Tuple<string, ScriptObserverRecords.ScriptSpec>> result = Diagnostics.requestScriptSpecs(this.reaver, scriptSpecs, telemetrySend);
      return result;
    }

    bool PhobosInterface.IPhobos.TerminationRequest()
    {
      EnumerationDataCache.Log.Info("Termination request received...");
      // The only action taken is closing the reaver connection; its result is logged and returned.
      bool result = this.reaver.closeConnection();
      EnumerationDataCache.Log.Info("Reaver close connection returned: {0}", result);
      EnumerationDataCache.Log.Info("Issuing cancel");
      return result;
    }

    FSharpOption<NotificationRecords.Notifications> PhobosInterface.IPhobos.QueryAllNotification(PhobosInterface.CertStoreLocation certStoreLoc)
    {
      // On the UWP variant the request returns None without touching the orchestrator.
      if (PhobosClass.variantIsUWP(this.reaver))
      {
        EnumerationDataCache.Log.Info("UWP variant detected, ignoring notification request");
        return null;
      }
      else
      {
        var  notifications = this.addonOrchestrator.GetNotifications();
        // The orchestrator's tuple holds V1 in Item1, V2 in Item2, V3 toolbox in Item3 and V4
        // toolbox in Item4; the later reads follow the same layout.
        IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4> v4TipData = notifications.Item4;
        IEnumerable<Addon.Interfaces.V3.IToolboxCustomNotificationV3> v3TipData = notifications.Item3;
        IEnumerable<AddonCommon.TriggeredNotificationV2> v2TorritixNotifications = notifications.Item2;
        IEnumerable<AddonCommon.TriggeredNotificationV1> v1TorritixNotifications = notifications.Item1;
        // Reloading from disk happens only when all four collections are empty; IsEmpty checks
        // each in turn and stops at the first non-empty one.
        if (SeqModule.IsEmpty<AddonCommon.TriggeredNotificationV1>(v1TorritixNotifications) && SeqModule.IsEmpty<AddonCommon.TriggeredNotificationV2>(v2TorritixNotifications) && SeqModule.IsEmpty<Addon.Interfaces.V3.IToolboxCustomNotificationV3>(v3TipData) && SeqModule.IsEmpty<Addon.Interfaces.V4.IToolboxCustomNotificationV4>(v4TipData))
        {
          EnumerationDataCache.Log.Debug("No notifications are currently loaded, loading any on disk.");
          // Loads addons already on disk (no download step here), using the event store and
          // certificate store location, then reads the notifications again.
          this.addonOrchestrator.LoadAddons(eventDatastore, certStoreLoc);
          var  diskNotifications = this.addonOrchestrator.GetNotifications();
          IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4> diskV4TipData = diskNotifications.Item4;
          IEnumerable<Addon.Interfaces.V3.IToolboxCustomNotificationV3> diskV3TipData = diskNotifications.Item3;
          IEnumerable<AddonCommon.TriggeredNotificationV2> diskV2TorritixNotifications = diskNotifications.Item2;
          IEnumerable<AddonCommon.TriggeredNotificationV1> diskV1TorritixNotifications = diskNotifications.Item1;
          var  clo1 = new QueryNotificationV1Mapper();
          // SeqModule.Map is lazy, so each record is converted when the caller enumerates the
          // result, not here.
          IEnumerable<NotificationRecords.TorritixNotificationV1> v1 = SeqModule.Map<AddonCommon.TriggeredNotificationV1, NotificationRecords.TorritixNotificationV1>(clo1, diskV1TorritixNotifications);
          var  clo2 = new QueryNotificationV2Mapper();
          IEnumerable<NotificationRecords.TorritixNotificationV2> v2 = SeqModule.Map<AddonCommon.TriggeredNotificationV2, NotificationRecords.TorritixNotificationV2>(clo2, diskV2TorritixNotifications);
          var  clo3 = new QueryToolboxV3Mapper();
          IEnumerable<NotificationRecords.CustomToolboxNotificationV3> v3 = SeqModule.Map<Addon.Interfaces.V3.IToolboxCustomNotificationV3, NotificationRecords.CustomToolboxNotificationV3>(clo3, diskV3TipData);
          var  clo4 = new QueryToolboxV4Mapper();
          IEnumerable<NotificationRecords.CustomToolboxNotificationV4> v4 = SeqModule.Map<Addon.Interfaces.V4.IToolboxCustomNotificationV4, NotificationRecords.CustomToolboxNotificationV4>(clo4, diskV4TipData);
          // Some is returned even if the disk load still found nothing, giving four empty
          // sequences rather than None.
          return FSharpOption<NotificationRecords.Notifications>.Some(new NotificationRecords.Notifications(v1, v2, v3, v4));
        }
        else
        {
          var  clo1 = new QueryAllNotificationV1Mapper();
          IEnumerable<NotificationRecords.TorritixNotificationV1> v1 = SeqModule.Map<AddonCommon.TriggeredNotificationV1, NotificationRecords.TorritixNotificationV1>(clo1, v1TorritixNotifications);
          var  clo2 = new QueryAllNotificationV2Mapper();
          IEnumerable<NotificationRecords.TorritixNotificationV2> v2 = SeqModule.Map<AddonCommon.TriggeredNotificationV2, NotificationRecords.TorritixNotificationV2>(clo2, v2TorritixNotifications);
          var  clo3 = new QueryAllToolboxV3Mapper();
          IEnumerable<NotificationRecords.CustomToolboxNotificationV3> v3 = SeqModule.Map<Addon.Interfaces.V3.IToolboxCustomNotificationV3, NotificationRecords.CustomToolboxNotificationV3>(clo3, v3TipData);
          var  clo4 = new QueryAllToolboxV4Mapper();
          IEnumerable<NotificationRecords.CustomToolboxNotificationV4> v4 = SeqModule.Map<Addon.Interfaces.V4.IToolboxCustomNotificationV4, NotificationRecords.CustomToolboxNotificationV4>(clo4, v4TipData);
          // The loaded sets are mapped the same way as in the disk branch; only the source
          // collections differ.
          return FSharpOption<NotificationRecords.Notifications>.Some(new NotificationRecords.Notifications(v1, v2, v3, v4));
        }
      }
    }

    FSharpOption<NotificationRecords.Notifications> PhobosInterface.IPhobos.ForceResyncQueryAllNotifications(bool downloadedAllowed, PhobosInterface.CertStoreLocation certStoreLoc)
    {
      // UWP builds skip the resync entirely and return None.
      if (PhobosClass.variantIsUWP(this.reaver))
      {
        EnumerationDataCache.Log.Info("UWP variant detected, ignoring notification request");
        return null;
      }
      else
      {
        // The resync downloads (if downloadedAllowed) and loads addons on every call, whatever is
        // loaded now, using app state, the event store and the certificate store location.
        this.addonOrchestrator.DownloadAndLoadAddons(downloadedAllowed, PhobosClass.appState, eventDatastore, certStoreLoc);
        var  notifications = this.addonOrchestrator.GetNotifications();
        IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4> v4TipData = notifications.Item4;
        IEnumerable<Addon.Interfaces.V3.IToolboxCustomNotificationV3> v3TipData = notifications.Item3;
        IEnumerable<AddonCommon.TriggeredNotificationV2> v2TorritixNotifications = notifications.Item2;
        IEnumerable<AddonCommon.TriggeredNotificationV1> v1TorritixNotifications = notifications.Item1;
        var  clo1 = new ForceResyncNotificationV1Mapper();
        IEnumerable<NotificationRecords.TorritixNotificationV1> v1 = SeqModule.Map<AddonCommon.TriggeredNotificationV1, NotificationRecords.TorritixNotificationV1>(clo1, v1TorritixNotifications);
        var  clo2 = new ForceResyncNotificationV2Mapper();
        IEnumerable<NotificationRecords.TorritixNotificationV2> v2 = SeqModule.Map<AddonCommon.TriggeredNotificationV2, NotificationRecords.TorritixNotificationV2>(clo2, v2TorritixNotifications);
        var  clo3 = new ForceResyncToolboxV3Mapper();
        IEnumerable<NotificationRecords.CustomToolboxNotificationV3> v3 = SeqModule.Map<Addon.Interfaces.V3.IToolboxCustomNotificationV3, NotificationRecords.CustomToolboxNotificationV3>(clo3, v3TipData);
        var  clo4 = new ForceResyncToolboxV4Mapper();
        IEnumerable<NotificationRecords.CustomToolboxNotificationV4> v4 = SeqModule.Map<Addon.Interfaces.V4.IToolboxCustomNotificationV4, NotificationRecords.CustomToolboxNotificationV4>(clo4, v4TipData);
        // Like QueryAllNotification this always wraps the four mapped sequences in Some once past
        // the UWP check.
        return FSharpOption<NotificationRecords.Notifications>.Some(new NotificationRecords.Notifications(v1, v2, v3, v4));
      }
    }

    void PhobosInterface.IPhobos.ProcessAddons(bool downloadAllowed, PhobosInterface.CertStoreLocation certStoreLoc)
    {
      EnumerationDataCache.Log.Info("Processing Addons...");
      // Same orchestrator call as the forced resync, without reading or returning the resulting
      // notifications.
      this.addonOrchestrator.DownloadAndLoadAddons(downloadAllowed, PhobosClass.appState, eventDatastore, certStoreLoc);
    }

    void PhobosInterface.IPhobos.CancelAddons()
    {
      EnumerationDataCache.Log.Info("CancelAddons request received");
      // Cancellation is handed to the orchestrator; its effect on running work is decided there.
      this.addonOrchestrator.Cancel();
    }

    void PhobosInterface.IPhobos.PushNotificationEvent(string notificationId, FSharpMap<string, string> parameters)
    {
      // The parameter count is logged alongside the id to help match events to notifications.
      EnumerationDataCache.Log.Info("Received notification event for id '{0}', number of parameters: {1}", (object)notificationId, (object)parameters.Count);
      var  notifications = this.addonOrchestrator.GetNotifications();
      IEnumerable<AddonCommon.TriggeredNotificationV2> v2TorritixNotifications = notifications.Item2;
      IEnumerable<AddonCommon.TriggeredNotificationV1> v1TorritixNotifications = notifications.Item1;
      var  clo1 = new ToV1CallbackTuple();
      // V1 candidates are narrowed to their notification objects, filtered by case-insensitive id,
      // and the first match becomes a (handler, id, version) tuple; because SeqModule is lazy, the
      // search stops at that first match.
      FSharpOption<Tuple<FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>, string, int>> v1Match = OptionModule.Map<AddOn.Interfaces.V1.ITorritixNotificationV1, Tuple<FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>, string, int>>(clo1, SeqModule.TryHead<AddOn.Interfaces.V1.ITorritixNotificationV1>(SeqModule.Filter<AddOn.Interfaces.V1.ITorritixNotificationV1>(new MatchV1NotificationId(notificationId), SeqModule.Map<AddonCommon.TriggeredNotificationV1, AddOn.Interfaces.V1.ITorritixNotificationV1>(new TriggeredV1ToNotification(), v1TorritixNotifications))));
      var  clo3 = new ToV2CallbackTuple();
      FSharpOption<Tuple<FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>, string, int>> v2Match = OptionModule.Map<Addon.Interfaces.V2.ITorritixNotificationV2, Tuple<FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>, string, int>>(clo3, SeqModule.TryHead<Addon.Interfaces.V2.ITorritixNotificationV2>(SeqModule.Filter<Addon.Interfaces.V2.ITorritixNotificationV2>(new MatchV2NotificationId(notificationId), SeqModule.Map<AddonCommon.TriggeredNotificationV2, Addon.Interfaces.V2.ITorritixNotificationV2>(new TriggeredV2ToNotification(), v2TorritixNotifications))));
      // OptionModule.OrElse(ifNone, option) returns its second argument when that is Some, so a V1
      // match wins; the V2 match is used only when no V1 notification has the id. If both have id
      // "abc", the V1 handler runs.
      var  match = OptionModule.OrElse<Tuple<FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>, string, int>>(v2Match, v1Match);
      var  clo5 = new KeyValueToTuple();
      // Map entries become (key, value) tuples lazily; the handler sees them when it enumerates
      // the parameters.
      IEnumerable<Tuple<string, string>> listOfParams = SeqModule.Map<KeyValuePair<string, string>, Tuple<string, string>>(clo5, parameters);
      if (match != null)
      {
        Tuple<FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>, string, int> found = match.Value;
        int version = found.Item3;
        string id = found.Item2;
        FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>> handleCallbackAsync = found.Item1;
        // Delay defers calling the handler until the async starts, and Start runs it in the
        // background, so this method returns before the callback runs; failures are logged by the
        // RunCallbackV1Async chain instead of thrown here.
        var  computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new RunCallbackV1Async(this, listOfParams, version, id, handleCallbackAsync));
        FSharpAsync.Start(computation, (FSharpOption<CancellationToken>)null);
      }
      else
      {
        // With no V1 or V2 match the parameters are dropped and only an info log records the id.
        EnumerationDataCache.Log.Info("There are no notifications loaded with the id '{0}'. Discarding callback information.", notificationId);
      }
    }

    void PhobosInterface.IPhobos.RequestTelemetryUiView(TelemetryRecords.TelemetryView telemetryView)
    {
      EnumerationDataCache.Log.Info("Telemetry UI view request received");
      // Only the view's Item1 and Item3 are used: Item1 is passed first to the View constructor
      // and Item3 becomes the optional DLL version; the other two View fields are sent empty.
      Common.optionalString dllVersion = PhobosTelemetry.TelemetryHelper.optionStringToOptional(telemetryView.Item3);
      Telemetry.View view = new Telemetry.View(telemetryView.Item1, dllVersion, Common.optionalUint32.none(), Common.optionalString.none());
      // Sent through telemetrySend, like other telemetry messages built here.
      telemetrySend.Invoke(PhobosTelemetry.TelemetryHelper.TelemetryMsgs.NewPushView(view));
    }

    void PhobosInterface.IPhobos.PushToolboxNotificationEvent(string notificationId, int notificationVersion, string eventName, FSharpMap<string, string> parameters)
    {
      var  clo1 = new KeyValueToTupleParams();
      // Parameters are turned into tuples lazily, like in PushNotificationEvent.
      IEnumerable<Tuple<string, string>> parameterList = SeqModule.Map<KeyValuePair<string, string>, Tuple<string, string>>(clo1, parameters);
      var  notifications = this.addonOrchestrator.GetNotifications();
      IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4> v4TipData = notifications.Item4;
      IEnumerable<Addon.Interfaces.V3.IToolboxCustomNotificationV3> v3TipData = notifications.Item3;
      var  clo3 = new ToV3CallbackTuple();
      // A toolbox match needs the id (case-insensitive) and then the exact version; for example id
      // "TIP" with version 2 matches a V3 notification "tip" version 2 but not "tip" version 3.
      // Only the first match is kept.
      FSharpOption<Tuple<FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>>, string, int>> v3Match = OptionModule.Map<Addon.Interfaces.V3.IToolboxCustomNotificationV3, Tuple<FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>>, string, int>>(clo3, SeqModule.TryHead<Addon.Interfaces.V3.IToolboxCustomNotificationV3>(SeqModule.Filter<Addon.Interfaces.V3.IToolboxCustomNotificationV3>(new MatchV3Version(notificationVersion), SeqModule.Filter<Addon.Interfaces.V3.IToolboxCustomNotificationV3>(new MatchV3NotificationId(notificationId), v3TipData))));
      var  clo5 = new ToV4CallbackTuple();
      // V4 uses the same id-then-version selection, done independently of the V3 result.
      FSharpOption<Tuple<FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>>, string, int>> v4Match = OptionModule.Map<Addon.Interfaces.V4.IToolboxCustomNotificationV4, Tuple<FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>>, string, int>>(clo5, SeqModule.TryHead<Addon.Interfaces.V4.IToolboxCustomNotificationV4>(SeqModule.Filter<Addon.Interfaces.V4.IToolboxCustomNotificationV4>(new MatchV4Version(notificationVersion), SeqModule.Filter<Addon.Interfaces.V4.IToolboxCustomNotificationV4>(new MatchV4NotificationId(notificationId), v4TipData))));
      if (v3Match != null)
      {
        int versionV3 = v3Match.Value.Item3;
        string idV3 = v3Match.Value.Item2;
        FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>> handleCallbackAsyncV3 = v3Match.Value.Item1;
        // With both versions present, one async runs the V3 handler and then the V4 handler in
        // sequence, each with the same event name and parameters.
        if (v4Match != null)
        {
          int versionV4 = v4Match.Value.Item3;
          string idV4 = v4Match.Value.Item2;
          FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>> handleCallbacksAsyncV4 = v4Match.Value.Item1;
          var  computation2 = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new RunCallbacksV3ThenV4Async(this, eventName, parameterList, versionV4, versionV3, idV4, idV3, handleCallbacksAsyncV4, handleCallbackAsyncV3));
          FSharpAsync.Start(computation2, (FSharpOption<CancellationToken>)null);
        }
        else
        {
          // Only V3 matched: a single-handler run whose failures are logged with the V3 id and
          // version.
          var  computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new RunCallbackV3Async(this, eventName, parameterList, versionV3, idV3, handleCallbackAsyncV3));
          FSharpAsync.Start(computation, (FSharpOption<CancellationToken>)null);
        }
      }
      else
      {
        if (v4Match != null)
        {
          int versionV4 = v4Match.Value.Item3;
          string idV4 = v4Match.Value.Item2;
          FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>> handleCallbackAsyncV4 = v4Match.Value.Item1;
          // Only V4 matched: it goes through the same single-handler runner as V3, which depends
          // only on the handler, id and version it is given.
          var  computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new RunCallbackV3Async(this, eventName, parameterList, versionV4, idV4, handleCallbackAsyncV4));
          FSharpAsync.Start(computation, (FSharpOption<CancellationToken>)null);
        }
        else
        {
          // No toolbox notification has this id and version, so the event is dropped after an info
          // log.
          EnumerationDataCache.Log.Info("There are no notifications loaded with the id '{0}'. Discarding callback information.", notificationId);
        }
      }
    }

    FSharpOption<reaver.Version> PhobosInterface.IPhobos.GetReaverVersion()
    {
      // The reaver's optional version is converted to an F# option; None means the engine reported
      // none.
      FSharpOption<reaver.Version> result = global::Phobos.Helper.optionalVersionToOption(this.reaver.version());
      return result;
    }

    void PhobosInterface.IPhobos.RunWithUserImpersonationAsync(string absolutePath, string[] arguments, FSharpOption<int> parentPid)
    {
      // The client process id is set synchronously, before argument checking and before the async
      // launch is queued; (uint) on a negative pid wraps, for example -1 becomes 4294967295.
      if (parentPid != null)
      {
        int pid = parentPid.Value;
        this.reaver.setClientProcessId((uint)pid);
      }
      Common.String_Vector varray = new Common.String_Vector();
      if (arguments == null)
      {
        // A null argument array throws here, after any client process id has been set, and before
        // any launch is queued.
        throw new ArgumentNullException("array");
      }
      // Arguments are copied in order into the engine's string vector, which the async launch
      // captures.
      for (int index = 0; index < arguments.Length; index = index + 1)
      {
        varray.Add(arguments[index]);
      }
      var  clo1 = new RunUserImpersonationAsync(this, absolutePath, varray);
      var  computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(clo1);
      // Fire-and-forget: the method returns as soon as the launch is queued, and the reaver call's
      // outcome is not reported to the caller.
      FSharpAsync.Start(computation, (FSharpOption<CancellationToken>)null);
    }

    void PhobosInterface.IPhobos.runExecutableAsProcessUser(uint procPID, bool elevated, string absolutePath, string[] arguments)
    {
      Common.String_Vector varray = new Common.String_Vector();
      if (arguments == null)
      {
        // Null arguments throw before any async work is queued.
        throw new ArgumentNullException("array");
      }
      for (int index = 0; index < arguments.Length; index = index + 1)
      {
        varray.Add(arguments[index]);
      }
      var  clo1 = new RunProcessUserAsync(this, procPID, elevated, absolutePath, varray);
      var  computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(clo1);
      // Fire-and-forget, like RunWithUserImpersonationAsync; procPID and elevated are passed to
      // the reaver as given.
      FSharpAsync.Start(computation, (FSharpOption<CancellationToken>)null);
    }

    PhobosInterface.Locale PhobosInterface.IPhobos.GetLocale()
    {
      reaver.ILocale current = this.reaver.locale();
      // Copies the three parts of the engine's current locale into the interface record.
      return new PhobosInterface.Locale(current.language(), current.customer(), current.variant());
    }

    void IDisposable.Dispose()
    {
      ((IDisposable)this.addonOrchestrator).Dispose();
      var  alertSnapshot = nativeTracking.AlertSnapshot;
      var  clo1 = new AlertTelemetryDisposer();
      OptionModule.Iterate<NativeTracking.AlertTelemetry>(clo1, alertSnapshot);
      var  diagnosticSnapshot = nativeTracking.DiagnosticSnapshot;
      var  clo2 = new DiagnosticTelemetryDisposer();
      OptionModule.Iterate<NativeTracking.DiagnosticTelemetry>(clo2, diagnosticSnapshot);
      var  systemSnapshot = nativeTracking.SystemSnapshot;
      var  clo3 = new SystemSnapshotTelemetryDisposer();
      OptionModule.Iterate<NativeTracking.SystemSnapshotTelemetry>(clo3, systemSnapshot);
    }

  }

  /// <summary>
  /// Turns the telemetry agent into a plain send function; each call queues one message with Post
  /// and returns without waiting.
  /// </summary>
  [Serializable]
  internal sealed class TelemetryPoster : FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Unit>
  {
    /// <summary>
    /// The wrapper whose agent receives every message passed to Invoke.
    /// </summary>
    public PhobosTelemetry.TelemetryHelper.TelemetryAutoCancelAgent telemetryWrapper;

    [DebuggerNonUserCode]
    internal TelemetryPoster(PhobosTelemetry.TelemetryHelper.TelemetryAutoCancelAgent telemetryWrapper)
    {
      this.telemetryWrapper = telemetryWrapper;
    }

    public override Unit Invoke(PhobosTelemetry.TelemetryHelper.TelemetryMsgs message)
    {
      telemetryWrapper.agent.Post(message);
      return null;
    }

  }

  /// <summary>
  /// Identity function on an optional telemetry object, returning its argument unchanged.
  /// </summary>
  [Serializable]
  internal sealed class OptionalTelemetryIdentity : FSharpFunc<FSharpOption<Telemetry.ITelemetry>, FSharpOption<Telemetry.ITelemetry>>
  {
    [DebuggerNonUserCode]
    internal OptionalTelemetryIdentity()
    {
    }

    public override FSharpOption<Telemetry.ITelemetry> Invoke(FSharpOption<Telemetry.ITelemetry> x)
    {
      return x;
    }

  }

  /// <summary>
  /// Builds a GetTelemetry message around the reply channel that PostAndReply supplies, so the
  /// telemetry agent can answer with its optional ITelemetry.
  /// </summary>
  [Serializable]
  internal sealed class GetTelemetryMessageFactory : FSharpFunc<FSharpAsyncReplyChannel<FSharpOption<Telemetry.ITelemetry>>, PhobosTelemetry.TelemetryHelper.TelemetryMsgs>
  {
    [DebuggerNonUserCode]
    internal GetTelemetryMessageFactory()
    {
    }

    public override PhobosTelemetry.TelemetryHelper.TelemetryMsgs Invoke(FSharpAsyncReplyChannel<FSharpOption<Telemetry.ITelemetry>> rc)
    {
      return PhobosTelemetry.TelemetryHelper.TelemetryMsgs.NewGetTelemetry(rc);
    }

  }

  /// <summary>
  /// Creates an AlertTelemetry from a telemetry object and the captured reaver; note the
  /// constructor takes the telemetry first.
  /// </summary>
  [Serializable]
  internal sealed class AlertTelemetryFactory : FSharpFunc<Telemetry.ITelemetry, NativeTracking.AlertTelemetry>
  {
    public reaver.IReaver reaver;

    [DebuggerNonUserCode]
    internal AlertTelemetryFactory(reaver.IReaver reaver)
    {
      this.reaver = reaver;
    }

    public override NativeTracking.AlertTelemetry Invoke(Telemetry.ITelemetry t)
    {
      return new NativeTracking.AlertTelemetry(t, this.reaver);
    }

  }

  /// <summary>
  /// Creates a DiagnosticTelemetry from the captured reaver and a telemetry object; this
  /// constructor takes the reaver first, the reverse of AlertTelemetry.
  /// </summary>
  [Serializable]
  internal sealed class DiagnosticTelemetryFactory : FSharpFunc<Telemetry.ITelemetry, NativeTracking.DiagnosticTelemetry>
  {
    public reaver.IReaver reaver;

    [DebuggerNonUserCode]
    internal DiagnosticTelemetryFactory(reaver.IReaver reaver)
    {
      this.reaver = reaver;
    }

    public override NativeTracking.DiagnosticTelemetry Invoke(Telemetry.ITelemetry t)
    {
      return new NativeTracking.DiagnosticTelemetry(this.reaver, t);
    }

  }

  /// <summary>
  /// Wraps a strategy in Some; used as the binder in ParseSnapshotStrategy.
  /// </summary>
  [Serializable]
  internal sealed class WrapStrategyOption : FSharpFunc<NativeTracking.BundleSnapshotGenStrategy, FSharpOption<NativeTracking.BundleSnapshotGenStrategy>>
  {
    [DebuggerNonUserCode]
    internal WrapStrategyOption()
    {
    }

    public override FSharpOption<NativeTracking.BundleSnapshotGenStrategy> Invoke(NativeTracking.BundleSnapshotGenStrategy strategy)
    {
      return FSharpOption<NativeTracking.BundleSnapshotGenStrategy>.Some(strategy);
    }

  }

  [Serializable]
  internal sealed class ParseSnapshotStrategy : FSharpFunc<string, FSharpOption<NativeTracking.BundleSnapshotGenStrategy>>
  {
    [DebuggerNonUserCode]
    internal ParseSnapshotStrategy()
    {
    }

    /// <summary>
    /// BundleSnapshotGenStrategy.create may return null; OfObj turns null into None and Bind with
    /// WrapStrategyOption re-wraps a non-null result, so a name gives Some(strategy) or None.
    /// </summary>
    public override FSharpOption<NativeTracking.BundleSnapshotGenStrategy> Invoke(string strategyName)
    {
      var  clo1 = new WrapStrategyOption();
      return OptionModule.Bind<NativeTracking.BundleSnapshotGenStrategy, NativeTracking.BundleSnapshotGenStrategy>(clo1, OptionModule.OfObj<NativeTracking.BundleSnapshotGenStrategy>(NativeTracking.BundleSnapshotGenStrategy.create(strategyName)));
    }

  }

  /// <summary>
  /// Function value that points both the app-state store and the event store at the same root
  /// directory.
  /// </summary>
  [Serializable]
  internal sealed class DataStorePathSetter : FSharpFunc<string, Unit>
  {
    [DebuggerNonUserCode]
    internal DataStorePathSetter()
    {
    }

    public override Unit Invoke(string p)
    {
      // Logged before the settings change, so the path shows up even if a setter fails.
      EnumerationDataCache.Log.Info("Setting up root datastore path to: {0}", p);
      datastore.DataStoreSettings.setAppStateDataStorePath(p);
      datastore.DataStoreSettings.setEventDataStorePath(p);
      return null;
    }

  }

  /// <summary>
  /// Converts int to uint with a plain cast: in the default unchecked context, -1 becomes
  /// 4294967295 instead of throwing.
  /// </summary>
  [Serializable]
  internal sealed class IntToUintConverter : FSharpFunc<int, uint>
  {
    [DebuggerNonUserCode]
    internal IntToUintConverter()
    {
    }

    public override uint Invoke(int value)
    {
      return (uint)value;
    }

  }

  /// <summary>
  /// Action run by OptionModule.Iterate on the app-state store; it holds the pairs to add.
  /// </summary>
  [Serializable]
  internal sealed class AppStateEntryAdder : FSharpFunc<datastore.AppStateDataStore, Unit>
  {
    public IEnumerable<Tuple<string, string>> keyValPairs;

    [DebuggerNonUserCode]
    internal AppStateEntryAdder(IEnumerable<Tuple<string, string>> keyValPairs)
    {
      this.keyValPairs = keyValPairs;
    }

    public override Unit Invoke(datastore.AppStateDataStore appState)
    {
      // The pairs are passed as the caller gave them; whether a key can appear twice is decided by
      // AppStateDatastore.requestAppStateAddEntry.
      AppStateDatastore.requestAppStateAddEntry(keyValPairs, appState);
      return null;
    }

  }

  /// <summary>
  /// Action run by OptionModule.Iterate on the app-state store; it holds the keys to remove.
  /// </summary>
  [Serializable]
  internal sealed class AppStateEntryRemover : FSharpFunc<datastore.AppStateDataStore, Unit>
  {
    public IEnumerable<string> keysToRemove;

    [DebuggerNonUserCode]
    internal AppStateEntryRemover(IEnumerable<string> keysToRemove)
    {
      this.keysToRemove = keysToRemove;
    }

    public override Unit Invoke(datastore.AppStateDataStore appState)
    {
      AppStateDatastore.requestAppStateRemoveEntry(keysToRemove, appState);
      return null;
    }

  }

  /// <summary>
  /// Identity function on reaver alerts.
  /// </summary>
  [Serializable]
  internal sealed class AlertIdentity : FSharpFunc<reaver.IAlert, reaver.IAlert>
  {
    [DebuggerNonUserCode]
    internal AlertIdentity()
    {
    }

    public override reaver.IAlert Invoke(reaver.IAlert x)
    {
      return x;
    }

  }

  /// <summary>
  /// Adapts DeviceAndTestRecords.convertDevice into a function value for mapping engine devices to
  /// device records.
  /// </summary>
  [Serializable]
  internal sealed class DeviceConverter : FSharpFunc<reaver.IDevice, DeviceAndTestRecords.Device>
  {
    [DebuggerNonUserCode]
    internal DeviceConverter()
    {
    }

    public override DeviceAndTestRecords.Device Invoke(reaver.IDevice device)
    {
      return DeviceAndTestRecords.convertDevice(device);
    }

  }

  /// <summary>
  /// Forwards each realtime addon result to the orchestrator it captured when realtime was started.
  /// </summary>
  [Serializable]
  internal sealed class RealtimeEventPoster : FSharpFunc<global::Phobos.Reaver.RealtimeObserver.RealtimeAddonResults, Unit>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public AddonOrchestrator.OrchestratorState objectArg;

    [DebuggerNonUserCode]
    internal RealtimeEventPoster(AddonOrchestrator.OrchestratorState objectArg)
    {
      this.objectArg = objectArg;
    }

    public override Unit Invoke(global::Phobos.Reaver.RealtimeObserver.RealtimeAddonResults results)
    {
      objectArg.PostRealtimeEvent(results);
      return null;
    }

  }

  /// <summary>
  /// Builds the StartRealtime state message from the reply channel PostAndReply supplies and the
  /// observer captured at construction.
  /// </summary>
  [Serializable]
  internal sealed class StartRealtimeActionFactory : FSharpFunc<FSharpAsyncReplyChannel<bool>, global::Phobos.PhobosState.PhobosStateAction>
  {
    public global::Phobos.Reaver.RealtimeObserver.AddonRealtimeObserver realtimeObs;

    [DebuggerNonUserCode]
    internal StartRealtimeActionFactory(global::Phobos.Reaver.RealtimeObserver.AddonRealtimeObserver realtimeObs)
    {
      this.realtimeObs = realtimeObs;
    }

    public override global::Phobos.PhobosState.PhobosStateAction Invoke(FSharpAsyncReplyChannel<bool> rc)
    {
      return global::Phobos.PhobosState.PhobosStateAction.NewStartRealtime(rc, realtimeObs);
    }

  }

  /// <summary>
  /// Builds a PauseRealtime message around the reply channel; the agent's bool answer is what
  /// PauseRealTimeSystemInformation returns.
  /// </summary>
  [Serializable]
  internal sealed class PauseRealtimeActionFactory : FSharpFunc<FSharpAsyncReplyChannel<bool>, global::Phobos.PhobosState.PhobosStateAction>
  {
    [DebuggerNonUserCode]
    internal PauseRealtimeActionFactory()
    {
    }

    public override global::Phobos.PhobosState.PhobosStateAction Invoke(FSharpAsyncReplyChannel<bool> rc)
    {
      return global::Phobos.PhobosState.PhobosStateAction.NewPauseRealtime(rc);
    }

  }

  /// <summary>
  /// Builds a ResumeRealtime message around the reply channel for the state agent.
  /// </summary>
  [Serializable]
  internal sealed class ResumeRealtimeActionFactory : FSharpFunc<FSharpAsyncReplyChannel<bool>, global::Phobos.PhobosState.PhobosStateAction>
  {
    [DebuggerNonUserCode]
    internal ResumeRealtimeActionFactory()
    {
    }

    public override global::Phobos.PhobosState.PhobosStateAction Invoke(FSharpAsyncReplyChannel<bool> rc)
    {
      return global::Phobos.PhobosState.PhobosStateAction.NewResumeRealtime(rc);
    }

  }

  /// <summary>
  /// Builds a ShutdownReaver message; the agent's reply is the result of ShutdownReaverConnection.
  /// </summary>
  [Serializable]
  internal sealed class ShutdownReaverActionFactory : FSharpFunc<FSharpAsyncReplyChannel<bool>, global::Phobos.PhobosState.PhobosStateAction>
  {
    [DebuggerNonUserCode]
    internal ShutdownReaverActionFactory()
    {
    }

    public override global::Phobos.PhobosState.PhobosStateAction Invoke(FSharpAsyncReplyChannel<bool> rc)
    {
      return global::Phobos.PhobosState.PhobosStateAction.NewShutdownReaver(rc);
    }

  }

  /// <summary>
  /// Computes historical diffs for one date range against the event store passed in by
  /// OptionModule.Map.
  /// </summary>
  [Serializable]
  internal sealed class HistoricalChangesQuery : FSharpFunc<datastore.EventDataStore, SystemInformationRecords.SystemChanges>
  {
    /// <summary>
    /// The reaver is read through this owner when Invoke runs, not copied when the query is
    /// created.
    /// </summary>
    public PhobosClass.Phobos Owner;

    public DateTime fromDate;

    public DateTime toDate;

    [DebuggerNonUserCode]
    internal HistoricalChangesQuery(PhobosClass.Phobos owner, DateTime fromDate, DateTime toDate)
    {
      this.Owner = owner;
      this.fromDate = fromDate;
      this.toDate = toDate;
    }

    public override SystemInformationRecords.SystemChanges Invoke(datastore.EventDataStore db)
    {
      return global::Phobos.SystemInformation.getAllHistoricalProfilerSnapshotDiffs(db, this.Owner.reaver, fromDate, toDate);
    }

  }

  /// <summary>
  /// Wraps the reply channel in a GetDatabaseAndRecordBufferProvider message; TryPostAndReply
  /// supplies the channel and applies the 5000 ms timeout.
  /// </summary>
  [Serializable]
  internal sealed class GetDatabaseProviderMessageFactory : FSharpFunc<FSharpAsyncReplyChannel<FSharpOption<Telemetry.SQLiteDatabaseAndRecordBufferProvider>>, PhobosTelemetry.TelemetryHelper.TelemetryMsgs>
  {
    [DebuggerNonUserCode]
    internal GetDatabaseProviderMessageFactory()
    {
    }

    public override PhobosTelemetry.TelemetryHelper.TelemetryMsgs Invoke(FSharpAsyncReplyChannel<FSharpOption<Telemetry.SQLiteDatabaseAndRecordBufferProvider>> rc)
    {
      return PhobosTelemetry.TelemetryHelper.TelemetryMsgs.NewGetDatabaseAndRecordBufferProvider(rc);
    }

  }

  /// <summary>
  /// Reads the provider's system id and converts the engine's optional string to an F# option, so a
  /// missing id becomes None.
  /// </summary>
  [Serializable]
  internal sealed class SystemIdExtractor : FSharpFunc<Telemetry.SQLiteDatabaseAndRecordBufferProvider, FSharpOption<string>>
  {
    [DebuggerNonUserCode]
    internal SystemIdExtractor()
    {
    }

    public override FSharpOption<string> Invoke(Telemetry.SQLiteDatabaseAndRecordBufferProvider db)
    {
      return PhobosTelemetry.TelemetryHelper.optionalStringToOption(db.systemId());
    }

  }

  /// <summary>
  /// Wraps the reply channel in a GetSystemInfoGuid message; the agent answers with an optional
  /// Guid.
  /// </summary>
  [Serializable]
  internal sealed class GetSystemInfoGuidActionFactory : FSharpFunc<FSharpAsyncReplyChannel<FSharpOption<Guid>>, global::Phobos.PhobosState.PhobosStateAction>
  {
    [DebuggerNonUserCode]
    internal GetSystemInfoGuidActionFactory()
    {
    }

    public override global::Phobos.PhobosState.PhobosStateAction Invoke(FSharpAsyncReplyChannel<FSharpOption<Guid>> rc)
    {
      return global::Phobos.PhobosState.PhobosStateAction.NewGetSystemInfoGuid(rc);
    }

  }

  /// <summary>
  /// Appends each string it is called with to the captured engine string vector, in call order.
  /// </summary>
  [Serializable]
  internal sealed class StringListAdder : FSharpFunc<string, Unit>
  {
    public Common.String_Vector Targets;

    [DebuggerNonUserCode]
    internal StringListAdder(Common.String_Vector targets)
    {
      this.Targets = targets;
    }

    public override Unit Invoke(string value)
    {
      this.Targets.Add(value);
      return null;
    }

  }

  /// <summary>
  /// Maps a triggered V1 notification for the disk-load branch: Item1 and Item2 pass through, Item3
  /// supplies HTML, title, short text and category, then Item5 is passed before Item4.
  /// </summary>
  [Serializable]
  internal sealed class QueryNotificationV1Mapper : FSharpFunc<AddonCommon.TriggeredNotificationV1, NotificationRecords.TorritixNotificationV1>
  {
    [DebuggerNonUserCode]
    internal QueryNotificationV1Mapper()
    {
    }

    public override NotificationRecords.TorritixNotificationV1 Invoke(AddonCommon.TriggeredNotificationV1 tn)
    {
      NotificationRecords.TorritixNotificationV1 result = new NotificationRecords.TorritixNotificationV1(tn.Item1, tn.Item2, tn.Item3.Html(), tn.Item3.Title(), tn.Item3.ShortText(), tn.Item3.Category, tn.Item5, tn.Item4);
      return result;
    }

  }

  /// <summary>
  /// V2 counterpart of the V1 mapper, with the same field order, including Item5 before Item4.
  /// </summary>
  [Serializable]
  internal sealed class QueryNotificationV2Mapper : FSharpFunc<AddonCommon.TriggeredNotificationV2, NotificationRecords.TorritixNotificationV2>
  {
    [DebuggerNonUserCode]
    internal QueryNotificationV2Mapper()
    {
    }

    public override NotificationRecords.TorritixNotificationV2 Invoke(AddonCommon.TriggeredNotificationV2 tn)
    {
      NotificationRecords.TorritixNotificationV2 result = new NotificationRecords.TorritixNotificationV2(tn.Item1, tn.Item2, tn.Item3.Html(), tn.Item3.Title(), tn.Item3.ShortText(), tn.Item3.Category, tn.Item5, tn.Item4);
      return result;
    }

  }

  /// <summary>
  /// Copies a V3 toolbox notification into a record field by field, setting the type to Custom for
  /// every item.
  /// </summary>
  [Serializable]
  internal sealed class QueryToolboxV3Mapper : FSharpFunc<Addon.Interfaces.V3.IToolboxCustomNotificationV3, NotificationRecords.CustomToolboxNotificationV3>
  {
    [DebuggerNonUserCode]
    internal QueryToolboxV3Mapper()
    {
    }

    public override NotificationRecords.CustomToolboxNotificationV3 Invoke(Addon.Interfaces.V3.IToolboxCustomNotificationV3 tn)
    {
      NotificationRecords.CustomToolboxNotificationV3 result = new NotificationRecords.CustomToolboxNotificationV3(tn.Id, tn.Version, tn.ToastDescription, tn.ToastTitle, tn.Title, tn.HTML, tn.Status, tn.DisplayDate, NotificationRecords.ToolboxNotificationType.Custom, tn.Level, tn.Category, tn.ShortDescription, tn.Rank);
      return result;
    }

  }

  /// <summary>
  /// V4 counterpart of the V3 mapper; the fields and the fixed Custom type match.
  /// </summary>
  [Serializable]
  internal sealed class QueryToolboxV4Mapper : FSharpFunc<Addon.Interfaces.V4.IToolboxCustomNotificationV4, NotificationRecords.CustomToolboxNotificationV4>
  {
    [DebuggerNonUserCode]
    internal QueryToolboxV4Mapper()
    {
    }

    public override NotificationRecords.CustomToolboxNotificationV4 Invoke(Addon.Interfaces.V4.IToolboxCustomNotificationV4 tn)
    {
      NotificationRecords.CustomToolboxNotificationV4 result = new NotificationRecords.CustomToolboxNotificationV4(tn.Id, tn.Version, tn.ToastDescription, tn.ToastTitle, tn.Title, tn.HTML, tn.Status, tn.DisplayDate, NotificationRecords.ToolboxNotificationType.Custom, tn.Level, tn.Category, tn.ShortDescription, tn.Rank);
      return result;
    }

  }

  /// <summary>
  /// Used when notifications were already loaded; it maps exactly like QueryNotificationV1Mapper,
  /// Item5 before Item4.
  /// </summary>
  [Serializable]
  internal sealed class QueryAllNotificationV1Mapper : FSharpFunc<AddonCommon.TriggeredNotificationV1, NotificationRecords.TorritixNotificationV1>
  {
    [DebuggerNonUserCode]
    internal QueryAllNotificationV1Mapper()
    {
    }

    public override NotificationRecords.TorritixNotificationV1 Invoke(AddonCommon.TriggeredNotificationV1 tn)
    {
      NotificationRecords.TorritixNotificationV1 result = new NotificationRecords.TorritixNotificationV1(tn.Item1, tn.Item2, tn.Item3.Html(), tn.Item3.Title(), tn.Item3.ShortText(), tn.Item3.Category, tn.Item5, tn.Item4);
      return result;
    }

  }

  /// <summary>
  /// Maps already-loaded V2 notifications with the same field order as the other V2 mappers.
  /// </summary>
  [Serializable]
  internal sealed class QueryAllNotificationV2Mapper : FSharpFunc<AddonCommon.TriggeredNotificationV2, NotificationRecords.TorritixNotificationV2>
  {
    [DebuggerNonUserCode]
    internal QueryAllNotificationV2Mapper()
    {
    }

    public override NotificationRecords.TorritixNotificationV2 Invoke(AddonCommon.TriggeredNotificationV2 tn)
    {
      NotificationRecords.TorritixNotificationV2 result = new NotificationRecords.TorritixNotificationV2(tn.Item1, tn.Item2, tn.Item3.Html(), tn.Item3.Title(), tn.Item3.ShortText(), tn.Item3.Category, tn.Item5, tn.Item4);
      return result;
    }

  }

  /// <summary>
  /// Maps already-loaded V3 toolbox notifications, type fixed to Custom.
  /// </summary>
  [Serializable]
  internal sealed class QueryAllToolboxV3Mapper : FSharpFunc<Addon.Interfaces.V3.IToolboxCustomNotificationV3, NotificationRecords.CustomToolboxNotificationV3>
  {
    [DebuggerNonUserCode]
    internal QueryAllToolboxV3Mapper()
    {
    }

    public override NotificationRecords.CustomToolboxNotificationV3 Invoke(Addon.Interfaces.V3.IToolboxCustomNotificationV3 tn)
    {
      NotificationRecords.CustomToolboxNotificationV3 result = new NotificationRecords.CustomToolboxNotificationV3(tn.Id, tn.Version, tn.ToastDescription, tn.ToastTitle, tn.Title, tn.HTML, tn.Status, tn.DisplayDate, NotificationRecords.ToolboxNotificationType.Custom, tn.Level, tn.Category, tn.ShortDescription, tn.Rank);
      return result;
    }

  }

  /// <summary>
  /// Maps already-loaded V4 toolbox notifications, type fixed to Custom.
  /// </summary>
  [Serializable]
  internal sealed class QueryAllToolboxV4Mapper : FSharpFunc<Addon.Interfaces.V4.IToolboxCustomNotificationV4, NotificationRecords.CustomToolboxNotificationV4>
  {
    [DebuggerNonUserCode]
    internal QueryAllToolboxV4Mapper()
    {
    }

    public override NotificationRecords.CustomToolboxNotificationV4 Invoke(Addon.Interfaces.V4.IToolboxCustomNotificationV4 tn)
    {
      NotificationRecords.CustomToolboxNotificationV4 result = new NotificationRecords.CustomToolboxNotificationV4(tn.Id, tn.Version, tn.ToastDescription, tn.ToastTitle, tn.Title, tn.HTML, tn.Status, tn.DisplayDate, NotificationRecords.ToolboxNotificationType.Custom, tn.Level, tn.Category, tn.ShortDescription, tn.Rank);
      return result;
    }

  }

  /// <summary>
  /// Maps V1 notifications after a forced resync; same field layout as the query mappers.
  /// </summary>
  [Serializable]
  internal sealed class ForceResyncNotificationV1Mapper : FSharpFunc<AddonCommon.TriggeredNotificationV1, NotificationRecords.TorritixNotificationV1>
  {
    [DebuggerNonUserCode]
    internal ForceResyncNotificationV1Mapper()
    {
    }

    public override NotificationRecords.TorritixNotificationV1 Invoke(AddonCommon.TriggeredNotificationV1 tn)
    {
      NotificationRecords.TorritixNotificationV1 result = new NotificationRecords.TorritixNotificationV1(tn.Item1, tn.Item2, tn.Item3.Html(), tn.Item3.Title(), tn.Item3.ShortText(), tn.Item3.Category, tn.Item5, tn.Item4);
      return result;
    }

  }

  /// <summary>
  /// Maps V2 notifications after a forced resync; same field layout as the query mappers.
  /// </summary>
  [Serializable]
  internal sealed class ForceResyncNotificationV2Mapper : FSharpFunc<AddonCommon.TriggeredNotificationV2, NotificationRecords.TorritixNotificationV2>
  {
    [DebuggerNonUserCode]
    internal ForceResyncNotificationV2Mapper()
    {
    }

    public override NotificationRecords.TorritixNotificationV2 Invoke(AddonCommon.TriggeredNotificationV2 tn)
    {
      NotificationRecords.TorritixNotificationV2 result = new NotificationRecords.TorritixNotificationV2(tn.Item1, tn.Item2, tn.Item3.Html(), tn.Item3.Title(), tn.Item3.ShortText(), tn.Item3.Category, tn.Item5, tn.Item4);
      return result;
    }

  }

  /// <summary>
  /// Maps V3 toolbox notifications after a forced resync, type fixed to Custom.
  /// </summary>
  [Serializable]
  internal sealed class ForceResyncToolboxV3Mapper : FSharpFunc<Addon.Interfaces.V3.IToolboxCustomNotificationV3, NotificationRecords.CustomToolboxNotificationV3>
  {
    [DebuggerNonUserCode]
    internal ForceResyncToolboxV3Mapper()
    {
    }

    public override NotificationRecords.CustomToolboxNotificationV3 Invoke(Addon.Interfaces.V3.IToolboxCustomNotificationV3 tn)
    {
      NotificationRecords.CustomToolboxNotificationV3 result = new NotificationRecords.CustomToolboxNotificationV3(tn.Id, tn.Version, tn.ToastDescription, tn.ToastTitle, tn.Title, tn.HTML, tn.Status, tn.DisplayDate, NotificationRecords.ToolboxNotificationType.Custom, tn.Level, tn.Category, tn.ShortDescription, tn.Rank);
      return result;
    }

  }

  /// <summary>
  /// Maps V4 toolbox notifications after a forced resync, type fixed to Custom.
  /// </summary>
  [Serializable]
  internal sealed class ForceResyncToolboxV4Mapper : FSharpFunc<Addon.Interfaces.V4.IToolboxCustomNotificationV4, NotificationRecords.CustomToolboxNotificationV4>
  {
    [DebuggerNonUserCode]
    internal ForceResyncToolboxV4Mapper()
    {
    }

    public override NotificationRecords.CustomToolboxNotificationV4 Invoke(Addon.Interfaces.V4.IToolboxCustomNotificationV4 tn)
    {
      NotificationRecords.CustomToolboxNotificationV4 result = new NotificationRecords.CustomToolboxNotificationV4(tn.Id, tn.Version, tn.ToastDescription, tn.ToastTitle, tn.Title, tn.HTML, tn.Status, tn.DisplayDate, NotificationRecords.ToolboxNotificationType.Custom, tn.Level, tn.Category, tn.ShortDescription, tn.Rank);
      return result;
    }

  }

  /// <summary>
  /// Handler for one V1 notification; calling it returns the notification's async without starting
  /// it.
  /// </summary>
  [Serializable]
  internal sealed class HandleCallbackAsyncV1 : FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>
  {
    public AddOn.Interfaces.V1.ITorritixNotificationV1 Notification;

    [DebuggerNonUserCode]
    internal HandleCallbackAsyncV1(AddOn.Interfaces.V1.ITorritixNotificationV1 notification)
    {
      this.Notification = notification;
    }

    public override FSharpAsync<Unit> Invoke(IEnumerable<Tuple<string, string>> callbackParams)
    {
      return Notification.HandleCallbackAsync(callbackParams);
    }

  }

  /// <summary>
  /// Reduces a V1 notification to (handler, Id, Version); V2 produces the same tuple type, so
  /// OrElse can pick between them.
  /// </summary>
  [Serializable]
  internal sealed class ToV1CallbackTuple : FSharpFunc<AddOn.Interfaces.V1.ITorritixNotificationV1, Tuple<FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>, string, int>>
  {
    [DebuggerNonUserCode]
    internal ToV1CallbackTuple()
    {
    }

    public override Tuple<FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>, string, int> Invoke(AddOn.Interfaces.V1.ITorritixNotificationV1 n)
    {
      Tuple<FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>, string, int> result = new Tuple<FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>, string, int>(new HandleCallbackAsyncV1(n), n.Id, n.Version);
      return result;
    }

  }

  /// <summary>
  /// Id test for V1 lookups using invariant culture, ignoring case: "Alert1" matches "ALERT1"; two
  /// null ids also compare equal under string.Equals.
  /// </summary>
  [Serializable]
  internal sealed class MatchV1NotificationId : FSharpFunc<AddOn.Interfaces.V1.ITorritixNotificationV1, bool>
  {
    public string notificationId;

    [DebuggerNonUserCode]
    internal MatchV1NotificationId(string notificationId)
    {
      this.notificationId = notificationId;
    }

    public override bool Invoke(AddOn.Interfaces.V1.ITorritixNotificationV1 notification)
    {
      bool result = string.Equals(notification.Id, notificationId, StringComparison.InvariantCultureIgnoreCase);
      return result;
    }

  }

  /// <summary>
  /// Picks the notification object (Item3) out of a triggered V1 entry so the id filter can read
  /// its Id.
  /// </summary>
  [Serializable]
  internal sealed class TriggeredV1ToNotification : FSharpFunc<AddonCommon.TriggeredNotificationV1, AddOn.Interfaces.V1.ITorritixNotificationV1>
  {
    [DebuggerNonUserCode]
    internal TriggeredV1ToNotification()
    {
    }

    public override AddOn.Interfaces.V1.ITorritixNotificationV1 Invoke(AddonCommon.TriggeredNotificationV1 tn)
    {
      return tn.Item3;
    }

  }

  /// <summary>
  /// Handler for one V2 notification; it returns the notification's async without starting it.
  /// </summary>
  [Serializable]
  internal sealed class HandleCallbackAsyncV2 : FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>
  {
    public Addon.Interfaces.V2.ITorritixNotificationV2 Notification;

    [DebuggerNonUserCode]
    internal HandleCallbackAsyncV2(Addon.Interfaces.V2.ITorritixNotificationV2 notification)
    {
      this.Notification = notification;
    }

    public override FSharpAsync<Unit> Invoke(IEnumerable<Tuple<string, string>> callbackParams)
    {
      return Notification.HandleCallbackAsync(callbackParams);
    }

  }

  /// <summary>
  /// Reduces a V2 notification to (handler, Id, Version) for the lookup in PushNotificationEvent.
  /// </summary>
  [Serializable]
  internal sealed class ToV2CallbackTuple : FSharpFunc<Addon.Interfaces.V2.ITorritixNotificationV2, Tuple<FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>, string, int>>
  {
    [DebuggerNonUserCode]
    internal ToV2CallbackTuple()
    {
    }

    public override Tuple<FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>, string, int> Invoke(Addon.Interfaces.V2.ITorritixNotificationV2 n)
    {
      Tuple<FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>, string, int> result = new Tuple<FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>, string, int>(new HandleCallbackAsyncV2(n), n.Id, n.Version);
      return result;
    }

  }

  /// <summary>
  /// Case-insensitive invariant id comparison for V2 lookups, the same rule as for V1.
  /// </summary>
  [Serializable]
  internal sealed class MatchV2NotificationId : FSharpFunc<Addon.Interfaces.V2.ITorritixNotificationV2, bool>
  {
    public string notificationId;

    [DebuggerNonUserCode]
    internal MatchV2NotificationId(string notificationId)
    {
      this.notificationId = notificationId;
    }

    public override bool Invoke(Addon.Interfaces.V2.ITorritixNotificationV2 notification)
    {
      bool result = string.Equals(notification.Id, notificationId, StringComparison.InvariantCultureIgnoreCase);
      return result;
    }

  }

  /// <summary>
  /// Picks the notification object (Item3) out of a triggered V2 entry.
  /// </summary>
  [Serializable]
  internal sealed class TriggeredV2ToNotification : FSharpFunc<AddonCommon.TriggeredNotificationV2, Addon.Interfaces.V2.ITorritixNotificationV2>
  {
    [DebuggerNonUserCode]
    internal TriggeredV2ToNotification()
    {
    }

    public override Addon.Interfaces.V2.ITorritixNotificationV2 Invoke(AddonCommon.TriggeredNotificationV2 tn)
    {
      return tn.Item3;
    }

  }

  /// <summary>
  /// Turns a map entry into a (key, value) tuple for V1/V2 callback parameters.
  /// </summary>
  [Serializable]
  internal sealed class KeyValueToTuple : FSharpFunc<KeyValuePair<string, string>, Tuple<string, string>>
  {
    [DebuggerNonUserCode]
    internal KeyValueToTuple()
    {
    }

    public override Tuple<string, string> Invoke(KeyValuePair<string, string> x)
    {
      Tuple<string, string> result = new Tuple<string, string>(x.Key, x.Value);
      return result;
    }

  }

  [Serializable]
  internal sealed class CurriedSecondStage : FSharpFunc<int, string>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<int, string> SecondStage;

    [DebuggerNonUserCode]
    internal CurriedSecondStage(FSharpFunc<int, string> secondStage)
    {
      this.SecondStage = secondStage;
    }

    public override string Invoke(int version)
    {
      return SecondStage.Invoke(version);
    }

  }

  [Serializable]
  internal sealed class CurriedFirstStage : FSharpFunc<string, FSharpFunc<int, string>>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<string, FSharpFunc<int, string>> FirstStage;

    [DebuggerNonUserCode]
    internal CurriedFirstStage(FSharpFunc<string, FSharpFunc<int, string>> firstStage)
    {
      this.FirstStage = firstStage;
    }

    public override FSharpFunc<int, string> Invoke(string id)
    {
      FSharpFunc<int, string> clo2 = FirstStage.Invoke(id);
      return new CurriedSecondStage(clo2);
    }

  }

  /// <summary>
  /// Continuation after a caught V1/V2 callback: on failure it logs and sends telemetry, and in
  /// both cases it ends in an empty async so the exception goes no further.
  /// </summary>
  [Serializable]
  internal sealed class LogCallbackFailure : FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>>
  {
    public PhobosClass.Phobos Owner;

    public int version;

    public string id;

    [DebuggerNonUserCode]
    internal LogCallbackFailure(PhobosClass.Phobos owner, int version, string id)
    {
      this.Owner = owner;
      this.version = version;
      this.id = id;
    }

    public override FSharpAsync<Unit> Invoke(FSharpChoice<Unit, Exception> outcome)
    {
      // Choice2Of2 carries the caught exception; Choice1Of2 means the handler finished normally
      // and nothing is logged.
      if (outcome is FSharpChoice<Unit, Exception>.Choice2Of2)
      {
        Exception ex = ((FSharpChoice<Unit, Exception>.Choice2Of2)outcome).Item;
        FSharpFunc<string, FSharpFunc<int, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<int, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<int, string>>, Unit, string, string, Tuple<string, int>>("Error in notification HandleCallbackASync (Id = '%s', Version = %i)"));
        // With id "n1" and version 2 this yields "Error in notification HandleCallbackASync (Id =
        // 'n1', Version = 2)".
        string msg = FSharpFunc<string, int>.InvokeFast<string>(new CurriedFirstStage(format), this.id, this.version);
        EnumerationDataCache.Log.Error(ex, msg);
        // The same message and exception go to the log and, as exception details, to telemetry.
        this.Owner.telemetrySend.Invoke(PhobosTelemetry.TelemetryHelper.TelemetryMsgs.NewPushExceptionDetails(new Tuple<Exception, string>(ex, msg)));
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
      else
      {
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

  }

  /// <summary>
  /// Async step that runs the caught computation and passes its Choice to the logging binder.
  /// </summary>
  [Serializable]
  internal sealed class BindCallbackFailure : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpAsync<FSharpChoice<Unit, Exception>> computation;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>> binder;

    [DebuggerNonUserCode]
    internal BindCallbackFailure(FSharpAsync<FSharpChoice<Unit, Exception>> computation, FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>> binder)
    {
      this.computation = computation;
      this.binder = binder;
    }

    public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
    {
      return AsyncPrimitives.Bind<Unit, FSharpChoice<Unit, Exception>>(ctxt, computation, binder);
    }

  }

  /// <summary>
  /// Deferred body for a V1/V2 callback; it captures the owner, parameters, id, version and handler
  /// when PushNotificationEvent matches.
  /// </summary>
  [Serializable]
  internal sealed class RunCallbackV1Async : FSharpFunc<Unit, FSharpAsync<Unit>>
  {
    public PhobosClass.Phobos Owner;

    public IEnumerable<Tuple<string, string>> listOfParams;

    public int version;

    public string id;

    public FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>> handleCallbackAsync;

    [DebuggerNonUserCode]
    internal RunCallbackV1Async(PhobosClass.Phobos owner, IEnumerable<Tuple<string, string>> listOfParams, int version, string id, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>> handleCallbackAsync)
    {
      this.Owner = owner;
      this.listOfParams = listOfParams;
      this.version = version;
      this.id = id;
      this.handleCallbackAsync = handleCallbackAsync;
    }

    public override FSharpAsync<Unit> Invoke(Unit unitVar)
    {
      // Catch turns an exception raised while the handler's async runs into Choice2Of2 instead of
      // letting it escape the fire-and-forget computation.
      FSharpAsync<FSharpChoice<Unit, Exception>> computation = FSharpAsync.Catch<Unit>(handleCallbackAsync.Invoke(listOfParams));
      var  clo1 = new LogCallbackFailure(this.Owner, version, id);
      var  binding = new BindCallbackFailure(computation, clo1);
      // Catch, then bind to LogCallbackFailure: the handler's failure is logged and absorbed.
      return AsyncPrimitives.MakeAsync<Unit>(binding);
    }

  }

  /// <summary>
  /// Adds each (key, value) tuple to the captured engine string map; duplicate keys are handled by
  /// MapStringString.Add.
  /// </summary>
  [Serializable]
  internal sealed class AddParameterToMap : FSharpFunc<Tuple<string, string>, Unit>
  {
    public Common.MapStringString Map;

    [DebuggerNonUserCode]
    internal AddParameterToMap(Common.MapStringString map)
    {
      this.Map = map;
    }

    public override Unit Invoke(Tuple<string, string> parameter)
    {
      string key = parameter.Item1;
      string value = parameter.Item2;
      this.Map.Add(key, value);
      return null;
    }

  }

  /// <summary>
  /// Same key/value to tuple conversion as KeyValueToTuple.
  /// </summary>
  [Serializable]
  internal sealed class KeyValueToTupleCopy : FSharpFunc<KeyValuePair<string, string>, Tuple<string, string>>
  {
    [DebuggerNonUserCode]
    internal KeyValueToTupleCopy()
    {
    }

    public override Tuple<string, string> Invoke(KeyValuePair<string, string> x)
    {
      Tuple<string, string> result = new Tuple<string, string>(x.Key, x.Value);
      return result;
    }

  }

  /// <summary>
  /// Key/value to tuple conversion used for toolbox callback parameters.
  /// </summary>
  [Serializable]
  internal sealed class KeyValueToTupleParams : FSharpFunc<KeyValuePair<string, string>, Tuple<string, string>>
  {
    [DebuggerNonUserCode]
    internal KeyValueToTupleParams()
    {
    }

    public override Tuple<string, string> Invoke(KeyValuePair<string, string> x)
    {
      Tuple<string, string> result = new Tuple<string, string>(x.Key, x.Value);
      return result;
    }

  }

  /// <summary>
  /// Two-argument handler for one V3 toolbox notification; as an OptimizedClosures subclass,
  /// InvokeFast can pass event name and parameters in one call without creating an intermediate
  /// function.
  /// </summary>
  [Serializable]
  internal sealed class HandleCallbackV3Invoker : OptimizedClosures.FSharpFunc<string, IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>
  {
    public Addon.Interfaces.V3.IToolboxCustomNotificationV3 Notification;

    [DebuggerNonUserCode]
    internal HandleCallbackV3Invoker(Addon.Interfaces.V3.IToolboxCustomNotificationV3 notification)
    {
      this.Notification = notification;
    }

    public override FSharpAsync<Unit> Invoke(string eventName, IEnumerable<Tuple<string, string>> parameterList)
    {
      return Notification.HandleCallbackAsync(eventName, parameterList);
    }

  }

  /// <summary>
  /// Reduces a V3 toolbox notification to (curried handler, Id, Version); V4 uses the same tuple
  /// type, so both can share one runner.
  /// </summary>
  [Serializable]
  internal sealed class ToV3CallbackTuple : FSharpFunc<Addon.Interfaces.V3.IToolboxCustomNotificationV3, Tuple<FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>>, string, int>>
  {
    [DebuggerNonUserCode]
    internal ToV3CallbackTuple()
    {
    }

    public override Tuple<FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>>, string, int> Invoke(Addon.Interfaces.V3.IToolboxCustomNotificationV3 x)
    {
      Tuple<FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>>, string, int> result = new Tuple<FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>>, string, int>(new HandleCallbackV3Invoker(x), x.Id, x.Version);
      return result;
    }

  }

  /// <summary>
  /// Exact integer match on version: a requested version 3 does not match a notification of version
  /// 4.
  /// </summary>
  [Serializable]
  internal sealed class MatchV3Version : FSharpFunc<Addon.Interfaces.V3.IToolboxCustomNotificationV3, bool>
  {
    public int notificationVersion;

    [DebuggerNonUserCode]
    internal MatchV3Version(int notificationVersion)
    {
      this.notificationVersion = notificationVersion;
    }

    public override bool Invoke(Addon.Interfaces.V3.IToolboxCustomNotificationV3 notification)
    {
      bool result = notification.Version == notificationVersion;
      return result;
    }

  }

  /// <summary>
  /// Case-insensitive invariant id comparison for V3 toolbox lookups.
  /// </summary>
  [Serializable]
  internal sealed class MatchV3NotificationId : FSharpFunc<Addon.Interfaces.V3.IToolboxCustomNotificationV3, bool>
  {
    public string notificationId;

    [DebuggerNonUserCode]
    internal MatchV3NotificationId(string notificationId)
    {
      this.notificationId = notificationId;
    }

    public override bool Invoke(Addon.Interfaces.V3.IToolboxCustomNotificationV3 notification)
    {
      bool result = string.Equals(notification.Id, notificationId, StringComparison.InvariantCultureIgnoreCase);
      return result;
    }

  }

  /// <summary>
  /// Two-argument handler for one V4 toolbox notification, built like the V3 invoker.
  /// </summary>
  [Serializable]
  internal sealed class HandleCallbackV4Invoker : OptimizedClosures.FSharpFunc<string, IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>
  {
    public Addon.Interfaces.V4.IToolboxCustomNotificationV4 Notification;

    [DebuggerNonUserCode]
    internal HandleCallbackV4Invoker(Addon.Interfaces.V4.IToolboxCustomNotificationV4 notification)
    {
      this.Notification = notification;
    }

    public override FSharpAsync<Unit> Invoke(string eventName, IEnumerable<Tuple<string, string>> parameterList)
    {
      return Notification.HandleCallbackAsync(eventName, parameterList);
    }

  }

  /// <summary>
  /// Reduces a V4 toolbox notification to (curried handler, Id, Version).
  /// </summary>
  [Serializable]
  internal sealed class ToV4CallbackTuple : FSharpFunc<Addon.Interfaces.V4.IToolboxCustomNotificationV4, Tuple<FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>>, string, int>>
  {
    [DebuggerNonUserCode]
    internal ToV4CallbackTuple()
    {
    }

    public override Tuple<FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>>, string, int> Invoke(Addon.Interfaces.V4.IToolboxCustomNotificationV4 x)
    {
      Tuple<FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>>, string, int> result = new Tuple<FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>>, string, int>(new HandleCallbackV4Invoker(x), x.Id, x.Version);
      return result;
    }

  }

  /// <summary>
  /// Exact integer version match for V4 toolbox lookups.
  /// </summary>
  [Serializable]
  internal sealed class MatchV4Version : FSharpFunc<Addon.Interfaces.V4.IToolboxCustomNotificationV4, bool>
  {
    public int notificationVersion;

    [DebuggerNonUserCode]
    internal MatchV4Version(int notificationVersion)
    {
      this.notificationVersion = notificationVersion;
    }

    public override bool Invoke(Addon.Interfaces.V4.IToolboxCustomNotificationV4 notification)
    {
      bool result = notification.Version == notificationVersion;
      return result;
    }

  }

  /// <summary>
  /// Case-insensitive invariant id comparison for V4 toolbox lookups.
  /// </summary>
  [Serializable]
  internal sealed class MatchV4NotificationId : FSharpFunc<Addon.Interfaces.V4.IToolboxCustomNotificationV4, bool>
  {
    public string notificationId;

    [DebuggerNonUserCode]
    internal MatchV4NotificationId(string notificationId)
    {
      this.notificationId = notificationId;
    }

    public override bool Invoke(Addon.Interfaces.V4.IToolboxCustomNotificationV4 notification)
    {
      bool result = string.Equals(notification.Id, notificationId, StringComparison.InvariantCultureIgnoreCase);
      return result;
    }

  }

  /// <summary>
  /// Second step of the formatter used by LogCallbackFailureV3V4; applies the version.
  /// </summary>
  [Serializable]
  internal sealed class CurriedSecondStageCopy : FSharpFunc<int, string>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<int, string> SecondStage;

    [DebuggerNonUserCode]
    internal CurriedSecondStageCopy(FSharpFunc<int, string> secondStage)
    {
      this.SecondStage = secondStage;
    }

    public override string Invoke(int version)
    {
      return SecondStage.Invoke(version);
    }

  }

  /// <summary>
  /// First step of the formatter used by LogCallbackFailureV3V4; applies the id and wraps the rest.
  /// </summary>
  [Serializable]
  internal sealed class CurriedFirstStageCopy : FSharpFunc<string, FSharpFunc<int, string>>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<string, FSharpFunc<int, string>> FirstStage;

    [DebuggerNonUserCode]
    internal CurriedFirstStageCopy(FSharpFunc<string, FSharpFunc<int, string>> firstStage)
    {
      this.FirstStage = firstStage;
    }

    public override FSharpFunc<int, string> Invoke(string id)
    {
      FSharpFunc<int, string> clo2 = FirstStage.Invoke(id);
      return new CurriedSecondStageCopy(clo2);
    }

  }

  /// <summary>
  /// Second step of the formatter used by LogCallbackFailureV4; applies the version.
  /// </summary>
  [Serializable]
  internal sealed class CurriedSecondStageAlt : FSharpFunc<int, string>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<int, string> SecondStage;

    [DebuggerNonUserCode]
    internal CurriedSecondStageAlt(FSharpFunc<int, string> secondStage)
    {
      this.SecondStage = secondStage;
    }

    public override string Invoke(int version)
    {
      return SecondStage.Invoke(version);
    }

  }

  /// <summary>
  /// First step of the formatter used by LogCallbackFailureV4; applies the id and wraps the rest.
  /// </summary>
  [Serializable]
  internal sealed class CurriedFirstStageAlt : FSharpFunc<string, FSharpFunc<int, string>>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<string, FSharpFunc<int, string>> FirstStage;

    [DebuggerNonUserCode]
    internal CurriedFirstStageAlt(FSharpFunc<string, FSharpFunc<int, string>> firstStage)
    {
      this.FirstStage = firstStage;
    }

    public override FSharpFunc<int, string> Invoke(string id)
    {
      FSharpFunc<int, string> clo2 = FirstStage.Invoke(id);
      return new CurriedSecondStageAlt(clo2);
    }

  }

  /// <summary>
  /// Failure logger for the V4 handler run after V3; the message uses the V4 id and version.
  /// </summary>
  [Serializable]
  internal sealed class LogCallbackFailureV4 : FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>>
  {
    public PhobosClass.Phobos Owner;

    public int versionV4;

    public string IdV4;

    [DebuggerNonUserCode]
    internal LogCallbackFailureV4(PhobosClass.Phobos owner, int versionV4, string idV4)
    {
      this.Owner = owner;
      this.versionV4 = versionV4;
      this.IdV4 = idV4;
    }

    public override FSharpAsync<Unit> Invoke(FSharpChoice<Unit, Exception> outcome)
    {
      if (outcome is FSharpChoice<Unit, Exception>.Choice2Of2)
      {
        Exception ex = ((FSharpChoice<Unit, Exception>.Choice2Of2)outcome).Item;
        FSharpFunc<string, FSharpFunc<int, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<int, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<int, string>>, Unit, string, string, Tuple<string, int>>("Error in notification HandleCallbackASync (Id = '%s', Version = %i)"));
        // Uses the V4 id and version, so in a combined run a V4 failure is not confused with the
        // V3 one.
        string msg = FSharpFunc<string, int>.InvokeFast<string>(new CurriedFirstStageAlt(format), this.IdV4, this.versionV4);
        EnumerationDataCache.Log.Error(ex, msg);
        this.Owner.telemetrySend.Invoke(PhobosTelemetry.TelemetryHelper.TelemetryMsgs.NewPushExceptionDetails(new Tuple<Exception, string>(ex, msg)));
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
      else
      {
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

  }

  /// <summary>
  /// Async step that binds the caught V4 computation to LogCallbackFailureV4.
  /// </summary>
  [Serializable]
  internal sealed class BindCallbackFailureV4 : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpAsync<FSharpChoice<Unit, Exception>> computation;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>> binder;

    [DebuggerNonUserCode]
    internal BindCallbackFailureV4(FSharpAsync<FSharpChoice<Unit, Exception>> computation, FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>> binder)
    {
      this.computation = computation;
      this.binder = binder;
    }

    public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
    {
      return AsyncPrimitives.Bind<Unit, FSharpChoice<Unit, Exception>>(ctxt, computation, binder);
    }

  }

  /// <summary>
  /// Deferred V4 run used as the second part of a V3-then-V4 sequence; its failures are caught and
  /// logged on their own.
  /// </summary>
  [Serializable]
  internal sealed class RunCallbackV4Async : FSharpFunc<Unit, FSharpAsync<Unit>>
  {
    public PhobosClass.Phobos Owner;

    public string eventName;

    public IEnumerable<Tuple<string, string>> parameterList;

    public int versionV4;

    public string idV4;

    public FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>> handleCallbacksAsyncV4;

    [DebuggerNonUserCode]
    internal RunCallbackV4Async(PhobosClass.Phobos owner, string eventName, IEnumerable<Tuple<string, string>> parameterList, int versionV4, string idV4, FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>> handleCallbacksAsyncV4)
    {
      this.Owner = owner;
      this.eventName = eventName;
      this.parameterList = parameterList;
      this.versionV4 = versionV4;
      this.idV4 = idV4;
      this.handleCallbacksAsyncV4 = handleCallbacksAsyncV4;
    }

    public override FSharpAsync<Unit> Invoke(Unit unitVar)
    {
      // InvokeFast passes event name and parameters together, and Catch absorbs any exception
      // raised while the V4 async runs.
      FSharpAsync<FSharpChoice<Unit, Exception>> computation = FSharpAsync.Catch<Unit>(FSharpFunc<string, IEnumerable<Tuple<string, string>>>.InvokeFast<FSharpAsync<Unit>>(handleCallbacksAsyncV4, eventName, parameterList));
      var  clo1 = new LogCallbackFailureV4(this.Owner, versionV4, idV4);
      return AsyncPrimitives.MakeAsync<Unit>(new BindCallbackFailureV4(computation, clo1));
    }

  }

  /// <summary>
  /// Continuation that ignores its unit input and returns a computation built earlier; here that is
  /// the delayed V4 run.
  /// </summary>
  [Serializable]
  internal sealed class ReturnComputation : FSharpFunc<Unit, FSharpAsync<Unit>>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpAsync<Unit> computation2;

    [DebuggerNonUserCode]
    internal ReturnComputation(FSharpAsync<Unit> computation2)
    {
      this.computation2 = computation2;
    }

    public override FSharpAsync<Unit> Invoke(Unit unitVar)
    {
      return computation2;
    }

  }

  /// <summary>
  /// Async step that runs computation1 to completion and then the computation from part2, giving
  /// strict ordering.
  /// </summary>
  [Serializable]
  internal sealed class SequenceAsyncParts : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpAsync<Unit> computation1;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<Unit, FSharpAsync<Unit>> part2;

    [DebuggerNonUserCode]
    internal SequenceAsyncParts(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2)
    {
      this.computation1 = computation1;
      this.part2 = part2;
    }

    public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
    {
      return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation1, part2);
    }

  }

  /// <summary>
  /// Continuation after the V3 handler in a combined run: it logs a V3 failure if there was one,
  /// then goes on to the V4 handler; it carries the V4 data so it can start that run.
  /// </summary>
  [Serializable]
  internal sealed class LogCallbackFailureV3V4 : FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>>
  {
    public PhobosClass.Phobos Owner;

    public string eventName;

    public IEnumerable<Tuple<string, string>> parameterList;

    public int versionV4;

    public int versionV3;

    public string idV4;

    public string idV3;

    public FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>> handleCallbacksAsyncV4;

    [DebuggerNonUserCode]
    internal LogCallbackFailureV3V4(PhobosClass.Phobos owner, string eventName, IEnumerable<Tuple<string, string>> parameterList, int versionV4, int versionV3, string idV4, string idV3, FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>> handleCallbacksAsyncV4)
    {
      this.Owner = owner;
      this.eventName = eventName;
      this.parameterList = parameterList;
      this.versionV4 = versionV4;
      this.versionV3 = versionV3;
      this.idV4 = idV4;
      this.idV3 = idV3;
      this.handleCallbacksAsyncV4 = handleCallbacksAsyncV4;
    }

    public override FSharpAsync<Unit> Invoke(FSharpChoice<Unit, Exception> outcome)
    {
      FSharpAsync<Unit> logged;
      if (outcome is FSharpChoice<Unit, Exception>.Choice2Of2)
      {
        Exception ex = ((FSharpChoice<Unit, Exception>.Choice2Of2)outcome).Item;
        FSharpFunc<string, FSharpFunc<int, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<int, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<int, string>>, Unit, string, string, Tuple<string, int>>("Error in notification HandleCallbackASync (Id = '%s', Version = %i)"));
        // The message names the V3 id and version, because this continuation receives the V3
        // outcome.
        string msg = FSharpFunc<string, int>.InvokeFast<string>(new CurriedFirstStageCopy(format), this.idV3, this.versionV3);
        EnumerationDataCache.Log.Error(ex, msg);
        this.Owner.telemetrySend.Invoke(PhobosTelemetry.TelemetryHelper.TelemetryMsgs.NewPushExceptionDetails(new Tuple<Exception, string>(ex, msg)));
        logged = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
      else
      {
        logged = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
      // The V4 run is deferred and sequenced after the logging step, so V4 starts only once V3 has
      // finished, whether V3 succeeded or threw.
      FSharpAsync<Unit> next = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new RunCallbackV4Async(this.Owner, eventName, parameterList, versionV4, idV4, handleCallbacksAsyncV4));
      var  part2 = new ReturnComputation(next);
      return AsyncPrimitives.MakeAsync<Unit>(new SequenceAsyncParts(logged, part2));
    }

  }

  /// <summary>
  /// Async step that binds the caught V3 computation to LogCallbackFailureV3V4.
  /// </summary>
  [Serializable]
  internal sealed class BindCallbackFailureV3V4 : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpAsync<FSharpChoice<Unit, Exception>> computation;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>> binder;

    [DebuggerNonUserCode]
    internal BindCallbackFailureV3V4(FSharpAsync<FSharpChoice<Unit, Exception>> computation, FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>> binder)
    {
      this.computation = computation;
      this.binder = binder;
    }

    public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
    {
      return AsyncPrimitives.Bind<Unit, FSharpChoice<Unit, Exception>>(ctxt, computation, binder);
    }

  }

  /// <summary>
  /// Deferred body for a combined toolbox event: it holds both handlers and both ids and versions,
  /// runs V3 first and hands the V4 data to the continuation.
  /// </summary>
  [Serializable]
  internal sealed class RunCallbacksV3ThenV4Async : FSharpFunc<Unit, FSharpAsync<Unit>>
  {
    public PhobosClass.Phobos Owner;

    public string eventName;

    public IEnumerable<Tuple<string, string>> parameterList;

    public int versionV4;

    public int versionV3;

    public string idV4;

    public string idV3;

    public FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>> handleCallbacksAsyncV4;

    public FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>> handleCallbacksAsyncV3;

    [DebuggerNonUserCode]
    internal RunCallbacksV3ThenV4Async(PhobosClass.Phobos owner, string eventName, IEnumerable<Tuple<string, string>> parameterList, int versionV4, int versionV3, string idV4, string idV3, FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>> handleCallbacksAsyncV4, FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>> handleCallbacksAsyncV3)
    {
      this.Owner = owner;
      this.eventName = eventName;
      this.parameterList = parameterList;
      this.versionV4 = versionV4;
      this.versionV3 = versionV3;
      this.idV4 = idV4;
      this.idV3 = idV3;
      this.handleCallbacksAsyncV4 = handleCallbacksAsyncV4;
      this.handleCallbacksAsyncV3 = handleCallbacksAsyncV3;
    }

    public override FSharpAsync<Unit> Invoke(Unit unitVar)
    {
      // Only the V3 handler starts here; the V4 handler is started later by
      // LogCallbackFailureV3V4.
      FSharpAsync<FSharpChoice<Unit, Exception>> computation = FSharpAsync.Catch<Unit>(FSharpFunc<string, IEnumerable<Tuple<string, string>>>.InvokeFast<FSharpAsync<Unit>>(handleCallbacksAsyncV3, eventName, parameterList));
      var  clo1 = new LogCallbackFailureV3V4(this.Owner, eventName, parameterList, versionV4, versionV3, idV4, idV3, handleCallbacksAsyncV4);
      return AsyncPrimitives.MakeAsync<Unit>(new BindCallbackFailureV3V4(computation, clo1));
    }

  }

  /// <summary>
  /// Second step of the formatter used by LogCallbackFailureAlt; applies the version.
  /// </summary>
  [Serializable]
  internal sealed class CurriedSecondStageV3 : FSharpFunc<int, string>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<int, string> SecondStage;

    [DebuggerNonUserCode]
    internal CurriedSecondStageV3(FSharpFunc<int, string> secondStage)
    {
      this.SecondStage = secondStage;
    }

    public override string Invoke(int version)
    {
      return SecondStage.Invoke(version);
    }

  }

  /// <summary>
  /// First step of the formatter used by LogCallbackFailureAlt; applies the id and wraps the rest.
  /// </summary>
  [Serializable]
  internal sealed class CurriedFirstStageV3 : FSharpFunc<string, FSharpFunc<int, string>>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<string, FSharpFunc<int, string>> FirstStage;

    [DebuggerNonUserCode]
    internal CurriedFirstStageV3(FSharpFunc<string, FSharpFunc<int, string>> firstStage)
    {
      this.FirstStage = firstStage;
    }

    public override FSharpFunc<int, string> Invoke(string id)
    {
      FSharpFunc<int, string> clo2 = FirstStage.Invoke(id);
      return new CurriedSecondStageV3(clo2);
    }

  }

  /// <summary>
  /// Failure logger for a single toolbox handler run; the id and version are those given to
  /// RunCallbackV3Async, which can belong to a V3 or a V4 notification.
  /// </summary>
  [Serializable]
  internal sealed class LogCallbackFailureAlt : FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>>
  {
    public PhobosClass.Phobos Owner;

    public int version;

    public string id;

    [DebuggerNonUserCode]
    internal LogCallbackFailureAlt(PhobosClass.Phobos owner, int version, string id)
    {
      this.Owner = owner;
      this.version = version;
      this.id = id;
    }

    public override FSharpAsync<Unit> Invoke(FSharpChoice<Unit, Exception> outcome)
    {
      if (outcome is FSharpChoice<Unit, Exception>.Choice2Of2)
      {
        Exception ex = ((FSharpChoice<Unit, Exception>.Choice2Of2)outcome).Item;
        FSharpFunc<string, FSharpFunc<int, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<int, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<int, string>>, Unit, string, string, Tuple<string, int>>("Error in notification HandleCallbackASync (Id = '%s', Version = %i)"));
        string msg = FSharpFunc<string, int>.InvokeFast<string>(new CurriedFirstStageV3(format), this.id, this.version);
        EnumerationDataCache.Log.Error(ex, msg);
        this.Owner.telemetrySend.Invoke(PhobosTelemetry.TelemetryHelper.TelemetryMsgs.NewPushExceptionDetails(new Tuple<Exception, string>(ex, msg)));
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
      else
      {
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

  }

  /// <summary>
  /// Async step that binds a caught single toolbox computation to LogCallbackFailureAlt.
  /// </summary>
  [Serializable]
  internal sealed class BindCallbackFailureAlt : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpAsync<FSharpChoice<Unit, Exception>> computation;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>> binder;

    [DebuggerNonUserCode]
    internal BindCallbackFailureAlt(FSharpAsync<FSharpChoice<Unit, Exception>> computation, FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>> binder)
    {
      this.computation = computation;
      this.binder = binder;
    }

    public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
    {
      return AsyncPrimitives.Bind<Unit, FSharpChoice<Unit, Exception>>(ctxt, computation, binder);
    }

  }

  /// <summary>
  /// Single toolbox handler run, used both for a lone V3 match and for a lone V4 match, since it
  /// only needs the curried handler, id and version.
  /// </summary>
  [Serializable]
  internal sealed class RunCallbackV3Async : FSharpFunc<Unit, FSharpAsync<Unit>>
  {
    public PhobosClass.Phobos Owner;

    public string eventName;

    public IEnumerable<Tuple<string, string>> parameterList;

    public int version;

    public string id;

    public FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>> handleCallbacksAsync;

    [DebuggerNonUserCode]
    internal RunCallbackV3Async(PhobosClass.Phobos owner, string eventName, IEnumerable<Tuple<string, string>> parameterList, int version, string id, FSharpFunc<string, FSharpFunc<IEnumerable<Tuple<string, string>>, FSharpAsync<Unit>>> handleCallbacksAsync)
    {
      this.Owner = owner;
      this.eventName = eventName;
      this.parameterList = parameterList;
      this.version = version;
      this.id = id;
      this.handleCallbacksAsync = handleCallbacksAsync;
    }

    public override FSharpAsync<Unit> Invoke(Unit unitVar)
    {
      // The handler gets the event name and parameters in one InvokeFast call; Catch keeps a
      // failure inside the async.
      FSharpAsync<FSharpChoice<Unit, Exception>> computation = FSharpAsync.Catch<Unit>(FSharpFunc<string, IEnumerable<Tuple<string, string>>>.InvokeFast<FSharpAsync<Unit>>(handleCallbacksAsync, eventName, parameterList));
      var  clo1 = new LogCallbackFailureAlt(this.Owner, version, id);
      return AsyncPrimitives.MakeAsync<Unit>(new BindCallbackFailureAlt(computation, clo1));
    }

  }

  /// <summary>
  /// Deferred launch of an executable under user impersonation; the work runs when the started
  /// async executes.
  /// </summary>
  [Serializable]
  internal sealed class RunUserImpersonationAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
  {
    public PhobosClass.Phobos Owner;

    public string absolutePath;

    public Common.String_Vector strVectorArguments;

    [DebuggerNonUserCode]
    internal RunUserImpersonationAsync(PhobosClass.Phobos owner, string absolutePath, Common.String_Vector strVectorArguments)
    {
      this.Owner = owner;
      this.absolutePath = absolutePath;
      this.strVectorArguments = strVectorArguments;
    }

    public override FSharpAsync<Unit> Invoke(Unit unitVar)
    {
      // The reaver's return value is discarded; the async then completes with unit.
      this.Owner.reaver.runExecutableWithUserImpersonation(absolutePath, strVectorArguments);
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }

  }

  /// <summary>
  /// Deferred launch as the user of process procPID, carrying the elevated flag.
  /// </summary>
  [Serializable]
  internal sealed class RunProcessUserAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
  {
    public PhobosClass.Phobos Owner;

    public uint procPID;

    public bool elevated;

    public string absolutePath;

    public Common.String_Vector strVectorArguments;

    [DebuggerNonUserCode]
    internal RunProcessUserAsync(PhobosClass.Phobos owner, uint procPID, bool elevated, string absolutePath, Common.String_Vector strVectorArguments)
    {
      this.Owner = owner;
      this.procPID = procPID;
      this.elevated = elevated;
      this.absolutePath = absolutePath;
      this.strVectorArguments = strVectorArguments;
    }

    public override FSharpAsync<Unit> Invoke(Unit unitVar)
    {
      // The third argument is fixed to false for every launch from this path; the result is
      // discarded.
      this.Owner.reaver.runExecutableAsProcessUser(procPID, elevated, false, absolutePath, strVectorArguments);
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }

  }

  /// <summary>
  /// Disposes one alert telemetry object; run through OptionModule.Iterate, so only when one
  /// exists.
  /// </summary>
  [Serializable]
  internal sealed class AlertTelemetryDisposer : FSharpFunc<NativeTracking.AlertTelemetry, Unit>
  {
    [DebuggerNonUserCode]
    internal AlertTelemetryDisposer()
    {
    }

    public override Unit Invoke(NativeTracking.AlertTelemetry o)
    {
      ((IDisposable)o).Dispose();
      return null;
    }

  }

  /// <summary>
  /// Disposes one diagnostic telemetry object; only runs when the snapshot holds one.
  /// </summary>
  [Serializable]
  internal sealed class DiagnosticTelemetryDisposer : FSharpFunc<NativeTracking.DiagnosticTelemetry, Unit>
  {
    [DebuggerNonUserCode]
    internal DiagnosticTelemetryDisposer()
    {
    }

    public override Unit Invoke(NativeTracking.DiagnosticTelemetry o)
    {
      ((IDisposable)o).Dispose();
      return null;
    }

  }

  /// <summary>
  /// Disposes one system-snapshot telemetry object; only runs when the snapshot holds one.
  /// </summary>
  [Serializable]
  internal sealed class SystemSnapshotTelemetryDisposer : FSharpFunc<NativeTracking.SystemSnapshotTelemetry, Unit>
  {
    [DebuggerNonUserCode]
    internal SystemSnapshotTelemetryDisposer()
    {
    }

    public override Unit Invoke(NativeTracking.SystemSnapshotTelemetry o)
    {
      ((IDisposable)o).Dispose();
      return null;
    }

  }
}
