using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;

namespace eSupport.Common.Client.Core
{
    /// <summary>
    /// Class which contain helper methods used for code and certificate verification.
    /// It is basically a wrapper utility for winTrust.
    /// </summary>
    sealed class WinTrustHelper
    {
        //unmanaged constant for WINTRUST
        static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        const string WINTRUST_ACTION_GENERIC_VERIFY_V2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";

        /// <summary>
        /// Verification of signature embedded in a file, including certificate verification
        /// end to end
        /// </summary>
        /// <param name="fileName">Name of the file</param>
        /// <returns>True, if verification successful, else false or exception</returns>
        public static bool VerifyEmbeddedSignature(string fileName)
        {
            bool returnValue = false;

            using (WinTrustFileInfo FileInfo = new WinTrustFileInfo(fileName))
            {
                // The trust data is built from the file info, so this nesting disposes it before
                // the file info.
                using (WinTrustData WinTrustData = new WinTrustData(FileInfo))
                {
                    Guid actionId = new Guid(WINTRUST_ACTION_GENERIC_VERIFY_V2);

                    // Passing INVALID_HANDLE_VALUE as the window handle tells WinVerifyTrust there
                    // is no interactive user, so no trust dialog is shown.
                    WinVerifyTrustResult ret =
                        WinVerifyTrust(INVALID_HANDLE_VALUE, actionId, WinTrustData);
                    // Only an exact Success result counts as verified; every other code is treated
                    // as a failure.
                    returnValue = (ret == WinVerifyTrustResult.Success);

                    if (!returnValue)
                    {
                        // The result code is logged so the reason for a rejected file can be
                        // traced.
                        ErrorLog.WriteLog(String.Format("WinTrustHelper.VerifyEmbeddedSignature check failed for file {0} due to error code {1}", fileName, ret), false);
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Function is used to call into the WinTrust DLL
        /// </summary>
        [DllImport("wintrust.dll", EntryPoint = "WinVerifyTrust", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        static extern WinVerifyTrustResult WinVerifyTrust(
            [In()] IntPtr hwnd,
            [In(), MarshalAs(UnmanagedType.LPStruct)]
        Guid pgActionID,
            [In()]
        WinTrustData pWVTData);

        //Constructor is marked private as we do not need to create any objects of type WinTrustHelper
        private WinTrustHelper()
        {
        }
    }
}
