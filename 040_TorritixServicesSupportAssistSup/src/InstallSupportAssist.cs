using System;
using System.IO;
using System.Net;
using Microsoft.Win32;
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.FactoryHelper;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.SupportAssistInstaller.ApplicationSettings;
using Torritix.Services.SupportAssist.SupportAssistInstaller.Utility;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistInstaller
{
    /// <summary>
    /// The install behind the window: the OS and prerequisite checks, the .NET Framework install, and the
    /// product install (the base package, then for all but BSA the full package as a patch), each downloaded
    /// from the FTPServer setting, signature-checked and run through msiexec. A failure sets
    /// ApplicationConstant.ExitCodeReturned and raises OnFailure.
    /// </summary>
    public class InstallSupportAssist : IInstaller
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(InstallSupportAssist));

        public const string BasePackage = "SupportAssistx64.msi";

        public const string FullPackage = "SupportAssistx64.msp";

        public const string FrameworkInstaller = "ndp48-x86-x64-allos-enu.exe";

        /// <summary>
        /// Release value of .NET Framework 4.8, the version the agent needs.
        /// </summary>
        private const int RequiredFrameworkRelease = 528040;

        private const string FrameworkKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

        public static event Action OnFailure;

        /// <summary>
        /// Windows 8 or later (SystemUtility.checkOSVersion); else ExitOSUnSupported.
        /// </summary>
        public bool IsOSCompatibile()
        {
            if (SystemUtility.checkOSVersion())
            {
                return true;
            }
            Logger.Error("Operating system not supported: " + Environment.OSVersion);
            ApplicationConstant.ExitCodeReturned = ApplicationConstant.ExitCode.ExitOSUnSupported;
            return false;
        }

        public bool IsRequiredDotNetFrameworkInstalled()
        {
            using (RegistryKey key = BootstrapperUtility.GetBaseRegistryValue().OpenSubKey(FrameworkKey))
            {
                return Convert.ToInt32(key?.GetValue("Release") ?? 0) >= RequiredFrameworkRelease;
            }
        }

        /// <summary>
        /// A Torritix (or Cyberel) device with no commercial client or ProManage installed and no SupportAssist
        /// window open; else the exit code that tells which check failed.
        /// </summary>
        public bool PrerequisiteCheck()
        {
            object manufacturer;
            InstallerUtility.GetSystemComponents(new[] { "Manufacturer" }).TryGetValue("Manufacturer", out manufacturer);
            string maker = Convert.ToString(manufacturer).ToLowerInvariant();
            if (!maker.Contains("torritix") && !maker.Contains("cyberel"))
            {
                return Fail(ApplicationConstant.ExitCode.ExitPlatformUnSupported, "Platform not supported: " + manufacturer);
            }
            if (IsKeyPresent(SystemUtility.SupportAssistAgentKey))
            {
                return Fail(ApplicationConstant.ExitCode.ExitCommercialClientInstalled, "Commercial client installed");
            }
            if (IsKeyPresent(SystemUtility.SupportAssistAgentKeyForProManage))
            {
                return Fail(ApplicationConstant.ExitCode.ExitCommercialServerInstalled, "ProManage installed");
            }
            if (InstallerUtility.CheckIfSAUIIsVisible())
            {
                return Fail(ApplicationConstant.ExitCode.ExitMultipleInstanceMaster, "SupportAssist UI is running");
            }
            return true;
        }

        /// <summary>
        /// Installs the product; the window follows the package events. Raises OnFailure on a failed step.
        /// </summary>
        public void InstallProduct()
        {
            try
            {
                ApplicationInfo.IsUpgrade = !string.IsNullOrEmpty(BootstrapperUtility.GetPropertyValue(FactoryConstant.RegistrySAAKey, "Version"));
                ApplicationConstant.IsMspBeingDownloaded = false;
                if (!InstallSupportAssistAgent())
                {
                    OnFailure?.Invoke();
                    return;
                }
                if (FactoryHelper.FactoryHelper.ProjectType == EProjectType.BSA)
                {
                    return;
                }
                ApplicationConstant.IsMspBeingDownloaded = true;
                if (!DownloadAndInstall(FullPackage))
                {
                    OnFailure?.Invoke();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while installing the product", ex);
                ApplicationConstant.ExitCodeReturned = ApplicationConstant.ExitCode.ExitGeneralException;
                OnFailure?.Invoke();
            }
        }

        /// <summary>
        /// Downloads, checks and installs the base package; an eSupport run records the EULA the support page
        /// took first.
        /// </summary>
        public bool InstallSupportAssistAgent()
        {
            if (ApplicationConstant.ProcessArgs == ApplicationConstant.ProcessArgument.eSupport)
            {
                InstallerUtility.GenerateEulaKeyForESupport();
            }
            return DownloadAndInstall(BasePackage);
        }

        /// <summary>
        /// Downloads, checks (Microsoft's signature) and runs the .NET Framework installer. A restart it asks
        /// for sets ApplicationInfo.IsRestartRequired.
        /// </summary>
        public bool InstallDotNetFramework()
        {
            string installer = Download(FrameworkInstaller, ApplicationConstant.ExitCode.ExitFrameworkDownloadFailed);
            if (installer == null)
            {
                return false;
            }
            if (!CertificateUtility.ValidateCertificateSignatureAndSubject(installer, new[] { "Microsoft" }))
            {
                return Fail(ApplicationConstant.ExitCode.ExitFrameworkDownloadFailed, "Framework installer failed the signature check");
            }
            int exitCode = new ServiceWindowLauncher().StartProcess(Path.GetDirectoryName(installer), Path.GetFileName(installer), "/q /norestart");
            if (exitCode == -1)
            {
                return Fail(ApplicationConstant.ExitCode.ExitProcessCreationFailed, "Framework installer could not be started");
            }
            ApplicationInfo.IsRestartRequired = exitCode == 3010 || exitCode == 1641;
            if (exitCode != 0 && !ApplicationInfo.IsRestartRequired)
            {
                return Fail(ApplicationConstant.ExitCode.ExitGeneralException, "Framework installer ended with " + exitCode);
            }
            return true;
        }

        /// <summary>
        /// Runs a downloaded, signature-checked package through msiexec: ExitAgentProcessCreationFailed when
        /// msiexec can't start, ExitApplicationSetupFailed when it fails.
        /// </summary>
        public bool InstallPackage(string packagePath)
        {
            int exitCode = SupportAssistInstallerPackage.InstallPackage(packagePath);
            if (exitCode == -1)
            {
                return Fail(ApplicationConstant.ExitCode.ExitAgentProcessCreationFailed, "msiexec could not be started");
            }
            if (exitCode != 0 && exitCode != 3010)
            {
                return Fail(ApplicationConstant.ExitCode.ExitApplicationSetupFailed, string.Format("msiexec ended with {0} for {1}", exitCode, packagePath));
            }
            return true;
        }

        private bool DownloadAndInstall(string packageName)
        {
            string package = Download(packageName, ApplicationConstant.ExitCode.ExitApplicationDownloadFailed);
            if (package == null)
            {
                return false;
            }
            if (!CertificateUtility.ValidateCertificateSignatureAndSubject(package))
            {
                return Fail(ApplicationConstant.ExitCode.ExitApplicationValidationFailed, packageName + " failed the signature check");
            }
            return InstallPackage(package);
        }

        /// <summary>
        /// The downloaded file's path, or null with the exit code set (ExitDirectoryCreationFailed when the
        /// download folder can't be made).
        /// </summary>
        private static string Download(string fileName, ApplicationConstant.ExitCode failure)
        {
            IAutoUpdateSettings settings = ApplicationConfiguration.AppSettings.AutoUpdateSettings;
            string folder = Path.Combine(settings.TemporaryDownloadPath, "SupportAssistInstaller");
            try
            {
                Directory.CreateDirectory(folder);
            }
            catch (Exception ex)
            {
                Fail(ApplicationConstant.ExitCode.ExitDirectoryCreationFailed, "Download folder could not be created: " + ex.Message);
                return null;
            }
            string filePath = Path.Combine(folder, fileName);
            bool isNetworkError;
            ApplicationConstant.IsNoNetworkAvailable = false;
            if (SupportAssistInstallerPackage.DownloadPackage(settings.FtpServerUrl.TrimEnd('/') + "/" + fileName, filePath, GetProxy(), out isNetworkError))
            {
                return filePath;
            }
            ApplicationConstant.IsNoNetworkAvailable = isNetworkError;
            Fail(failure, "Download failed: " + fileName);
            return null;
        }

        /// <summary>
        /// The proxy entered in the window, else the agent's proxy read over the pipe, else none.
        /// </summary>
        private static IWebProxy GetProxy()
        {
            Proxy agentProxy = ApplicationInfo.ManualProxy;
            if (ApplicationInfo.Proxy != null || agentProxy == null || string.IsNullOrEmpty(agentProxy.ProxyAddress))
            {
                return ApplicationInfo.Proxy;
            }
            string address = agentProxy.ProxyAddress.StartsWith("http://") ? agentProxy.ProxyAddress : "http://" + agentProxy.ProxyAddress;
            var proxy = new WebProxy(string.Format("{0}:{1}", address, agentProxy.ProxyPort), false);
            if (!string.IsNullOrEmpty(agentProxy.ProxyUserName) && !string.IsNullOrEmpty(agentProxy.ProxySecretCode))
            {
                proxy.Credentials = new NetworkCredential(agentProxy.ProxyUserName, agentProxy.ProxySecretCode, agentProxy.ProxyDomain ?? string.Empty);
            }
            return proxy;
        }

        private static bool IsKeyPresent(string subKey)
        {
            using (RegistryKey key = BootstrapperUtility.GetBaseRegistryValue().OpenSubKey(subKey))
            {
                return key != null;
            }
        }

        private static bool Fail(ApplicationConstant.ExitCode exitCode, string message)
        {
            Logger.Error(message);
            ApplicationConstant.ExitCodeReturned = exitCode;
            return false;
        }
    }
}
