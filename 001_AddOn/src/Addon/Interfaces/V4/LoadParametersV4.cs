/*
 * Defines the V4 load bundle. SettingsV4 extends the V2 settings with a telemetry device id.
 * LoadParametersV4 is the V3 bundle with a V4 engine adapter, SettingsV4 in place of SettingsV2,
 * and an optional remote-auth client. SettingsV4 does not derive from SettingsV2, so code written
 * against the V2 settings type cannot take a V4 one. Both constructors store their arguments
 * unchecked into get-only properties.
 */
using Addon.Interfaces.V3;
using AddOn.Interfaces.V1;
using Microsoft.FSharp.Core;
using static Torritix.Notification.V1;

namespace Addon.Interfaces.V4
{
    /// <summary>
    /// The V2 settings plus the device id the telemetry engine reports under.
    /// </summary>
    public class SettingsV4
    {
        public SettingsV4(FSharpOption<bool> dataUploadEnabled, FSharpOption<string> deviceId, FSharpOption<string> telemetryDeviceId)
        {
            this.dataUploadEnabled = dataUploadEnabled;
            this.deviceId = deviceId;
            // telemetryDeviceId is a separate option from deviceId, so either can be None while
            // the other holds a value.
            this.telemetryDeviceId = telemetryDeviceId;
        }

        public FSharpOption<bool> dataUploadEnabled { get; }
        public FSharpOption<string> deviceId { get; }
        public FSharpOption<string> telemetryDeviceId { get; }
    }

    /// <summary>
    /// The V3 parameters with a V4 engine adapter, V4 settings and the optional remote-auth client.
    /// </summary>
    public class LoadParametersV4
    {
        public LoadParametersV4(ITelemetryAdapterV1 telemetryAdapter, global::IReaverAdapter.V4.IReaverAdapterV4 reaverAdapter, ILoggerAdapterV1 loggerAdapter,
            FSharpOption<IAppStateDataStoreAdapterV1> appStateDataStoreAdapter, IDownloaderV1 downloader,
            FSharpOption<global::IEventDataStoreAdapter.V2.IEventDataStoreAdapterV2> eventDataStoreAdapter, IPhobosCommunicatorV1 phobosCommunicator,
            SettingsV4 settings, IRealtimeAdapterV3 realtimeAdapter, FSharpOption<IRemoteAuthClientV4> remoteAuthClient)
        {
            this.telemetryAdapter = telemetryAdapter;
            this.reaverAdapter = reaverAdapter;
            this.loggerAdapter = loggerAdapter;
            this.appStateDataStoreAdapter = appStateDataStoreAdapter;
            this.downloader = downloader;
            this.eventDataStoreAdapter = eventDataStoreAdapter;
            this.phobosCommunicator = phobosCommunicator;
            this.settings = settings;
            this.realtimeAdapter = realtimeAdapter;
            // remoteAuthClient is the only member new to V4 that is wrapped in an option, so a
            // host without such a client still builds a V4 bundle by passing None.
            this.remoteAuthClient = remoteAuthClient;
        }

        public ITelemetryAdapterV1 telemetryAdapter { get; }
        public global::IReaverAdapter.V4.IReaverAdapterV4 reaverAdapter { get; }
        public ILoggerAdapterV1 loggerAdapter { get; }
        public FSharpOption<IAppStateDataStoreAdapterV1> appStateDataStoreAdapter { get; }
        public IDownloaderV1 downloader { get; }
        public FSharpOption<global::IEventDataStoreAdapter.V2.IEventDataStoreAdapterV2> eventDataStoreAdapter { get; }
        public IPhobosCommunicatorV1 phobosCommunicator { get; }
        public SettingsV4 settings { get; }
        /// <summary>
        /// The realtime adapter keeps its V3 type, so V3 and V4 add-ons reach the host through the
        /// same IRealtimeAdapterV3.
        /// </summary>
        public IRealtimeAdapterV3 realtimeAdapter { get; }
        public FSharpOption<IRemoteAuthClientV4> remoteAuthClient { get; }
    }
}
