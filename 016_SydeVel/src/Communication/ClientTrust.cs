/*
 * Gathers the Windows checks on the process at the other end of the named pipe and on signed files
 * and certificates. WinTrust verifies a file's Authenticode signature before reading its signer
 * certificate. Security follows a client's process id to its token and accepts the client only
 * when the token is elevated. PipeHash derives a pipe-name part from the service's own path, and
 * ContentValidationUtility lists or searches certificate stores. Windows handles and unmanaged
 * memory are released in finally blocks, and Security and the store helpers turn exceptions into
 * Error values or empty results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Communication
{
    /// <summary>Windows' named pipe client process id.</summary>
    internal static class InteropWithKernel32
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool GetNamedPipeClientProcessId(IntPtr pipe, ref uint clientProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr OpenProcess(uint desiredAccess, bool inheritHandle, uint processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool GetTokenInformation(IntPtr tokenHandle, int tokenInformationClass, out uint tokenInformation, uint tokenInformationLength, out uint returnLength);

        /// <summary>
        /// Standard Windows values: the access right that allows opening a process's token, the
        /// right to read a token, and the information class whose answer is a single DWORD that is
        /// nonzero when the token is elevated.
        /// </summary>
        internal const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
        internal const uint TOKEN_QUERY = 0x0008;
        internal const int TokenElevation = 20;
    }

    /// <summary>The Authenticode signature of a file, verified by Windows' WinVerifyTrust.</summary>
    internal static class WinTrust
    {
        /// <summary>
        /// The action id handed to WinVerifyTrust, choosing the generic Authenticode verification
        /// policy.
        /// </summary>
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// Mirrors the Windows WINTRUST_FILE_INFO layout; cbStruct carries its own marshaled size,
        /// and the handle and subject pointers stay zero so Windows opens the file by its path.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private sealed class WinTrustFileInfo
        {
            internal uint cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
            internal string pcwszFilePath;
            internal IntPtr hFile = IntPtr.Zero;
            internal IntPtr pgKnownSubject = IntPtr.Zero;
        }

        /// <summary>
        /// Mirrors the Windows WINTRUST_DATA layout, set up for one file check without UI;
        /// dwStateAction 0 keeps no verification state, so no second call is needed to release any.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private sealed class WinTrustData
        {
            internal uint cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustData));
            internal IntPtr pPolicyCallbackData = IntPtr.Zero;
            internal IntPtr pSIPClientData = IntPtr.Zero;
            internal uint dwUIChoice = 2;            // no UI
            internal uint fdwRevocationChecks = 0;   // none
            internal uint dwUnionChoice = 1;         // a file
            internal IntPtr pFile;
            internal uint dwStateAction = 0;
            internal IntPtr hWVTStateData = IntPtr.Zero;
            internal IntPtr pwszURLReference = IntPtr.Zero;
            internal uint dwProvFlags = 0x00000010;  // revocation check none
            internal uint dwUIContext = 0;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern uint WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, WinTrustData pWVTData);

        /// <summary>
        /// The signing certificates of the file with the time to check them at, when Windows finds
        /// its signature valid (the file unchanged since signed); none otherwise.
        /// </summary>
        internal static IEnumerable<KeyValuePair<X509Certificate2, DateTime>> LoadCertificates(string file)
        {
            // WinTrustData reaches the file info only through a raw pointer, so the struct is
            // copied into unmanaged memory that must outlive the WinVerifyTrust call and is freed
            // only after that call returns.
            var fileInfo = new WinTrustFileInfo { pcwszFilePath = file };
            IntPtr fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            try
            {
                Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
                // A window handle of -1 tells WinVerifyTrust there is no interactive user; a
                // result of zero means the signature verified and the file is unchanged since it
                // was signed.
                uint result = WinVerifyTrust(new IntPtr(-1), WINTRUST_ACTION_GENERIC_VERIFY_V2, new WinTrustData { pFile = fileInfoPtr });
                // Any other result is logged as eight hex digits and gives an empty sequence, so
                // callers find no certificate to check.
                if (result != 0)
                {
                    Logger.Log.Info("The signature of '{0}' is not valid: 0x{1:X8}", file, result);
                    return new KeyValuePair<X509Certificate2, DateTime>[0];
                }
            }
            finally
            {
                Marshal.FreeHGlobal(fileInfoPtr);
            }
            // Reached only after a successful verification; the signer certificate is read from
            // the file's embedded signature and paired with the current time as the moment to
            // check it at, giving exactly one entry.
            var signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(file));
            return new[] { new KeyValuePair<X509Certificate2, DateTime>(signer, DateTime.Now) };
        }
    }

    /// <summary>The integrity of the connecting client process.</summary>
    internal static class Security
    {
        /// <summary>Ok when the client process runs elevated; an error text otherwise (or when it cannot be told).</summary>
        internal static FSharpResult<Unit, string> clientProcessIntegrityCheck(NamedPipeServerStream pipeServer, NLog.Logger log)
        {
            // The catch turns any exception, from the pid lookup or the Windows calls, into a
            // logged Error, so the caller gets a refusal instead of an exception.
            try
            {
                FSharpOption<uint> pid = NamedPipeServer.getClientProcessIdFromNamedPipe(pipeServer);
                // An F# None arrives here as null.
                if (pid == null)
                {
                    return FSharpResult<Unit, string>.NewError("Could not get the process id of the connecting client");
                }
                // Limited query access is the right OpenProcessToken needs on the process handle.
                IntPtr process = InteropWithKernel32.OpenProcess(InteropWithKernel32.PROCESS_QUERY_LIMITED_INFORMATION, false, pid.Value);
                if (process == IntPtr.Zero)
                {
                    return FSharpResult<Unit, string>.NewError("Could not open the connecting client process");
                }
                // The nested try/finally blocks close the token and then the process handle on
                // every return path, including the early Error returns.
                try
                {
                    if (!InteropWithKernel32.OpenProcessToken(process, InteropWithKernel32.TOKEN_QUERY, out IntPtr token))
                    {
                        return FSharpResult<Unit, string>.NewError("Could not open the token of the connecting client process");
                    }
                    try
                    {
                        // The output buffer is one uint, the size of the elevation answer; if the
                        // call fails, elevated is false, so an unreadable token counts as not
                        // elevated.
                        bool elevated = InteropWithKernel32.GetTokenInformation(token, InteropWithKernel32.TokenElevation, out uint elevation, sizeof(uint), out uint _) && elevation != 0;
                        log.Debug("Client process {0} elevated: {1}", pid.Value, elevated);
                        // Unit's only value is null in F#, so Ok(null) is the success result.
                        return elevated ? FSharpResult<Unit, string>.NewOk(null) : FSharpResult<Unit, string>.NewError("The connecting client process is not elevated");
                    }
                    finally
                    {
                        InteropWithKernel32.CloseHandle(token);
                    }
                }
                finally
                {
                    InteropWithKernel32.CloseHandle(process);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "Client process integrity check failed");
                return FSharpResult<Unit, string>.NewError("Client process integrity check failed");
            }
        }
    }

    /// <summary>The name part of the DPM pipe: the SHA-1 of the service's program path.</summary>
    internal static class PipeHash
    {
        /// <summary>
        /// Hashes the entry assembly's path, or the base directory when there is no entry assembly,
        /// upper-cased first so paths differing only in letter case give the same name; the 20-byte
        /// SHA-1 becomes 40 upper-case hex digits once BitConverter's dashes are removed, for
        /// example "AB-12-..." turns into "AB12...".
        /// </summary>
        internal static string hashPathSHA1()
        {
            string path = System.Reflection.Assembly.GetEntryAssembly()?.Location ?? AppDomain.CurrentDomain.BaseDirectory;
            using (var sha1 = SHA1.Create())
            {
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(path.ToUpperInvariant()));
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }
    }

    public static partial class NamedPipeServer
    {
        /// <summary>The executable of the process at the other end of the pipe; None when it cannot be found.</summary>
        internal static FSharpOption<string> getClientFilePathFromNamedPipe(NamedPipeServerStream pipeServer)
        {
            // Uses the same pid lookup as the integrity check; returning null gives F# None, both
            // when the lookup finds no pid and when the steps below fail.
            FSharpOption<uint> pid = getClientProcessIdFromNamedPipe(pipeServer);
            if (pid == null)
            {
                return null;
            }
            try
            {
                // The pid is cast to int for Process; GetProcessById or MainModule throw when the
                // process has exited or cannot be read, and that case is logged at Debug and ends
                // as None.
                return FSharpOption<string>.Some(Process.GetProcessById((int)pid.Value).MainModule.FileName);
            }
            catch (Exception ex)
            {
                Logger.Log.Debug(ex, "Could not get the executable of process {0}", pid.Value);
                return null;
            }
        }

        /// <summary>
        /// Logs the failure and returns the async builder's Zero, a computation that completes with
        /// unit, so the error is not rethrown from here.
        /// </summary>
        internal static FSharpAsync<Unit> handleDpmAuthenticationError(Exception ex)
        {
            Logger.Log.Error(ex, "DPM authentication failed");
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
    }
}

namespace Common.Utilities.FileValidation
{
    /// <summary>Certificates of the machine's (or user's) named certificate stores.</summary>
    public static class ContentValidationUtility
    {
        /// <summary>
        /// OpenExistingOnly keeps a missing store from being created; any failure is logged as a
        /// warning and the list is returned with what was collected before it, empty when the store
        /// could not be opened.
        /// </summary>
        public static List<X509Certificate2> LoadCertificatesFromStore(string storeName, StoreLocation location, NLog.Logger log)
        {
            var certificates = new List<X509Certificate2>();
            try
            {
                using (var store = new X509Store(storeName, location))
                {
                    store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                    foreach (X509Certificate2 certificate in store.Certificates)
                    {
                        certificates.Add(certificate);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Could not open the certificate store '{0}' ({1})", storeName, location);
            }
            return certificates;
        }

        /// <summary>Whether the store holds this certificate (same thumbprint).</summary>
        public static bool FindCertificateInStore(string storeName, StoreLocation location, X509Certificate2 certificate, NLog.Logger log)
        {
            // Reloads the whole store on every call and compares thumbprints ignoring letter case;
            // a store that cannot be opened yields false.
            foreach (X509Certificate2 stored in LoadCertificatesFromStore(storeName, location, log))
            {
                if (string.Equals(stored.Thumbprint, certificate.Thumbprint, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
