/*
 * Drives the installer's single window from start to exit. The constructor first takes a global
 * named mutex so that only one copy runs, then sets the thread culture and runs the OS, settings
 * and mode-specific checks. If the checks pass, the framework and product install runs on a
 * BackgroundWorker; a proxy retry runs the same work on a second worker. While that work runs,
 * static download, install and failure events update a three-grid progress window through the
 * dispatcher. Command-line mode flags decide whether the window is shown, which checks run, and
 * whether a finished install launches the UI or exits. State is shared through the static
 * ApplicationInfo and ApplicationConstant, including the exit code and proxy settings, and every
 * exit goes through ExitApplication, which ends the process with the current exit code.
 */
namespace Torritix.Services.SupportAssist.SupportAssistInstaller
{
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Torritix.Services.SupportAssist.SupportAssistInstaller.DependencyConfiguration;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.SupportAssistInstaller.Resources;
    using Torritix.Services.SupportAssist.SupportAssistInstaller.Utility;
    using Torritix.Services.SupportAssist.SupportAssistInstaller.ViewModel;
    using Unity;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Threading;
    using System.Timers;
    using System.Web.Script.Serialization;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Forms;
    using System.Globalization;
    using System.Diagnostics;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Native User32 calls that act on raw window handles: IsWindowVisible tests the process's
        /// main window, and ShowWindow is called with a raw command value in the failure handler
        /// and in the eSupport completion branch.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern bool ShowWindow(IntPtr handle, int nCmdShow);
        [DllImport("User32.dll")]
        private static extern bool IsWindowVisible(IntPtr hWnd);
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(MainWindow));
        /// <summary>
        /// Runs the OS, framework and prerequisite checks and the product install; this one
        /// instance serves both the first run and every retry.
        /// </summary>
        private InstallSupportAssist _installproduct = new InstallSupportAssist();
        private Controls.ProgressWindow _progress = new Controls.ProgressWindow();
        /// <summary>
        /// Created in LoadMainWindow and set as DataContext; the handlers write header and message
        /// text to it.
        /// </summary>
        private ProgressViewModel _progressViewModel;
        /// <summary>
        /// Held from IsFirstInstance until ExitApplication; only the instance that created it owns
        /// it.
        /// </summary>
        private Mutex mutex;
        /// <summary>
        /// worker carries the first install run and is the only worker that Cancel acts on;
        /// retryWorker carries each proxy retry, and both get the same handlers from
        /// StartBackgroundWorker.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();
        private readonly BackgroundWorker retryWorker = new BackgroundWorker();
        /// <summary>
        /// Each flag is computed once, when the window object is built, so later changes to
        /// ApplicationConstant.ProcessArgs are not seen.
        /// </summary>
        private bool isSilent = ApplicationConstant.ProcessArgs == ApplicationConstant.ProcessArgument.silent;
        private bool isSilentWithUI = ApplicationConstant.ProcessArgs == ApplicationConstant.ProcessArgument.silentWithUI;
        private bool isShowUI = ApplicationConstant.ProcessArgs == ApplicationConstant.ProcessArgument.show;
        private bool isNoArgument = ApplicationConstant.ProcessArgs == ApplicationConstant.ProcessArgument.None;
        private bool isAutoUpdate = ApplicationConstant.ProcessArgs == ApplicationConstant.ProcessArgument.autoUpdate;
        private bool isESupport = ApplicationConstant.ProcessArgs == ApplicationConstant.ProcessArgument.eSupport;
        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            // SetCulture runs before LoadMainWindow so that the culture and flow direction are
            // fixed before any check can fill in error text; LoadMainWindow may end the process
            // from inside this constructor.
            InitializeComponent();
            this.SetCulture();
            this.LoadMainWindow();
        }
        /// <summary>
        /// Identifies the grid shown in the progress window
        /// </summary>
        public enum ProgressWindowGrid
        {
            /// <summary>
            /// ControlWindowVisibility shows the grid named here and collapses the other two; the
            /// error grid also serves as the completion screen.
            /// </summary>
            InstallStatus = 0,
            ProxyDetails = 1,
            ErrorOccured = 2
        }

        /// <summary>
        /// Called when [mouse down].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException unless the left button is down, so presses
            // of other buttons are ignored.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                this.DragMove();
        }

        /// <summary>
        /// Exits the application.
        /// </summary>
        private void ExitApplication()
        {
            Logger.Info(string.Format("Application Exit Code: {0}", ApplicationConstant.ExitCodeReturned));

            // A second instance did not create the mutex and so does not own it, and
            // Mutex.ReleaseMutex on an unowned mutex throws, so release is skipped for that exit
            // code.
            if (ApplicationConstant.ExitCodeReturned != ApplicationConstant.ExitCode.ExitMultipleInstance) 
            {
                ReleaseMutex();
            }
          
            // Environment.Exit ends the process at once from any thread, so code after a call to
            // ExitApplication never runs; callers depend on this instead of returning.
            Environment.Exit((int)ApplicationConstant.ExitCodeReturned);
        }

        /// <summary>
        /// Loads the main window.
        /// </summary>
        private void LoadMainWindow()
        {
            // IsFirstInstance also stores the mutex; on a second instance ExitApplication
            // terminates the process here and nothing below runs.
            if (!IsFirstInstance())
            {
                ApplicationConstant.ExitCodeReturned = ApplicationConstant.ExitCode.ExitMultipleInstance;
                Logger.Error("Another instance of installer already running.");
                ExitApplication();
            }

            // DataContext is set before HandleFirstInstance so that error text written by the
            // checks lands on the view model the window uses.
            _progressViewModel = new ProgressViewModel();
            this.DataContext = this._progressViewModel;

            this.HandleFirstInstance();
        }

        /// <summary>
        /// Initiates the pre requisite check.
        /// </summary>
        /// <returns></returns>
        private bool InitiatePreRequisiteCheck() 
        {
            // When the OS check fails, the error grid is shown at once, and neither the stored
            // settings nor the framework state are read.
            bool isChecksPassed = this._installproduct.IsOSCompatibile();

            if (!isChecksPassed)
            {
                this.ChangingUserInterface();
                return isChecksPassed;
            }

            // Runs before the privacy test below, which reads ApplicationInfo.PrivacySettings.
            InstallerUtility.GetExistingSettingsFromDB();
            // worker_DoWork uses this value to decide whether to install the framework before the
            // product.
            ApplicationInfo.IsFrameWorkInstalled = this._installproduct.IsRequiredDotNetFrameworkInstalled();

            // Auto-update skips PrerequisiteCheck and only needs accepted privacy settings; if
            // they were not accepted, the process exits with ExitPrivacyPolicyNotAccepted and
            // shows no error screen.
            if (this.isAutoUpdate)
            {
                if (ApplicationInfo.PrivacySettings == false)
                {
                    isChecksPassed = false;
                    Logger.Error("Privacy Settings Not Accepted");
                    ApplicationConstant.ExitCodeReturned = ApplicationConstant.ExitCode.ExitPrivacyPolicyNotAccepted;
                    this.ExitApplication();
                }
            }
            else if (this.isNoArgument || this.isESupport)
            {
                // Only runs with no argument or with eSupport get PrerequisiteCheck; silent,
                // silentWithUI and show go straight on to the install once the OS check passes.
                if (!this._installproduct.PrerequisiteCheck())
                {
                    isChecksPassed = false;
                    this.ChangingUserInterface();
                }
            }

            // True means the OS check passed and so did the mode-specific check, if the mode has
            // one.
            return isChecksPassed;
        }

        /// <summary>
        /// Handles the process if the first instance of the application is running
        /// </summary>
        private void HandleFirstInstance()
        {
            // IsUIVisible decides whether the window appears at all; a hidden run still does all
            // its handler work on this window's dispatcher.
            if (ApplicationInfo.IsUIVisible)
            {
                LoadHeightWidth();
            }
            else
            {
                Hide();
            }

            // The click event is static on ProgressViewModel, so this subscription belongs to the
            // class rather than to _progressViewModel; it is added once per window.
            ProgressViewModel.ProgressWindowClick += this.ProgressViewModel_ProgressWindowClick;

            if (this.InitiatePreRequisiteCheck())
            {
                Logger.Info("All prerequisite product check passed");
                this.InitializeExternalComponent();
            }
            else if (!ApplicationInfo.IsUIVisible)
            {
                // A hidden run has no error screen to close: it ends with the check's exit code.
                this.ExitApplication();
            }
        }

        /// <summary>
        /// Determines whether [is first instance].
        /// </summary>
        /// <returns></returns>
        private bool IsFirstInstance()
        {
            // The mutex name comes from the assembly's GuidAttribute, and GetValue(0) throws if
            // the assembly has none. The Global\ prefix makes the name visible across sessions, so
            // a copy started in another user session is also refused.
            string guid = ((GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0)).Value.ToString();
            var mutexId = string.Format("Global\\{{{0}}}", guid);
            bool createdNew;
            // With initiallyOwned true, the calling UI thread owns the mutex only when createdNew
            // comes back true.
            this.mutex = new Mutex(true, mutexId, out createdNew);
            Logger.Info("Mutex Created New : " + createdNew.ToString());
            return createdNew;
        }

        /// <summary>
        /// Sets the culture.
        /// </summary>
        private void SetCulture()
        {
            // Joins language and culture with a hyphen, so en and US give en-US; a pair that names
            // no culture makes the constructor throw CultureNotFoundException inside the window
            // constructor.
            CultureInfo cultureInfo = new CultureInfo(ApplicationInfo.Language + "-" + ApplicationInfo.Culture);
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;

            // CurrentUICulture reads the thread value set just above, so a right-to-left language
            // such as Arabic mirrors the whole window.
            this.FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
        }

        /// <summary>
        /// Initializes the external component.
        /// </summary>
        private void InitializeExternalComponent()
        {
            // Always the first worker; retries use retryWorker from RetryDownload.
            this.StartBackgroundWorker(this.worker);
        }

        /// <summary>
        /// Provide the user click details
        /// </summary>
        /// <param name="e">provides the type of button user clicked</param>
        private void ProgressViewModel_ProgressWindowClick(ProgressViewModel.ButtonClickType e)
        {
            // The match is on the enum member's name as text, so renaming a ButtonClickType member
            // silently sends that click to the default case, which does nothing.
            switch (e.ToString())
            {
                case "Cancel":
                    this.CancelDownloadAndInstallation();
                    break;
                case "Retry":
                    this.RetryDownload();
                    break;
                case "Close":
                case "Ok":
                    // Close and Ok end the process with whatever exit code the last step recorded.
                    this.ExitApplication();
                    break;
                case "Finish":
                    // Dispatcher.Invoke runs the body on the window's thread whatever thread
                    // raised the click, and runs it inline when already on that thread.
                    this.Dispatcher.Invoke((MethodInvoker)delegate
                    {
                        this.Hide();
                        // Clearing IsUIVisible makes the later failure and completion handlers
                        // treat the run as hidden and exit instead of showing a screen.
                        ApplicationInfo.IsUIVisible = false;
                    });
                    break;
                case "Proxy":
                    this.Dispatcher.Invoke((MethodInvoker)delegate
                    {
                        this.ControlWindowVisibility(ProgressWindowGrid.ProxyDetails);
                    });
                    break;
                case "Minimize":
                    this.Dispatcher.Invoke((MethodInvoker)delegate
                    {
                        this.WindowState = WindowState.Minimized;
                    });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Support for the Retrying Downloads and Retrying installation
        /// </summary>
        private void RetryDownload()
        {
            Logger.Info("Proxy details provided and RetryInstallation triggered");
            // A fresh Proxy replaces any earlier manual settings; authentication stays off unless
            // both a user name and a password are given below.
            ApplicationInfo.ManualProxy = new Proxy();
            ApplicationInfo.ManualProxy.ProxyOption = UtilityFiles.EProxyOption.Manual;
            ApplicationInfo.ManualProxy.IsAuthenticationRequired = false;
            // Set inside the dispatcher delegate and read after Invoke returns; Invoke is
            // synchronous, so the value is final when it is checked.
            bool isPortValid = true;

            this.Dispatcher.Invoke((MethodInvoker)delegate
            {
                this.ProgressWindow.ProxyDetails.Visibility = Visibility.Collapsed;
                this.ProgressWindow.lblLink.Visibility = Visibility.Hidden;
                string pointAddress = string.Empty;
                string proxyAddress = this.ProgressWindow.PrxyAddrdefault.Text;
                // An empty or non-numeric port keeps the proxy grid open and starts no retry, so
                // the port box must hold digits before Retry.
                int proxyPort;
                if (!int.TryParse(this.ProgressWindow.PrxyPortdefault.Text, out proxyPort))
                {
                    isPortValid = false;
                    this.ControlWindowVisibility(ProgressWindowGrid.ProxyDetails);
                    // Returns from the delegate only; the outer method then sees isPortValid false
                    // and starts no worker.
                    return;
                }
                // The user-name box may carry a domain part, which these two extension methods
                // split out; the domain is passed to NetworkCredential only when it is non-empty.
                string proxyDomain = this.ProgressWindow.PrxyUserName.Text.GetProxyDomain();
                string proxyUserName = this.ProgressWindow.PrxyUserName.Text.GetProxyUserName();
                // An empty password box yields an empty SecureString, which then fails the
                // credential test below.
                SecureString proxyPassword = !string.IsNullOrEmpty(this.ProgressWindow.PrxyPassword.Password.ToString()) ? this.ProgressWindow.PrxyPassword.Password.ToString().ToSecureString() : string.Empty.ToSecureString();

                // SupportAssistInstallerPackage_OnInstall checks this Manual type before sending
                // the manual settings through the SaveProxy pipe call.
                ApplicationInfo.ProxyType = UtilityFiles.EProxyType.Manual;

                NetworkCredential credentials = null;
                if (!string.IsNullOrEmpty(proxyUserName) && !string.IsNullOrEmpty(proxyPassword.SecureStrToString()))
                {
                    credentials = string.IsNullOrEmpty(proxyDomain) ? new NetworkCredential(proxyUserName, proxyPassword.SecureStrToString()) : new NetworkCredential(proxyUserName, proxyPassword.SecureStrToString(), proxyDomain);
                    ApplicationInfo.ManualProxy.IsAuthenticationRequired = true;
                    ApplicationInfo.ManualProxy.ProxySecretCode = proxyPassword.SecureStrToString();
                    ApplicationInfo.ManualProxy.ProxyUserName = proxyUserName;
                }

                if (!proxyAddress.StartsWith("http://"))
                {
                    pointAddress = "http://" + proxyAddress.ToDecodedString();
                }
                else
                {
                    pointAddress = proxyAddress.ToDecodedString();
                }

                // With BypassOnLocal false and no bypass list, every request goes through this
                // proxy, local ones included.
                WebProxy myproxy = new WebProxy(string.Format("{0}:{1}", pointAddress, proxyPort), false, null, credentials);
                // Once ApplicationInfo.Proxy is set, ChangingUserInterface no longer replaces a
                // later error with the no-network message.
                ApplicationInfo.Proxy = myproxy; ApplicationInfo.ManualProxy.ModifiedTime = DateTime.Now;
                ApplicationInfo.ManualProxy.ProxyAddress = proxyAddress;
                ApplicationInfo.ManualProxy.ProxyDomain = proxyDomain;
                ApplicationInfo.ManualProxy.ProxyPort = proxyPort;
                ApplicationInfo.ManualProxy.ProxyType = "Manual";

                // The percent label is reset and hidden until OnDownload reports a started
                // download.
                this.ProgressWindow.lblSize.Visibility = Visibility.Hidden;
                this.ProgressWindow.lblSize.Content = "0%";
                this.ControlWindowVisibility(ProgressWindowGrid.InstallStatus);
            });

            if (!isPortValid)
            {
                return;
            }

            // Runs the same DoWork as the first attempt, so event hooks, the framework check and
            // InstallProduct all repeat with the new proxy. RunWorkerAsync throws if retryWorker
            // is still busy with an earlier retry.
            this.StartBackgroundWorker(this.retryWorker);
        }

        /// <summary>
        /// Starts the background worker with the provided worker
        /// </summary>
        /// <param name="worker">Type of backgroundworker to be initialized</param>
        private void StartBackgroundWorker(BackgroundWorker worker)
        {
            // Removed first: a second retry reuses the retry worker, which would otherwise install twice.
            worker.DoWork -= new DoWorkEventHandler(this.worker_DoWork);
            worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
            worker.DoWork += new DoWorkEventHandler(this.worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
            // Set on every start and false until a worker has run once, which is the flag
            // CancelDownloadAndInstallation checks.
            worker.WorkerSupportsCancellation = true;
            // DoWork runs on a thread-pool thread, so every UI change it causes goes through
            // Dispatcher.Invoke.
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Worker_s the run worker completed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Unhooks the package events when either worker finishes.
            RemovePropertyChanged();
        }

        /// <summary>
        /// Workers the do work.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DoWorkEventArgs" /> instance containing the event data.</param>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Cancellation is checked only here, before any work starts; once InstallProduct is
            // running, Cancel relies on StopDownload and ExitApplication instead.
            BackgroundWorker worker = sender as BackgroundWorker;

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            // Hooks are added at the start of each run and removed on completion or cancel, so a
            // retry does not leave two copies of each handler.
            AutoUpgradeHelper.SupportAssistInstallerPackage.OnProgress += new AutoUpgradeHelper.SupportAssistInstallerPackage.OnDownloadProgress(this.SupportAssistInstallerPackage_OnProgress);
            AutoUpgradeHelper.SupportAssistInstallerPackage.OnDownload += new AutoUpgradeHelper.SupportAssistInstallerPackage.OnDownloadStatus(this.SupportAssistInstallerPackage_OnDownload);
            AutoUpgradeHelper.SupportAssistInstallerPackage.OnInstall += new AutoUpgradeHelper.SupportAssistInstallerPackage.OnInstallStatus(this.SupportAssistInstallerPackage_OnInstall);
            InstallSupportAssist.OnFailure += this.InstallSupportAssist_OnFailure;

            if (!ApplicationInfo.IsFrameWorkInstalled)
            {
                // The framework installer is resolved from the Unity container, not taken from
                // _installproduct.
                IInstaller installSupportAssist = DependencyConfig.UnityContainer.Resolve<IInstaller>();
                // There are three outcomes. A framework install that needs no restart goes on to
                // InstallProduct. A required restart shows the restart screen with
                // DotnetInstallationSuccess, whether or not the install call returned true. Any
                // other result shows the generic error.
                if (installSupportAssist.InstallDotNetFramework() && !ApplicationInfo.IsRestartRequired)
                {
                    this.Dispatcher.Invoke((MethodInvoker)delegate
                    {
                        this.ControlWindowVisibility(ProgressWindowGrid.InstallStatus);
                        this._progressViewModel.ProgressHeader = SAInstaller.InstallerPrerequisites;
                        this._progressViewModel.ProgressMessage = SAInstaller.InstallerPrerequisitesMessage;
                        this.ProgressWindow.btnCancel.IsEnabled = true;
                        this.ProgressWindow.lblSize.Visibility = Visibility.Hidden;
                        this.ProgressWindow.lblSize.Content = "0%";
                    });

                    this._installproduct.InstallProduct();
                }
                else if (ApplicationInfo.IsRestartRequired)
                {
                    this.Dispatcher.Invoke((MethodInvoker)delegate
                    {
                        // ChangingUserInterface picks the restart header and message from this
                        // code, so the code must be set first.
                        ApplicationConstant.ExitCodeReturned = ApplicationConstant.ExitCode.DotnetInstallationSuccess;
                        this.ChangingUserInterface();
                    });
                    // A hidden run has no screen for the result, so it exits with that code.
                    if (!ApplicationInfo.IsUIVisible)
                    { this.ExitApplication(); }
                }
                else
                {
                    this.Dispatcher.Invoke((MethodInvoker)delegate
                    {
                        Logger.Error("Unexpeceted Error Occured during Framework Installation");
                        this.ChangingUserInterface();
                    });
                    if (!ApplicationInfo.IsUIVisible)
                    { this.ExitApplication(); }
                }

                // Returning here means InstallProduct runs at most once per worker run.
                return;
            }

            this._installproduct.InstallProduct();
        }

        /// <summary>
        /// Handles an installation failure.
        /// </summary>
        private void InstallSupportAssist_OnFailure()
        {
            // When an eSupport run fails while its main window is not visible, the window is
            // forced on screen and the run is treated as visible, so the user sees the error.
            if (isESupport)
            {
                Process demoProcess = Process.GetCurrentProcess();
                var mainWindow = demoProcess.MainWindowHandle;
                if (!IsWindowVisible(mainWindow))
                {
                    // IsWindowVisible returned false to enter this branch, so this always sets
                    // IsUIVisible to true.
                    ApplicationInfo.IsUIVisible = !IsWindowVisible(mainWindow);
                    this.Dispatcher.Invoke((MethodInvoker)delegate
                    {
                        IntPtr handle = new WindowInteropHelper(this).Handle;
                        // A zero handle means the window has never been shown, so
                        // AllowsTransparency can still be set and LoadHeightWidth is used. Once a
                        // handle exists WPF rejects that setting, so the window is shown directly.
                        if (handle == IntPtr.Zero)
                        {
                            this.LoadHeightWidth();
                        }
                        else
                        {
                            this.Show();
                            ShowWindow(handle, 5);
                        }
                    });
                }
            }

            // Hidden runs end here with the exit code recorded by the failing step;
            // ChangingUserInterface is reached only when a window can show the error.
            if (!ApplicationInfo.IsUIVisible)
            { this.ExitApplication(); }

            this.ChangingUserInterface();
        }

        /// <summary>
        /// Support for the installation of the SupportAssist Use
        /// </summary>
        private void SupportAssistInstallerPackage_OnInstall(System.Boolean isSuccess)
        {
            // Only success is handled; a false result changes nothing here.
            if (isSuccess)
            {
                this.Dispatcher.Invoke((MethodInvoker)delegate
                {
                    // The error grid doubles as the completion screen, marked by the green tick.
                    this.ProgressWindow.imgGreentick.Visibility = Visibility.Visible;
                    this.ProgressWindow.lblLink.Visibility = Visibility.Hidden;
                    this.ControlWindowVisibility(ProgressWindowGrid.ErrorOccured);

                    // The completion screen and the exits apply only when the MSP package was
                    // being downloaded or the project type is BSA; otherwise the window goes back
                    // to the progress grid.
                    if (ApplicationConstant.IsMspBeingDownloaded || FactoryHelper.FactoryHelper.ProjectType == Torritix.Services.SupportAssist.UtilityFiles.EProjectType.BSA)
                    {
                        if (ApplicationInfo.ProxyType == UtilityFiles.EProxyType.Manual)
                        {
                            // The manual proxy built in RetryDownload is serialized to JSON and
                            // sent over the named pipe under SaveProxy.
                            var ManualProxy = new JavaScriptSerializer().Serialize(ApplicationInfo.ManualProxy);
                            InstallerUtility.InvokeNamePipeClient("SaveProxy",ManualProxy);
                        }

                        if (ApplicationInfo.IsUIVisible)
                        {
                            // If the user has not closed a visible run, it closes itself with
                            // ExitSuccess 60 seconds (1000 × 60 ms) after completion; the timer is
                            // local and stops only when the process exits.
                            System.Timers.Timer myTimer = new System.Timers.Timer(1000 * 60);
                            myTimer.Elapsed += Timer_Elapsed;
                            myTimer.Start();
                        }

                        this._progressViewModel.ErrorHeader = SAInstaller.InstallerComplete;
                        this.ProgressWindow.btnOk.Visibility = Visibility.Collapsed;
                        this.ProgressWindow.btnFinish.Visibility = Visibility.Collapsed;
                        this.ProgressWindow.btnLaunch.Visibility = Visibility.Visible;
                        this._progressViewModel.ErrorMessage = SAInstaller.InstallerCompleteMessage;

                        // silentWithUI and show launch the SupportAssist UI and exit;
                        // ExitApplication does not return, so the check below runs only in other
                        // modes.
                        if (this.isSilentWithUI || this.isShowUI)
                        {
                            ApplicationConstant.ExitCodeReturned = ApplicationConstant.ExitCode.ExitSuccess;
                            InstallerUtility.LaunchSupportAssistUI();
                            this.ExitApplication();
                        }
                        // Hidden runs and eSupport exit at once; a visible run with no argument
                        // stays on the completion screen until the user or the timer closes it.
                        if (!ApplicationInfo.IsUIVisible || this.isESupport)
                        {
                            ApplicationConstant.ExitCodeReturned = ApplicationConstant.ExitCode.ExitSuccess;
                            this.ExitApplication();
                        }

                    }
                    else
                    {
                        if (this.isESupport)
                        {
                            this.ControlWindowVisibility(ProgressWindowGrid.InstallStatus);

                            // Hides the main window of the first process named
                            // SupportAssistInstaller, which may be this process or another copy.
                            Process[] pname = Process.GetProcessesByName("SupportAssistInstaller");
                            if (pname != null && pname.Length > 0)
                            {
                                var keyhandle = pname.FirstOrDefault().MainWindowHandle;
                                ShowWindow(keyhandle, 0);
                            }
                        }
                        else
                        {
                            this.ControlWindowVisibility(ProgressWindowGrid.InstallStatus);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Support for the Downloading of the SupportAssist UI , SupportAssist and framework
        /// </summary>
        /// <param name="isDownload">True if the download is succeeded , False if the download is failed</param>
        private void SupportAssistInstallerPackage_OnDownload(bool isDownload)
        {
            // Download status arrives off the window's thread, so the UI update goes through the
            // dispatcher.
            this.Dispatcher.Invoke((MethodInvoker)delegate
            {
                if (isDownload)
                {
                    // A started download enables Cancel and shows the percent label. Upgrades and
                    // fresh installs get different texts, and a fresh install names full or base
                    // files according to IsMspBeingDownloaded.
                    this.ProgressWindow.btnCancel.IsEnabled = true;
                    this.ProgressWindow.lblSize.Visibility = Visibility.Visible;

                    if (!ApplicationInfo.IsUpgrade)
                    {
                        if (ApplicationConstant.IsMspBeingDownloaded)
                        {
                            this._progressViewModel.ProgressMessage = SAInstaller.InstallerFilesMessageFull;
                        }
                        else
                        {
                            this._progressViewModel.ProgressMessage = SAInstaller.InstallerFilesMessageBase;
                        }

                        this._progressViewModel.ProgressHeader = SAInstaller.InstallerFiles;
                    }
                    else
                    {
                        this._progressViewModel.ProgressHeader = SAInstaller.InstallerUpdate;
                        this._progressViewModel.ProgressMessage = SAInstaller.InstallerUpdateMessage;
                    }
                }
                else
                {
                    // A download that ends or fails disables Cancel and resets the label to a
                    // hidden 0%, ready for the next download.
                    this.ProgressWindow.btnCancel.IsEnabled = false;
                    this.ProgressWindow.lblSize.Visibility = Visibility.Hidden;
                    this.ProgressWindow.lblSize.Content = "0%";
                }
            });
        }

        /// <summary>
        /// Timers the elapsed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer fires on a thread-pool thread, so the exit runs on the window's
            // thread, where the Invoke inside ReleaseMutex then runs inline.
            this.Dispatcher.Invoke((MethodInvoker)delegate
            {
                ApplicationConstant.ExitCodeReturned = ApplicationConstant.ExitCode.ExitSuccess;
                this.ExitApplication();
            });
        }

        /// <summary>
        /// Changing the User Interface window if any problem occurs.
        /// </summary>
        private void ChangingUserInterface()
        {
            this.Dispatcher.Invoke((MethodInvoker)delegate
            {
                // Defaults come first: the cancel header and the unexpected-error message. Each
                // case below overrides the header, the message or both, and a case that sets only
                // the message keeps the default header.
                this.ControlWindowVisibility(ProgressWindowGrid.ErrorOccured);
                this._progressViewModel.ErrorHeader = SAInstaller.InstallerCancelMessage;
                this._progressViewModel.ErrorMessage = SAInstaller.UnexpectedErrorMessage;
                this.ProgressWindow.lblLink.Visibility = Visibility.Hidden;
                this.ProgressWindow.imgGreentick.Visibility = Visibility.Hidden;

                // For example, ExitNoEnoughSpace keeps the cancel header and shows the space
                // message, while ExitNoHigherVersion replaces both with the up-to-date texts.
                switch (ApplicationConstant.ExitCodeReturned)
                {
                    case ApplicationConstant.ExitCode.ExitCommercialClientInstalled:
                        this._progressViewModel.ErrorMessage = SAInstaller.CommercialInstalledMessage;
                        break;
                    case ApplicationConstant.ExitCode.ExitCommercialServerInstalled:
                        this._progressViewModel.ErrorMessage = SAInstaller.ProManageInstalledMessage;
                        break;
                    case ApplicationConstant.ExitCode.DotnetInstallationSuccess:
                        this._progressViewModel.ErrorHeader = SAInstaller.RestartMessage;
                        this._progressViewModel.ErrorMessage = SAInstaller.InstallerFrameworkRestart;
                        break;
                    case ApplicationConstant.ExitCode.ExitNoHigherVersion:
                        this._progressViewModel.ErrorHeader = SAInstaller.UpToDateMessage;
                        this._progressViewModel.ErrorMessage = SAInstaller.InstallerNoHigerVersion;
                        break;
                    case ApplicationConstant.ExitCode.ExitNoEnoughSpace:
                        this._progressViewModel.ErrorMessage = SAInstaller.InstallerSpaceMessage;
                        break;
                    case ApplicationConstant.ExitCode.ExitPlatformUnSupported:
                        this._progressViewModel.ErrorHeader = SAInstaller.PlatformUnSupported;
                        this._progressViewModel.ErrorMessage = SAInstaller.InstallerPlatformMessage;
                        break;
                    case ApplicationConstant.ExitCode.ExitOSUnSupported:
                        this._progressViewModel.ErrorHeader = SAInstaller.OSUnSupported;
                        this._progressViewModel.ErrorMessage = SAInstaller.InstallerOSMessage;
                        break;
                    case ApplicationConstant.ExitCode.ExitDirectoryCreationFailed:
                        this._progressViewModel.ErrorHeader = SAInstaller.InstallerFailedMessage;
                        this._progressViewModel.ErrorMessage = SAInstaller.DirectoryCreationFailed;
                        break;
                    case ApplicationConstant.ExitCode.ExitCabFileDownloadFailed:
                        this._progressViewModel.ErrorHeader = SAInstaller.DownloadFailedMessage;
                        this._progressViewModel.ErrorMessage = SAInstaller.FileDownloadFailedMessage;
                        break;
                    case ApplicationConstant.ExitCode.ExitCabFileValidationFailed:
                        this._progressViewModel.ErrorMessage = SAInstaller.ValidationFailedMessage;
                        break;
                    case ApplicationConstant.ExitCode.ExitDecompressionFailed:
                        this._progressViewModel.ErrorHeader = SAInstaller.InstallerFailedMessage;
                        this._progressViewModel.ErrorMessage = SAInstaller.DecompressionFailedMessage;
                        break;
                    case ApplicationConstant.ExitCode.ExitApplicationDownloadFailed:
                        this._progressViewModel.ErrorHeader = SAInstaller.DownloadFailedMessage;
                        this._progressViewModel.ErrorMessage = SAInstaller.ApplicationFileDownlaodFailed;
                        break;
                    case ApplicationConstant.ExitCode.ExitUIDownloadFailed:
                        this._progressViewModel.ErrorHeader = SAInstaller.DownloadFailedMessage;
                        this._progressViewModel.ErrorMessage = SAInstaller.ApplicationFileDownlaodFailed;
                        break;
                    case ApplicationConstant.ExitCode.ExitApplicationValidationFailed:
                        this._progressViewModel.ErrorMessage = SAInstaller.ApplicationFileValidationFailed;
                        break;
                    case ApplicationConstant.ExitCode.ExitUIValidationFailed:
                        this._progressViewModel.ErrorMessage = SAInstaller.ApplicationFileValidationFailed;
                        break;
                    case ApplicationConstant.ExitCode.ExitApplicationSetupFailed:
                        this._progressViewModel.ErrorMessage = SAInstaller.ApplicationFileValidationFailed;
                        break;
                    case ApplicationConstant.ExitCode.ExitUISetupFailed:
                        this._progressViewModel.ErrorMessage = SAInstaller.ApplicationFileValidationFailed;
                        break;
                    case ApplicationConstant.ExitCode.ExitProcessCreationFailed:
                        this._progressViewModel.ErrorHeader = SAInstaller.InstallerFailedMessage;
                        this._progressViewModel.ErrorMessage = SAInstaller.ApplicationFileInstallationFailed;
                        break;
                    case ApplicationConstant.ExitCode.ExitAgentProcessCreationFailed:
                        this._progressViewModel.ErrorHeader = SAInstaller.InstallerFailedMessage;
                        this._progressViewModel.ErrorMessage = SAInstaller.ApplicationFileInstallationFailed;
                        break;
                    case ApplicationConstant.ExitCode.ExitFrameworkDownloadFailed:
                        this._progressViewModel.ErrorHeader = SAInstaller.DownloadFailedMessage;
                        this._progressViewModel.ErrorMessage = SAInstaller.FrameowrkDownloadFailed;
                        break;
                    case ApplicationConstant.ExitCode.ExitGeneralException:
                        this._progressViewModel.ErrorHeader = SAInstaller.InstallerFailedMessage;
                        this._progressViewModel.ErrorMessage = SAInstaller.ApplicationFileInstallationFailed;
                        break;
                    case ApplicationConstant.ExitCode.ExitMultipleInstanceMaster:
                        this._progressViewModel.ErrorHeader = SAInstaller.ApplicationBusyMessage;
                        this._progressViewModel.ErrorMessage = SAInstaller.SupportAssistUIRunning;
                        break;
                    default:
                        // Any code not listed here, ExitSuccess and ExitCancel included, is
                        // rewritten to ExitGeneralException, which then becomes the process exit
                        // code.
                        ApplicationConstant.ExitCodeReturned = ApplicationConstant.ExitCode.ExitGeneralException;
                        this._progressViewModel.ErrorHeader = SAInstaller.InstallerFailedMessage;
                        this._progressViewModel.ErrorMessage = SAInstaller.ApplicationFileInstallationFailed;
                        break;
                }

                // This runs after the switch: with no network and no proxy set, the exit code
                // becomes ExitNoNetworkAvailable and the message asks for proxy details first,
                // while the header chosen above stays. Once RetryDownload has set a proxy, this
                // override no longer applies.
                if (ApplicationConstant.IsNoNetworkAvailable && ApplicationInfo.Proxy == null)
                {
                    Logger.Error(string.Format("No network available is returned with exitcode: {0}", ApplicationConstant.ExitCodeReturned));
                    ApplicationConstant.ExitCodeReturned = ApplicationConstant.ExitCode.ExitNoNetworkAvailable;
                    this.ProgressWindow.lblLink.Visibility = Visibility.Visible;
                    this._progressViewModel.ErrorMessage = SAInstaller.InstallerProxyFirstMessage;
                }
            });
        }

        /// <summary>
        /// Supports for progress in downloading the file
        /// </summary>
        /// <param name="percentage">Percentage of the download completed</param>
        /// <param name="ContentLength">Length of the content in the percentage completed</param>
        private void SupportAssistInstallerPackage_OnProgress(int percentage, int ContentLength, string extensionDownloaded)
        {
            this.Dispatcher.Invoke((MethodInvoker)delegate
            {
                // Only the percentage is shown, so 42 becomes 42%; content length and extension do
                // not affect the label.
                this.ProgressWindow.lblSize.Content = percentage.ToString() + "%";
            });
        }

        /// <summary>
        /// Loads the height width of the window
        /// </summary>
        private void LoadHeightWidth()
        {
            // AllowsTransparency must be set before the window handle exists, or WPF throws; this
            // method is called only from the constructor path or when the handle is still zero.
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Opacity = 1;
            this.ShowInTaskbar = true;
            this.AllowsTransparency = true;
            // Setting Topmost to true and then false raises the window above others once without
            // keeping it pinned on top.
            this.Topmost = true;
            this.Topmost = false;
            this.Focus();
            this.Show();
        }

        /// <summary>
        /// Cancels the download and installation.
        /// </summary>
        private void CancelDownloadAndInstallation()
        {
            // WorkerSupportsCancellation stays false until StartBackgroundWorker has run on
            // worker, so a Cancel before the first run does nothing; retryWorker is not checked.
            if (this.worker.WorkerSupportsCancellation)
            {
                // CancelAsync only sets CancellationPending, which DoWork checks at its start, so
                // the running download is stopped directly through DownloadManager.
                this.worker.CancelAsync();
                DownloadManager.DownloadManager.StopDownload();
                // Handlers are unhooked before exit so that no late progress or completion event
                // touches the window.
                this.RemovePropertyChanged();
                ApplicationConstant.ExitCodeReturned = ApplicationConstant.ExitCode.ExitCancel;
                this.ExitApplication();
            }
        }

        /// <summary>
        /// Sets the grid visibility which need to be shown
        /// </summary>
        private void ControlWindowVisibility(ProgressWindowGrid gridVisible)
        {
            this.Dispatcher.Invoke((MethodInvoker)delegate
            {
                // Exactly one of the three grids is visible afterwards; any value other than
                // InstallStatus and ProxyDetails selects the error grid.
                if (gridVisible == ProgressWindowGrid.InstallStatus)
                {
                    this.ProgressWindow.ProxyDetails.Visibility = Visibility.Collapsed;
                    this.ProgressWindow.InstallStatus.Visibility = Visibility.Visible;
                    this.ProgressWindow.ErrorOccured.Visibility = Visibility.Collapsed;
                }
                else if (gridVisible == ProgressWindowGrid.ProxyDetails)
                {
                    this.ProgressWindow.ProxyDetails.Visibility = Visibility.Visible;
                    this.ProgressWindow.InstallStatus.Visibility = Visibility.Collapsed;
                    this.ProgressWindow.ErrorOccured.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.ProgressWindow.ProxyDetails.Visibility = Visibility.Collapsed;
                    this.ProgressWindow.InstallStatus.Visibility = Visibility.Collapsed;
                    this.ProgressWindow.ErrorOccured.Visibility = Visibility.Visible;
                }
            });
        }

        /// <summary>
        /// Releases the mutex.
        /// </summary>
        private void ReleaseMutex()
        {
            try
            {
                // The mutex is owned by the UI thread that created it, and ReleaseMutex throws on
                // any other thread, so release and Dispose run through the dispatcher.
                this.Dispatcher.Invoke((MethodInvoker)delegate
                {
                    if (this.mutex != null)
                    {
                        this.mutex.ReleaseMutex();
                        this.mutex.Dispose();
                    }
                });
            }
            catch (Exception ex)
            {
                // A failed release is only logged; ExitApplication still goes on to
                // Environment.Exit.
                Logger.Error(string.Format("Exception Occurred while releasing the held Resources {0}", ex));
            }
        }

        /// <summary>
        /// Removes the property changed.
        /// </summary>
        private void RemovePropertyChanged()
        {
            Logger.Info("Releasing all the held Resources");
            // Each -= builds a delegate for the same instance and method as the one added in
            // worker_DoWork; such delegates compare equal, so the earlier subscription is removed.
            AutoUpgradeHelper.SupportAssistInstallerPackage.OnProgress -= new AutoUpgradeHelper.SupportAssistInstallerPackage.OnDownloadProgress(this.SupportAssistInstallerPackage_OnProgress);
            AutoUpgradeHelper.SupportAssistInstallerPackage.OnDownload -= new AutoUpgradeHelper.SupportAssistInstallerPackage.OnDownloadStatus(this.SupportAssistInstallerPackage_OnDownload);
            AutoUpgradeHelper.SupportAssistInstallerPackage.OnInstall -= new AutoUpgradeHelper.SupportAssistInstallerPackage.OnInstallStatus(this.SupportAssistInstallerPackage_OnInstall);
            InstallSupportAssist.OnFailure -= this.InstallSupportAssist_OnFailure;
        }
    }

}
