/*
 * Managed mirrors of the two structures WinVerifyTrust reads, laid out sequentially so the
 * marshaller copies their fields in declared order; the fields must keep that order and those
 * types to match the native layout. WinTrustFileInfo puts the path in COM task memory, and
 * WinTrustData copies the whole file info into a second COM block so the native structure can
 * point to it. Dispose and the finalizer free each block and zero its pointer, so a second call
 * does nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace eSupport.Common.Client.Core
{
    /// <summary>
    /// WINTRUST_FILE_INFO for WinVerifyTrust: the path of the file to check, held in unmanaged
    /// memory until disposed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal sealed class WinTrustFileInfo : IDisposable
    {
        /// <summary>
        /// Marshal.SizeOf gives the marshalled size, the size field the native structure begins
        /// with.
        /// </summary>
        private uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
        private IntPtr pszFilePath;
        private IntPtr hFile = IntPtr.Zero;
        private IntPtr pgKnownSubject = IntPtr.Zero;

        public WinTrustFileInfo(string filePath)
        {
            // A null-terminated UTF-16 copy, the wide-character path the native structure expects.
            pszFilePath = Marshal.StringToCoTaskMemUni(filePath);
        }

        ~WinTrustFileInfo()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both paths free only unmanaged memory, so the disposing flag is not checked.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (pszFilePath != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(pszFilePath);
                pszFilePath = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// WINTRUST_DATA for WinVerifyTrust: verify one file, no UI, no revocation check. It holds an
    /// unmanaged copy of the file info, so it must be disposed before that file info.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal sealed class WinTrustData : IDisposable
    {
        private uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData));
        private IntPtr PolicyCallbackData = IntPtr.Zero;
        private IntPtr SIPClientData = IntPtr.Zero;
        private WinTrustDataUIChoice UIChoice = WinTrustDataUIChoice.None;
        private WinTrustDataRevocationChecks RevocationChecks = WinTrustDataRevocationChecks.None;
        private WinTrustDataChoice UnionChoice = WinTrustDataChoice.File;
        private IntPtr FileInfoPtr;
        private WinTrustDataStateAction StateAction = WinTrustDataStateAction.Ignore;
        private IntPtr StateData = IntPtr.Zero;
        private IntPtr URLReference = IntPtr.Zero;
        private WinTrustDataProvFlags ProvFlags = WinTrustDataProvFlags.RevocationCheckChainExcludeRoot;
        private WinTrustDataUIContext UIContext = WinTrustDataUIContext.Execute;

        public WinTrustData(WinTrustFileInfo fileInfo)
        {
            FileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            // The copy takes the pointer value of pszFilePath, not the string itself, and false
            // means nothing at the new block is freed first.
            Marshal.StructureToPtr(fileInfo, FileInfoPtr, false);
        }

        ~WinTrustData()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose(bool disposing)
        {
            if (FileInfoPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(FileInfoPtr);
                FileInfoPtr = IntPtr.Zero;
            }
        }
    }
}
