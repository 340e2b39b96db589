/*
 * Provides the small function objects that the addon orchestrator hands to F# collection, agent
 * and async code. LoopStarter runs one step of the orchestrator loop: it waits for the next inbox
 * message and passes it, with the captured loop state, to AddonOrchestratorLoopState. The other
 * classes dispose notifications and realtime addons of each interface version, wrap datastores and
 * agents in adapters, upcast adapter implementations to versioned interfaces, build telemetry
 * request messages around reply channels, project items to (id, version) keys, and log failed
 * addon runs. Classes with fields capture their values at construction and read them on every
 * Invoke; the rest hold no state.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using FSharpx.Control;
using Addon.Interfaces.V3;
using Addon.Interfaces.V4;

public static partial class AddonOrchestrator
{
	internal sealed partial class LoopStarter<a> : FSharpFunc<Unit, FSharpAsync<a>>
	{
		/// <summary>
		/// Builds one loop iteration as an F# async. Nothing runs until that async is started; it
		/// then receives one message and continues with the binder, which gets every captured value
		/// so that handling the message can use the same state and `loop` to carry on.
		/// </summary>
		public override FSharpAsync<a> Invoke(Unit unitVar)
		{
			// The null argument is F# None for Receive's optional timeout, so this step has no
			// timeout of its own and completes only when a message arrives.
			FSharpAsync<AddonCommon.AddonOrchestratorMsgs> computation = inbox.Receive(null);

			// Each iteration gets a new state object over the same captured references: the
			// notification collections, the cancellation source, the send functions and the loop
			// itself.
			FSharpFunc<AddonCommon.AddonOrchestratorMsgs, FSharpAsync<a>> binder = new AddonOrchestratorLoopState<a>(realtimeSendFunction, phobosState, @this, this0, inbox, cts, triggerNotificationsV1, triggerNotificationsV2, toolboxCustomNotificationV3, toolboxRealtimeTupleV3, toolboxCustomNotificationV4, toolboxRealtimeTupleV4, loop, this1, this2);

			// The activation step first runs `computation` (the receive), then feeds the received
			// message to `binder`, which is the standard bind shape for F# async primitives.
			return AsyncPrimitives.MakeAsync<a>(new AsyncActivationStep<a>(computation, binder));
		}
	}

	[Serializable]
	internal sealed class CancelNotificationV1 : FSharpFunc<AddonCommon.TriggeredNotificationV1, Unit>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal CancelNotificationV1()
		{
		}

		/// <summary>
		/// Disposes the notification held inside the triggered record rather than the record
		/// itself. The explicit cast throws InvalidCastException if that object does not implement
		/// IDisposable. Returning null is how F# unit is represented.
		/// </summary>
		public override Unit Invoke(AddonCommon.TriggeredNotificationV1 triggerNotification)
		{
			((IDisposable)triggerNotification.notification).Dispose();
			return null;
		}
	}

	[Serializable]
	internal sealed class CancelNotificationV2 : FSharpFunc<AddonCommon.TriggeredNotificationV2, Unit>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal CancelNotificationV2()
		{
		}

		/// <summary>
		/// Same disposal as the V1 variant, applied to the V2 record's inner notification.
		/// </summary>
		public override Unit Invoke(AddonCommon.TriggeredNotificationV2 triggerNotification)
		{
			((IDisposable)triggerNotification.notification).Dispose();
			return null;
		}
	}

	[Serializable]
	internal sealed class CancelCustomNotificationV3 : FSharpFunc<IToolboxCustomNotificationV3, Unit>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal CancelCustomNotificationV3()
		{
		}

		/// <summary>
		/// V3 custom notifications are disposed directly because the interface instance is the
		/// disposable object, not a wrapper record.
		/// </summary>
		public override Unit Invoke(IToolboxCustomNotificationV3 triggerNotification)
		{
			((IDisposable)triggerNotification).Dispose();
			return null;
		}
	}

	[Serializable]
	internal sealed class CancelRealtimeAddonV3 : FSharpFunc<IToolboxRealtimeAddonV3, Unit>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal CancelRealtimeAddonV3()
		{
		}

		/// <summary>
		/// Disposes a V3 realtime addon through a cast; an implementation without IDisposable makes
		/// this throw.
		/// </summary>
		public override Unit Invoke(IToolboxRealtimeAddonV3 realtimeAddon)
		{
			((IDisposable)realtimeAddon).Dispose();
			return null;
		}
	}

	[Serializable]
	internal sealed class CancelCustomNotificationV4 : FSharpFunc<IToolboxCustomNotificationV4, Unit>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal CancelCustomNotificationV4()
		{
		}

		/// <summary>
		/// V4 counterpart of the V3 custom-notification disposer.
		/// </summary>
		public override Unit Invoke(IToolboxCustomNotificationV4 triggerNotification)
		{
			((IDisposable)triggerNotification).Dispose();
			return null;
		}
	}

	[Serializable]
	internal sealed class CancelRealtimeAddonV4 : FSharpFunc<IToolboxRealtimeAddonV4, Unit>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal CancelRealtimeAddonV4()
		{
		}

		/// <summary>
		/// V4 counterpart of the V3 realtime-addon disposer.
		/// </summary>
		public override Unit Invoke(IToolboxRealtimeAddonV4 realtimeAddon)
		{
			((IDisposable)realtimeAddon).Dispose();
			return null;
		}
	}

	[Serializable]
	internal sealed class AppStateDataStoreAdapterFactory : FSharpFunc<datastore.AppStateDataStore, AddOn.Interfaces.V1.IAppStateDataStoreAdapterV1>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal AppStateDataStoreAdapterFactory()
		{
		}

		/// <summary>
		/// Creates a new adapter for every call, so two calls with the same store give two separate
		/// adapter instances over that store.
		/// </summary>
		public override AddOn.Interfaces.V1.IAppStateDataStoreAdapterV1 Invoke(datastore.AppStateDataStore ads)
		{
			return new AppStateDataStoreAdapter.AppStateAdapter(ads);
		}
	}

	[Serializable]
	internal sealed class EventDataStoreAdapterFactory : FSharpFunc<datastore.EventDataStore, EventDataStoreAdapter.EventDataStoreAdapterImpl>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal EventDataStoreAdapterFactory()
		{
		}

		/// <summary>
		/// Wraps the event store in the concrete adapter type; the upcast classes below narrow it
		/// to a versioned interface.
		/// </summary>
		public override EventDataStoreAdapter.EventDataStoreAdapterImpl Invoke(datastore.EventDataStore eds)
		{
			return new EventDataStoreAdapter.EventDataStoreAdapterImpl(eds);
		}
	}

	[Serializable]
	internal sealed class AddonMessagePoster : FSharpFunc<AddonCommon.AddonOrchestratorMsgs, Unit>
	{
		/// <summary>
		/// Agent that receives every message passed to Invoke; set once by the constructor.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public AutoCancelAgent<AddonCommon.AddonOrchestratorMsgs> objectArg;

		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal AddonMessagePoster(AutoCancelAgent<AddonCommon.AddonOrchestratorMsgs> objectArg)
		{
			this.objectArg = objectArg;
		}

		/// <summary>
		/// Post enqueues the message and returns without waiting for the agent to process it, so
		/// callers get no result or error back from the handler.
		/// </summary>
		public override Unit Invoke(AddonCommon.AddonOrchestratorMsgs message)
		{
			objectArg.Post(message);
			return null;
		}
	}

	[Serializable]
	internal sealed class RemoteAuthClientAdapterFactory : FSharpFunc<AutoCancelAgent<RemoteAuthClientAdapter.RemoteAuthClientMsgs>, RemoteAuthClientAdapter.RemoteAuthClientAdapterImpl>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal RemoteAuthClientAdapterFactory()
		{
		}

		/// <summary>
		/// Builds the remote-auth adapter around the given agent; the adapter is what the V4 mapper
		/// later exposes as IRemoteAuthClientV4.
		/// </summary>
		public override RemoteAuthClientAdapter.RemoteAuthClientAdapterImpl Invoke(AutoCancelAgent<RemoteAuthClientAdapter.RemoteAuthClientMsgs> agent)
		{
			return new RemoteAuthClientAdapter.RemoteAuthClientAdapterImpl(agent);
		}
	}

	[Serializable]
	internal sealed class EventDataStoreAdapterV1Upcast : FSharpFunc<EventDataStoreAdapter.EventDataStoreAdapterImpl, IEventDataStoreAdapter.V1.IEventDataStoreAdapterV1>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal EventDataStoreAdapterV1Upcast()
		{
		}

		/// <summary>
		/// Implicit reference conversion: the same adapter instance comes back typed as the V1
		/// interface, with no copy or wrapper.
		/// </summary>
		public override IEventDataStoreAdapter.V1.IEventDataStoreAdapterV1 Invoke(EventDataStoreAdapter.EventDataStoreAdapterImpl eds)
		{
			return eds;
		}
	}

	[Serializable]
	internal sealed class DataUploadEnabledReader : FSharpFunc<Telemetry.SQLiteDatabaseAndRecordBufferProvider, FSharpOption<bool>>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal DataUploadEnabledReader()
		{
		}

		/// <summary>
		/// Turns the provider's optionalBool into an F# option. A present value, including false,
		/// becomes Some(value); an absent value becomes null, which F# reads as None. Example:
		/// present false gives Some(false), not None.
		/// </summary>
		public override FSharpOption<bool> Invoke(Telemetry.SQLiteDatabaseAndRecordBufferProvider x)
		{
			Common.optionalBool uploadEnabled = x.dataUploadEnabled();

			if (uploadEnabled.isPresent())
			{
				return FSharpOption<bool>.Some(uploadEnabled.get());
			}

			return null;
		}
	}

	[Serializable]
	internal sealed class OptionalDatabaseProviderIdentity : FSharpFunc<FSharpOption<Telemetry.SQLiteDatabaseAndRecordBufferProvider>, FSharpOption<Telemetry.SQLiteDatabaseAndRecordBufferProvider>>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal OptionalDatabaseProviderIdentity()
		{
		}

		/// <summary>
		/// Identity over the optional provider, for call sites that need a projection function but
		/// must leave the value as it is.
		/// </summary>
		public override FSharpOption<Telemetry.SQLiteDatabaseAndRecordBufferProvider> Invoke(FSharpOption<Telemetry.SQLiteDatabaseAndRecordBufferProvider> x)
		{
			return x;
		}
	}

	[Serializable]
	internal sealed class GetDatabaseAndRecordBufferProviderMsgFactory : FSharpFunc<FSharpAsyncReplyChannel<FSharpOption<Telemetry.SQLiteDatabaseAndRecordBufferProvider>>, PhobosTelemetry.TelemetryHelper.TelemetryMsgs>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal GetDatabaseAndRecordBufferProviderMsgFactory()
		{
		}

		/// <summary>
		/// Wraps the reply channel in a request message; whoever handles
		/// GetDatabaseAndRecordBufferProvider answers through `rc`, and that reply is the optional
		/// provider the caller awaits.
		/// </summary>
		public override PhobosTelemetry.TelemetryHelper.TelemetryMsgs Invoke(FSharpAsyncReplyChannel<FSharpOption<Telemetry.SQLiteDatabaseAndRecordBufferProvider>> rc)
		{
			return PhobosTelemetry.TelemetryHelper.TelemetryMsgs.NewGetDatabaseAndRecordBufferProvider(rc);
		}
	}

	[Serializable]
	internal sealed class DeviceIdSelector : FSharpFunc<IReaverAdapter.V1.DeviceV1, FSharpOption<string>>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal DeviceIdSelector()
		{
		}

		public override FSharpOption<string> Invoke(IReaverAdapter.V1.DeviceV1 device)
		{
			// Looks up the "OEMServiceTag" device-tree property on the device and returns the
			// helper's option unchanged.
			return Phobos.Reaver.Helper.findDeviceTreeProp("OEMServiceTag", device);
		}
	}

	[Serializable]
	internal sealed class OptionalStringIdentity : FSharpFunc<FSharpOption<string>, FSharpOption<string>>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal OptionalStringIdentity()
		{
		}

		/// <summary>
		/// Identity over an optional string, matching OptionalDatabaseProviderIdentity for the
		/// device-id path.
		/// </summary>
		public override FSharpOption<string> Invoke(FSharpOption<string> x)
		{
			return x;
		}
	}

	[Serializable]
	internal sealed class DeviceIdRequestMsg : FSharpFunc<FSharpAsyncReplyChannel<FSharpOption<string>>, PhobosTelemetry.TelemetryHelper.TelemetryMsgs>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal DeviceIdRequestMsg()
		{
		}

		/// <summary>
		/// Request message for the telemetry system id; the answer comes back as an optional string
		/// through `rc`.
		/// </summary>
		public override PhobosTelemetry.TelemetryHelper.TelemetryMsgs Invoke(FSharpAsyncReplyChannel<FSharpOption<string>> rc)
		{
			return PhobosTelemetry.TelemetryHelper.TelemetryMsgs.NewGetTelemetrySystemId(rc);
		}
	}

	[Serializable]
	internal sealed class EventDataStoreAdapterV1Conversion : FSharpFunc<EventDataStoreAdapter.EventDataStoreAdapterImpl, IEventDataStoreAdapter.V1.IEventDataStoreAdapterV1>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal EventDataStoreAdapterV1Conversion()
		{
		}

		/// <summary>
		/// Same reference conversion as EventDataStoreAdapterV1Upcast: the instance is returned
		/// unchanged, typed as the V1 interface.
		/// </summary>
		public override IEventDataStoreAdapter.V1.IEventDataStoreAdapterV1 Invoke(EventDataStoreAdapter.EventDataStoreAdapterImpl eds)
		{
			return eds;
		}
	}

	[Serializable]
	internal sealed class EventDataStoreAdapterV2Upcast : FSharpFunc<EventDataStoreAdapter.EventDataStoreAdapterImpl, IEventDataStoreAdapter.V2.IEventDataStoreAdapterV2>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal EventDataStoreAdapterV2Upcast()
		{
		}

		/// <summary>
		/// Returns the same adapter instance typed as the V2 interface, so V1 and V2 consumers can
		/// share one underlying adapter.
		/// </summary>
		public override IEventDataStoreAdapter.V2.IEventDataStoreAdapterV2 Invoke(EventDataStoreAdapter.EventDataStoreAdapterImpl eds)
		{
			return eds;
		}
	}

	[Serializable]
	internal sealed class EventDataStoreAdapterV2Conversion : FSharpFunc<EventDataStoreAdapter.EventDataStoreAdapterImpl, IEventDataStoreAdapter.V2.IEventDataStoreAdapterV2>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal EventDataStoreAdapterV2Conversion()
		{
		}

		/// <summary>
		/// Same V2 reference conversion as EventDataStoreAdapterV2Upcast.
		/// </summary>
		public override IEventDataStoreAdapter.V2.IEventDataStoreAdapterV2 Invoke(EventDataStoreAdapter.EventDataStoreAdapterImpl eds)
		{
			return eds;
		}
	}

	[Serializable]
	internal sealed class RemoteAuthClientV4Mapper : FSharpFunc<RemoteAuthClientAdapter.RemoteAuthClientAdapterImpl, IRemoteAuthClientV4>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal RemoteAuthClientV4Mapper()
		{
		}

		/// <summary>
		/// Reference conversion: the remote-auth adapter itself is the V4 client, with no wrapper.
		/// </summary>
		public override IRemoteAuthClientV4 Invoke(RemoteAuthClientAdapter.RemoteAuthClientAdapterImpl rac)
		{
			return rac;
		}
	}

	[Serializable]
	internal sealed class AppStateKeyChecker : FSharpFunc<string, bool>
	{
		/// <summary>
		/// Store captured at construction; every key check goes to this instance.
		/// </summary>
		public datastore.AppStateDataStore validAppstate;

		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal AppStateKeyChecker(datastore.AppStateDataStore validAppstate)
		{
			this.validAppstate = validAppstate;
		}

		/// <summary>
		/// Answers whether the captured store holds `key`, using the store's own contains lookup.
		/// </summary>
		public override bool Invoke(string key)
		{
			return validAppstate.contains(key);
		}
	}

	[Serializable]
	internal sealed class AppStateValueReader : FSharpFunc<string, string>
	{
		/// <summary>
		/// Store captured at construction; every read goes to this instance.
		/// </summary>
		public datastore.AppStateDataStore validAppstate;

		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal AppStateValueReader(datastore.AppStateDataStore validAppstate)
		{
			this.validAppstate = validAppstate;
		}

		/// <summary>
		/// Returns whatever the store's data lookup gives for `key`; this class does not check
		/// first that the key exists.
		/// </summary>
		public override string Invoke(string key)
		{
			return validAppstate.data(key);
		}
	}

	[Serializable]
	internal sealed class AddonTuplePassthrough : FSharpFunc<Tuple<AddonLoaderV1.AddonOrNotificationOptionV1[], AddonLoaderV2.AddonOrNotificationOptionV2[], AddonLoaderV3.AddonOrNotificationOptionV3[], AddonLoaderV4.AddonOrNotificationOptionV4[]>, Tuple<AddonLoaderV1.AddonOrNotificationOptionV1[], AddonLoaderV2.AddonOrNotificationOptionV2[], AddonLoaderV3.AddonOrNotificationOptionV3[], AddonLoaderV4.AddonOrNotificationOptionV4[]>>
	{
		/// <summary>
		/// Tuple captured at construction; its four arrays are appended after the matching arrays
		/// of each incoming tuple.
		/// </summary>
		public Tuple<AddonLoaderV1.AddonOrNotificationOptionV1[], AddonLoaderV2.AddonOrNotificationOptionV2[], AddonLoaderV3.AddonOrNotificationOptionV3[], AddonLoaderV4.AddonOrNotificationOptionV4[]> notificationsAndAddons;

		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal AddonTuplePassthrough(Tuple<AddonLoaderV1.AddonOrNotificationOptionV1[], AddonLoaderV2.AddonOrNotificationOptionV2[], AddonLoaderV3.AddonOrNotificationOptionV3[], AddonLoaderV4.AddonOrNotificationOptionV4[]> notificationsAndAddons)
		{
			this.notificationsAndAddons = notificationsAndAddons;
		}

		/// <summary>
		/// Concatenates per version: each array in the incoming tuple is followed by the
		/// same-version array from the captured tuple. Example: incoming V1 [a, b] and captured V1
		/// [c] give V1 [a, b, c]. The other versions are handled the same way, and the tuple
		/// positions keep their order.
		/// </summary>
		public override Tuple<AddonLoaderV1.AddonOrNotificationOptionV1[], AddonLoaderV2.AddonOrNotificationOptionV2[], AddonLoaderV3.AddonOrNotificationOptionV3[], AddonLoaderV4.AddonOrNotificationOptionV4[]> Invoke(Tuple<AddonLoaderV1.AddonOrNotificationOptionV1[], AddonLoaderV2.AddonOrNotificationOptionV2[], AddonLoaderV3.AddonOrNotificationOptionV3[], AddonLoaderV4.AddonOrNotificationOptionV4[]> tupledArg)
		{
			AddonLoaderV1.AddonOrNotificationOptionV1[] optionsV1 = tupledArg.Item1;

			AddonLoaderV2.AddonOrNotificationOptionV2[] optionsV2 = tupledArg.Item2;

			AddonLoaderV3.AddonOrNotificationOptionV3[] optionsV3 = tupledArg.Item3;

			AddonLoaderV4.AddonOrNotificationOptionV4[] optionsV4 = tupledArg.Item4;
			// The local names run opposite to the tuple positions (item is Item4, item4 is Item1);
			// the Concat calls below still pair each version with its own array.
			AddonLoaderV4.AddonOrNotificationOptionV4[] item = this.notificationsAndAddons.Item4;

			AddonLoaderV3.AddonOrNotificationOptionV3[] item2 = this.notificationsAndAddons.Item3;

			AddonLoaderV2.AddonOrNotificationOptionV2[] item3 = this.notificationsAndAddons.Item2;

			AddonLoaderV1.AddonOrNotificationOptionV1[] item4 = this.notificationsAndAddons.Item1;

			return new Tuple<AddonLoaderV1.AddonOrNotificationOptionV1[], AddonLoaderV2.AddonOrNotificationOptionV2[], AddonLoaderV3.AddonOrNotificationOptionV3[], AddonLoaderV4.AddonOrNotificationOptionV4[]>(ArrayModule.Concat<AddonLoaderV1.AddonOrNotificationOptionV1>(new AddonLoaderV1.AddonOrNotificationOptionV1[][]{optionsV1, item4}), ArrayModule.Concat<AddonLoaderV2.AddonOrNotificationOptionV2>(new AddonLoaderV2.AddonOrNotificationOptionV2[][]{optionsV2, item3}), ArrayModule.Concat<AddonLoaderV3.AddonOrNotificationOptionV3>(new AddonLoaderV3.AddonOrNotificationOptionV3[][]{optionsV3, item2}), ArrayModule.Concat<AddonLoaderV4.AddonOrNotificationOptionV4>(new AddonLoaderV4.AddonOrNotificationOptionV4[][]{optionsV4, item}));
		}
	}

	[Serializable]
	internal sealed class TriggeredAddonV1IdVersion : FSharpFunc<AddonLoaderV1.TriggeredAddonV1, Tuple<string, int>>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal TriggeredAddonV1IdVersion()
		{
		}

		/// <summary>
		/// Projects a triggered addon to an (id, version) key. Tuple&lt;string, int&gt; compares by
		/// value, so ("x", 3) built here equals ("x", 3) built from a notification and the keys can
		/// be matched across types.
		/// </summary>
		public override Tuple<string, int> Invoke(AddonLoaderV1.TriggeredAddonV1 x)
		{
			return new Tuple<string, int>(x.triggerId, x.triggerVersion);
		}
	}

	[Serializable]
	internal sealed class TriggeredNotificationV1IdVersion : FSharpFunc<AddonCommon.TriggeredNotificationV1, Tuple<string, int>>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal TriggeredNotificationV1IdVersion()
		{
		}

		public override Tuple<string, int> Invoke(AddonCommon.TriggeredNotificationV1 x)
		{
			// Same key shape for V1 notifications, so they can be compared with TriggeredAddonV1
			// keys.
			return new Tuple<string, int>(x.triggerId, x.triggerVersion);
		}
	}

	[Serializable]
	internal sealed class TriggeredAddonV1IdVersionPair : FSharpFunc<AddonLoaderV1.TriggeredAddonV1, Tuple<string, int>>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal TriggeredAddonV1IdVersionPair()
		{
		}

		public override Tuple<string, int> Invoke(AddonLoaderV1.TriggeredAddonV1 x)
		{
			// Same projection as TriggeredAddonV1IdVersion, as a separate function instance.
			return new Tuple<string, int>(x.triggerId, x.triggerVersion);
		}
	}

	[Serializable]
	internal sealed class TriggeredNotificationV2IdVersion : FSharpFunc<AddonCommon.TriggeredNotificationV2, Tuple<string, int>>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal TriggeredNotificationV2IdVersion()
		{
		}

		public override Tuple<string, int> Invoke(AddonCommon.TriggeredNotificationV2 x)
		{
			// V2 notification key built from the same fields, in the same order.
			return new Tuple<string, int>(x.triggerId, x.triggerVersion);
		}
	}

	[Serializable]
	internal sealed class ToolboxCustomNotificationV3IdVersion : FSharpFunc<IToolboxCustomNotificationV3, Tuple<string, int>>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal ToolboxCustomNotificationV3IdVersion()
		{
		}

		public override Tuple<string, int> Invoke(IToolboxCustomNotificationV3 x)
		{
			// V3 and V4 interfaces expose Id and Version properties instead of trigger fields; the
			// resulting key has the same (string, int) shape.
			return new Tuple<string, int>(x.Id, x.Version);
		}
	}

	[Serializable]
	internal sealed class ToolboxRealtimeAddonV3IdVersion : FSharpFunc<IToolboxRealtimeAddonV3, Tuple<string, int>>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal ToolboxRealtimeAddonV3IdVersion()
		{
		}

		public override Tuple<string, int> Invoke(IToolboxRealtimeAddonV3 x)
		{
			// Key for V3 realtime addons, the same shape as the notification keys.
			return new Tuple<string, int>(x.Id, x.Version);
		}
	}

	[Serializable]
	internal sealed class ToolboxCustomNotificationV4IdVersion : FSharpFunc<IToolboxCustomNotificationV4, Tuple<string, int>>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal ToolboxCustomNotificationV4IdVersion()
		{
		}

		public override Tuple<string, int> Invoke(IToolboxCustomNotificationV4 x)
		{
			// Key for V4 custom notifications.
			return new Tuple<string, int>(x.Id, x.Version);
		}
	}

	[Serializable]
	internal sealed class ToolboxRealtimeAddonV4IdVersion : FSharpFunc<IToolboxRealtimeAddonV4, Tuple<string, int>>
	{
		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal ToolboxRealtimeAddonV4IdVersion()
		{
		}

		public override Tuple<string, int> Invoke(IToolboxRealtimeAddonV4 x)
		{
			// Key for V4 realtime addons.
			return new Tuple<string, int>(x.Id, x.Version);
		}
	}

	[Serializable]
	internal sealed class PartiallyAppliedFormatter : FSharpFunc<int, string>
	{
		/// <summary>
		/// Formatter that already has its id argument applied; only the version is left to supply.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public FSharpFunc<int, string> Formatter;

		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal PartiallyAppliedFormatter(FSharpFunc<int, string> formatter)
		{
			this.Formatter = formatter;
		}

		/// <summary>
		/// Supplies the last argument and returns the finished message string.
		/// </summary>
		public override string Invoke(int version)
		{
			return Formatter.Invoke(version);
		}
	}

	[Serializable]
	internal sealed class CurriedFormatter : FSharpFunc<string, FSharpFunc<int, string>>
	{
		/// <summary>
		/// Curried format function: id first, then version.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public FSharpFunc<string, FSharpFunc<int, string>> Formatter;

		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal CurriedFormatter(FSharpFunc<string, FSharpFunc<int, string>> formatter)
		{
			this.Formatter = formatter;
		}

		/// <summary>
		/// Applying the id gives a function that still needs the version; wrapping it lets
		/// InvokeFast finish the formatting with one more call.
		/// </summary>
		public override FSharpFunc<int, string> Invoke(string id)
		{
			FSharpFunc<int, string> formatter = Formatter.Invoke(id);

			return new PartiallyAppliedFormatter(formatter);
		}
	}

	[Serializable]
	internal sealed class RunAsyncErrorHandler : FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>>
	{
		/// <summary>
		/// Source of telemetrySend, used to report a failed run.
		/// </summary>
		public OrchestratorState Orchestrator;

		/// <summary>
		/// Addon whose id and version go into the error message.
		/// </summary>
		public AddonLoaderV1.TriggeredAddonV1 addon;

		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal RunAsyncErrorHandler(OrchestratorState orchestrator, AddonLoaderV1.TriggeredAddonV1 addon)
		{
			this.Orchestrator = orchestrator;
			this.addon = addon;
		}

		/// <summary>
		/// Receives the outcome of a caught addon run. Choice1Of2 is success and is ignored;
		/// Choice2Of2 carries the exception, which is logged and sent to telemetry. Both paths
		/// return an empty async, so a failed addon never stops the surrounding computation.
		/// </summary>
		public override FSharpAsync<Unit> Invoke(FSharpChoice<Unit, Exception> result)
		{
			if (result is FSharpChoice<Unit, Exception>.Choice2Of2)
			{
				Exception ex = ((FSharpChoice<Unit, Exception>.Choice2Of2)result).Item;

				FSharpFunc<string, FSharpFunc<int, string>> formatClosure;

				// Format with %s for the id and %i for the version. Example: id "abc" and version
				// 2 give "Error in addon RunAsync (Id = 'abc', Version = 2)".
				formatClosure = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<int, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<int, string>>, Unit, string, string, Tuple<string, int>>("Error in addon RunAsync (Id = \'%s\', Version = %i)"));

				string message;

				// InvokeFast applies id and version in one step through the curried formatter, and
				// the result is the finished string.
				message = FSharpFunc<string, int>.InvokeFast<string>(new CurriedFormatter(formatClosure), addon.triggerId, addon.triggerVersion);

				Logger.Log.Error(ex, message);

				// Telemetry gets the exception with the same text that was logged, so the two can
				// be matched.
				Orchestrator.telemetrySend.Invoke(PhobosTelemetry.TelemetryHelper.TelemetryMsgs.NewPushExceptionDetails(new Tuple<Exception, string>(ex, message)));

				return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
			}

			return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
		}
	}

	[Serializable]
	internal sealed partial class AsyncBindContinuation : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
	{
		/// <summary>
		/// Async that produces the run's outcome as a Choice, success or exception.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public FSharpAsync<FSharpChoice<Unit, Exception>> computation;

		/// <summary>
		/// Continuation applied to that outcome; RunAsyncErrorHandler has exactly this function
		/// type.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>> binder;

		[global::System.Diagnostics.DebuggerNonUserCode()]
		internal AsyncBindContinuation(FSharpAsync<FSharpChoice<Unit, Exception>> computation, FSharpFunc<FSharpChoice<Unit, Exception>, FSharpAsync<Unit>> binder)
		{
			this.computation = computation;
			this.binder = binder;
		}
	}
}
