/*
 * Stops running programs that were shipped inside an install directory before uninstall. It first
 * builds a blacklist of executable base names found anywhere under the directory, leaving out
 * installer and uninstaller files and folders. It then kills each running process whose name is on
 * that list and whose main module path contains the directory. A missing directory, an empty list,
 * or processes that have already exited all count as success. An unexpected error returns false
 * after being logged and sent to telemetry.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Uninstaller.Telemetry;

namespace Uninstaller.Util
{
    internal class ProcessKiller
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public static bool KillRunningProcesses(string dir)
        {
            try
            {
                if (!Directory.Exists(dir))
                {
                    Log.Info("The provided directory '{0}' does not exist. No processes to kill.", dir);
                    return true;
                }

                // The directory exists here, but the listing walks every subfolder, so an
                // unreadable subfolder throws and is handled by the outer catch.
                List<string> blacklist = BuildProcessBlackList(dir);
                if (blacklist.Count == 0)
                {
                    Log.Info("Blacklist is empty for directory '{0}'. No processes to kill.", dir);
                    return true;
                }

                Log.Info("Process blacklist for directory '{0}': {1}", dir, string.Join(", ", blacklist));

                // All stops at the first process that fails to be killed and returns false, so
                // later matches are left running. With no matching process it returns true.
                return Process.GetProcesses()
                    .Where(p => ShouldProcessBeKilled(p, dir, blacklist))
                    .All(TryKillProcess);
            }
            catch (Exception e)
            {
                string details = "Error when attempting to delete processes in directory '" + dir + "'";
                Log.Error(e, details);
                TelemetryHelper.PushExceptionRecord(e, details);
            }

            return false;
        }

        public static string GetProcessNameNoThrow(Process p)
        {
            return GetProcessInfoNoThrow(() => p.ProcessName);
        }

        public static string GetProcessIdNoThrow(Process p)
        {
            return GetProcessInfoNoThrow(() => p.Id.ToString());
        }

        public static string GetProcessPathNoThrow(Process p)
        {
            return GetProcessInfoNoThrow(() => p.MainModule.FileName);
        }

        /// <summary>
        /// Wraps a Process property read so that a process that has exited or is inaccessible
        /// yields null instead of an exception.
        /// </summary>
        private static string GetProcessInfoNoThrow(Func<string> method)
        {
            try
            {
                return method();
            }
            catch (InvalidOperationException)
            {
                Log.Info("Error getting process info. This likely means the process has already exited.");
            }
            catch (Exception e)
            {
                Log.Error(e, "Error getting process info.");
            }

            return null;
        }

        private static List<string> BuildProcessBlackList(string dir)
        {
            var extensions = new[] { ".exe", ".p5x" };
            // A whitelist entry excludes a file when it equals the file name. It also excludes
            // every file whose folder path contains it, ignoring case; for example, any folder
            // named "...\Uninstaller\..." matches "installer".
            var whitelist = new[] { "uninstaller.exe", "installer.exe", "installer" };

            Log.Info("Building process blacklist for directory {0}", dir);

            // For example, the files bin\App.exe, bin\Uninstaller.exe, tools\installer\setup.exe
            // and data\Helper.P5X give the blacklist ["App", "Helper"].
            return Directory.EnumerateFiles(dir, "*.*", SearchOption.AllDirectories)
                .Where(s => extensions.Any(ext => string.Equals(ext, Path.GetExtension(s), StringComparison.OrdinalIgnoreCase)))
                .Where(s => !whitelist.Any(name => string.Equals(name, Path.GetFileName(s), StringComparison.OrdinalIgnoreCase)))
                .Where(s => !whitelist.Any(name =>
                    Path.GetDirectoryName(s).ToLowerInvariant().Contains(name.ToLowerInvariant())))
                .Select(Path.GetFileNameWithoutExtension)
                .ToList();
        }

        private static bool ShouldProcessBeKilled(Process p, string topLevelDir, ICollection<string> blacklist)
        {
            string processName = GetProcessNameNoThrow(p);
            try
            {
                Log.Debug("Determining if process '{0}' should be killed", processName);

                // Process names carry no extension, so they match the base names in the blacklist
                // directly. The match is case-sensitive, and a null name never matches.
                if (!blacklist.Contains(processName))
                {
                    Log.Debug("Process '{0}' is not in the blacklist, ignoring it", processName);
                    return false;
                }

                // This is a plain case-sensitive substring test on the module path. If reading
                // MainModule is denied, the general catch returns false.
                if (!p.MainModule.FileName.Contains(topLevelDir))
                {
                    Log.Debug("Process '{0}' is not in the directory tree, ignoring it", processName);
                    return false;
                }

                return true;
            }
            catch (InvalidOperationException e)
            {
                Log.Info(e, "Error getting process info. This likely means the process has already exited.");
            }
            catch (Exception e)
            {
                Log.Error(e, "Error determining path of process {0}", processName);
            }

            return false;
        }

        private static bool TryKillProcess(Process p)
        {
            string processName = GetProcessNameNoThrow(p);
            string pid = GetProcessIdNoThrow(p);
            Log.Info("Attempting to kill process '{0}' with pid {1}", processName, pid);

            try
            {
                p.Kill();
                string label = "Terminated process '" + processName + "' with pid " + pid;
                Log.Info(label);
                TelemetryHelper.PushUninstallRecord(TelemetryEvent.RunUninstall, label);
                return true;
            }
            catch (InvalidOperationException e)
            {
                // A process that exited before Kill counts as successfully stopped.
                Log.Info(e, "Error killing process. This likely means the process has already exited.");
                return true;
            }
            catch (Exception e)
            {
                string details = "Failed to kill process " + processName + " with pid " + pid;
                Log.Error(e, details);
                TelemetryHelper.PushExceptionRecord(e, details);
            }

            return false;
        }
    }
}
