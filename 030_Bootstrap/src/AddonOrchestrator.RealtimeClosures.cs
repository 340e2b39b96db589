/*
 * Function objects that the orchestrator's F#-style code passes around as curried FSharpFunc
 * values. Each one keeps its captured state in public fields and does its work in Invoke.
 * LoadLoopRunner, PartiallyAppliedNotifications and TriggerV2ChainInvoker form a chain: a generic
 * loop is specialized to one result type, given an optional cancellation source, then fed the
 * notification and addon collections one argument at a time. Each step returns the next closure
 * until an FSharpAsync comes out. The other classes are small per-addon callbacks for V3 and V4
 * realtime addons: id-and-version predicates, polling and event checks, sending a
 * show-notification message, and starting an addon's run.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;

using AddonCommon;
using static RealtimeAdapter;

using Addon.Interfaces.V3;
using Addon.Interfaces.V4;

public static partial class AddonOrchestrator
{
    /// <summary>
    /// Adapts a curried function whose six parameters are IEnumerable sequences into one that takes
    /// arrays, which is the shape LoadLoopRunner returns. Arrays pass straight through because T[]
    /// implements IEnumerable&lt;T&gt;.
    /// </summary>
    [Serializable]
    internal sealed class PartiallyAppliedNotifications<TResult> : FSharpFunc<TriggeredNotificationV1[], FSharpFunc<TriggeredNotificationV2[], FSharpFunc<IToolboxCustomNotificationV3[], FSharpFunc<IToolboxRealtimeAddonV3[], FSharpFunc<IToolboxCustomNotificationV4[], FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>>>>>
    {
        /// <summary>
        /// The loop after its cancellation source has been applied, still awaiting all six
        /// collections in V1, V2, custom V3, realtime V3, custom V4, realtime V4 order.
        /// </summary>
        public FSharpFunc<IEnumerable<TriggeredNotificationV1>, FSharpFunc<IEnumerable<TriggeredNotificationV2>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV3>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>>>>> BoundFunction;

        internal PartiallyAppliedNotifications(FSharpFunc<IEnumerable<TriggeredNotificationV1>, FSharpFunc<IEnumerable<TriggeredNotificationV2>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV3>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>>>>> boundFunction)
        {
            BoundFunction = boundFunction;
        }

        public override FSharpFunc<TriggeredNotificationV2[], FSharpFunc<IToolboxCustomNotificationV3[], FSharpFunc<IToolboxRealtimeAddonV3[], FSharpFunc<IToolboxCustomNotificationV4[], FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>>>> Invoke(TriggeredNotificationV1[] triggerNotificationsV1)
        {
            // Applies only the V1 array. TriggerV2ChainInvoker wraps what remains, so the next
            // call again accepts an array instead of an IEnumerable.
            var rest = BoundFunction.Invoke(triggerNotificationsV1);
            return new TriggerV2ChainInvoker<TResult>(rest);
        }
    }

    /// <summary>
    /// Entry point of the chain: a curried function of the optional cancellation source followed by
    /// six arrays, producing FSharpAsync&lt;TResult&gt;.
    /// </summary>
    [Serializable]
    internal sealed class LoadLoopRunner<TResult> : FSharpFunc<FSharpOption<CancellationTokenSource>, FSharpFunc<TriggeredNotificationV1[], FSharpFunc<TriggeredNotificationV2[], FSharpFunc<IToolboxCustomNotificationV3[], FSharpFunc<IToolboxRealtimeAddonV3[], FSharpFunc<IToolboxCustomNotificationV4[], FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>>>>>>
    {
        /// <summary>
        /// Generic F# function value. It must specialize to a curried function that takes the
        /// cancellation option and then six IEnumerable parameters; any other shape makes the cast
        /// in Invoke throw InvalidCastException.
        /// </summary>
        public FSharpTypeFunc loop;

        internal LoadLoopRunner(FSharpTypeFunc loop)
        {
            this.loop = loop;
        }

        public override FSharpFunc<TriggeredNotificationV1[], FSharpFunc<TriggeredNotificationV2[], FSharpFunc<IToolboxCustomNotificationV3[], FSharpFunc<IToolboxRealtimeAddonV3[], FSharpFunc<IToolboxCustomNotificationV4[], FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>>>>> Invoke(FSharpOption<CancellationTokenSource> cts)
        {
            // Specialize<TResult> instantiates the generic loop for this result type on every
            // Invoke. For example, a LoadLoopRunner<Unit> gets a loop whose final async yields
            // Unit.
            var specialized = (FSharpFunc<FSharpOption<CancellationTokenSource>, FSharpFunc<IEnumerable<TriggeredNotificationV1>, FSharpFunc<IEnumerable<TriggeredNotificationV2>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV3>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>>>>>>)loop.Specialize<TResult>();
            // Only the cancellation source is applied here; the remainder goes to
            // PartiallyAppliedNotifications so the caller can keep supplying arrays.
            var rest = specialized.Invoke(cts);
            return new PartiallyAppliedNotifications<TResult>(rest);
        }
    }

    /// <summary>
    /// Callback taking a CancellationTokenSource. It hands that source, together with the six
    /// collections and the state captured at construction, to OrchestratorState.CancellationHelper.
    /// </summary>
    [Serializable]
    internal sealed class CancelStoppedNotifications : FSharpFunc<CancellationTokenSource, Unit>
    {
        /// <summary>
        /// These fields hold the sequence objects given to the constructor, and Invoke passes those
        /// same objects on.
        /// </summary>
        public IEnumerable<TriggeredNotificationV1> triggerNotificationsV1;
        public IEnumerable<TriggeredNotificationV2> triggerNotificationsV2;
        public IEnumerable<IToolboxCustomNotificationV3> toolboxCustomNotificationV3;
        public IEnumerable<IToolboxRealtimeAddonV3> toolboxRealtimeTupleV3;
        public IEnumerable<IToolboxCustomNotificationV4> toolboxCustomNotificationV4;
        public IEnumerable<IToolboxRealtimeAddonV4> toolboxRealtimeTupleV4;
        public OrchestratorState state;

        internal CancelStoppedNotifications(IEnumerable<TriggeredNotificationV1> triggerNotificationsV1, IEnumerable<TriggeredNotificationV2> triggerNotificationsV2, IEnumerable<IToolboxCustomNotificationV3> toolboxCustomNotificationV3, IEnumerable<IToolboxRealtimeAddonV3> toolboxRealtimeTupleV3, IEnumerable<IToolboxCustomNotificationV4> toolboxCustomNotificationV4, IEnumerable<IToolboxRealtimeAddonV4> toolboxRealtimeTupleV4, OrchestratorState state)
        {
            this.triggerNotificationsV1 = triggerNotificationsV1;
            this.triggerNotificationsV2 = triggerNotificationsV2;
            this.toolboxCustomNotificationV3 = toolboxCustomNotificationV3;
            this.toolboxRealtimeTupleV3 = toolboxRealtimeTupleV3;
            this.toolboxCustomNotificationV4 = toolboxCustomNotificationV4;
            this.toolboxRealtimeTupleV4 = toolboxRealtimeTupleV4;
            this.state = state;
        }

        public override Unit Invoke(CancellationTokenSource cancellationTokenSource)
        {
            // The arguments keep the helper's parameter order, with the token source last.
            state.CancellationHelper(triggerNotificationsV1, triggerNotificationsV2, toolboxCustomNotificationV3, toolboxRealtimeTupleV3, toolboxCustomNotificationV4, toolboxRealtimeTupleV4, cancellationTokenSource);
            // Returning null yields the F# unit value.
            return null;
        }
    }

    /// <summary>
    /// Binds one realtime event so the same message can be applied to any number of V3 addons.
    /// </summary>
    [Serializable]
    internal sealed class CheckRealtimeEventV3 : FSharpFunc<IToolboxRealtimeAddonV3, FSharpAsync<Unit>>
    {
        public RealtimeMsgsV3 rtEvent;

        internal CheckRealtimeEventV3(RealtimeMsgsV3 rtEvent)
        {
            this.rtEvent = rtEvent;
        }

        public override FSharpAsync<Unit> Invoke(IToolboxRealtimeAddonV3 x)
        {
            // Returns the addon's async without starting it; whoever receives the result decides
            // when it runs.
            return x.CheckRealtimeEvent(rtEvent);
        }
    }

    /// <summary>
    /// Stateless predicate that asks a V3 addon whether it is polling.
    /// </summary>
    [Serializable]
    internal sealed class IsPollingV3 : FSharpFunc<IToolboxRealtimeAddonV3, bool>
    {
        internal IsPollingV3()
        {
        }

        public override bool Invoke(IToolboxRealtimeAddonV3 x)
        {
            return x.IsPolling();
        }
    }

    /// <summary>
    /// Same as the V3 version. The V4 addon also receives a RealtimeMsgsV3 event, so one event
    /// value serves both addon generations.
    /// </summary>
    [Serializable]
    internal sealed class CheckRealtimeEventV4 : FSharpFunc<IToolboxRealtimeAddonV4, FSharpAsync<Unit>>
    {
        public RealtimeMsgsV3 rtEvent;

        internal CheckRealtimeEventV4(RealtimeMsgsV3 rtEvent)
        {
            this.rtEvent = rtEvent;
        }

        public override FSharpAsync<Unit> Invoke(IToolboxRealtimeAddonV4 x)
        {
            return x.CheckRealtimeEvent(rtEvent);
        }
    }

    /// <summary>
    /// Stateless polling predicate for V4 addons.
    /// </summary>
    [Serializable]
    internal sealed class IsPollingV4 : FSharpFunc<IToolboxRealtimeAddonV4, bool>
    {
        internal IsPollingV4()
        {
        }

        public override bool Invoke(IToolboxRealtimeAddonV4 x)
        {
            return x.IsPolling();
        }
    }

    /// <summary>
    /// Wraps the V3 addon in the ShowNotificationV3 message case and hands it to the captured send
    /// function.
    /// </summary>
    [Serializable]
    internal sealed class SendRealtimeToV3Addon : FSharpFunc<IToolboxRealtimeAddonV3, Unit>
    {
        public FSharpFunc<RealTimeMsgs, Unit> realtimeSendFunction;

        internal SendRealtimeToV3Addon(FSharpFunc<RealTimeMsgs, Unit> realtimeSendFunction)
        {
            this.realtimeSendFunction = realtimeSendFunction;
        }

        public override Unit Invoke(IToolboxRealtimeAddonV3 x)
        {
            return realtimeSendFunction.Invoke(RealTimeMsgs.NewShowNotificationV3(x));
        }
    }

    /// <summary>
    /// True only when both id and version match. The static string.Equals is ordinal and
    /// case-sensitive, so "abc" does not match "ABC", and two null ids count as equal.
    /// </summary>
    [Serializable]
    internal sealed class MatchV3AddonById : FSharpFunc<IToolboxRealtimeAddonV3, bool>
    {
        public int version;
        public string id;

        internal MatchV3AddonById(int version, string id)
        {
            this.version = version;
            this.id = id;
        }

        public override bool Invoke(IToolboxRealtimeAddonV3 x)
        {
            return string.Equals(x.Id, id) && x.Version == version;
        }
    }

    /// <summary>
    /// V4 counterpart, using the ShowNotificationV4 case with the same send function type.
    /// </summary>
    [Serializable]
    internal sealed class SendRealtimeToV4Addon : FSharpFunc<IToolboxRealtimeAddonV4, Unit>
    {
        public FSharpFunc<RealTimeMsgs, Unit> realtimeSendFunction;

        internal SendRealtimeToV4Addon(FSharpFunc<RealTimeMsgs, Unit> realtimeSendFunction)
        {
            this.realtimeSendFunction = realtimeSendFunction;
        }

        public override Unit Invoke(IToolboxRealtimeAddonV4 x)
        {
            return realtimeSendFunction.Invoke(RealTimeMsgs.NewShowNotificationV4(x));
        }
    }

    /// <summary>
    /// Same ordinal id plus exact version test, for V4 addons.
    /// </summary>
    [Serializable]
    internal sealed class MatchV4AddonById : FSharpFunc<IToolboxRealtimeAddonV4, bool>
    {
        public int version;
        public string id;

        internal MatchV4AddonById(int version, string id)
        {
            this.version = version;
            this.id = id;
        }

        public override bool Invoke(IToolboxRealtimeAddonV4 x)
        {
            return string.Equals(x.Id, id) && x.Version == version;
        }
    }

    /// <summary>
    /// Starts the addon's RunAsync in the background with FSharpAsync.Start and does not wait for
    /// it. The captured option decides which token governs that run.
    /// </summary>
    [Serializable]
    internal sealed class CancelV3HiddenAddon : FSharpFunc<IToolboxRealtimeAddonV3, Unit>
    {
        public FSharpOption<CancellationTokenSource> cts;

        internal CancelV3HiddenAddon(FSharpOption<CancellationTokenSource> cts)
        {
            this.cts = cts;
        }

        public override Unit Invoke(IToolboxRealtimeAddonV3 x)
        {
            // A null FSharpOption is F#'s None, so with no source the async starts under the
            // default cancellation token.
            if (cts == null)
            {
                FSharpAsync.Start(x.RunAsync(), null);
                return null;
            }
            // With a source, cancelling it later cancels this run. The same source governs every
            // addon this callback is applied to.
            FSharpAsync.Start(x.RunAsync(), FSharpOption<CancellationToken>.Some(cts.Value.Token));
            return null;
        }
    }

    /// <summary>
    /// Same test as MatchV3AddonById: the id is compared ordinally and the version exactly.
    /// </summary>
    [Serializable]
    internal sealed class MatchV3AddonForLaunch : FSharpFunc<IToolboxRealtimeAddonV3, bool>
    {
        public int version;
        public string id;

        internal MatchV3AddonForLaunch(int version, string id)
        {
            this.version = version;
            this.id = id;
        }

        public override bool Invoke(IToolboxRealtimeAddonV3 x)
        {
            return string.Equals(x.Id, id) && x.Version == version;
        }
    }

    /// <summary>
    /// V4 counterpart, with the same None-versus-Some handling of the token.
    /// </summary>
    [Serializable]
    internal sealed class CancelV4HiddenAddon : FSharpFunc<IToolboxRealtimeAddonV4, Unit>
    {
        public FSharpOption<CancellationTokenSource> cts;

        internal CancelV4HiddenAddon(FSharpOption<CancellationTokenSource> cts)
        {
            this.cts = cts;
        }

        public override Unit Invoke(IToolboxRealtimeAddonV4 x)
        {
            if (cts == null)
            {
                FSharpAsync.Start(x.RunAsync(), null);
                return null;
            }
            FSharpAsync.Start(x.RunAsync(), FSharpOption<CancellationToken>.Some(cts.Value.Token));
            return null;
        }
    }

    /// <summary>
    /// Same ordinal id plus exact version test, for V4 addons.
    /// </summary>
    [Serializable]
    internal sealed class MatchV4AddonForLaunch : FSharpFunc<IToolboxRealtimeAddonV4, bool>
    {
        public int version;
        public string id;

        internal MatchV4AddonForLaunch(int version, string id)
        {
            this.version = version;
            this.id = id;
        }

        public override bool Invoke(IToolboxRealtimeAddonV4 x)
        {
            return string.Equals(x.Id, id) && x.Version == version;
        }
    }

    /// <summary>
    /// Negation of the id-and-version test, true for every addon except the one identified. For
    /// example, with id "x" and version 2, an addon with id "x" and version 3 passes, while one
    /// with "x" and 2 does not.
    /// </summary>
    [Serializable]
    internal sealed class NotMatchesIdAndVersionV3 : FSharpFunc<IToolboxRealtimeAddonV3, bool>
    {
        public int version;
        public string id;

        internal NotMatchesIdAndVersionV3(int version, string id)
        {
            this.version = version;
            this.id = id;
        }

        public override bool Invoke(IToolboxRealtimeAddonV3 x)
        {
            bool matches = string.Equals(x.Id, id) && x.Version == version;
            return !matches;
        }
    }

    /// <summary>
    /// V4 counterpart of the negated id-and-version test.
    /// </summary>
    [Serializable]
    internal sealed class NotMatchesIdAndVersionV4 : FSharpFunc<IToolboxRealtimeAddonV4, bool>
    {
        public int version;
        public string id;

        internal NotMatchesIdAndVersionV4(int version, string id)
        {
            this.version = version;
            this.id = id;
        }

        public override bool Invoke(IToolboxRealtimeAddonV4 x)
        {
            bool matches = string.Equals(x.Id, id) && x.Version == version;
            return !matches;
        }
    }

    [Serializable]
    internal sealed partial class AddonOrchestratorLoopState<a> : FSharpFunc<AddonOrchestratorMsgs, FSharpAsync<a>>
    {
        /// <summary>
        /// Send function of the same type that SendRealtimeToV3Addon and SendRealtimeToV4Addon
        /// capture.
        /// </summary>
        public FSharpFunc<RealTimeMsgs, Unit> realtimeSendFunction;
        /// <summary>
        /// Agent that accepts PhobosStateAction messages.
        /// </summary>
        public FSharpx.Control.AutoCancelAgent<Phobos.PhobosState.PhobosStateAction> phobosState;
        public FSharpRef<OrchestratorState> @this;
        public OrchestratorState this0;
        /// <summary>
        /// Mailbox processor for AddonOrchestratorMsgs, the same message type this class takes as
        /// its argument.
        /// </summary>
        public FSharpMailboxProcessor<AddonOrchestratorMsgs> inbox;
        /// <summary>
        /// Optional cancellation source, of the same type LoadLoopRunner takes and the
        /// CancelV3HiddenAddon and CancelV4HiddenAddon classes capture.
        /// </summary>
        public FSharpOption<CancellationTokenSource> cts;
        /// <summary>
        /// These six collections have the same types and order as the parameters of
        /// LoadLoopRunner's chain and the fields of CancelStoppedNotifications.
        /// </summary>
        public IEnumerable<TriggeredNotificationV1> triggerNotificationsV1;
        public IEnumerable<TriggeredNotificationV2> triggerNotificationsV2;
        public IEnumerable<IToolboxCustomNotificationV3> toolboxCustomNotificationV3;
        public IEnumerable<IToolboxRealtimeAddonV3> toolboxRealtimeTupleV3;
        public IEnumerable<IToolboxCustomNotificationV4> toolboxCustomNotificationV4;
        public IEnumerable<IToolboxRealtimeAddonV4> toolboxRealtimeTupleV4;
        /// <summary>
        /// Generic loop of the same type LoadLoopRunner holds and specializes.
        /// </summary>
        public FSharpTypeFunc loop;
        public FSharpRef<OrchestratorState> this1;
        public OrchestratorState this2;
    }
}
