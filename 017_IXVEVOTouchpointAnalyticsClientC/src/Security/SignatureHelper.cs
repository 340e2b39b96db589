using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Security
{
    /// <summary>
    /// The signed configuration document: {"Signature": Base64, "SignatureBlock": {...}}. The
    /// signature is RSA PKCS#1 SHA-256 over the UTF-8 bytes of the compact SignatureBlock JSON,
    /// checked with the backing public key, the PEM resource of this assembly whose name holds
    /// "BACKINGKEY" (as for the pin lists). Without that key nothing is valid.
    /// </summary>
    public sealed class SignatureHelper
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(SignatureHelper));
        private static readonly Lazy<string> _embeddedKey = new Lazy<string>(ReadEmbeddedKey);
        private readonly string _signature;
        private readonly string _signatureBlock;
        private bool? _hasValidSignature;

        public SignatureHelper(string value)
        {
            JObject wrapper = JsonConvert.DeserializeObject<JObject>(value ?? string.Empty);
            _signature = wrapper?["Signature"]?.ToString();
            _signatureBlock = wrapper?["SignatureBlock"]?.ToString(Formatting.None);
        }

        /// <summary>
        /// The backing public key as RSA XML; the embedded one unless set (tests set their own).
        /// </summary>
        internal static string PublicKeyXml
        {
            get => _publicKeyXml ?? _embeddedKey.Value;
            set => _publicKeyXml = value;
        }

        private static string _publicKeyXml;

        public bool ValidSignature
        {
            get
            {
                if (_hasValidSignature.HasValue)
                    return _hasValidSignature.Value;

                try
                {
                    if (string.IsNullOrEmpty(_signature) || string.IsNullOrEmpty(_signatureBlock) || string.IsNullOrEmpty(PublicKeyXml))
                    {
                        _hasValidSignature = false;
                    }
                    else
                    {
                        using (var rsa = new RSACryptoServiceProvider())
                        {
                            rsa.FromXmlString(PublicKeyXml);
                            _hasValidSignature = rsa.VerifyData(Encoding.UTF8.GetBytes(_signatureBlock), new SHA256CryptoServiceProvider(), Convert.FromBase64String(_signature));
                        }
                    }
                }
                catch (Exception ex)
                {
                    LOG.Warn("The signature could not be checked. Reason: " + ex.Message);
                    _hasValidSignature = false;
                }

                LOG.Info($"Signature was validated. The content can be trusted? {_hasValidSignature}");
                return _hasValidSignature.Value;
            }
        }

        /// <summary>
        /// The signed JSON; throws SecurityException when the signature is not valid.
        /// </summary>
        public string GetContent()
        {
            if (!ValidSignature)
                throw new SecurityException("Signature is not correct");
            return _signatureBlock;
        }

        private static string ReadEmbeddedKey()
        {
            try
            {
                Assembly assembly = typeof(SignatureHelper).Assembly;
                string name = assembly.GetManifestResourceNames().FirstOrDefault(r => r.Contains("BACKINGKEY"));
                if (name == null)
                {
                    LOG.Warn("No backing key is embedded; signed documents can't be trusted.");
                    return null;
                }
                using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportParameters(DotNetUtilities.ToRSAParameters((RsaKeyParameters)new PemReader(reader).ReadObject()));
                    return rsa.ToXmlString(false);
                }
            }
            catch (Exception ex)
            {
                LOG.Warn("Unable to read the backing key :: " + ex.Message);
                return null;
            }
        }
    }
}
