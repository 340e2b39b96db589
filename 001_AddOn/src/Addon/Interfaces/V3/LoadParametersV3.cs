/*
 * Defines the V3 load bundle on top of the V2 one. The engine adapter becomes the V3 contract and
 * the event store moves to the V2 interface, which gives script runs and alerts instead of
 * per-script test runs. The settings stay SettingsV2, and a realtime adapter is added, through
 * which a loaded IToolboxRealtimeAddonV3 reaches the host by its own id and version. The
 * constructor stores each argument unchecked into a get-only property.
 */
using Addon.Interfaces.V2;
using AddOn.Interfaces.V1;
using Microsoft.FSharp.Core;
using static Torritix.Notification.V1;

namespace Addon.Interfaces.V3
{
    /// <summary>
    /// The V2 parameters with a V3 engine adapter, the V2 event store and the realtime adapter.
    /// </summary>
    public class LoadParametersV3
    {
        public LoadParametersV3(ITelemetryAdapterV1 telemetryAdapter, global::IReaverAdapter.V3.IReaverAdapterV3 reaverAdapter, ILoggerAdapterV1 loggerAdapter,
            FSharpOption<IAppStateDataStoreAdapterV1> appStateDataStoreAdapter, IDownloaderV1 downloader,
            FSharpOption<global::IEventDataStoreAdapter.V2.IEventDataStoreAdapterV2> eventDataStoreAdapter, IPhobosCommunicatorV1 phobosCommunicator,
            SettingsV2 settings, IRealtimeAdapterV3 realtimeAdapter)
        {
            this.telemetryAdapter = telemetryAdapter;
            this.reaverAdapter = reaverAdapter;
            this.loggerAdapter = loggerAdapter;
            this.appStateDataStoreAdapter = appStateDataStoreAdapter;
            this.downloader = downloader;
            this.eventDataStoreAdapter = eventDataStoreAdapter;
            this.phobosCommunicator = phobosCommunicator;
            this.settings = settings;
            // realtimeAdapter is a plain reference rather than an option, unlike the app-state and
            // event stores.
            this.realtimeAdapter = realtimeAdapter;
        }

        public ITelemetryAdapterV1 telemetryAdapter { get; }
        public global::IReaverAdapter.V3.IReaverAdapterV3 reaverAdapter { get; }
        public ILoggerAdapterV1 loggerAdapter { get; }
        public FSharpOption<IAppStateDataStoreAdapterV1> appStateDataStoreAdapter { get; }
        public IDownloaderV1 downloader { get; }
        public FSharpOption<global::IEventDataStoreAdapter.V2.IEventDataStoreAdapterV2> eventDataStoreAdapter { get; }
        public IPhobosCommunicatorV1 phobosCommunicator { get; }
        public SettingsV2 settings { get; }
        public IRealtimeAdapterV3 realtimeAdapter { get; }
    }
}
