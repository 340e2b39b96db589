/*
 * Gathers add-ons for the orchestrator and passes requests to its mailbox agent,
 * AddonOrchestratorMBP. DownloadAndLoadHelper sends a start telemetry event, makes sure the
 * download folder exists, optionally downloads add-ons, then calls LoadHelper and sends a
 * completion event. LoadHelper builds one set of shared adapters and wraps them in load parameters
 * for interface versions 1 to 4. It loads add-ons from the download folder and, if present, the
 * on-the-box folder, filters them by version and removes duplicates. The public members check
 * initialisation, then post a message to the agent; only GetNotifications waits for a reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Addon.Interfaces.V2;
using Addon.Interfaces.V3;
using Addon.Interfaces.V4;
using AddOn.Interfaces.V1;
using FSharpx.Control;
using static IEventDataStoreAdapter.V1;
using static IEventDataStoreAdapter.V2;
using static IReaverAdapter.V1;
using static IReaverAdapter.V2;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

public static partial class AddonOrchestrator
{
    public partial class OrchestratorState : IDisposable
    {
        /// <summary>
        /// Loads, filters and de-duplicates every add-on and notification, and returns runnable
        /// add-ons as a lazy sequence of async jobs plus six notification or realtime arrays. It
        /// reads the instance fields (Reaver, appStateDataStore, telemetry, download and on-the-box
        /// folders) as well as its arguments. The attribute marks each of the three parameters as
        /// its own curried group. It does no downloading, so whatever is already in
        /// addonDownloadFolder is what gets loaded.
        /// </summary>
        [CompilationArgumentCounts(new int[]
        {
            1,
            1,
            1
        })]
        internal Tuple<IEnumerable<FSharpAsync<Unit>>, AddonCommon.TriggeredNotificationV1[], AddonCommon.TriggeredNotificationV2[], IToolboxCustomNotificationV3[], IToolboxRealtimeAddonV3[], IToolboxCustomNotificationV4[], IToolboxRealtimeAddonV4[]> LoadHelper(FSharpOption<datastore.EventDataStore> eventDataStore, AutoCancelAgent<Phobos.PhobosState.PhobosStateAction> phobosState, PhobosInterface.CertStoreLocation certStoreLocaction)
        {
            // InitCount below 1 means construction has not finished, and FailInit raises an error
            // so nothing runs against half-built state; every member here repeats this guard.
            if (Volatile.Read(ref this.InitCount) < 1)
            {
                LanguagePrimitives.IntrinsicFunctions.FailInit();
            }
            // A single Reaver adapter instance is shared by all four load-parameter versions and
            // is also used below to read the device tree.
            var reaverAdapter = new ReaverAdapter.ReaverAdapterService(this.Reaver, phobosState);
            var v = new TelemetryAdapter.TelemetryAdapterImpl(this.telemetrySend);
            var logger = new LoggerAdapter.LoggerAdapterImpl();
            // Option mapping: with no app-state store the adapter is None, and the same None
            // reaches every load-parameter version.
            FSharpOption<IAppStateDataStoreAdapterV1> appStateAdapter = OptionModule.Map<datastore.AppStateDataStore, IAppStateDataStoreAdapterV1>(new AddonOrchestrator.AppStateDataStoreAdapterFactory(), this.appStateDataStore);
            var v3 = new DownloadAdapter.AddOnDownloader(this.appStateDataStore, this.telemetrySend);
            // The event store adapter is built once; each parameter version below gets its own V1
            // or V2 interface view of this same optional object.
            FSharpOption<EventDataStoreAdapter.EventDataStoreAdapterImpl> eventAdapter = OptionModule.Map<datastore.EventDataStore, EventDataStoreAdapter.EventDataStoreAdapterImpl>(new AddonOrchestrator.EventDataStoreAdapterFactory(), eventDataStore);
            var communicator = new PhobosCommunicator.PhobosCommunicatorAdapter(this.dataSendFunction);
            // Realtime add-ons reach this orchestrator's own mailbox through this poster, so their
            // messages come back in as agent messages.
            var v4 = new RealtimeAdapter.RealtimeAdapterImpl(new AddonOrchestrator.AddonMessagePoster(this.AddonOrchestratorMBP));
            var v2 = OptionModule.Map<AutoCancelAgent<RemoteAuthClientAdapter.RemoteAuthClientMsgs>, RemoteAuthClientAdapter.RemoteAuthClientAdapterImpl>(new AddonOrchestrator.RemoteAuthClientAdapterFactory(), this.remoteAuthClientMBP);
            // Version 1 parameters carry no settings and expose the event store through the V1
            // interface.
            var v5 = new LoadParametersV1(v, reaverAdapter, logger, appStateAdapter, v3, OptionModule.Map<EventDataStoreAdapter.EventDataStoreAdapterImpl, IEventDataStoreAdapterV1>(new AddonOrchestrator.EventDataStoreAdapterV1Upcast(), eventAdapter), communicator);
            // TryPostAndReply waits at most 5000 ms. If the telemetry agent does not answer in
            // time, or answers with no provider, the nested option collapses to None and
            // dataUploadEnabled is None rather than false.
            FSharpOption<bool> dataUploadEnabled = OptionModule.Bind<Telemetry.SQLiteDatabaseAndRecordBufferProvider, bool>(new AddonOrchestrator.DataUploadEnabledReader(), OptionModule.Bind<FSharpOption<Telemetry.SQLiteDatabaseAndRecordBufferProvider>, Telemetry.SQLiteDatabaseAndRecordBufferProvider>(new AddonOrchestrator.OptionalDatabaseProviderIdentity(), this.telemetry.mbp.TryPostAndReply<FSharpOption<Telemetry.SQLiteDatabaseAndRecordBufferProvider>>(new AddonOrchestrator.GetDatabaseAndRecordBufferProviderMsgFactory(), FSharpOption<int>.Some(5000))));
            // Item1 of the device tree is an optional device; deviceId is None whenever that
            // device or its selected id is absent.
            FSharpOption<string> deviceId = OptionModule.Bind<DeviceV1, string>(new AddonOrchestrator.DeviceIdSelector(), ((IReaverAdapterV2)reaverAdapter).GetDeviceTree().Item1);
            // Same 5000 ms request-and-flatten pattern as above; a slow telemetry agent gives
            // None, and LoadHelper does not fail.
            FSharpOption<string> telemetryDeviceId = OptionModule.Bind<FSharpOption<string>, string>(new AddonOrchestrator.OptionalStringIdentity(), this.telemetry.mbp.TryPostAndReply<FSharpOption<string>>(new AddonOrchestrator.DeviceIdRequestMsg(), FSharpOption<int>.Some(5000)));
            // Version 2 adds SettingsV2 but still gets the V1 event store view.
            var v6 = new LoadParametersV2(v, reaverAdapter, logger, appStateAdapter, v3, OptionModule.Map<EventDataStoreAdapter.EventDataStoreAdapterImpl, IEventDataStoreAdapterV1>(new AddonOrchestrator.EventDataStoreAdapterV1Conversion(), eventAdapter), communicator, new SettingsV2(dataUploadEnabled, deviceId));
            // Version 3 moves to the V2 event store view and adds the realtime adapter.
            var v7 = new LoadParametersV3(v, reaverAdapter, logger, appStateAdapter, v3, OptionModule.Map<EventDataStoreAdapter.EventDataStoreAdapterImpl, IEventDataStoreAdapterV2>(new AddonOrchestrator.EventDataStoreAdapterV2Upcast(), eventAdapter), communicator, new SettingsV2(dataUploadEnabled, deviceId), v4);
            // Version 4 extends the settings with the telemetry device id and adds the optional
            // remote auth client, which is None when remoteAuthClientMBP is None.
            var v8 = new LoadParametersV4(v, reaverAdapter, logger, appStateAdapter, v3, OptionModule.Map<EventDataStoreAdapter.EventDataStoreAdapterImpl, IEventDataStoreAdapterV2>(new AddonOrchestrator.EventDataStoreAdapterV2Conversion(), eventAdapter), communicator, new SettingsV4(dataUploadEnabled, deviceId, telemetryDeviceId), v4, OptionModule.Map<RemoteAuthClientAdapter.RemoteAuthClientAdapterImpl, IRemoteAuthClientV4>(new AddonOrchestrator.RemoteAuthClientV4Mapper(), v2));
            FSharpOption<FSharp.Data.Runtime.BaseTypes.XmlElement> retrievedManifest;
            // A master manifest can be read only when an app-state store exists; the key checker
            // and value reader both wrap that store's value.
            if (this.appStateDataStore != null)
            {
                datastore.AppStateDataStore value = this.appStateDataStore.Value;
                retrievedManifest = AddonLoader.RetrieveMasterManifest(new AddonOrchestrator.AppStateKeyChecker(value), new AddonOrchestrator.AppStateValueReader(value));
            }
            else
            {
                // A null FSharpOption is None, so loading goes ahead without a master manifest.
                retrievedManifest = null;
            }
            FSharpOption<FSharp.Data.Runtime.BaseTypes.XmlElement> masterManifest = retrievedManifest;
            // Downloaded add-ons are loaded first, using the master manifest if one was found.
            Tuple<AddonLoaderV1.AddonOrNotificationOptionV1[], AddonLoaderV2.AddonOrNotificationOptionV2[], AddonLoaderV3.AddonOrNotificationOptionV3[], AddonLoaderV4.AddonOrNotificationOptionV4[]> loadedAddons = AddonLoader.LoadAddOns(this.addonDownloadFolder, v5, v6, v7, v8, masterManifest, this.telemetrySend, certStoreLocaction);
            Logger.Log.Info("Attempting to load on-the-box addons from directory at {0}", this.otbAddonDirectory);
            FSharpOption<Tuple<AddonLoaderV1.AddonOrNotificationOptionV1[], AddonLoaderV2.AddonOrNotificationOptionV2[], AddonLoaderV3.AddonOrNotificationOptionV3[], AddonLoaderV4.AddonOrNotificationOptionV4[]>> otbResult;
            // A missing on-the-box folder is not an error: it is logged as a warning and that
            // source is skipped.
            if (Directory.Exists(this.otbAddonDirectory))
            {
                // On-the-box add-ons are loaded with the same four parameter sets but always with
                // no master manifest.
                otbResult = FSharpOption<Tuple<AddonLoaderV1.AddonOrNotificationOptionV1[], AddonLoaderV2.AddonOrNotificationOptionV2[], AddonLoaderV3.AddonOrNotificationOptionV3[], AddonLoaderV4.AddonOrNotificationOptionV4[]>>.Some(AddonLoader.LoadAddOns(this.otbAddonDirectory, v5, v6, v7, v8, null, this.telemetrySend, certStoreLocaction));
            }
            else
            {
                Logger.Log.Warn("The on-the-box directory does not exist, assuming customer/variant does not support built-in addons");
                otbResult = null;
            }
            FSharpOption<Tuple<AddonLoaderV1.AddonOrNotificationOptionV1[], AddonLoaderV2.AddonOrNotificationOptionV2[], AddonLoaderV3.AddonOrNotificationOptionV3[], AddonLoaderV4.AddonOrNotificationOptionV4[]>> otbLoadedAddons = otbResult;
            // With no on-the-box result the downloaded tuple is used unchanged. Otherwise the
            // result is whatever AddonTuplePassthrough, built with the downloaded tuple, returns
            // for the on-the-box tuple.
            Tuple<AddonLoaderV1.AddonOrNotificationOptionV1[], AddonLoaderV2.AddonOrNotificationOptionV2[], AddonLoaderV3.AddonOrNotificationOptionV3[], AddonLoaderV4.AddonOrNotificationOptionV4[]> allAddons = OptionModule.DefaultValue<Tuple<AddonLoaderV1.AddonOrNotificationOptionV1[], AddonLoaderV2.AddonOrNotificationOptionV2[], AddonLoaderV3.AddonOrNotificationOptionV3[], AddonLoaderV4.AddonOrNotificationOptionV4[]>>(loadedAddons, OptionModule.Map<Tuple<AddonLoaderV1.AddonOrNotificationOptionV1[], AddonLoaderV2.AddonOrNotificationOptionV2[], AddonLoaderV3.AddonOrNotificationOptionV3[], AddonLoaderV4.AddonOrNotificationOptionV4[]>, Tuple<AddonLoaderV1.AddonOrNotificationOptionV1[], AddonLoaderV2.AddonOrNotificationOptionV2[], AddonLoaderV3.AddonOrNotificationOptionV3[], AddonLoaderV4.AddonOrNotificationOptionV4[]>>(new AddonOrchestrator.AddonTuplePassthrough(loadedAddons), otbLoadedAddons));
            // The version filter returns eight outputs: two lists of V1 triggered add-ons, V1 and
            // V2 notifications, and V3 and V4 custom notifications and realtime add-ons.
            var filteredAddons = AddonOrchestrator.FilterAddonsByVersion(allAddons.Item1, allAddons.Item2, allAddons.Item3, allAddons.Item4);
            AddonLoaderV1.TriggeredAddonV1[] triggeredAddonsToRun = filteredAddons.Item1;
            AddonCommon.TriggeredNotificationV1[] triggeredNotificationsV1 = filteredAddons.Item2;
            AddonLoaderV1.TriggeredAddonV1[] triggeredAddonsToRunNG = filteredAddons.Item3;
            AddonCommon.TriggeredNotificationV2[] triggeredNotificationsV2 = filteredAddons.Item4;
            IToolboxCustomNotificationV3[] triggeredToolboxCustomNotificationsV3 = filteredAddons.Item5;
            IToolboxRealtimeAddonV3[] triggeredToolboxRealtimeAddonsV3 = filteredAddons.Item6;
            IToolboxCustomNotificationV4[] triggeredToolboxCustomNotificationsV4 = filteredAddons.Item7;
            // System.Tuple holds only seven items directly, so the eighth output sits in Rest.
            IToolboxRealtimeAddonV4[] triggeredToolboxRealtimeAddonsV4 = filteredAddons.Rest.Item1;
            // DistinctBy keeps the first element for each (string, int) key and drops later ones.
            // If two entries both give ("a", 2), only the one earlier in the array stays.
            AddonLoaderV1.TriggeredAddonV1[] distinctTriggeredAddonsToRun = ArrayModule.DistinctBy<AddonLoaderV1.TriggeredAddonV1, Tuple<string, int>>(new AddonOrchestrator.TriggeredAddonV1IdVersion(), triggeredAddonsToRun);
            AddonCommon.TriggeredNotificationV1[] distinctTriggeredNotificationsV =
                ArrayModule.DistinctBy<AddonCommon.TriggeredNotificationV1, Tuple<string, int>>(
                    new AddonOrchestrator.TriggeredNotificationV1IdVersion(), triggeredNotificationsV1);
            // The second add-on list uses a different key selector from the first but the same
            // keep-first rule.
            AddonLoaderV1.TriggeredAddonV1[] distinctTriggeredAddonsToRunNG = ArrayModule.DistinctBy<AddonLoaderV1.TriggeredAddonV1, Tuple<string, int>>(new AddonOrchestrator.TriggeredAddonV1IdVersionPair(), triggeredAddonsToRunNG);
            AddonCommon.TriggeredNotificationV2[] distinctTriggeredNotificationsV2 =
                ArrayModule.DistinctBy<AddonCommon.TriggeredNotificationV2, Tuple<string, int>>(
                    new AddonOrchestrator.TriggeredNotificationV2IdVersion(), triggeredNotificationsV2);
            IToolboxCustomNotificationV3[] distinctTriggeredToolboxCustomNotificationsV =
                ArrayModule.DistinctBy<IToolboxCustomNotificationV3, Tuple<string, int>>(
                    new AddonOrchestrator.ToolboxCustomNotificationV3IdVersion(), triggeredToolboxCustomNotificationsV3);
            IToolboxRealtimeAddonV3[] distinctTriggeredToolboxRealtimeAddonsV =
                ArrayModule.DistinctBy<IToolboxRealtimeAddonV3, Tuple<string, int>>(
                    new AddonOrchestrator.ToolboxRealtimeAddonV3IdVersion(), triggeredToolboxRealtimeAddonsV3);
            IToolboxCustomNotificationV4[] distinctTriggeredToolboxCustomNotificationsV4 =
                ArrayModule.DistinctBy<IToolboxCustomNotificationV4, Tuple<string, int>>(
                    new AddonOrchestrator.ToolboxCustomNotificationV4IdVersion(), triggeredToolboxCustomNotificationsV4);
            IToolboxRealtimeAddonV4[] distinctTriggeredToolboxRealtimeAddonsV4 =
                ArrayModule.DistinctBy<IToolboxRealtimeAddonV4, Tuple<string, int>>(
                    new AddonOrchestrator.ToolboxRealtimeAddonV4IdVersion(), triggeredToolboxRealtimeAddonsV4);
            // The second list is placed before the first, so its jobs come first. Seq.map is lazy:
            // AddonRunDelayed is applied each time the sequence is enumerated, not here.
            IEnumerable<FSharpAsync<Unit>> addonsProcessToRun = SeqModule.Map<AddonLoaderV1.TriggeredAddonV1, FSharpAsync<Unit>>(new AddonOrchestrator.AddonRunDelayed(this), ArrayModule.ToSeq<AddonLoaderV1.TriggeredAddonV1>(ArrayModule.Append<AddonLoaderV1.TriggeredAddonV1>(distinctTriggeredAddonsToRunNG, distinctTriggeredAddonsToRun)));
            // Tuple order matters to callers: jobs, then V1 and V2 notifications, V3 custom and
            // realtime, and V4 custom and realtime.
            return
                new Tuple<IEnumerable<FSharpAsync<Unit>>, AddonCommon.TriggeredNotificationV1[],
                    AddonCommon.TriggeredNotificationV2[], IToolboxCustomNotificationV3[],
                    IToolboxRealtimeAddonV3[], IToolboxCustomNotificationV4[],
                    IToolboxRealtimeAddonV4[]>(addonsProcessToRun, distinctTriggeredNotificationsV,
                    distinctTriggeredNotificationsV2, distinctTriggeredToolboxCustomNotificationsV,
                    distinctTriggeredToolboxRealtimeAddonsV, distinctTriggeredToolboxCustomNotificationsV4,
                    distinctTriggeredToolboxRealtimeAddonsV4);
        }

        /// <summary>
        /// Runs the optional download and then LoadHelper, bracketed by start and complete
        /// telemetry events. The appStateDataStore and reaver arguments go only to the downloader.
        /// LoadHelper reads the instance's own appStateDataStore and Reaver fields instead. Each of
        /// the six parameters is its own curried group.
        /// </summary>
        [CompilationArgumentCounts(new int[]
        {
            1,
            1,
            1,
            1,
            1,
            1
        })]
        internal Tuple<IEnumerable<FSharpAsync<Unit>>, AddonCommon.TriggeredNotificationV1[], AddonCommon.TriggeredNotificationV2[], IToolboxCustomNotificationV3[], IToolboxRealtimeAddonV3[], IToolboxCustomNotificationV4[], IToolboxRealtimeAddonV4[]> DownloadAndLoadHelper(bool downloadAllowed, FSharpOption<datastore.AppStateDataStore> appStateDataStore, FSharpOption<datastore.EventDataStore> eventDataStore, reaver.IReaver reaver, AutoCancelAgent<Phobos.PhobosState.PhobosStateAction> phobosState, PhobosInterface.CertStoreLocation certStoreLocaction)
        {
            AddonOrchestrator.OrchestratorState agent_MB = this;
            if (Volatile.Read(ref this.InitCount) < 1)
            {
                LanguagePrimitives.IntrinsicFunctions.FailInit();
            }
            Logger.Log.Info("Creating addon directory at {0}", this.addonDownloadFolder);
            // The start event is sent before any filesystem work, so it is recorded even if a
            // later step throws.
            this.telemetrySend.Invoke(PhobosTelemetry.TelemetryHelper.TelemetryMsgs.NewPushClientEvent(new Tuple<string, FSharpOption<string>, FSharpOption<string>>("start_addon_orchestrator", null, null)));
            // The folder is ensured before downloading, because downloads are written into it and
            // LoadHelper reads from it.
            TryHelper.tryCreateDirectory(this.addonDownloadFolder);
            // With downloads disallowed, LoadHelper still loads whatever add-ons are already in
            // the folder.
            if (downloadAllowed)
            {
                Logger.Log.Info("Downloading addons...");
                AddonDownloader.DownloadAddons(this.masterManifestUrl, this.addonDownloadFolder, appStateDataStore, reaver, this.telemetrySend);
                Logger.Log.Info("Downloading addons complete.");
            }
            else
            {
                Logger.Log.Info("Downloads not allowed. Skipping downloading addons.");
            }
            // Loading must come after downloading so that newly fetched add-ons are included.
            Tuple<IEnumerable<FSharpAsync<Unit>>, AddonCommon.TriggeredNotificationV1[],
                    AddonCommon.TriggeredNotificationV2[], IToolboxCustomNotificationV3[],
                    IToolboxRealtimeAddonV3[], IToolboxCustomNotificationV4[],
                    IToolboxRealtimeAddonV4[]> addons = agent_MB.LoadHelper(eventDataStore, phobosState, certStoreLocaction);
            // The completion event is sent only if every step above returns normally; an exception
            // leaves only the start event.
            this.telemetrySend.Invoke(PhobosTelemetry.TelemetryHelper.TelemetryMsgs.NewPushClientEvent(new Tuple<string, FSharpOption<string>, FSharpOption<string>>("complete_addon_orchestrator", null, null)));
            return addons;
        }

        /// <summary>
        /// Blocks the caller until the agent answers with the four notification collections. The
        /// null argument is a None timeout, so there is no time limit on the wait.
        /// </summary>
        public Tuple<IEnumerable<AddonCommon.TriggeredNotificationV1>, IEnumerable<AddonCommon.TriggeredNotificationV2>, IEnumerable<IToolboxCustomNotificationV3>, IEnumerable<IToolboxCustomNotificationV4>> GetNotifications()
        {
            if (Volatile.Read(ref this.InitCount) < 1)
            {
                LanguagePrimitives.IntrinsicFunctions.FailInit();
            }
            return this.AddonOrchestratorMBP.PostAndReply<Tuple<IEnumerable<AddonCommon.TriggeredNotificationV1>, IEnumerable<AddonCommon.TriggeredNotificationV2>, IEnumerable<IToolboxCustomNotificationV3>, IEnumerable<IToolboxCustomNotificationV4>>>(new AddonOrchestrator.GetNotificationsMessageFactory(), null);
        }

        /// <summary>
        /// Posts Cancel and returns at once; the agent handles it in its own turn.
        /// </summary>
        public void Cancel()
        {
            if (Volatile.Read(ref this.InitCount) < 1)
            {
                LanguagePrimitives.IntrinsicFunctions.FailInit();
            }
            this.AddonOrchestratorMBP.Post(AddonCommon.AddonOrchestratorMsgs.Cancel);
        }

        /// <summary>
        /// Queues a download-and-load request and returns without waiting; the arguments travel
        /// inside the message unchanged.
        /// </summary>
        [CompilationArgumentCounts(new int[]
        {
            1,
            1,
            1,
            1
        })]
        public void DownloadAndLoadAddons(bool downloadAllowed, FSharpOption<datastore.AppStateDataStore> appStateDataStore, FSharpOption<datastore.EventDataStore> eventDataStore, PhobosInterface.CertStoreLocation certStoreLocaction)
        {
            if (Volatile.Read(ref this.InitCount) < 1)
            {
                LanguagePrimitives.IntrinsicFunctions.FailInit();
            }
            this.AddonOrchestratorMBP.Post(AddonCommon.AddonOrchestratorMsgs.NewDownloadAndLoad(downloadAllowed, appStateDataStore, eventDataStore, certStoreLocaction));
        }

        /// <summary>
        /// Queues a load-only request with no download step; like the other posts, it does not wait
        /// for completion.
        /// </summary>
        [CompilationArgumentCounts(new int[]
        {
            1,
            1
        })]
        public void LoadAddons(FSharpOption<datastore.EventDataStore> eventDataStore, PhobosInterface.CertStoreLocation certStoreLocaction)
        {
            if (Volatile.Read(ref this.InitCount) < 1)
            {
                LanguagePrimitives.IntrinsicFunctions.FailInit();
            }
            this.AddonOrchestratorMBP.Post(AddonCommon.AddonOrchestratorMsgs.NewLoad(eventDataStore, certStoreLocaction));
        }

        /// <summary>
        /// Turns a Reaver realtime result into a version 3 realtime message by converting its
        /// device and property objects, then posts it to the agent.
        /// </summary>
        public void PostRealtimeEvent(Phobos.Reaver.RealtimeObserver.RealtimeAddonResults realtimeEvent)
        {
            if (Volatile.Read(ref this.InitCount) < 1)
            {
                LanguagePrimitives.IntrinsicFunctions.FailInit();
            }
            RealtimeMsgsV3 deviceEvent;
            switch (realtimeEvent.Tag)
            {
            // Tags 0 and 1 carry only a device.
            case 0:
            {
                Phobos.Reaver.RealtimeObserver.RealtimeAddonResults.DeviceAdded deviceAdded = (Phobos.Reaver.RealtimeObserver.RealtimeAddonResults.DeviceAdded)realtimeEvent;
                reaver.IDevice item = deviceAdded.item;
                deviceEvent = RealtimeMsgsV3.NewDeviceAdded(ReaverTransformations.transformIDeviceToDevice(item));
                break;
            }
            case 1:
            {
                Phobos.Reaver.RealtimeObserver.RealtimeAddonResults.DeviceRemoved deviceRemoved = (Phobos.Reaver.RealtimeObserver.RealtimeAddonResults.DeviceRemoved)realtimeEvent;
                reaver.IDevice item = deviceRemoved.item;
                deviceEvent = RealtimeMsgsV3.NewDeviceRemoved(ReaverTransformations.transformIDeviceToDevice(item));
                break;
            }
            // Tags 2 to 4 carry a device in item1 and a property in item2, and both are converted.
            case 2:
            {
                Phobos.Reaver.RealtimeObserver.RealtimeAddonResults.DevicePropertyAdded devicePropertyAdded = (Phobos.Reaver.RealtimeObserver.RealtimeAddonResults.DevicePropertyAdded)realtimeEvent;
                reaver.IDeviceProperty item5 = devicePropertyAdded.item2;
                reaver.IDevice item = devicePropertyAdded.item1;
                deviceEvent = RealtimeMsgsV3.NewDevicePropertyAdded(ReaverTransformations.transformIDeviceToDevice(item), ReaverTransformations.transformIDevicePropertyToProperty(item5));
                break;
            }
            case 3:
            {
                Phobos.Reaver.RealtimeObserver.RealtimeAddonResults.DevicePropertyRemoved devicePropertyRemoved = (Phobos.Reaver.RealtimeObserver.RealtimeAddonResults.DevicePropertyRemoved)realtimeEvent;
                reaver.IDeviceProperty item6 = devicePropertyRemoved.item2;
                reaver.IDevice item = devicePropertyRemoved.item1;
                deviceEvent = RealtimeMsgsV3.NewDevicePropertyRemoved(ReaverTransformations.transformIDeviceToDevice(item), ReaverTransformations.transformIDevicePropertyToProperty(item6));
                break;
            }
            // Any tag other than 0 to 3 is treated as DevicePropertyUpdated.
            default:
            {
                Phobos.Reaver.RealtimeObserver.RealtimeAddonResults.DevicePropertyUpdated devicePropertyUpdated = (Phobos.Reaver.RealtimeObserver.RealtimeAddonResults.DevicePropertyUpdated)realtimeEvent;
                reaver.IDeviceProperty item7 = devicePropertyUpdated.item2;
                reaver.IDevice item = devicePropertyUpdated.item1;
                deviceEvent = RealtimeMsgsV3.NewDevicePropertyUpdated(ReaverTransformations.transformIDeviceToDevice(item), ReaverTransformations.transformIDevicePropertyToProperty(item7));
                break;
            }
            }
            // The post returns before any add-on handles the event.
            this.AddonOrchestratorMBP.Post(AddonCommon.AddonOrchestratorMsgs.NewPostRealtimeEvent(deviceEvent));
        }
    }
}
