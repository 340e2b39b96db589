using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// Encryption of the files the client keeps on disk (configs, tokens, caches): AES-256-CBC
    /// with a random IV, stored as Base64(IV + cipher text). The key is this machine's own: read
    /// from Security\enigma.key in the data folder, made there at random on first use.
    /// </summary>
    public static class CryptoUtils
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(CryptoUtils));
        private static readonly object _lock = new object();
        private static byte[] _key;

        public static string KeyFilePath => Path.Combine(TouchpointAnalyticsClientConstants.CommonDataFolderPath, "Security", "enigma.key");

        /// <summary>
        /// Loads (or makes) the key. Encrypt/Decrypt call it themselves when it was not called.
        /// </summary>
        public static void InitEnigmaAlgorithm()
        {
            lock (_lock)
            {
                if (_key != null)
                    return;

                string path = KeyFilePath;
                if (File.Exists(path))
                {
                    _key = Convert.FromBase64String(File.ReadAllText(path).Trim());
                }
                else
                {
                    byte[] key = new byte[32];
                    using (var rng = RandomNumberGenerator.Create())
                    {
                        rng.GetBytes(key);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, Convert.ToBase64String(key));
                    _key = key;
                }

                if (_key.Length != 32)
                {
                    _key = null;
                    throw new CryptographicException($"Key in '{path}' is not 256 bits long.");
                }
            }
        }

        public static string EncryptString(string plainText)
        {
            if (plainText == null)
                return null;

            InitEnigmaAlgorithm();
            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(plainText);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    byte[] output = new byte[aes.IV.Length + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, output, 0, aes.IV.Length);
                    Buffer.BlockCopy(cipher, 0, output, aes.IV.Length, cipher.Length);
                    return Convert.ToBase64String(output);
                }
            }
        }

        /// <summary>
        /// The plain text, or null when the text is not something EncryptString made with this key.
        /// </summary>
        public static string DecryptString(string cipherText)
        {
            if (string.IsNullOrWhiteSpace(cipherText))
                return null;

            try
            {
                InitEnigmaAlgorithm();
                byte[] input = Convert.FromBase64String(cipherText.Trim());
                using (Aes aes = Aes.Create())
                {
                    byte[] iv = new byte[aes.BlockSize / 8];
                    if (input.Length <= iv.Length)
                        return null;
                    Buffer.BlockCopy(input, 0, iv, 0, iv.Length);
                    aes.Key = _key;
                    aes.IV = iv;
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        byte[] plain = decryptor.TransformFinalBlock(input, iv.Length, input.Length - iv.Length);
                        return Encoding.UTF8.GetString(plain);
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Debug($"Unable to decrypt :: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 text.
        /// </summary>
        public static string HashWithMD5(string value)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty));
                var text = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                    text.Append(b.ToString("x2"));
                return text.ToString();
            }
        }

        /// <summary>
        /// Base64 SHA-512 of the data followed by the salt.
        /// </summary>
        public static string HashWithSha512AndSalt(byte[] data, byte[] salt)
        {
            using (SHA512 sha = SHA512.Create())
            {
                byte[] input = new byte[(data?.Length ?? 0) + (salt?.Length ?? 0)];
                data?.CopyTo(input, 0);
                salt?.CopyTo(input, data?.Length ?? 0);
                return Convert.ToBase64String(sha.ComputeHash(input));
            }
        }
    }
}
