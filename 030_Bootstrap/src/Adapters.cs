/*
 * Implements the objects the host hands to add-ons, each one a thin adapter that turns an add-on
 * call into a message for a host component or into a host call. Telemetry calls become
 * TelemetryMsgs records, with F# options converted to native optionals. Logging prefixes the
 * add-on id and version, and realtime requests and notification updates are posted as single
 * messages. App-state calls map onto a data store, and downloads go through a WebClient that uses
 * the host's proxy settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Addon.Interfaces.V3;
using Addon.Interfaces.V4;
using AddOn.Interfaces.V1;
using FSharpx.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using PhobosTelemetry;
using static Torritix.Notification.V1;

// The adapters the host hands to add-ons.

public static class TelemetryAdapter
{
    /// <summary>Add-on telemetry, posted to the host's telemetry agent.</summary>
    [Serializable]
    public class TelemetryAdapterImpl : ITelemetryAdapterV1
    {
        /// <summary>
        /// This is the host's send function; every Track method builds one message and invokes it
        /// once.
        /// </summary>
        internal readonly FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend;

        public TelemetryAdapterImpl(FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend) { this.telemetrySend = telemetrySend; }

        private static Common.optionalMapStringString ToMap(FSharpOption<FSharpMap<string, string>> metadata)
        {
            // An F# None arrives as null, so a missing metadata map becomes the none() optional
            // rather than an empty map.
            if (metadata == null) return Common.optionalMapStringString.none();
            var map = new Common.MapStringString();
            // Keys are copied one by one into a native map, and since an F# map holds unique keys,
            // no entry is overwritten here.
            foreach (var pair in metadata.Value) map[pair.Key] = pair.Value;
            return Common.optionalMapStringString.makeOptional(map);
        }

        /// <summary>
        /// The version is cast to uint, so in an unchecked context a version of -1 becomes
        /// 4294967295. Record and determination are cast through int, so their numeric values must
        /// match the Telemetry enums.
        /// </summary>
        public void TrackAddon(string trackingId, int version, TelemetryAddonRecordTypeV1 record, TelemetryAddonDeterminationTypeV1 determination, FSharpOption<string> reason) =>
            telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushAddon(new Telemetry.Addon(trackingId, (uint)version, (Telemetry.AddonRecordType)(int)record,
                (Telemetry.DeterminationType)(int)determination, TelemetryHelper.optionStringToOptional(reason))));

        /// <summary>
        /// Unlike TrackAddon, this passes the version as ulong, so in an unchecked context -1
        /// becomes 18446744073709551615.
        /// </summary>
        public void TrackAddonAction(string trackingId, int version, string action, FSharpOption<string> details, FSharpOption<FSharpMap<string, string>> metadata) =>
            telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushAddonAction(new Telemetry.AddonAction(trackingId, (ulong)version, action, TelemetryHelper.optionStringToOptional(details), ToMap(metadata))));

        /// <summary>
        /// A missing addonVersion becomes optionalUint32.none(), and a present one is cast to uint
        /// as the version is in TrackAddon.
        /// </summary>
        public void TrackClick(string objectId, string parentId, FSharpOption<string> trackingId, FSharpOption<int> addonVersion, string action, FSharpOption<string> description, FSharpOption<FSharpMap<string, string>> metadata) =>
            telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushClick(new Telemetry.Click(objectId, parentId, TelemetryHelper.optionStringToOptional(trackingId),
                addonVersion == null ? Common.optionalUint32.none() : Common.optionalUint32.makeOptional((uint)addonVersion.Value), action, TelemetryHelper.optionStringToOptional(description), ToMap(metadata))));

        /// <summary>
        /// The exception is sent unchanged, paired with details, as a different message kind from
        /// the download failure below, which pairs it with the URL.
        /// </summary>
        public void TrackException(Exception e, string details) =>
            telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushExceptionDetails(new Tuple<Exception, string>(e, details)));

        /// <summary>
        /// Both optional strings and the add-on version go through the same conversions as in
        /// TrackClick.
        /// </summary>
        public void TrackView(string objectId, FSharpOption<string> trackingId, FSharpOption<int> addonVersion, FSharpOption<string> parentId) =>
            telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushView(new Telemetry.View(objectId, TelemetryHelper.optionStringToOptional(trackingId),
                addonVersion == null ? Common.optionalUint32.none() : Common.optionalUint32.makeOptional((uint)addonVersion.Value), TelemetryHelper.optionStringToOptional(parentId))));
    }
}

public static class LoggerAdapter
{
    /// <summary>Add-on logging into the host's log, each line tagged with the add-on id and version.</summary>
    [Serializable]
    public class LoggerAdapterImpl : ILoggerAdapterV1
    {
        /// <summary>
        /// For id x, version 2 and message hi, the logged line reads [x v2] hi.
        /// </summary>
        private const string Format = "[{0} v{1}] {2}";
        public void Debug(string id, int version, string msg) => Logger.Log.Debug(Format, id, version, msg);
        public void Info(string id, int version, string msg) => Logger.Log.Info(Format, id, version, msg);
        public void Warn(string id, int version, string msg) => Logger.Log.Warn(Format, id, version, msg);
        public void Error(string id, int version, string msg) => Logger.Log.Error(Format, id, version, msg);
        public void Fatal(string id, int version, string msg) => Logger.Log.Fatal(Format, id, version, msg);
    }
}

public static partial class RealtimeAdapter
{
    /// <summary>A realtime add-on's requests, posted to the add-on orchestrator.</summary>
    [Serializable]
    public class RealtimeAdapterImpl : IRealtimeAdapterV3
    {
        /// <summary>
        /// This is the orchestrator's post function; each method posts one message carrying the id
        /// and version unchanged.
        /// </summary>
        private readonly FSharpFunc<AddonCommon.AddonOrchestratorMsgs, Unit> post;
        public RealtimeAdapterImpl(FSharpFunc<AddonCommon.AddonOrchestratorMsgs, Unit> post) { this.post = post; }
        public void ShowRealtimeNotification(string id, int version) => post.Invoke(AddonCommon.AddonOrchestratorMsgs.NewShowRealtimeNotification(id, version));
        public void LaunchHiddenRealtime(string id, int version) => post.Invoke(AddonCommon.AddonOrchestratorMsgs.NewLaunchHiddenRealtime(id, version));
        public void RemoveFromRealtimeSet(string id, int version) => post.Invoke(AddonCommon.AddonOrchestratorMsgs.NewRemoveFromRealtimeSet(id, version));
    }
}

namespace RemoteAuthClientAdapter
{
    /// <summary>Messages of the remote-authentication client agent the host may be given.</summary>
    [Serializable]
    public abstract class RemoteAuthClientMsgs
    {
    }

    /// <summary>The remote-authentication client handed to V4 add-ons, over the host's agent.</summary>
    [Serializable]
    public class RemoteAuthClientAdapterImpl : IRemoteAuthClientV4
    {
        /// <summary>
        /// The host's remote-authentication agent, set once in the constructor and never replaced,
        /// since the field is readonly.
        /// </summary>
        internal readonly AutoCancelAgent<RemoteAuthClientMsgs> agent;
        public RemoteAuthClientAdapterImpl(AutoCancelAgent<RemoteAuthClientMsgs> agent) { this.agent = agent; }
    }
}

public static partial class PhobosCommunicator
{
    /// <summary>A notification's completion and page updates, sent to the service's client.</summary>
    [Serializable]
    public class PhobosCommunicatorAdapter : IPhobosCommunicatorV1
    {
        private readonly FSharpFunc<PhobosCommunicationMessages, Unit> send;
        public PhobosCommunicatorAdapter(FSharpFunc<PhobosCommunicationMessages, Unit> send) { this.send = send; }

        /// <summary>
        /// The id, version, result and completion time go into one completion record, which is sent
        /// as a single message.
        /// </summary>
        public void SendNotificationCompleteMessage(string id, int version, NotificationCompleteResultEnumV1 result, DateTime completionTime) =>
            send.Invoke(PhobosCommunicationMessages.NewCompletionMessage(new NotificationCompletionRecord(id, version, result, completionTime)));

        /// <summary>
        /// The element id and its new HTML travel together in one update record, sent as a single
        /// message.
        /// </summary>
        public void SendNotificationHtmlUpdateMessage(string id, int version, string elementId, string elementHtml) =>
            send.Invoke(PhobosCommunicationMessages.NewHTMLUpdateMessage(new NotificationHTMLUpdateRecord(id, version, elementId, elementHtml)));
    }
}

public static partial class AppStateDataStoreAdapter
{
    public partial class AppStateAdapter
    {
        public AppStateAdapter(datastore.AppStateDataStore appState) { this.appState = appState; }

        public void AddEntry(string key, string value) => appState.insert(key, value);
        /// <summary>
        /// A missing key gives null, which F# reads as None, and the value is read only after
        /// contains confirms the key.
        /// </summary>
        public FSharpOption<string> RequestEntry(string key) => appState.contains(key) ? FSharpOption<string>.Some(appState.data(key)) : null;
        public void RemoveEntry(string key) => appState.remove(key);
    }
}

public static partial class DownloadAdapter
{
    public partial class AddOnDownloader
    {
        /// <summary>
        /// appState may be None, and it is passed on to the proxy lookup on every download.
        /// </summary>
        public AddOnDownloader(FSharpOption<datastore.AppStateDataStore> appState, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
        {
            this.appState = appState;
            mTelemetrySend = telemetrySend;
        }

        /// <summary>None when downloads are off or the download fails (which is logged and tracked).</summary>
        private FSharpOption<T> Download<T>(Uri destUrl, Func<WebClient, T> download)
        {
            // The setting is checked on every call, so turning downloads off affects the next
            // request. A refusal is only logged and is not sent as telemetry.
            if (!GetDownloadAllowed())
            {
                Logger.Log.Info("Downloads are disabled. '{0}' will not be downloaded.", destUrl);
                return null;
            }
            try
            {
                // A new WebClient is made for each call and disposed when the download finishes or
                // throws.
                using (var client = new WebClient())
                {
                    // Proxy settings are read from appState each time, and when no proxy is built
                    // the client keeps its default proxy.
                    FSharpOption<WebProxy> proxy = NetworkProxy.createWebProxy(Logger.Log, NetworkProxyHelper.getProxySettings(appState));
                    if (proxy != null) client.Proxy = proxy.Value;
                    // The download runs inside the try, so an exception from it, from the proxy
                    // lookup or from client setup is caught below.
                    return FSharpOption<T>.Some(download(client));
                }
            }
            catch (Exception ex)
            {
                // A failure is both logged and sent as an exception message carrying the URL, and
                // the caller sees only None.
                Logger.Log.Warn(ex, "Error when downloading from url '{0}'", destUrl);
                mTelemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushException(new Tuple<Exception, Common.optionalString>(ex, Common.optionalString.makeOptional(destUrl.ToString()))));
                return null;
            }
        }

        /// <summary>
        /// DownloadData returns the body as bytes, while DownloadString decodes it as text using
        /// the client's encoding.
        /// </summary>
        public FSharpOption<byte[]> DownloadByteArray(Uri destUrl) => Download(destUrl, c => c.DownloadData(destUrl));
        public FSharpOption<string> DownloadString(Uri destUrl) => Download(destUrl, c => c.DownloadString(destUrl));
    }
}
