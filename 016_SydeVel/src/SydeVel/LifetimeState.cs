/*
 * Runs a mailbox agent that remembers whether the enumeration lifetime has started, and with which
 * TTL and timer. A Start message replaces the state with its seconds and a freshly started timer,
 * even when a lifetime is already running. A GetState message replies with the current state and
 * keeps it. The state lives only in the argument of the recursive receive loop, so the agent
 * handles one message at a time and no field holds it.
 */
using System;
using FSharpx.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace SydeVel
{
    /// <summary>
    /// The lifetime (TTL) of the enumeration data: started with the TTL in seconds when an
    /// enumeration completes, asked for by the cache-and-flush countdown (Termination).
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class LifetimeState
    {
        [Serializable]
        public abstract class TTLState
        {
            internal TTLState(int tag) { Tag = tag; }
            /// <summary>0 NotStarted, 1 Started.</summary>
            public int Tag { get; }
            /// <summary>
            /// One shared instance stands for every not-started state, and it is the agent's
            /// initial state.
            /// </summary>
            public static TTLState NotStarted { get; } = new NotStartedCase();
            public static TTLState NewStarted(long item1, TimerUtil.ITimer item2) => new Started(item1, item2);

            internal sealed class NotStartedCase : TTLState { internal NotStartedCase() : base(0) { } }

            /// <summary>The TTL in seconds and the timer started with it.</summary>
            public sealed class Started : TTLState
            {
                internal Started(long item1, TimerUtil.ITimer item2) : base(1) { Item1 = item1; Item2 = item2; }
                public long Item1 { get; }
                public TimerUtil.ITimer Item2 { get; }
            }
        }

        [Serializable]
        public abstract class TTLAction
        {
            internal TTLAction(int tag) { Tag = tag; }
            /// <summary>0 Start, 1 GetState.</summary>
            public int Tag { get; }
            public static TTLAction NewStart(long item) => new Start(item);
            public static TTLAction NewGetState(FSharpAsyncReplyChannel<TTLState> item) => new GetState(item);

            /// <summary>Starts (or restarts) the TTL with the given seconds.</summary>
            public sealed class Start : TTLAction { internal Start(long item) : base(0) { Item = item; } public long Item { get; } }
            public sealed class GetState : TTLAction { internal GetState(FSharpAsyncReplyChannel<TTLState> item) : base(1) { Item = item; } public FSharpAsyncReplyChannel<TTLState> Item { get; } }
        }

        public static AutoCancelAgent<TTLAction> createTTLAgent()
        {
            // The loop starts from NotStarted, so a GetState that arrives before any Start is
            // answered with NotStarted.
            return AutoCancelAgent<TTLAction>.Start(FSharpFunc<FSharpMailboxProcessor<TTLAction>, FSharpAsync<Unit>>.FromConverter(inbox => Loop(inbox, TTLState.NotStarted)));
        }

        /// <summary>
        /// Each pass waits for one message and then continues with the state that message leads to.
        /// The null timeout on Receive means it waits without limit.
        /// </summary>
        private static FSharpAsync<Unit> Loop(FSharpMailboxProcessor<TTLAction> inbox, TTLState state)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(inbox.Receive(null), FSharpFunc<TTLAction, FSharpAsync<Unit>>.FromConverter(action =>
            {
                if (action is TTLAction.Start start)
                {
                    Logger.Log.Info("Enumeration TTL started: {0} s", start.Item);
                    // The timer starts at the moment the message is handled. A later Start
                    // replaces the whole state, so Start 600 followed by Start 300 leaves
                    // Started(300, a new timer).
                    return Loop(inbox, TTLState.NewStarted(start.Item, TimerUtil.startTimer()));
                }
                ((TTLAction.GetState)action).Item.Reply(state);
                // Replying does not change the state, so repeated GetState calls see the same TTL
                // and the same timer.
                return Loop(inbox, state);
            }));
        }
    }
}
