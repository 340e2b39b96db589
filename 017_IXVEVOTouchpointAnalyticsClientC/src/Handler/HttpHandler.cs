/*
 * Sends HTTP HEAD, GET and POST requests for the analytics client, with retries at two levels.
 * Each public entry point builds or takes a RequestInfo and calls ProcessWebRequest. That method
 * first tries each proxy reported for the address: unauthenticated, then, when
 * Proxy.CheckValidNTMLAuthProxyProtocol accepts the proxy's error response, as the impersonated
 * session user or with the process's own credentials. If no proxy gives a 200 response, it falls
 * back to a direct request. CreateWebRequest repeats a single request only after a certificate
 * validation failure that ManagePinset resolves, while DownloadString and DownloadData repeat
 * whole attempts with exponential backoff.
 */
using log4net;
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Http;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading;
using System.Security.Principal;
using System.Runtime.InteropServices;
using TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils;
using Microsoft.Win32.SafeHandles;
using System.Text;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Handler
{
    public static class HttpHandler
    {
        /// <summary>
        /// These are the default backoff bounds for DownloadString and DownloadData: a 60 000 ms
        /// base and a 600 000 ms cap.
        /// </summary>
        private const int MinDelayInMillis = 60 * 1000;
        private const int MaxDelayInMillis = 10 * 60 * 1000;
        /// <summary>
        /// Applied as WebRequest.Timeout on every request CreateWebRequest builds; when a request
        /// times out, the exception message is compared with TimeoutExceptionMessage below.
        /// </summary>
        private const int RequestTimeout = 30 * 1000; //milliseconds
        /// <summary>
        /// Serves two roles: the default number of download attempts, and the cap on
        /// certificate-driven repeats inside CreateWebRequest.
        /// </summary>
        private const int MaxRetryCount = 5;
        /// <summary>
        /// Both messages are matched by exact string equality. A timeout carrying this text is
        /// swallowed and the caller gets a null response; the validation text marks an exception as
        /// a certificate failure.
        /// </summary>
        private const string TimeoutExceptionMessage = "The operation has timed out";
        private const string ValidationExceptionMessage = "The remote certificate is invalid according to the validation procedure.";
        private static readonly ILog LOG = LogManager.GetLogger(typeof(HttpHandler));
        private static readonly IEventLog _logManager = EventLogManager.GetEventLogWrapper(typeof(HttpHandler));
        /// <summary>
        /// Must stay above the three properties below, because static field initializers run in
        /// textual order and their initializers read this field.
        /// </summary>
        private static readonly TaConfigurationFile _taFileInstance = TaConfigurationFile.Instance;

        /// <summary>
        /// A missing setting (ReadInt returning null) falls back to 60 000 ms.
        /// </summary>
        public static int MinExponentialDelayMS { get; private set; } = _taFileInstance.ReadInt("transfer.MinExponentialDelayMS") ?? MinDelayInMillis;

        /// <summary>
        /// The fallback here is 300 000 ms, which is half of MaxDelayInMillis.
        /// </summary>
        public static int MaxExponentialDelayMS { get; private set; } = _taFileInstance.ReadInt("transfer.MaxExponentialDelayMS") ?? 5 * 60 * 1000;

        /// <summary>
        /// The fallback is 3 when the setting is absent.
        /// </summary>
        public static int MaxExponentialRetry { get; private set; } = _taFileInstance.ReadInt("transfer.MaxExponentialRetry") ?? 3;

        static HttpHandler()
        {
            // The static constructor runs before any member of this class is first used. It sets
            // TLS 1.2 as the only protocol for ServicePointManager, and that setting covers every
            // WebRequest in the process, not only the ones made here.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Returns the wait before the given attempt as min * 2^failedAttempts, capped at max. With
        /// 60 000 and 600 000: attempt 2 waits 240 000 ms, attempt 3 waits 480 000 ms, and attempt
        /// 4 would be 960 000 ms, so it is capped to 600 000 ms.
        /// </summary>
        public static int GetExponentialDuration(int failedAttempts, int minDelayInMillis, int maxDelayInMillis)
        {
            int delayInMillis = 0;

            // Attempts of 1 or less give 0, so the first try of each download loop runs at once,
            // and the first real delay is already four times the minimum.
            if (failedAttempts > 1)
            {
                failedAttempts = Math.Max(0, failedAttempts);                               // Protects against negative failedAttempts             
                delayInMillis = Convert.ToInt32(Math.Min(minDelayInMillis * Math.Pow(2, failedAttempts), maxDelayInMillis));               // Calculate DelayTime using exponential backoff algorithm
                LOG.Info($"Retry-Count [{failedAttempts}].\nDelay [{delayInMillis}] ms.");
            }
            return delayInMillis;
        }

        /// <summary>
        /// WTSQueryUserToken: open Existing Token function in wtsapi32.dll
        /// </summary>
        [DllImport("wtsapi32.dll", SetLastError = true)]
        public static extern bool WTSQueryUserToken(UInt32 sessionId, out SafeTokenHandle Token);


        /// <summary>
        /// Sends a HEAD request and returns the response headers. Returns null if anything fails,
        /// including ProcessWebRequest returning no response, because reading Headers from null
        /// throws and is caught here.
        /// </summary>
        public static WebHeaderCollection GetHeaders(string address, string mruIdentity)
        {
            WebHeaderCollection webHeaderCollection = null;
            try
            {
                var requestInfo = new RequestInfo
                {
                    Endpoint = address
                };
                using (WebResponse webResponse = requestInfo.ProcessWebRequest(mruIdentity, HttpMethod.Head))
                {
                    // The collection is taken before the using block disposes the response, and
                    // the reference stays usable after disposal.
                    webHeaderCollection = webResponse.Headers;
                }
            }
            catch (Exception ex)
            {
                LOG.Info($"While getting headers for {address}, caught exception : {ex.Message}");
            }

            return webHeaderCollection;
        }

        /// <summary>
        /// Extension method that POSTs requestInfo.HttpContent. It returns true and an open
        /// HttpWebResponse, which the caller must dispose. It never throws: every exception,
        /// including NetworkNotAvailException, is logged and turned into false.
        /// </summary>
        public static bool PostRequest(this RequestInfo requestInfo, string mruIdentity, out HttpWebResponse response)
        {
            response = null;

            try
            {

                if (requestInfo == null)
                {
                    throw new ArgumentNullException("value 'requestInfo' cannot be null/empty");
                }
                if (string.IsNullOrWhiteSpace(requestInfo.Endpoint))
                {
                    throw new ArgumentNullException("Endpoint cannot be Null/Empty");
                }

                // Can be null when the request timed out, because ProcessWebRequest and
                // CreateWebRequest swallow the timeout message.
                WebResponse result = requestInfo.ProcessWebRequest(mruIdentity, HttpMethod.Post);

                if (result == null)
                {
                    return false;
                }

                response = (HttpWebResponse)result;
                return true;
            }
            catch (ArgumentNullException e)
            {
                // ArgumentNullException derives from ArgumentException, so this handler must stay
                // first to be reached.
                LOG.Error($"ArgumentNullException in PostRequest for url [{requestInfo?.Endpoint}] :: {e.Message}");
            }
            catch (ArgumentException e)
            {
                LOG.Error($"ArgumentException in PostRequest for url [{requestInfo?.Endpoint}] :: {e.Message}");
            }
            catch (Exception e)
            {
                LOG.Error($"Exception in PostRequest for url [{requestInfo?.Endpoint}] :: {e.Message}");
            }

            return false;
        }

        /// <summary>
        /// GETs the address as a UTF-8 string and makes up to maxRetries attempts with backoff.
        /// Returns an empty string when every attempt fails. Throws NetworkNotAvailException when
        /// there is no connection.
        /// </summary>
        public static string DownloadString(string address, string mruIdentity, int maxRetries = MaxRetryCount, int minDelayInMillis = MinDelayInMillis, int maxDelayInMillis = MaxDelayInMillis)
        {
            string downloadString = string.Empty;
            int retryCount = 0;

            try
            {
                if (NetworkUtils.InternetConnectionAvailable)
                {
                    var requestInfo = new RequestInfo
                    {
                        Endpoint = address
                    };

                    // An empty body counts as a failure and triggers another attempt, as does a
                    // null response. With the defaults, five attempts wait 0, 240 000, 480 000,
                    // 600 000 and 600 000 ms before each try.
                    while (string.IsNullOrEmpty(downloadString) && ++retryCount <= maxRetries)
                    {

                        Thread.Sleep(GetExponentialDuration(retryCount, minDelayInMillis, maxDelayInMillis));

                        LOG.Info($"Attempt #{retryCount}");

                        // An exception thrown here is not caught inside the loop, so it ends all
                        // remaining attempts and goes to the outer handler below.
                        using (WebResponse webResponse = requestInfo.ProcessWebRequest(mruIdentity, HttpMethod.Get))
                        {
                            // A null response makes GetDownloadData return null.
                            // UTF8.GetString(null) then throws, so GetDownloadString yields an
                            // empty string and the loop tries again.
                            downloadString = GetDownloadString(webResponse);
                        }
                    }
                }
                else
                {
                    throw new NetworkNotAvailException("No Internet Available.");
                }
            }
            catch (NetworkNotAvailException e)
            {
                throw e;
            }
            catch (Exception ex)
            {
                // This is reached only for non-network failures. They are logged to log4net and
                // the Windows event log, and the method returns whatever was downloaded, normally
                // an empty string.
                string errorMsg = $"Unable to download {address} re-try count {retryCount} Exception : {ex.Message}";
                LOG.Error(errorMsg);
                _logManager.LogWindowsEventError(errorMsg, WindowsEventCodes.HTTPS_DownloadingError);
            }

            return downloadString;
        }

        /// <summary>
        /// Same retry scheme as DownloadString, but for raw bytes. Returns null when every attempt
        /// fails, and rethrows any exception raised outside the per-attempt handler.
        /// </summary>
        public static byte[] DownloadData(string address, string mruIdentity, int maxRetries = MaxRetryCount, int minDelayInMillis = MinDelayInMillis, int maxDelayInMillis = MaxDelayInMillis)
        {
            byte[] downloadData = null;

            try
            {
                int retryCount = 0;

                if (NetworkUtils.InternetConnectionAvailable)
                {
                    var requestInfo = new RequestInfo
                    {
                        Endpoint = address
                    };

                    // Only null means failure here, so a zero-length body ends the loop as a
                    // success, unlike DownloadString.
                    while (downloadData == null && ++retryCount <= maxRetries)
                    {

                        Thread.Sleep(GetExponentialDuration(retryCount, minDelayInMillis, maxDelayInMillis));

                        LOG.Info($"Attempt #{retryCount}");

                        // Each attempt catches its own exceptions, including
                        // NetworkNotAvailException raised by ProcessWebRequest, so one failed
                        // request still lets later attempts run.
                        try
                        {
                            using (WebResponse webResponse = requestInfo.ProcessWebRequest(mruIdentity, HttpMethod.Get))
                            {
                                downloadData = GetDownloadData(webResponse);
                            }
                        }
                        catch (Exception ex)
                        {
                            string errorMsg = $"Unable to download {address} re-try count {retryCount} Exception : {ex.Message}";
                            LOG.Error(errorMsg);
                            _logManager.LogWindowsEventError(errorMsg, WindowsEventCodes.HTTPS_DownloadingError);
                        }
                    }
                }
                else
                {
                    throw new NetworkNotAvailException("No Internet Available.");
                }
            }
            catch (NetworkNotAvailException e)
            {
                throw e;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return downloadData;
        }
        /// <summary>
        /// Returns the first response with status 200 obtained through a proxy. Otherwise it
        /// returns the result of a direct request, which can be null after a timeout. Timeouts are
        /// swallowed and every other exception is rethrown.
        /// </summary>
        private static WebResponse ProcessWebRequest(this RequestInfo requestInfo, string callerMRUIdentity, HttpMethod method)
        {
            WebResponse webResponse = null;
            try
            {
                if (requestInfo == null)
                {
                    throw new ArgumentNullException("value 'requestInfo' cannot be null/empty");
                }

                if (string.IsNullOrWhiteSpace(requestInfo.Endpoint))
                {
                    throw new ArgumentNullException("Endpoint cannot be Null/Empty");
                }

                string address = requestInfo.Endpoint;

                if (NetworkUtils.InternetConnectionAvailable)
                {
                    // An empty or null list skips the whole proxy phase and goes straight to the
                    // direct request below.
                    List<ProxyList> proxyList = Proxy.GetAllProxyURLList(address);

                    if (proxyList != null && proxyList.Count > 0)
                    {
                        // Each caller identity gets its own MRU file under MRUFolderPath, so
                        // different callers do not share which proxy list they used last.
                        MRUXmlFileStore<ProxyList> store = new MRUXmlFileStore<ProxyList>(Path.Combine(TouchpointAnalyticsClientConstants.MRUFolderPath, callerMRUIdentity));
                        MRUAction<ProxyList> action = new MRUAction<ProxyList>(proxyList, new ProxyObjectComparer(), store);

                        // Runs for one proxy list. Returning true reports success to MRUAction,
                        // and the winning response is left in the captured webResponse variable,
                        // which the code after the loop reads.
                        MRUAction<ProxyList>.MRUActionDelegate actionDelegate = (proxyInfo) =>
                        {
                            // A null ListOfProxy is treated as empty, and blank entries are
                            // skipped.
                            foreach (string proxy in proxyInfo.ListOfProxy ?? new List<string>())
                            {
                                if (!string.IsNullOrWhiteSpace(proxy))
                                {
                                    bool isAuthText = false;//flag used to determine if systemproxy is authenticated need to call a second time
                                    LOG.Warn($"Trying Without Auth Proxy...");
                                    try
                                    {
                                        LOG.Warn($"Retrieved Address = {address} Proxy =  {proxy}");

                                        // The first try for each proxy sends no credentials. An
                                        // authenticated retry happens only if this try fails in a
                                        // way that sets isAuthText.
                                        webResponse = CreateWebRequest(requestInfo, method, proxy);
                                        if (webResponse != null)
                                        {
                                            HttpWebResponse httpWebResponse = (HttpWebResponse)webResponse;

                                            if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                                                return true;// break out when you get proxy
                                            else
                                                LOG.Warn($"HttpWebResponse =  {httpWebResponse.StatusCode}");

                                        }
                                    }
                                    catch (WebException e)
                                    {
                                        // The response carried by the WebException is checked for
                                        // NTLM proxy authentication and then closed, so its
                                        // connection is released before the next request.
                                        HttpWebResponse response = (HttpWebResponse)e.Response;

                                        if (e.Response != null)
                                        {
                                            //find out using auth text or not, need to call a second time
                                            isAuthText = Proxy.CheckValidNTMLAuthProxyProtocol(response);
                                            e.Response.Close();
                                        }
                                        LOG.Warn($"Web Exception when trying to retrieve remote content. Details: {e.Message}");
                                    }
                                    catch (Exception e)
                                    {
                                        string errorMsg = $"General Exception when trying to retrieve remote content. Details: {e.Message}";

                                        // Some failures wrap the WebException instead of throwing
                                        // it directly, so the inner exception gets the same
                                        // authentication check.
                                        if (e.InnerException != null)
                                        {
                                            if (e.InnerException is WebException webException)
                                            {
                                                HttpWebResponse response = (HttpWebResponse)webException.Response;

                                                if (webException.Response != null)
                                                {
                                                    //find out using auth text or not, need to call a second time
                                                    isAuthText = Proxy.CheckValidNTMLAuthProxyProtocol(response);
                                                }
                                            }

                                            //log exception
                                            errorMsg += $", Inner Exception: {e.InnerException.Message}";
                                        }

                                        LOG.Warn(errorMsg);
                                    }

                                    LOG.Warn($"Use Auth Proxy: {isAuthText}");

                                    // Two authenticated paths follow in order: the interactive
                                    // user, then the process's own account. The second runs
                                    // whenever the first is disabled, fails or gives a non-200
                                    // status.
                                    if (isAuthText)
                                    {
                                        //Check whether User Auth Proxy enabled
                                        if (Proxy.IsEnableUserAuthProxy())
                                        {
                                            LOG.Warn($"User Auth Proxy: Enabled");

                                            try
                                            {
                                                uint dwSessionId = 0;
                                                // WTSQueryUserToken needs the session of the
                                                // logged-on user, and its token is what the
                                                // impersonation below uses.
                                                dwSessionId = InteractiveProcess.GetActiveSessionId();
                                                LOG.Warn($"GetSid() dwSessionId = {dwSessionId}");

                                                bool Success = WTSQueryUserToken(dwSessionId, out SafeTokenHandle SafeToken);
                                                LOG.Warn($"Logon User Token called.");
                                                if (!Success)
                                                {
                                                    // SetLastError = true on the import is what lets
                                                    // this read the Win32 error code of the failed call.
                                                    int ret = Marshal.GetLastWin32Error();
                                                    LOG.Warn($"Logon User Token failed with error code : {ret}");
                                                }
                                                else
                                                {
                                                    // Disposing SafeToken at the end of this block
                                                    // closes the user token once impersonation is
                                                    // finished.
                                                    using (SafeToken)
                                                    {
                                                        LOG.Warn($"Did LogonUser Succeed? " + (Success ? "Yes" : "No"));
                                                        LOG.Warn($"Value of Windows NT token: {SafeToken}");

                                                        // Check the identity.
                                                        LOG.Warn($"Before impersonation: " + WindowsIdentity.GetCurrent().Name);

                                                        // While this context is active, CreateWebRequest
                                                        // with bAuth = true sends
                                                        // CredentialCache.DefaultCredentials, which then
                                                        // belong to the impersonated user. Disposing the
                                                        // context reverts to the process identity.
                                                        using (WindowsIdentity newId = new WindowsIdentity(SafeToken.DangerousGetHandle()))
                                                        {
                                                            using (WindowsImpersonationContext impersonatedUser = newId.Impersonate())
                                                            {
                                                                // Check the identity.
                                                                LOG.Warn($"After impersonation: " + WindowsIdentity.GetCurrent().Name);

                                                                try
                                                                {
                                                                    LOG.Warn($"Retrieved Address = {address} Proxy =  {proxy}");
                                                                    webResponse = CreateWebRequest(requestInfo, method, proxy, true);
                                                                }
                                                                catch (WebException e)
                                                                {
                                                                    LOG.Warn($"Web Exception when trying to retrieve remote content. Details: {e.Message}");
                                                                }
                                                                catch (Exception e)
                                                                {
                                                                    LOG.Warn($"General Exception when trying to retrieve remote content. Details: {e.Message}");
                                                                }
                                                            }
                                                        }

                                                        // Check the identity.
                                                        LOG.Warn($"After closing the context: " + WindowsIdentity.GetCurrent().Name);

                                                        // The response is checked only after impersonation
                                                        // has ended, so a 200 response returns from the
                                                        // delegate under the process identity.
                                                        if (webResponse != null)
                                                        {
                                                            HttpWebResponse httpWebResponse = (HttpWebResponse)webResponse;

                                                            if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                                                                return true;// break out when you get proxy
                                                            else
                                                                LOG.Warn($"HttpWebResponse =  {httpWebResponse.StatusCode}");

                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                LOG.Warn($"General Exception when trying to impersonate user. Details: {ex.Message}");
                                            }
                                        }



                                        //Check whether Computer Auth Proxy enabled
                                        if (Proxy.IsEnableComputerAuthProxy())
                                        {
                                            LOG.Warn($"Computer Auth Proxy: Enabled");

                                            try
                                            {
                                                LOG.Warn($"Retrieved Address = {address} Proxy =  {proxy}");
                                                // This runs without impersonation, so the default
                                                // credentials are those of the process account.
                                                webResponse = CreateWebRequest(requestInfo, method, proxy, true);
                                                if (webResponse != null)
                                                {
                                                    HttpWebResponse httpWebResponse = (HttpWebResponse)webResponse;

                                                    if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                                                        return true;// break out when you get proxy
                                                    else
                                                        LOG.Warn($"HttpWebResponse =  {httpWebResponse.StatusCode}");

                                                }
                                            }
                                            catch (WebException e)
                                            {
                                                LOG.Warn($"Web Exception when trying to retrieve remote content. Details: {e.Message}");
                                            }
                                            catch (Exception e)
                                            {
                                                LOG.Warn($"General Exception when trying to retrieve remote content. Details: {e.Message}");
                                            }
                                        }

                                    }
                                }
                            }//end of each item in proxylist
                            // Every proxy in this list failed; false lets MRUAction move on to the
                            // next list.
                            return false;

                        };

                        // The loop body is empty and the enumerated lists are discarded. Success
                        // is judged afterwards from webResponse, which the delegate assigned.
                        foreach (ProxyList triedProxyList in action.TryNextAction(actionDelegate))
                        {
                        }

                        // Only a 200 response counts as success; any other outcome falls through
                        // to the direct request.
                        if (webResponse != null && ((HttpWebResponse)webResponse).StatusCode == HttpStatusCode.OK)
                        {
                            return webResponse;
                        }
                    }
                    // Reached when there are no proxies or none succeeded. This request overwrites
                    // webResponse.
                    LOG.Info("Default web-request call, without proxy");
                    webResponse = CreateWebRequest(requestInfo, method);
                }

                else
                {
                    throw new NetworkNotAvailException("No Internet Available.");
                }

            }
            catch (NetworkNotAvailException e)
            {
                throw e;
            }
            catch (Exception ex)
            {
                // A timeout is not rethrown, so the method returns webResponse, which can be null.
                if (!ex.Message.Equals(TimeoutExceptionMessage))
                    throw ex;
            }

            return webResponse;
        }

        /// <summary>
        /// Sends one request, optionally through sProxy, and with bAuth also sends the current
        /// security context's default credentials. A certificate validation failure is repeated
        /// when ManagePinset returns true. Other failures are rethrown, except a timeout, which
        /// returns null.
        /// </summary>
        private static WebResponse CreateWebRequest(this RequestInfo requestInfo, HttpMethod methodType, string sProxy = null, bool bAuth = false)
        {
            if (requestInfo == null)
            {
                throw new ArgumentNullException("value 'requestInfo' cannot be null/empty");
            }

            if (string.IsNullOrWhiteSpace(requestInfo.Endpoint))
            {
                throw new ArgumentNullException("Endpoint cannot be Null/Empty");
            }

            WebResponse webResponse = null;
            WebRequest webRequest = null;

            int retryCount = 0;
            bool shouldRetry = false;
            string endpoint = requestInfo.Endpoint;
            HttpContent httpContent = requestInfo.HttpContent;

            do
            {
                if (shouldRetry)
                {
                    // Log the retry occurrence
                    LOG.Info($"cp retry #{retryCount} begin");
                }
                shouldRetry = false;

                try
                {
                    // On a repeat, any request or response left from the previous pass is released
                    // before a new request is built.
                    if (webRequest != null)
                    {
                        webRequest.Abort();
                    }

                    if (webResponse != null)
                    {
                        webResponse.Close();
                    }

                    // A new WebRequest is needed on every pass, because a WebRequest cannot be
                    // sent twice.
                    webRequest = WebRequest.Create(endpoint);

                    webRequest.Method = methodType.Method;
                    webRequest.Timeout = RequestTimeout;

                    if (sProxy != null)
                    {
                        System.Net.WebProxy proxyObject = new System.Net.WebProxy(sProxy); //create proxy object
                        // Setting false routes even local addresses through the proxy.
                        proxyObject.BypassProxyOnLocal = false;
                        if (bAuth)
                        {

                            proxyObject.UseDefaultCredentials = true;
                            proxyObject.Credentials = CredentialCache.DefaultCredentials;
                        }
                        else
                        {
                            proxyObject.UseDefaultCredentials = false;
                        }

                        webRequest.Proxy = proxyObject;
                    }

                    // The body has to be written before GetResponse, because GetResponse sends the
                    // request.
                    SetHttpContent(webRequest, httpContent);

                    webResponse = webRequest.GetResponse();

                }
                catch (Exception ex)
                {
                    // Because of pin set failing, please keep this log
                    if (++retryCount <= MaxRetryCount)
                    {
                        // can fallback to default local store
                        shouldRetry = HandleCertificateException(ex, endpoint);
                    }
                    else
                    {
                        // Reached on the sixth consecutive failure. Five repeats are allowed, so
                        // this needs five earlier certificate failures that ManagePinset resolved.
                        LogPinError(ex, endpoint, sProxy);
                    }

                    // Without a repeat, any exception other than a timeout propagates. A timeout
                    // leaves the loop and returns the null webResponse.
                    if (!shouldRetry && !ex.Message.Equals(TimeoutExceptionMessage))
                    {
                        throw ex;
                    }
                }
            } while (shouldRetry);
            return webResponse;
        }

        /// <summary>
        /// Copies the HttpContent body into the request. Nothing is written for null or empty
        /// content, which is what GET and HEAD requests need, since WebRequest refuses a body for
        /// those verbs.
        /// </summary>
        private static void SetHttpContent(this WebRequest request, HttpContent httpContent)
        {
            if (httpContent != null)
            {
                // This blocks until the content is buffered. It is called on every pass of
                // CreateWebRequest, so the content must be readable more than once.
                byte[] contentBytes = httpContent.ReadAsByteArrayAsync().Result ?? new byte[0];

                // ContentType and ContentLength are set only when there is a body and a non-empty
                // Content-Type header. Otherwise the body is still written without them.
                if (contentBytes.Length > 0 && httpContent.Headers.TryGetValues("Content-Type", out var contentTypeValues))
                {
                    string contentType = contentTypeValues.FirstOrDefault();
                    if (!string.IsNullOrEmpty(contentType))
                    {
                        request.ContentType = contentType;
                        request.ContentLength = contentBytes.Length;
                    }
                }

                if (contentBytes.Length > 0)
                {
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(contentBytes, 0, contentBytes.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the whole response stream into memory. Returns null on any failure, including a
        /// null response, and the download loops treat null as a failed attempt.
        /// </summary>
        private static byte[] GetDownloadData(WebResponse webResponse)
        {
            byte[] downloadData = null;
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    webResponse.GetResponseStream().CopyTo(ms);
                    downloadData = ms.ToArray();
                }
            }
            catch (Exception ex)
            {
                LOG.Error(ex);
            }

            return downloadData;
        }

        /// <summary>
        /// Decodes the body as UTF-8 whatever charset the response declares. Returns an empty
        /// string if reading or decoding fails.
        /// </summary>
        private static string GetDownloadString(WebResponse webResponse)
        {
            string downloadString = string.Empty;
            try
            {
                byte[] downloadData = GetDownloadData(webResponse);
                downloadString = Encoding.UTF8.GetString(downloadData);
            }
            catch (Exception ex)
            {
                LOG.Error("Unable to Post Request." + ex);
            }
            return downloadString;
        }

        /// <summary>
        /// True only for a WebException whose inner AuthenticationException carries exactly
        /// ValidationExceptionMessage; any other TLS error is not treated as a certificate failure.
        /// </summary>
        private static bool IsCertificateException(Exception ex)
        {
            if (ex is WebException && ex != null && ex.InnerException is AuthenticationException && ex.InnerException.Message.Equals(ValidationExceptionMessage))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Public so that other request paths can reuse it. Returns true only when the exception is
        /// a certificate validation failure and ManagePinset for the given address asks for a
        /// retry.
        /// </summary>
        public static bool HandleCertificateException(Exception ex, string caller)
        {
            bool shouldRetry = false;

            if (IsCertificateException(ex))
            {
                LOG.Info("Certificate not pinned ...");

                shouldRetry = CertificateWebRequestHelper.ManagePinset(caller);

                LOG.Info("certificate exception handle result : " + shouldRetry.ToString());
            }

            return shouldRetry;
        }

        private static void LogPinError(Exception ex, string address, string sProxy)
        {
            // sProxy is null for direct requests, so the text then ends with an empty pair of
            // parentheses.
            string msg = "domain: " + address + " got exception " + ex.Message + "; with proxy (" + sProxy + ")";
            // Every entry is written at Information level with the CertificateFallback code.
            // Addresses containing this substring use the call without a final argument; every
            // other address passes one extra string.
            if (address.Contains("hpdaas"))
            {
                EventLogUtils.WriteEntryInEvents(msg, System.Diagnostics.EventLogEntryType.Information, WindowsEventCodes.CertificateFallback, "IXVEVO Analytics", System.Diagnostics.EventLogEntryType.Information);
            }
            else
            {
                EventLogUtils.WriteEntryInEvents(msg, System.Diagnostics.EventLogEntryType.Information, WindowsEventCodes.CertificateFallback, "IXVEVO Analytics", System.Diagnostics.EventLogEntryType.Information, "HPTADiag");
            }
        }
    }
}
