using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// The catalog hash of a bundled library: the Authenticode SHA-256 digest of the PE file (the
    /// image without its checksum field, its certificate-table entry and the certificate table), in
    /// upper-case hex, as a security catalog lists its members.
    /// </summary>
    public static class CatHashHelper
    {
        /// <summary>
        /// The hash computed by the last Validate; empty when the file could not be read.
        /// </summary>
        public static string ActualFileHash { get; private set; } = string.Empty;

        /// <summary>
        /// True when the file's catalog hash is the expected one (manifestFile.Value). A missing or
        /// malformed file throws.
        /// </summary>
        public static bool Validate(KeyValuePair<string, string> manifestFile, string filePath)
        {
            ActualFileHash = string.Empty;
            ActualFileHash = ComputeHash(File.ReadAllBytes(filePath));
            return string.Equals(ActualFileHash, manifestFile.Value, StringComparison.OrdinalIgnoreCase);
        }

        private static string ComputeHash(byte[] image)
        {
            int peHeader = BitConverter.ToInt32(image, 0x3C);
            if (image[0] != 'M' || image[1] != 'Z' || BitConverter.ToUInt32(image, peHeader) != 0x00004550)
                throw new BadImageFormatException("Not a PE file.");

            int optionalHeader = peHeader + 24;
            bool pe32Plus = BitConverter.ToUInt16(image, optionalHeader) == 0x20B;
            int checksum = optionalHeader + 64;
            int certificateEntry = optionalHeader + (pe32Plus ? 112 : 96) + 4 * 8;
            int certificateTable = BitConverter.ToInt32(image, certificateEntry);
            int certificateSize = BitConverter.ToInt32(image, certificateEntry + 4);
            // The certificate table, when there is one, ends the file.
            int end = certificateSize > 0 ? certificateTable : image.Length;

            using (var sha = SHA256.Create())
            {
                sha.TransformBlock(image, 0, checksum, null, 0);
                sha.TransformBlock(image, checksum + 4, certificateEntry - checksum - 4, null, 0);
                sha.TransformBlock(image, certificateEntry + 8, end - certificateEntry - 8, null, 0);
                sha.TransformFinalBlock(image, 0, 0);
                return BitConverter.ToString(sha.Hash).Replace("-", string.Empty);
            }
        }
    }
}
