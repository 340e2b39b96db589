/*
 * Downloads a file from a URL to a local path as an F# async, gated by an app-state setting, and
 * reports start, sampled progress and completion as telemetry. The interface method starts a chain
 * of function objects. Each continuation opens one disposable with Using and hands the rest of the
 * work to the next, so the WebClient, the cancel registration and every event subscription are
 * released, innermost first, when the chain ends or fails. A mutable ref passed down the chain
 * holds the completion event's arguments, which the last step turns into a status and into the
 * async's result.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reactive.Linq;
using AddOn;
using AddOn.Interfaces.V1;
using Common;
using Common.Utilities;
using datastore;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using PhobosTelemetry;
using Telemetry;

public static partial class DownloadAdapter
{
    [Serializable]
    public partial class AddOnDownloader : IDownloaderV1
    {
        /// <summary>
        /// Function that sends telemetry messages. Every report in this file goes through it:
        /// download events, exceptions from the settings read and download errors. It must be set
        /// before any download runs.
        /// </summary>
        internal FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> mTelemetrySend;

        /// <summary>
        /// Optional app-state store, read for the "phobos.download" switch and for proxy settings.
        /// When it is None, GetDownloadAllowed returns false and no download is attempted.
        /// </summary>
        internal FSharpOption<AppStateDataStore> appState;

        /// <summary>
        /// Returns a delayed async, so nothing runs until the caller starts it, not even the
        /// permission check. Each start builds a fresh chain through DelayedDownloadAsync. The
        /// result is Some((cancelled, error)) taken from the WebClient's completion event. It is
        /// None when downloads are disabled, the address is not an absolute URI, an exception was
        /// caught, or no completion event was recorded. A progressUpdateSampleTimeMs below 100 is
        /// raised to 100.
        /// </summary>
        FSharpAsync<FSharpOption<Tuple<bool, Exception>>> IDownloaderV1.DownloadFileWebClientAsync(
            string address,
            string filePath,
            FSharpFunc<DownloadProgressChangedEventArgs, Unit> progressUpdateHandler,
            int progressUpdateSampleTimeMs,
            string trackingId,
            ulong trackingVersion) =>

                ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                    new DelayedDownloadAsync(
                        this,
                        address,
                        filePath,
                        progressUpdateHandler,
                        progressUpdateSampleTimeMs,
                        trackingId,
                        trackingVersion));

        /// <summary>
        /// Reads the "phobos.download" key to decide whether downloads may run. No store gives
        /// false. A missing key gives true. A value the parser accepts gives that value, and a
        /// value it rejects gives true. An exception while reading is logged, sent as telemetry and
        /// gives true. Only a parsed false or a missing store therefore blocks a download.
        /// </summary>
        internal Boolean GetDownloadAllowed()
        {
            try
            {
                // An F# None option is null at runtime, so this type pattern fails for it and the
                // outer else branch returns false.
                if (this.appState is FSharpOption<AppStateDataStore> appState2)
                {
                    if (appState2.Value.contains("phobos.download"))
                    {
                        var data = appState2.Value.data("phobos.download");
                        // The parser yields an option. None means the stored text was not
                        // understood, and that case falls through to allowing downloads rather
                        // than blocking them.
                        var maybeParsed = StringUtil.ParseNullableBoolean(data);
                        if (maybeParsed is FSharpOption<Boolean> someParsed)
                        {
                            return someParsed.Value;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Builds the message with F# printf formatting, filling '%s' with the key name
                // through the returned string-to-string function.
                var message = PrintfModule.PrintFormatToStringThen<FSharpFunc<String, String>>(
                    new PrintfFormat<FSharpFunc<String, String>, Unit, String, String, String>("Exception thrown when getting key '%s' from AppState db."))
                    .Invoke("phobos.download");

                // The failure is both logged locally and pushed with its message as
                // exception-details telemetry before the method picks its default.
                Logger.Log.Error(ex, message);
                this.mTelemetrySend.Invoke(
                    TelemetryHelper.TelemetryMsgs.NewPushExceptionDetails(
                        new Tuple<Exception, String>(ex, message)));

                // An unreadable setting does not stop downloads; the method behaves as if the key
                // were absent.
                return true;
            }
        }
    }

    /// <summary>
    /// Exception handler used by TryWithDownloadAsync for the whole download. It logs a warning
    /// naming the URL and pushes the exception with that message as telemetry. It then returns an
    /// async that yields None, so a failed download reaches the caller as a None result instead of
    /// a thrown exception.
    /// </summary>
    internal static FSharpAsync<FSharpOption<Tuple<bool, Exception>>> HandleDownloadError(
        AddOnDownloader downloader,
        string address,
        Exception exception)
    {
        var message = PrintfModule.PrintFormatToStringThen<FSharpFunc<String, String>>(
            new PrintfFormat<FSharpFunc<String, String>, Unit, String, String, String>("Error when downloading from url '%s'"))
            .Invoke(address);

        Logger.Log.Warn(exception, message);

        downloader.mTelemetrySend.Invoke(
            TelemetryHelper.TelemetryMsgs.NewPushException(new Tuple<Exception, optionalString>(
                exception,
                optionalString.makeOptional(message))));

        // None of this option type is represented by null; ReturnDownloadResult completes the
        // async with it immediately.
        FSharpOption<Tuple<Boolean, Exception>> noResult = null;

        return AsyncPrimitives.MakeAsync(
            new ReturnDownloadResult(noResult));
    }

    /// <summary>
    /// Sends one AddonAction telemetry event tagged with the tracking id and version. Callers in
    /// this file pass "download_start", "download_progress" or "download_complete" as the action.
    /// The details carry the URL, the percentage string or a status word respectively.
    /// </summary>
    internal static void ReportDownloadEvent(
        AddOnDownloader downloader,
        string trackingId,
        ulong trackingVersion,
        string action,
        FSharpOption<string> details)
    {
        optionalString optionalDetails;

        // A None option arrives as null, so it is mapped to an empty optionalString instead of
        // being dereferenced.
        if (details != null)
        {
            optionalDetails = optionalString.makeOptional(details.Value);
        }
        else
        {
            optionalDetails = optionalString.none();
        }

        // The last argument, a string-to-string map, is always empty for these events.
        var telemetryMsg = new AddonAction(
            trackingId,
            trackingVersion,
            action,
            optionalDetails,
            optionalMapStringString.none());

        downloader.mTelemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushAddonAction(telemetryMsg));
    }

    /// <summary>
    /// Runs when the async is cancelled while the OnCancel registration made in
    /// DownloadWebClientContinuation is still undisposed. It reports the download as complete with
    /// status "canceled" and then asks the WebClient to stop. Once UsingContinuation's Using
    /// disposes the registration, cancellation no longer reaches this handler.
    /// </summary>
    [Serializable]
    internal sealed class CancelDownloadHandler : FSharpFunc<Unit, Unit>
    {
        /// <summary>
        /// Downloader, address and the tracking pair are captured only for the log message and the
        /// telemetry event.
        /// </summary>
        public AddOnDownloader Downloader;

        public string address;

        public string trackingId;

        public ulong trackingVersion;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public WebClient webClient;

        [DebuggerNonUserCode]
        internal CancelDownloadHandler(
            AddOnDownloader downloader,
            string address,
            string trackingId,
            ulong trackingVersion,
            WebClient webClient)
        {
            this.Downloader = downloader;
            this.address = address;
            this.trackingId = trackingId;
            this.trackingVersion = trackingVersion;
            this.webClient = webClient;
        }

        /// <summary>
        /// F# Unit is represented by null at runtime, which is why every Unit-returning Invoke in
        /// this file returns null.
        /// </summary>
        public override Unit Invoke(Unit unit)
        {
            Logger.Log.Debug(
                "Cancelling download of '{0}'.",
                this.address);

            // The details value "canceled" matches the status ReportCompletionBinder uses for a
            // cancelled completion, so both paths produce the same telemetry shape.
            DownloadAdapter.ReportDownloadEvent(Downloader, trackingId, trackingVersion, "download_complete", FSharpOption<String>.Some("canceled"));

            // The telemetry above is sent first, so the cancel is recorded even if aborting the
            // transfer throws.
            this.webClient.CancelAsync();

            return null;
        }
    }

    /// <summary>
    /// Applies one proxy to the WebClient. ProxyConfigContinuation passes it to
    /// OptionModule.Iterate, so it runs only when a proxy was actually built from the settings.
    /// </summary>
    [Serializable]
    internal sealed class SetProxyHandler : FSharpFunc<WebProxy, Unit>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public WebClient webClient;

        [DebuggerNonUserCode]
        internal SetProxyHandler(WebClient webClient)
        {
            this.webClient = webClient;
        }

        public override Unit Invoke(WebProxy proxyInfo)
        {
            this.webClient.Proxy = proxyInfo;

            return null;
        }
    }

    /// <summary>
    /// Turns each percentage string from the minute-sampled progress stream into a
    /// "download_progress" telemetry event, with the string as the details.
    /// </summary>
    [Serializable]
    internal sealed class ProgressReporter : FSharpFunc<String, Unit>
    {
        public DownloadAdapter.AddOnDownloader Downloader;

        public string trackingId;

        public ulong trackingVersion;

        [DebuggerNonUserCode]
        internal ProgressReporter(
            DownloadAdapter.AddOnDownloader downloader,
            string trackingId,
            ulong trackingVersion)
        {
            this.Downloader = downloader;
            this.trackingId = trackingId;
            this.trackingVersion = trackingVersion;
        }

        public override Unit Invoke(String percentCompleteString)
        {
            DownloadAdapter.ReportDownloadEvent(Downloader, trackingId, trackingVersion, "download_progress", FSharpOption<String>.Some(percentCompleteString));

            return null;
        }
    }

    /// <summary>
    /// Formats ProgressPercentage with the invariant culture, so 42 becomes "42" whatever the
    /// current locale's number formatting is.
    /// </summary>
    [Serializable]
    internal sealed class PercentToStringConverter : FSharpFunc<DownloadProgressChangedEventArgs, String>
    {
        [DebuggerNonUserCode]
        internal PercentToStringConverter()
        {
        }

        public override String Invoke(DownloadProgressChangedEventArgs progArgs)
        {
            var percentage = progArgs.ProgressPercentage;

            object boxedPercentage = percentage;

            if (boxedPercentage != null)
            {
                if (boxedPercentage is IFormattable formattable)
                {
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                }
                else
                {
                    return boxedPercentage.ToString();
                }
            }
            else
            {
                return "";
            }
        }
    }

    /// <summary>
    /// Attach half of the progress event used for telemetry sampling. CreateEvent in
    /// ProxyConfigContinuation calls it when that observable is subscribed, adding the delegate to
    /// DownloadProgressChanged.
    /// </summary>
    [Serializable]
    internal sealed class AddProgressChangedHandler : FSharpFunc<DownloadProgressChangedEventHandler, Unit>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public WebClient webClient;

        [DebuggerNonUserCode]
        internal AddProgressChangedHandler(WebClient webClient)
        {
            this.webClient = webClient;
        }

        public override Unit Invoke(DownloadProgressChangedEventHandler eventDelegate)
        {
            this.webClient.DownloadProgressChanged += eventDelegate;

            return null;
        }
    }

    /// <summary>
    /// Detach half of the same event. It runs when the telemetry subscription is disposed at the
    /// end of its Using, so the WebClient stops calling into the telemetry pipeline.
    /// </summary>
    [Serializable]
    internal sealed class RemoveProgressChangedHandler : FSharpFunc<DownloadProgressChangedEventHandler, Unit>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public WebClient webClient;

        [DebuggerNonUserCode]
        internal RemoveProgressChangedHandler(WebClient webClient)
        {
            this.webClient = webClient;
        }

        public override Unit Invoke(DownloadProgressChangedEventHandler eventDelegate)
        {
            this.webClient.DownloadProgressChanged -= eventDelegate;

            return null;
        }
    }

    /// <summary>
    /// Adapts a curried F# callback, taking the sender and then the args, to the two-argument .NET
    /// event delegate. InvokeFast applies both arguments in one call instead of building an
    /// intermediate closure.
    /// </summary>
    [Serializable]
    internal sealed class ProgressChangedForwarder
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<object, FSharpFunc<DownloadProgressChangedEventArgs, Unit>> callback;

        public ProgressChangedForwarder(FSharpFunc<object, FSharpFunc<DownloadProgressChangedEventArgs, Unit>> callback)
        {
            this.callback = callback;
        }

        internal void Invoke(object sender, DownloadProgressChangedEventArgs args)
        {
            FSharpFunc<object, DownloadProgressChangedEventArgs>.InvokeFast<Unit>(
                this.callback,
                sender,
                args);
        }
    }

    /// <summary>
    /// Factory handed to CreateEvent. Each subscription gets one ProgressChangedForwarder delegate,
    /// and that same delegate instance is given to both the add and the remove handler, so
    /// unsubscribing detaches exactly what was attached.
    /// </summary>
    [Serializable]
    internal sealed class ProgressChangedForwarderFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<DownloadProgressChangedEventArgs, Unit>>, DownloadProgressChangedEventHandler>
    {
        [DebuggerNonUserCode]
        internal ProgressChangedForwarderFactory()
        {
        }

        public override DownloadProgressChangedEventHandler Invoke(
            FSharpFunc<object, FSharpFunc<DownloadProgressChangedEventArgs, Unit>> callback)
        {
            return new DownloadProgressChangedEventHandler(new DownloadAdapter.ProgressChangedForwarder(callback).Invoke);
        }
    }

    /// <summary>
    /// Attach half of a second, independent progress event built in SplitProgressContinuation. That
    /// event feeds the caller's own progressUpdateHandler rather than telemetry.
    /// </summary>
    [Serializable]
    internal sealed class SubscribeProgressChanged : FSharpFunc<DownloadProgressChangedEventHandler, Unit>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public WebClient webClient;

        [DebuggerNonUserCode]
        internal SubscribeProgressChanged(WebClient webClient)
        {
            this.webClient = webClient;
        }

        public override Unit Invoke(DownloadProgressChangedEventHandler eventDelegate)
        {
            this.webClient.DownloadProgressChanged += eventDelegate;

            return null;
        }
    }

    /// <summary>
    /// Detach half of that second event, run as each of its subscriptions is disposed.
    /// </summary>
    [Serializable]
    internal sealed class UnsubscribeProgressChanged : FSharpFunc<DownloadProgressChangedEventHandler, Unit>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public WebClient webClient;

        [DebuggerNonUserCode]
        internal UnsubscribeProgressChanged(WebClient webClient)
        {
            this.webClient = webClient;
        }

        public override Unit Invoke(DownloadProgressChangedEventHandler eventDelegate)
        {
            this.webClient.DownloadProgressChanged -= eventDelegate;

            return null;
        }
    }

    /// <summary>
    /// Same adapter role as ProgressChangedForwarder, used for the handler-facing progress event.
    /// It turns the curried callback into the delegate WebClient expects.
    /// </summary>
    [Serializable]
    internal sealed class ProgressChangedRelay
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<object, FSharpFunc<DownloadProgressChangedEventArgs, Unit>> callback;

        public ProgressChangedRelay(FSharpFunc<object, FSharpFunc<DownloadProgressChangedEventArgs, Unit>> callback)
        {
            this.callback = callback;
        }

        internal void Invoke(object sender, DownloadProgressChangedEventArgs args)
        {
            FSharpFunc<object, DownloadProgressChangedEventArgs>.InvokeFast<Unit>(
                this.callback,
                sender,
                args);
        }
    }

    /// <summary>
    /// Factory for the handler-facing event. It wraps each callback in a ProgressChangedRelay so
    /// the add and remove handlers receive the same delegate.
    /// </summary>
    [Serializable]
    internal sealed class ProgressChangedRelayFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<DownloadProgressChangedEventArgs, Unit>>, DownloadProgressChangedEventHandler>
    {
        [DebuggerNonUserCode]
        internal ProgressChangedRelayFactory()
        {
        }

        public override DownloadProgressChangedEventHandler Invoke(
            FSharpFunc<object, FSharpFunc<DownloadProgressChangedEventArgs, Unit>> callback)
        {
            return new DownloadProgressChangedEventHandler(new DownloadAdapter.ProgressChangedRelay(callback).Invoke);
        }
    }

    /// <summary>
    /// Routes progress events for Observable.Split. An event at 100 percent or more becomes
    /// Choice1Of2 and goes to the first output; anything lower becomes Choice2Of2 and goes to the
    /// second. For example, 99 goes to the sampled stream and 100 goes straight to the handler.
    /// </summary>
    [Serializable]
    internal sealed class ProgressCompletionSplitter : FSharpFunc<DownloadProgressChangedEventArgs, FSharpChoice<DownloadProgressChangedEventArgs, DownloadProgressChangedEventArgs>>
    {
        [DebuggerNonUserCode]
        internal ProgressCompletionSplitter()
        {
        }

        public override FSharpChoice<DownloadProgressChangedEventArgs, DownloadProgressChangedEventArgs> Invoke(
            DownloadProgressChangedEventArgs x)
        {
            var percentage = x.ProgressPercentage;

            if (percentage >= 100)
            {
                return FSharpChoice<DownloadProgressChangedEventArgs, DownloadProgressChangedEventArgs>.NewChoice1Of2(
                    x);
            }
            else
            {
                return FSharpChoice<DownloadProgressChangedEventArgs, DownloadProgressChangedEventArgs>.NewChoice2Of2(
                    x);
            }
        }
    }

    /// <summary>
    /// Attach half of the DownloadFileCompleted event. SubscribeCompletionContinuation subscribes
    /// through it before the download is started.
    /// </summary>
    [Serializable]
    internal sealed class SubscribeFileCompleted : FSharpFunc<AsyncCompletedEventHandler, Unit>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public WebClient webClient;

        [DebuggerNonUserCode]
        internal SubscribeFileCompleted(WebClient webClient)
        {
            this.webClient = webClient;
        }

        public override Unit Invoke(AsyncCompletedEventHandler eventDelegate)
        {
            this.webClient.DownloadFileCompleted += eventDelegate;

            return null;
        }
    }

    /// <summary>
    /// Detach half of DownloadFileCompleted, run when StartDownloadFileContinuation's enclosing
    /// Using ends.
    /// </summary>
    [Serializable]
    internal sealed class UnsubscribeFileCompleted : FSharpFunc<AsyncCompletedEventHandler, Unit>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public WebClient webClient;

        [DebuggerNonUserCode]
        internal UnsubscribeFileCompleted(WebClient webClient)
        {
            this.webClient = webClient;
        }

        public override Unit Invoke(AsyncCompletedEventHandler eventDelegate)
        {
            this.webClient.DownloadFileCompleted -= eventDelegate;

            return null;
        }
    }

    /// <summary>
    /// Adapts the curried F# completion callback to AsyncCompletedEventHandler. InvokeFast applies
    /// the sender and args together.
    /// </summary>
    [Serializable]
    internal sealed class AsyncCompletedForwarder
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<object, FSharpFunc<AsyncCompletedEventArgs, Unit>> callback;

        public AsyncCompletedForwarder(FSharpFunc<object, FSharpFunc<AsyncCompletedEventArgs, Unit>> callback)
        {
            this.callback = callback;
        }

        internal void Invoke(object sender, AsyncCompletedEventArgs args)
        {
            FSharpFunc<object, AsyncCompletedEventArgs>.InvokeFast<Unit>(
                this.callback,
                sender,
                args);
        }
    }

    /// <summary>
    /// Factory that lets CreateEvent build the completion event. Each subscription's delegate wraps
    /// the callback in an AsyncCompletedForwarder.
    /// </summary>
    [Serializable]
    internal sealed class AsyncCompletedForwarderFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<AsyncCompletedEventArgs, Unit>>, AsyncCompletedEventHandler>
    {
        [DebuggerNonUserCode]
        internal AsyncCompletedForwarderFactory()
        {
        }

        public override AsyncCompletedEventHandler Invoke(FSharpFunc<object, FSharpFunc<AsyncCompletedEventArgs, Unit>> callback)
        {
            return new AsyncCompletedEventHandler(new DownloadAdapter.AsyncCompletedForwarder(callback).Invoke);
        }
    }

    /// <summary>
    /// Writes the DownloadFileCompleted arguments into the shared ref as Some((Cancelled, Error)).
    /// ReportCompletionBinder reads the same ref later. The subscription must therefore be live
    /// before the download starts, which the nesting in SubscribeCompletionContinuation provides.
    /// </summary>
    [Serializable]
    internal sealed class CaptureCompletionArgs : FSharpFunc<AsyncCompletedEventArgs, Unit>
    {
        /// <summary>
        /// The ref shared with ReportCompletionBinder. This class is its only writer in the chain.
        /// </summary>
        public FSharpRef<FSharpOption<Tuple<bool, Exception>>> completedArgs;

        [DebuggerNonUserCode]
        internal CaptureCompletionArgs(FSharpRef<FSharpOption<Tuple<Boolean, Exception>>> completedArgs)
        {
            this.completedArgs = completedArgs;
        }

        public override Unit Invoke(AsyncCompletedEventArgs args)
        {
            // Each event overwrites the ref, so the last completion raised before the read is the
            // one reported and returned.
            this.completedArgs.contents = FSharpOption<Tuple<Boolean, Exception>>.Some(
                new Tuple<Boolean, Exception>(args.Cancelled, args.Error));

            return null;
        }
    }

    /// <summary>
    /// An async that completes immediately with its stored value. It hands the captured completion
    /// args back as the download's result.
    /// </summary>
    [Serializable]
    internal sealed class CompletedResultReturn : FSharpFunc<AsyncActivation<FSharpOption<Tuple<bool, Exception>>>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpOption<Tuple<bool, Exception>> value;

        [DebuggerNonUserCode]
        internal CompletedResultReturn(FSharpOption<Tuple<Boolean, Exception>> value)
        {
            this.value = value;
        }

        public override AsyncReturn Invoke(AsyncActivation<FSharpOption<Tuple<bool, Exception>>> ctxt)
        {
            return ctxt.OnSuccess(this.value);
        }
    }

    /// <summary>
    /// Runs after the awaited download task has finished without throwing. It turns the captured
    /// args into a status: no args gives "failed", Cancelled true gives "canceled", a non-null
    /// Error gives "error", and otherwise "success". For example, Some((false, null)) gives
    /// "success". The status is reported as download_complete, and the captured args are returned
    /// unchanged.
    /// </summary>
    [Serializable]
    internal sealed class ReportCompletionBinder : FSharpFunc<Unit, FSharpAsync<FSharpOption<Tuple<bool, Exception>>>>
    {
        public DownloadAdapter.AddOnDownloader Downloader;

        public string trackingId;

        public ulong trackingVersion;

        /// <summary>
        /// Same ref instance that CaptureCompletionArgs fills; it is read only after the download
        /// task completes.
        /// </summary>
        public FSharpRef<FSharpOption<Tuple<bool, Exception>>> completedArgs;

        [DebuggerNonUserCode]
        internal ReportCompletionBinder(
            AddOnDownloader downloader,
            string trackingId,
            ulong trackingVersion,
            FSharpRef<FSharpOption<Tuple<Boolean, Exception>>> completedArgs)
        {
            this.Downloader = downloader;
            this.trackingId = trackingId;
            this.trackingVersion = trackingVersion;
            this.completedArgs = completedArgs;
        }

        public override FSharpAsync<FSharpOption<Tuple<bool, Exception>>> Invoke(Unit unit)
        {
            // Cancelled is tested before Error, so a cancelled download that also carries an error
            // reports "canceled".
            var status = ((!(this.completedArgs.contents is FSharpOption<Tuple<bool, Exception>> someArg))
                ? "failed"
                : (!someArg.Value.Item1
                    ? (!(someArg.Value.Item2 is Exception)
                        ? "success"
                        : "error")
                    : "canceled"));

            DownloadAdapter.ReportDownloadEvent(Downloader, trackingId, trackingVersion, "download_complete", FSharpOption<String>.Some(status));

            // The result is exactly what the event handler stored, including None when no
            // completion event was captured.
            var result = this.completedArgs.contents;

            return AsyncPrimitives.MakeAsync(new CompletedResultReturn(
                result));
        }
    }

    /// <summary>
    /// Runs the download computation and continues with the binder only if it succeeds. An
    /// exception from the computation skips the binder and flows outward to the TryWith in
    /// TryWithDownloadAsync.
    /// </summary>
    [Serializable]
    internal sealed class BindCompletionAsync : FSharpFunc<AsyncActivation<FSharpOption<Tuple<bool, Exception>>>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<Unit, FSharpAsync<FSharpOption<Tuple<bool, Exception>>>> binder;

        [DebuggerNonUserCode]
        internal BindCompletionAsync(
            FSharpAsync<Unit> computation,
            FSharpFunc<Unit, FSharpAsync<FSharpOption<Tuple<bool, Exception>>>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<FSharpOption<Tuple<bool, Exception>>> ctxt)
        {
            return AsyncPrimitives.Bind(
                ctxt,
                this.computation,
                this.binder);
        }
    }

    /// <summary>
    /// Innermost step, entered once the completion-event subscription is active; that subscription
    /// is its IDisposable argument, owned by the enclosing Using. It reports download_start with
    /// the URL, awaits DownloadFileTaskAsync into filePath, and then binds ReportCompletionBinder.
    /// </summary>
    [Serializable]
    internal sealed class StartDownloadFileContinuation : FSharpFunc<IDisposable, FSharpAsync<FSharpOption<Tuple<bool, Exception>>>>
    {
        public DownloadAdapter.AddOnDownloader Downloader;

        public string address;

        public string filePath;

        public string trackingId;

        public ulong trackingVersion;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public WebClient webClient;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpRef<Uri> uriRef;

        /// <summary>
        /// Ref filled by CaptureCompletionArgs and read by ReportCompletionBinder. It is passed
        /// through so both act on the same instance.
        /// </summary>
        public FSharpRef<FSharpOption<Tuple<bool, Exception>>> completedArgs;

        [DebuggerNonUserCode]
        internal StartDownloadFileContinuation(DownloadAdapter.AddOnDownloader downloader, string address, string filePath, string trackingId, ulong trackingVersion, WebClient webClient, FSharpRef<Uri> uriRef, FSharpRef<FSharpOption<Tuple<bool, Exception>>> completedArgs)
        {
            this.Downloader = downloader;
            this.address = address;
            this.filePath = filePath;
            this.trackingId = trackingId;
            this.trackingVersion = trackingVersion;
            this.webClient = webClient;
            this.uriRef = uriRef;
            this.completedArgs = completedArgs;
        }

        public override FSharpAsync<FSharpOption<Tuple<bool, Exception>>> Invoke(IDisposable completedSubscription)
        {
            // Start is reported before the transfer begins. A failure to start still leaves a
            // download_start event, followed by the error telemetry from HandleDownloadError.
            DownloadAdapter.ReportDownloadEvent(Downloader, trackingId, trackingVersion, "download_start", FSharpOption<String>.Some(this.address));

            // Uses the Uri parsed in ProxyConfigContinuation, which is non-null on this path. If
            // the task fails, the exception leaves the bind below before the binder runs.
            var downloadAsync = FSharpAsync.Ignore(
                FSharpAsync.AwaitTask(
                    this.webClient.DownloadFileTaskAsync(
                        this.uriRef.contents,
                        this.filePath)));

            FSharpFunc<Unit, FSharpAsync<FSharpOption<Tuple<bool, Exception>>>> binder = new DownloadAdapter.ReportCompletionBinder(Downloader, trackingId, trackingVersion, this.completedArgs);

            return AsyncPrimitives.MakeAsync(
                new BindCompletionAsync(
                    downloadAsync,
                    binder));
        }
    }

    /// <summary>
    /// Entered with the sampled-progress subscription active. It builds an observable over
    /// DownloadFileCompleted and subscribes CaptureCompletionArgs to it under Using. Only after
    /// that does it continue to StartDownloadFileContinuation, so the completion event is already
    /// being listened to when the transfer starts.
    /// </summary>
    [Serializable]
    internal sealed class SubscribeCompletionContinuation : FSharpFunc<IDisposable, FSharpAsync<FSharpOption<Tuple<bool, Exception>>>>
    {
        public DownloadAdapter.AddOnDownloader Downloader;

        public string address;

        public string filePath;

        public string trackingId;

        public ulong trackingVersion;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public WebClient webClient;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpRef<Uri> uriRef;

        public FSharpRef<FSharpOption<Tuple<bool, Exception>>> completedArgs;

        [DebuggerNonUserCode]
        internal SubscribeCompletionContinuation(DownloadAdapter.AddOnDownloader downloader, string address, string filePath, string trackingId, ulong trackingVersion, WebClient webClient, FSharpRef<Uri> uriRef, FSharpRef<FSharpOption<Tuple<bool, Exception>>> completedArgs)
        {
            this.Downloader = downloader;
            this.address = address;
            this.filePath = filePath;
            this.trackingId = trackingId;
            this.trackingVersion = trackingVersion;
            this.webClient = webClient;
            this.uriRef = uriRef;
            this.completedArgs = completedArgs;
        }

        public override FSharpAsync<FSharpOption<Tuple<bool, Exception>>> Invoke(IDisposable sampledProgressSubscription)
        {
            var asyncBuilder = ExtraTopLevelOperators.DefaultAsyncBuilder;

            // CreateEvent pairs the attach, detach and delegate factory into one event that the
            // Reactive subscribe below can observe.
            var fileCompleted = Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<AsyncCompletedEventHandler, AsyncCompletedEventArgs>(
                new SubscribeFileCompleted(this.webClient),
                new UnsubscribeFileCompleted(this.webClient),
                new AsyncCompletedForwarderFactory());

            return asyncBuilder.Using(
                FSharp.Control.Reactive.ObservableModule.subscribe<AsyncCompletedEventArgs>(
                    new CaptureCompletionArgs(this.completedArgs),
                    fileCompleted),
                new StartDownloadFileContinuation(
                    this.Downloader,
                    this.address,
                    this.filePath,
                    this.trackingId,
                    this.trackingVersion,
                    this.webClient,
                    this.uriRef,
                    this.completedArgs));
        }
    }

    /// <summary>
    /// Entered with the 100-percent subscription active. It subscribes the caller's
    /// progressUpdateHandler to the below-100 events, sampled every sampleRateMs, then continues to
    /// the completion subscription.
    /// </summary>
    [Serializable]
    internal sealed class SampledProgressContinuation : FSharpFunc<IDisposable, FSharpAsync<FSharpOption<Tuple<bool, Exception>>>>
    {
        public DownloadAdapter.AddOnDownloader Downloader;

        public string address;

        public string filePath;

        public FSharpFunc<DownloadProgressChangedEventArgs, Unit> progressUpdateHandler;

        public string trackingId;

        public ulong trackingVersion;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public WebClient webClient;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpRef<Uri> uriRef;

        public FSharpRef<FSharpOption<Tuple<bool, Exception>>> completedArgs;

        /// <summary>
        /// Already clamped by SplitProgressContinuation to at least 100 ms.
        /// </summary>
        public double sampleRateMs;

        /// <summary>
        /// The below-100-percent half of the split progress event; the name is used as it stands.
        /// </summary>
        public IObservable<DownloadProgressChangedEventArgs> AllOtherObs;

        [DebuggerNonUserCode]
        internal SampledProgressContinuation(
            DownloadAdapter.AddOnDownloader downloader,
            string address,
            string filePath,
            FSharpFunc<DownloadProgressChangedEventArgs, Unit> progressUpdateHandler,
            string trackingId,
            ulong trackingVersion,
            WebClient webClient,
            FSharpRef<Uri> uriRef,
            FSharpRef<FSharpOption<Tuple<bool, Exception>>> completedArgs,
            double sampleRateMs,
            IObservable<DownloadProgressChangedEventArgs> AllOtherObs)
        {
            this.Downloader = downloader;
            this.address = address;
            this.filePath = filePath;
            this.progressUpdateHandler = progressUpdateHandler;
            this.trackingId = trackingId;
            this.trackingVersion = trackingVersion;
            this.webClient = webClient;
            this.uriRef = uriRef;
            this.completedArgs = completedArgs;
            this.sampleRateMs = sampleRateMs;
            this.AllOtherObs = AllOtherObs;
        }

        public override FSharpAsync<FSharpOption<Tuple<bool, Exception>>> Invoke(IDisposable completedChunkSubscription)
        {
            // Observable.Sample emits only the latest event in each interval and nothing for
            // intervals without new events. For example, at 500 ms, events of 10%, 12% and 15%
            // within one interval deliver only 15% to the handler.
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Using(
                FSharp.Control.Reactive.ObservableModule.subscribe(
                    this.progressUpdateHandler,
                    Observable.Sample(
                        this.AllOtherObs,
                        TimeSpan.FromMilliseconds(this.sampleRateMs))),
                new SubscribeCompletionContinuation(
                    this.Downloader,
                    this.address,
                    this.filePath,
                    this.trackingId,
                    this.trackingVersion,
                    this.webClient,
                    this.uriRef,
                    this.completedArgs));
        }
    }

    /// <summary>
    /// Entered with the minute-sampled telemetry subscription active. It clamps the sample time and
    /// splits a fresh progress event into 100-percent-or-more events and the rest. The handler gets
    /// the first stream directly, so completion percentages do not wait for a sample tick that may
    /// never come before disposal. The second stream goes on to SampledProgressContinuation.
    /// </summary>
    [Serializable]
    internal sealed class SplitProgressContinuation : FSharpFunc<IDisposable, FSharpAsync<FSharpOption<Tuple<bool, Exception>>>>
    {
        public DownloadAdapter.AddOnDownloader Downloader;

        public string address;

        public string filePath;

        public FSharpFunc<DownloadProgressChangedEventArgs, Unit> progressUpdateHandler;

        public int progressUpdateSampleTimeMs;

        public string trackingId;

        public ulong trackingVersion;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public WebClient webClient;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpRef<Uri> uriRef;

        public FSharpRef<FSharpOption<Tuple<bool, Exception>>> completedArgs;

        [DebuggerNonUserCode]
        internal SplitProgressContinuation(
            DownloadAdapter.AddOnDownloader downloader,
            string address,
            string filePath,
            FSharpFunc<DownloadProgressChangedEventArgs, Unit> progressUpdateHandler,
            int progressUpdateSampleTimeMs,
            string trackingId,
            ulong trackingVersion,
            WebClient webClient,
            FSharpRef<Uri> uriRef,
            FSharpRef<FSharpOption<Tuple<bool, Exception>>> completedArgs)
        {
            this.Downloader = downloader;
            this.address = address;
            this.filePath = filePath;
            this.progressUpdateHandler = progressUpdateHandler;
            this.progressUpdateSampleTimeMs = progressUpdateSampleTimeMs;
            this.trackingId = trackingId;
            this.trackingVersion = trackingVersion;
            this.webClient = webClient;
            this.uriRef = uriRef;
            this.completedArgs = completedArgs;
        }

        public override FSharpAsync<FSharpOption<Tuple<bool, Exception>>> Invoke(IDisposable telemetryProgressSubscription)
        {
            // Lower bound of 100 ms. For example, 0, 50 or a negative value becomes 100, while 250
            // stays 250.
            double sampleRateMs = Math.Max(
                this.progressUpdateSampleTimeMs,
                100);

            var progressChanged = Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<DownloadProgressChangedEventHandler, DownloadProgressChangedEventArgs>(
                new SubscribeProgressChanged(this.webClient),
                new UnsubscribeProgressChanged(this.webClient),
                new ProgressChangedRelayFactory());

            // Observable.Split applies the splitter to each event, sends Choice1Of2 results to
            // Item1 and Choice2Of2 results to Item2.
            var splitEvents = ObservableModule.Split<DownloadProgressChangedEventArgs, DownloadProgressChangedEventArgs, DownloadProgressChangedEventArgs>(
                new ProgressCompletionSplitter(),
                progressChanged);

            var percentCompleteChunks = splitEvents.Item1;

            var allOtherEvents = splitEvents.Item2;

            return ExtraTopLevelOperators.DefaultAsyncBuilder.Using(
                FSharp.Control.Reactive.ObservableModule.subscribe(
                    this.progressUpdateHandler,
                    percentCompleteChunks),
                new SampledProgressContinuation(
                    this.Downloader,
                    this.address,
                    this.filePath,
                    this.progressUpdateHandler,
                    this.trackingId,
                    this.trackingVersion,
                    this.webClient,
                    this.uriRef,
                    this.completedArgs,
                    sampleRateMs,
                    allOtherEvents));
        }
    }

    /// <summary>
    /// An async that completes immediately with its value. It is used for the invalid-URI branch of
    /// ProxyConfigContinuation.
    /// </summary>
    [Serializable]
    internal sealed class ResultReturn : FSharpFunc<AsyncActivation<FSharpOption<Tuple<bool, Exception>>>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpOption<Tuple<bool, Exception>> value;

        [DebuggerNonUserCode]
        internal ResultReturn(FSharpOption<Tuple<Boolean, Exception>> value)
        {
            this.value = value;
        }

        public override AsyncReturn Invoke(AsyncActivation<FSharpOption<Tuple<bool, Exception>>> ctxt)
        {
            return ctxt.OnSuccess(this.value);
        }
    }

    /// <summary>
    /// Entered with the cancel registration held by Using. It configures the proxy and checks the
    /// address. On success it opens the subscription chain; on failure it logs and returns None
    /// without touching the network.
    /// </summary>
    [Serializable]
    internal sealed class ProxyConfigContinuation : FSharpFunc<IDisposable, FSharpAsync<FSharpOption<Tuple<bool, Exception>>>>
    {
        public DownloadAdapter.AddOnDownloader Downloader;

        public string address;

        public string filePath;

        public FSharpFunc<DownloadProgressChangedEventArgs, Unit> progressUpdateHandler;

        public int progressUpdateSampleTimeMs;

        public string trackingId;

        public ulong trackingVersion;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public WebClient webClient;

        [DebuggerNonUserCode]
        internal ProxyConfigContinuation(
            DownloadAdapter.AddOnDownloader downloader,
            string address,
            string filePath,
            FSharpFunc<DownloadProgressChangedEventArgs, Unit> progressUpdateHandler,
            int progressUpdateSampleTimeMs,
            string trackingId,
            ulong trackingVersion,
            WebClient webClient)
        {
            this.Downloader = downloader;
            this.address = address;
            this.filePath = filePath;
            this.progressUpdateHandler = progressUpdateHandler;
            this.progressUpdateSampleTimeMs = progressUpdateSampleTimeMs;
            this.trackingId = trackingId;
            this.trackingVersion = trackingVersion;
            this.webClient = webClient;
        }

        public override FSharpAsync<FSharpOption<Tuple<bool, Exception>>> Invoke(IDisposable cancellationRegistration)
        {
            // Proxy settings come from the app state. createWebProxy may return None, and
            // OptionModule.Iterate calls SetProxyHandler only for Some, leaving the WebClient's
            // default proxy otherwise.
            OptionModule.Iterate(
                new DownloadAdapter.SetProxyHandler(
                    this.webClient),
                NetworkProxy.createWebProxy(
                    Logger.Log,
                    NetworkProxyHelper.getProxySettings(
                        this.Downloader.appState)));

            // Ref passed down the chain. It is filled even when parsing fails, with null, but it
            // is only read on the valid branch.
            var uriRef = new FSharpRef<Uri>(null);
            Uri parsedUri;
            var isValidUri = Uri.TryCreate(this.address, UriKind.Absolute, out parsedUri);
            uriRef.contents = parsedUri;

            if (isValidUri)
            {
                // Starts as None, which is null, and is set only by CaptureCompletionArgs. It
                // stays None if no completion event fires, which ReportCompletionBinder reports as
                // "failed".
                FSharpRef<FSharpOption<Tuple<bool, Exception>>> completedArgs = new FSharpRef<FSharpOption<Tuple<Boolean, Exception>>>(
                    null);

                var asyncBuilder = ExtraTopLevelOperators.DefaultAsyncBuilder;

                var progressReporter = new DownloadAdapter.ProgressReporter(
                    this.Downloader,
                    this.trackingId,
                    this.trackingVersion);

                var percentToString = new DownloadAdapter.PercentToStringConverter();

                var progressChanged = Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<DownloadProgressChangedEventHandler, DownloadProgressChangedEventArgs>(
                    new AddProgressChangedHandler(
                        this.webClient),
                    new RemoveProgressChangedHandler(
                        this.webClient),
                    new ProgressChangedForwarderFactory());

                // Telemetry progress is sampled once a minute. A long download sends at most one
                // download_progress event per minute, and one ending within its first minute sends
                // none.
                var sampleInterval = TimeSpan.FromMinutes(1d);

                // Outermost of the subscription Usings. Its telemetry subscription is disposed
                // last among them, after the nested progress and completion subscriptions.
                return asyncBuilder.Using(
                    FSharp.Control.Reactive.ObservableModule.subscribe<String>(
                        progressReporter,
                        FSharp.Control.Reactive.ObservableModule.map<DownloadProgressChangedEventArgs, String>(
                            percentToString,
                            Observable.Sample<DownloadProgressChangedEventArgs>(
                                progressChanged,
                                sampleInterval))),
                    new SplitProgressContinuation(
                        this.Downloader,
                        this.address,
                        this.filePath,
                        this.progressUpdateHandler,
                        this.progressUpdateSampleTimeMs,
                        this.trackingId,
                        this.trackingVersion,
                        this.webClient,
                        uriRef,
                        completedArgs));

            }
            else
            {
                // Logged at Info rather than sent as telemetry; the caller only sees the None
                // result.
                Logger.Log.Info(
                    "Could not convert address '{0}' into URI.",
                    this.address);

                FSharpOption<Tuple<bool, Exception>> noResult = null;

                return AsyncPrimitives.MakeAsync(
                    new ResultReturn(noResult));
            }
        }
    }

    /// <summary>
    /// Takes the OnCancel registration and puts it under Using, so it is disposed when the rest of
    /// the download completes. After that, cancelling no longer triggers CancelDownloadHandler.
    /// </summary>
    [Serializable]
    internal sealed class UsingContinuation : FSharpFunc<IDisposable, FSharpAsync<FSharpOption<Tuple<bool, Exception>>>>
    {
        public DownloadAdapter.AddOnDownloader Downloader;

        public string address;

        public string filePath;

        public FSharpFunc<DownloadProgressChangedEventArgs, Unit> progressUpdateHandler;

        public int progressUpdateSampleTimeMs;

        public string trackingId;

        public ulong trackingVersion;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public WebClient webClient;

        [DebuggerNonUserCode]
        internal UsingContinuation(
            DownloadAdapter.AddOnDownloader downloader,
            string address,
            string filePath,
            FSharpFunc<DownloadProgressChangedEventArgs, Unit> progressUpdateHandler,
            int progressUpdateSampleTimeMs,
            string trackingId,
            ulong trackingVersion,
            WebClient webClient)
        {
            this.Downloader = downloader;
            this.address = address;
            this.filePath = filePath;
            this.progressUpdateHandler = progressUpdateHandler;
            this.progressUpdateSampleTimeMs = progressUpdateSampleTimeMs;
            this.trackingId = trackingId;
            this.trackingVersion = trackingVersion;
            this.webClient = webClient;
        }

        public override FSharpAsync<FSharpOption<Tuple<bool, Exception>>> Invoke(IDisposable cancellationRegistration)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Using(
                cancellationRegistration,
                new ProxyConfigContinuation(
                    this.Downloader,
                    this.address,
                    this.filePath,
                    this.progressUpdateHandler,
                    this.progressUpdateSampleTimeMs,
                    this.trackingId,
                    this.trackingVersion,
                    this.webClient));
        }
    }

    /// <summary>
    /// Runs the OnCancel async to obtain its registration, then passes that IDisposable to the
    /// binder, UsingContinuation.
    /// </summary>
    [Serializable]
    internal sealed class BindDisposableAsync : FSharpFunc<AsyncActivation<FSharpOption<Tuple<bool, Exception>>>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<IDisposable> computation;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<IDisposable, FSharpAsync<FSharpOption<Tuple<bool, Exception>>>> binder;

        [DebuggerNonUserCode]
        internal BindDisposableAsync(
            FSharpAsync<IDisposable> computation,
            FSharpFunc<IDisposable, FSharpAsync<FSharpOption<Tuple<bool, Exception>>>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<FSharpOption<Tuple<bool, Exception>>> ctxt)
        {
            return AsyncPrimitives.Bind(
                ctxt,
                this.computation,
                this.binder);
        }
    }

    /// <summary>
    /// Receives the WebClient created under Using and registers CancelDownloadHandler against async
    /// cancellation for it. It then binds UsingContinuation so the registration is scoped to the
    /// rest of the download.
    /// </summary>
    [Serializable]
    internal sealed class DownloadWebClientContinuation : FSharpFunc<WebClient, FSharpAsync<FSharpOption<Tuple<bool, Exception>>>>
    {
        public DownloadAdapter.AddOnDownloader Downloader;

        public string address;

        public string filePath;

        public FSharpFunc<DownloadProgressChangedEventArgs, Unit> progressUpdateHandler;

        public int progressUpdateSampleTimeMs;

        public string trackingId;

        public ulong trackingVersion;

        [DebuggerNonUserCode]
        internal DownloadWebClientContinuation(
            DownloadAdapter.AddOnDownloader downloader,
            string address,
            string filePath,
            FSharpFunc<DownloadProgressChangedEventArgs, Unit> progressUpdateHandler,
            int progressUpdateSampleTimeMs,
            string trackingId,
            ulong trackingVersion)
        {
            this.Downloader = downloader;
            this.address = address;
            this.filePath = filePath;
            this.progressUpdateHandler = progressUpdateHandler;
            this.progressUpdateSampleTimeMs = progressUpdateSampleTimeMs;
            this.trackingId = trackingId;
            this.trackingVersion = trackingVersion;
        }

        public override FSharpAsync<FSharpOption<Tuple<bool, Exception>>> Invoke(WebClient webClient)
        {
            var cancelRegistration = FSharpAsync.OnCancel(
                new CancelDownloadHandler(
                    this.Downloader,
                    this.address,
                    this.trackingId,
                    this.trackingVersion,
                    webClient));

            FSharpFunc<IDisposable, FSharpAsync<FSharpOption<Tuple<bool, Exception>>>> binder = new UsingContinuation(
                this.Downloader,
                this.address,
                this.filePath,
                this.progressUpdateHandler,
                this.progressUpdateSampleTimeMs,
                this.trackingId,
                this.trackingVersion,
                webClient);

            return AsyncPrimitives.MakeAsync(
                new BindDisposableAsync(
                    cancelRegistration,
                    binder));
        }
    }

    /// <summary>
    /// An async that completes immediately with its value. It is used when downloads are disabled.
    /// </summary>
    [Serializable]
    internal sealed class ReturnCompletion : FSharpFunc<AsyncActivation<FSharpOption<Tuple<bool, Exception>>>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpOption<Tuple<bool, Exception>> value;

        [DebuggerNonUserCode]
        internal ReturnCompletion(FSharpOption<Tuple<Boolean, Exception>> value)
        {
            this.value = value;
        }

        public override AsyncReturn Invoke(AsyncActivation<FSharpOption<Tuple<bool, Exception>>> ctxt)
        {
            return ctxt.OnSuccess(this.value);
        }
    }

    /// <summary>
    /// Checks GetDownloadAllowed when the async actually runs, not when it was created. If allowed,
    /// it creates a new WebClient for this run, owned by Using and disposed after the whole chain
    /// ends. If not allowed, it logs and returns None.
    /// </summary>
    [Serializable]
    internal sealed class DownloadIfAllowedContinuation : FSharpFunc<Unit, FSharpAsync<FSharpOption<Tuple<bool, Exception>>>>
    {
        public DownloadAdapter.AddOnDownloader Downloader;

        public string address;

        public string filePath;

        public FSharpFunc<DownloadProgressChangedEventArgs, Unit> progressUpdateHandler;

        public int progressUpdateSampleTimeMs;

        public string trackingId;

        public ulong trackingVersion;

        [DebuggerNonUserCode]
        internal DownloadIfAllowedContinuation(
            DownloadAdapter.AddOnDownloader downloader,
            string address,
            string filePath,
            FSharpFunc<DownloadProgressChangedEventArgs, Unit> progressUpdateHandler,
            int progressUpdateSampleTimeMs,
            string trackingId,
            ulong trackingVersion)
        {
            this.Downloader = downloader;
            this.address = address;
            this.filePath = filePath;
            this.progressUpdateHandler = progressUpdateHandler;
            this.progressUpdateSampleTimeMs = progressUpdateSampleTimeMs;
            this.trackingId = trackingId;
            this.trackingVersion = trackingVersion;
        }

        public override FSharpAsync<FSharpOption<Tuple<bool, Exception>>> Invoke(Unit unit)
        {
            // Evaluated on every run, so a changed setting takes effect for the next start of the
            // same async.
            if (this.Downloader.GetDownloadAllowed())
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Using(
                    new WebClient(),
                    new DownloadWebClientContinuation(
                        this.Downloader,
                        this.address,
                        this.filePath,
                        this.progressUpdateHandler,
                        this.progressUpdateSampleTimeMs,
                        this.trackingId,
                        this.trackingVersion));
            }
            else
            {
                Logger.Log.Info(
                    "Downloads are disabled. File from '{0}' will not be downloaded.",
                    this.address);

                FSharpOption<Tuple<bool, Exception>> noResult = null;

                return AsyncPrimitives.MakeAsync(
                    new ReturnCompletion(noResult));
            }
        }
    }

    /// <summary>
    /// Handler for TryWith. Returning Some marks every exception as handled, so none escape the
    /// download async; each becomes HandleDownloadError's None result.
    /// </summary>
    [Serializable]
    internal sealed class ExceptionToOptionHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<FSharpOption<Tuple<bool, Exception>>>>>
    {
        public DownloadAdapter.AddOnDownloader Downloader;

        public string address;

        [DebuggerNonUserCode]
        internal ExceptionToOptionHandler(DownloadAdapter.AddOnDownloader downloader, string address)
        {
            this.Downloader = downloader;
            this.address = address;
        }

        public override FSharpOption<FSharpAsync<FSharpOption<Tuple<bool, Exception>>>> Invoke(Exception exception)
        {
            return FSharpOption<FSharpAsync<FSharpOption<Tuple<bool, Exception>>>>.Some(
                DownloadAdapter.HandleDownloadError(Downloader, this.address, exception));
        }
    }

    /// <summary>
    /// Wraps the permission-gated download in an F# async try/with. Exceptions reach
    /// ExceptionToOptionHandler, while async cancellation follows its own path and is not delivered
    /// to the handler.
    /// </summary>
    [Serializable]
    internal sealed class TryWithDownloadAsync : FSharpFunc<AsyncActivation<FSharpOption<Tuple<bool, Exception>>>, AsyncReturn>
    {
        public DownloadAdapter.AddOnDownloader Downloader;

        public string address;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpAsync<FSharpOption<Tuple<bool, Exception>>> computation;

        [DebuggerNonUserCode]
        internal TryWithDownloadAsync(DownloadAdapter.AddOnDownloader downloader, string address, FSharpAsync<FSharpOption<Tuple<bool, Exception>>> computation)
        {
            this.Downloader = downloader;
            this.address = address;
            this.computation = computation;
        }

        public override AsyncReturn Invoke(AsyncActivation<FSharpOption<Tuple<bool, Exception>>> ctxt)
        {
            return AsyncPrimitives.TryWith(
                ctxt,
                this.computation,
                new DownloadAdapter.ExceptionToOptionHandler(this.Downloader, this.address));
        }
    }

    /// <summary>
    /// Body of the outer Delay. On each start it builds the permission-gated download as a delayed
    /// async and wraps it in TryWith. Failures in WebClient setup, proxy creation, URI handling,
    /// subscriptions or the transfer therefore all reach HandleDownloadError.
    /// </summary>
    [Serializable]
    internal sealed class DelayedDownloadAsync : FSharpFunc<Unit, FSharpAsync<FSharpOption<Tuple<bool, Exception>>>>
    {
        public DownloadAdapter.AddOnDownloader Downloader;

        public string address;

        public string filePath;

        public FSharpFunc<DownloadProgressChangedEventArgs, Unit> progressUpdateHandler;

        public int progressUpdateSampleTimeMs;

        public string trackingId;

        public ulong trackingVersion;

        [DebuggerNonUserCode]
        internal DelayedDownloadAsync(
            DownloadAdapter.AddOnDownloader downloader,
            string address,
            string filePath,
            FSharpFunc<DownloadProgressChangedEventArgs, Unit> progressUpdateHandler,
            int progressUpdateSampleTimeMs,
            string trackingId,
            ulong trackingVersion)
        {
            this.Downloader = downloader;
            this.address = address;
            this.filePath = filePath;
            this.progressUpdateHandler = progressUpdateHandler;
            this.progressUpdateSampleTimeMs = progressUpdateSampleTimeMs;
            this.trackingId = trackingId;
            this.trackingVersion = trackingVersion;
        }

        public override FSharpAsync<FSharpOption<Tuple<bool, Exception>>> Invoke(Unit unit)
        {
            // The inner Delay puts the permission check and WebClient creation inside the try, so
            // errors there are handled like transfer errors.
            var downloadAsync = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                new DownloadIfAllowedContinuation(
                    this.Downloader,
                    this.address,
                    this.filePath,
                    this.progressUpdateHandler,
                    this.progressUpdateSampleTimeMs,
                    this.trackingId,
                    this.trackingVersion));

            return AsyncPrimitives.MakeAsync(
                new TryWithDownloadAsync(
                    this.Downloader,
                    this.address,
                    downloadAsync));
        }
    }

    /// <summary>
    /// An async that completes immediately with its value. HandleDownloadError uses it to return
    /// None after logging.
    /// </summary>
    [Serializable]
    internal sealed class ReturnDownloadResult : FSharpFunc<AsyncActivation<FSharpOption<Tuple<bool, Exception>>>, AsyncReturn>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpOption<Tuple<bool, Exception>> value;

        [DebuggerNonUserCode]
        internal ReturnDownloadResult(FSharpOption<Tuple<Boolean, Exception>> value)
        {
            this.value = value;
        }

        public override AsyncReturn Invoke(AsyncActivation<FSharpOption<Tuple<bool, Exception>>> ctxt)
        {
            return ctxt.OnSuccess(this.value);
        }
    }
}
