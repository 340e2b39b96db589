/*
 * Checks the string encryption helper with two key providers. It covers a round trip with saKey,
 * empty text passing through unchanged with codeKey, a failure when the other key decrypts, and a
 * refusal to encrypt when a provider has no key.
 */
using System.Security.Cryptography;
using Torritix.Services.SupportAssist.CommonUtilities;
using Xunit;

namespace CommonUtilities.Tests
{
    public class CryptoTests
    {
        [Fact]
        public void EncryptDecrypt_RoundTripsWithConfiguredKeys_AndPassesEmptyText()
        {
            IEncryptionDecryption crypto = new EncryptionDecryption();
            IKeyProvider saKey = new SupportAssistKeyProvider();
            IKeyProvider codeKey = new CodeAccessProvider();

            string cipher = crypto.EncryptString("https://127.0.0.1/phonehome", saKey);
            Assert.NotEqual("https://127.0.0.1/phonehome", cipher);
            Assert.Equal("https://127.0.0.1/phonehome", crypto.DecryptString(cipher, saKey));
            Assert.Equal(EncryptionType.Rijndael256, crypto.Decryptor);
            // A settings field never assigned is decrypted as the empty string.
            Assert.Equal(string.Empty, crypto.DecryptString(string.Empty, codeKey));
            // Empty input gives empty output in both directions, with no cipher text produced.
            Assert.Equal(string.Empty, crypto.EncryptString(string.Empty, codeKey));
            // Another key does not open it.
            Assert.ThrowsAny<CryptographicException>(() => crypto.DecryptString(cipher, codeKey));
        }

        [Fact]
        public void EncryptString_WithoutKey_Refuses()
        {
            // Key is cleared after construction, so the provider has no key when EncryptString
            // reads it.
            IKeyProvider noKey = new SupportAssistKeyProvider { Key = null };
            Assert.Throws<CryptographicException>(() => new EncryptionDecryption().EncryptString("text", noKey));
        }
    }
}
