/*
 * Runs the orchestrator's message loop. Each AddonOrchestratorMsgs value is matched by tag, acted
 * on, and turned into the async computation for the next iteration. The loop's state, made of the
 * current cancellation source and six notification and realtime addon sequences, travels forward
 * as arguments instead of being mutated in place. Load and DownloadAndLoad cancel the previous
 * generation, create a fresh CancellationTokenSource, start the helper's tasks with it and
 * continue with the helper's arrays, while Stop cancels and continues with empty state.
 * AsyncActivationStep binds a received message to this handler, and LoopStarter holds the values
 * one loop captures.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Addon.Interfaces.V3;
using Addon.Interfaces.V4;
using AddonCommon;
using datastore;
using FSharpx.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Phobos.PhobosState;
using PhobosInterface;
using static RealtimeAdapter;

public static partial class AddonOrchestrator
{
    internal sealed partial class AddonOrchestratorLoopState<a> : FSharpFunc<AddonCommon.AddonOrchestratorMsgs, FSharpAsync<a>>
    {
        /// <summary>
        /// Handles one message and returns the computation that continues the loop. Every branch
        /// ends by building the next iteration, either through BuildWorkflow or by applying a loop
        /// runner to the new state.
        /// </summary>
        public override FSharpAsync<a> Invoke(AddonCommon.AddonOrchestratorMsgs _arg1)
        {
            // Dispatch is on the union tag. Tags 1 to 7 are matched explicitly, and every other
            // tag goes to the default branch, whose cast throws InvalidCastException unless the
            // message really is DownloadAndLoad.
            switch (_arg1.Tag)
            {
                // Load replaces the whole loaded generation with one built from the given optional
                // event store and certificate location.
                case 1:
                    AddonCommon.AddonOrchestratorMsgs.Load load = (AddonCommon.AddonOrchestratorMsgs.Load)(object)_arg1;
                    FSharpOption<datastore.EventDataStore> loadItem = load.item1;
                    CertStoreLocation certStoreLocation = load.item2;
                    // CheckThis throws if the shared state reference still holds null, so a
                    // message that arrives before the orchestrator state is set fails at this
                    // point.
                    OrchestratorState loadThis =
                        LanguagePrimitives.IntrinsicFunctions.CheckThis<OrchestratorState>(this.this1.contents);
                    // Iterate runs only when cts is Some, so on the first load there is nothing to
                    // cancel. Otherwise CancelLoadNotifications gets the previous token source
                    // together with the old sequences and state, and this happens before any new
                    // work starts.
                    OptionModule.Iterate<CancellationTokenSource>(
                        (FSharpFunc<CancellationTokenSource, Unit>) new CancelLoadNotifications(triggerNotificationsV1,
                            triggerNotificationsV2, toolboxCustomNotificationV3, toolboxRealtimeTupleV3,
                            toolboxCustomNotificationV4, toolboxRealtimeTupleV4, loadThis), cts);
                    // A new source for each load keeps the new tasks apart from the source that
                    // was just handed to the cancel step.
                    CancellationTokenSource loadTokenSource = new CancellationTokenSource();
                    // LoadHelper returns the tasks to start, then arrays in the order V1 triggers,
                    // V2 triggers, V3 custom, V3 realtime, V4 custom and V4 realtime.
                    Tuple<IEnumerable<FSharpAsync<Unit>>, TriggeredNotificationV1[], TriggeredNotificationV2[],
                        IToolboxCustomNotificationV3[], IToolboxRealtimeAddonV3[], IToolboxCustomNotificationV4[],
                        IToolboxRealtimeAddonV4[]> tuple6 = LanguagePrimitives.IntrinsicFunctions
                        .CheckThis<OrchestratorState>(this.this1.contents).LoadHelper(loadItem, phobosState, certStoreLocation);
                    // The items are unpacked out of order. Item1 is the task sequence, and Items 2
                    // to 7 fill the six state slots by type.
                    TriggeredNotificationV2[] loadNotificationV2S = tuple6.Item3;
                    TriggeredNotificationV1[] loadNotificationV1S = tuple6.Item2;
                    IToolboxRealtimeAddonV4[] loadToolboxRealtimeAddonV4S = tuple6.Item7;
                    IToolboxRealtimeAddonV3[] loadToolboxRealtimeAddonV3S = tuple6.Item5;
                    IToolboxCustomNotificationV4[] loadToolboxCustomNotificationV4S = tuple6.Item6;
                    IToolboxCustomNotificationV3[] loadToolboxCustomNotificationV3S = tuple6.Item4;
                    IEnumerable<FSharpAsync<Unit>> loadTasks = tuple6.Item1;
                    // Each task is passed to AsyncStarter together with the new source. This
                    // happens before the next iteration is built, so the loop does not wait for
                    // the tasks to finish.
                    SeqModule.Iterate<FSharpAsync<Unit>>(
                        (FSharpFunc<FSharpAsync<Unit>, Unit>) new AsyncStarter(loadTokenSource), loadTasks);
                    FSharpFunc<FSharpOption<CancellationTokenSource>, FSharpFunc<IEnumerable<TriggeredNotificationV1>,
                        FSharpFunc<IEnumerable<TriggeredNotificationV2>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV3>,
                        FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>,
                        FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<a>>>>>>>> looper1 =
                        (FSharpFunc<FSharpOption<CancellationTokenSource>, FSharpFunc<IEnumerable<TriggeredNotificationV1>,
                            FSharpFunc<IEnumerable<TriggeredNotificationV2>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV3>,
                            FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>,
                            FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<a>>>>>>>>) (object) this.loop
                            .Specialize<a>();
                    // LoadLoopRunner is built over loop and is then applied, through the cast
                    // below, as a seven-argument curried function.
                    LoadLoopRunner<a> looper21 = new LoadLoopRunner<a>(this.loop);
                    // Wrapping the new source in Some makes it the cancellation argument of the
                    // next iteration, so a later Load, Stop or DownloadAndLoad finds it and
                    // cancels this generation.
                    FSharpOption<CancellationTokenSource> cts2 =
                        FSharpOption<CancellationTokenSource>.Some(loadTokenSource);
                    TriggeredNotificationV1[] notificationV1S1 = loadNotificationV1S;
                    TriggeredNotificationV2[] notificationV2S1 = loadNotificationV2S;
                    IToolboxCustomNotificationV3[] toolboxCustomNotificationV3S2 = loadToolboxCustomNotificationV3S;
                    IToolboxRealtimeAddonV3[] toolboxRealtimeAddonV3S2 = loadToolboxRealtimeAddonV3S;
                    IToolboxCustomNotificationV4[] toolboxCustomNotificationV4S3 = loadToolboxCustomNotificationV4S;
                    IToolboxRealtimeAddonV4[] toolboxRealtimeAddonV4S2 = loadToolboxRealtimeAddonV4S;
                    IToolboxCustomNotificationV4[] toolboxCustomNotificationV4S4 = toolboxCustomNotificationV4S3;
                    // InvokeFast applies the curried runner in two steps: first to the token
                    // option and the first five state values, then to the V4 custom and V4
                    // realtime arrays. The result is the computation for the next iteration.
                    return FSharpFunc<IToolboxCustomNotificationV4[], IToolboxRealtimeAddonV4[]>.InvokeFast<FSharpAsync<a>>(
                        FSharpFunc<FSharpOption<CancellationTokenSource>, TriggeredNotificationV1[]>.InvokeFast<
                            TriggeredNotificationV2[], IToolboxCustomNotificationV3[], IToolboxRealtimeAddonV3[],
                            FSharpFunc<IToolboxCustomNotificationV4[], FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<a>>>>(
                            (FSharpFunc<FSharpOption<CancellationTokenSource>, FSharpFunc<TriggeredNotificationV1[],
                                FSharpFunc<TriggeredNotificationV2[], FSharpFunc<IToolboxCustomNotificationV3[],
                                FSharpFunc<IToolboxRealtimeAddonV3[], FSharpFunc<IToolboxCustomNotificationV4[],
                                FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<a>>>>>>>>) (object) looper21, cts2,
                            notificationV1S1, notificationV2S1, toolboxCustomNotificationV3S2, toolboxRealtimeAddonV3S2),
                        toolboxCustomNotificationV4S4, toolboxRealtimeAddonV4S2);
                // Stop cancels the current generation and continues with no token source and six
                // empty sequences. Later realtime, show and notification messages then find
                // nothing to act on until a new load.
                case 2:
                    OrchestratorState stopThis =
                        LanguagePrimitives.IntrinsicFunctions.CheckThis<OrchestratorState>(this.this1.contents);
                    OptionModule.Iterate<CancellationTokenSource>(
                        (FSharpFunc<CancellationTokenSource, Unit>) new CancelStoppedNotifications(triggerNotificationsV1,
                            triggerNotificationsV2, toolboxCustomNotificationV3, toolboxRealtimeTupleV3,
                            toolboxCustomNotificationV4, toolboxRealtimeTupleV4, stopThis), cts);
                    // A null FSharpOption is F#'s None, so the next iteration carries no source
                    // and a following Load has nothing to cancel.
                    return AddonOrchestrator.BuildWorkflow<a>(realtimeSendFunction, phobosState, this.@this, this.this0, inbox,
                        (FSharpOption<CancellationTokenSource>) null,
                        SeqModule.Empty<TriggeredNotificationV1>(),
                        SeqModule.Empty<TriggeredNotificationV2>(),
                        SeqModule.Empty<IToolboxCustomNotificationV3>(),
                        SeqModule.Empty<IToolboxRealtimeAddonV3>(),
                        SeqModule.Empty<IToolboxCustomNotificationV4>(),
                        SeqModule.Empty<IToolboxRealtimeAddonV4>());
                // GetNotifications replies with the V1, V2, V3 custom and V4 custom sequences and
                // carries the state forward unchanged. The two realtime sequences are not part of
                // the reply.
                case 3:
                    AddonCommon.AddonOrchestratorMsgs.GetNotifications getNotifications =
                        (AddonCommon.AddonOrchestratorMsgs.GetNotifications)(object)_arg1;
                    // The reply tuple holds the same sequence references the loop keeps, so the
                    // caller enumerates exactly what the loop currently holds.
                    getNotifications.item.Reply(
                        new Tuple<IEnumerable<TriggeredNotificationV1>, IEnumerable<TriggeredNotificationV2>,
                            IEnumerable<IToolboxCustomNotificationV3>, IEnumerable<
                                IToolboxCustomNotificationV4>>(triggerNotificationsV1, triggerNotificationsV2,
                            toolboxCustomNotificationV3, toolboxCustomNotificationV4));
                    return AddonOrchestrator.BuildWorkflow<a>(realtimeSendFunction, phobosState, this.@this, this.this0, inbox, cts,
                        triggerNotificationsV1, triggerNotificationsV2, toolboxCustomNotificationV3,
                        toolboxRealtimeTupleV3, toolboxCustomNotificationV4, toolboxRealtimeTupleV4);
                // PostRealtimeEvent fans the event out to the realtime addons accepted by
                // IsPollingV3 and IsPollingV4, and leaves the state unchanged.
                case 4:
                    AddonCommon.AddonOrchestratorMsgs.PostRealtimeEvent postRealtimeEvent =
                        (AddonCommon.AddonOrchestratorMsgs.PostRealtimeEvent)(object)_arg1;
                    RealtimeMsgsV3 item4 = postRealtimeEvent.item;
                    // Filter keeps the addons IsPollingV3 accepts, Map turns each into a
                    // CheckRealtimeEventV3 computation for this event, Parallel runs them
                    // together, and Ignore drops the unit array. With two matching addons, for
                    // example, both checks run at once and the whole batch yields a single Unit.
                    FSharpAsync<Unit> computation = FSharpAsync.Ignore<Unit[]>(FSharpAsync.Parallel<Unit>(
                        SeqModule.Map<IToolboxRealtimeAddonV3, FSharpAsync<Unit>>((FSharpFunc<IToolboxRealtimeAddonV3,
                            FSharpAsync<Unit>>) new CheckRealtimeEventV3(item4),
                            SeqModule.Filter<IToolboxRealtimeAddonV3>(
                                (FSharpFunc<IToolboxRealtimeAddonV3, bool>) new IsPollingV3(), toolboxRealtimeTupleV3))));
                    // Start launches the batch without awaiting it, so slow addon checks do not
                    // hold up the message loop. The null token is None, meaning the default token,
                    // so these checks are not tied to cts and a later Load or Stop does not cancel
                    // them.
                    FSharpAsync.Start(computation, (FSharpOption<CancellationToken>) null);
                    // This is the same fan-out for V4 addons and reuses the computation variable.
                    // The V3 batch is already running, so the two batches may overlap.
                    computation = FSharpAsync.Ignore<Unit[]>(FSharpAsync.Parallel<Unit>(
                        SeqModule.Map<IToolboxRealtimeAddonV4, FSharpAsync<Unit>>((FSharpFunc<IToolboxRealtimeAddonV4,
                            FSharpAsync<Unit>>) new CheckRealtimeEventV4(item4),
                            SeqModule.Filter<IToolboxRealtimeAddonV4>(
                                (FSharpFunc<IToolboxRealtimeAddonV4, bool>) new IsPollingV4(), toolboxRealtimeTupleV4))));
                    FSharpAsync.Start(computation, (FSharpOption<CancellationToken>) null);
                    // Both batches were only started, so the next iteration begins at once with
                    // the same state.
                    return AddonOrchestrator.BuildWorkflow<a>(realtimeSendFunction, phobosState, this.@this, this.this0, inbox, cts,
                        triggerNotificationsV1, triggerNotificationsV2, toolboxCustomNotificationV3,
                        toolboxRealtimeTupleV3, toolboxCustomNotificationV4, toolboxRealtimeTupleV4);
                // ShowRealtimeNotification carries the id in item1 and the version in item2. The
                // first matching V3 addon and the first matching V4 addon are each handed to
                // realtimeSendFunction.
                case 5:
                    AddonCommon.AddonOrchestratorMsgs.ShowRealtimeNotification showRealtimeNotification =
                        (AddonCommon.AddonOrchestratorMsgs.ShowRealtimeNotification)(object)_arg1;
                    int index2 = showRealtimeNotification.item2;
                    string itemId = showRealtimeNotification.item1;
                    Logger.Log.Info("Attempting to show realtime notification with id: {0} and version: {1}", (object) itemId,
                        (object) index2);
                    // TryFind stops at the first addon MatchV3AddonById accepts, so duplicates
                    // reach only one V3 addon. With no match, Iterate does nothing and only the
                    // log line remains.
                    OptionModule.Iterate<IToolboxRealtimeAddonV3>((FSharpFunc<IToolboxRealtimeAddonV3, Unit>) new SendRealtimeToV3Addon(realtimeSendFunction),
                        SeqModule.TryFind<IToolboxRealtimeAddonV3>((FSharpFunc<IToolboxRealtimeAddonV3, bool>) new MatchV3AddonById(index2,
                            itemId), toolboxRealtimeTupleV3));
                    // The V4 lookup is independent of the V3 one, so an addon present in both sets
                    // is sent once from each.
                    OptionModule.Iterate<IToolboxRealtimeAddonV4>((FSharpFunc<IToolboxRealtimeAddonV4, Unit>) new SendRealtimeToV4Addon(realtimeSendFunction),
                        SeqModule.TryFind<IToolboxRealtimeAddonV4>((FSharpFunc<IToolboxRealtimeAddonV4, bool>) new MatchV4AddonById(index2,
                            itemId), toolboxRealtimeTupleV4));
                    return AddonOrchestrator.BuildWorkflow<a>(realtimeSendFunction, phobosState, this.@this, this.this0, inbox, cts,
                        triggerNotificationsV1, triggerNotificationsV2, toolboxCustomNotificationV3,
                        toolboxRealtimeTupleV3, toolboxCustomNotificationV4, toolboxRealtimeTupleV4);
                // LaunchHiddenRealtime looks up the first V3 and the first V4 addon matching the
                // id and version, and applies CancelV3HiddenAddon or CancelV4HiddenAddon to each.
                // The state is carried forward as it is.
                case 6:
                    AddonCommon.AddonOrchestratorMsgs.LaunchHiddenRealtime launchHiddenRealtime =
                        (AddonCommon.AddonOrchestratorMsgs.LaunchHiddenRealtime)(object)_arg1;
                    int launchVersion = launchHiddenRealtime.item2;
                    string launchId = launchHiddenRealtime.item1;
                    Logger.Log.Info("Starting realtime hidden addon with id: {0} and version: {1}", (object) launchId,
                        (object) launchVersion);
                    // The handler is built over the current cts option, which is the source from
                    // the last Load or DownloadAndLoad, or None after Stop.
                    OptionModule.Iterate<IToolboxRealtimeAddonV3>((FSharpFunc<IToolboxRealtimeAddonV3, Unit>) new CancelV3HiddenAddon(cts),
                        SeqModule.TryFind<IToolboxRealtimeAddonV3>((FSharpFunc<IToolboxRealtimeAddonV3, bool>) new MatchV3AddonForLaunch(launchVersion,
                            launchId), toolboxRealtimeTupleV3));
                    OptionModule.Iterate<IToolboxRealtimeAddonV4>((FSharpFunc<IToolboxRealtimeAddonV4, Unit>) new CancelV4HiddenAddon(cts),
                        SeqModule.TryFind<IToolboxRealtimeAddonV4>((FSharpFunc<IToolboxRealtimeAddonV4, bool>) new MatchV4AddonForLaunch(launchVersion,
                            launchId), toolboxRealtimeTupleV4));
                    return AddonOrchestrator.BuildWorkflow<a>(realtimeSendFunction, phobosState, this.@this, this.this0, inbox, cts,
                        triggerNotificationsV1, triggerNotificationsV2, toolboxCustomNotificationV3,
                        toolboxRealtimeTupleV3, toolboxCustomNotificationV4, toolboxRealtimeTupleV4);
                // RemoveFromRealtimeSet changes the state without a reload. It rebuilds only the
                // two realtime sequences and keeps the other four.
                case 7:
                    AddonCommon.AddonOrchestratorMsgs.RemoveFromRealtimeSet removeFromRealtimeSet =
                        (AddonCommon.AddonOrchestratorMsgs.RemoveFromRealtimeSet)(object)_arg1;
                    int version = removeFromRealtimeSet.item2;
                    string id = removeFromRealtimeSet.item1;
                    Logger.Log.Info("Removing realtime addon with id: {0} and version: {1} from the active set of realtime addons",
                        (object) id, (object) version);
                    // Seq.Filter is lazy, so each new realtime sequence wraps the old one. After
                    // three removals, enumeration passes every addon through three nested filters,
                    // and the helper's arrays underneath are never modified. An id and version
                    // that match nothing leave the contents unchanged.
                    return AddonOrchestrator.BuildWorkflow<a>(realtimeSendFunction, phobosState, this.@this, this.this0, inbox, cts,
                        triggerNotificationsV1, triggerNotificationsV2, toolboxCustomNotificationV3,
                        SeqModule.Filter<IToolboxRealtimeAddonV3>(
                            (FSharpFunc<IToolboxRealtimeAddonV3, bool>) new NotMatchesIdAndVersionV3(version, id), toolboxRealtimeTupleV3),
                        toolboxCustomNotificationV4,
                        SeqModule.Filter<IToolboxRealtimeAddonV4>((FSharpFunc<IToolboxRealtimeAddonV4, bool>) new NotMatchesIdAndVersionV4(version,
                            id), toolboxRealtimeTupleV4));
                // DownloadAndLoad does the same generation swap as Load. The difference is that
                // its helper also receives the bool flag, the optional app state store, and Reaver
                // taken from this2.
                default:
                    AddonCommon.AddonOrchestratorMsgs.DownloadAndLoad downloadAndLoad =
                        (AddonCommon.AddonOrchestratorMsgs.DownloadAndLoad)(object)_arg1;
                    // The local names do not follow the message's field numbers: item holds field
                    // 3 (event store), item2 holds field 4 (certificate location) and item3 holds
                    // field 2 (app state store).
                    FSharpOption<datastore.EventDataStore> item = downloadAndLoad.item3;
                    bool item1 = downloadAndLoad.item1;
                    CertStoreLocation item2 = downloadAndLoad.item4;
                    FSharpOption<AppStateDataStore> item3 = downloadAndLoad.item2;
                    // This is the same null check as in the Load branch, and the checked state
                    // goes to the cancel step.
                    OrchestratorState _this =
                        LanguagePrimitives.IntrinsicFunctions.CheckThis<OrchestratorState>(this.this1.contents);
                    // As in Load, cancellation happens only when a previous source exists, and it
                    // happens before the helper runs.
                    OptionModule.Iterate<CancellationTokenSource>(
                        (FSharpFunc<CancellationTokenSource, Unit>) new CancelDownloadNotifications(triggerNotificationsV1,
                            triggerNotificationsV2, toolboxCustomNotificationV3, toolboxRealtimeTupleV3,
                            toolboxCustomNotificationV4, toolboxRealtimeTupleV4, _this), cts);
                    // A fresh source is created for this generation and becomes the cancellation
                    // argument of the next iteration.
                    CancellationTokenSource tokenSource = new CancellationTokenSource();
                    // DownloadAndLoadHelper returns the same seven-part shape as LoadHelper, with
                    // the tasks first and the six state arrays after.
                    Tuple<IEnumerable<FSharpAsync<Unit>>, TriggeredNotificationV1[], TriggeredNotificationV2[],
                        IToolboxCustomNotificationV3[], IToolboxRealtimeAddonV3[], IToolboxCustomNotificationV4[],
                        IToolboxRealtimeAddonV4[]> tuple7 = LanguagePrimitives.IntrinsicFunctions
                        .CheckThis<OrchestratorState>(this.this1.contents)
                        .DownloadAndLoadHelper(item1, item3, item, this.this2.Reaver, phobosState, item2);
                    TriggeredNotificationV2[] notificationV2S = tuple7.Item3;
                    TriggeredNotificationV1[] notificationV1S = tuple7.Item2;
                    IToolboxRealtimeAddonV4[] toolboxRealtimeAddonV4S = tuple7.Item7;
                    IToolboxRealtimeAddonV3[] toolboxRealtimeAddonV3S = tuple7.Item5;
                    IToolboxCustomNotificationV4[] toolboxCustomNotificationV4S = tuple7.Item6;
                    IToolboxCustomNotificationV3[] toolboxCustomNotificationV3S = tuple7.Item4;
                    IEnumerable<FSharpAsync<Unit>> tasks = tuple7.Item1;
                    // AddonStarter receives each task together with the new source, and the task
                    // sequence is walked once here.
                    SeqModule.Iterate<FSharpAsync<Unit>>(
                        (FSharpFunc<FSharpAsync<Unit>, Unit>) new AddonStarter(tokenSource), tasks);
                    FSharpFunc<FSharpOption<CancellationTokenSource>, FSharpFunc<IEnumerable<TriggeredNotificationV1>,
                        FSharpFunc<IEnumerable<TriggeredNotificationV2>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV3>,
                        FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>,
                        FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<a>>>>>>>> looper =
                        (FSharpFunc<FSharpOption<CancellationTokenSource>, FSharpFunc<IEnumerable<TriggeredNotificationV1>,
                            FSharpFunc<IEnumerable<TriggeredNotificationV2>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV3>,
                            FSharpFunc<IEnumerable<IToolboxRealtimeAddonV3>, FSharpFunc<IEnumerable<IToolboxCustomNotificationV4>,
                            FSharpFunc<IEnumerable<IToolboxRealtimeAddonV4>, FSharpAsync<a>>>>>>>>) (object) this.loop
                            .Specialize<a>();
                    // LoopRunner is built over loop and applied below as the seven-argument
                    // continuation, just as LoadLoopRunner is in the Load branch.
                    LoopRunner<a> looper2 = new LoopRunner<a>(this.loop);
                    FSharpOption<CancellationTokenSource> cts1 =
                        FSharpOption<CancellationTokenSource>.Some(tokenSource);
                    TriggeredNotificationV1[] notificationV1S0 = notificationV1S;
                    TriggeredNotificationV2[] notificationV2S0 = notificationV2S;
                    IToolboxCustomNotificationV3[] toolboxCustomNotificationV3S1 = toolboxCustomNotificationV3S;
                    IToolboxRealtimeAddonV3[] toolboxRealtimeAddonV3S1 = toolboxRealtimeAddonV3S;
                    IToolboxCustomNotificationV4[] toolboxCustomNotificationV4S1 = toolboxCustomNotificationV4S;
                    IToolboxRealtimeAddonV4[] toolboxRealtimeAddonV4S1 = toolboxRealtimeAddonV4S;
                    IToolboxCustomNotificationV4[] toolboxCustomNotificationV4S2 = toolboxCustomNotificationV4S1;
                    // The two-step InvokeFast call feeds the new source and all six arrays into
                    // the runner to produce the next iteration.
                    return FSharpFunc<IToolboxCustomNotificationV4[], IToolboxRealtimeAddonV4[]>.InvokeFast<FSharpAsync<a>>(
                        FSharpFunc<FSharpOption<CancellationTokenSource>, TriggeredNotificationV1[]>.InvokeFast<
                            TriggeredNotificationV2[], IToolboxCustomNotificationV3[], IToolboxRealtimeAddonV3[],
                            FSharpFunc<IToolboxCustomNotificationV4[], FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<a>>>>(
                            (FSharpFunc<FSharpOption<CancellationTokenSource>, FSharpFunc<TriggeredNotificationV1[],
                                FSharpFunc<TriggeredNotificationV2[], FSharpFunc<IToolboxCustomNotificationV3[],
                                FSharpFunc<IToolboxRealtimeAddonV3[], FSharpFunc<IToolboxCustomNotificationV4[],
                                FSharpFunc<IToolboxRealtimeAddonV4[], FSharpAsync<a>>>>>>>>) (object) looper2, cts1,
                            notificationV1S0, notificationV2S0, toolboxCustomNotificationV3S1, toolboxRealtimeAddonV3S1),
                        toolboxCustomNotificationV4S2, toolboxRealtimeAddonV4S1);
            }
        }
    }

    /// <summary>
    /// AsyncActivationStep is one bind step of the loop. Invoked with an activation context, it
    /// runs computation to obtain an orchestrator message and passes that message to binder, whose
    /// returned computation continues under the same context.
    /// </summary>
    [Serializable]
    internal sealed class AsyncActivationStep<a> : FSharpFunc<AsyncActivation<a>, AsyncReturn>
    {
        /// <summary>
        /// This is the computation whose result is the message to be handled.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<AddonCommon.AddonOrchestratorMsgs> computation;
        /// <summary>
        /// Maps a message to the computation that continues the loop, which is the signature
        /// AddonOrchestratorLoopState&lt;a&gt; implements.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<AddonCommon.AddonOrchestratorMsgs, FSharpAsync<a>> binder;

        [DebuggerNonUserCode]
        internal AsyncActivationStep(FSharpAsync<AddonCommon.AddonOrchestratorMsgs> computation,
            FSharpFunc<AddonCommon.AddonOrchestratorMsgs, FSharpAsync<a>> binder)
            : base()
        {
            this.computation = computation;
            this.binder = binder;
        }

        /// <summary>
        /// AsyncPrimitives.Bind runs computation under ctxt and continues with binder's result.
        /// Cancellation and exceptions from either half therefore flow through the same context's
        /// continuations.
        /// </summary>
        public override AsyncReturn Invoke(AsyncActivation<a> ctxt)
        {
            return AsyncPrimitives.Bind<a, AddonCommon.AddonOrchestratorMsgs>(ctxt, this.computation, this.binder);
        }
    }

    [Serializable]
    internal sealed partial class LoopStarter<a> : FSharpFunc<Unit, FSharpAsync<a>>
    {
        /// <summary>
        /// Function that sends RealTimeMsgs values. SendRealtimeToV3Addon and SendRealtimeToV4Addon
        /// are built from this same function type.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<RealTimeMsgs, Unit> realtimeSendFunction;
        /// <summary>
        /// Agent taking PhobosStateAction messages. The Load and DownloadAndLoad helpers receive it
        /// and pass it along.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public AutoCancelAgent<PhobosStateAction> phobosState;
        /// <summary>
        /// Mutable F# reference cell to the orchestrator state, forwarded unchanged to
        /// BuildWorkflow on each iteration.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpRef<OrchestratorState> @this;
        /// <summary>
        /// Plain orchestrator state value, forwarded to BuildWorkflow next to the reference cell
        /// above.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public OrchestratorState this0;
        /// <summary>
        /// Mailbox processor for orchestrator messages, forwarded unchanged to every iteration.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpMailboxProcessor<AddonCommon.AddonOrchestratorMsgs> inbox;
        /// <summary>
        /// Token source of the current generation, or None when nothing is loaded. Load, Stop and
        /// DownloadAndLoad cancel it when it is present.
        /// </summary>
        public FSharpOption<CancellationTokenSource> cts;
        /// <summary>
        /// These six sequences make up the loop's state. Load and DownloadAndLoad replace all six,
        /// Stop empties them, and RemoveFromRealtimeSet narrows only the two realtime ones.
        /// </summary>
        public IEnumerable<TriggeredNotificationV1> triggerNotificationsV1;
        public IEnumerable<TriggeredNotificationV2> triggerNotificationsV2;
        public IEnumerable<IToolboxCustomNotificationV3> toolboxCustomNotificationV3;
        public IEnumerable<IToolboxRealtimeAddonV3> toolboxRealtimeTupleV3;
        public IEnumerable<IToolboxCustomNotificationV4> toolboxCustomNotificationV4;
        public IEnumerable<IToolboxRealtimeAddonV4> toolboxRealtimeTupleV4;
        /// <summary>
        /// Generic loop function. The handler specialises it to the result type and wraps it in
        /// LoopRunner or LoadLoopRunner.
        /// </summary>
        public FSharpTypeFunc loop;
        /// <summary>
        /// Reference cell whose contents the handler null-checks with CheckThis before calling the
        /// load helpers.
        /// </summary>
        public FSharpRef<OrchestratorState> this1;
        /// <summary>
        /// Orchestrator state whose Reaver is passed to DownloadAndLoadHelper.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public OrchestratorState this2;
    }
}
