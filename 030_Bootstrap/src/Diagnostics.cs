/*
 * Wraps the engine's script calls for starting, aborting and describing diagnostic scripts, and
 * reports each step as a telemetry client event. Both start entry points wrap their engine call in
 * a deferred delegate and hand it to Start. Start logs the request, registers a
 * ScriptResultsObserver around the caller's callback, forwards the optional parent process id, and
 * only then runs the delegate. Script results arrive later through that observer, not through the
 * return value. Settings maps each queried basename and key pair to a record carrying the engine's
 * value as an F# option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Phobos;
using Phobos.Reaver.ScriptObserver;
using PhobosTelemetry;

/// <summary>Diagnostic scripts: starting one or several merged, aborting, and reading script specs.</summary>
public static class Diagnostics
{
    /// <summary>
    /// Sends one PushClientEvent tuple of event name, an empty second field and the details; null
    /// details become F# None, which is null.
    /// </summary>
    private static void Track(FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend, string eventName, string details) =>
        telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushClientEvent(new Tuple<string, FSharpOption<string>, FSharpOption<string>>(eventName, null, details == null ? null : FSharpOption<string>.Some(details))));

    /// <summary>
    /// Passes the optional script XML and device id to the engine in its own optional-string form.
    /// </summary>
    private static Common.optionalString ToOptional(FSharpOption<string> value) => TelemetryHelper.optionStringToOptional(value);

    /// <summary>
    /// Registers an observer that reports this run to the callback, passes the parent process id
    /// to the engine, then starts the script (the XML, or the device's script). True when the
    /// engine accepted the run.
    /// </summary>
    public static bool requestStartDiagnostic(FSharpFunc<ScriptObserverResults, Unit> callback, FSharpOption<string> xml, FSharpOption<string> deviceId, FSharpOption<int> parentId, reaver.IReaver reaver, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
    {
        // The run is deferred as a lambda so that Start asks the engine to run only after the
        // observer is registered and the parent id is set.
        return Start(callback, parentId, reaver, telemetrySend, () => reaver.runScript(ToOptional(xml), ToOptional(deviceId)));
    }

    /// <summary>Starts the scripts as one merged run, reported like a single script.</summary>
    public static bool requestStartDiagnosticSpec(FSharpFunc<ScriptObserverResults, Unit> callback, IEnumerable<string> xmlScripts, FSharpOption<string> deviceId, FSharpOption<int> parentId, reaver.IReaver reaver, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
    {
        // The engine takes its own native string vector, not a .NET sequence.
        var scripts = new Common.String_Vector();
        // Iterate walks xmlScripts in order and hands each string to the adder for this vector, so
        // the vector is complete before the run lambda uses it.
        SeqModule.Iterate(new PhobosClass.StringListAdder(scripts), xmlScripts);
        return Start(callback, parentId, reaver, telemetrySend, () => reaver.runScripts(scripts, ToOptional(deviceId)));
    }

    /// <summary>
    /// The order is fixed: register the observer, set the process id, then run. If registration
    /// fails, it returns false without setting the id or calling run. Telemetry always opens with
    /// start_diagnostic and ends with one complete or failure event.
    /// </summary>
    private static bool Start(FSharpFunc<ScriptObserverResults, Unit> callback, FSharpOption<int> parentId, reaver.IReaver reaver, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend, Func<bool> run)
    {
        EnumerationDataCache.Log.Info("Requesting diagnostic start");
        Track(telemetrySend, "start_diagnostic", null);
        // Each start registers a fresh observer for this caller's callback.
        if (!reaver.registerScriptObserver(new ScriptResultsObserver(callback)))
        {
            Track(telemetrySend, "failure_start_diagnostic", "Error registering script observer");
            return false;
        }
        // A None parentId skips setClientProcessId entirely; Some 4321 is converted and passed as
        // 4321u.
        OptionModule.Iterate(FSharpFunc<uint, Unit>.FromConverter(pid => { reaver.setClientProcessId(pid); return null; }),
            OptionModule.Map(new PhobosClass.IntToUintConverter(), parentId));
        // True only means the engine accepted the run; completion is reported later through the
        // observer.
        bool started = run();
        EnumerationDataCache.Log.Info("Diagnostic start result: {0}", started);
        Track(telemetrySend, started ? "complete_start_diagnostic" : "failure_start_diagnostic", null);
        return started;
    }

    /// <summary>
    /// Asks the engine to abort whatever script is current and emits complete_abort_diagnostic or
    /// failure_abort_diagnostic from its answer; the registered observer is left as it is.
    /// </summary>
    public static bool abortDiagnostic(reaver.IReaver reaver, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
    {
        EnumerationDataCache.Log.Info("Requesting diagnostic abort");
        bool aborted = reaver.abortCurrentScript();
        Track(telemetrySend, aborted ? "complete_abort_diagnostic" : "failure_abort_diagnostic", null);
        return aborted;
    }

    /// <summary>The spec of each offered script, paired with its key; scripts the engine cannot read are left out.</summary>
    public static IEnumerable<Tuple<string, ScriptObserverRecords.ScriptSpec>> requestScriptSpecs(reaver.IReaver reaver, IEnumerable<PhobosInterface.ScriptProvider> scriptProviders, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
    {
        // Built eagerly into a list, so the engine is queried, and failures are logged, when this
        // method is called rather than when the caller enumerates.
        var specs = new List<Tuple<string, ScriptObserverRecords.ScriptSpec>>();
        foreach (var provider in scriptProviders)
        {
            reaver.IScriptSpec spec = reaver.scriptSpec(new Melrodex.Reaver.ScriptProvider.ScriptProviderImpl(provider.ScriptXml));
            // A provider whose XML yields no spec is logged, reported with its key as telemetry
            // details, and skipped; the remaining providers are still read.
            if (spec == null)
            {
                EnumerationDataCache.Log.Warn("No script spec for '{0}'", provider.Key);
                Track(telemetrySend, "failure_script_spec", provider.Key);
                continue;
            }
            // Each engine test becomes a TestRunSpec with its key, name and categories copied into
            // a list.
            specs.Add(Tuple.Create(provider.Key, new ScriptObserverRecords.ScriptSpec(spec.description(), spec.interactive(), spec.name(),
                spec.tests().Select(t => new DeviceAndTestRecords.TestRunSpec(t.key(), t.name(), t.categories().ToList())).ToList())));
        }
        return specs;
    }
}

/// <summary>Engine settings looked up by basename and key.</summary>
public static class Settings
{
    /// <summary>
    /// Select is lazy: reaver.setting runs only when the result is enumerated, and again on every
    /// enumeration; only the log line happens at call time.
    /// </summary>
    public static IEnumerable<PhobosInterface.SettingRecord> requestSettingResource(IEnumerable<PhobosInterface.SettingRecord> settingsToQuery, reaver.IReaver reaver)
    {
        EnumerationDataCache.Log.Info("Requesting settings");
        return settingsToQuery.Select(s => new PhobosInterface.SettingRecord(s.basename, s.key, TelemetryHelper.optionalStringToOption(reaver.setting(s.basename, s.key))));
    }
}
