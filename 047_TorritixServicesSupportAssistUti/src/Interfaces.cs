using System.Security.Principal;
namespace Torritix.Services.SupportAssist.UtilityFiles
{
    public interface IServiceWindowLauncher
    {
        bool LaunchUwpApp(string exePath, string arguments);

        bool LaunchTTK(string arguments);
    
        /// <summary>
        /// The parameter defaults to true, so callers that omit it get the closing behavior its
        /// name describes.
        /// </summary>
        WindowsIdentity GetImpersonatedIdentity(bool isUserTokenShallBeClosed = true);

        /// <summary>
        /// Results come back only through the out parameters; waitForExit and noWindow both default
        /// to true.
        /// </summary>
        bool LaunchProcessAndReadStdOutput(string exePath, string arguments, out string output, out string error, out string exitCode, out int errorCode, bool waitForExit = true, bool noWindow = true);

        /// <summary>
        /// Takes its inputs and outputs through one ILaunchProcessArguments object rather than
        /// separate out parameters.
        /// </summary>
        bool LaunchProcessAndReadStdOutputUI(ILaunchProcessArguments launchProcessArguments);

        bool CheckAdminPrivilegesToLaunchUI();

        void LaunchUWP(string packageFamilyName, string appId, string CmdLineArgs);
        /// <summary>
        /// Intialize a new process to execute the input executable.
        /// </summary>
        /// <param name="workingDirectory">The initial directory for the process.</param>
        /// <param name="fileName">The application or document to start.</param>
        /// <param name="arguments">The command-line arguments to use when starting the process.</param>
        /// <param name="waitForExit">Whether to wait for the process to exit.</param>
        /// <param name="runAs"></param>
        /// <returns>The exit code of the started process (valid only when wait for exit is true).</returns>
        int StartProcess(string workingDirectory, string fileName, string arguments, bool waitForExit = true, string runAs = null);

        //Checks whether the user has admin privileges to launch this current process
        bool CheckAdminPrivilegesForCurrentUser();

    }


    /// <summary>
    /// Output, Error, ExitCode and ErrorCode have setters, so one instance can both carry the
    /// request and receive the results.
    /// </summary>
    public interface ILaunchProcessArguments
    {
        string ExePath { get; set; }
        string Arguments { get; set; }
        string Output { get; set; }
        string Error { get; set; }
        /// <summary>
        /// ExitCode is a string while ErrorCode is an int, matching the out parameters of
        /// LaunchProcessAndReadStdOutput.
        /// </summary>
        string ExitCode { get; set; }
        int ErrorCode { get; set; }
        bool WaitForExit { get; set; }
        bool NoWindow { get; set; }

    }
    
}
