using System;
using Microsoft.FSharp.Core;

/// <summary>Telemetry records of the engine host.</summary>
namespace TelemetryRecords
{
    /// <summary>A UI view to record: view name, parent view and the DLL version of the caller.</summary>
    [Serializable]
    public sealed class TelemetryView : Tuple<string, FSharpOption<string>, FSharpOption<string>>
    {
        public TelemetryView(string viewName, FSharpOption<string> parentView, FSharpOption<string> dllVersion) : base(viewName, parentView, dllVersion) { }
    }

    /// <summary>The native telemetry trackers the host keeps while it runs; each is None when telemetry is off.</summary>
    public sealed class NativeTracking
    {
        public NativeTracking(FSharpOption<AlertTelemetry> alertSnapshot, FSharpOption<DiagnosticTelemetry> diagnosticSnapshot, FSharpOption<SystemSnapshotTelemetry> systemSnapshot)
        {
            AlertSnapshot = alertSnapshot;
            DiagnosticSnapshot = diagnosticSnapshot;
            SystemSnapshot = systemSnapshot;
        }

        public FSharpOption<AlertTelemetry> AlertSnapshot { get; }
        public FSharpOption<DiagnosticTelemetry> DiagnosticSnapshot { get; }
        public FSharpOption<SystemSnapshotTelemetry> SystemSnapshot { get; }

        /// <summary>Ties the engine's alerts to the telemetry engine for as long as it is kept.</summary>
        public sealed class AlertTelemetry : IDisposable
        {
            public AlertTelemetry(Telemetry.ITelemetry telemetry, reaver.IReaver reaver) { Telemetry = telemetry; Reaver = reaver; }
            public Telemetry.ITelemetry Telemetry { get; private set; }
            public reaver.IReaver Reaver { get; private set; }
            void IDisposable.Dispose() { Telemetry = null; Reaver = null; }
        }

        /// <summary>Ties the engine's diagnostics to the telemetry engine for as long as it is kept.</summary>
        public sealed class DiagnosticTelemetry : IDisposable
        {
            public DiagnosticTelemetry(reaver.IReaver reaver, Telemetry.ITelemetry telemetry) { Telemetry = telemetry; Reaver = reaver; }
            public Telemetry.ITelemetry Telemetry { get; private set; }
            public reaver.IReaver Reaver { get; private set; }
            void IDisposable.Dispose() { Telemetry = null; Reaver = null; }
        }

        /// <summary>Ties system snapshots, built by the given strategy, to the telemetry engine.</summary>
        public sealed class SystemSnapshotTelemetry : IDisposable
        {
            public SystemSnapshotTelemetry(Telemetry.ITelemetry telemetry, reaver.IReaver reaver, BundleSnapshotGenStrategy strategy) { Telemetry = telemetry; Reaver = reaver; Strategy = strategy; }
            public Telemetry.ITelemetry Telemetry { get; private set; }
            public reaver.IReaver Reaver { get; private set; }
            public BundleSnapshotGenStrategy Strategy { get; }
            void IDisposable.Dispose() { Telemetry = null; Reaver = null; }
        }

        /// <summary>How system snapshots are bundled: "full" or "delta"; any other name gives null.</summary>
        public sealed class BundleSnapshotGenStrategy
        {
            private BundleSnapshotGenStrategy(string name) { Name = name; }
            public string Name { get; }

            public static BundleSnapshotGenStrategy create(string name) =>
                name == "full" || name == "delta" ? new BundleSnapshotGenStrategy(name) : null;
        }
    }
}
