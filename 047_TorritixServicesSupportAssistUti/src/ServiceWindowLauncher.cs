/*
 * Starts external programs and packaged apps for the service and reports the outcome without
 * throwing. All executable launches go through the private Start helper. It builds the
 * ProcessStartInfo and turns a launch exception into an error code plus a null process. The public
 * methods differ in window visibility, output redirection, waiting and shell verb. Packaged apps
 * skip Process and use the Windows application activation COM interface declared at the end. Both
 * admin checks test this process's own identity.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;
using Torritix.Services.SupportAssist.Logger;

namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// Starts processes for the service. It starts them as the service's own user with Process (the
    /// logged-on user's session is not entered); on failure errorCode holds the Win32 error of the start.
    /// </summary>
    public class ServiceWindowLauncher : IServiceWindowLauncher
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ServiceWindowLauncher), "");

        public bool LaunchProcessAndReadStdOutput(string exePath, string arguments, out string output, out string error, out string exitCode, out int errorCode, bool waitForExit = true, bool noWindow = true)
        {
            output = string.Empty;
            error = string.Empty;
            exitCode = string.Empty;
            // Redirection is tied to waitForExit, so output is captured only when the caller
            // waits. The folder of exePath becomes the working directory. Path.Combine in Start
            // leaves an absolute exePath unchanged.
            using (Process process = Start(Path.GetDirectoryName(exePath), exePath, arguments, noWindow, waitForExit, null, out errorCode))
            {
                if (process == null)
                {
                    // errorCode is a Win32 code, or an HRESULT for other failures; its system
                    // message becomes the error text.
                    error = new Win32Exception(errorCode).Message;
                    return false;
                }
                if (waitForExit)
                {
                    // Standard error is drained asynchronously while standard output is read to
                    // the end. This way a child that fills one pipe buffer cannot stall while the
                    // other is being read.
                    Task<string> errorText = process.StandardError.ReadToEndAsync();
                    output = process.StandardOutput.ReadToEnd();
                    error = errorText.Result;
                    process.WaitForExit();
                    exitCode = process.ExitCode.ToString();
                }
                // Without waiting, true only means the process started; output, error and exit
                // code stay empty. Disposing the Process object does not end the child.
                return true;
            }
        }

        public bool LaunchProcessAndReadStdOutputUI(ILaunchProcessArguments launchProcessArguments)
        {
            string output, error, exitCode;
            int errorCode;
            // The out-parameter overload does the work, and its results are copied back onto the
            // argument object. ErrorCode is 0 after a successful start.
            bool result = LaunchProcessAndReadStdOutput(launchProcessArguments.ExePath, launchProcessArguments.Arguments, out output, out error, out exitCode, out errorCode,
                launchProcessArguments.WaitForExit, launchProcessArguments.NoWindow);
            launchProcessArguments.Output = output;
            launchProcessArguments.Error = error;
            launchProcessArguments.ExitCode = exitCode;
            launchProcessArguments.ErrorCode = errorCode;
            return result;
        }

        public int StartProcess(string workingDirectory, string fileName, string arguments, bool waitForExit = true, string runAs = null)
        {
            int errorCode;
            // A non-null runAs becomes the shell verb, which switches Start to ShellExecute.
            // Output is never redirected here.
            using (Process process = Start(workingDirectory, fileName, arguments, true, false, runAs, out errorCode))
            {
                if (process == null)
                {
                    // Returns -1 when the start failed and 0 when not waiting; otherwise it
                    // returns the child's own exit code.
                    return -1;
                }
                if (!waitForExit)
                {
                    return 0;
                }
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public bool LaunchUwpApp(string exePath, string arguments)
        {
            int errorCode;
            // The window is shown, nothing is redirected and nothing waits, so this is true as
            // soon as the process starts.
            using (Process process = Start(Path.GetDirectoryName(exePath), exePath, arguments, false, false, null, out errorCode))
            {
                return process != null;
            }
        }

        /// <summary>
        /// Starts the technician toolkit installed with the agent.
        /// </summary>
        public bool LaunchTTK(string arguments)
        {
            // Removing "(x86)" and trimming maps the 32-bit Program Files path to the native one.
            // For example, "C:\Program Files (x86)" becomes "C:\Program Files"; a 64-bit path has
            // nothing to remove.
            string toolkit = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace("(x86)", "").Trim(),
                "Torritix", "SupportAssistAgent", "TechnicianToolkit", "TechnicianToolkit.exe");
            return LaunchUwpApp(toolkit, arguments);
        }

        /// <summary>
        /// Activates a packaged (UWP) app by its application user model id with the given arguments.
        /// </summary>
        public void LaunchUWP(string packageFamilyName, string appId, string CmdLineArgs)
        {
            try
            {
                uint processId;
                var manager = (IApplicationActivationManager)new ApplicationActivationManager();
                // The application user model id is the family name and app id joined by '!', and
                // options 0 requests a default activation.
                manager.ActivateApplication(packageFamilyName + "!" + appId, CmdLineArgs, 0, out processId);
                Logger.Info(string.Format("Launched UWP app {0}!{1}, process {2}", packageFamilyName, appId, processId));
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error occurred while launching UWP app {0}!{1}", packageFamilyName, appId), ex);
            }
        }

        /// <summary>
        /// The identity processes are started as (this process's own).
        /// </summary>
        public WindowsIdentity GetImpersonatedIdentity(bool isUserTokenShallBeClosed = true)
        {
            try
            {
                return WindowsIdentity.GetCurrent();
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while getting the user identity", ex);
                // A null identity makes CheckAdminPrivilegesToLaunchUI return false through
                // IsAdministrator.
                return null;
            }
        }

        public bool CheckAdminPrivilegesToLaunchUI()
        {
            return IsAdministrator(GetImpersonatedIdentity());
        }

        public bool CheckAdminPrivilegesForCurrentUser()
        {
            return IsAdministrator(WindowsIdentity.GetCurrent());
        }

        private static bool IsAdministrator(WindowsIdentity identity)
        {
            return identity != null && new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }

        private static Process Start(string workingDirectory, string fileName, string arguments, bool noWindow, bool redirect, string verb, out int errorCode)
        {
            errorCode = 0;
            // ShellExecute is used only when a verb is given, because redirection requires it to
            // be off. Callers here never combine a verb with redirection.
            var startInfo = new ProcessStartInfo
            {
                FileName = string.IsNullOrEmpty(workingDirectory) ? fileName : Path.Combine(workingDirectory, fileName),
                Arguments = arguments ?? string.Empty,
                WorkingDirectory = workingDirectory ?? string.Empty,
                CreateNoWindow = noWindow,
                UseShellExecute = !string.IsNullOrEmpty(verb),
                Verb = verb ?? string.Empty,
                RedirectStandardOutput = redirect,
                RedirectStandardError = redirect
            };
            try
            {
                return Process.Start(startInfo);
            }
            catch (Win32Exception ex)
            {
                errorCode = ex.NativeErrorCode;
                Logger.Error(string.Format("Unable to start {0}: {1}", startInfo.FileName, ex.Message));
            }
            catch (Exception ex)
            {
                // Failures other than Win32 ones report the exception's HRESULT instead.
                errorCode = Marshal.GetHRForException(ex);
                Logger.Error(string.Format("Unable to start {0}", startInfo.FileName), ex);
            }
            return null;
        }

        /// <summary>
        /// Casting a new ApplicationActivationManager to this interface makes the runtime query the
        /// COM class for it.
        /// </summary>
        [ComImport, Guid("2e941141-7f97-4756-ba1d-9decde894a3d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IApplicationActivationManager
        {
            void ActivateApplication([MarshalAs(UnmanagedType.LPWStr)] string appUserModelId, [MarshalAs(UnmanagedType.LPWStr)] string arguments, int options, out uint processId);
        }

        [ComImport, Guid("45BA127D-10A8-46EA-8AB7-56EA9078943C")]
        private class ApplicationActivationManager
        {
        }
    }
}
