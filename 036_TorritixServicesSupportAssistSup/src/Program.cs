/*
 * Parses the command-line arguments, runs the deployment and turns the outcome into the process
 * exit code. The unhandled-exception hook is registered before anything else, so a failure outside
 * the try block still ends the process with Error (100). If argument parsing fails, Main returns
 * the code stored in ApplicationInfo and never creates a Deployment. An exception thrown by
 * StartDeployment is logged and mapped to Error.
 */
using System;
using System.Security.Principal;
using Torritix.Services.SupportAssist.SupportAssistDeployment.Utility;
using Logger = Torritix.Services.SupportAssist.Logger;
namespace Torritix.Services.SupportAssist.SupportAssistDeployment
{
    class Program
    {
        private static readonly Logger.ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(Deployment));

        static int Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += OnCurrentDomainUnhandledException;
            Logger.Info("CommandLineArguments :"+string.Join(",", args));
            ApplicationInfo.CommandLineArgs.Args = args;
            if (!ApplicationInfo.CommandLineArgs.InitializeArguments())
            {
                var returnCode = (int)ApplicationInfo.ExitCode;
                Logger.Info("Process completed and with : " + ApplicationInfo.ExitCode + " | " + returnCode);
                return returnCode;
            }

            Deployment deployment = new Deployment(new UtilityWrapper());

            try
            {
                deployment.StartDeployment();
                // On success, the result is whatever the deployment steps left in
                // ApplicationInfo.ExitCode, not a fixed Success value.
                return (int)ApplicationInfo.ExitCode;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while executing deployment steps" + ex.StackTrace);
                return (int)ApplicationConstant.ExitCode.Error;
            }
        }

        private static void OnCurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Logger.Error("Error occurred while executing deployment steps :" + e);
            // Environment.Exit ends the process at once with code 100, so the runtime's default
            // crash exit code is never reported.
            Environment.Exit((int)ApplicationConstant.ExitCode.Error);
        }

    }
}
