/*
 * Builds the running host in one constructor, in a fixed order: telemetry first, then the engine,
 * whose settings choose the snapshot strategy and the add-on manifest URL. The telemetry agent's
 * reply, if any, decides which native trackers exist. The engine and the engine-state agent are
 * then shared with the add-on orchestrator, which also receives both send functions and the
 * optional remote-auth agent.
 */
using System;
using System.IO;
using Common.Utilities.FSharp;
using FSharpx.Control;
using Microsoft.FSharp.Core;
using Phobos;
using PhobosTelemetry;
using TelemetryRecords;

// The Phobos host's start: engine, stores, telemetry trackers, engine-state agent and add-on orchestrator.
public static partial class PhobosClass
{
    /// <summary>The engine's locale variant for the Windows Store build, which serves no notifications.</summary>
    internal static bool variantIsUWP(reaver.IReaver reaver) =>
        string.Equals(reaver.locale().variant(), "UWP", StringComparison.OrdinalIgnoreCase);

    /// <summary>True when the path is given and names the expected path (full paths, case ignored).</summary>
    internal static bool MatchesPath(FSharpOption<string> path, string expectedPath) =>
        path != null && string.Equals(Path.GetFullPath(path.Value), Path.GetFullPath(expectedPath), StringComparison.OrdinalIgnoreCase);

    public partial class Phobos
    {
        /// <summary>
        /// Starts the host. Notifications' completion and page updates go to dataSendFunction,
        /// realtime add-on requests to realtimeSendFunction; the remote-auth client agent is optional.
        /// </summary>
        public Phobos(FSharpFunc<PhobosCommunicator.PhobosCommunicationMessages, Unit> dataSendFunction, FSharpFunc<RealtimeAdapter.RealTimeMsgs, Unit> realtimeSendFunction,
            TelemetryHelper.TelemetryAutoCancelAgent telemetry, FSharpOption<AutoCancelAgent<RemoteAuthClientAdapter.RemoteAuthClientMsgs>> remoteAuthClientMBP)
        {
            this.telemetry = telemetry;
            telemetrySend = new TelemetryPoster(telemetry);
            // Runs only when a data-store path is configured, and it runs before the engine and
            // the event store are created.
            OptionModule.Iterate(new DataStorePathSetter(), PhobosClass.datastorePath);
            reaver = global::reaver.ReaverFactory.create();
            // Waits up to 5000 ms for the telemetry agent's reply. If none comes in time,
            // nativeTelemetry stays None and every native tracker below is None.
            FSharpOption<Telemetry.ITelemetry> nativeTelemetry = OptionModule.Bind(new OptionalTelemetryIdentity(),
                telemetry.agent.TryPostAndReply(new GetTelemetryMessageFactory(), FSharpOption<int>.Some(5000)));
            FSharpOption<NativeTracking.BundleSnapshotGenStrategy> strategy = OptionModule.Bind(new ParseSnapshotStrategy(),
                TelemetryHelper.optionalStringToOption(reaver.setting("telemetry", "snapshot.strategy")));
            // The system-snapshot tracker needs both telemetry and a strategy. With telemetry but
            // no snapshot.strategy setting, only the alert and diagnostic trackers are made.
            nativeTracking = new NativeTracking(
                OptionModule.Map(new AlertTelemetryFactory(reaver), nativeTelemetry),
                OptionModule.Map(new DiagnosticTelemetryFactory(reaver), nativeTelemetry),
                nativeTelemetry != null && strategy != null
                    ? FSharpOption<NativeTracking.SystemSnapshotTelemetry>.Some(new NativeTracking.SystemSnapshotTelemetry(nativeTelemetry.Value, reaver, strategy.Value))
                    : null);
            // A None eventDbPath creates the store at its default location.
            datastore.EventDataStore eventStore = PhobosClass.eventDbPath == null ? datastore.EventDataStore.create() : datastore.EventDataStore.create(PhobosClass.eventDbPath.Value);
            eventDatastore = OptionModule.OfObj(eventStore);
            phobosState = global::Phobos.PhobosState.PhobosStateAgent.start(reaver);
            FSharpOption<string> manifestUrl = TelemetryHelper.optionalStringToOption(reaver.setting("wick", "addon.manifest.url"));
            // An unset manifest URL is passed as an empty string. Add-ons are looked up in the
            // Addons folder under the application base directory and in an addons folder under the
            // app-data directory.
            addonOrchestrator = new AddonOrchestrator.OrchestratorState(telemetrySend, telemetry, remoteAuthClientMBP,
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Addons"), manifestUrl == null ? "" : manifestUrl.Value,
                dataSendFunction, PhobosClass.appState, Path.Combine(AppPath.appDataDirectory, "addons"), reaver, realtimeSendFunction, phobosState);
            EnumerationDataCache.Log.Info("Phobos started");
        }
    }
}
