namespace Torritix.Services.SupportAssist.CommonUtilities
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;
    using Newtonsoft.Json;
    using Torritix.Services.SupportAssist.Logger;

    /// <summary>
    /// Client of the agent's local web API (the Katana server of the service). A command is sent as
    /// POST http://{hostName}:{port}/api/{ApiName} with the JSON array of ApiArg as body. The request
    /// carries the time of the call (header SA-Time) and its HMAC-SHA256 under the key provider's key,
    /// Base64 (header SA-Token), when the provider holds a key. The reply body is returned as text.
    /// </summary>
    public class WebApiClient : IWebApiClient
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(WebApiClient), string.Empty);

        private readonly IKeyProvider _keyProvider;
        private readonly string _baseAddress;

        /// <summary>
        /// Initializes a new instance of the WebApiClient class
        /// </summary>
        /// <param name="keyProvider">Key provider signing the requests</param>
        /// <param name="hostName">Host of the agent's web API</param>
        /// <param name="port">Port of the agent's web API</param>
        public WebApiClient(IKeyProvider keyProvider, string hostName, string port)
        {
            this._keyProvider = keyProvider;
            this._baseAddress = "http://" + hostName + ":" + port + "/api/";
        }

        /// <summary>
        /// Invokes the API. A failed first call is tried once more; a failed retry is logged and gives
        /// an empty string.
        /// </summary>
        public string InvokeWebAPI(SAWebApiCommand webApiCommand, bool isRetry = false)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this._baseAddress + Uri.EscapeDataString(webApiCommand.ApiName));
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Timeout = 30000;
                request.Proxy = null;
                if (this._keyProvider != null && this._keyProvider.Key != null)
                {
                    this._keyProvider.CurrentTime = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
                    using (HMACSHA256 hmac = new HMACSHA256(this._keyProvider.Key))
                    {
                        request.Headers["SA-Time"] = this._keyProvider.CurrentTime;
                        request.Headers["SA-Token"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(this._keyProvider.CurrentTime)));
                    }
                }

                byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(webApiCommand.ApiArg ?? new List<string>()));
                request.ContentLength = body.Length;
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(body, 0, body.Length);
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    string result = reader.ReadToEnd();
                    // A string reply of the web API comes JSON-quoted; callers want the bare text.
                    return result.StartsWith("\"") ? JsonConvert.DeserializeObject<string>(result) : result;
                }
            }
            catch (Exception ex) when (ex is WebException || ex is IOException)
            {
                if (!isRetry)
                {
                    return this.InvokeWebAPI(webApiCommand, true);
                }

                Logger.Error("Error occurred while invoking web API " + webApiCommand.ApiName + " : " + ex.Message);
                return string.Empty;
            }
        }
    }
}
