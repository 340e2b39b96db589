namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// The members of ApplicationConstant that the detect service (part 038) reads: whether the agent's
    /// Bootstrapper is loaded in its process, and the installer exit codes it maps for the support page.
    /// </summary>
    public static partial class ApplicationConstant
    {
        /// <summary>
        /// True once the agent's Bootstrapper has started the main service inside this process (the
        /// Bootstrapper sets it); until then the detect service loads Bootstrapper.dll itself.
        /// </summary>
        public static bool isBootstrapperLoaded { get; set; }

        /// <summary>
        /// Exit codes of the installer run by the detect service (Success and 1001..1010), and the
        /// codes it reports to the support page after mapping them (2001..2006).
        /// </summary>
        public enum ExitCode
        {
            Success = 0,
            UpdateFailed = 1001,
            NoUpdateMSP,
            Success1,
            Root,
            NoActiveMSP,
            ISRaisex86AppFromx64App,
            RebootPending,
            NoUserInterfaceOption,
            SADebugging,
            NoUI,
            InstallationComplete = 2001,
            NoUpdate,
            OngoingInstallation,
            Debugging,
            GenericFailure,
            ExpectionWhileInvokingInstaller
        }
    }
}
