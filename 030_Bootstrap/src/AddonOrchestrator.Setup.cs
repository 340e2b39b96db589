/*
 * Sets up the add-on orchestrator. The state constructor keeps the services and paths the loads
 * use, wraps the state in an FSharpRef, and starts an AutoCancelAgent over AddonOrchestratorMsgs
 * whose body is an AgentBodyClosure. The other constructors build the chain of closure objects the
 * agent loop passes through. Each one captures what the previous one held plus what its stage
 * adds: first the inbox, then the next stage, then an optional cancellation source with the loaded
 * notifications and realtime add-ons, and finally the full V1 to V4 set and the loop function.
 * These constructors only assign fields.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Addon.Interfaces.V3;
using Addon.Interfaces.V4;
using AddonCommon;
using FSharpx.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Phobos.PhobosState;
using static RealtimeAdapter;

// Constructors of the orchestrator state and of the closures of its agent loop.
public static partial class AddonOrchestrator
{
    public partial class OrchestratorState
    {
        /// <summary>
        /// Keeps what the loads need and starts the orchestrator agent, whose loop begins with no
        /// add-ons loaded.
        /// </summary>
        public OrchestratorState(FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Unit> telemetrySend, PhobosTelemetry.TelemetryHelper.TelemetryAutoCancelAgent telemetry,
            FSharpOption<AutoCancelAgent<RemoteAuthClientAdapter.RemoteAuthClientMsgs>> remoteAuthClientMBP, string otbAddonDirectory, string masterManifestUrl,
            FSharpFunc<PhobosCommunicator.PhobosCommunicationMessages, Unit> dataSendFunction, FSharpOption<datastore.AppStateDataStore> appStateDataStore, string addonDownloadFolder,
            reaver.IReaver reaver, FSharpFunc<RealTimeMsgs, Unit> realtimeSendFunction, AutoCancelAgent<PhobosStateAction> phobosState)
        {
            // Every field is assigned before the agent starts at the end, so the agent body, which
            // may run at once, finds them set. The realtime send function and phobosState are not
            // kept on the state; they go only to the agent body.
            this.telemetrySend = telemetrySend;
            this.telemetry = telemetry;
            this.remoteAuthClientMBP = remoteAuthClientMBP;
            this.otbAddonDirectory = otbAddonDirectory;
            this.masterManifestUrl = masterManifestUrl;
            this.dataSendFunction = dataSendFunction;
            this.appStateDataStore = appStateDataStore;
            this.addonDownloadFolder = addonDownloadFolder;
            Reaver = reaver;
            // The FSharpRef wraps this same instance and is handed to the agent body alongside the
            // state itself.
            var self = new FSharpRef<OrchestratorState>(this);
            InitCount = 1;
            // Started last; the running agent's handle is kept in AddonOrchestratorMBP.
            AddonOrchestratorMBP = AutoCancelAgent<AddonOrchestratorMsgs>.Start(new AgentBodyClosure(this, realtimeSendFunction, phobosState, self));
        }
    }

    internal sealed partial class AgentBodyClosure
    {
        internal AgentBodyClosure(OrchestratorState @this, FSharpFunc<RealTimeMsgs, Unit> realtimeSendFunction, AutoCancelAgent<PhobosStateAction> phobosState, FSharpRef<OrchestratorState> this0)
        {
            this.@this = @this;
            this.realtimeSendFunction = realtimeSendFunction;
            this.phobosState = phobosState;
            this.this0 = this0;
        }
    }

    internal sealed partial class OrchestratorClosure
    {
        internal OrchestratorClosure(FSharpFunc<RealTimeMsgs, Unit> realtimeSendFunction, AutoCancelAgent<PhobosStateAction> phobosState, FSharpRef<OrchestratorState> @this, OrchestratorState this0, FSharpMailboxProcessor<AddonOrchestratorMsgs> inbox)
        {
            this.realtimeSendFunction = realtimeSendFunction;
            this.phobosState = phobosState;
            this.@this = @this;
            this.this0 = this0;
            this.inbox = inbox;
        }
    }

    internal sealed partial class CancellationStage<TResult>
    {
        /// <summary>
        /// Keeps the same captured values plus nextStage, the OrchestratorClosure that continues
        /// after this stage.
        /// </summary>
        internal CancellationStage(FSharpFunc<RealTimeMsgs, Unit> realtimeSendFunction, AutoCancelAgent<PhobosStateAction> phobosState, FSharpRef<OrchestratorState> @this, OrchestratorState this0, FSharpMailboxProcessor<AddonOrchestratorMsgs> inbox, OrchestratorClosure nextStage)
        {
            this.realtimeSendFunction = realtimeSendFunction;
            this.phobosState = phobosState;
            this.@this = @this;
            this.this0 = this0;
            this.inbox = inbox;
            this.nextStage = nextStage;
        }
    }

    internal sealed partial class NotificationRunStage<TResult>
    {
        /// <summary>
        /// Carries the optional cancellation source and the V1, V2 and V3 sequences, with no V4
        /// ones. It also holds the parent cancellation stage and the closure passed in as
        /// specializer.
        /// </summary>
        internal NotificationRunStage(FSharpFunc<RealTimeMsgs, Unit> realtimeSendFunction, AutoCancelAgent<PhobosStateAction> phobosState, FSharpRef<OrchestratorState> @this, OrchestratorState this0,
            FSharpMailboxProcessor<AddonOrchestratorMsgs> inbox, OrchestratorClosure specializer, CancellationStage<TResult> parentStage, FSharpOption<CancellationTokenSource> cts,
            IEnumerable<TriggeredNotificationV1> triggerNotificationsV1, IEnumerable<TriggeredNotificationV2> triggerNotificationsV2, IEnumerable<IToolboxCustomNotificationV3> toolboxCustomNotificationV3, IEnumerable<IToolboxRealtimeAddonV3> toolboxRealtimeTupleV3)
        {
            this.realtimeSendFunction = realtimeSendFunction;
            this.phobosState = phobosState;
            this.@this = @this;
            this.this0 = this0;
            this.inbox = inbox;
            this.specializer = specializer;
            this.parentStage = parentStage;
            this.cts = cts;
            this.triggerNotificationsV1 = triggerNotificationsV1;
            this.triggerNotificationsV2 = triggerNotificationsV2;
            this.toolboxCustomNotificationV3 = toolboxCustomNotificationV3;
            this.toolboxRealtimeTupleV3 = toolboxRealtimeTupleV3;
        }
    }

    internal sealed partial class LoopStarter<a>
    {
        internal LoopStarter(FSharpFunc<RealTimeMsgs, Unit> realtimeSendFunction, AutoCancelAgent<PhobosStateAction> phobosState, FSharpRef<OrchestratorState> @this, OrchestratorState this0,
            FSharpMailboxProcessor<AddonOrchestratorMsgs> inbox, FSharpOption<CancellationTokenSource> cts, IEnumerable<TriggeredNotificationV1> triggerNotificationsV1,
            IEnumerable<TriggeredNotificationV2> triggerNotificationsV2, IEnumerable<IToolboxCustomNotificationV3> toolboxCustomNotificationV3, IEnumerable<IToolboxRealtimeAddonV3> toolboxRealtimeTupleV3,
            IEnumerable<IToolboxCustomNotificationV4> toolboxCustomNotificationV4, IEnumerable<IToolboxRealtimeAddonV4> toolboxRealtimeTupleV4, FSharpTypeFunc loop, FSharpRef<OrchestratorState> this1, OrchestratorState this2)
        {
            this.realtimeSendFunction = realtimeSendFunction;
            this.phobosState = phobosState;
            this.@this = @this;
            this.this0 = this0;
            this.inbox = inbox;
            this.cts = cts;
            this.triggerNotificationsV1 = triggerNotificationsV1;
            this.triggerNotificationsV2 = triggerNotificationsV2;
            this.toolboxCustomNotificationV3 = toolboxCustomNotificationV3;
            this.toolboxRealtimeTupleV3 = toolboxRealtimeTupleV3;
            this.toolboxCustomNotificationV4 = toolboxCustomNotificationV4;
            this.toolboxRealtimeTupleV4 = toolboxRealtimeTupleV4;
            this.loop = loop;
            this.this1 = this1;
            this.this2 = this2;
        }
    }

    internal sealed partial class AddonOrchestratorLoopState<a>
    {
        /// <summary>
        /// Takes the same fields in the same order as LoopStarter; a value added to one constructor
        /// is not picked up by the other.
        /// </summary>
        internal AddonOrchestratorLoopState(FSharpFunc<RealTimeMsgs, Unit> realtimeSendFunction, AutoCancelAgent<PhobosStateAction> phobosState, FSharpRef<OrchestratorState> @this, OrchestratorState this0,
            FSharpMailboxProcessor<AddonOrchestratorMsgs> inbox, FSharpOption<CancellationTokenSource> cts, IEnumerable<TriggeredNotificationV1> triggerNotificationsV1,
            IEnumerable<TriggeredNotificationV2> triggerNotificationsV2, IEnumerable<IToolboxCustomNotificationV3> toolboxCustomNotificationV3, IEnumerable<IToolboxRealtimeAddonV3> toolboxRealtimeTupleV3,
            IEnumerable<IToolboxCustomNotificationV4> toolboxCustomNotificationV4, IEnumerable<IToolboxRealtimeAddonV4> toolboxRealtimeTupleV4, FSharpTypeFunc loop, FSharpRef<OrchestratorState> this1, OrchestratorState this2)
        {
            this.realtimeSendFunction = realtimeSendFunction;
            this.phobosState = phobosState;
            this.@this = @this;
            this.this0 = this0;
            this.inbox = inbox;
            this.cts = cts;
            this.triggerNotificationsV1 = triggerNotificationsV1;
            this.triggerNotificationsV2 = triggerNotificationsV2;
            this.toolboxCustomNotificationV3 = toolboxCustomNotificationV3;
            this.toolboxRealtimeTupleV3 = toolboxRealtimeTupleV3;
            this.toolboxCustomNotificationV4 = toolboxCustomNotificationV4;
            this.toolboxRealtimeTupleV4 = toolboxRealtimeTupleV4;
            this.loop = loop;
            this.this1 = this1;
            this.this2 = this2;
        }
    }
}
