/*
 * Asks a discovery service for a service map and accepts its JWT only after a chain of RSA
 * signature checks. ProcessApi first checks that TPM is a deployer, then reads the endpoint from
 * configuration and posts the serialized request payload. ValidateResponse then walks the
 * response's signing keys, starting from a key embedded as a PEM resource, and checks the
 * service-map signature with the last key in the chain. Only when that passes is the first service
 * map's JWT validated and published through IsValidData, GetJwtToken and EncodedJwtSecurityToken.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.DiscoveryService.Model;
using IXVEVO.TouchpointAnalyticsClient.Commons.Handler;
using IXVEVO.TouchpointAnalyticsClient.Commons.Http;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using IXVEVO.TouchpointAnalyticsClient.Commons.Security;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.DiscoveryService.Helper
{
    public class DiscoveryServiceV2Helper
    {
        /// <summary>
        /// This lock is static, so it serializes the work of every instance, not just this one. The
        /// private helpers lock it again while ProcessApi already holds it, which works because a
        /// thread may re-enter a lock it already owns.
        /// </summary>
        private static readonly object _opsMutex = new object();

        private readonly DSV2RequestPayload _requestPayload = null;

        /// <summary>
        /// Holds the embedded public key as RSA XML. The resource name comes from the configured
        /// discovery info, so this factory reads _discoveryServiceInfoLazyFunc.
        /// </summary>
        private readonly LazyFunc<string> _embPubKeyLazyFunc = null;

        /// <summary>
        /// Its factory returns an empty DiscoveryServiceInfo instead of null when the configuration
        /// is missing or unreadable.
        /// </summary>
        private readonly LazyFunc<DiscoveryServiceInfo> _discoveryServiceInfoLazyFunc = null;

        private readonly LazyFunc<TaConfigurationFile> _taConfigLazyFunc = null;

        public DiscoveryServiceV2Helper(DSV2RequestPayload requestPayload)
        {
            _requestPayload = requestPayload ?? throw new ArgumentNullException($"Value 'requestPayload' canot be Null/Empty");
            _embPubKeyLazyFunc = new LazyFunc<string>(() => GetEmbPubKey());
            _discoveryServiceInfoLazyFunc = new LazyFunc<DiscoveryServiceInfo>(() => GetDiscoveryServiceInfoFromConfig());
            _taConfigLazyFunc = new LazyFunc<TaConfigurationFile>(() => TaConfigurationFile.Instance);
        }

        /// <summary>
        /// Set to true only after both the signature chain and the JWT validate. Nothing in this
        /// class sets it back to false, so a later failed ProcessApi call leaves earlier results in
        /// place.
        /// </summary>
        public bool IsValidData { get; private set; }

        public JwtTokenPayload GetJwtToken { get; private set; }

        public string EncodedJwtSecurityToken { get; private set; }

        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(DiscoveryServiceV2Helper));

        private static readonly IEventLog EventLog = EventLogManager.GetEventLogWrapper(typeof(DiscoveryServiceV2Helper));

        /// <summary>
        /// Runs the whole exchange and reports only through the three properties, logs and Windows
        /// events. Exceptions are caught and logged here rather than passed to the caller.
        /// </summary>
        public void ProcessApi()
        {
            lock (_opsMutex)
            {
                try
                {
                    if (!CanRequestDiscoveryService())
                    {
                        LOG.Debug($"As per deployer, Discovery-Service can't be process.");
                        return;
                    }

                    // If the info is null or its Endpoint is empty, the run ends with only a debug
                    // log and no event.
                    string endpoint = _discoveryServiceInfoLazyFunc.Value?.Endpoint ?? string.Empty;
                    if (string.IsNullOrEmpty(endpoint))
                    {
                        LOG.Debug($"Warning :: Discovery-Service endpoint can't be Null/Empty.");
                        return;
                    }

                    RequestInfo requestInfo = new RequestInfo
                    {
                        Endpoint = endpoint,
                        HttpContent = ConvertToHttpContent(_requestPayload)
                    };

                    bool requestStatus = GetDSV2ResponsePayload(requestInfo, out DSV2ResponsePayload responseData, out StringBuilder message);
                    LOG.Debug(message);
                    // Transport failures, non-200 statuses, blank bodies and JSON that does not
                    // deserialize all arrive here as false.
                    if (!requestStatus || responseData == null)
                    {
                        EventLog.LogWindowsEventWarning($"[Smart-Support] Endpoint :: {requestInfo?.Endpoint ?? "No Endpoint"}, message :: {message}", WindowsEventCodes.Discovery_Service_Request_Faliure);
                        return;
                    }

                    // The JWT is looked at only after the key chain and the service-map signature
                    // check out; failure details come back in validateMessage.
                    if (ValidateResponse(responseData, out StringBuilder validateMessage))
                    {
                        try
                        {
                            // Only the first service map's token is used. ValidateResponse has
                            // already rejected an empty map, and a null entry or null token
                            // becomes an empty string for the validator.
                            string siJwtToken = responseData?.ServiceMapData?.ElementAtOrDefault(0)?.ServiceJwtToken ?? string.Empty;
                            JwtTokenValidator jwtTokenValidator = new JwtTokenValidator(siJwtToken);
                            // All three properties are set together, so when IsValidData is true
                            // the other two describe the same token.
                            if (jwtTokenValidator.ValidateToken(out JwtTokenPayload tokenPayload))
                            {
                                IsValidData = true;
                                GetJwtToken = tokenPayload;
                                EncodedJwtSecurityToken = siJwtToken;
                            }
                        }
                        catch (Exception ex)
                        {
                            LOG.Debug($"Error in RequestApi, Exception :: {ex}");
                        }
                    }
                    else
                    {
                        // Chain or signature failures raise a response-failure event, separate
                        // from the request-failure event above.
                        string logMessage = $"[Smart-Support] :: {validateMessage}";
                        EventLog.LogWindowsEventWarning(logMessage, Objects.WindowsEventCodes.Discovery_Service_Response_Faliure);
                    }
                }
                catch (Exception ex)
                {
                    LOG.Debug($"Error in RequestApi, Exception :: {ex}");
                }
            }
        }

        /// <summary>
        /// Splits the comma-separated deployer list and returns true at the first entry that,
        /// trimmed and lowercased, equals "tpm". Every non-blank entry seen before that match
        /// raises a warning event. For "abc, tpm" one warning is raised for "abc" and the result is
        /// true; for an empty or null list the result is false and no warning is raised.
        /// </summary>
        public bool CanRequestDiscoveryService()
        {
            string deployer = TaInstallerUtils.Deployers ?? string.Empty;
            LOG.Debug("Deployers :: [" + (deployer ?? "No Deployer Found") + "]");
            IEnumerable<string> depls = deployer?.Split(",".ToArray());
            foreach (string depl in depls ?? Enumerable.Empty<string>())
            {
                if (!string.IsNullOrWhiteSpace(depl))
                {
                    if (string.Equals(depl.Trim().ToLower(), "TPM".ToLower()))
                    {
                        LOG.Debug($"Deployer :: [" + depl + "]");
                        return true;
                    }
                    else
                    {
                        string logMessage = $"[Smart-Support] :: " + $"[{deployer}] found, Can't request Discovery Service as [TPM] is not deployer.";
                        EventLog.LogWindowsEventWarning(logMessage, WindowsEventCodes.Discovery_Service_TPM_Not_Deployer);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Parses the string form of the discoveryServiceInfo.v1 entry as JSON. A blank entry, a
        /// null result or an exception each give an empty DiscoveryServiceInfo, never null.
        /// </summary>
        private DiscoveryServiceInfo GetDiscoveryServiceInfoFromConfig()
        {
            lock (_opsMutex)
            {
                try
                {
                    string data = _taConfigLazyFunc.Value.ReadObject("discoveryServiceInfo.v1")?.ToString() ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(data))
                    {
                        return new DiscoveryServiceInfo();
                    }

                    DiscoveryServiceInfo discoveryServiceInfo = JsonConvert.DeserializeObject<DiscoveryServiceInfo>(data);
                    if (discoveryServiceInfo != null)
                    {
                        return discoveryServiceInfo;
                    }
                }
                catch (Exception ex)
                {
                    LOG.Debug($"Error in {nameof(GetDiscoveryServiceInfoFromConfig)}, Exception :: {ex}");
                }

                return new DiscoveryServiceInfo();
            }
        }

        /// <summary>
        /// Checks the chain of trust from the embedded key to the service map. Keys are popped from
        /// a clone, so the response's own SigningKeys stack is left intact. Only Final keys take
        /// part. The first Final key must be signed by the embedded key, each later Final key by
        /// the previous one, and the last Final key's PublicKey then verifies the service-map
        /// signature. With no Final key at all, latestSigningKey stays null and the service-map
        /// check returns false.
        /// </summary>
        private bool ValidateResponse(DSV2ResponsePayload responsePayload, out StringBuilder message)
        {
            lock (_opsMutex)
            {
                message = new StringBuilder();
                if (responsePayload == null)
                {
                    message.AppendLine("responsePayload is null");
                    return false;
                }

                if (responsePayload.DiscoverySignatureChain == null)
                {
                    message.AppendLine("responsePayload.DiscoverySignatureChain is null");
                    return false;
                }

                if (responsePayload.DiscoverySignatureChain.SigningKeys == null || responsePayload.DiscoverySignatureChain.SigningKeys.Count == 0)
                {
                    message.AppendLine("responsePayload.DiscoverySignatureChain.SigningKeys is null or list count is zero");
                    return false;
                }

                SigningKeyStack signingKeys = responsePayload.DiscoverySignatureChain.SigningKeys?.DeepClone() ?? new SigningKeyStack();
                LOG.Debug($"SigningKey count(s) in discovery-service response :: [{signingKeys?.Count ?? 0}]");

                if (signingKeys.Count == 0)
                {
                    LOG.Debug($"Skip Validating DSV2ResponsePayload..!!");
                    return false;
                }

                SigningKey latestSigningKey = null;
                StringBuilder pubKey = new StringBuilder();

                while (signingKeys.Count > 0)
                {
                    pubKey.Clear();
                    SigningKey signingKey = signingKeys.Pop();
                    // Non-Final keys before the first Final key are skipped here. Non-Final keys
                    // after it fall past the Final check below and are also ignored, so they are
                    // never verified and never become latestSigningKey.
                    if (signingKey == null ||
                        (latestSigningKey == null && signingKey.Final == false))
                    {
                        continue;
                    }

                    if (signingKey.Final)
                    {
                        if (latestSigningKey == null)
                        {
                            // The embedded key is XML-format RSA from GetEmbPubKey; later links
                            // convert the previous key's PublicKey field to the same XML format
                            // before VerifySigningKeys hands it to FromXmlString.
                            pubKey.Append(_embPubKeyLazyFunc.Value);
                        }
                        else
                        {
                            // PublicKey is base64 of UTF-8 text that is itself base64 of the DER
                            // public key that PublicKeyFactory reads, so it is decoded twice. A
                            // non-RSA key makes the cast throw, and the exception reaches
                            // ProcessApi's outer catch.
                            byte[] prevPubBytes = Convert.FromBase64String(latestSigningKey.PublicKey);
                            RsaKeyParameters prevPubKey = (RsaKeyParameters)PublicKeyFactory.CreateKey(Convert.FromBase64String(Encoding.UTF8.GetString(prevPubBytes, 0, prevPubBytes.Length)));
                            using (RSACryptoServiceProvider prevCsp = new RSACryptoServiceProvider())
                            {
                                prevCsp.ImportParameters(DotNetUtilities.ToRSAParameters(prevPubKey));
                                pubKey.Append(prevCsp.ToXmlString(false));
                            }
                        }

                        bool status = VerifySigningKeys(signingKey, pubKey.ToString());
                        LOG.Debug($"VerifySigningKeys status :: [{status}]");
                        // Any broken link fails the whole response at once; the remaining keys and
                        // the service map are not checked.
                        if (!status)
                        {
                            message.AppendLine($"SigningKey has invalid data combination, skip further validation, Key :: [{LinqFuncUtils.ConvertToString(signingKey)}], " + $"Peb Data :: [{pubKey}]");
                            LOG.Debug($"SigningKey has invalid data combination, skip further validation");
                            return status;
                        }

                        // This key verifies the next Final key and, if it turns out to be the last
                        // one, the service map.
                        latestSigningKey = signingKey;
                    }
                }

                // A null PublicKey or a null signature makes this return false without throwing.
                bool finalStatus = VerifyServiceMapSignature(responsePayload.ServiceMapData, responsePayload.DiscoverySignatureChain?.ServiceMapSignature, latestSigningKey?.PublicKey, out StringBuilder smMesg);
                LOG.Debug($"VerifyServiceMapSignature status :: [{finalStatus}]");
                LOG.Debug($"{message}");
                if (!finalStatus)
                {
                    string logMessage = $"[Smart-Support] :: {message}";
                    EventLog.LogWindowsEventWarning(logMessage, Objects.WindowsEventCodes.Discovery_Service_ServiceMapSignature_Faliure);
                }

                return finalStatus;
            }
        }

        /// <summary>
        /// Verifies an RSA SHA-256 signature (PKCS#1 v1.5, as used by
        /// RSACryptoServiceProvider.VerifyData) over the UTF-8 bytes of the service maps'
        /// ToString(Formatting.None) form, so the signed text must match that output byte for byte.
        /// Returns false without decoding anything when the signature, key or map list is missing
        /// or empty. Malformed base64 or a non-RSA key throws to the caller.
        /// </summary>
        private bool VerifyServiceMapSignature(IEnumerable<ServiceMapData> serviceMaps, string serviceMapSignature, string publicKey, out StringBuilder message)
        {
            lock (_opsMutex)
            {
                message = new StringBuilder();
                message.Append("ServiceMapSignature :: [" + (serviceMapSignature ?? "NULL") + ", ");
                message.Append("PublicKey :: [" + (publicKey ?? "NULL") + ", ");
                message.Append($"ServiceMap Data count:: [{serviceMaps?.Count() ?? 0}");
                LOG.Debug(message);
                if (string.IsNullOrWhiteSpace(serviceMapSignature) || string.IsNullOrWhiteSpace(publicKey))
                {
                    message.Append(", Skip verifying ServiceMapSignature.");
                    return false;
                }

                if (serviceMaps == null || serviceMaps.Count() == 0)
                {
                    message.Append(", Skip verifying ServiceMapSignature.");
                    return false;
                }

                byte[] pubBytes = Convert.FromBase64String(publicKey);
                RsaKeyParameters uploadPubKey = (RsaKeyParameters)PublicKeyFactory.CreateKey(Convert.FromBase64String(Encoding.UTF8.GetString(pubBytes, 0, pubBytes.Length)));
                RSAParameters unloaPubKeyParam = DotNetUtilities.ToRSAParameters(uploadPubKey);
                using (RSACryptoServiceProvider RsaCsp = new RSACryptoServiceProvider())
                {
                    RsaCsp.ImportParameters(unloaPubKeyParam);
                    RsaCsp.ExportParameters(false);

                    byte[] sigBytes = Convert.FromBase64String(serviceMapSignature);
                    byte[] objBytes = Encoding.UTF8.GetBytes(serviceMaps.ToString(Formatting.None));
                    bool status = RsaCsp.VerifyData(objBytes, new SHA256CryptoServiceProvider(), sigBytes);
                    return status;
                }
            }
        }

        /// <summary>
        /// Checks that key.PublicKeySignature is a SHA-256 RSA signature, made with the XML-format
        /// pubKey, over the public key inside key.PublicKey. Missing fields return false. Bad
        /// base64 or a pubKey that FromXmlString rejects throws to the caller.
        /// </summary>
        private bool VerifySigningKeys(SigningKey key, string pubKey)
        {
            lock (_opsMutex)
            {
                if (key == null)
                {
                    LOG.Debug($"'SigningKey' value is [Null/Empty], Skip {nameof(VerifySigningKeys)}");
                    return false;
                }

                if (string.IsNullOrWhiteSpace(key.PublicKeySignature) || string.IsNullOrWhiteSpace(key.PublicKey))
                {
                    LOG.Debug($"'PublicKeySignature' value :: [" + (key.PublicKeySignature ?? "Null") + "]");
                    LOG.Debug($"'PublicKey' value :: [" + (key.PublicKey ?? "Null") + "]");
                    LOG.Debug($"Skip {nameof(VerifySigningKeys)}");
                    return false;
                }

                byte[] sigBytes = Convert.FromBase64String(key.PublicKeySignature);
                byte[] pubBytes = Convert.FromBase64String(key.PublicKey);
                // The signature covers the inner DER bytes, that is PublicKey after both base64
                // decodes, not either text layer.
                byte[] objBytes = Convert.FromBase64String(Encoding.UTF8.GetString(pubBytes, 0, pubBytes.Length));

                using (RSACryptoServiceProvider csp = new RSACryptoServiceProvider())
                {
                    csp.FromXmlString(pubKey);
                    csp.ExportParameters(false);
                    bool status = csp.VerifyData(objBytes, new SHA256CryptoServiceProvider(), sigBytes);
                    return status;
                }
            }
        }

        /// <summary>
        /// Posts the request and deserializes the body. Returns true only for an OK status with a
        /// non-blank body that deserializes to a non-null payload. Exceptions are logged and give
        /// false, and responsePayload stays null on every path that returns false.
        /// </summary>
        private bool GetDSV2ResponsePayload(RequestInfo requestInfo, out DSV2ResponsePayload responsePayload, out StringBuilder message)
        {
            lock (_opsMutex)
            {
                responsePayload = null;
                message = new StringBuilder();
                try
                {
                    if (requestInfo == null)
                    {
                        message.Append($"value '{nameof(requestInfo)}' can't be null/empty");
                        return false;
                    }

                    message.AppendLine($"Discovery-Service request payload :: {requestInfo}");
                    bool status = HttpHandler.PostRequest(requestInfo, TouchpointAnalyticsClientConstants.DiscoveryServiceMruFile, out HttpWebResponse response);
                    message.AppendLine($"Discovery-Service Post request process status :: [{status}]");
                    message.AppendLine($"Discovery-Service Post request WebResponse :: [{response?.StatusCode.ToString() ?? "NULL"}]");
                    if (status &&
                        response != null &&
                        response.StatusCode == HttpStatusCode.OK)
                    {
                        var stream = response.GetResponseStream();
                        if (stream != null)
                        {
                            string jsonData = string.Empty;
                            using (var reader = new System.IO.StreamReader(stream))
                            {
                                jsonData = reader.ReadToEnd();
                            }

                            if (string.IsNullOrWhiteSpace(jsonData))
                            {
                                return false;
                            }

                            responsePayload = JsonConvert.DeserializeObject<DSV2ResponsePayload>(jsonData);
                            if (responsePayload == null)
                            {
                                return false;
                            }

                            message.AppendLine($"Discovery-Sevice Response data :: [{responsePayload}]");
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LOG.Debug($"Error in {nameof(GetDSV2ResponsePayload)}, Exception :: {ex}");
                }

                return false;
            }
        }

        /// <summary>
        /// Null properties of the payload are left out of the JSON body instead of being sent as
        /// null.
        /// </summary>
        private HttpContent ConvertToHttpContent(DSV2RequestPayload requestPayload)
        {
            lock (_opsMutex)
            {
                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                var data = JsonConvert.SerializeObject(requestPayload, settings);
                var httpData = new StringContent(data, Encoding.UTF8, "application/json");
                return httpData;
            }
        }

        /// <summary>
        /// Loads the embedded PEM public key and returns it as RSA XML without private parts. For
        /// example, an assembly named X with PemResourceFile "ds.pem" reads resource
        /// "X.Resources.pubkey.ds.pem". Any failure is logged and gives an empty string. This
        /// includes a missing resource, because the StreamReader constructor throws on a null
        /// stream, and a PEM object that is not RSA.
        /// </summary>
        private string GetEmbPubKey()
        {
            lock (_opsMutex)
            {
                var assembly = Assembly.GetExecutingAssembly();
                string pemResourceFile = $"{assembly.GetName().Name}.Resources.pubkey.{_discoveryServiceInfoLazyFunc.Value.PemResourceFile ?? string.Empty}";
                string keyData = string.Empty;
                try
                {
                    using (var stream = new System.IO.StreamReader(assembly.GetManifestResourceStream(pemResourceFile)))
                    {
                        RsaKeyParameters uploadPubKey = (RsaKeyParameters)new PemReader(stream).ReadObject();
                        RSAParameters unloaPubKeyParam = DotNetUtilities.ToRSAParameters(uploadPubKey);
                        RSACryptoServiceProvider RsaCsp = new RSACryptoServiceProvider();
                        RsaCsp.ImportParameters(unloaPubKeyParam);
                        keyData = RsaCsp.ToXmlString(false);
                    }
                }
                catch (Exception ex)
                {
                    LOG.Debug($"Error in {nameof(GetEmbPubKey)}, Exception :: {ex}");
                }

                return keyData;
            }
        }
    }

    public sealed class SigningKeyStack : Stack<SigningKey>
    {
        public SigningKeyStack() : base() { }

        public SigningKeyStack(int capacity) : base(capacity) { }

        public SigningKeyStack(IEnumerable<SigningKey> collection) : base(collection) { }

        /// <summary>
        /// Builds a new stack from this one's enumeration, which runs top to bottom and is pushed
        /// in that order, so the clone pops in the reverse of this stack's order. The SigningKey
        /// objects are shared, not copied.
        /// </summary>
        public SigningKeyStack DeepClone()
        {
            return new SigningKeyStack(this);
        }
    }
}
