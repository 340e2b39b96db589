namespace Torritix.Services.SupportAssist.CommonUtilities
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Rijndael (128-bit block, CBC, PKCS7) encryption with the key of an IKeyProvider: a KeySize of 128
    /// gives Rijndael128, any other Rijndael256. The cipher text is Base64 of one EncryptionType byte,
    /// the 16-byte IV and the cipher bytes. Null or empty text passes through unchanged, as the settings
    /// getters decrypt fields that were never assigned.
    /// </summary>
    public class EncryptionDecryption : IEncryptionDecryption
    {
        private const int IvSize = 16;

        /// <summary>
        /// Gets the encryption type of the last encryption (Rijndael256 before any)
        /// </summary>
        public EncryptionType Encryptor { get; private set; } = EncryptionType.Rijndael256;

        /// <summary>
        /// Gets the encryption type of the last decryption (Unknown after a cipher text of an unknown type)
        /// </summary>
        public EncryptionType Decryptor { get; private set; } = EncryptionType.Rijndael256;

        /// <summary>
        /// Encrypts plainText with the key provider's key, bound to userKey when one is given. A given
        /// randomNumber seeds the IV, so the same text and number give the same cipher text; otherwise
        /// the IV is random.
        /// </summary>
        public string EncryptString(string plainText, IKeyProvider keyProvider, string userKey = null, string randomNumber = null)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return plainText;
            }

            EncryptionType type = keyProvider != null && keyProvider.KeySize == 128 ? EncryptionType.Rijndael128 : EncryptionType.Rijndael256;
            byte[] iv = new byte[IvSize];
            if (string.IsNullOrEmpty(randomNumber))
            {
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(iv);
                }
            }
            else
            {
                using (SHA256 sha = SHA256.Create())
                {
                    Array.Copy(sha.ComputeHash(Encoding.UTF8.GetBytes(randomNumber)), iv, IvSize);
                }
            }

            using (Rijndael rijndael = CreateRijndael(type, keyProvider, userKey, iv))
            using (ICryptoTransform encryptor = rijndael.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                byte[] result = new byte[1 + IvSize + cipher.Length];
                result[0] = (byte)type;
                Array.Copy(iv, 0, result, 1, IvSize);
                Array.Copy(cipher, 0, result, 1 + IvSize, cipher.Length);
                this.Encryptor = type;
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>
        /// Decrypts cipherText made by EncryptString with the same key and userKey. Throws
        /// CryptographicException for an unknown type, a wrong key or no key.
        /// </summary>
        public string DecryptString(string cipherText, IKeyProvider keyProvider, string userKey = null)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return cipherText;
            }

            byte[] data = Convert.FromBase64String(cipherText);
            EncryptionType type = (EncryptionType)data[0];
            if ((type != EncryptionType.Rijndael128 && type != EncryptionType.Rijndael256) || data.Length <= 1 + IvSize)
            {
                this.Decryptor = EncryptionType.Unknown;
                throw new CryptographicException("Unknown encryption type of the cipher text.");
            }

            byte[] iv = new byte[IvSize];
            Array.Copy(data, 1, iv, 0, IvSize);
            using (Rijndael rijndael = CreateRijndael(type, keyProvider, userKey, iv))
            using (ICryptoTransform decryptor = rijndael.CreateDecryptor())
            {
                byte[] plain = decryptor.TransformFinalBlock(data, 1 + IvSize, data.Length - 1 - IvSize);
                this.Decryptor = type;
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static Rijndael CreateRijndael(EncryptionType type, IKeyProvider keyProvider, string userKey, byte[] iv)
        {
            if (keyProvider == null || keyProvider.Key == null || keyProvider.Key.Length == 0)
            {
                throw new CryptographicException("The key provider holds no key.");
            }

            int keyLength = type == EncryptionType.Rijndael128 ? 16 : 32;
            byte[] key = keyProvider.Key;
            if (!string.IsNullOrEmpty(userKey))
            {
                using (HMACSHA256 hmac = new HMACSHA256(key))
                {
                    key = hmac.ComputeHash(Encoding.UTF8.GetBytes(userKey));
                }
            }

            if (key.Length < keyLength)
            {
                throw new CryptographicException("The key is shorter than " + (keyLength * 8) + " bits.");
            }

            byte[] rijndaelKey = new byte[keyLength];
            Array.Copy(key, rijndaelKey, keyLength);
            return new RijndaelManaged { BlockSize = 128, Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7, Key = rijndaelKey, IV = iv };
        }
    }
}
