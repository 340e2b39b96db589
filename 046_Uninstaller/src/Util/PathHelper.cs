/*
 * Builds the paths the uninstaller works with: the per-user and machine-wide data folders, a temp
 * folder, and a ProgramData folder named after the build number from the executable's file
 * version. The uninstall directory is the command-line root argument when one is given, else the
 * executable's own folder. RetrieveTopLevelDir cuts that path back to the first segment of the
 * generated top-level tail. VerifyTopLevelDir checks that the resulting folder has that expected
 * name, and records a telemetry failure when it does not.
 */
using NLog;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Uninstaller.Telemetry;

namespace Uninstaller.Util
{
    internal class PathHelper
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private const string MelvatoDirectory = "MelvaTo";

        public static string GetOSPath(string unsanitizedPath)
        {
            // Only forward slashes are converted, so the generated tail constant can be matched
            // against Windows paths.
            return unsanitizedPath.Replace('/', Path.DirectorySeparatorChar);
        }

        public static string GetMelvatoTempFilesDir()
        {
            return Path.Combine(Path.GetTempPath(), MelvatoDirectory);
        }

        public static bool IsSubDirectoryOf(string candidateDir, string otherDir)
        {
            try
            {
                DirectoryInfo info = new DirectoryInfo(candidateDir);
                DirectoryInfo otherDirInfo = new DirectoryInfo(otherDir);
                // Walks up one parent at a time. A candidate equal to otherDir itself returns
                // false, because only its ancestors are compared.
                while (info.Parent != null)
                {
                    // The comparison is ordinal and case-sensitive, so both paths must be spelled
                    // the same way to match.
                    if (info.Parent.FullName == otherDirInfo.FullName)
                    {
                        return true;
                    }

                    info = info.Parent;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Unable to check directories {0} and {1}", candidateDir, otherDir);
            }

            return false;
        }

        public static string GetProgramDataMelvatoBdidDir()
        {
            return Path.Combine(
                GetProgramDataMelvatoDir(),
                GetBdid());
        }

        public static string GetProgramDataMelvatoDir()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                MelvatoDirectory);
        }

        public static string GetAppDataMelvatoDir()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                MelvatoDirectory);
        }

        public static string GetBdid()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileBuildPart.ToString();
        }

        public static bool VerifyTopLevelDir(string topLevelDir)
        {
            // The expected name is the first segment of the tail. A null or blank topLevelDir
            // fails before DirectoryInfo is built.
            string topLevelDirNameExpected =
                GetOSPath(CodegenConstants.CodegenTopLevelDirectoryTail).Split(Path.DirectorySeparatorChar)[0];
            if (string.IsNullOrWhiteSpace(topLevelDir) ||
                !string.Equals(new DirectoryInfo(topLevelDir).Name, topLevelDirNameExpected,
                    StringComparison.OrdinalIgnoreCase))
            {
                Log.Error("The resolved top level directory is invalid. Not running uninstall from that location!");
                TelemetryHelper.PushUninstallRecord(TelemetryEvent.FailureRunUninstall,
                    "The top level uninstall directory is invalid: " + topLevelDir);
                return false;
            }

            return true;
        }

        public static string RetrieveUninstallDir(string commandLineRootArg)
        {
            if (!string.IsNullOrWhiteSpace(commandLineRootArg))
            {
                return commandLineRootArg;
            }

            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static string RetrieveTopLevelDir(string uninstallDir)
        {
            string uninstallDirPartial = GetOSPath(CodegenConstants.CodegenTopLevelDirectoryTail);
            // LastIndexOf uses the last occurrence of the tail. For example, with tail "src/bin"
            // and uninstallDir "D:\app\src\bin\x", the match starts after "D:\app\" and the result
            // is "D:\app\src".
            int index = GetOSPath(uninstallDir).LastIndexOf(uninstallDirPartial);
            if (index != -1)
            {
                string uninstallPartDir = uninstallDirPartial.Split(Path.DirectorySeparatorChar)[0];
                string srcDirPath = Path.Combine(GetOSPath(uninstallDir).Substring(0, index), uninstallPartDir);
                return srcDirPath;
            }

            // Null when the tail is absent. VerifyTopLevelDir then rejects the null value.
            return null;
        }
    }
}
