/*
 * Runs a countdown agent that waits for a StartCountdown message carrying a number of seconds and
 * a Phobos instance. If that many seconds pass without a StopCountdown, it asks Phobos to cache
 * the enumeration data and then flush it. createTTLTermination starts the agent stopped, and
 * RunCountdown and HandleCountdownMessage form its receive loop: each pass waits up to one second
 * for a message and returns the next pass with the updated state. When the countdown ends,
 * CacheAndFlush runs in the background and asks the separate TTL agent, through
 * GetExpiryTimestamp, for an absolute expiry time to pass to the cache call. The two nested
 * classes model the messages and the loop state as two-case unions with structural equality.
 */
using FSharpx.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SydeVel
{
    public static class Termination
    {
        /// <summary>
        /// Every path in HandleCountdownMessage returns another RunCountdown, so the loop never
        /// completes and never produces a T; that is what lets it serve as the agent body typed as
        /// Unit.
        /// </summary>
        internal static FSharpAsync<T> RunCountdown<T>(AutoCancelAgent<LifetimeState.TTLAction> enumTTL, FSharpMailboxProcessor<PhobosCacheEnumeration> inbox, PhobosCountdownState state)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            // The one-second receive timeout drives the elapsed-time check: a timeout yields None,
            // which reaches HandleCountdownMessage as null, so the loop wakes at least once a
            // second even with no messages.
            return builder.Delay(FSharpFunc<Unit, FSharpAsync<T>>.FromConverter(_ =>
                builder.Bind(
                    inbox.TryReceive(FSharpOption<int>.Some(1000)),
                    FSharpFunc<FSharpOption<PhobosCacheEnumeration>, FSharpAsync<T>>.FromConverter(receivedValue =>
                        HandleCountdownMessage<T>(enumTTL, inbox, state, receivedValue)))));
        }

        private static FSharpAsync<T> HandleCountdownMessage<T>(AutoCancelAgent<LifetimeState.TTLAction> enumTTL, FSharpMailboxProcessor<PhobosCacheEnumeration> inbox, PhobosCountdownState state, FSharpOption<PhobosCacheEnumeration> receivedValue)
        {
            // Elapsed time is compared only on timeouts, roughly once per second, and must be
            // strictly greater. With a 30-second countdown, the flush starts at the first timeout
            // that finds more than 30 seconds elapsed, typically a little after 30 s.
            if (receivedValue == null)
            {
                var started = state as PhobosCountdownState.CountdownStarted;
                if (started != null)
                {
                    double cacheDuration = started.Item2;
                    if (started.Item1.Elapsed.TotalSeconds > cacheDuration)
                    {
                        Logger.Log.Debug("CacheAndFlushEnumeration countdown completed after {0} seconds", cacheDuration);
                        // Started without awaiting so the loop keeps receiving messages while
                        // Phobos works; dropping to the stopped state means one countdown launches
                        // the cache and flush at most once.
                        FSharpAsync.Start(CacheAndFlush(enumTTL, started.Item3), null);
                        return RunCountdown<T>(enumTTL, inbox, PhobosCountdownState.CountdownStopped);
                    }
                }
                // Stopped, or started but not yet run out: keep waiting with the same state and
                // the same stopwatch.
                return RunCountdown<T>(enumTTL, inbox, state);
            }

            // A stop cancels a pending cache and flush just by discarding the started state, and
            // is harmless when already stopped; it cannot stop a CacheAndFlush that has already
            // been launched.
            if (receivedValue.Value.IsStopCountdown)
            {
                Logger.Log.Debug("CacheAndFlushEnumeration countdown stopped");
                return RunCountdown<T>(enumTTL, inbox, PhobosCountdownState.CountdownStopped);
            }

            // Any message that is not StopCountdown is treated as a start, which with the two
            // cases defined here makes the cast hold. A start during a running countdown replaces
            // it with a fresh stopwatch, so repeated starts push the deadline back.
            var duration = (PhobosCacheEnumeration.StartCountdown)receivedValue.Value;
            int seconds = duration.Item1;
            PhobosInterface.IPhobos phobos = duration.Item2;
            Logger.Log.Debug("CacheAndFlushEnumeration countdown started: {0} seconds", (object)seconds);
            return RunCountdown<T>(enumTTL, inbox, PhobosCountdownState.NewCountdownStarted(Stopwatch.StartNew(), seconds, phobos));
        }

        /// Asynchronously attempt to call into Phobos to perform cache and flush operation of the current enumeration data.
        /// This method communicates to Phobos the expiration TTL remaining for the enumeration data.
        /// The flush only happens once the data has been cached successfully.
        internal static FSharpAsync<Unit> CacheAndFlush(AutoCancelAgent<LifetimeState.TTLAction> enumTTL, PhobosInterface.IPhobos phobos)
        {
            var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
            return builder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ =>
            {
                Logger.Log.Debug("Requesting Phobos to cache and flush enumeration data...");

                // The expiry is read when the flush runs, not when the countdown began, so it
                // reflects the TTL agent's state at that moment; null means no TTL is running or
                // it has already passed.
                long? exp = GetExpiryTimestamp(enumTTL, null);

                FSharpAsync<Unit> cacheResult;
                // CacheEnumerationData is called synchronously inside the async body, and its bool
                // result selects which computation the flush continuation is bound to.
                if (phobos.CacheEnumerationData(exp))
                {
                    Logger.Log.Debug("Enumeration data cached successfully");
                    cacheResult = AsyncOps.unit;
                }
                else
                {
                    Logger.Log.Error("Enumeration data failed to cache to disk");
                    cacheResult = AsyncOps.never;
                }

                // The flush continuation runs only when cacheResult completes; on failure
                // cacheResult is AsyncOps.never, so this async stays pending and
                // FlushEnumerationData is not called.
                return builder.Bind(cacheResult, FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(__ =>
                {
                    phobos.FlushEnumerationData();
                    Logger.Log.Debug("Enumeration data flushed successfully");
                    return builder.Return<Unit>(null);
                }));
            }));
        }

        // get a proper TTL from the TTL agent (expiration remaining)
        internal static long? GetExpiryTimestamp(AutoCancelAgent<LifetimeState.TTLAction> enumTTL, Unit unit)
        {
            // PostAndReply with a null timeout waits for the TTL agent's reply with no time limit,
            // so the calling thread blocks until that agent handles GetState.
            LifetimeState.TTLState currentState = enumTTL.PostAndReply(
                FSharpFunc<FSharpAsyncReplyChannel<LifetimeState.TTLState>, LifetimeState.TTLAction>.FromConverter(rc => LifetimeState.TTLAction.NewGetState(rc)),
                null);

            // Any TTL state other than Started means no TTL is counting down, which is reported as
            // null just like an expired TTL.
            var started = currentState as LifetimeState.TTLState.Started;
            if (started == null)
                return null;

            long duration = started.Item1;
            TimerUtil.ITimer stopwatch = started.Item2;
            long elapsedTimeMs = stopwatch.ElapsedTime();
            // Item1 is treated as seconds and ElapsedTime as milliseconds. For example, a
            // 60-second TTL with 45,000 ms elapsed gives 60,000 − 45,000 = 15,000 ms remaining.
            long cacheDuration = duration * 1000L;
            long remainingMilliseconds = cacheDuration - elapsedTimeMs;
            Logger.Log.Info(
                "Remaining enumeration data duration: {0} ms (TTL = {1} ms, Elapsed = {2} ms)"
                , (object)remainingMilliseconds
                , (object)cacheDuration
                , (object)elapsedTimeMs);

            // we say never if we're actually beyond the TTL already
            if (remainingMilliseconds <= 0L)
                return null;

            // The remaining milliseconds are added to the current UTC time and converted to a Unix
            // timestamp. With 15,000 ms remaining, the result is the timestamp for now plus 15
            // seconds, cast to long.
            return (long)DateUtil.DateTime.toUnixTimestamp(System.DateTime.Now.ToUniversalTime().AddMilliseconds((double)remainingMilliseconds));
        }

        /// Create the agent that will enable handling of the TTL code path for "cache and flush" enumeration data.
        /// The trigger is simply any non-StopCountdown message sent to the agent.
        /// The only expectation is that whomever is sending the TTL messages, it should send StopCountdown follow-ups
        /// once the actual enumeration task is finished (whether or not it succeeds or fails), else the cache and flush
        /// will run once the countdown has elapsed.
        public static AutoCancelAgent<PhobosCacheEnumeration> createTTLTermination(AutoCancelAgent<LifetimeState.TTLAction> enumTTL)
        {
            // The loop starts in the stopped state, so nothing is cached until a StartCountdown
            // arrives.
            return AutoCancelAgent<PhobosCacheEnumeration>.Start(
                FSharpFunc<FSharpMailboxProcessor<PhobosCacheEnumeration>, FSharpAsync<Unit>>.FromConverter(inbox =>
                    RunCountdown<Unit>(enumTTL, inbox, PhobosCountdownState.CountdownStopped)));
        }

        /// <summary>
        /// Messages for the countdown agent: StartCountdown carries the countdown length in seconds
        /// and the Phobos instance to act on, and StopCountdown is a single shared instance.
        /// Equality and hashing go by case and contents rather than by reference.
        /// </summary>
        [System.Serializable]
        public abstract class PhobosCacheEnumeration : IEquatable<PhobosCacheEnumeration>, IStructuralEquatable
        {
            /// <summary>
            /// The StopCountdown property always returns this instance, but equality does not
            /// depend on that, since any two stop values compare equal.
            /// </summary>
            internal static readonly PhobosCacheEnumeration _unique_StopCountdown = new _StopCountdown();

            internal PhobosCacheEnumeration()
            { }

            public static PhobosCacheEnumeration NewStartCountdown(int item1, PhobosInterface.IPhobos item2)
            {
                return new StartCountdown(item1, item2);
            }

            public bool IsStartCountdown
            {
                get { return this is StartCountdown; }
            }

            public static PhobosCacheEnumeration StopCountdown
            {
                get { return _unique_StopCountdown; }
            }

            public bool IsStopCountdown
            {
                get { return this is _StopCountdown; }
            }

            /// <summary>
            /// Tag is 0 for the start case and 1 for the stop case. Both Equals overloads compare
            /// tags first, and the stop case hashes to its tag, 1.
            /// </summary>
            public int Tag
            {
                get { return this is _StopCountdown ? 1 : 0; }
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                var start = this as StartCountdown;
                if (start != null)
                {
                    int hash = 0;
                    // Fields are folded last to first. Each step adds a fixed constant, the
                    // field's hash, and the previous hash shifted left 6 and right 2. Starting
                    // from 0, the first step gives the constant plus item2's hash, or 0 when item2
                    // is null.
                    hash = -1640531527 + ((start.item2 == null ? 0 : comp.GetHashCode(start.item2)) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (start.item1 + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                return Tag;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Structural variant: the supplied comparer decides whether the Phobos references
            /// match, while item1 is compared directly as an int.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                var otherObj = obj as PhobosCacheEnumeration;
                if (otherObj == null || Tag != otherObj.Tag)
                    return false;

                var start = this as StartCountdown;
                if (start != null)
                {
                    // Equal tags mean, with the two cases defined here, that otherObj is also a
                    // StartCountdown, so this cast matches.
                    var other = (StartCountdown)otherObj;
                    return start.item1 == other.item1 && comp.Equals(start.item2, other.item2);
                }
                return true;
            }

            public bool Equals(PhobosCacheEnumeration otherObj)
            {
                if (otherObj == null || Tag != otherObj.Tag)
                    return false;

                var start = this as StartCountdown;
                if (start != null)
                {
                    var other = (StartCountdown)otherObj;
                    // object.Equals defers to the Phobos object's own Equals and treats two nulls
                    // as equal.
                    return start.item1 == other.item1 && object.Equals(start.item2, other.item2);
                }
                return true;
            }

            public sealed override bool Equals(object obj)
            {
                var otherObj = obj as PhobosCacheEnumeration;
                // Null and objects of other types give false before the typed Equals is reached.
                return otherObj != null && Equals(otherObj);
            }

            [System.Serializable]
            public class StartCountdown : PhobosCacheEnumeration
            {
                internal readonly int item1;
                internal readonly PhobosInterface.IPhobos item2;

                internal StartCountdown(int item1, PhobosInterface.IPhobos item2)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                }

                public int Item1
                {
                    get { return item1; }
                }

                public PhobosInterface.IPhobos Item2
                {
                    get { return item2; }
                }
            }

            [System.Serializable]
            internal class _StopCountdown : PhobosCacheEnumeration
            {
                internal _StopCountdown()
                { }
            }
        }

        /// <summary>
        /// Loop state for the countdown agent: CountdownStarted holds the stopwatch started when
        /// the countdown began, the countdown length in seconds, and the Phobos instance to cache
        /// and flush; CountdownStopped is the idle case.
        /// </summary>
        [System.Serializable]
        public abstract class PhobosCountdownState : IEquatable<PhobosCountdownState>, IStructuralEquatable
        {
            internal static readonly PhobosCountdownState _unique_CountdownStopped = new _CountdownStopped();

            internal PhobosCountdownState()
            { }

            public static PhobosCountdownState NewCountdownStarted(System.Diagnostics.Stopwatch item1, int item2, PhobosInterface.IPhobos item3)
            {
                return new CountdownStarted(item1, item2, item3);
            }

            public bool IsCountdownStarted
            {
                get { return this is CountdownStarted; }
            }

            public static PhobosCountdownState CountdownStopped
            {
                get { return _unique_CountdownStopped; }
            }

            public bool IsCountdownStopped
            {
                get { return this is _CountdownStopped; }
            }

            public int Tag
            {
                get { return this is _CountdownStopped ? 1 : 0; }
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                var started = this as CountdownStarted;
                if (started != null)
                {
                    int hash = 0;
                    // The same hash scheme as the message type, folding item3, item2 and item1 in
                    // that order.
                    hash = -1640531527 + ((started.item3 == null ? 0 : comp.GetHashCode(started.item3)) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (started.item2 + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + ((started.item1 == null ? 0 : comp.GetHashCode(started.item1)) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                return Tag;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                var otherObj = obj as PhobosCountdownState;
                if (otherObj == null || Tag != otherObj.Tag)
                    return false;

                var started = this as CountdownStarted;
                if (started != null)
                {
                    var other = (CountdownStarted)otherObj;
                    return comp.Equals(started.item1, other.item1)
                        && started.item2 == other.item2
                        && comp.Equals(started.item3, other.item3);
                }
                return true;
            }

            public bool Equals(PhobosCountdownState otherObj)
            {
                if (otherObj == null || Tag != otherObj.Tag)
                    return false;

                var started = this as CountdownStarted;
                if (started != null)
                {
                    var other = (CountdownStarted)otherObj;
                    // Stopwatch does not override Equals, so two started states are equal only
                    // when they share the same Stopwatch instance, even if the length and the
                    // Phobos instance match.
                    return object.Equals(started.item1, other.item1)
                        && started.item2 == other.item2
                        && object.Equals(started.item3, other.item3);
                }
                return true;
            }

            public sealed override bool Equals(object obj)
            {
                var otherObj = obj as PhobosCountdownState;
                return otherObj != null && Equals(otherObj);
            }

            [System.Serializable]
            public class CountdownStarted : PhobosCountdownState
            {
                /// <summary>
                /// HandleCountdownMessage reads Elapsed from this stopwatch on each timeout to
                /// decide whether the countdown has run out.
                /// </summary>
                internal readonly System.Diagnostics.Stopwatch item1;
                internal readonly int item2;
                internal readonly PhobosInterface.IPhobos item3;

                internal CountdownStarted(System.Diagnostics.Stopwatch item1, int item2, PhobosInterface.IPhobos item3)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                    this.item3 = item3;
                }

                public System.Diagnostics.Stopwatch Item1
                {
                    get { return item1; }
                }

                public int Item2
                {
                    get { return item2; }
                }

                public PhobosInterface.IPhobos Item3
                {
                    get { return item3; }
                }
            }

            [System.Serializable]
            internal class _CountdownStopped : PhobosCountdownState
            {
                internal _CountdownStopped()
                { }
            }
        }
    }
}
