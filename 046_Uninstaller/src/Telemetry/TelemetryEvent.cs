/*
 * Event names sent as the event value of uninstall telemetry records. The private constructor
 * means events come only from the four static properties, and each property builds a new instance
 * on every read, so compare events by Value.
 */
namespace Uninstaller.Telemetry
{
    internal class TelemetryEvent
    {
        private TelemetryEvent(string value)
        {
            Value = value;
        }

        public string Value { get; set; }
        public static TelemetryEvent LaunchedWithArgs => new TelemetryEvent("launched_with_args");
        public static TelemetryEvent RunUninstall => new TelemetryEvent("run_uninstall");
        public static TelemetryEvent FailureRunUninstall => new TelemetryEvent("failure_run_uninstall");
        public static TelemetryEvent ActionDiscovery => new TelemetryEvent("action_discovery");
    }
}
