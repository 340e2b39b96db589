/*
 * Fetches smart-support config over HTTP when the health-app source is not used.
 * DownloadOrCopyConfig takes an environment name from a machine environment variable and fills it
 * into the endpoint from ConfigEndpointUrl. It reads a content hash from the response headers and
 * downloads only when that hash is blank or differs from the hash the caller supplies. Downloaded
 * content must pass the signature check before it is parsed and stamped with the hash and this
 * helper's type name.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Enums.SmartSupport;
using IXVEVO.TouchpointAnalyticsClient.Commons.Handler;
using IXVEVO.TouchpointAnalyticsClient.Commons.Security;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration.SmartSupport
{
    internal sealed class SmartSupportConfigHelperViaTA : AbsSmartSupportConfigHelper
    {
        #region Constants

        /// <summary>
        /// A non-blank "smartSupport.TouchpontAnalytics.ConfigEndpoint" value from the TA
        /// configuration file replaces the built-in pattern. An exception while reading it leaves
        /// the built-in pattern in place. In either case, {0} in the result receives the
        /// environment name.
        /// </summary>
        private string ConfigEndpointUrl()
        {
            lock (_opsMutex)
            {
                var serverEndPoint = "https://downloads.configservice.example/{0}/windows/healthapp/latest/Config.json";
                try
                {
                    var endpointUrl = _taConfig.ReadString($"smartSupport.TouchpontAnalytics.ConfigEndpoint");
                    if (!string.IsNullOrWhiteSpace(value: endpointUrl))
                    {
                        serverEndPoint = endpointUrl;
                    }
                }
                catch (Exception ex)
                {
                    LOG.Debug($"ConfigEndpointUrlError, Error :: {ex}");
                }
                LOG.Debug($"Smart-Support config endpoint url :: [{serverEndPoint}]");
                return serverEndPoint;
            }
        }
        #endregion

        #region Fields

        private static readonly ILog LOG;

        #endregion

        #region Constructors

        static SmartSupportConfigHelperViaTA()
        {
            LOG = LogManager.GetLogger(ConfigHelperViaTATypeName);
        }


        internal SmartSupportConfigHelperViaTA() : base()
        {
        }

        #endregion

        #region Properties

        public override SmartHealthAppInstalledStatus IsSmartHealthAppInstalled => SmartHealthAppInstalledStatus.False;
        internal override string TypeName => ConfigHelperViaTATypeName;

        #endregion

        #region Methods

        #region Internal Methods

        /// <summary>
        /// Returns true when the hashes match and the download is skipped, or when the downloaded
        /// content has a valid signature even if parsing then gives null. Returns false for empty
        /// content, an invalid signature or an exception. dataChanged becomes true only when a new
        /// jObject is produced.
        /// </summary>
        internal override bool DownloadOrCopyConfig(Dictionary<string, object> inputs, out bool dataChanged, out JObject jObject,
            out StringBuilder message)
        {
            lock (_opsMutex)
            {
                dataChanged = false;
                jObject = null;
                message = new StringBuilder();

                try
                {
                    inputs = inputs ?? new Dictionary<string, object>();
                    // Example: TA_ENV unset or blank gives "production", "Stable" becomes
                    // "master", and any other value such as "QA" is used lowercased as "qa".
                    var environment = (Environment.GetEnvironmentVariable("TA_ENV", EnvironmentVariableTarget.Machine) ?? string.Empty).ToLower();
                    if (string.IsNullOrWhiteSpace(environment))
                    {
                        environment = "production";
                    }
                    else if (environment == "stable")
                    {
                        environment = "master";
                    }

                    LOG.Debug($"Trying to download manifeast config from [{environment.ToUpper()}] environment");
                    var cachedData = string.Empty;
                    var mruFilePath = string.Empty;
                    if (inputs.ContainsKey("Hash"))
                    {
                        cachedData = Convert.ToString(inputs["Hash"]) ?? string.Empty;
                    }

                    if (inputs.ContainsKey("MruFilePath"))
                    {
                        mruFilePath = Convert.ToString(inputs["MruFilePath"]) ?? string.Empty;
                    }
                    LOG.Debug($"Hash to compare with :: [{cachedData}]");
                    LOG.Debug($"Smart-Support MruFilePath :: [{mruFilePath}]");
                    var endpointUrl = string.Format(ConfigEndpointUrl(), environment);
                    LOG.Debug($"config download url :: [{endpointUrl}]");
                    var receivedHash = string.Empty;
                    // Only headers are requested here, so unchanged content need not be
                    // downloaded; null headers leave receivedHash empty.
                    var headers = HttpHandler.GetHeaders(endpointUrl, mruFilePath);
                    if (headers != null)
                    {
                        receivedHash = headers.Get("x-amz-meta-contenthash") ?? string.Empty;
                    }

                    // A blank received hash always forces a download, so when the server sends no
                    // hash header the content is fetched on every call.
                    if (string.IsNullOrWhiteSpace(receivedHash) || (receivedHash != cachedData))
                    {
                        var content = HttpHandler.DownloadString(endpointUrl, mruFilePath, 5, 60000, 600000);
                        LOG.Debug($"Content downloaded status :: [{!string.IsNullOrEmpty(content)}] ");
                        if (!string.IsNullOrEmpty(content))
                        {
                            var signHandle = new SignatureHelperV2(content);
                            LOG.Info($"{mruFilePath} downloaded content has valid signature :: [{signHandle.ValidSignature}]");
                            if (signHandle.ValidSignature)
                            {
                                jObject = signHandle.GetContent() is string signedContent ? LinqFuncUtils.ConvertToJObject(signedContent) : null;
                                if (jObject != null)
                                {
                                    // Stores the header hash rather than the signature; this is
                                    // the value the skip check above compares with inputs["Hash"].
                                    jObject["Hash"] = receivedHash;
                                    jObject[SourceTypeNameKey] = TypeName;
                                    // Recording TA as the previous source turns off the health-app
                                    // fallback branch in CreateInstanceOfSSConfigHelper.
                                    UpdatePrevInstanceTypeName(TypeName);
                                    dataChanged = true;
                                }

                                return true;
                            }
                        }
                    }
                    else
                    {
                        LOG.Debug("config stored-hash :: " + cachedData);
                        LOG.Debug("config cloud-hash :: " + receivedHash);
                        LOG.Debug($"Both hash has same value, skip download.....!!");
                        message.AppendLine($"config stored-hash :: {cachedData}, config cloud-hash :: {receivedHash}, Both hash has same value, skip download.....!!");
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    message.AppendLine($"{ex}");
                    LOG.Debug($"Error :: {ex}");
                }

                return false;
            }
        }

        #endregion

        #endregion
    }
}
