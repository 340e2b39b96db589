/*
 * Closures that drive the addon orchestrator's mailbox agent by calling BuildWorkflow with its
 * running state: an optional cancellation source plus six sequences (trigger V1, trigger V2,
 * custom V3, realtime V3, custom V4, realtime V4). AgentBodyClosure starts the agent with no
 * source and every sequence empty. OrchestratorClosure, CancellationStage and NotificationRunStage
 * let that workflow be applied generically in two steps, five values first and then the two V4
 * sequences. The array adapters turn a curried function over sequences into a chain that takes
 * arrays one argument at a time. CancelDownloadNotifications and AddonStarter bind captured state
 * so a cancellation source can be handed to the cancel helper or used to start an addon workflow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Addon.Interfaces.V3;
using Addon.Interfaces.V4;
using AddonCommon;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Phobos.PhobosState;
using static RealtimeAdapter;

// ReSharper disable once CheckNamespace
public static partial class AddonOrchestrator
{
    public partial class OrchestratorState : IDisposable
    {
        /// <summary>
        /// Disposing the state disposes the orchestrator's mailbox processor, which it reaches
        /// through AddonOrchestratorMBP.
        /// </summary>
        void IDisposable.Dispose()
        {
            // InitCount below 1 means construction has not finished, so FailInit raises the F#
            // runtime's initialization failure instead of touching a field that may not be set
            // yet; Volatile.Read makes sure a count written on another thread is seen.
            if (Volatile.Read(ref InitCount) < 1)
                LanguagePrimitives.IntrinsicFunctions.FailInit();
            ((IDisposable) AddonOrchestratorMBP).Dispose();
        }
    }

    [Serializable]
    internal sealed partial class
        AgentBodyClosure : FSharpFunc<FSharpMailboxProcessor<AddonOrchestratorMsgs>, FSharpAsync<Unit>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] public OrchestratorState @this;
        /// <summary>
        /// Callback that sends RealTimeMsgs; it is handed unchanged to each BuildWorkflow call.
        /// </summary>
        public FSharpFunc<RealTimeMsgs, Unit> realtimeSendFunction;
        /// <summary>
        /// Agent that takes PhobosStateAction messages; BuildWorkflow receives it as its second
        /// argument.
        /// </summary>
        public FSharpx.Control.AutoCancelAgent<PhobosStateAction> phobosState;
        /// <summary>
        /// Reference cell holding the orchestrator state, passed as BuildWorkflow's third argument.
        /// </summary>
        public FSharpRef<OrchestratorState> this0;

        /// <summary>
        /// Runs when the mailbox processor starts. It receives the processor's own inbox and
        /// returns the workflow the agent executes.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(
            FSharpMailboxProcessor<AddonOrchestratorMsgs> inbox)
        {
            // The first pass has no cancellation source (None) and six empty sequences, so the
            // agent starts with no notifications or addons registered.
            return AddonOrchestrator.BuildWorkflow<Unit>(realtimeSendFunction, phobosState, this0, this.@this, inbox,
                (FSharpOption<CancellationTokenSource>) null,
                SeqModule.Empty<TriggeredNotificationV1>(),
                SeqModule.Empty<TriggeredNotificationV2>(),
                SeqModule.Empty<IToolboxCustomNotificationV3>(),
                SeqModule.Empty<IToolboxRealtimeAddonV3>(),
                SeqModule.Empty<Addon.Interfaces.V4.IToolboxCustomNotificationV4>(),
                SeqModule.Empty<Addon.Interfaces.V4.IToolboxRealtimeAddonV4>());
        }
    }

    [Serializable]
    internal sealed partial class OrchestratorClosure : FSharpTypeFunc
    {
        /// <summary>
        /// Each captured field is copied unchanged into every CancellationStage that Specialize
        /// creates.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<RealTimeMsgs, Unit> realtimeSendFunction;
        /// <summary>
        /// The phobos state agent, stored alongside the send callback.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpx.Control.AutoCancelAgent<PhobosStateAction> phobosState;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpRef<OrchestratorState> @this;
        /// <summary>
        /// The orchestrator state itself, which BuildWorkflow receives after the reference cell.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public OrchestratorState this0;
        /// <summary>
        /// The mailbox inbox that the workflow reads messages from.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpMailboxProcessor<AddonOrchestratorMsgs> inbox;

        /// <summary>
        /// Fixes the generic result type. Each call builds a new CancellationStage&lt;TResult&gt;
        /// that holds the captured values and this closure as nextStage, so later stages can read
        /// the captured values back from it.
        /// </summary>
        [DebuggerNonUserCode]
        public override object Specialize<TResult>()
        {
            return (object) new CancellationStage<TResult>(realtimeSendFunction, phobosState, this.@this, this0, inbox,
                this);
        }
    }

    [Serializable]
    internal sealed partial class CancellationStage<TResult> :
        OptimizedClosures.FSharpFunc<FSharpOption<CancellationTokenSource>, IEnumerable<TriggeredNotificationV1>, IEnumerable<TriggeredNotificationV2>, IEnumerable<IToolboxCustomNotificationV3>, IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4>, FSharpFunc<IEnumerable<Addon.Interfaces.V4.IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>>
    {
        /// <summary>
        /// These fields are copies of the OrchestratorClosure's captures, taken when Specialize
        /// runs.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<RealTimeMsgs, Unit> realtimeSendFunction;
        /// <summary>
        /// The phobos state agent, copied from the specializer.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpx.Control.AutoCancelAgent<PhobosStateAction> phobosState;
        /// <summary>
        /// The reference cell, copied from the specializer.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpRef<OrchestratorState> @this;
        /// <summary>
        /// The orchestrator state, copied from the specializer.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public OrchestratorState this0;
        /// <summary>
        /// The inbox, copied from the specializer.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpMailboxProcessor<AddonOrchestratorMsgs> inbox;
        /// <summary>
        /// The OrchestratorClosure that created this stage. NotificationRunStage reads the values
        /// for BuildWorkflow from here.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public OrchestratorClosure nextStage;

        /// <summary>
        /// Takes the first five workflow arguments and returns a NotificationRunStage that holds
        /// them. Nothing runs yet; BuildWorkflow is only called once both V4 sequences have been
        /// supplied.
        /// </summary>
        [DebuggerNonUserCode]
        public override FSharpFunc<IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4>, FSharpFunc<
            IEnumerable<Addon.Interfaces.V4.IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>> Invoke(
            FSharpOption<CancellationTokenSource> cts,
            IEnumerable<TriggeredNotificationV1> triggerNotificationsV1,
            IEnumerable<TriggeredNotificationV2> triggerNotificationsV2,
            IEnumerable<IToolboxCustomNotificationV3> toolboxCustomNotificationV3,
            IEnumerable<IToolboxRealtimeAddonV3> toolboxRealtimeTupleV3)
        {
            // The stage built here stores the five values. The cast presents the two-argument
            // optimized closure as a curried function over the two V4 sequences.
            return (FSharpFunc<IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4>, FSharpFunc<
                IEnumerable<Addon.Interfaces.V4.IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>) new NotificationRunStage<TResult>(realtimeSendFunction,
                phobosState, this.@this, this0, inbox, nextStage, this, cts, triggerNotificationsV1,
                triggerNotificationsV2, toolboxCustomNotificationV3, toolboxRealtimeTupleV3);
        }
    }

    [Serializable]
    internal sealed partial class NotificationRunStage<TResult> :
        OptimizedClosures.FSharpFunc<IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4>, IEnumerable<
        Addon.Interfaces.V4.IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>
    {
        /// <summary>
        /// These fields are copied from the CancellationStage that built this stage.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<RealTimeMsgs, Unit> realtimeSendFunction;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpx.Control.AutoCancelAgent<PhobosStateAction> phobosState;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpRef<OrchestratorState> @this;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public OrchestratorState this0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpMailboxProcessor<AddonOrchestratorMsgs> inbox;
        /// <summary>
        /// The OrchestratorClosure passed in by CancellationStage, which is the same object as
        /// parentStage.nextStage.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public OrchestratorClosure specializer;
        /// <summary>
        /// The stage that built this one. Invoke reaches the original captures through its
        /// nextStage.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public CancellationStage<TResult> parentStage;
        /// <summary>
        /// The cancellation source option passed to the earlier stage. None means no source is
        /// active.
        /// </summary>
        public FSharpOption<CancellationTokenSource> cts;
        /// <summary>
        /// The five values from here on were supplied to CancellationStage.Invoke. They are held
        /// here until the V4 sequences arrive.
        /// </summary>
        public IEnumerable<TriggeredNotificationV1> triggerNotificationsV1;
        public IEnumerable<TriggeredNotificationV2> triggerNotificationsV2;
        public IEnumerable<IToolboxCustomNotificationV3> toolboxCustomNotificationV3;
        public IEnumerable<IToolboxRealtimeAddonV3> toolboxRealtimeTupleV3;

        /// <summary>
        /// Final step of the two-step application. It combines the five stored values with the two
        /// V4 sequences given here and calls BuildWorkflow with all twelve arguments.
        /// </summary>
        public override FSharpAsync<TResult> Invoke(
            IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4> toolboxCustomNotificationV4,
            IEnumerable<Addon.Interfaces.V4.IToolboxRealtimeAddonV4> toolboxRealtimeTupleV4)
        {
            // The send callback, agent, reference cell, state and inbox are read from the
            // OrchestratorClosure held by parentStage, not from this stage's own copies.
            OrchestratorClosure closure = parentStage.nextStage;
            FSharpOption<CancellationTokenSource> cts = this.cts;
            IEnumerable<TriggeredNotificationV1> triggerNotificationsV1 = this.triggerNotificationsV1;
            IEnumerable<TriggeredNotificationV2> triggerNotificationsV2 = this.triggerNotificationsV2;
            IEnumerable<IToolboxCustomNotificationV3> toolboxCustomNotificationV3 =
                this.toolboxCustomNotificationV3;
            IEnumerable<IToolboxRealtimeAddonV3> toolboxRealtimeTupleV3 = this.toolboxRealtimeTupleV3;
            // The argument order matches the AgentBodyClosure call: send callback, phobos agent,
            // reference cell, state, inbox, cancellation option, then the six sequences from
            // trigger V1 through realtime V4.
            return AddonOrchestrator.BuildWorkflow<TResult>(closure.realtimeSendFunction, closure.phobosState, closure.@this, closure.this0, closure.inbox, cts, triggerNotificationsV1,
                triggerNotificationsV2, toolboxCustomNotificationV3, toolboxRealtimeTupleV3,
                toolboxCustomNotificationV4, toolboxRealtimeTupleV4);
        }
    }

    /// <summary>
    /// Binds six sequences and an orchestrator state, so any cancellation source passed in later is
    /// forwarded to CancellationHelper together with those sequences.
    /// </summary>
    [Serializable]
    internal sealed class CancelDownloadNotifications :
        FSharpFunc<CancellationTokenSource, Unit>
    {
        /// <summary>
        /// These six sequences are fixed when the object is built. The same sequences reach
        /// CancellationHelper on every call.
        /// </summary>
        public IEnumerable<TriggeredNotificationV1> triggerNotificationsV1;
        public IEnumerable<TriggeredNotificationV2> triggerNotificationsV2;
        public IEnumerable<IToolboxCustomNotificationV3> toolboxCustomNotificationV3;
        public IEnumerable<IToolboxRealtimeAddonV3> toolboxRealtimeTupleV3;
        public IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4> toolboxCustomNotificationV4;
        public IEnumerable<Addon.Interfaces.V4.IToolboxRealtimeAddonV4> toolboxRealtimeTupleV4;
        /// <summary>
        /// The state whose CancellationHelper is called.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public OrchestratorState objectArg;

        /// <summary>
        /// Stores each argument in the field of the same name, with no copying or checks.
        /// </summary>
        [DebuggerNonUserCode]
        internal CancelDownloadNotifications(IEnumerable<TriggeredNotificationV1> triggerNotificationsV1,
            IEnumerable<TriggeredNotificationV2> triggerNotificationsV2,
            IEnumerable<IToolboxCustomNotificationV3> toolboxCustomNotificationV3,
            IEnumerable<IToolboxRealtimeAddonV3> toolboxRealtimeTupleV3,
            IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4> toolboxCustomNotificationV4,
            IEnumerable<Addon.Interfaces.V4.IToolboxRealtimeAddonV4> toolboxRealtimeTupleV4,
            OrchestratorState objectArg)
        {
            this.triggerNotificationsV1 = triggerNotificationsV1;
            this.triggerNotificationsV2 = triggerNotificationsV2;
            this.toolboxCustomNotificationV3 = toolboxCustomNotificationV3;
            this.toolboxRealtimeTupleV3 = toolboxRealtimeTupleV3;
            this.toolboxCustomNotificationV4 = toolboxCustomNotificationV4;
            this.toolboxRealtimeTupleV4 = toolboxRealtimeTupleV4;
            this.objectArg = objectArg;
        }

        /// <summary>
        /// Passes the six stored sequences and the given source to CancellationHelper, in the same
        /// order as the constructor arguments.
        /// </summary>
        public override Unit Invoke(CancellationTokenSource cancellationSource)
        {
            objectArg.CancellationHelper(triggerNotificationsV1, triggerNotificationsV2,
                toolboxCustomNotificationV3, toolboxRealtimeTupleV3,
                toolboxCustomNotificationV4, toolboxRealtimeTupleV4, cancellationSource);
            // F# represents the unit value as null, so this is the normal return for a function
            // that returns unit.
            return (Unit) null;
        }
    }

    /// <summary>
    /// Starts each async workflow it is given under one shared cancellation source, so cancelling
    /// newCTS cancels every workflow started through this object.
    /// </summary>
    [Serializable]
    internal sealed class
        AddonStarter : FSharpFunc<FSharpAsync<Unit>, Unit>
    {
        /// <summary>
        /// The source whose token is attached to each started workflow. If it is disposed before
        /// Invoke runs, reading Token throws ObjectDisposedException.
        /// </summary>
        public CancellationTokenSource newCTS;

        [DebuggerNonUserCode]
        internal AddonStarter(CancellationTokenSource newCTS) => this.newCTS = newCTS;

        /// <summary>
        /// Starts the workflow and returns at once without waiting for it, returning unit.
        /// </summary>
        public override Unit Invoke(FSharpAsync<Unit> addon)
        {
            // FSharpAsync.Start runs the workflow on the thread pool. Passing Some(token) links
            // its cancellation to newCTS instead of the default token.
            FSharpAsync.Start(addon, (FSharpOption<CancellationToken>) FSharpOption<CancellationToken>.Some(this.newCTS.Token));
            return (Unit) null;
        }
    }

    /// <summary>
    /// Last link in the array adapter chain. It accepts the realtime V4 array and runs the wrapped
    /// function, producing the async workflow.
    /// </summary>
    [Serializable]
    internal sealed class RealtimeV4ArrayAdapter<TResult> : FSharpFunc<Addon.Interfaces.V4.IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>
    {
        /// <summary>
        /// Function still waiting for the realtime V4 sequence; CustomV4ArrayAdapter supplies it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<IEnumerable<Addon.Interfaces.V4.IToolboxRealtimeAddonV4>, FSharpAsync<TResult>> realtimeV4Function;

        [DebuggerNonUserCode]
        internal RealtimeV4ArrayAdapter(FSharpFunc<IEnumerable<Addon.Interfaces.V4.IToolboxRealtimeAddonV4>, FSharpAsync<TResult>> realtimeV4Function) => this.realtimeV4Function = realtimeV4Function;

        /// <summary>
        /// Given an array of length n, the wrapped function sees a sequence of the same n elements;
        /// an empty array gives an empty sequence.
        /// </summary>
        public override FSharpAsync<TResult> Invoke(Addon.Interfaces.V4.IToolboxRealtimeAddonV4[] realtimeAddons)
        {
            // Arrays implement IEnumerable<T>, so this is a reference conversion and the array is
            // passed as is, not copied.
            return this.realtimeV4Function.Invoke((IEnumerable<Addon.Interfaces.V4.IToolboxRealtimeAddonV4>) realtimeAddons);
        }
    }

    /// <summary>
    /// Takes the custom V4 array, applies it to the wrapped function, and returns a
    /// RealtimeV4ArrayAdapter that waits for the last argument.
    /// </summary>
    [Serializable]
    internal sealed class
        CustomV4ArrayAdapter<TResult> :
        FSharpFunc<Addon.Interfaces.V4.IToolboxCustomNotificationV4[], FSharpFunc<Addon.Interfaces.V4.IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>
    {
        /// <summary>
        /// Curried function over the custom V4 sequence and then the realtime V4 sequence.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4>, FSharpFunc<
            IEnumerable<Addon.Interfaces.V4.IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>> customV4Function;

        [DebuggerNonUserCode]
        internal CustomV4ArrayAdapter(
            FSharpFunc<IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4>, FSharpFunc<
                IEnumerable<Addon.Interfaces.V4.IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>> customV4Function)
        {
            this.customV4Function = customV4Function;
        }

        /// <summary>
        /// Applying one argument gives back a function, so no workflow exists until the realtime V4
        /// array is also supplied.
        /// </summary>
        public override FSharpFunc<Addon.Interfaces.V4.IToolboxRealtimeAddonV4[], FSharpAsync<TResult>> Invoke(
            Addon.Interfaces.V4.IToolboxCustomNotificationV4[] customNotifications)
        {
            // Partial application: the result is the function still waiting for the realtime V4
            // sequence.
            FSharpFunc<IEnumerable<Addon.Interfaces.V4.IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>
                remaining = this.customV4Function.Invoke((IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4>) customNotifications);
            // The returned adapter accepts a realtime V4 array for that remaining function.
            return (FSharpFunc<Addon.Interfaces.V4.IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>) new RealtimeV4ArrayAdapter<TResult>(remaining);
        }
    }

    /// <summary>
    /// Third link. It accepts the realtime V3 array and hands the rest of the function to a
    /// CustomV4ArrayAdapter.
    /// </summary>
    [Serializable]
    internal sealed class RealtimeV3ArrayAdapter<TResult> : FSharpFunc<IToolboxRealtimeAddonV3[], FSharpFunc<
        Addon.Interfaces.V4.IToolboxCustomNotificationV4[], FSharpFunc<
        Addon.Interfaces.V4.IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>>
    {
        /// <summary>
        /// Function that takes the realtime V3 sequence, then the custom V4 and realtime V4
        /// sequences.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<IEnumerable<Addon.Interfaces.V3.IToolboxRealtimeAddonV3>, FSharpFunc<
                IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4>, FSharpFunc<
                    IEnumerable<Addon.Interfaces.V4.IToolboxRealtimeAddonV4>,
                    FSharpAsync<TResult>>>>
            realtimeV3Function;

        [DebuggerNonUserCode]
        internal RealtimeV3ArrayAdapter(FSharpFunc<IEnumerable<Addon.Interfaces.V3.IToolboxRealtimeAddonV3>, FSharpFunc<
                IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4>, FSharpFunc<
                    IEnumerable<Addon.Interfaces.V4.IToolboxRealtimeAddonV4>,
                    FSharpAsync<TResult>>>>
            realtimeV3Function)
        {
            this.realtimeV3Function = realtimeV3Function;
        }

        /// <summary>
        /// For example, given arrays r3, c4 and r4 in turn, the calls go
        /// RealtimeV3ArrayAdapter(r3), then CustomV4ArrayAdapter(c4), then
        /// RealtimeV4ArrayAdapter(r4), which returns the async.
        /// </summary>
        public override FSharpFunc<Addon.Interfaces.V4.IToolboxCustomNotificationV4[], FSharpFunc<
                Addon.Interfaces.V4.IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>
            Invoke(IToolboxRealtimeAddonV3[] realtimeAddons)
        {
            // The array is applied as a sequence, leaving a function that needs the two V4
            // sequences.
            FSharpFunc<IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4>, FSharpFunc<
                    IEnumerable<Addon.Interfaces.V4.IToolboxRealtimeAddonV4>,
                    FSharpAsync<TResult>>> remaining =
                this.realtimeV3Function.Invoke((IEnumerable<IToolboxRealtimeAddonV3>) realtimeAddons);
            // Wrapping keeps every later argument an array, in the same order.
            return (FSharpFunc<Addon.Interfaces.V4.IToolboxCustomNotificationV4[], FSharpFunc<
                Addon.Interfaces.V4.IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>) new CustomV4ArrayAdapter<TResult>(remaining);
        }
    }

    /// <summary>
    /// Second link. It accepts the custom V3 array, and three more array calls after it yield the
    /// async workflow.
    /// </summary>
    [Serializable]
    internal sealed class CustomV3ArrayAdapter<TResult> : FSharpFunc<IToolboxCustomNotificationV3[], FSharpFunc<
        IToolboxRealtimeAddonV3[], FSharpFunc<Addon.Interfaces.V4.IToolboxCustomNotificationV4[], FSharpFunc<
        Addon.Interfaces.V4.IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>>>
    {
        /// <summary>
        /// Function that takes the custom V3, realtime V3, custom V4 and realtime V4 sequences in
        /// that order.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<IEnumerable<Addon.Interfaces.V3.IToolboxCustomNotificationV3>, FSharpFunc<
            IEnumerable<Addon.Interfaces.V3.IToolboxRealtimeAddonV3>, FSharpFunc<
                IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4>, FSharpFunc<
                    IEnumerable<Addon.Interfaces.V4.IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>>> customV3Function;

        [DebuggerNonUserCode]
        internal CustomV3ArrayAdapter(FSharpFunc<IEnumerable<Addon.Interfaces.V3.IToolboxCustomNotificationV3>, FSharpFunc<
            IEnumerable<Addon.Interfaces.V3.IToolboxRealtimeAddonV3>, FSharpFunc<
                IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4>, FSharpFunc<
                    IEnumerable<Addon.Interfaces.V4.IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>>> customV3Function)
        {
            this.customV3Function = customV3Function;
        }

        /// <summary>
        /// Each adapter consumes exactly one argument, so the order of calls must follow the order
        /// of the function type: custom V3, realtime V3, custom V4, realtime V4.
        /// </summary>
        public override
            FSharpFunc<IToolboxRealtimeAddonV3[], FSharpFunc<Addon.Interfaces.V4.IToolboxCustomNotificationV4[], FSharpFunc<
                        Addon.Interfaces.V4.IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>>
            Invoke(IToolboxCustomNotificationV3[] customNotifications)
        {
            // Applies the custom V3 array, leaving a function of the remaining three sequences.
            FSharpFunc<IEnumerable<Addon.Interfaces.V3.IToolboxRealtimeAddonV3>, FSharpFunc<
                    IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4>, FSharpFunc<
                        IEnumerable<Addon.Interfaces.V4.IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>> remaining =
                this.customV3Function.Invoke((IEnumerable<IToolboxCustomNotificationV3>) customNotifications);
            // Hands the remainder to the realtime V3 adapter.
            return (FSharpFunc<IToolboxRealtimeAddonV3[], FSharpFunc<
                Addon.Interfaces.V4.IToolboxCustomNotificationV4[], FSharpFunc<
                    Addon.Interfaces.V4.IToolboxRealtimeAddonV4[],
                    FSharpAsync<TResult>>>>) new RealtimeV3ArrayAdapter<TResult>(remaining);
        }
    }

    [Serializable]
    internal sealed partial class
        TriggerV2ArrayAdapter<TResult> : FSharpFunc<TriggeredNotificationV2[], FSharpFunc<IToolboxCustomNotificationV3[], FSharpFunc<
            IToolboxRealtimeAddonV3[], FSharpFunc<Addon.Interfaces.V4.IToolboxCustomNotificationV4[], FSharpFunc<
                Addon.Interfaces.V4.IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>>>>
    {
        /// <summary>
        /// Curried function over five sequences, from trigger V2 to realtime V4, that returns the
        /// async workflow. Each later argument passes through the adapter chain above.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<
            IEnumerable<TriggeredNotificationV2>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV3>,
                FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<
                    IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4>, FSharpFunc<
                        IEnumerable<Addon.Interfaces.V4.IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>>>>
            InnerStage;

        /// <summary>
        /// Stores the function unchanged; the arrays are supplied later, one per call.
        /// </summary>
        [DebuggerNonUserCode]
        internal TriggerV2ArrayAdapter(
            FSharpFunc<IEnumerable<TriggeredNotificationV2>, FSharpFunc<
                IEnumerable<IToolboxCustomNotificationV3>, FSharpFunc<
                    IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<
                        IEnumerable<Addon.Interfaces.V4.IToolboxCustomNotificationV4>, FSharpFunc<
                            IEnumerable<Addon.Interfaces.V4.IToolboxRealtimeAddonV4>,
                            FSharpAsync<TResult>>>>>>
                innerStage)
        {
            // InnerStage is public and capitalized, unlike the matching fields in the other
            // adapters.
            this.InnerStage = innerStage;
        }
    }
}
