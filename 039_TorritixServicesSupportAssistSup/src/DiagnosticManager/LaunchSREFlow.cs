/*
 * Starts the SRE executable as one step in a chain of flow runners and records in shared app
 * settings whether SRE is running. ExecuteFlowStep first handles a cancelled scan or an SRE
 * instance that is already running; in both cases it marks the step completed and passes control
 * to the successor. Otherwise it registers an SREInit timeout with MessageTracker and then calls
 * LaunchSREProcess. That method finds SRE.exe, checks its certificate, builds quoted command-line
 * arguments and starts the process through ServiceWindowLauncher. Failures are reported through
 * AppErrorHandler.HandleError with numeric error codes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers;
using Unity;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.SecurityUtility;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager
{
    public class LaunchSREFlow : BaseFlowRunner, ILaunchSREFlow
    {
        /// <summary>
        /// One static logger is shared by every instance of this flow.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(LaunchSREFlow), "");
        /// <summary>
        /// The name has no extension because Process.GetProcessesByName matches process names
        /// without ".exe".
        /// </summary>
        private const string SREEXENAME = "Sre";
        /// <summary>
        /// Gets or sets Dependency Injection object of MessageTracker
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LaunchSREFlow"/> class. 
        /// </summary>
        public LaunchSREFlow()
        {
            // A new flow starts in the New state and is identified as the LaunchSRE step.
            FlowStatus = FlowExecutionStatus.New;
            FlowName = StepType.LaunchSRE;
        }

        /// <summary>
        /// Gets or sets name of the flow.
        /// </summary>
        public StepType FlowName { get; set; }

        /// <summary>
        /// Gets or sets execution status of the flow.
        /// </summary>
        public FlowExecutionStatus FlowStatus { get; set; }

        /// <summary>
        /// Gets or sets successor flow instance.
        /// </summary>
        public IFlowRunner Sucessor { get; set; }

        /// <summary>
        /// Gets or sets launch context.
        /// </summary>
        public LaunchContext LaunchContext { get; set; }

        /// <summary>
        /// Method to executes flow
        /// </summary>
        public void ExecuteFlowStep()
        {
            // Cancellation is checked before anything else, so no process is launched. The
            // successor still runs so the chain can finish.
            if (ScanningInfo.BaseInfo.IsCancelClicked)
            {
                LogInfo("Scan cancelled exiting from launching software scan process.");
                FlowStatus = FlowExecutionStatus.Completed;
                if (Sucessor != null)
                {
                    Sucessor.ExecuteFlowStep();
                }

                return;
            }

            // The flag is reset first so a true value from an earlier run does not survive when
            // neither branch below sets it again.
            ApplicationConfiguration.AppSettings.IsSRERunning = false;
            // Any count above zero, meaning one or more processes named Sre, counts as already
            // running.
            if (GetSREProcessCount() > 0)
            {
                LogInfo("SRE is running, Invoking PrepStep message.");
                ApplicationConfiguration.AppSettings.IsSRERunning = true;
                FlowStatus = FlowExecutionStatus.Completed;
                if (Sucessor != null)
                {
                    Sucessor.ExecuteFlowStep();
                }

                return;
            }

            LogInfo(string.Format("Running flow started for: {0}", FlowName));
            FlowStatus = FlowExecutionStatus.Running;
            // The timeout is registered before the launch so a slow SRE start can still be
            // reported. When the timeout fires, HandleTimeOutMessage reports error 20003.
            MessageTracker.Register(MessageTrackerTimeOutKey.SREInit, HandleTimeOutMessage, 120);
            LaunchSREProcess();
            // On this path the successor is not invoked, unlike the two early exits above.
            FlowStatus = FlowExecutionStatus.Completed;
            ApplicationConfiguration.AppSettings.IsSRERunning = true;
            LogInfo(string.Format("Running flow finished for: {0}", FlowName));
        }

        /// <summary>
        /// Launch SRE process
        /// </summary>
        private void LaunchSRE()
        {
            // Does the same running-process check as ExecuteFlowStep but leaves IsSRERunning
            // unchanged.
            if (GetSREProcessCount() > 0)
            {
                LogInfo("SRE is running, Invoking PrepStep message.");
                FlowStatus = FlowExecutionStatus.Completed;
                if (Sucessor != null)
                {
                    Sucessor.ExecuteFlowStep();
                }

                return;
            }

            LaunchSREProcess();
        }

        /// <summary>
        /// get sre process count
        /// </summary>
        /// <returns>number of process</returns>
        private int GetSREProcessCount()
        {
            // Returns the length of the matching process array, which is zero when no Sre process
            // exists.
            return Process.GetProcessesByName(SREEXENAME).Length;
        }

        /// <summary>
        /// Launch SRE process
        /// </summary>
        private void LaunchSREProcess()
        {
            try
            {
                // Get session signature from work flow engine
                string responseData = WorkflowEngineManager.SessionManager.GetSessionSignature(ClientSource.CUI);

                StringBuilder sbArguments = new StringBuilder();
                // Goes two levels up from the executing assembly's file. For example, X\A\B.dll
                // gives folder A, then X, so the working directory is X\SRE.
                string sreWorkingDirectory = System.IO.Path.Combine(Directory.GetParent(Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName).FullName, "SRE");
                string sreAssemblyPath = System.IO.Path.Combine(Directory.GetParent(Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName).FullName, "SRE");
                sreAssemblyPath = System.IO.Path.Combine(sreAssemblyPath, "SRE.exe");
                // If the executable is missing, error 20002 is reported and the method returns
                // without launching anything.
                if (!File.Exists(sreAssemblyPath))
                {
                    AppErrorHandler.HandleError("20002", true, new Exception("SRE Process path is not available"));
                    return;
                }

                // SRE.exe is started only if its signature and subject check passes. Otherwise
                // error 20001 is reported and the method returns.
                bool certificateValidationStatus = CertificateUtility.ValidateCertificateSignatureAndSubject(sreAssemblyPath, new List<string> { "Prinevo" });

                if (!certificateValidationStatus)
                {
                    AppErrorHandler.HandleError("20001", true, new Exception("Invalid certificate"));
                    return;
                }

                LogInfo("Launch sre process started from Path: " + sreAssemblyPath);

                string websocketUrl = @"127.0.0.1" + ":" + ApplicationConstant.WebSocketPort.ToString();

                //arg[0] language
                sbArguments.Append("\"en\"").Append(" ");
                //arg[1] certificate
                sbArguments.Append("\"" + CertificateUtility.GetCertificate() + "\"").Append(" ");
                //arg[2] websocket url
                sbArguments.Append("\"" + websocketUrl + "\"").Append(" ");
                //arg[3] session signature
                sbArguments.Append("\"" + responseData + "\"").Append(" ");
                // Fifth argument, the literal false. Every argument is wrapped in double quotes
                // and separated by a space, and this last one has no trailing space.
                sbArguments.Append("\"" + "false" + "\"");
                ServiceWindowLauncher launcher = new ServiceWindowLauncher();
                // The SRE folder is passed as the working directory together with the full
                // executable path and the built argument string.
                launcher.StartProcess(sreWorkingDirectory, sreAssemblyPath, sbArguments.ToString(), false, null);
                LogInfo("Sre process launched sucessfully.");
            }
            catch (Exception ex)
            {
                // Any exception during the session lookup, validation or launch is reported with
                // the same code, 20002, that is used for a missing file.
                AppErrorHandler.HandleError("20002", true, ex);
            }
        }

        /// <summary>
        /// Handle Timeout case
        /// </summary>
        private void HandleTimeOutMessage()
        {
            // Called by MessageTracker when the SREInit registration made in ExecuteFlowStep times
            // out.
            AppErrorHandler.HandleError("20003", true, new Exception("Progress Timeout"));
        }
    }
}
