/*
 * Lets curried F# functions that expect sequences be called with arrays, one argument at a time.
 * LoopRunner specializes a generic loop for TResult and applies an optional
 * CancellationTokenSource. It then hands the remaining function to the trigger-V1 adapter. Each
 * adapter applies its array to the stage it holds and wraps what is left in the adapter for the
 * next parameter, ending in an FSharpAsync. The order is fixed: trigger V1, trigger V2, custom V3,
 * realtime V3, custom V4, realtime V4. Two more closures pass cancellation to OrchestratorState
 * and start async work under a captured token.
 */
using AddonCommon;
using Addon.Interfaces.V3;
using Addon.Interfaces.V4;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;

public static partial class AddonOrchestrator
{
    internal sealed partial class TriggerV2ArrayAdapter<TResult> : FSharpFunc<TriggeredNotificationV2[], FSharpFunc<IToolboxCustomNotificationV3[], FSharpFunc<IToolboxRealtimeAddonV3[], FSharpFunc<IToolboxCustomNotificationV4[], FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>>>>
    {
        /// <summary>
        /// Applies the trigger-V2 array to the stored stage. The array reference is passed where a
        /// sequence is expected because arrays implement IEnumerable. The remaining four-argument
        /// function goes on through CustomV3ArrayAdapter, unlike TriggerV2ChainInvoker, which uses
        /// CustomV3ArrayInvoker.
        /// </summary>
        public override FSharpFunc<IToolboxCustomNotificationV3[], FSharpFunc<IToolboxRealtimeAddonV3[], FSharpFunc<IToolboxCustomNotificationV4[], FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>>> Invoke(TriggeredNotificationV2[] triggerNotificationsV2)
        {
            FSharpFunc<IEnumerable<IToolboxCustomNotificationV3>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>>> rest = this.InnerStage.Invoke(triggerNotificationsV2);
            // Wrapping keeps the caller on the array-typed signature for the custom-V3 argument.
            return new CustomV3ArrayAdapter<TResult>(rest);
        }
    }
    /// <summary>
    /// Array-taking front for the first parameter of the six-argument stage that LoopRunner
    /// produces. Applying it yields the trigger-V2 adapter, so each Invoke consumes exactly one
    /// argument.
    /// </summary>
    [Serializable]
    internal sealed class TriggerV1ArrayInvoker<TResult> : FSharpFunc<TriggeredNotificationV1[], FSharpFunc<TriggeredNotificationV2[], FSharpFunc<IToolboxCustomNotificationV3[], FSharpFunc<IToolboxRealtimeAddonV3[], FSharpFunc<IToolboxCustomNotificationV4[], FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>>>>>
    {
        /// <summary>
        /// The stage still waiting for all six sequences. It is the only state this adapter holds
        /// and is hidden from debugger variable views.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<IEnumerable<TriggeredNotificationV1>, FSharpFunc<IEnumerable<TriggeredNotificationV2>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV3>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>>>>> InnerStage;
        [DebuggerNonUserCode]
        internal TriggerV1ArrayInvoker(FSharpFunc<IEnumerable<TriggeredNotificationV1>, FSharpFunc<IEnumerable<TriggeredNotificationV2>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV3>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>>>>> _innerStage)
        {
            this.InnerStage = _innerStage;
        }
        /// <summary>
        /// Partial application: InnerStage receives only the V1 array, and the five-argument
        /// function it returns is wrapped so the caller can keep passing arrays.
        /// </summary>
        public override FSharpFunc<TriggeredNotificationV2[], FSharpFunc<IToolboxCustomNotificationV3[], FSharpFunc<IToolboxRealtimeAddonV3[], FSharpFunc<IToolboxCustomNotificationV4[], FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>>>> Invoke(TriggeredNotificationV1[] triggerNotificationsV1)
        {
            FSharpFunc<IEnumerable<TriggeredNotificationV2>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV3>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>>>> rest = this.InnerStage.Invoke(triggerNotificationsV1);
            return new TriggerV2ArrayAdapter<TResult>(rest);
        }
    }
    /// <summary>
    /// Entry of the array chain: takes an optional CancellationTokenSource and returns a function
    /// of six arrays. For example, runner.Invoke(None).Invoke(v1).Invoke(v2) produces
    /// TriggerV1ArrayInvoker, then TriggerV2ArrayAdapter, then the custom-V3 adapter, with each
    /// step applying one argument to the wrapped stage.
    /// </summary>
    [Serializable]
    internal sealed class LoopRunner<TResult> : FSharpFunc<FSharpOption<CancellationTokenSource>, FSharpFunc<TriggeredNotificationV1[], FSharpFunc<TriggeredNotificationV2[], FSharpFunc<IToolboxCustomNotificationV3[], FSharpFunc<IToolboxRealtimeAddonV3[], FSharpFunc<IToolboxCustomNotificationV4[], FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>>>>>>
    {
        /// <summary>
        /// Generic function value, specialized to TResult on every Invoke. Its specialization must
        /// be a curried function of the optional token source followed by the six sequences, or the
        /// cast in Invoke fails.
        /// </summary>
        public FSharpTypeFunc loop;
        [DebuggerNonUserCode]
        internal LoopRunner(FSharpTypeFunc _loop)
        {
            this.loop = _loop;
        }
        public override FSharpFunc<TriggeredNotificationV1[], FSharpFunc<TriggeredNotificationV2[], FSharpFunc<IToolboxCustomNotificationV3[], FSharpFunc<IToolboxRealtimeAddonV3[], FSharpFunc<IToolboxCustomNotificationV4[], FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>>>>> Invoke(FSharpOption<CancellationTokenSource> cancellationSource)
        {
            FSharpTypeFunc loopFunc = this.loop;
            FSharpFunc<IEnumerable<TriggeredNotificationV1>, FSharpFunc<IEnumerable<TriggeredNotificationV2>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV3>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>>>>> rest;
            FSharpOption<CancellationTokenSource> source = cancellationSource;
            // Specialize returns the instantiated function as an object, so it is cast through
            // object to the concrete curried type. A value of any other shape throws
            // InvalidCastException here, before any argument is applied. The option is then
            // applied as given, including None.
            rest = ((FSharpFunc<FSharpOption<CancellationTokenSource>, FSharpFunc<IEnumerable<TriggeredNotificationV1>, FSharpFunc<IEnumerable<TriggeredNotificationV2>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV3>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>>>>>>)
             ((object)(loopFunc.Specialize<TResult>()))).Invoke(source);
            // Wrapping the five-remaining-argument stage makes the next call take a trigger-V1
            // array.
            return new TriggerV1ArrayInvoker<TResult>(rest);
        }
    }
    /// <summary>
    /// Captures six notification sequences and an OrchestratorState. A cancellation source supplied
    /// later is forwarded together with all of them in a single call.
    /// </summary>
    [Serializable]
    internal sealed class CancelLoadNotifications : FSharpFunc<CancellationTokenSource, Unit>
    {
        public IEnumerable<TriggeredNotificationV1> triggerNotificationsV1;
        public IEnumerable<TriggeredNotificationV2> triggerNotificationsV2;
        public IEnumerable<IToolboxCustomNotificationV3> toolboxCustomNotificationV3;
        public IEnumerable<IToolboxRealtimeAddonV3> toolboxRealtimeTupleV3;
        public IEnumerable<IToolboxCustomNotificationV4> toolboxCustomNotificationV4;
        public IEnumerable<IToolboxRealtimeAddonV4> toolboxRealtimeTupleV4;
        /// <summary>
        /// Receiver whose CancellationHelper gets the captured sequences; hidden from debugger
        /// variable views.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public OrchestratorState objectArg;
        [DebuggerNonUserCode]
        internal CancelLoadNotifications(IEnumerable<TriggeredNotificationV1> _triggerNotificationsV1, IEnumerable<TriggeredNotificationV2> _triggerNotificationsV2, IEnumerable<IToolboxCustomNotificationV3> _toolboxCustomNotificationV3, IEnumerable<IToolboxRealtimeAddonV3> _toolboxRealtimeTupleV3, IEnumerable<IToolboxCustomNotificationV4> _toolboxCustomNotificationV4, IEnumerable<IToolboxRealtimeAddonV4> _toolboxRealtimeTupleV4, OrchestratorState _objectArg)
        {
            this.triggerNotificationsV1 = _triggerNotificationsV1;
            this.triggerNotificationsV2 = _triggerNotificationsV2;
            this.toolboxCustomNotificationV3 = _toolboxCustomNotificationV3;
            this.toolboxRealtimeTupleV3 = _toolboxRealtimeTupleV3;
            this.toolboxCustomNotificationV4 = _toolboxCustomNotificationV4;
            this.toolboxRealtimeTupleV4 = _toolboxRealtimeTupleV4;
            this.objectArg = _objectArg;
        }
        /// <summary>
        /// The token source comes from the caller at invocation time, not at construction, so one
        /// instance can be applied to different sources.
        /// </summary>
        public override Unit Invoke(CancellationTokenSource cancellationSource)
        {
            // Arguments go in the order they were captured, with the token source last.
            this.objectArg.CancellationHelper(this.triggerNotificationsV1, this.triggerNotificationsV2, this.toolboxCustomNotificationV3, this.toolboxRealtimeTupleV3, this.toolboxCustomNotificationV4, this.toolboxRealtimeTupleV4, cancellationSource);
            // Returning null is how F# Unit is represented to C#, so the function reports no
            // value.
            return null;
        }
    }
    /// <summary>
    /// Launches async addon computations bound to one CancellationTokenSource fixed at
    /// construction.
    /// </summary>
    [Serializable]
    internal sealed class AsyncStarter : FSharpFunc<FSharpAsync<Unit>, Unit>
    {
        /// <summary>
        /// The token is read from this source on every Invoke, so cancelling it cancels every
        /// computation started through this instance.
        /// </summary>
        public CancellationTokenSource newCTS;
        [DebuggerNonUserCode]
        internal AsyncStarter(CancellationTokenSource _newCTS)
        {
            this.newCTS = _newCTS;
        }
        public override Unit Invoke(FSharpAsync<Unit> addon)
        {
            CancellationTokenSource source = this.newCTS;
            // FSharpAsync.Start queues the computation on the thread pool and returns at once
            // without awaiting it. The token is wrapped in Some so the computation can observe
            // cancellation. Reading Token from a disposed source throws ObjectDisposedException.
            FSharpAsync.Start(addon, FSharpOption<CancellationToken>.Some(source.Token));
            // Returning null is the Unit result.
            return null;
        }
    }
    /// <summary>
    /// Last link of the chain. Applying the realtime-V4 array to the stored stage yields the
    /// FSharpAsync itself, so no further wrapper is created.
    /// </summary>
    [Serializable]
    internal sealed class RealtimeV4ArrayInvoker<TResult> : FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>> InnerStage;
        [DebuggerNonUserCode]
        internal RealtimeV4ArrayInvoker(FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>> _innerStage)
        {
            this.InnerStage = _innerStage;
        }
        public override FSharpAsync<TResult> Invoke(IToolboxRealtimeAddonV4[] toolboxRealtimeTupleV4)
        {
            FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>> stage = this.InnerStage;
            // The async is returned without being started; FSharpAsync values are cold, so running
            // it is up to the caller.
            return stage.Invoke(toolboxRealtimeTupleV4);
        }
    }
    /// <summary>
    /// Fifth link: after the custom-V4 array, one realtime-V4 array is still needed.
    /// </summary>
    [Serializable]
    internal sealed class CustomV4ArrayInvoker<TResult> : FSharpFunc<IToolboxCustomNotificationV4[], FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>> InnerStage;
        [DebuggerNonUserCode]
        internal CustomV4ArrayInvoker(FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>> _innerStage)
        {
            this.InnerStage = _innerStage;
        }
        /// <summary>
        /// The stage is applied with the custom-V4 array only. The single-argument function that
        /// remains is wrapped so its last argument can also be an array.
        /// </summary>
        public override FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<TResult>> Invoke(IToolboxCustomNotificationV4[] toolboxCustomNotificationV4)
        {
            FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>> rest = this.InnerStage.Invoke(toolboxCustomNotificationV4);
            return new RealtimeV4ArrayInvoker<TResult>(rest);
        }
    }
    /// <summary>
    /// Fourth link: consumes the realtime-V3 array and leaves the two V4 arguments.
    /// </summary>
    [Serializable]
    internal sealed class RealtimeV3ArrayInvoker<TResult> : FSharpFunc<IToolboxRealtimeAddonV3[], FSharpFunc<IToolboxCustomNotificationV4[], FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>> InnerStage;
        [DebuggerNonUserCode]
        internal RealtimeV3ArrayInvoker(FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>> _innerStage)
        {
            this.InnerStage = _innerStage;
        }
        /// <summary>
        /// Applies the realtime-V3 array; the two-argument function that remains continues as a
        /// CustomV4ArrayInvoker.
        /// </summary>
        public override FSharpFunc<IToolboxCustomNotificationV4[], FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>> Invoke(IToolboxRealtimeAddonV3[] toolboxRealtimeTupleV3)
        {
            FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>> rest = this.InnerStage.Invoke(toolboxRealtimeTupleV3);
            return new CustomV4ArrayInvoker<TResult>(rest);
        }
    }
    /// <summary>
    /// Third link: takes the custom-V3 array and leaves the realtime-V3, custom-V4 and realtime-V4
    /// arguments.
    /// </summary>
    [Serializable]
    internal sealed class CustomV3ArrayInvoker<TResult> : FSharpFunc<IToolboxCustomNotificationV3[], FSharpFunc<IToolboxRealtimeAddonV3[], FSharpFunc<IToolboxCustomNotificationV4[], FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<IEnumerable<IToolboxCustomNotificationV3>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>>> InnerStage;
        [DebuggerNonUserCode]
        internal CustomV3ArrayInvoker(FSharpFunc<IEnumerable<IToolboxCustomNotificationV3>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>>> _innerStage)
        {
            this.InnerStage = _innerStage;
        }
        /// <summary>
        /// Applies the custom-V3 array; the three-argument function that remains continues as a
        /// RealtimeV3ArrayInvoker.
        /// </summary>
        public override FSharpFunc<IToolboxRealtimeAddonV3[], FSharpFunc<IToolboxCustomNotificationV4[], FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>> Invoke(IToolboxCustomNotificationV3[] toolboxCustomNotificationV3)
        {
            FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>> rest = this.InnerStage.Invoke(toolboxCustomNotificationV3);
            return new RealtimeV3ArrayInvoker<TResult>(rest);
        }
    }
    /// <summary>
    /// Alternative entry taking the trigger-V2 array, with five arrays in total. For example,
    /// Invoke(v2).Invoke(c3).Invoke(r3).Invoke(c4).Invoke(r4) creates four wrappers in turn:
    /// CustomV3ArrayInvoker, RealtimeV3ArrayInvoker, CustomV4ArrayInvoker and
    /// RealtimeV4ArrayInvoker. The fifth call returns the FSharpAsync.
    /// </summary>
    [Serializable]
    internal sealed class TriggerV2ChainInvoker<TResult> : FSharpFunc<TriggeredNotificationV2[], FSharpFunc<IToolboxCustomNotificationV3[], FSharpFunc<IToolboxRealtimeAddonV3[], FSharpFunc<IToolboxCustomNotificationV4[], FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>>>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<IEnumerable<TriggeredNotificationV2>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV3>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>>>> InnerStage;
        [DebuggerNonUserCode]
        internal TriggerV2ChainInvoker(FSharpFunc<IEnumerable<TriggeredNotificationV2>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV3>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>>>> innerStage)
        {
            this.InnerStage = innerStage;
        }
        /// <summary>
        /// Applies only the trigger-V2 array to the stored stage. This keeps one argument per
        /// Invoke, matching the curried signature.
        /// </summary>
        public override FSharpFunc<IToolboxCustomNotificationV3[], FSharpFunc<IToolboxRealtimeAddonV3[], FSharpFunc<IToolboxCustomNotificationV4[], FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<TResult>>>>> Invoke(TriggeredNotificationV2[] triggerNotificationsV2)
        {
            FSharpFunc<IEnumerable<IToolboxCustomNotificationV3>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>, FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<TResult>>>>> rest = this.InnerStage.Invoke(triggerNotificationsV2);
            // Continues through CustomV3ArrayInvoker, so every remaining link of this chain is one
            // of the array invokers above.
            return new CustomV3ArrayInvoker<TResult>(rest);
        }
    }
}
