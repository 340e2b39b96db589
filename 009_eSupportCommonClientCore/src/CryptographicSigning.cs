using System;
using System.Security.Cryptography;
using System.Text;

namespace eSupport.Common.Client.Core
{
    /// <summary>
    /// Digital Signature verification for DSD
    /// </summary>
    public class CryptographicSigning
    {
        private const string _rsaPublicKey = "<RSAKeyValue><Modulus>zTORSH/QyjvGt3noXb+cKFY6/ugyZgzkQfbr9Qt+/bZ0gpECHOlmHQ4LyLrEH1T+eq0qVxh2giM2Sq0zjsd6C4MKXItK8VbYf2Qos6rkkLiu99PqA4nDIQIRyx2L9517vs1SZiy2wT+ivJRwXbXQ4salsmkxOOJHutu7i8pFfkc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        /// <summary>
        /// Converts string to byte array
        /// Converts base64 string to byte array
        /// Loads the RSA public key from XML string
        /// Compute Hash for the signed data
        /// Verify the data with the transmitted signature using public key.
        /// Reset RSA key.  
        /// </summary>
        /// <param name="originalMessage">string to be verified</param>
        /// <param name="signedMessage">signature </param>
        /// <returns>true if the signature is valid</returns>
        public bool VerifyData(string originalMessage, string signedMessage)
        {
            bool success = false;
            using (var rsa = new RSACryptoServiceProvider())
            {
                try
                {
                    byte[] bytesToVerify = new UTF8Encoding().GetBytes(originalMessage);
                    var signedBytes = Convert.FromBase64String(signedMessage);
                    rsa.FromXmlString(_rsaPublicKey);
                    SHA512Managed Hash = new SHA512Managed();
                    var hashedData = Hash.ComputeHash(signedBytes);
                    success = rsa.VerifyData(bytesToVerify, CryptoConfig.MapNameToOID("SHA512"), signedBytes);
                }
                catch (Exception ex)
                {
                    ErrorLog.WriteLog(ex, "VerifyData");
                }
                finally
                {
                    rsa.PersistKeyInCsp = false;
                }
            }
            return success;
        }
    }
}
