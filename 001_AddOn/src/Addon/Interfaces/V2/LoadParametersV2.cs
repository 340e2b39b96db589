/*
 * Defines the V2 load bundle. SettingsV2 holds two optional host values, and LoadParametersV2
 * repeats the V1 members with a V2 engine adapter in place of the V1 one, plus the settings.
 * Neither class derives from its V1 counterpart, so a V2 bundle cannot be passed where
 * LoadParametersV1 is expected and the host builds each version on its own. Both constructors
 * store their arguments as given, without checks.
 */
using AddOn.Interfaces.V1;
using Microsoft.FSharp.Core;
using static Torritix.Notification.V1;

namespace Addon.Interfaces.V2
{
    /// <summary>
    /// Host settings an add-on may read: the telemetry opt-in and the device id (service tag),
    /// each None when the host could not tell.
    /// </summary>
    public class SettingsV2
    {
        public SettingsV2(FSharpOption<bool> dataUploadEnabled, FSharpOption<string> deviceId)
        {
            // An F# None is null at run time. C# readers therefore test with
            // FSharpOption<bool>.get_IsSome(dataUploadEnabled) instead of reading .Value, which
            // throws on None.
            this.dataUploadEnabled = dataUploadEnabled;
            this.deviceId = deviceId;
        }

        public FSharpOption<bool> dataUploadEnabled { get; }
        public FSharpOption<string> deviceId { get; }
    }

    /// <summary>
    /// The V1 parameters with a V2 engine adapter and the host settings.
    /// </summary>
    public class LoadParametersV2
    {
        public LoadParametersV2(ITelemetryAdapterV1 telemetryAdapter, global::IReaverAdapter.V2.IReaverAdapterV2 reaverAdapter, ILoggerAdapterV1 loggerAdapter,
            FSharpOption<IAppStateDataStoreAdapterV1> appStateDataStoreAdapter, IDownloaderV1 downloader,
            FSharpOption<global::IEventDataStoreAdapter.V1.IEventDataStoreAdapterV1> eventDataStoreAdapter, IPhobosCommunicatorV1 phobosCommunicator,
            SettingsV2 settings)
        {
            this.telemetryAdapter = telemetryAdapter;
            this.reaverAdapter = reaverAdapter;
            this.loggerAdapter = loggerAdapter;
            this.appStateDataStoreAdapter = appStateDataStoreAdapter;
            this.downloader = downloader;
            this.eventDataStoreAdapter = eventDataStoreAdapter;
            this.phobosCommunicator = phobosCommunicator;
            // settings itself is not wrapped in an option; a value the host could not tell is
            // expressed inside it as None, one field at a time.
            this.settings = settings;
        }

        public ITelemetryAdapterV1 telemetryAdapter { get; }
        public global::IReaverAdapter.V2.IReaverAdapterV2 reaverAdapter { get; }
        public ILoggerAdapterV1 loggerAdapter { get; }
        public FSharpOption<IAppStateDataStoreAdapterV1> appStateDataStoreAdapter { get; }
        public IDownloaderV1 downloader { get; }
        public FSharpOption<global::IEventDataStoreAdapter.V1.IEventDataStoreAdapterV1> eventDataStoreAdapter { get; }
        public IPhobosCommunicatorV1 phobosCommunicator { get; }
        public SettingsV2 settings { get; }
    }
}
