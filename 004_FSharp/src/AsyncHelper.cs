using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using System;
using System.Reactive.Linq;
using System.Threading;

// Alias for convenience
using Option = Microsoft.FSharp.Core.FSharpOption<System.Threading.CancellationToken>;

/// <summary>
/// Helper functions for converting C# observables to F# Async objects.
/// </summary>
public static class AsyncHelper {
    /// <summary>
    /// Converts an observable into an F# Async, returning the observable's first result and completing. Useful in a
    /// situation where a stream is known to be providing a final result.
    /// </summary>
    /// <param name="observable">Observable to be converted</param>
    /// <returns>F# Async which returns the first element in the observable once it's available</returns>
    public static FSharpAsync<T> AwaitObservable<T>(IObservable<T> observable) {
        // Delays subscribing to the observable until just before the task is actually run.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<T>>.FromConverter(
            unitVar => ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
                FSharpAsync.CancellationToken,
                FSharpFunc<CancellationToken, FSharpAsync<T>>.FromConverter(token =>
                    FSharpAsync.FromContinuations(
                        FSharpFunc<Tuple<FSharpFunc<T, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit>
                        .FromConverter(continuations => {
                            // The three continuations are captured so the mailbox body can
                            // complete the outer async from its own thread; each must be called at
                            // most once.
                            var cont = continuations.Item1;
                            var econt = continuations.Item2;
                            var ccont = continuations.Item3;
                            // Every outcome (result, error or cancellation) is posted to the mailbox processor, which
                            // waits for the first message and hands it to the matching continuation.
                            FSharpFunc<FSharpMailboxProcessor<FSharpChoice<T, Exception, OperationCanceledException>>, FSharpAsync<Unit>>
                                func = FSharpFunc<FSharpMailboxProcessor<FSharpChoice<T, Exception, OperationCanceledException>>, FSharpAsync<Unit>>
                                .FromConverter(mailbox =>
                                    ExtraTopLevelOperators
                                    .DefaultAsyncBuilder
                                    .Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(unitArg =>
                                        ExtraTopLevelOperators
                                        .DefaultAsyncBuilder
                                        .Using<CancellationTokenRegistration, Unit>
                                        (
                                            token.Register(
                                                // Return a message with the operation cancelled exception
                                                () => {
                                                    // Cancellation races with the observable: both may
                                                    // post, but Receive takes only the first message, so
                                                    // whichever arrives first decides the outcome and
                                                    // later ones are never read.
                                                    mailbox.Post(FSharpChoice<T, Exception, OperationCanceledException>.NewChoice3Of3(
                                                        new OperationCanceledException("The operation was cancelled.")));
                                                }),
                                            FSharpFunc<CancellationTokenRegistration, FSharpAsync<Unit>>.FromConverter(_arg2 =>
                                                ExtraTopLevelOperators
                                                .DefaultAsyncBuilder
                                                .Using<IDisposable, Unit>
                                                (
                                                    // Subscribe to the observable. The first item is reported as the result. If there's an
                                                    // error, return a message contain the error. The observer doesn't do any more actions
                                                    // past this point.
                                                    Observable.FirstAsync(observable)
                                                    .Catch((Exception exn) => {
                                                        // Only the error message is posted; returning an
                                                        // empty sequence ends the stream without posting a
                                                        // result, so exactly one message comes from the
                                                        // observable side.
                                                        mailbox.Post(FSharpChoice<T, Exception, OperationCanceledException>.NewChoice2Of3(exn));
                                                        return Observable.Empty<T>();
                                                    }).Subscribe(result => {
                                                        // FirstAsync yields at most one value, so this posts
                                                        // at most once; an empty observable makes FirstAsync
                                                        // fail, which arrives here as the error branch
                                                        // instead.
                                                        mailbox.Post(FSharpChoice<T, Exception, OperationCanceledException>.NewChoice1Of3(result));
                                                    }),
                                                    FSharpFunc<IDisposable, FSharpAsync<Unit>>.FromConverter(_arg3 =>
                                                        // Wait for a new message, then run the matching continuation when it comes in: the
                                                        // result, the error or the cancellation.
                                                        ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
                                                            mailbox.Receive(null),
                                                            FSharpFunc<FSharpChoice<T, Exception, OperationCanceledException>, FSharpAsync<Unit>>
                                                            .FromConverter(_arg4 => {
                                                                // After one continuation runs, the body returns and
                                                                // both Using scopes dispose, removing the
                                                                // cancellation registration and the subscription, so
                                                                // no further continuation can fire.
                                                                if (_arg4.IsChoice1Of3) {
                                                                    var ti = (FSharpChoice<T, Exception, OperationCanceledException>.
                                                                        Choice1Of3)_arg4;
                                                                    var obj = ti.Item;
                                                                    cont.Invoke(obj);
                                                                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                                                                } else if (_arg4.IsChoice2Of3) {
                                                                    var ti = (FSharpChoice<T, Exception, OperationCanceledException>.
                                                                        Choice2Of3)_arg4;
                                                                    var exn = ti.Item;
                                                                    econt.Invoke(exn);
                                                                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                                                                } else {
                                                                    var ti = (FSharpChoice<T, Exception, OperationCanceledException>.
                                                                        Choice3Of3)_arg4;
                                                                    var oc = ti.Item;
                                                                    // The cancellation exception is created by the
                                                                    // registration callback, so it carries no reference
                                                                    // to the token that was cancelled.
                                                                    ccont.Invoke(oc);
                                                                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                                                                }
                                                            }))
                                                    )
                                                ))
                                        )
                                    ))
                                );
                            // The mailbox is started with no cancellation token of its own;
                            // cancellation of the outer async reaches it only through the
                            // registration above, which posts a message rather than stopping the
                            // agent.
                            FSharpMailboxProcessor<FSharpChoice<T, Exception, OperationCanceledException>>
                                .Start(func, Option.None);
                            // Returning null is the Unit value F# expects; the continuation
                            // function has already started the mailbox, so nothing else is
                            // returned or awaited here.
                            return null;
                        }))))));
    } // AwaitObservable
} // end class AsyncHelper
