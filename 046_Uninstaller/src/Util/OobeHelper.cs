/*
 * Decides whether Windows OOBE has finished, which TelemetryHelper uses to decide whether to
 * enable telemetry. A QA marker file at a fixed path on C: forces the answer to false. Otherwise
 * kernel32's OOBEComplete supplies the answer. Every failure path returns true: a false return
 * from the call, the entry point missing on the running Windows version, or any other exception.
 */
using NLog;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Uninstaller.Telemetry;

// https://stackoverflow.com/questions/52104670/detect-whether-os-is-in-the-oobe-out-of-box-experience-phase
namespace Uninstaller.Util
{
    internal class OobeHelper
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool OOBEComplete(out bool oobeComplete);

        public static bool IsOobeComplete()
        {
            try
            {
                if (File.Exists("C:\\melvato_qa_oobe.test"))
                {
                    Log.Info("The QA test file {0} was found. Considering OOBE incomplete.", "C:\\melvato_qa_oobe.test");
                    return false;
                }
                
                if (OOBEComplete(out bool complete))
                {
                    return complete;
                }

                int error = Marshal.GetLastWin32Error();
                Log.Error("Could not determine OOBE mode. Windows error code {0}", error);
                return true;
            }
            catch (EntryPointNotFoundException)
            {
                Log.Info("OOBEComplete API not found in Kernel32. Operating system: {0}", Environment.OSVersion);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error attempting to determine OOBE completion");
                // When reached from TelemetryHelper's initialization, _enabled is not yet set, so
                // this record is dropped unless telemetry was enabled by an earlier call.
                TelemetryHelper.PushExceptionRecord(e, "Error attempting to determine OOBE completion");
                return true;
            }
        }
    }
}
