/*
 * Installs a process-wide TLS validation callback that checks server certificates against
 * downloaded pinsets, and keeps those pinsets current. A single instance, built by the static
 * constructor, holds the retry limit, validation strategy and cancellation source that the static
 * entry points use. Pinsets are refreshed once on request, every 24 hours from a background task,
 * or when the network comes back after a two-hour cool-down. Each pass fetches the root pinset and
 * then the leaf pinset, with stepped delays between retries. A named mutex marks a leaf download
 * in progress so that other callers wait instead, and the callback is removed while the root
 * pinset is fetched.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using log4net;
using Microsoft.Win32;
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    // <summary>
    // This class helps to wrap network requests with certificate pinning. 
    // This class helps to maintain certificate pinset.
    // The certificate pinset is either downloaded from server or uses internal default copy.
    // </summary>
    // <example>
    // This sample shows how to configure the client before sending request to server.
    // <code>
    // CertificateWebRequestHelper.EnableValidationRequests();
    // </code>
    // </example>
    // <example>
    // This sample shows restore the client after sending request.
    // <code>
    // CertificateWebRequestHelper.DisableValidationRequests();
    // </code>
    // </example>
    internal class CertificateWebRequestHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CertificateWebRequestHelper));
        private CancellationTokenSource _updateTaskController = null;
        private static CertificateWebRequestHelper _instance = null;
        private static PinsetUtil _certUtil = null;
        private readonly NetwrokActionUtils _internetHandler;

        /// <summary>
        /// Read once, when the type initializes. A registry value of true forces pinning on and
        /// false forces it off, while null leaves the choice to the pinset utility.
        /// </summary>
        private static bool? _policy = GetPolicyForPinning();
        private static bool? _feature => _certUtil?.IsFeatureSupport;

        /// <summary>
        /// Pinning is off when the feature flag is explicitly false. Otherwise, because ?? binds
        /// looser than ||, a registry policy decides whenever it is present, and only a null policy
        /// falls back to IsEnabled. Example: feature true, policy null and IsEnabled true gives
        /// true, while policy false gives false whatever IsEnabled says.
        /// </summary>
        private static bool _enabled => (!_feature == true) ? false : (_policy ?? false || (_certUtil?.IsEnabled ?? false));
        private ValidationStrategy _validationstartegy = ValidationStrategy.ValidateCertData;
        /// <summary>
        /// The callback is static and reads this on every validation, so one strategy applies to
        /// all requests.
        /// </summary>
        private static ValidationStrategy Strategy => _instance._validationstartegy;
        /// <summary>
        /// Created lazily on first use, so the retry delays and the updater task share one source
        /// until SetCancellationTokenSource replaces it.
        /// </summary>
        private CancellationTokenSource CTokenSource => _updateTaskController ?? (_updateTaskController = new CancellationTokenSource());
        /// <summary>
        /// Retry loops run while the counter is at most this value. The default of 1 therefore
        /// allows two attempts: the first at once and the second after one minute.
        /// </summary>
        int MAX_RETRY_COUNT = 1;

        private string _leafurl = TouchpointAnalyticsClientConstants.LeafPinsetURL;
        /// <summary>
        /// Appended to the event log text when a failed pin is let through.
        /// </summary>
        private const string failureMessage = " Bypassing with actual::false return::true ";
        /// <summary>
        /// Kept as a field so that a caller finding another download in progress can base its wait
        /// on the current retry count.
        /// </summary>
        private int downloadRetries;


        private CertificateWebRequestHelper() {
            // Hands the connect and disconnect handlers to NetwrokActionUtils; the connect handler
            // may start a pinset refresh.
            _internetHandler = new NetwrokActionUtils(OnNetworkConnect, OnNetworkDisconnect); ;
        }
        static CertificateWebRequestHelper()
        {
            // The pinset utility is created first because _feature and _enabled read it. The
            // singleton is created here and used by every static member.
            _certUtil = new PinsetUtil();
            if (_instance == null)
            {
                _instance = new CertificateWebRequestHelper();
            }
        }

        /// <summary>
        /// This make use validation startegy for internet communication.
        /// </summary>
        /// <param name="strategy">Strategy to validate server side certificate.</param>
        /// <code>
        /// CertificateWebRequestHelper.EnableValidationRequests();
        /// CertificateWebRequestHelper.UseValidationStartegy(Enums.ValidationStrategy.ValidateCertData);
        /// </code>
        public static void UseValidationStartegy(ValidationStrategy strategy)
        {
            // Takes effect on the next validation, because GetCertificateIdentifier reads the
            // strategy each time.
            _instance._validationstartegy = strategy;
        }

        /// <summary>
        /// This helps maintain pinsets and perform certificate pinning.
        /// </summary>
        public static void EnableValidationRequests(ValidationStrategy strategy = ValidationStrategy.ValidateCertData)
        {
            // When _enabled is false, nothing is registered and the requested strategy is not
            // stored.
            Log.Info(string.Format("Enabling certificate pinning callback : {0}", _enabled));
            if (_enabled)
            {
                UseValidationStartegy(strategy);
                // Removing before adding keeps repeated calls from stacking duplicate handlers;
                // TryDownloadPinset calls this after every download.
                ServicePointManager.ServerCertificateValidationCallback -= PinDomainCertificate;
                ServicePointManager.ServerCertificateValidationCallback += PinDomainCertificate;
            }
        }
        public static void EnableValidationRequests(int maxRetryCount, ValidationStrategy strategy = ValidationStrategy.ValidateCertData)
        {
            EnableValidationRequests(strategy);
            // Stored even when pinning is disabled, since it only governs the download retry
            // loops.
            _instance.MAX_RETRY_COUNT = maxRetryCount;
        }

        /// <summary>
        /// Disables all pinning functionality and removes the certificate callback.
        /// </summary>
        public static void DisableValidationRequests()
        {
            Log.Info("Disabling certificate pinning callback");
            // Assigning null clears every handler on the shared ServicePointManager callback, not
            // just PinDomainCertificate.
            ServicePointManager.ServerCertificateValidationCallback = null;
        }       
        
        public static bool ManagePinset(string caller)
        {
            // Returns the download result. A caller passing the leaf pinset URL gets a root
            // refresh instead.
            return _instance.GetLeafPinset(caller);
        }
        public static void ManagePinset(bool coreTriggered = false)
        {
            if (coreTriggered)
            {
                // Runs one root-then-leaf pass on the calling thread. The other branch starts a
                // background task that repeats the pass every 24 hours.
                _instance.ManagePinset();
            }
            else
            {
                _instance.StartUpdaterTask();
            }
        }
        public static void SetCancellationTokenSource(CancellationTokenSource cTokenSource)
        {
            // A null argument still leaves a fresh, uncancelled source, so later delays and
            // StopUpdaterTask always have one to use.
            _instance._updateTaskController = cTokenSource ?? new CancellationTokenSource();
        }
        public static void StopPinsetManager()
        {
            _instance.StopUpdaterTask();
        }

        private void ManagePinset()
        {
            try
            {
                // Root is fetched before leaf. Any exception that escapes is only logged, so a
                // failed pass does not reach the updater loop or the network handler.
                GetRootPinset();
                GetLeafPinset(string.Empty);
            }
            catch (Exception ex)
            {
                Log.Info("Cannot get latest pinsets. Reason: " + ex.Message);
            }
        }

        private bool GetRootPinset()
        {
            var retryCount = 0;
            var downloaded = false;
            try
            {
                while (!downloaded && retryCount <= MAX_RETRY_COUNT)
                {
                    Log.Info(string.Format("Pinset retry count {0} of [max{1}]", retryCount, MAX_RETRY_COUNT));
                    // The delay grows with the attempt number (0, 1, 5, 15, 60, then 240 minutes).
                    // It throws OperationCanceledException when the shared source is cancelled,
                    // which ends the loop through the outer catch.
                    DoSleepIfRequired(retryCount);

                    var msg = string.Empty;
                    try
                    {
                        Log.Info("Getting root pinset...");
                        downloaded = TryDownloadPinset(CollectionSet.RootPinset);
                        Log.Info("Success");
                    }
                    catch (NetworkNotAvailException ex)
                    {
                        // Rethrown to the outer catch, so a missing network stops further retries
                        // instead of waiting them out.
                        throw ex;
                    }
                    catch (Exception ex)
                    {
                        msg += "Got exception for root pinset: " + ex.Message;
                    }
                    finally
                    {
                        Log.Info(msg);
                        // Counted in finally, so attempts that fail or throw still use up a retry.
                        retryCount++;
                    }
                }
            }
            catch(NetworkNotAvailException nx)
            {
                Log.Debug($"NetworkNotAvailException in CertificateWebRequester::GetRootPinset(), Error :: {nx}");
            }
            catch(OperationCanceledException oc)
            {
                Log.Debug($"OperationCanceledException in CertificateWebRequester::GetRootPinset(), Error :: {oc}");
            }

            // This is false when the retries ran out or the loop was cut short by a network loss
            // or a cancellation.
            Log.Info($"Result : {downloaded}");
            return downloaded;
        }
        private bool GetLeafPinset(string caller)
        {
            // For the leaf pinset URL itself, which validation checks against the root pinset, the
            // root pinset is refreshed instead.
            if (string.Equals(caller, _instance._leafurl))
            {
                return GetRootPinset();
            }
            try
            {
                // Only the caller that creates the named mutex downloads; any other caller sees
                // that it exists and just waits.
                if (!IsPinsetDownloading())
                {
                    downloadRetries = 0;
                    bool downloaded = false;
                    while (!downloaded && downloadRetries <= MAX_RETRY_COUNT)
                    {
                        DoSleepIfRequired(downloadRetries);
                        var msg = string.Empty;

                        Log.Info(string.Format("Pinset retry count {0}", downloadRetries));
                        try
                        {
                            Log.Info("Getting leaf pinset...");
                            downloaded = TryDownloadPinset(CollectionSet.LeafPinset);
                            Log.Info("Success");
                        }
                        catch (NetworkNotAvailException ex)
                        {
                            msg += "Got exception for leaf pinset: " + ex.Message;
                            throw ex;
                        }
                        catch (Exception ex)
                        {
                            msg += "Got exception for leaf pinset: " + ex.Message;
                        }
                        finally
                        {
                            Log.Info(msg);
                            downloadRetries++;
                            // The marker mutex is released after each attempt. From the second
                            // attempt on, another caller can therefore start its own download.
                            DonePinsetDownloading();
                        }
                    }
                    return downloaded;
                }
                else
                {
                    // Waits one minute longer than the downloader's current step, e.g. 1 minute
                    // when downloadRetries is 0. It then reports success without checking any
                    // result.
                    DoSleepIfRequired(downloadRetries, true);
                    return true;
                }
            }
            catch (NetworkNotAvailException nx)
            {
                Log.Debug($"NetworkNotAvailException in CertificateWebRequester::GetLeafPinset(), Error :: {nx}");
            }
            catch (OperationCanceledException oc)
            {
                Log.Debug($"OperationCanceledException in CertificateWebRequester::GetLeafPinset(), Error :: {oc}");
                // Releases the marker when a cancellation interrupts a retry delay.
                DonePinsetDownloading();
            }
            return false;
        }

        static string mutexName = "pinsetdownloadingmutex";
        Mutex rootMutex;
        private bool IsPinsetDownloading()
        {
            bool found = true;
            try
            {
                // OpenExisting succeeds only while some handle to the named mutex is open, here or
                // in another process. The opened handle is closed at once, because it serves only
                // as a presence test.
                Mutex.OpenExisting(mutexName).Dispose();
                Log.Info("Already downloading pinset ... ");
            }
            catch
            {
                // Any failure to open makes this caller the downloader. The mutex is created
                // unowned, since only its existence is used.
                rootMutex = new Mutex(false, mutexName);
                found = false;
            }
            return found;
        }
        private void DonePinsetDownloading()
        {
            try
            {
                if (rootMutex != null)
                {
                    // Disposing the last open handle removes the named mutex, so later callers can
                    // download again.
                    rootMutex.Dispose();
                    rootMutex = null;
                }
            }
            catch (Exception ex)
            {
                Log.Info("mutex release failed " + ex.Message + "Further download might not work properly");
            }
        }

        private bool TryDownloadPinset(CollectionSet pinsetToDownload)
        {
            var success = false;
            if (pinsetToDownload == CollectionSet.RootPinset)
            {
                // The root pinset is downloaded without the pinning callback. The finally block
                // registers it again whether or not the download succeeded.
                DisableValidationRequests();
            }
            Log.Info(string.Format("Getting {0}", pinsetToDownload));
            try
            {
                success = _certUtil.DownloadPinsetFile(pinsetToDownload);
            }
            catch(NetworkNotAvailException nx)
            {
                throw nx;
            }
            catch (Exception ex)
            {
                var msg = string.Format("Exception while getting {0}. {1}", pinsetToDownload, ex.Message);
                Log.Warn(msg);
                EventLogUtils.WriteEntryInEvents(msg, EventLogEntryType.Information, WindowsEventCodes.CertPinsetDownloadError);
                // Only leaf failures are rethrown, so GetLeafPinset logs them. A root failure just
                // returns false and is retried.
                if (CollectionSet.LeafPinset == pinsetToDownload)
                {
                    throw ex;
                }
            }
            finally
            {
                //Enabling Again
                EnableValidationRequests(Strategy);
            }
            return success;
        }

        private void DoSleepIfRequired(int retryCount, bool otherThread = false)
        {
            // Blocks the calling thread for the delay. A cancel during the wait makes GetResult
            // throw TaskCanceledException, which is an OperationCanceledException.
            Task.Delay(GetSleepDuration(retryCount, otherThread), CTokenSource.Token).GetAwaiter().GetResult();
            // Also throws when cancellation was requested but the delay still completed.
            if (CTokenSource.IsCancellationRequested)
            {
                CTokenSource.Token.ThrowIfCancellationRequested();
            }
        }
        private TimeSpan GetSleepDuration(int retryCount, bool waitingThread = false)
        {
            var baseWaitDuration = 0;
            switch (retryCount)
            {
                case 0:
                    baseWaitDuration = 0;
                    break;
                case 1:
                    baseWaitDuration = 1;
                    break;
                case 2:
                    baseWaitDuration = 5;
                    break;
                case 3:
                    baseWaitDuration = 15;
                    break;
                case 4:
                    baseWaitDuration = 60;
                    break;
                default:
                    baseWaitDuration = 240;
                    break;
            }
            if (waitingThread)
            {
                // Example: a waiter at retry 0 sleeps 1 minute rather than 0.
                baseWaitDuration++; //Waiting thread waits one minute more
            }
            Log.Debug($"Sleeping for {baseWaitDuration} minutes");
            return TimeSpan.FromMinutes(baseWaitDuration);
        }
        private static bool? GetPolicyForPinning()
        {
            bool? featurePolicy = null;
            // Read from HKLM under the policy path. A missing key leaves the policy null.
            var policyDirectory = Registry.LocalMachine.OpenSubKey(Path.Combine(TouchpointAnalyticsClientConstants.MellaDorPolicyRegistryPath, "HPTechPulse", "GPO", "CertificatePinningPolicy"), false);
            if (policyDirectory != null)
            {
                var policyStatus = RegistryUtils.ReadValue<string>(policyDirectory, "Disable");
                switch (policyStatus)
                {
                    // A Disable value of true turns pinning off and false turns it on, ignoring
                    // case. Any other or missing value gives null.
                    case var expression when expression?.Equals("true", StringComparison.InvariantCultureIgnoreCase) == true:
                        featurePolicy = false;
                        break;
                    case var expression when expression?.Equals("false", StringComparison.InvariantCultureIgnoreCase) == true:
                        featurePolicy = true;
                        break;
                    default:
                        break;
                }
            }
            return featurePolicy;
        }
        /// <summary>
        /// Validates the SSL certificate against the pinned certificates
        /// </summary>
        /// <param name="sender">An object that contains state information for this validation.</param>
        /// <param name="certificate">The certificate used to authenticate the remote party.</param>
        /// <param name="chain">The chain of certificate authorities associated with the
        /// remote certificate.</param>
        /// <param name="sslPolicyErrors">One or more errors associated with the remote
        /// certificate.</param>
        /// <returns>True if the certificate has been successfully pinned, false if it did not match</returns>
        private static bool PinDomainCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // When pinning is off, this clears all callbacks and falls back to the platform's own
            // verdict.
            if (!_enabled)
            { 
                DisableValidationRequests();
                return sslPolicyErrors == SslPolicyErrors.None;
            }
            // Any platform error rejects the connection before pins are checked.
            if (certificate == null || sslPolicyErrors != SslPolicyErrors.None)
            {
                _instance.LogCertificateError(certificate, chain, sslPolicyErrors);
                return false;
            }

            // The sender is taken to be the WebRequest being validated, and its host is the pinset
            // lookup key.
            var uri = ((WebRequest)sender).RequestUri;
            string reqHost = uri.Host;

            // Uri.Equals also accepts a string and compares it as a URI. Requests to the leaf
            // pinset URL are matched against the root pinset, and all others against the leaf
            // pinset.
            var pinset = uri.Equals(_instance._leafurl) ? CollectionSet.RootPinset : CollectionSet.LeafPinset;
            bool validated = false;
            var chainElements = chain.ChainElements;
            var comparesToIdx = chainElements.Count;
            if (comparesToIdx > 0)
            {
                switch (pinset)
                {
                    case CollectionSet.RootPinset:

                        bool rootmatched = false;
                        // Walks from the last chain element, at the root end, toward the server
                        // certificate and stops at the first pinned one. Example: a chain of 3
                        // checks indexes 2, 1 and 0.
                        for(var idx = comparesToIdx-1; idx>=0; idx--)
                        {
                            Log.Info(string.Format("Root Certificate[{0}]", idx));
                            // Do not dispose cert, 
                            // since this breaks the use of it later in the application WebRequest (causes ObjectDisposeException)
                            var rootCert = new X509Certificate2(chainElements[idx].Certificate);
                            rootmatched = _instance.CheckPinStatus(reqHost, rootCert, pinset);
                            if (rootmatched) { break; }
                        }
                        validated = rootmatched;
                        break;
                    case CollectionSet.LeafPinset:
                        default:
                        Log.Info("Leaf Certificate[0]");
                        // Only the server's own certificate at index 0 is checked against the leaf
                        // pinset.
                        var leafCert = new X509Certificate2(chainElements[0].Certificate);
                        validated = _instance.CheckPinStatus(reqHost, leafCert, pinset);
                        break;
                }
            }
            else
            {
                Log.Info("Root certificate is null\n");
            }

            // In log-and-pass mode a failed pin is written to the event log, but the connection is
            // still allowed.
            if (_certUtil.LogAndPass && !validated)
            {
                var msg = string.Format("Started pinning for {0}. Failed pinning for {1}. ", reqHost, pinset) + failureMessage;
                EventLogUtils.WriteEntryInEvents(msg, EventLogEntryType.Information, WindowsEventCodes.CertificateFailed, typeof(CertificateWebRequestHelper).Name, EventLogEntryType.Information, "HPTADiag");
                return true;
            }
            return validated;
        }

        private bool CheckPinStatus(string reqHost, X509Certificate2 certToVerify, CollectionSet pinsetToUse)
        {
            var certIdentifier = GetCertificateIdentifier(certToVerify);
            // The lookup is keyed by host, certificate identifier and pinset, so the same
            // certificate can pass for one host and fail for another.
            return _certUtil.IsValidCertificatePinned(reqHost, certIdentifier, pinsetToUse);
        }
        private string GetCertificateIdentifier(X509Certificate2 certificate)
        {
            byte[] certToValidate = null;
            switch (Strategy)
            {
                case ValidationStrategy.ValidateCertData:
                    certToValidate = certificate.GetRawCertData();
                    break;
                case ValidationStrategy.ValidatePubKey:
                    certToValidate = certificate.GetPublicKey();
                    break;
                case ValidationStrategy.ValidateThumbprint:
                    certToValidate = certificate.GetCertHash();
                    break;
            }
            // The Base64 text of the raw DER data, the public key or the SHA-1 hash is what
            // IsValidCertificatePinned compares.
            return Convert.ToBase64String(certToValidate ?? new byte[0]);
        }
        private void LogCertificateError(X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (certificate == null)
            {
                Log.Warn("Null Certificate");
            }

            // Per-status messages are written only when the platform flagged chain errors.
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                if (chain != null && chain.ChainStatus != null)
                {
                    foreach (var status in chain.ChainStatus)
                    {
                        if ((certificate.Subject == certificate.Issuer) && (status.Status == X509ChainStatusFlags.UntrustedRoot))
                        {
                            Log.Warn("Untrusted root");
                        }
                        else if (status.Status != X509ChainStatusFlags.NoError)
                        {
                            // If there are errors in the certificate chain, look at each error to determine 
                            // the cause.
                            Log.Warn("Invalid Certificate");
                        }
                    }
                }
                // Logged whenever chain errors were flagged, after any per-status messages.
                Log.Warn("No Error Found");
            }
            else
            {
                Log.Warn("Unknown Error");
            }
        }

        private DateTime lastConnectCheckTime;
        private bool CoolDownPeriodEnded()
        {
            var now = DateTime.Now;
            // lastConnectCheckTime starts at DateTime.MinValue, so the first reconnect always
            // passes. After that, reconnects trigger a refresh at most once per 120 minutes.
            if (now> lastConnectCheckTime.AddMinutes(120))
            {
                Log.Info("Sufficient time has passed; cool-down period ended");
                lastConnectCheckTime = now;
                return true;
            }
            return false;
        }
        private void OnNetworkConnect()
        {
            Log.Debug("Detected Network connected back");
            if (CoolDownPeriodEnded())
                ManagePinset();
        }
        private void OnNetworkDisconnect()
        {
            Log.Debug("Detected Network disconnected; Doing nothing");
        }

        private void StartUpdaterTask()
        {
            Log.Info("Starting pinset updater task");
            try
            {
                var asyncToken = CTokenSource.Token;
                var checkTask = new Task(() =>
                {
                    // The loop checks the source held in the field, while the delay below uses the
                    // token taken when the task was built.
                    while (!_updateTaskController.IsCancellationRequested)
                    {
                        ManagePinset();
                        int sleepingForHours = 24;
                        Log.Warn($"[CheckForUpdateTask] sleeping for {sleepingForHours} hours");
                        // Cancelling during this wait makes Wait throw inside the task, which ends
                        // the loop. The catches below only cover creating and starting the task.
                        Task.Delay(TimeSpan.FromHours(sleepingForHours), asyncToken).Wait();
                    }
                    return;
                }, asyncToken);
                checkTask.Start();
            }
            catch (TaskCanceledException) 
            {
                Log.Debug("pinset updater task was cancelled");
            }
            catch(Exception) {}
        }
        void StopUpdaterTask()
        {
            // Cancelling stops the updater loop and any retry delay that uses this source. The
            // source stays cancelled until SetCancellationTokenSource replaces it.
            if (CTokenSource != null && !CTokenSource.IsCancellationRequested)
            {
                Log.Info("Stopping pinset updater");
                CTokenSource.Cancel();
            }
            else
            {
                Log.Info("No update task running;Nothing to stop");
            }
        }
    }
}
