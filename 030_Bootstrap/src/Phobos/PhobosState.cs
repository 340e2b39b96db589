/*
 * Runs engine state operations through a mailbox agent, one message at a time, so these engine
 * calls never overlap each other. A caller posts a PhobosStateAction carrying a reply channel. The
 * loop calls the matching engine method and replies with its result. The only state kept between
 * messages is whether the realtime observer is registered. It is threaded through Loop's parameter
 * rather than held in a field.
 */
using System;
using FSharpx.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Phobos.PhobosState
{
    /// <summary>
    /// Requests to the engine-state agent, which runs them one at a time. Tag: 0 StartRealtime,
    /// 1 PauseRealtime, 2 ResumeRealtime, 3 ShutdownReaver, 4 GetSystemInfoGuid.
    /// </summary>
    [Serializable]
    public abstract class PhobosStateAction
    {
        /// <summary>
        /// The private constructor limits subclasses to the nested cases, each fixing its own tag.
        /// </summary>
        private PhobosStateAction(int tag) { Tag = tag; }
        public int Tag { get; }

        public static PhobosStateAction NewStartRealtime(FSharpAsyncReplyChannel<bool> item1, Reaver.RealtimeObserver.AddonRealtimeObserver item2) => new StartRealtime(item1, item2);
        public static PhobosStateAction NewPauseRealtime(FSharpAsyncReplyChannel<bool> item) => new PauseRealtime(item);
        public static PhobosStateAction NewResumeRealtime(FSharpAsyncReplyChannel<bool> item) => new ResumeRealtime(item);
        public static PhobosStateAction NewShutdownReaver(FSharpAsyncReplyChannel<bool> item) => new ShutdownReaver(item);
        public static PhobosStateAction NewGetSystemInfoGuid(FSharpAsyncReplyChannel<FSharpOption<Guid>> item) => new GetSystemInfoGuid(item);

        public sealed class StartRealtime : PhobosStateAction
        {
            internal StartRealtime(FSharpAsyncReplyChannel<bool> item1, Reaver.RealtimeObserver.AddonRealtimeObserver item2) : base(0) { Item1 = item1; Item2 = item2; }
            public FSharpAsyncReplyChannel<bool> Item1 { get; }
            public Reaver.RealtimeObserver.AddonRealtimeObserver Item2 { get; }
        }

        public sealed class PauseRealtime : PhobosStateAction { internal PauseRealtime(FSharpAsyncReplyChannel<bool> item) : base(1) { Item = item; } public FSharpAsyncReplyChannel<bool> Item { get; } }
        public sealed class ResumeRealtime : PhobosStateAction { internal ResumeRealtime(FSharpAsyncReplyChannel<bool> item) : base(2) { Item = item; } public FSharpAsyncReplyChannel<bool> Item { get; } }
        public sealed class ShutdownReaver : PhobosStateAction { internal ShutdownReaver(FSharpAsyncReplyChannel<bool> item) : base(3) { Item = item; } public FSharpAsyncReplyChannel<bool> Item { get; } }
        public sealed class GetSystemInfoGuid : PhobosStateAction { internal GetSystemInfoGuid(FSharpAsyncReplyChannel<FSharpOption<Guid>> item) : base(4) { Item = item; } public FSharpAsyncReplyChannel<FSharpOption<Guid>> Item { get; } }
    }

    /// <summary>The engine-state agent: realtime start, pause and resume, shutdown, and the system-information id.</summary>
    public static class PhobosStateAgent
    {
        /// <summary>
        /// The loop starts with no enumeration observer registered.
        /// </summary>
        public static AutoCancelAgent<PhobosStateAction> start(reaver.IReaver reaver)
        {
            return AutoCancelAgent<PhobosStateAction>.Start(FSharpFunc<FSharpMailboxProcessor<PhobosStateAction>, FSharpAsync<Unit>>.FromConverter(inbox => Loop(inbox, reaver, false)));
        }

        private static FSharpAsync<Unit> Loop(FSharpMailboxProcessor<PhobosStateAction> inbox, reaver.IReaver reaver, bool observerRegistered)
        {
            // Receive with no timeout waits for the next message. Every branch returns a new Loop,
            // so the agent keeps serving after each reply, recursing asynchronously rather than on
            // the stack.
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(inbox.Receive(null), FSharpFunc<PhobosStateAction, FSharpAsync<Unit>>.FromConverter(action =>
            {
                switch (action)
                {
                    case PhobosStateAction.StartRealtime start:
                        // The observer is registered once; a later start reuses the engine's registration.
                        bool registered = observerRegistered || reaver.registerEnumerationObserver(start.Item2);
                        // startRealtime is not called when registration failed; the caller then
                        // gets false.
                        bool started = registered && reaver.startRealtime();
                        EnumerationDataCache.Log.Info("Realtime start result: {0}", started);
                        start.Item1.Reply(started);
                        // The registration result is carried into the next iteration so it
                        // persists.
                        return Loop(inbox, reaver, registered);
                    case PhobosStateAction.PauseRealtime pause:
                        // Pause, resume and shutdown reply with the engine's own result unchanged.
                        pause.Item.Reply(reaver.pauseRealtime());
                        break;
                    case PhobosStateAction.ResumeRealtime resume:
                        resume.Item.Reply(reaver.resumeRealtime());
                        break;
                    case PhobosStateAction.ShutdownReaver shutdown:
                        shutdown.Item.Reply(reaver.closeConnection());
                        break;
                    case PhobosStateAction.GetSystemInfoGuid query:
                        Common.optionalString guid = reaver.systemInformationGuid();
                        // An absent id, or a string that does not parse as a Guid, replies None.
                        query.Item.Reply(guid.isPresent() ? Common.Utilities.FSharp.GuidUtil.Guid.TryParseToOption(guid.get()) : null);
                        break;
                }
                return Loop(inbox, reaver, observerRegistered);
            }));
        }
    }
}
