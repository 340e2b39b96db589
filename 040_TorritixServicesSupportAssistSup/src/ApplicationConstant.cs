using System;
using System.Linq;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistInstaller
{
    /// <summary>
    /// The installer's run mode (from its first argument), its exit code and the download state the
    /// window reads.
    /// </summary>
    public static class ApplicationConstant
    {
        /// <summary>
        /// Run modes of the installer.
        /// </summary>
        public enum ProcessArgument
        {
            silent,
            silentWithUI,
            show,
            None,
            autoUpdate,
            eSupport
        }

        /// <summary>
        /// Exit codes of the process (Environment.Exit).
        /// </summary>
        public enum ExitCode
        {
            ExitSuccess = 0,
            ExitCancel,
            ExitMultipleInstance,
            ExitMultipleInstanceMaster,
            ExitPrivacyPolicyNotAccepted,
            ExitCommercialClientInstalled,
            ExitCommercialServerInstalled,
            DotnetInstallationSuccess,
            ExitNoHigherVersion,
            ExitNoEnoughSpace,
            ExitPlatformUnSupported,
            ExitOSUnSupported,
            ExitDirectoryCreationFailed,
            ExitCabFileDownloadFailed,
            ExitCabFileValidationFailed,
            ExitDecompressionFailed,
            ExitApplicationDownloadFailed,
            ExitApplicationValidationFailed,
            ExitApplicationSetupFailed,
            ExitUIDownloadFailed,
            ExitUIValidationFailed,
            ExitUISetupFailed,
            ExitProcessCreationFailed,
            ExitAgentProcessCreationFailed,
            ExitFrameworkDownloadFailed,
            ExitGeneralException,
            ExitNoNetworkAvailable
        }

        public static ProcessArgument ProcessArgs { get; set; } = ProcessArgument.None;

        public static ExitCode ExitCodeReturned { get; set; } = ExitCode.ExitSuccess;

        /// <summary>
        /// Set when a download failed because no server could be reached.
        /// </summary>
        public static bool IsNoNetworkAvailable { get; set; }

        /// <summary>
        /// True while the full package (the patch after the base package) is downloaded and installed.
        /// </summary>
        public static bool IsMspBeingDownloaded { get; set; }

        /// <summary>
        /// The run mode for the installer's first argument, in the words its callers send (EProcessArgument
        /// names: Silent, Silentwithui, Showui, Autoupdate, AUTOUPDATE, HeartBeatAutoUpgrade, Esupport,
        /// Noargument, None; any case, quotes ignored). No argument or an unknown word runs as None.
        /// </summary>
        public static ProcessArgument ToProcessArgument(string argument)
        {
            string name = Enum.GetNames(typeof(EProcessArgument))
                .FirstOrDefault(n => n.Equals((argument ?? string.Empty).Trim().Trim('"'), StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                return ProcessArgument.None;
            }
            switch ((EProcessArgument)Enum.Parse(typeof(EProcessArgument), name))
            {
                case EProcessArgument.Silent:
                    return ProcessArgument.silent;
                case EProcessArgument.Silentwithui:
                    return ProcessArgument.silentWithUI;
                case EProcessArgument.Showui:
                    return ProcessArgument.show;
                case EProcessArgument.Autoupdate:
                case EProcessArgument.HeartBeatAutoUpgrade:
                    return ProcessArgument.autoUpdate;
                case EProcessArgument.Esupport:
                    return ProcessArgument.eSupport;
                default:
                    return ProcessArgument.None;
            }
        }
    }
}
