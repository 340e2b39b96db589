using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace eSupport.Common.Client.Core
{
    class CryptoHelper
    {
        // Initialization vector for the AES transform, 16 characters give the 16 bytes of one AES block.
        private const string sIV = "DorreRaDorreRaIV";
        private const int iKeySize = 256;

        /// <summary>
        /// encrypt text with a constant passphrase
        /// </summary>
        /// <param name="pWhat"></param>
        /// <param name="sPassPhrase"></param>
        /// <returns></returns>
        public static string encrypt(string pWhat, string sPassPhrase = "<PASSPHRASE>")
        {
            //cast init vector to byte array
            byte[] initVectorBytes = Encoding.UTF8.GetBytes(sIV);
            //cast text to encrypt to byte array
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(pWhat);

            //use PasswordDeriveBytes func to create the key bytes from the passphrase
            PasswordDeriveBytes password = new PasswordDeriveBytes(sPassPhrase, null);
            byte[] keyBytes = password.GetBytes(iKeySize / 8);

            //create AESCryptoserviceProvider using CBC mode
            AesCryptoServiceProvider symmetricKey = new AesCryptoServiceProvider();
            symmetricKey.Mode = CipherMode.CBC;

            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

            //stream the data back nice and easy like
            MemoryStream memoryStream = new MemoryStream();
            //create a new crypostream with incriptor loaded and prepped
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

            //write the byte array to the crypto stream... flush the crypto stream to write everything to byte data
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            cryptoStream.FlushFinalBlock();
            byte[] cipherTextBytes = memoryStream.ToArray();

            //close and return
            memoryStream.Close();
            cryptoStream.Close();
            return Convert.ToBase64String(cipherTextBytes);
        }

        /// <summary>
        /// Decrypt the encodeString with a pasphease
        /// </summary>
        /// <param name="pWhat"></param>
        /// <param name="sPassPhrase"></param>
        /// <returns></returns>
        public static string Decrypt(string pWhat, string sPassPhrase = "<PASSPHRASE>")
        {
            //cast init vector to byte array
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(sIV);
            //cast encrypted text to byte array
            byte[] cipherTextBytes = Convert.FromBase64String(pWhat);

            //use PasswordDeriveBytes func to create the key bytes from the passphrase
            PasswordDeriveBytes password = new PasswordDeriveBytes(sPassPhrase, null);
            byte[] keyBytes = password.GetBytes(iKeySize / 8);

            //create AESCryptoserviceProvider using CBC mode
            AesCryptoServiceProvider symmetricKey = new AesCryptoServiceProvider();
            symmetricKey.Mode = CipherMode.CBC;

            ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

            //stream the data back nice and easy like
            MemoryStream memoryStream = new MemoryStream(cipherTextBytes);
            //create a new crypostream with incriptor loaded and primed
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];
            //cast the bytes back to a string
            int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            memoryStream.Close();
            cryptoStream.Close();
            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
        }
    }
}
