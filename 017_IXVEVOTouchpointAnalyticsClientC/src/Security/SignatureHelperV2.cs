/*
 * Checks an RSA signature over one property of a JSON document and gives out that property only
 * when the check passes. The constructor extracts the base64 signature and the signed block,
 * re-serialized as compact JSON. ValidSignature verifies them with the embedded public key and
 * caches the result, and GetContent returns the block or throws SecurityException.
 */
using log4net;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.IdentityModel.Tokens.Jwt;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Security
{
    public sealed class SignatureHelperV2
    {
        private readonly string _signature = String.Empty;
        private readonly string _signatureBlock = String.Empty;
        

        private static readonly ILog LOG = LogManager.GetLogger(typeof(SignatureHelperV2));

        /// <summary>
        /// The default property names are "Signature" for the signature and "Payload" for the
        /// signed block.
        /// </summary>
        public SignatureHelperV2(string value) : this(value, "Signature", "Payload")
        {

        }
        public SignatureHelperV2(string value, string signatureKey, string signedBlock)
        {

            // A null input parses to no object, and a missing property leaves a null token, so the
            // constructor throws in either case.
            JObject jsonWrapper = JsonConvert.DeserializeObject<JObject>(value ?? string.Empty);

            _signature = ((Object)jsonWrapper[signatureKey]).ToString();
            // Formatting.None removes whitespace, so layout in the input does not affect
            // verification; the signature must have been made over this compact form.
            _signatureBlock = jsonWrapper[signedBlock].ToString(Newtonsoft.Json.Formatting.None);
        }

        private bool? _hasValidSignature;
        public bool ValidSignature
        {
            get
            {
                if (_hasValidSignature.HasValue)
                {
                    // A cached result, true or false, is returned without verifying again.
                    return Convert.ToBoolean(_hasValidSignature);
                }

                try
                {

                    using (RSACryptoServiceProvider rsaCsp = new RSACryptoServiceProvider())
                    {
                        // Load the public key                        
                        rsaCsp.FromXmlString("<RSAKeyValue><Modulus>tYFP0GoAjXvNYK3Cx8HZcxP23FMNkdx6WK5HczXoFq1w25/6GjVeIQW9zshJftyCgA5HFO4j8zPhQX9ufFoE7dtrzA9n01P6oQdEfeyzYiaKGqq1dkNFm8cmb1y2BgG/nQ5NU+XQ/YkGQhbGfF7TvbfptJ6AAAFPrCwC4HZjfPU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
                        RSAParameters rsaKeyInfo = rsaCsp.ExportParameters(false);

                        byte[] signature = Convert.FromBase64String(_signature);
                        // Encoding.Unicode gives UTF-16 little-endian bytes, two per character: a
                        // block of {"a":1}, which is 7 characters, becomes 14 bytes.
                        byte[] dataBytes = Encoding.Unicode.GetBytes(_signatureBlock);
                        try
                        {
                            // VerifyData hashes the bytes with SHA-512 and checks the PKCS#1 v1.5
                            // signature.
                            _hasValidSignature = rsaCsp.VerifyData(dataBytes, new SHA512CryptoServiceProvider(), signature);

                            LOG.Info("Signature was validated. The content can be trusted? " + _hasValidSignature);

                        }
                        catch (Exception e)
                        {
                            // A failure during verification is cached as false, so later reads
                            // return false without retrying.
                            _hasValidSignature = false;

                            LOG.Warn("The system was not able to check the signature. Reason: " + e.Message);
                            LOG.Warn("The config file cannot be trusted.");
                        }
                    }
                }
                catch (Exception e)
                {
                    LOG.Warn("The signature has issues that didnt allow it to be used. Details: " + e.Message);
                    // Errors before verification, such as invalid base64 or key loading, return
                    // false without caching, so the next read tries again.
                    return false;
                }

                return _hasValidSignature ?? false;
            }
        }

        public string GetContent()
        {
            // Runs the verification on first use when ValidSignature has not been read yet.
            _hasValidSignature = _hasValidSignature ?? ValidSignature;

            if (Convert.ToBoolean(_hasValidSignature))
            {
                return _signatureBlock;
            }            
            else
            {
                throw new SecurityException("Signature is not correct");
            }
        }
        

        public string GetSignature()
        {
            // Returns the base64 signature text as read from the input, whether or not it
            // verified.
            return _signature ?? string.Empty;
        }
    }
}
