/*
 * Decides whether the internet can be reached under a stored proxy choice by requesting one fixed
 * test URL and judging the HTTP status. IsNetworkConnectionAvailable first sets the static
 * WebRequest.DefaultWebProxy to match the choice, then calls ConnectToInternet. When a configured
 * proxy fails, it retries once without a proxy. Because DefaultWebProxy is process-wide, each
 * check changes the proxy used by later requests that rely on the default. The static constructor
 * keeps the original so direct checks can restore it. ConnectToInternet also clears and sets the
 * shared ApplicationConstant.IsDirectInternetConnectionSuccessful flag.
 */
#region Namespace
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Net;
using System.Security;
using Unity;

#endregion

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// Network connectivity Processor
    /// </summary>
    public class NetworkConnectivityProcessor : INetworkConnectivityProcessor
    {
        #region Private Declarations
        /// <summary>
        /// Instance variable for handling the Logger Functionality
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(NetworkConnectivityProcessor));
        /// <summary>
        /// Connectivity test url
        /// </summary>
        private readonly string _connectivityTestUrl;
        
        private ServiceWindowLauncher ServiceWindowLauncher = null;
        #endregion

        #region Property
        /// <summary>
        /// Static default proxy
        /// </summary>
        private static IWebProxy DefaultWebProxy { get; set; }

        [Dependency]
        public ILaunchProcessArguments LaunchProcessArguments { get; set; }
        #endregion
        #region Public methods

        /// <summary>
        /// Initialize the connectivity test url
        /// </summary>
        /// <param name="connectivityTestUrl">connectivity test url</param>
        public NetworkConnectivityProcessor(string connectivityTestUrl)
        {
            _connectivityTestUrl = connectivityTestUrl;
            ServiceWindowLauncher = new ServiceWindowLauncher();
        }

        /// <summary>
        /// Captures the process default proxy before any check changes it
        /// </summary>
        static NetworkConnectivityProcessor()
        {
            // Runs once before the type is first used, so the saved value is the default proxy in
            // effect before any check here replaced it.
            DefaultWebProxy = WebRequest.DefaultWebProxy;
        }

        /// <summary>
        /// Checks whether Network connection is available or not
        /// </summary>
        /// <returns>true: if internet connection is avaialble, else false</returns>
        public bool IsNetworkConnectionAvailable(Proxy proxy)
        {
            try
            {
                // A missing proxy record counts as no connection.
                if (proxy == null)
                    return false;

                // ProxyOption values other than the three handled ones fall out of the switch and
                // reach the false return at the end.
                switch (proxy.ProxyOption)
                {
                    // Case 1: Direct Internet Connectivity
                    case EProxyOption.Direct:
                        // For a direct check, ConnectToInternet puts back the saved original proxy
                        // before sending the request.
                        return ConnectToInternet(useProxy: false);

                    // Case 3: Proxy settings is set to IE
                    case EProxyOption.ConfigIE:
                        // The system proxy settings become the process default. isDirect makes a
                        // success also set IsDirectInternetConnectionSuccessful.
                        WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                       
                        return ConnectToInternet(useProxy: true, isDirect: true);

                    // Case 2: Internet Connectivity with Proxy
                    case EProxyOption.UseProxy:
                        string proxyAddress = proxy.ProxyAddress;
                        int portNumber = proxy.ProxyPort;
                        // Both the domain and the user name are parsed out of the single stored
                        // ProxyUserName value.
                        string domain = proxy.ProxyUserName.GetProxyDomain();
                        SecureString proxyUserName = proxy.ProxyUserName.GetProxyUserName().ToSecureString();
                        SecureString proxyPassword = !string.IsNullOrEmpty(proxy.ProxySecretCode)  
                                                       ? proxy.ProxySecretCode.ToSecureString()
                                                       : string.Empty.ToSecureString();
                        NetworkCredential networkCredentials = null;
                        // Credentials are built only when both user name and password are
                        // non-empty, and the domain is passed only when one was found. Otherwise
                        // the proxy is created with null credentials.
                        if (!string.IsNullOrEmpty(proxyUserName.SecureStrToString()) &&
                            !string.IsNullOrEmpty(proxyPassword.SecureStrToString()))
                        {
                            networkCredentials = string.IsNullOrEmpty(domain) ? new NetworkCredential(proxyUserName.SecureStrToString(), proxyPassword.SecureStrToString())
                                                   : new NetworkCredential(proxyUserName.SecureStrToString(), proxyPassword.SecureStrToString(), domain);

                        }
                        if (!proxyAddress.StartsWith("http://"))
                        {
                            proxyAddress = "http://" + proxyAddress.ToDecodedString();
                        }
                        WebRequest.DefaultWebProxy = new WebProxy(string.Format("{0}:{1}", proxyAddress, portNumber),false,null,networkCredentials);

                        var proxyStatus = ConnectToInternet(useProxy: true);
                        if (!proxyStatus)
                        {
                            // A WebProxy with no address sends requests without a proxy. The retry
                            // runs as a direct check, so its success sets
                            // IsDirectInternetConnectionSuccessful.
                            WebRequest.DefaultWebProxy = new WebProxy();
                            proxyStatus = ConnectToInternet(useProxy: true, isDirect: true);
                        }
                        return proxyStatus;
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Internet Connection failed ", exception);
            }
            // Reached after an exception or for an unhandled proxy option.
            return false;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Connects to Internet
        /// </summary>
        /// <param name="useProxy">Specify whether the connection using proxy or not</param>
        /// <returns>true: internet connection available</returns>
        private bool ConnectToInternet(bool useProxy, bool isDirect = false, bool isSystemProxy = false)
        {
            // The flag is cleared before anything else, so a check that fails or throws leaves it
            // false even if an earlier check had set it.
            try
            {
                // Reset the Is Internet Connection successful
                ApplicationConstant.IsDirectInternetConnectionSuccessful = false;

                var request = (HttpWebRequest)HttpWebRequest.Create(_connectivityTestUrl);
                // If the value captured at type initialization was null, the current default is
                // saved now and then reused by later direct checks.
                if (!useProxy)
                {
                    // The process default proxy captured at type initialization is restored for
                    // direct checks.
                    if (DefaultWebProxy == null)
                        DefaultWebProxy = WebRequest.DefaultWebProxy;
                    WebRequest.DefaultWebProxy = DefaultWebProxy;
                }
                // DefaultCredentials supplies the current security context's credentials for
                // authentication by the test server.
                request.Credentials = CredentialCache.DefaultCredentials;
                request.UserAgent = ApplicationConstant.UserAgentValue;
                // The timeout is 60000 ms, so a request that gets no response within 60 seconds
                // throws and counts as a failure.
                request.Timeout = 60000;


                // GetResponse throws a WebException for 4xx and 5xx responses, so those go to the
                // catch below instead of the status test.
                using (var webResponse = (HttpWebResponse)request.GetResponse())
                {
                    Logger.Warn($"WebRequest Response Code : {webResponse.StatusCode}. Web Request Status : {webResponse.StatusDescription}");
                    // Accepted statuses are 200, 201, 202, 204, 205, 206, 301, 302 and 304.
                    if (webResponse.StatusCode == HttpStatusCode.OK ||
                        webResponse.StatusCode == HttpStatusCode.Created ||
                        webResponse.StatusCode == HttpStatusCode.Accepted ||
                        webResponse.StatusCode == HttpStatusCode.NoContent ||
                        webResponse.StatusCode == HttpStatusCode.ResetContent ||
                        webResponse.StatusCode == HttpStatusCode.PartialContent ||
                        webResponse.StatusCode == HttpStatusCode.MovedPermanently ||
                        webResponse.StatusCode == HttpStatusCode.Found ||
                        webResponse.StatusCode == HttpStatusCode.NotModified)       // 304 isn't a problem.
                    {
                        Logger.Info("WebResponse Status Code -" + webResponse.StatusCode);
                        if (isSystemProxy)
                        {
                            Logger.Info("System proxy Internet Connectivity Passed");
                        }
                        else if (isDirect)
                        {
                            Logger.Info("Direct Internet Connectivity Passed");
                            // This is the only place the flag is set to true: a success with
                            // isDirect set and isSystemProxy clear.
                            ApplicationConstant.IsDirectInternetConnectionSuccessful = true;
                        }
                        else
                        {
                            Logger.Info(!useProxy ? "Direct Internet Connectivity Passed" : "Internet Connectivity with Proxy Passed");
                        }
                        return true;

                    }
                    else
                    {
                        if (isSystemProxy)
                        {
                            Logger.Info("System proxy Internet Connectivity Failed");
                            return true;
                        }
                        if (isDirect)
                        {
                            Logger.Info("Direct Internet Connectivity Failed");
                            
                        }
                        else
                        {
                            Logger.Warn(!useProxy ? "Direct Internet Connectivity Failed" : "Internet Connectivity with Proxy Failed");
                        }
                        // Any status outside the accepted list counts as no connection.
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                // Timeouts, name resolution errors and error statuses all end here. The exception
                // itself is not logged, only which kind of check failed.
                if (useProxy)
                    Logger.Error("Error while checking Internet Connectivity with Proxy");
                else
                    Logger.Error("Error while checking Direct Internet Connectivity");
                return false;
            }
        }
        #endregion
    }
}
