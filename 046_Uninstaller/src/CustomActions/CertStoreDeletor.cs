/*
 * Removes a named system certificate store as an uninstall custom action. DeletePcdStore wraps
 * TryDeleteStore so that any exception is logged, sent to telemetry as an exception record and
 * turned into false. TryDeleteStore calls the crypt32 unregister function and returns true when it
 * succeeds or when Windows reports the store as not found. Any other failure is logged with its
 * Windows error code, recorded as an uninstall failure, and returns false.
 */
using NLog;
using System;
using System.Runtime.InteropServices;
using Uninstaller.Telemetry;
using Uninstaller.Util;

namespace Uninstaller.CustomActions
{
    internal class CertStoreDeletor
    {
        /// <summary>
        /// SetLastError lets TryDeleteStore read the failure reason with Marshal.GetLastWin32Error
        /// right after a false return.
        /// </summary>
        [DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool CertUnregisterSystemStore(string systemStore, uint flags);

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        private const string PcdStoreName = "PelviMex, Inc.";

        [CustomAction]
        public static bool DeletePcdStore(UninstallerInfo info)
        {
            try
            {
                return TryDeleteStore();
            }
            catch (Exception e)
            {
                string details = "Error deleting store '" + PcdStoreName + "'";
                Log.Error(e, details);
                TelemetryHelper.PushExceptionRecord(e, details);
            }

            return false;
        }

        // Remove the certificate store
        private static bool TryDeleteStore()
        {
            const uint ccerCertStoreDeleteSystemStore = 0x00020010;

            if (CertUnregisterSystemStore(PcdStoreName, ccerCertStoreDeleteSystemStore))
            {
                return true;
            }

            int errorCode = Marshal.GetLastWin32Error();
            const uint errorFileNotFound = 2;
            // A store that is already gone counts as success, so a repeated uninstall does not
            // report a failure for it.
            if (errorCode == errorFileNotFound)
            {
                Log.Warn("The store '{0}' was not found. Was it previously deleted?", PcdStoreName);
                return true;
            }

            string details = string.Format("Error deleting store '{0}'. Windows error code {1}", PcdStoreName,
                errorCode);

            Log.Error(details);
            TelemetryHelper.PushUninstallRecord(TelemetryEvent.FailureRunUninstall, details);
            return false;
        }
    }
}
