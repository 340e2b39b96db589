/*
 * Answers browser-side requests for system information, hardware and software diagnosis, software
 * fixes, scan cancellation and installer runs, and formats every reply through resource templates.
 * Diagnosis-style requests are sent to a core process as message objects; the calling thread then
 * blocks on the single shared AutoResetEvent until a response handler stores the reply in
 * ResponseMessage or ErrorDetails and signals it. Installation either launches the installer
 * executable or monitors an installer that is already running, through a WMI process-stop watcher
 * or by polling. The installer's exit code is then mapped to a reduced set of status codes. State
 * set by one call, such as _processId, ProcessID, saLauncherReturnCode, ResponseMessage and
 * errorLog, lives on the instance and is read by later steps, so calls on one instance are
 * expected to run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Timers;
using Torritix.Services.SupportAssist.DetectAdminService.Properties;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.SecurityUtility;
using eSupport.Common.Client.Core;
using eSupport.Common.Client.Service.Core;
using Unity;
using Microsoft.Win32;
using Torritix.Services.SupportAssist.DetectAdminService.Helper;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;

namespace Torritix.Services.SupportAssist.DetectAdminService.Diagnostics
{
    /// <summary>
    /// Facilitates Diagnostics operation
    /// </summary>
    public class DiagnosticWrapper : IDiagnosticsWrapper
    {
        #region Private Fields
        /// <summary>
        /// Per-instance logger whose accumulated text, read through GetLogMessage, is embedded in
        /// nearly every reply template built below.
        /// </summary>
        private ILogger _logger = null;
        /// <summary>
        /// Browser process id, set by PerformInstallation and StartDiagnosisFlow before it is
        /// formatted into diagnosis argument strings by CheckComponent.
        /// </summary>
        private long _processId;
        /// <summary>
        /// Installer exit code shared between TriggerInstaller, the WMI stop handler and
        /// InstallationMonitorForNonAdmin; whichever of them runs last decides the code that is
        /// reported.
        /// </summary>
        private int saLauncherReturnCode;
        /// <summary>
        /// Static, so the service-start object resolved by one instance stays in place for all
        /// instances until the next resolution replaces it.
        /// </summary>
        private static IServiceStart ServiceStart { get; set; }
        /// <summary>
        /// ESupport Retry Timer.
        /// </summary>
        public System.Timers.Timer EsupportTimer { get; set; }
        /// <summary>
        /// Id of the running installer process; the stop-event handler compares each stopped
        /// process against it.
        /// </summary>
        public int ProcessID { get; set; }
        public int RetryCount { get; set; }
        /// <summary>
        /// WMI query that raises an event for every process stop on the machine; the handler
        /// filters the events down to ProcessID.
        /// </summary>
        private ManagementEventWatcher processStopEvent = new ManagementEventWatcher("SELECT * FROM Win32_ProcessStopTrace");
        /// <summary>
        /// One auto-reset event serves every wait in this class. A Set that arrives while nobody
        /// waits stays signalled and releases the next WaitOne at once, so handlers must be
        /// attached only around their own wait.
        /// </summary>
        private AutoResetEvent waitHandle = new AutoResetEvent(false);
        /// <summary>
        /// Collects installer-flow messages across calls; PerformInstallation writes its whole
        /// content out, and nothing here clears it.
        /// </summary>
        private StringBuilder errorLog = new StringBuilder();
        /// <summary>
        /// Property holding the Response message
        /// </summary>
        public Dictionary<string, object> ResponseMessage { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Property holding error message.
        /// </summary>
        public ErrorDetails ErrorDetails { get; set; } = new ErrorDetails();

        /// <summary>
        /// PCD command version.
        /// </summary>
        public string PCDCommandVersion { get; set; } = "3";
        /// <summary>
        /// Static logger shared by all instances and passed to DSDLogger.Instance for the trace
        /// lines written throughout the class.
        /// </summary>
        private static readonly Torritix.Services.SupportAssist.Logger.ILogger SALogger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(DiagnosticWrapper), "");
        #endregion

        #region Constructor

        /// <summary>
        /// Public constructor; GetDiagnostics below gives an equivalent instance through the
        /// private overload.
        /// </summary>
        public DiagnosticWrapper()
        {
            _logger = Logger.GetLogger();
        }

        private DiagnosticWrapper(ILogger pLogger)
        {
            _logger = pLogger;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Factory that returns the interface type while keeping the logger-injecting constructor
        /// private.
        /// </summary>
        public static IDiagnosticsWrapper GetDiagnostics()
        {
            return new DiagnosticWrapper(Logger.GetLogger());
        }

        /// <summary>
        /// Gets Alerts and notifications
        /// </summary>
        /// <param name="lang"></param>
        /// <returns></returns>
        public string GetAlertsAndNotifications(string lang)
        {
            // The status slot is always "0" here and the first template slot is null, because no
            // process is run; only the formatted argument string varies with lang.
            int inv = 0;
            string arguments = string.Format(Resources.ArgumentsForAlertsAndNotifications, lang, PCDCommandVersion);
            return string.Format(Resources.AlertAndNotificationsResponse, null, inv.ToString(), _logger.GetLogMessage(), arguments);
        }

        /// <summary>
        /// Gets System Information.
        /// </summary>
        /// <param name="lang"></param>
        /// <returns></returns>
        public string GetSystemInfoWithAppCrashInfo(string lang)
        {
            int inv = 0;
            string arguments = string.Format(Resources.ArgumentsForSystemInfoWithAppCrash, lang, PCDCommandVersion);
            return string.Format(Resources.SysInfoResponse, null, inv.ToString(), _logger.GetLogMessage(), arguments);
        }

        /// <summary>
        /// Checks the component to be used for HardwareDiagnosis/SoftwareDiagnosis/HardwareSoftwareDiagnosis
        /// </summary>
        /// <param name="strHardware"></param>
        /// <param name="strSoftware"></param>
        /// <returns></returns>
        private string CheckComponent(string strHardware, string strSoftware, string language)
        {
            // Stays empty when both category strings are empty, so the caller then passes an empty
            // argument string along.
            string arguments = string.Empty;

            // Chooses a template by which categories are non-empty. For example, "Battery" and ""
            // select the hardware-only template with the values ("Battery", _processId, language,
            // "3"); non-empty values for both select the combined template, which receives five
            // values.
            if ((strHardware.Length != 0) && (strSoftware.Length != 0))
            {
                arguments = string.Format(Resources.ArgumentsForHardwareSoftwareDiagnosis, new object[]
                {
                    strHardware,
                    strSoftware,
                    _processId,
                    language,
                    PCDCommandVersion
                });
            }
            else if (strHardware.Length != 0)
            {
                arguments = string.Format(Resources.ArgumentsForHardwareDiagnosis, new object[]
                {
                    strHardware,
                    _processId,
                    language,
                    PCDCommandVersion
                });
            }
            else if (strSoftware.Length != 0)
            {
                arguments = string.Format(Resources.ArgumentsForSoftwareDiagnosis, new object[]
                {
                    strSoftware,
                    _processId,
                    language,
                    PCDCommandVersion
                });
            }

            return arguments;
        }

        /// <summary>
        /// Launches the SupportAssist Diagnostics Application with the passed arguments.
        /// </summary>
        /// <param name="myApplication"></param>
        /// <param name="arguments"></param>
        private void RunApp(string myApplication, string arguments, out int retCode, bool isInstallerAdmin= true)
        {
            // Admin path: runs with captured output through RunAppWithOutput and discards the
            // output and error text, keeping only the exit code.
            if (isInstallerAdmin)
            {
                string xmlString;
                string errInfo;
                RunAppWithOutput(myApplication, arguments, out retCode, out xmlString, out errInfo);
                return;
            }
            
            // Non-admin path: hands the executable and arguments to the launcher with the "runAs"
            // string and takes the launcher's return value as the exit code.
            ServiceWindowLauncher launcher = new ServiceWindowLauncher();
            retCode = launcher.StartProcess(null, myApplication, arguments,true,"runAs");
        }

        private void RunAppWithOutput( string myApplication, string arguments, out int retCode, out string xmlString, out string errorInfo)
        {
            DSDLogger.Instance.Info(SALogger, " RunAppWithOutput : myApplication name is " + myApplication);
            string pathName = string.Empty;
            // Sentinel kept when nothing sets an exit code: an empty directory part, a launch
            // exception, or an empty ExitCode. For example, a bare "app.exe" yields "" from
            // GetDirectoryName, so the method returns -100001 at once.
            retCode = -100001;
            xmlString = string.Empty;
            errorInfo = string.Empty;

            string dirPath = Path.GetDirectoryName(myApplication);

            if (string.IsNullOrEmpty(dirPath))
            {
                DSDLogger.Instance.Info(SALogger, " RunAppWithOutput : current directory is null");
                return;
            }

            pathName = myApplication;

            if (string.IsNullOrEmpty(pathName))
            {
                DSDLogger.Instance.Info(SALogger, "RunAppWithOutput : current app is null");
                return;
            }

            try
            {
                ServiceWindowLauncher objLauncher = new ServiceWindowLauncher();
                ILaunchProcessArguments argument = new LaunchProcessArguments();

                // The process is launched only if the executable passes the signature and subject
                // check; when the check fails, the lines after the block still copy whatever
                // Error, Output and ExitCode the argument object holds.
                if (CertificateUtility.ValidateCertificateSignatureAndSubject(pathName))
                {
                    argument.ExePath = pathName;
                    // A leading space is put before the caller's arguments, so "esupport" is
                    // passed as " esupport".
                    argument.Arguments = string.Format(" {0}", arguments);
                    objLauncher.LaunchProcessAndReadStdOutputUI(argument);
                }
                _logger.LogMessage(argument.Error);
                DSDLogger.Instance.Info(SALogger, argument.Error);
                xmlString = argument.Output;
                errorInfo = argument.Error;
                // A non-numeric exit-code string throws FormatException inside the try; the catch
                // then records the message and retCode keeps -100001.
                if (!string.IsNullOrEmpty(argument.ExitCode))
                {
                    retCode =Convert.ToInt32(argument.ExitCode);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown: the message becomes errorInfo and is logged through
                // the error02 template with the application path.
                errorInfo = ex.Message;
                _logger.LogMessage(string.Format(Resources.error02, myApplication, errorInfo));
                DSDLogger.Instance.Info(SALogger, string.Format(Resources.error02, myApplication, errorInfo));
            }
        }

        /// <summary>
        /// Execute Tips
        /// </summary>
        /// <param name="tipGuid"></param>
        /// <returns></returns>
        public string ExecuteTip(string tipGuid)
        {
            // The argument string is built only for the log line; the reply is a fixed JSON
            // literal whatever tipGuid holds.
            string arguments = string.Format(Resources.ArgumentsForExecuteTip, tipGuid, PCDCommandVersion);
            DSDLogger.Instance.Info(SALogger, "Running ExecuteTip with arguments " + arguments);
            return "{\"TipData\" : \"\" }";
        }

        /// <summary>
        /// Launches core application
        /// </summary>
        /// <param name="tool"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public string LaunchTool(string tool, string language)
        {
            // As with ExecuteTip, the formatted arguments only reach the log, and the reply is a
            // constant JSON literal.
            string arguments = string.Format(Resources.ArgumentsForLaunchTool, tool, language, PCDCommandVersion);
            DSDLogger.Instance.Info(SALogger, "Running LaunchTool with arguments " + arguments);
            return "{ \"Launch\" : \" Done \" }";
        }

        /// <summary>
        /// Reboot the system
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        public string RebootSystem(string sessionId)
        {
            // The session id only shapes the logged argument string; the returned JSON literal is
            // fixed.
            string arguments = string.Format(Resources.ArgumentsForReboot, sessionId, PCDCommandVersion);
            DSDLogger.Instance.Info(SALogger, "Running RebootSystem with arguments " + arguments);
            return "{ \"Reboot\" : \" Done \" }";
        }

        /// <summary>
        /// This function will trigger the installer.
        /// Once installed SA, it will automatically run the diagnosis part
        /// where the system will be diagnosed.
        /// </summary>
        /// <param name="browserPId">Browser PID</param>
        public string PerformInstallation(long browserPId)
        {
            // Stores the browser id before the install flow, since CheckComponent formats it into
            // later diagnosis arguments.
            _processId = browserPId;
           string strRetStatus = InstallOrUpdateSupportAssist();
            _logger.LogMessage(Resources.LogMsg12);
            DSDLogger.Instance.Info(SALogger, string.Format(Resources.LogMsg9, browserPId));
            // Flushes every message collected in errorLog so far, including those from earlier
            // calls on this instance.
            ErrorLog.WriteLog(errorLog.ToString(),false);
            return strRetStatus;
        }

        private string InstallOrUpdateSupportAssist()
        {
            string strRetStatus = string.Empty;
            try
            {
                // Three outcomes: full package present gives NoUpdate; an installer already
                // running is monitored; otherwise a fresh installer is triggered.
                if (!ApplicationConstant.IsFullPackageInstalled)
                {
                    DSDLogger.Instance.Info(SALogger, "Full package is not installed completly.");
                    // GetProcessesByName returns an empty array rather than null when nothing
                    // matches, so the Length test decides the branch.
                    Process[] processes = Process.GetProcessesByName("SupportAssistInstaller");
                    if (processes != null && processes.Length > 0)
                    {
                        // With several matching processes, only the first one returned is watched.
                        ProcessID = processes.FirstOrDefault().Id;
                        // The helper executable is looked up next to this assembly; if its
                        // signature check fails, nothing else runs and strRetStatus stays the
                        // empty string.
                        string filename = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FileDialogHelper.exe");
                        if (CertificateUtility.ValidateCertificateSignatureAndSubject(filename))
                        {
                            DSDLogger.Instance.Debug(SALogger, "Installer Executable path is :" + filename);
                            int retCode = 0;
                            ServiceWindowLauncher launcher = new ServiceWindowLauncher();
                            // With admin rights the exit code can be captured through WMI; without
                            // them the flow falls back to polling by process name.
                            bool isAdmin = launcher.CheckAdminPrivilegesToLaunchUI();
                            if (isAdmin)
                            {
                                // Asks the helper to bring the installer window to the front; the
                                // helper's own exit code, in retCode, is not used afterwards.
                                RunApp(filename, "BringWindowToFront", out retCode, true);

                                // The handler is attached before the watcher starts, so no
                                // matching stop event is delivered without a subscriber.
                                processStopEvent.EventArrived += new EventArrivedEventHandler(processStopEvent_EventArrived);
                                processStopEvent.Start();

                                // Blocks with no timeout until the watched installer exits; if the
                                // stop event never matches ProcessID this call does not return.
                                // An installer that exited before the watcher started is not waited on.
                                bool installerRunning = Process.GetProcessesByName("SupportAssistInstaller").Any(p => p.Id == ProcessID);
                                // When the installer is still listed, the wait has no timeout and
                                // continues until the handler signals; otherwise WaitOne(0) only
                                // checks whether a signal is already pending.
                                bool stopSeen = installerRunning ? waitHandle.WaitOne() : waitHandle.WaitOne(0);

                                // Removing a newly created delegate works because delegate
                                // equality compares target and method, so this detaches the
                                // handler added above.
                                processStopEvent.EventArrived -= new EventArrivedEventHandler(processStopEvent_EventArrived);
                                // A seen stop event means the handler stored the exit code in
                                // saLauncherReturnCode, which is then mapped; otherwise the code
                                // is decided by polling and bootstrapper presence.
                                strRetStatus = stopSeen ? InstallationReturnCode(saLauncherReturnCode) : InstallationMonitorForNonAdmin();
                            }
                            else
                            {
                                strRetStatus = InstallationMonitorForNonAdmin();
                            }
                        }
                    }
                    else
                    {
                        ServiceWindowLauncher launcher = new ServiceWindowLauncher();
                        bool isAdmin = launcher.CheckAdminPrivilegesToLaunchUI();
                        strRetStatus = TriggerInstaller(isAdmin);
                    }
                }
                else
                {
                    // Already-installed case: NoUpdate is reported directly, without running the
                    // mapping in InstallationReturnCode.
                    saLauncherReturnCode = (int)ApplicationConstant.ExitCode.NoUpdate;
                    DSDLogger.Instance.Info(SALogger, "No Update Found");
                    errorLog.Append("No Update Found ");
                    // The log text is adapted for the template: colons become hyphens, then "||"
                    // and "|" become newlines, in that order. For example "a:b||c|d" becomes
                    // "a-b", then "a-b\nc|d", then "a-b\nc\nd"; replacing "|" first would turn
                    // "||" into two newlines.
                    strRetStatus = string.Format(Resources.ReturnStatusCode, saLauncherReturnCode, _logger.GetLogMessage().Replace(":", "-").Replace("||","\n").Replace("|","\n"));
                }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Info(SALogger, "Exception Occured during InstallOrUpdateSupportAssist:" + ex?.ToString());
                errorLog.Append("Exception Occured during InstallOrUpdateSupportAssist:" + ex?.ToString()+ " ");
                // Any exception in the install flow is reported as -201, with the same log-text
                // rewriting.
                strRetStatus = string.Format(Resources.ReturnStatusCode, -201, _logger.GetLogMessage().Replace(":", "-").Replace("||", "\n").Replace("|", "\n"));
            }
            DSDLogger.Instance.Info(SALogger, strRetStatus);
            return strRetStatus;
        }

        /// <summary>
        /// Used when no exit code can be captured: it waits out every installer process, then
        /// infers the result from the bootstrapper file.
        /// </summary>
        private string InstallationMonitorForNonAdmin()
        {
            // Returns only once no process with the installer name is left; there is no timeout.
            MSPInstallationMonitor();
            if (IsBootStrapAvailable())
            {
                saLauncherReturnCode = (int)ApplicationConstant.ExitCode.ISRaisex86AppFromx64App;
            }
            else
            {
                saLauncherReturnCode = (int)ApplicationConstant.ExitCode.GenericFailure;                            
            }
            // A present, validly signed bootstrapper gives ISRaisex86AppFromx64App; otherwise
            // GenericFailure. Neither value passes through InstallationReturnCode.
            return string.Format(Resources.ReturnStatusCode, saLauncherReturnCode, _logger.GetLogMessage().Replace(":", "-").Replace("||", "\n").Replace("|", "\n"));
        }
        /// <summary>
        /// True only when the bootstrapper DLL exists beside this assembly and passes the signature
        /// and subject check; a missing file, a failed check or any exception gives false.
        /// </summary>
        private bool IsBootStrapAvailable()
        {
            string postMSPBootstrapper = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Bootstrapper.dll";
            bool result = false;
            try
            {
                if (File.Exists(postMSPBootstrapper))
                {
                    if (CertificateUtility.ValidateCertificateSignatureAndSubject(postMSPBootstrapper))
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            catch (Exception) { result = false; }
            DSDLogger.Instance.Info(SALogger, "IsBootStrapAvailable:"+ result.ToString());
            return result;
        }
        private void MSPInstallationMonitor()
        {
            // Polls every 2000 ms and logs on each pass, so a long install adds one log line per
            // two seconds.
            while (true)
            {
                DSDLogger.Instance.Info(SALogger, "MSPInstallationMonitor: Monitoring the background process been triggered");
                if (Process.GetProcessesByName("SupportAssistInstaller").Length < 1)
                {
                    DSDLogger.Instance.Info(SALogger, "MSPInstallationMonitor: Came out of Monitor");
                    break;
                }
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Launches the installer that ships next to this assembly; the "esupport" argument and the
        /// admin flag choose the RunApp path.
        /// </summary>
        private string TriggerInstaller(bool isAdmin)
        {
            string sFolderName = "SupportAssistInstaller.exe";
            string filename = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), sFolderName);
            DSDLogger.Instance.Debug(SALogger, "Installer Executable path is :" + filename);

            try
            {
                // The exit code is written straight into the shared field, so later mapping and
                // monitoring see it.
                RunApp(filename, "esupport", out saLauncherReturnCode, isAdmin);
                // NoUI means the launcher returned without waiting for a visible installer, so the
                // result is taken from polling instead.
                if (saLauncherReturnCode == (int)ApplicationConstant.ExitCode.NoUI)
                {
                    return InstallationMonitorForNonAdmin();                    
                }
            }
            catch (Exception ex)
            {
                // The Enum.Parse round trip yields the numeric value of
                // ExpectionWhileInvokingInstaller, which then goes through the same mapping as any
                // other code.
                saLauncherReturnCode = (int)Enum.Parse(typeof(ApplicationConstant.ExitCode),ApplicationConstant.ExitCode.ExpectionWhileInvokingInstaller.ToString());
                DSDLogger.Instance.Error(SALogger, "Error occured while processing TriggerInstaller :" + ex?.ToString());
                errorLog.Append("Error occured while processing TriggerInstaller :" + ex?.ToString() + " ");
            }
            return InstallationReturnCode(saLauncherReturnCode);
        }

        /// <summary>
        /// The parameter hides the field of the same name, so the remapping below changes only this
        /// local copy; the field keeps the raw installer code.
        /// </summary>
        private string InstallationReturnCode(int saLauncherReturnCode)
        {
            try
            {
                DSDLogger.Instance.Info(SALogger, "Installer Return Code: " +saLauncherReturnCode.ToString());
                errorLog.Append("Installer Return Code: " + saLauncherReturnCode.ToString()+ " ");
                // Casting to the enum and calling ToString gives the member name, or just the
                // number when no member has that value.
                errorLog.Append("Installer Return Code String: " + ((ApplicationConstant.ExitCode)saLauncherReturnCode).ToString()+ " ");

                // Many installer codes collapse to a few outcomes: Success and UpdateFailed become
                // InstallationComplete; NoUpdateMSP becomes NoUpdate; six in-progress codes become
                // OngoingInstallation; SADebugging becomes Debugging; anything else becomes
                // GenericFailure.
                if (saLauncherReturnCode == (int)ApplicationConstant.ExitCode.Success || saLauncherReturnCode == (int)ApplicationConstant.ExitCode.UpdateFailed)
                {
                    saLauncherReturnCode = (int)ApplicationConstant.ExitCode.InstallationComplete;
                }
                else if (saLauncherReturnCode == (int)ApplicationConstant.ExitCode.NoUpdateMSP)
                {
                    saLauncherReturnCode = (int)ApplicationConstant.ExitCode.NoUpdate;
                }
                else if (saLauncherReturnCode == (int)ApplicationConstant.ExitCode.Success1 || saLauncherReturnCode == (int)ApplicationConstant.ExitCode.Root || saLauncherReturnCode == (int)ApplicationConstant.ExitCode.NoActiveMSP || saLauncherReturnCode == (int)ApplicationConstant.ExitCode.ISRaisex86AppFromx64App || saLauncherReturnCode == (int)ApplicationConstant.ExitCode.RebootPending || saLauncherReturnCode == (int)ApplicationConstant.ExitCode.NoUserInterfaceOption)
                {
                    saLauncherReturnCode = (int)ApplicationConstant.ExitCode.OngoingInstallation;
                }
                else if (saLauncherReturnCode == (int)ApplicationConstant.ExitCode.SADebugging)
                {
                    saLauncherReturnCode = (int)ApplicationConstant.ExitCode.Debugging;
                }
                else
                {
                    saLauncherReturnCode = (int)ApplicationConstant.ExitCode.GenericFailure;
                }
                DSDLogger.Instance.Info(SALogger, "Mapped Installer Return Code: " + saLauncherReturnCode.ToString());
            }
            catch (Exception ex)
            {
                saLauncherReturnCode = (int)Enum.Parse(typeof(ApplicationConstant.ExitCode), ApplicationConstant.ExitCode.ExpectionWhileInvokingInstaller.ToString());
                DSDLogger.Instance.Error(SALogger, "Error occured while processing InstallationReturnCode :" + ex?.ToString());
                errorLog.Append("Error occured while processing InstallationReturnCode :" + ex?.ToString() + " ");
            }
            // The reply carries the mapped code together with the rewritten log text described at
            // the NoUpdate branch.
            return string.Format(Resources.ReturnStatusCode, saLauncherReturnCode, _logger.GetLogMessage().Replace(":", "-").Replace("||", "\n").Replace("|", "\n"));
        }
        /// <summary>
        /// Runs on a WMI event thread for every process stop on the machine; it signals only when
        /// the stopped process is the watched installer.
        /// </summary>
        void processStopEvent_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                //get the process id 
                int processId = Convert.ToInt32(e.NewEvent.Properties["ProcessId"].Value);
                // ExitStatus arrives as a boxed uint, so it is unboxed as uint before converting
                // to int; in the default unchecked context 4294967295 becomes -1. Exceptions while
                // reading the event are logged and do not signal, so the waiting thread keeps
                // waiting.
                if (processId == ProcessID)
                {
                    //get the process exit code
                    saLauncherReturnCode = (int)(uint)e.NewEvent.Properties["ExitStatus"].Value;
                    //resume the waiting thread
                    waitHandle.Set();
                }
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(SALogger, "Error occured while processing processStopEvent :" + ex?.ToString());
                errorLog.Append("Error occured while processing processStopEvent :" + ex?.ToString() + " ");
            }
        }

        /// <summary>
        /// Gets System Info by running the Diagnostics application with passed arguments.
        /// </summary>
        /// <param name="lang">Specifies the Language to be displayed</param>
        /// <returns></returns>
        public string GetSystemInfo(string lang)
        {
            string response;
            string xmlPath = string.Empty;
            object returnStatusCheck = null;
            try
            {
                // The request is built before any startup checks, so it is ready when the core
                // becomes reachable.
                BaseModel request = DetectUtility.FormBaseModelMessage(DetectUtility.GetSystemInfo.MessageID, DetectUtility.GetSystemInfo.Command);

                DSDLogger.Instance.Info(SALogger, "Get System Info is called.");

                //If Websocket is not not started, need to wait for websocket success event. It will take around 10-15 seconds, wait for 2 minutes as per requirement
                if (!ResponseEventHandler.WebsocketStarted)
                {
                    // Waits at most 120000 ms (two minutes) for the websocket-started event; the
                    // handler is attached only for this wait so later signals go elsewhere.
                    DSDLogger.Instance.Info(SALogger, "Websocket is not started yet, initialising event wait");
                    ResponseEventHandler.OnWebSocketStarted += ApplicationConstant_OnEventTriggerd;
                    waitHandle.WaitOne(120000);
                    ResponseEventHandler.OnWebSocketStarted -= ApplicationConstant_OnEventTriggerd;
                }

                //If Main service assembly is loaded, but websocket is not started, start websocket server
                if (ApplicationConstant.isBootstrapperLoaded && !ResponseEventHandler.WebsocketStarted)
                {
                    // The bootstrapper is loaded but no websocket is running, so the server is
                    // started through the resolved service object, without waiting for its event.
                    ServiceStart = DependencyResolver.Container.Resolve<IServiceStart>();

                    ServiceStart.StartWebSocketServer();

                }

                //Check if main service is started or not, if not, Start main service which will start websocket server
                if (!ApplicationConstant.isBootstrapperLoaded)
                {
                    // Loading the service through reflection is meant to start the websocket
                    // server, so its started event is awaited for up to two minutes; the boolean
                    // result of the load is not checked.
                    LoadMSPService();

                    ResponseEventHandler.OnWebSocketStarted += ApplicationConstant_OnEventTriggerd;
                    waitHandle.WaitOne(120000);
                    ResponseEventHandler.OnWebSocketStarted -= ApplicationConstant_OnEventTriggerd;
                }

                // The flag is read again after the waits, so a timeout with no start falls to the
                // status-100 reply.
                if (ResponseEventHandler.WebsocketStarted)
                {
                    DSDLogger.Instance.Info(SALogger, "Websocket started successfully");
                    response = GetSystemInfoFromCore(request);
                }
                else
                {
                    DSDLogger.Instance.Info(SALogger, "Websocket is not started successfully, returning Error Code 100 to browser");
                    // Status 100 means the websocket never started; the reply carries an empty
                    // payload and no argument string.
                    returnStatusCheck = 100;
                    response = string.Format(Resources.SysInfoResponse, xmlPath, returnStatusCheck.ToString(), _logger.GetLogMessage(), null);
                }
            }
            catch (Exception ex)
            {
                // log the exception
                DSDLogger.Instance.Error(SALogger, "Exception occured while processing GetSystemInfo request, returning Error Code 1 to browser" + ex?.ToString());
                // Status 1 marks any exception in this flow.
                returnStatusCheck = 1;
                response = string.Format(Resources.SysInfoResponse, null, returnStatusCheck.ToString(), _logger.GetLogMessage(), null);
            }
            DSDLogger.Instance.Info(SALogger, "Returning system info with stauts of :" + returnStatusCheck?.ToString());
            // On the success path returnStatusCheck here stays null, because the core's code is
            // handled inside GetSystemInfoFromCore; that null is what this upload receives.
            DetectUtility.UploadLogs(returnStatusCheck, false);
            return response;
        }

        /// <summary>
        /// Perform diagnosis on selected hardware/software
        /// </summary>
        /// <param name="hardwareCategory"></param>
        /// <param name="softwareCategory"></param>
        /// <param name="lang"></param>
        /// <param name="browserPId"></param>
        /// <returns></returns>
        public string StartDiagnosisFlow(string hardwareCategory, string softwareCategory, string lang, long browserPId)
        {
            string response;
            string xmlPath = string.Empty;
            object returnStatusCheck = null;
            // Diagnosis runs only when the installed Internet Explorer major version is at least
            // 10; otherwise status 102 is returned at once.
            if (GetBrowserEmulationMode())
            {
                string category = "Hardware: " + hardwareCategory + ", Software: " + softwareCategory;
                DSDLogger.Instance.Info(SALogger, string.Format(Resources.LogMsg5, category, lang));
                _logger.LogMessage(string.Format(Resources.LogMsg5, category, lang));

                // Set before PerformDiagnosis, because CheckComponent formats this id into the
                // argument string.
                _processId = browserPId;
                response = PerformDiagnosis(hardwareCategory, softwareCategory, lang);

                _logger.LogMessage(string.Format(Resources.LogMsg6, category, lang));
                _logger.LogMessage(string.Format(Resources.LogMsg7, Resources.Request1));
                DSDLogger.Instance.Info(SALogger, string.Format(Resources.LogMsg6, category, lang));
                DSDLogger.Instance.Info(SALogger, string.Format(Resources.LogMsg7, Resources.Request1));
            }
            else
            {
                DSDLogger.Instance.Info(SALogger, "GetBrowserEmulationMode - IE browser version not supported, returning Error Code 102 to browser");
                returnStatusCheck = 102;
                response = string.Format(Resources.SysInfoResponse, xmlPath, returnStatusCheck.ToString(), _logger.GetLogMessage(), null);
            }
            return response;
        }

        public bool CancelDiagScan()
        {
            // The method reports true whenever no exception occurred, whatever return code the
            // core sent back.
            bool cancelled = false;
            object returnStatusCheck = null;
            DSDLogger.Instance.Info(SALogger, "Cancelling scan");
            try
            {
                BaseModel request = DetectUtility.FormBaseModelMessage(DetectUtility.CancelDiagScan.MessageID, DetectUtility.CancelDiagScan.Command);

                ResponseEventHandler.OnDiagResponse += ApplicationConstant_OnDiagResponse;

                // The wait happens only when the request is accepted by the workflow engine, and
                // it has no timeout, so it lasts until a diagnosis response arrives.
                if (DetectUtility.IsWorkFlowEngineAvaialble(request))
                    waitHandle.WaitOne();
                ResponseEventHandler.OnDiagResponse -= ApplicationConstant_OnDiagResponse;
                // A missing return code defaults to 1; the value is used only for the log line.
                if (!ResponseMessage.TryGetValue(DetectUtility.Diagnostics.SysInfoRetCode.ToString(), out returnStatusCheck))
                {
                    DSDLogger.Instance.Info(SALogger, "Return code being set as 1 as Core didn't return the sysInfoRetCode");
                    returnStatusCheck = 1;
                }
                cancelled = true;
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(SALogger, "Exception occured while cancelling diag scan" + ex);
            }
            return cancelled;
        }

        public string ExecuteSoftwareFixes(string issue, long browserPId)
        {
            DSDLogger.Instance.Info(SALogger, "perfroming SoftwareFixes on BSOD issues");
            string response;
            string xmlPath = string.Empty;
            string xmlString = string.Empty;
            object returnStatusCheck = null;
            object xmlHardwarePath = null;
            // The argument string is only echoed back inside the reply template; the request to
            // the core carries the issue under the FixBSODIssues key.
            string arguments = string.Format(Resources.ArgumentsForSoftwareFixes, issue, browserPId, PCDCommandVersion);
            try
            {
                BaseModel request = DetectUtility.FormBaseModelMessage(DetectUtility.RunDiagnostics.MessageID, DetectUtility.RunDiagnostics.Command);
                // A fresh message dictionary is created so that no key from an earlier request is
                // sent again.
                request.MessageHeader.Message = new Dictionary<string, object>();
                request.MessageHeader.Message.Add(DetectUtility.Diagnostics.FixBSODIssues.ToString(), issue);

                // Attached only around the wait so that diagnosis responses signal the shared
                // event only while this call is waiting.
                ResponseEventHandler.OnDiagResponse += new EventHandler<MessageEventArguments>(ApplicationConstant_OnDiagResponse);

                if (DetectUtility.IsWorkFlowEngineAvaialble(request))
                    waitHandle.WaitOne();
                ResponseEventHandler.OnDiagResponse -= new EventHandler<MessageEventArguments>(ApplicationConstant_OnDiagResponse);

                // ResponseMessage is replaced by the handler only when a response carries a
                // message, so without a reply the keys from the previous response are what get
                // read here.
                if (!ResponseMessage.TryGetValue(DetectUtility.Diagnostics.SysInfoRetCode.ToString(), out returnStatusCheck))
                {
                    DSDLogger.Instance.Info(SALogger, "Return code being set as 1 as Core didn't return the sysInfoRetCode");
                    returnStatusCheck = 1;
                }

                // An error description from the core takes precedence over any result file; it is
                // logged and then reset so the next request does not see it again.
                if (ErrorDetails != null && !string.IsNullOrEmpty(ErrorDetails.Description))
                {
                    _logger.LogMessage(string.Join(" ,", new string[] { ErrorDetails.Description }));
                    DSDLogger.Instance.Info(SALogger, "Error is been retunred from Core Process during ExecuteSoftwareFixes flow as  " + ErrorDetails.Description);
                    ErrorDetails = new ErrorDetails();
                }
                else
                {
                    // A result path is read only when the key is present; a path to a missing file
                    // leaves the payload empty instead of throwing.
                    ResponseMessage.TryGetValue(DetectUtility.Diagnostics.ResultXMLPath.ToString(), out xmlHardwarePath);

                    if (xmlHardwarePath != null)
                    {
                        xmlPath = ResponseMessage[DetectUtility.Diagnostics.ResultXMLPath.ToString()].ToString();
                        if (File.Exists(xmlPath))
                        {
                            xmlString = File.ReadAllText(xmlPath);
                        }
                    }
                }
                // Success replies use the software-fix template; the exception path below uses the
                // system-info template instead.
                response = string.Format(Resources.NewSWDiagResponse, xmlString, returnStatusCheck.ToString(), _logger.GetLogMessage(), arguments);
            }
            catch (Exception ex)
            {
                // log the exception
                DSDLogger.Instance.Error(SALogger, "Exception occured while processing ExecuteSoftwareFixes request, returning Error Code 1 to browser" + ex?.ToString());
                returnStatusCheck = 1;
                response = string.Format(Resources.SysInfoResponse, null, returnStatusCheck.ToString(), _logger.GetLogMessage(), arguments);
            }
            // The second argument differs from GetSystemInfo, which passes false for the same
            // upload call.
            DetectUtility.UploadLogs(returnStatusCheck, true);
            DSDLogger.Instance.Info(SALogger, "Return code for execute software fixes is :" + returnStatusCheck?.ToString());
            return response;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Performs diagnosis as per user's choice
        /// </summary>
        /// <param name="hardwareCategory">hardware category option</param>
        /// <param name="softwareCategory">software category option</param>
        /// <param name="lang">Language in which diagnosis should be performed.</param>
        /// <returns>response to browser</returns>
        private string PerformDiagnosis(string hardwareCategory, string softwareCategory, string lang)
        {
            DSDLogger.Instance.Info(SALogger, "perfroming diagnosis on " + hardwareCategory + " " + softwareCategory);
            string response;
            string xmlPath = string.Empty;
            object returnStatusCheck = null;
            //processId always belongs to browser
            string arguments = CheckComponent(hardwareCategory, softwareCategory, lang);
            // The argument string above is built from the raw lang, while the message below
            // carries the value returned by CultureLookUp.
            try
            {
                BaseModel request = DetectUtility.FormBaseModelMessage(DetectUtility.RunDiagnostics.MessageID, DetectUtility.RunDiagnostics.Command);
                // The message keys are Language, HardwareCategory and SoftwareCategory, taken from
                // the enum names so that both sides agree on spelling.
                lang = DetectUtility.CultureLookUp(lang);
                request.MessageHeader.Message = new Dictionary<string, object>();
                request.MessageHeader.Message.Add(DetectUtility.Diagnostics.Language.ToString(), lang);
                request.MessageHeader.Message.Add(DetectUtility.Diagnostics.HardwareCategory.ToString(), hardwareCategory);
                request.MessageHeader.Message.Add(DetectUtility.Diagnostics.SoftwareCategory.ToString(), softwareCategory);

                //If Katana is not started, Start Katana server
                if (!ResponseEventHandler.KatanaStarted)
                {
                    // Unlike the websocket path, there is no event wait here: the flag is checked
                    // right after the start call.
                    ServiceStart = DependencyResolver.Container.Resolve<IServiceStart>();

                    ServiceStart.StartKatanaServer();
                }

                // If starting did not set the flag, status 100 is returned along with the computed
                // arguments.
                if (ResponseEventHandler.KatanaStarted)
                {
                    DSDLogger.Instance.Info(SALogger, "Katana started successfully");
                    response = PerformDiagnosisThroughCore(request, arguments);
                }
                else
                {
                    DSDLogger.Instance.Info(SALogger, "Katana is not started successfully, returning Error Code 100 to browser");
                    returnStatusCheck = 100;
                    response = string.Format(Resources.SysInfoResponse, xmlPath, returnStatusCheck.ToString(), _logger.GetLogMessage(), arguments);
                }
            }
            catch (Exception ex)
            {
                // log the exception
                DSDLogger.Instance.Error(SALogger, "Exception occured while processing PerformDiagnosis request, returning Error Code 1 to browser" + ex?.ToString());
                returnStatusCheck = 1;
                response = string.Format(Resources.SysInfoResponse, null, returnStatusCheck.ToString(), _logger.GetLogMessage(), arguments);
            }
            DSDLogger.Instance.Info(SALogger, "Return code for diagnosis is :" + returnStatusCheck?.ToString());
            DetectUtility.UploadLogs(returnStatusCheck, true);
            return response;
        }

        /// <summary>
        /// websocket/Katana started successfully change event
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">websocket/Katana started successfully</param>
        private void ApplicationConstant_OnEventTriggerd(object sender, bool e)
        {
            DSDLogger.Instance.Info(SALogger, "Websocket/Katana change event triggered");
            // The boolean payload is ignored; any start event releases whichever thread is waiting
            // on the shared handle.
            waitHandle.Set();
        }

        /// <summary>
        /// Response received from Khanda core after diagnosis success event
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="e">Event arguments</param>
        private void ApplicationConstant_OnDiagResponse(object sender, MessageEventArguments e)
        {
            // Runs on the thread that raises the response, and passes the core's reply to the
            // waiting request thread through the instance fields.
            try
            {
                DSDLogger.Instance.Info(SALogger, "Response Received for ESupport request");

                // ErrorDetails is filled only for failed responses; the readers reset it after
                // use, which is what keeps a successful reply from inheriting an old error.
                if (!e.Message.MessageHeader.Status)
                {
                    ErrorDetails = (ErrorDetails)(e.Message.MessageHeader.ErrorDetails);
                }
                // A null message leaves the previous ResponseMessage in place.
                if (e.Message.MessageHeader.Message != null)
                {
                    ResponseMessage = e.Message.MessageHeader.Message;
                }
                // Cleared on every handled response, including failed ones.
                ApplicationConstant.IsESupportFlow = false;
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(SALogger, "Error occured while processing Response Received " + ex?.ToString());
            }
            // Signalled outside the try so that the waiting thread is released even when reading
            // the response throws.
            waitHandle.Set();
        }

        /// <summary>
        /// Browser should be at least IE 10 to work properly. Check browser emulation mode set via registry.
        /// </summary>
        /// <returns>true/false</returns>
        private bool GetBrowserEmulationMode()
        {
            bool isIEEmulationModeOkay = false;
            try
            {
                int installedVersion = 0;
                RegistryKey browserKey;
                // The key is opened read-only with query rights. When the key is missing,
                // OpenSubKey returns null and the GetValue call throws, which the catch turns into
                // false.
                using (browserKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer", RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.QueryValues))
                {
                    // Get the installed IE version 
                    object ieVersion = browserKey.GetValue("svcVersion");
                    // svcVersion is preferred and Version is the fallback; if neither exists,
                    // false is returned right away.
                    if (null == ieVersion)
                    {
                        ieVersion = browserKey.GetValue("Version");
                        if (null == ieVersion)
                        {
                            DSDLogger.Instance.Info(SALogger, "Is Supported Browser Version available: " + isIEEmulationModeOkay.ToString());
                            return isIEEmulationModeOkay;
                        }
                    }
                    // Only the major part counts: "11.0.9600" gives 11, which passes; "9.10.0"
                    // gives 9, which fails. A major part that does not parse leaves 0, which
                    // fails.
                    int.TryParse(ieVersion.ToString().Split('.')[0], out installedVersion);
                }
                if (installedVersion >= 10)
                    isIEEmulationModeOkay = true;
                else
                    isIEEmulationModeOkay = false;
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(SALogger, "Not able to get installed IE version " + ex);
            }
            DSDLogger.Instance.Info(SALogger, "Is Supported Browser Version available: " + isIEEmulationModeOkay.ToString());
            return isIEEmulationModeOkay;
        }

        /// <summary>
        /// Gets System Info by running Core with Message passed as argument
        /// </summary>
        /// <param name="request">Message object</param>
        /// <returns>Response to be sent to Browser</returns>
        private string GetSystemInfoFromCore(BaseModel request)
        {
            string sysinfo = string.Empty;
            string xmlPath;
            object returnStatusCheck = null;
            object xmlSysInfo = null;
            //Command to File.Read will be executed through Katana Diagnosis response only
            ResponseEventHandler.OnDiagResponse += new EventHandler<MessageEventArguments>(ApplicationConstant_OnDiagResponse);

            // Waits without a timeout, and only if the workflow engine accepts the request;
            // otherwise the values already in ResponseMessage are used.
            if (DetectUtility.IsWorkFlowEngineAvaialble(request))
                waitHandle.WaitOne();
            ResponseEventHandler.OnDiagResponse -= new EventHandler<MessageEventArguments>(ApplicationConstant_OnDiagResponse);
            // A reply without SysInfoRetCode is reported with status 1.
            if (!ResponseMessage.TryGetValue(DetectUtility.Diagnostics.SysInfoRetCode.ToString(), out returnStatusCheck))
            {
                DSDLogger.Instance.Info(SALogger, "Return code being set as 1 as Core didn't return the sysInfoRetCode");
                returnStatusCheck = 1;
            }

            // When the core reports an error, the payload stays empty and the error is reset for
            // the next request.
            if (ErrorDetails != null && !string.IsNullOrEmpty(ErrorDetails.Description))
            {
                _logger.LogMessage(string.Join(" ,", new string[] { ErrorDetails.Description }));
                DSDLogger.Instance.Info(SALogger, "Error is been retunred from Core Process during GetSystemInfo flow as  " + ErrorDetails.Description);
                ErrorDetails = new ErrorDetails();
            }
            else
            {
                // The payload is the text of the XML file named by ResultXMLPath, read from disk;
                // if the file is missing the payload stays empty.
                ResponseMessage.TryGetValue(DetectUtility.Diagnostics.ResultXMLPath.ToString(), out xmlSysInfo);

                if (xmlSysInfo != null)
                {
                    xmlPath = ResponseMessage[DetectUtility.Diagnostics.ResultXMLPath.ToString()].ToString();
                    if (File.Exists(xmlPath))
                    {
                        sysinfo = File.ReadAllText(xmlPath);
                    }
                }
            }
            // The fourth template slot is null here, since system info has no argument string.
            return string.Format(Resources.SysInfoResponse, sysinfo, returnStatusCheck.ToString(), _logger.GetLogMessage(), null);
        }

        /// <summary>
        /// This will perform Diagnosis on the selected Hardware/Software through khanda core
        /// </summary>
        /// <param name="request">Base Model request</param>
        /// <param name="arguments">Arguments to be passed to UI</param>
        /// <returns>Response to browser</returns>
        private string PerformDiagnosisThroughCore(BaseModel request, string arguments)
        {
            string response;
            string xmlPath;
            string xmlString = string.Empty;
            object returnStatusCheck = null;
            object xmlHardwarePath = null;
            //Response of Diagnosis will come only through Katana
            ResponseEventHandler.OnDiagResponse += ApplicationConstant_OnDiagResponse;

            // Same request-and-wait pattern as the other core calls: attach, send, block without a
            // timeout, detach.
            if (DetectUtility.IsWorkFlowEngineAvaialble(request))
                waitHandle.WaitOne();
            ResponseEventHandler.OnDiagResponse -= ApplicationConstant_OnDiagResponse;
            if (!ResponseMessage.TryGetValue(DetectUtility.Diagnostics.SysInfoRetCode.ToString(), out returnStatusCheck))
            {
                DSDLogger.Instance.Info(SALogger, "Return code being set as 1 as Core didn't return the sysInfoRetCode");
                returnStatusCheck = 1;
            }

            if (ErrorDetails != null && !string.IsNullOrEmpty(ErrorDetails.Description))
            {
                _logger.LogMessage(string.Join(" ,", new string[] { ErrorDetails.Description }));
                DSDLogger.Instance.Info(SALogger, "Error is been retunred from Core Process during StartDiagnosisFlow flow as  " + ErrorDetails.Description);
                ErrorDetails = new ErrorDetails();
            }
            else
            {
                ResponseMessage.TryGetValue(DetectUtility.Diagnostics.ResultXMLPath.ToString(), out xmlHardwarePath);

                if (xmlHardwarePath != null)
                {
                    xmlPath = ResponseMessage[DetectUtility.Diagnostics.ResultXMLPath.ToString()].ToString();
                    if (File.Exists(xmlPath))
                    {
                        xmlString = File.ReadAllText(xmlPath);
                    }
                }
            }
            // The reply uses the diagnosis-result template and echoes the argument string built by
            // CheckComponent.
            return string.Format(Resources.DiagResultResponse, xmlString, returnStatusCheck.ToString(), _logger.GetLogMessage(), arguments);
        }

        /// <summary>
        /// Load MSP Service
        /// </summary>
        private bool LoadMSPService()
        {
            // The bootstrapper is looked up beside this assembly; a failed signature check skips
            // the load and returns false.
            string filename = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Bootstrapper.dll";
            try
            {
                if (CertificateUtility.ValidateCertificateSignatureAndSubject(filename))
                {
                    // LoadFile loads from this exact path; an unmanaged DLL raises
                    // FileLoadException and a missing file raises FileNotFoundException, and both
                    // are caught below.
                    Assembly assm = Assembly.LoadFile(filename);
                    if (assm == null)
                        return false;



                    // Matches the simple type name exactly and case-sensitively, taking the first
                    // match across all namespaces in the assembly.
                    Type type = assm.GetTypes().FirstOrDefault(x => x.Name == "BootStrapper");
                    if (type == null)
                        return false;

                    // Needs a public parameterless constructor; without one CreateInstance throws
                    // and the general catch returns false.
                    object obj = Activator.CreateInstance(type);

                    // GetMethod with no binding flags finds only public methods by name; the
                    // method is then invoked on the new instance with no arguments.
                    MethodInfo method = type.GetMethod("SupportAssistAgentServiceStart");
                    if (method == null)
                        return false;

                    method.Invoke(obj, null);

                    DSDLogger.Instance.Info(SALogger, "Loading MSP service dynamically Completed Successfully");

                    return true;
                }
                
            }
            //If load file exception comes means the bootstrapper.dll file is found but it's a unmanaged assembly
            catch (FileLoadException ex)
            {
                DSDLogger.Instance.Error(SALogger, "Managed assembly is found but cannot be loaded " + ex);
            }
            //If File not found exception comes, then means the Bootstrapper.dll file itself is yet to be installed.
            catch (FileNotFoundException)
            {
                DSDLogger.Instance.Error(SALogger, "Managed assembly is found yet, Full package is yet to be installed");
            }
            catch (Exception ex)
            {
                DSDLogger.Instance.Error(SALogger, "Exception occured during loading assembly: " + ex);
            }

            // Reached after every caught exception and after a failed signature check.
            return false;
        }
        #endregion
    }
}
