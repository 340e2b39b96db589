/*
 * Holds the names, relative registry paths, install and data folders, Windows service settings and
 * exit codes for the SupportAssist agent deployment tool. Folder paths are built once, when the
 * type is first used, from environment variables with special-folder fallbacks. SAVersionValue and
 * SATempBackupPath are the only members with setters, so they are the only values other code can
 * replace at runtime. ExitCode members are cast to int and returned from Main as the process exit
 * code.
 */
using System;
using System.IO;
using System.Reflection;

namespace Torritix.Services.SupportAssist.SupportAssistDeployment
{
    public static class ApplicationConstant
    {
        public const string SupportAssistAgentKey = "SupportAssistAgent";
        public const string TorritixKey = "Torritix";
        /// <summary>
        /// Path.Combine uses the Windows separator, giving Software\Torritix\SupportAssistAgent.
        /// This is a key path below a registry hive, not a disk path. HKLM_SW and TorritixKey are
        /// consts, so declaring them further down does no harm.
        /// </summary>
        public static readonly string SARegKey = Path.Combine(HKLM_SW, TorritixKey, SupportAssistAgentKey);
        /// <summary>
        /// Defaults to the entry executable's assembly version as four-part text, for example
        /// 1.2.3.4.
        /// </summary>
        public static string SAVersionValue { get; set; } = Assembly.GetEntryAssembly().GetName().Version.ToString();
        public static readonly string SABinaryFolderName = "SupportAssistBinaries";
        /// <summary>
        /// Resolves below the current user's temp folder, for example
        /// %TEMP%\SupportAssistAgent\SupportAssistBin.
        /// </summary>
        public static string SATempBackupPath { get; set; } = Path.Combine(Path.GetTempPath(), SupportAssistAgentKey, "SupportAssistBin");
        /// <summary>
        /// The ProgramFiles environment variable is used first. The special folder is read only
        /// when that variable is unset, so a typical result is C:\Program
        /// Files\Torritix\SupportAssistAgent.
        /// </summary>
        public static readonly string SAInstalllDir = Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles") ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), TorritixKey, SupportAssistAgentKey);
        /// <summary>
        /// Static readonly fields are initialized in textual order. This line must stay below
        /// SAInstalllDir, and SAAppPath and AgentServiceBinaryPath must stay below it. If moved
        /// above their source, they would read null and Path.Combine would throw during type
        /// initialization.
        /// </summary>
        public static readonly string SABinaryPath = Path.Combine(SAInstalllDir, "bin");
        public static readonly string SAAppPath = Path.Combine(SABinaryPath, "App");
        public static readonly string scBinary = "sc.exe";
        /// <summary>
        /// Holds only the system directory. scBinary and schBinary hold the executable file names
        /// separately.
        /// </summary>
        public static readonly string scBinarypath = Environment.GetFolderPath(Environment.SpecialFolder.System);
        public static readonly string schBinary = "schtasks.exe";
        public static readonly string deploymentTaskName = "Torritix SupportAssistAgent Switch Installer";
        public const string RegistryCommercialKey = @"SOFTWARE\Torritix\SupportAssistBusinessClient";
        public const string RegistryKeyTorritixSA = "TorritixSA";
        public const string RegistryKeyTempbackup = "tempbackup";
        public const string InstallerFolderName = "Installer";
        public static readonly string SAReadmeName = "Readme10S.txt";
        public const string MSI = "SupportAssistx64.msi";
        public const string MSP = "SupportAssistx64.msp";
        public const string HKLM_SW = "Software";
        public const string FirstServiceStart = "FirstServiceStart";
        public const string InstallationDateTime = "InstallationDateTime";
        public const string ISUpgrade = "ISUpgrade";
        public const string key = "key";
        public const string SAVersion = "Version";
        public const string SAType = "Type";
        public const string FirstServiceStartvalue = "True";
        public const string SATypeValue = "Consumer10s";
        public const string FullPackageInstalled = "FullPackageInstalled";

        public const string ServiceName = "SupportAssistAgent";
        public const string ServiceDisplayName = "Torritix SupportAssist";
        public const string SupportAssistBinary = "SupportAssist.exe";
        public const string SAServiceDescription = "Torritix SupportAssist helps keep your PC running at its best by detecting many common problems and sending issue details to Torritix Technical Support agents on your behalf.";
        public const double RequiredSizeForDeploymentMB = 200;

        /// <summary>
        /// Uses the same variable-first, special-folder-fallback rule as SAInstalllDir, with the
        /// common application data folder. SupportAssistDataAgentFolder depends on this field, so
        /// it must stay below it.
        /// </summary>
        public static readonly string SupportAssistDataClientFolder = Path.Combine(Environment.GetEnvironmentVariable("ProgramData") ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist", "Client");
        public static readonly string SupportAssistDataAgentFolder = Path.Combine(SupportAssistDataClientFolder,"Agent");

         /// <summary>
         /// These are bare folder names with no parent path attached.
         /// </summary>
         public static readonly string[] AgentFolders = new[]
        {
            "ClickFeed",
            "Config",
            "db",
            "Downloads",
            "logs",
            "reports"
        };

        public static readonly string[] LogsFolders = new[]
        {
            "ApplicationLogs", "ClickStream",
            "Driver", "HardwareActivityLogs",
            "SoftwareActivityLogs"
        };
        public static readonly string AgentServiceBinaryPath = Path.Combine(SABinaryPath, "SupportAssistAgent.exe");
        public const int ServiceTimeoutMilliseconds = 10000;
        public const int ServiceActionsRestartValue = 10000;
        public const int ServiceActionsResetValue = 345600;

        /// <summary>
        /// Only Success, Error and None have explicit values. Every later member counts up from
        /// 101, so AnotherInstanceRunning is 102 and UserNotAdmin is 127. Inserting or reordering
        /// members shifts every code after that point, and so changes what the process reports to
        /// its caller.
        /// </summary>
        public enum ExitCode
        {
            Success = 0,
            Error = 100,
            None = 101,
            AnotherInstanceRunning,
            FreeSpaceNotExists,
            CommercialInstalled,
            SAAgentNotInstalled,
            WindowsInSMode,
            HigherVersionAlreadyInstalled,
            AdminAccessNotGranted,
            InvalidCommandLineArguments,
            InvalidFactoryArgValue,
            InvalidActionArgValue,
            RegistryAccessFailed,
            AddRegistryKeyfailed,
            AddRandomKeyFailed,
            BinaryFolderCreationFailed,
            LogFolderCreationFailed,
            DirectoryDeletionFailed,
            DirectoryCopyFailed,
            ServiceCreationFailed,
            ServiceStartFailed,
            ServiceStopFailed,
            ServiceDeleteFailed,
            MsiFailed,
            MsiFileNotAvaialable,
            MspFailed,
            MspFileNotAvaialable,
            UserNotAdmin
        }
    }
}
