/*
 * Bundles the services the host hands a V1 add-on or notification into one object that is fixed
 * once built. The constructor copies each argument into a get-only property without checking it,
 * so a null passed in is read back as null. The app-state store and the event store are F#
 * options, because either may be absent.
 */
using Microsoft.FSharp.Core;
using static Torritix.Notification.V1;

namespace AddOn.Interfaces.V1
{
    /// <summary>
    /// What the host hands a V1 add-on or notification when it loads it.
    /// </summary>
    public class LoadParametersV1
    {
        public LoadParametersV1(ITelemetryAdapterV1 telemetryAdapter, IReaverAdapter.V1.IReaverAdapterV1 reaverAdapter, ILoggerAdapterV1 loggerAdapter,
            FSharpOption<IAppStateDataStoreAdapterV1> appStateDataStoreAdapter, IDownloaderV1 downloader,
            FSharpOption<global::IEventDataStoreAdapter.V1.IEventDataStoreAdapterV1> eventDataStoreAdapter, IPhobosCommunicatorV1 phobosCommunicator)
        {
            // The this. prefix is needed because each property has the same name as its parameter.
            // Without it the line would assign the parameter to itself and leave the property
            // null.
            this.telemetryAdapter = telemetryAdapter;
            this.reaverAdapter = reaverAdapter;
            this.loggerAdapter = loggerAdapter;
            this.appStateDataStoreAdapter = appStateDataStoreAdapter;
            this.downloader = downloader;
            this.eventDataStoreAdapter = eventDataStoreAdapter;
            this.phobosCommunicator = phobosCommunicator;
        }

        public ITelemetryAdapterV1 telemetryAdapter { get; }
        public IReaverAdapter.V1.IReaverAdapterV1 reaverAdapter { get; }
        public ILoggerAdapterV1 loggerAdapter { get; }
        public FSharpOption<IAppStateDataStoreAdapterV1> appStateDataStoreAdapter { get; }
        public IDownloaderV1 downloader { get; }
        public FSharpOption<global::IEventDataStoreAdapter.V1.IEventDataStoreAdapterV1> eventDataStoreAdapter { get; }
        public IPhobosCommunicatorV1 phobosCommunicator { get; }
    }
}
