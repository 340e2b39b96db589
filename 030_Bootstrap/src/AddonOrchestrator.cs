/*
 * Builds and tears down the addon orchestration loop. FilterAddonsByVersion splits addon and
 * notification options of four interface versions into per-kind arrays. Those arrays feed
 * BuildWorkflow's deferred async loop, together with a mutable reference to the shared
 * OrchestratorState and the mailbox inbox. OrchestratorState holds the telemetry, remote-auth,
 * data-store and send handles that loop uses. Its CancellationHelper stops the loop's token source
 * and each triggered notification and realtime addon passed to it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Addon.Interfaces.V3;
using Addon.Interfaces.V4;
using AddonCommon;
using static AddonLoaderV1;
using static AddonLoaderV2;
using static AddonLoaderV3;
using static AddonLoaderV4;
using datastore;
using FSharpx.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static PhobosCommunicator;
using PhobosTelemetry;
using static RealtimeAdapter;
using reaver;
using RemoteAuthClientAdapter;

[CompilationMapping(SourceConstructFlags.Module)]

public static partial class AddonOrchestrator
{
	internal static FSharpAsync<TResult> BuildWorkflow<TResult>(FSharpFunc<RealTimeMsgs, Unit> realtimeSendFunction, AutoCancelAgent<Phobos.PhobosState.PhobosStateAction> phobosState, FSharpRef<OrchestratorState> @this, OrchestratorState orchestrator, FSharpMailboxProcessor<AddonOrchestratorMsgs> inbox, FSharpOption<CancellationTokenSource> cts, IEnumerable<TriggeredNotificationV1> triggerNotificationsV1, IEnumerable<TriggeredNotificationV2> triggerNotificationsV2, IEnumerable<IToolboxCustomNotificationV3> toolboxCustomNotificationV3, IEnumerable<IToolboxRealtimeAddonV3> toolboxRealtimeTupleV3, IEnumerable<IToolboxCustomNotificationV4> toolboxCustomNotificationV4, IEnumerable<IToolboxRealtimeAddonV4> toolboxRealtimeTupleV4)
	{
		// The closure captures the send functions, state and inbox, so the loop can build its
		// per-message steps from them.
		FSharpTypeFunc builder = new OrchestratorClosure(realtimeSendFunction, phobosState, @this, orchestrator, inbox);
		FSharpRef<OrchestratorState> fSharpRef = @this;
		OrchestratorState state = orchestrator;
		// Delay defers LoopStarter until the returned async is run, so calling BuildWorkflow
		// starts nothing. Each run of the result invokes LoopStarter afresh with the same captured
		// arguments and collections.
		return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new LoopStarter<TResult>(realtimeSendFunction, phobosState, @this, orchestrator, inbox, cts, triggerNotificationsV1, triggerNotificationsV2, toolboxCustomNotificationV3, toolboxRealtimeTupleV3, toolboxCustomNotificationV4, toolboxRealtimeTupleV4, builder, fSharpRef, state));
	}

	/// <summary>
	/// Returns arrays in this order: addons V1, notifications V1, addons V2, notifications V2,
	/// custom V3, realtime V3 and custom V4. Realtime V4 comes last, nested in a one-item tuple,
	/// because Tuple holds at most seven items before its rest slot.
	/// </summary>
	internal static Tuple<TriggeredAddonV1[], TriggeredNotificationV1[], TriggeredAddonV1[], TriggeredNotificationV2[], IToolboxCustomNotificationV3[], IToolboxRealtimeAddonV3[], IToolboxCustomNotificationV4[], Tuple<IToolboxRealtimeAddonV4[]>> FilterAddonsByVersion(AddonOrNotificationOptionV1[] optionsV1, AddonOrNotificationOptionV2[] optionsV2, AddonOrNotificationOptionV3[] optionsV3, AddonOrNotificationOptionV4[] optionsV4)
	{
		// Choose keeps, in input order, only the entries its selector maps to Some. An empty
		// options array gives an empty result.
		TriggeredNotificationV1[] item = ArrayModule.Choose(new SelectNotificationV1(), optionsV1);
		TriggeredAddonV1[] item2 = ArrayModule.Choose(new SelectAddonV1(), optionsV1);
		TriggeredNotificationV2[] item3 = ArrayModule.Choose(new SelectNotificationV2(), optionsV2);
		return new Tuple<TriggeredAddonV1[], TriggeredNotificationV1[], TriggeredAddonV1[], TriggeredNotificationV2[], IToolboxCustomNotificationV3[], IToolboxRealtimeAddonV3[], IToolboxCustomNotificationV4[], Tuple<IToolboxRealtimeAddonV4[]>>(item2, item, ArrayModule.Choose(new SelectAddonV2(), optionsV2), item3, ArrayModule.Choose(new SelectCustomNotificationV3(), optionsV3), ArrayModule.Choose(new SelectRealtimeAddonV3(), optionsV3), ArrayModule.Choose(new SelectCustomNotificationV4(), optionsV4), new Tuple<IToolboxRealtimeAddonV4[]>(ArrayModule.Choose(new SelectRealtimeAddonV4(), optionsV4)));
	}

	[Serializable]
	[CompilationMapping(SourceConstructFlags.ObjectType)]

	public partial class OrchestratorState : IDisposable
	{
		internal FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend;

		internal TelemetryHelper.TelemetryAutoCancelAgent telemetry;

		internal FSharpOption<AutoCancelAgent<RemoteAuthClientMsgs>> remoteAuthClientMBP;

		internal string otbAddonDirectory;

		internal string masterManifestUrl;

		internal FSharpFunc<PhobosCommunicationMessages, Unit> dataSendFunction;

		internal FSharpOption<AppStateDataStore> appStateDataStore;

		internal string addonDownloadFolder;

		internal IReaver Reaver;

		internal AutoCancelAgent<AddonOrchestratorMsgs> AddonOrchestratorMBP;

		/// <summary>
		/// CancellationHelper reads this with Volatile. A value below 1 means construction has not
		/// finished.
		/// </summary>
		internal int InitCount;

		[CompilationArgumentCounts(new[]
		{
			1,
			1,
			1,
			1,
			1,
			1,
			1
		})]
		internal void CancellationHelper(IEnumerable<TriggeredNotificationV1> triggeredNotificationsV1, IEnumerable<TriggeredNotificationV2> triggeredNotificationsV2, IEnumerable<IToolboxCustomNotificationV3> toolboxCustomNotificationV3, IEnumerable<IToolboxRealtimeAddonV3> toolboxRealtimeV3, IEnumerable<IToolboxCustomNotificationV4> toolboxCustomNotificationV4, IEnumerable<IToolboxRealtimeAddonV4> toolboxRealtimeV4, CancellationTokenSource cts)
		{
			// Calling before initialization throws from FailInit outside the try, so the error
			// reaches the caller instead of being logged.
			if (Volatile.Read(ref InitCount) < 1)
			{
				LanguagePrimitives.IntrinsicFunctions.FailInit();
			}

			try
			{
				// Cancel must come before Dispose, because cancelling a disposed source throws
				// ObjectDisposedException.
				cts.Cancel();
				cts.Dispose();
				// The cancel passes run one after another. If one throws, the remaining
				// collections are not cancelled and the catch only logs the error.
				SeqModule.Iterate(new CancelNotificationV1(), triggeredNotificationsV1);
				SeqModule.Iterate(new CancelNotificationV2(), triggeredNotificationsV2);
				SeqModule.Iterate(new CancelCustomNotificationV3(), toolboxCustomNotificationV3);
				SeqModule.Iterate(new CancelRealtimeAddonV3(), toolboxRealtimeV3);
				SeqModule.Iterate(new CancelCustomNotificationV4(), toolboxCustomNotificationV4);
				SeqModule.Iterate(new CancelRealtimeAddonV4(), toolboxRealtimeV4);
				Logger.Log.Debug("Cancel issued in AddonOrchestrator");
			}
			catch (Exception ex)
			{
				// Exceptions end here, so callers get no sign that only part of the cancellation
				// ran.
				Logger.Log.Error(ex, "Error in AddonOrchestrator Cancel");
			}
		}
	}
}
