namespace Torritix.Services.SupportAssist.CommonUtilities
{
    using System;

    /// <summary>
    /// Enum defining the different encryption algorithm types supported
    /// </summary>
    public enum EncryptionType : byte
    {
        /// <summary>
        /// No encryption - clear text 
        /// </summary>
        Null = 0,

        /// <summary>
        /// Rijndael with 128 bit key
        /// </summary>
        Rijndael128 = 1,

        /// <summary>
        /// Rijndael with 256 bit key
        /// </summary>
        Rijndael256 = 2,

        /// <summary>
        /// Unknown encryption algorithm
        /// </summary>
        Unknown = 0xFF
    }

    /// <summary>
    /// Iterface defining methods and properties of encryption-decryption
    /// </summary>
    public interface IEncryptionDecryption
    {
        /// <summary>
        /// Gets encryption type with with the class is encrypting text
        /// </summary>
        EncryptionType Encryptor { get; }

        /// <summary>
        /// Gets encryption type with with the class is decrypting text
        /// </summary>
        EncryptionType Decryptor { get; }

        /// <summary>
        /// Encrypts plainText using IKeyProvider instance
        /// </summary>
        /// <param name="plainText">Text to be encrypted</param>
        /// <param name="keyProvider">Instance of IKeyProvider using which the text is to be encrypted</param>
        /// <param name="userKey">User&apos;s ID</param>
        /// <param name="randomNumber">External random number to be passed for encryption</param>
        /// <returns>Encrypted text</returns>
        string EncryptString(string plainText, IKeyProvider keyProvider, string userKey = null, string randomNumber = null);

        /// <summary>
        /// Decrypts cipherText using IKeyProvider instance
        /// </summary>
        /// <param name="cipherText">Text to be decrypted</param>
        /// <param name="keyProvider">Instance of IKeyProvider using which the text is to be decrypted</param>
        /// <param name="userKey">User&apos;s ID</param>
        /// <returns>Decrypted text</returns>
        string DecryptString(string cipherText, IKeyProvider keyProvider, string userKey = null);
    }
}
