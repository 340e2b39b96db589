/*
 * Runs one download on a worker thread and stops quietly once the same downloader is restarted.
 * Each new engine registers itself in a weak table keyed by the Downloader, and Replaced compares
 * that entry with this instance, so an older engine stops reading, raises no error and leaves the
 * file in place. ThreadPoolCallback streams the response into the file in 64 KiB blocks, reports
 * progress at most every 100 ms plus the final block, and counts the reports in flight so it can
 * wait for them before it returns. ToErrorArgs turns a failure into an ErrorCode before OnError is
 * raised.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using eSupport.Common.Client.Core;

namespace eSupport.Common.Client.DownloadManager
{
    /// <summary>
    /// The HTTP engine under one Downloader, run on its worker thread: fetches the file's Location
    /// into the downloader's FilePath, reports progress (percent, and a ProgressSize with the speed
    /// in KiB/s) while the downloader is not paused, waits while it is paused, stops on cancel, and
    /// hands the finished file to OnFileValidation. A failure is raised through OnError with its
    /// ErrorCode, and the partial file is removed.
    /// </summary>
    internal class DownloaderInternal
    {
        private const int BufferSize = 64 * 1024;
        private const int PauseWaitMilliseconds = 100;
        private const int ReportIntervalMilliseconds = 100;
        private const int ReportDrainMilliseconds = 5000;

        /// <summary>
        /// The engine working for each downloader: a restart starts a new engine, and the engine it
        /// replaces stops.
        /// </summary>
        private static readonly ConditionalWeakTable<Downloader, DownloaderInternal> Engines = new ConditionalWeakTable<Downloader, DownloaderInternal>();

        private readonly Downloader _downloader;
        /// <summary>
        /// Reports passed to ReportProgress and not yet counted down by the handled handler; the
        /// end of ThreadPoolCallback waits for it to reach 0.
        /// </summary>
        private int _pendingReports;

        public event EventHandler<FileSizeEventArgs> OnInit;
        public event EventHandler<ExceptionEventArgs> OnError;
        public event EventHandler<string> OnFileValidation;

        public DownloaderInternal(Downloader downloader)
        {
            _downloader = downloader;
            // Remove comes before Add because ConditionalWeakTable.Add throws when the key is
            // present; the lock makes the swap atomic against Replaced.
            lock (Engines)
            {
                Engines.Remove(downloader);
                Engines.Add(downloader, this);
            }
        }

        private bool Replaced
        {
            get
            {
                DownloaderInternal engine;
                // True when the table holds no entry for the downloader or holds another engine.
                lock (Engines)
                    return !Engines.TryGetValue(_downloader, out engine) || engine != this;
            }
        }

        public void ThreadPoolCallback(AbortableBackgroundWorker worker)
        {
            // Read once, so writing and deleting use the same path even if FilePath changes during
            // the run.
            string filePath = _downloader.FilePath;
            bool finished = false;
            _downloader.DownloadError = false;
            // Subscribed after the downloader's own handler, so a report counts as handled once the
            // downloader has seen it.
            ProgressChangedEventHandler handled = (sender, e) => Interlocked.Decrement(ref _pendingReports);
            worker.ProgressChanged += handled;
            try
            {
                // The request uses the proxy kind Utility last set, the system proxy before any is
                // set.
                HttpWebRequest request = Utility.getWebRequest(_downloader.DownloadItem.Location);
                // FileMode.Create truncates a file left at the path; FileShare.Read lets others
                // read it while it is written.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream source = response.GetResponseStream())
                using (FileStream target = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    // ContentLength is -1 without a length header; clamping it to 0 keeps the
                    // percent at 0 and the size given to OnInit nonnegative.
                    long total = Math.Max(response.ContentLength, 0);
                    if (OnInit != null)
                        OnInit(this, new FileSizeEventArgs(total));

                    byte[] buffer = new byte[BufferSize];
                    long done = 0;
                    Stopwatch clock = Stopwatch.StartNew();
                    // Starting at -100 makes the first block report at once: 0 - (-100) = 100
                    // meets the interval.
                    long lastReport = -ReportIntervalMilliseconds;
                    int read;
                    // The pause check runs before each Read, so a paused download reads nothing,
                    // and a cancel or replace ends the loop before the next read; a Read of 0
                    // means the stream ended.
                    while (WaitWhilePaused(worker) && (read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        target.Write(buffer, 0, read);
                        done += read;
                        // done == total forces the last block out: with total 1,000,000, the block
                        // reaching it is reported even 30 ms after the one before.
                        if (clock.ElapsedMilliseconds - lastReport >= ReportIntervalMilliseconds || done == total)
                        {
                            lastReport = clock.ElapsedMilliseconds;
                            Report(worker, done, total, clock.Elapsed.TotalSeconds);
                        }
                    }
                    // True only when the loop ran to the end of the stream with no cancel or
                    // replace; otherwise the finally block deletes the file.
                    finished = !worker.CancellationPending && !Replaced;
                }
            }
            catch (Exception ex)
            {
                // After a cancel or replace a failure is dropped: the error flag stays false and
                // OnError is not raised.
                if (!worker.CancellationPending && !Replaced)
                {
                    _downloader.DownloadError = true;
                    if (OnError != null)
                        OnError(this, ToErrorArgs(ex));
                }
            }
            finally
            {
                // A replaced engine leaves the file alone, since the newer engine of the same
                // downloader may be writing it.
                if (!finished && !Replaced)
                    DeletePartialFile(filePath);
            }

            try
            {
                // A pause at the end holds back validation, and a cancel or replace during that
                // wait skips it.
                if (finished && WaitWhilePaused(worker) && OnFileValidation != null)
                    OnFileValidation(this, filePath);
                // The downloader ends a cancelled worker on its next progress report, so every
                // report must be handled before this thread leaves the worker.
                SpinWait.SpinUntil(() => Volatile.Read(ref _pendingReports) <= 0, ReportDrainMilliseconds);
            }
            finally
            {
                // Unsubscribed in finally so later reports of the worker no longer touch this
                // engine's counter.
                worker.ProgressChanged -= handled;
            }
        }

        /// <summary>
        /// Waits while the downloader is paused; false once the download is cancelled or replaced.
        /// </summary>
        private bool WaitWhilePaused(AbortableBackgroundWorker worker)
        {
            while (_downloader.IsPaused && !worker.CancellationPending && !Replaced)
                Thread.Sleep(PauseWaitMilliseconds);
            return !worker.CancellationPending && !Replaced;
        }

        private void Report(AbortableBackgroundWorker worker, long done, long total, double seconds)
        {
            if (!worker.WorkerReportsProgress || worker.CancellationPending)
                return;
            // Bytes per second over the whole run, in KiB: 5,242,880 bytes after 2 s gives 2560.
            decimal speed = seconds > 0 ? (decimal)(done / seconds / 1024) : 0m;
            // Whole percent, truncated in long arithmetic: 999,999 of 1,000,000 gives 99.
            int percent = total > 0 ? (int)(done * 100 / total) : 0;
            // Counted before the call, since the handler may count down before ReportProgress
            // returns.
            Interlocked.Increment(ref _pendingReports);
            try
            {
                worker.ReportProgress(percent, new ProgressSize(Math.Round(speed, 2), done, total));
            }
            catch (InvalidOperationException)
            {
                // Paused or cancelled between the check and the report.
                Interlocked.Decrement(ref _pendingReports);
            }
        }

        private static void DeletePartialFile(string filePath)
        {
            try
            {
                if (System.IO.File.Exists(filePath))
                    System.IO.File.Delete(filePath);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// The HTTP status decides when the server answered, the transport status when it did not,
        /// then the exception type, and otherwise the message text.
        /// </summary>
        private static ExceptionEventArgs ToErrorArgs(Exception ex)
        {
            WebException webException = ex as WebException;
            if (webException != null)
            {
                HttpWebResponse response = webException.Response as HttpWebResponse;
                if (response != null)
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.NotFound:
                        case HttpStatusCode.Gone:
                            return new ExceptionEventArgs(ex, ErrorCode.Error.FileNotFound);
                        case HttpStatusCode.Unauthorized:
                        case HttpStatusCode.Forbidden:
                            return new ExceptionEventArgs(ex, ErrorCode.Error.AccessDenied);
                        case HttpStatusCode.InternalServerError:
                            return new ExceptionEventArgs(ex, ErrorCode.Error.InternalServerError);
                        default:
                            return new ExceptionEventArgs(ex, ErrorCode.Error.HttpModuleError);
                    }
                }
                // Any transport status not listed maps to NetworkNotAvailable.
                switch (webException.Status)
                {
                    case WebExceptionStatus.Timeout:
                        return new ExceptionEventArgs(ex, ErrorCode.Error.Timeout);
                    case WebExceptionStatus.ConnectFailure:
                    case WebExceptionStatus.NameResolutionFailure:
                    case WebExceptionStatus.ProxyNameResolutionFailure:
                        return new ExceptionEventArgs(ex, ErrorCode.Error.CannotConnectServer);
                    default:
                        return new ExceptionEventArgs(ex, ErrorCode.Error.NetworkNotAvailable);
                }
            }
            if (ex is UnauthorizedAccessException)
                return new ExceptionEventArgs(ex, ErrorCode.Error.AccessDenied);
            if (ex is DirectoryNotFoundException)
                return new ExceptionEventArgs(ex, ErrorCode.Error.DirectoryNotFound);
            if (ex is ArgumentNullException)
                return new ExceptionEventArgs(ex, ErrorCode.Error.ArgumentNullError);
            return new ExceptionEventArgs(ex, ex.Message);
        }
    }
}
