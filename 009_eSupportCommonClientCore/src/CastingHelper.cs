/*
 * Wraps CryptoHelper's AES methods. CastString and DeCastString pass this class's own passphrase
 * constant, while EncryptString and DecryptString use CryptoHelper's default passphrase.
 */
namespace eSupport.Common.Client.Core
{
    public class CastingHelper
    {
        const string sPassPhrase = "<CAST_PASSPHRASE>";
        public string CastString(string word)
        {
            return CryptoHelper.encrypt(word, sPassPhrase);
        }

        public string EncryptString(string word)
        {
            return CryptoHelper.encrypt(word);
        }

        public string DecryptString(string word)
        {
            return CryptoHelper.Decrypt(word);
        }

        public string DeCastString(string word)
        {
            return CryptoHelper.Decrypt(word, sPassPhrase);
        }
    }
}
