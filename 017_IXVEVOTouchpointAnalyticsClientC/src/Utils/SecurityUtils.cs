/*
 * Checks the Authenticode signatures of files by calling WinVerifyTrust through P/Invoke. Both
 * public checks first run WinTrust.Verify. VerifyFileSignature then also pins the signer: it
 * hashes the public key of the signing certificate and compares the result with a value the caller
 * gives. Every exception ends as false, including one raised when wintrust.dll can't be loaded.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// Authenticode checks of files, through WinVerifyTrust (wintrust.dll). Where that can't run
    /// (no Windows), no file passes.
    /// </summary>
    public static class SecurityUtils
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(SecurityUtils));

        /// <summary>
        /// True when the file's Authenticode signature is valid and its signer's public key hashes
        /// (SHA-512, Base64) to expectedSignerHash.
        /// </summary>
        public static bool VerifyFileSignature(FileInfo file, string expectedSignerHash)
        {
            try
            {
                // A null or missing file fails before any native call. A file that WinVerifyTrust
                // rejects fails without its certificate being read.
                if (file == null || !file.Exists || !WinTrust.Verify(file.FullName))
                {
                    LOG.Debug($"Signature of '{file?.FullName}' is not valid.");
                    return false;
                }

                // Only the public key of the embedded signer certificate is hashed, not the whole
                // certificate, so a new certificate with the same key still matches.
                using (var signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(file.FullName)))
                using (SHA512 sha = SHA512.Create())
                {
                    string signerHash = Convert.ToBase64String(sha.ComputeHash(signer.GetPublicKey()));
                    // The comparison is exact and case-sensitive on the Base64 text, so
                    // expectedSignerHash must be written the way Convert.ToBase64String writes it.
                    // A null expected value never matches.
                    bool matches = string.Equals(signerHash, expectedSignerHash, StringComparison.Ordinal);
                    LOG.Debug($"Signer of '{file.FullName}' is the expected one? [{matches}]");
                    return matches;
                }
            }
            catch (Exception ex)
            {
                LOG.Debug($"Unable to verify '{file?.FullName}' :: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// True when the file carries a valid Authenticode signature from a publisher the machine
        /// trusts.
        /// </summary>
        public static bool VerifyExternalApp(FileInfo file)
        {
            try
            {
                // Any signer the machine trusts passes here; no check is made of who signed.
                return file != null && file.Exists && WinTrust.Verify(file.FullName);
            }
            catch (Exception ex)
            {
                LOG.Debug($"Unable to verify '{file?.FullName}' :: {ex.Message}");
                return false;
            }
        }

        private static class WinTrust
        {
            private static readonly Guid ActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
            /// <summary>
            /// These values fill WINTRUST_DATA. No user interface is shown, revocation is checked
            /// over the whole chain, the union holds file information, and no state data is kept,
            /// so no second call is needed to release it.
            /// </summary>
            private const uint WTD_UI_NONE = 2;
            private const uint WTD_REVOKE_WHOLECHAIN = 1;
            private const uint WTD_CHOICE_FILE = 1;
            private const uint WTD_STATEACTION_IGNORE = 0;

            /// <summary>
            /// The field order and types must match the native structure. With CharSet.Unicode, the
            /// path is marshaled as a wide string.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            private struct WINTRUST_FILE_INFO
            {
                public uint cbStruct;
                public string pcwszFilePath;
                public IntPtr hFile;
                public IntPtr pgKnownSubject;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            private struct WINTRUST_DATA
            {
                public uint cbStruct;
                public IntPtr pPolicyCallbackData;
                public IntPtr pSIPClientData;
                public uint dwUIChoice;
                public uint fdwRevocationChecks;
                public uint dwUnionChoice;
                public IntPtr pFile;
                public uint dwStateAction;
                public IntPtr hWVTStateData;
                public IntPtr pwszURLReference;
                public uint dwProvFlags;
                public uint dwUIContext;
                public IntPtr pSignatureSettings;
            }

            [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
            private static extern uint WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WINTRUST_DATA pWVTData);

            public static bool Verify(string path)
            {
                var fileInfo = new WINTRUST_FILE_INFO
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)),
                    pcwszFilePath = path
                };
                // WINTRUST_DATA points to the file information, so that structure has to live in
                // unmanaged memory.
                IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
                try
                {
                    Marshal.StructureToPtr(fileInfo, pFile, false);
                    var data = new WINTRUST_DATA
                    {
                        cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)),
                        dwUIChoice = WTD_UI_NONE,
                        fdwRevocationChecks = WTD_REVOKE_WHOLECHAIN,
                        dwUnionChoice = WTD_CHOICE_FILE,
                        pFile = pFile,
                        dwStateAction = WTD_STATEACTION_IGNORE
                    };
                    // A status of zero means the signature is valid and trusted. Every other
                    // status counts as a failure.
                    return WinVerifyTrust(IntPtr.Zero, ActionGenericVerifyV2, ref data) == 0;
                }
                finally
                {
                    // DestroyStructure frees the unmanaged copy of the path string that
                    // StructureToPtr made. Only after that is the block itself freed.
                    Marshal.DestroyStructure(pFile, typeof(WINTRUST_FILE_INFO));
                    Marshal.FreeHGlobal(pFile);
                }
            }
        }
    }
}
