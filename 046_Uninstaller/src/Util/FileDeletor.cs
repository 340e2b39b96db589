using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Uninstaller.Telemetry;

namespace Uninstaller.Util
{
    /// <summary>
    /// Deletes the product's folders in place, moving locked files aside and scheduling leftovers
    /// for deletion at reboot.
    /// </summary>
    class FileDeletor
    {
        static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns true only when every spec directory is gone or holds nothing but kept paths and
        /// their parent folders. Any exception returns false.
        /// </summary>
        public static bool DeleteAll(UninstallerInfo info, bool useSlimDeleteSpec = false)
        {
            try
            {
                // Despite the name, each entry maps a directory to delete to the paths inside it
                // that are kept. The list is materialized once so every step below sees the same
                // entries.
                var directoriesToKeep = GetDeleteSpecs(info, useSlimDeleteSpec).ToList();

                // 1. Kill any processes running from the temp files directory.
                ProcessKiller.KillRunningProcesses(PathHelper.GetMelvatoTempFilesDir());

                // 2. Pre-emptively kill any processes with files in the directories we are going to nuke.
                // The task manager is actually better than us for process killing/unlocking, but
                // having this step increases the chances that normal files that we don't care about
                // (i.e. dlls, etc) get deleted/moved in the 1st phase rather than the 2nd of 3.
                directoriesToKeep.ForEach(kvp =>
                {
                    ProcessKiller.KillRunningProcesses(kvp.Key);
                });

                // 3. Bottom-up deletion of all the files in the directories we care about, i.e. all files in the directory
                // ignoring all files/sub-directories listed in the whitelist for the directory.
                directoriesToKeep.ForEach((kvp) =>
                {
                    var topDir = kvp.Key;
                    var whitelist = kvp.Value.ToList();

                    // First delete all files
                    var filesNotDeleted = DeleteFilesWithRetry(topDir, whitelist);
                    Log.Info("Number of files in {0} that could not be deleted: {1}", topDir, filesNotDeleted.Count);

                    // Then delete all subdirectories from bottom-up order, i.e. item N+1 is never a subdirectory of item N
                    DeleteSubDirectoriesOf(topDir, whitelist);

                    // Finally delete the topDir if it is empty
                    DeleteDirectoryIfEmpty(topDir);
                });

                // 4. Inspect and appropriately report on directories we care about, but have not been deleted entirely.
                List<string> remainingFilePaths = new List<string>();
                foreach (var kvp in directoriesToKeep)
                {
                    var dir = kvp.Key;
                    if (!Directory.Exists(dir))
                    {
                        Log.Debug("Directory {0} not found", dir);
                        continue;
                    }

                    // Listed a flattened list of files and entries we could not delete
                    var whitelist = kvp.Value;
                    // An entry is not reported when it is a kept path, lies under one, or is a
                    // parent folder of one. For example, with ...\Bdid\datastore kept, the folder
                    // ...\Bdid is not reported.
                    remainingFilePaths = remainingFilePaths.Concat(
                        Directory.EnumerateFileSystemEntries(dir, "*.*", SearchOption.AllDirectories).Where(
                            entry => !whitelist.Any(whiteListedEntry => whiteListedEntry.StartsWith(entry, StringComparison.OrdinalIgnoreCase) || entry.StartsWith(whiteListedEntry, StringComparison.OrdinalIgnoreCase))
                        )
                    ).ToList();
                }

                if (remainingFilePaths.Count == 0)
                {
                    Log.Info("All required files and directories have been deleted succesfully");
                    return true;

                } else
                {
                    Log.Warn("There are {0} files/directories that could not be deleted: {1}", remainingFilePaths.Count, String.Join(", ", remainingFilePaths));
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Unexpected exception deleting files");
                TelemetryHelper.PushExceptionRecord(e, "Unexpected exception deleting files");
                return false;
            }
        }

        #region Delete on reboot
        /// <summary>
        /// With a null new name and DelayUntilReboot, Windows deletes the path at the next restart.
        /// A directory is removed then only if it is empty. Registering this needs administrator
        /// rights.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        internal static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);

        /// <summary>
        /// These are the Win32 MOVEFILE_* values. Only DelayUntilReboot is used.
        /// </summary>
        internal enum MoveFileFlags : int
        {
            ReplaceExisting = 0x00000001,
            CopyAllowed = 0x00000002,
            DelayUntilReboot = 0x00000004,
            WriteThrough = 0x00000008 // flush to disk uninterruptedly
        }

        /// <summary>
        /// A missing path is skipped. Directories are always scheduled, but files only when they
        /// lie under the temp files directory (case-insensitive prefix). If that check throws, the
        /// file is scheduled anyway.
        /// </summary>
        public static void DeleteOnReboot(string path)
        {
            if (!Directory.Exists(path))
            {
                if (!File.Exists(path))
                {
                    Log.Info("File {0} was not found", path);
                    return;
                }
                try
                {
                    // If we're deleting a file on reboot, the delete should only be occurring in the
                    // context of the temp directory. Raise a warning if otherwise.
                    var melvatoTempDir = PathHelper.GetMelvatoTempFilesDir();
                    if (!path.StartsWith(melvatoTempDir, StringComparison.OrdinalIgnoreCase))
                    {
                        Log.Warn("The provided file {0} is not a MELVATO temporary file. Not marking the file " +
                                      "for delete on reboot. (tempdir = {1})", path, melvatoTempDir);
                        return;
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error determining if {0} is in the MELVATO temp directory", path);
                }
            }
            Log.Info("Marking {0} for delete on reboot", path);
            MoveFileEx(path, null, MoveFileFlags.DelayUntilReboot);
        }

        #endregion

        #region Helpers to kick off delete utility.
        /// <summary>
        /// Starts detached processes to clean up the temp files directory and the ProgramData\MelvaTo log
        /// directory after the uninstaller.exe has been closed.
        ///
        /// Each detached process will:
        ///  1. Wait for 3 seconds, breaking the CMD.exe's dependency with the Uninstaller.exe process
        ///  2. Call RMDIR on a known directory
        /// </summary>
        /// <param name="melvatoFolderNameToRemove"></param>
        public static void StartDeleteRemainingFilesProcesses(string melvatoFolderNameToRemove, bool deleteLogFolder = true, bool deleteTempFiles = true)
        {
            // 1. Kick off the removal of the temp melvato files directory.
            if (deleteTempFiles)
            {
                Log.Info("Launching task to delete the melvato temp files directory");
                try
                {
                    // 1. CMD /C runs the commands separated by &
                    // 2. Wait for 3 seconds
                    // 3. RMDIR with /S and /Q on the temp files directory to remove the files and folders completely.
                    var tempDir = PathHelper.GetMelvatoTempFilesDir();
                    if (Directory.Exists(tempDir))
                    {
                        // The path is quoted so that folders with spaces reach rd as one argument.
                        var start = new ProcessStartInfo
                        {
                            FileName = "cmd.exe",
                            Arguments = $@"/c timeout 3 & rd /q /s ""{tempDir}""",
                            UseShellExecute = false,
                            CreateNoWindow = true
                        };
                        // Process.Start is not awaited, and the callers call Shutdown right after,
                        // so the pause lets the uninstaller exit before rd runs. Errors inside cmd
                        // never come back here; only a failure to start cmd is caught.
                        Process.Start(start);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Post-uninstall error deleting melvato temp files directory");
                    TelemetryHelper.PushExceptionRecord(e, "Post-uninstall error deleting melvato temp files directory");
                }
            }

            // 2. Kick of the removal of logging folders associated with this uninstall.
            if (deleteLogFolder)
            {
                Log.Debug("Launching task to delete the {0} log ancestor directory", melvatoFolderNameToRemove);
                try
                {
                    // 1. CMD with /C runs the commands adjacent to each other
                    // 2. Wait for 3 seconds
                    // 3. RMDIR with /S and /Q on the ProgramData\MelvaTo\Uninstaller directory to remove the logfiles completely.
                    var ancestorLogDir = Path.Combine(PathHelper.GetProgramDataMelvatoDir(), melvatoFolderNameToRemove);
                    // GetDeleteSpecs keeps a folder named Uninstaller in place during the
                    // uninstall. This is what removes it afterwards when logs are not kept.
                    var start = new ProcessStartInfo
                    {
                        FileName = "cmd.exe",
                        Arguments = $@"/c timeout 3 & rd /q /s ""{ancestorLogDir}""",
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };
                    Process.Start(start);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Post-uninstall error deleting log ancestor directory");
                    TelemetryHelper.PushExceptionRecord(e, "Post-uninstall error deleting log ancestor directory");
                }
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// "Empty" means no entries at any depth. On any failure, including a failed delete, the
        /// directory is scheduled for deletion at reboot.
        /// </summary>
        private static void DeleteDirectoryIfEmpty(string dir)
        {
            try
            {
                if (!Directory.Exists(dir))
                {
                    Log.Debug("Directory {0} not found. Will not attempt to delete it.", dir);
                    return;
                }

                if (Directory.EnumerateFileSystemEntries(dir, "*.*", SearchOption.AllDirectories).Any())
                {
                    Log.Debug("Directory {0} is not empty. Will not attempt to delete it.", dir);
                    return;
                }

                Log.Info("Directory {0} is empty. Attempting to delete it.", dir);
                DeleteDirectoryWithRetry(dir);
            }
            catch (Exception e)
            {
                var msg = $"Failure deleting directory '{dir}'";
                Log.Error(e, msg);
                TelemetryHelper.PushExceptionRecord(e, msg);

                DeleteOnReboot(dir);
            }
        }

        /// <summary>
        /// Returns a dictionary that maps a directory to a list of files to ignore while
        /// deleting that directory.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="useSlimDeleteSpec"></param>
        /// <returns></returns>
        private static IEnumerable<KeyValuePair<string, IEnumerable<string>>> GetDeleteSpecs(UninstallerInfo info, bool useSlimDeleteSpec = false)
        {
            // First clean only files in the MELVATO root using a whitelist
            var specs = new List<KeyValuePair<string, IEnumerable<string>>>
            {
                new KeyValuePair<string, IEnumerable<string>>(info.TopLevelDir, new[] {
                    Path.Combine(info.TopLevelDir, "Installer"),
                }),
                // Any files in the Application Data directory should be deleted!
                new KeyValuePair<string, IEnumerable<string>>(info.AppDataMelvatoDir, Enumerable.Empty<string>()),
            };

            // The slim spec ignores both preserve flags. It clears only the Bdid dir, keeping its
            // datastore, and leaves the rest of ProgramData alone.
            if (!useSlimDeleteSpec)
            {

                if (!Program.PreserveProgramDataFolder)
                {
                    // Don't delete the Installer directory if the logs are being preserved.
                    if (Program.PreserveLogFolders)
                    {
                        // Uninstaller is kept here and removed after exit by
                        // StartDeleteRemainingFilesProcesses.
                        specs.Add(new KeyValuePair<string, IEnumerable<string>>(info.ProgramDataMelvatoDir, new[] {
                            Path.Combine(info.ProgramDataMelvatoDir, "Tonopah"),
                            Path.Combine(info.ProgramDataMelvatoDir, "Uninstaller"),
                            Path.Combine(info.ProgramDataMelvatoBdidDir, "datastore"),
                            Path.Combine(info.ProgramDataMelvatoDir, "Installer"),
                        }));
                    }
                    else
                    {
                        specs.Add(new KeyValuePair<string, IEnumerable<string>>(info.ProgramDataMelvatoDir, new[] {
                            Path.Combine(info.ProgramDataMelvatoDir, "Tonopah"),
                            Path.Combine(info.ProgramDataMelvatoDir, "Uninstaller"),
                            Path.Combine(info.ProgramDataMelvatoBdidDir, "datastore"),
                        }));
                    }
                }
            } else
            {
                specs.Add(new KeyValuePair<string, IEnumerable<string>>(info.ProgramDataMelvatoBdidDir, new[] {
                    Path.Combine(info.ProgramDataMelvatoBdidDir, "datastore"),
                }));
            }

            // DeleteAll works through these in list order: the top-level dir (keeping Installer),
            // then the whole AppData dir, then ProgramData.
            return specs;
        }

        /// <summary>
        /// A missing directory and an exception both return an empty list, so the logged count can
        /// read 0. The final scan in DeleteAll is what catches leftovers.
        /// </summary>
        private static List<string> DeleteFilesWithRetry(string dir, List<string> whitelist)
        {
            try
            {
                if (!Directory.Exists(dir))
                {
                    Log.Debug("Directory {0} not found.", dir);
                    return Enumerable.Empty<string>().ToList();
                }

                return TryDeleteFilesWithRetry(dir, whitelist);
            }
            catch (Exception e)
            {
                string msg = $"Error when attempting to deleting files in directory '{dir}' ";
                Log.Error(e, msg);
                TelemetryHelper.PushExceptionRecord(e, msg);
                return Enumerable.Empty<string>().ToList();
            }
        }

        /// <summary>
        ///  Only deletes files within a directory.
        ///
        ///  1. Attempt to delete the files.
        ///  2. Move the files that could not be deleted to a temporary directory and mark them for delete on reboot.
        ///  3. Attempt to delete the remaining files again, retrying the move once more if necessary.
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        private static List<string> TryDeleteFilesWithRetry(string dir, List<string> whitelist)
        {
            // There are up to three delete passes, each re-enumerating the whole directory, and
            // moved files are no longer in it. Example: 10 files are locked and 7 get moved,
            // leaving 3 after pass two. It then waits 0.5 s, moves those 3 one by one, and returns
            // the result of a last pass.
            Log.Info("Deleting files in {0}", dir);
            if (whitelist.Any())
            {
                Log.Info("Excluded from deletion: {0}", String.Join(", ", whitelist));
            }
            var filesNotDeleted = DeleteFiles(dir, whitelist);

            if (filesNotDeleted.Count > 0)
            {
                // Moves run in parallel. MoveFileToTemp catches its own errors, so one failure
                // does not stop the others.
                Log.Info("{0} files in {1} could not be deleted. Attempting to move them", filesNotDeleted.Count, dir);

                // Move the files that could not be deleted to the temp directory and mark them for delete on reboot.
                Parallel.ForEach(filesNotDeleted, MoveFileToTemp);
                filesNotDeleted = DeleteFiles(dir, whitelist);

                // Wait a moment, then try to move the remaining files once more
                if (filesNotDeleted.Count > 0)
                {
                    // Blocks this thread for about 0.5 s before the sequential second move.
                    Task.Delay(TimeSpan.FromSeconds(0.5)).ContinueWith(_ =>
                    {
                        Log.Info("{0} files could not be deleted or moved. Reattempting to move them", filesNotDeleted.Count);
                        filesNotDeleted.ForEach(MoveFileToTemp);
                    }).Wait();
                    return DeleteFiles(dir, whitelist); // reattempt deleting the files after they've been moved.
                }
            }

            return filesNotDeleted;
        }

        /// <summary>
        /// Kept paths are excluded by case-insensitive prefix. Files at all depths are deleted in
        /// parallel, so failures are collected in a ConcurrentQueue, and the order of the returned
        /// list is not defined.
        /// </summary>
        private static List<string> DeleteFiles(string dir, List<string> whitelist)
        {
            var filesNotDeleted = new ConcurrentQueue<string>();

            Parallel.ForEach(Directory.EnumerateFiles(dir, "*.*", SearchOption.AllDirectories).Where(file => whitelist.All(whitelistPath => !file.StartsWith(whitelistPath, StringComparison.OrdinalIgnoreCase))), f =>
            {
                try
                {
                    Log.Debug("Deleting file {0}", f);
                    File.Delete(f);
                }
                catch (IOException e)
                {
                    // The processes holding the file are looked up only for the log message.
                    // Read-only or access-denied files land in the general catch below.
                    filesNotDeleted.Enqueue(f);
                    var processes = FileLockHelper.GetProcessesWithALockOn(f);
                    var msg = $"Error deleting file '{f}'. Processes with a handle to it: " + String.Join(Environment.NewLine,
                                  processes.Select(p => $"{ProcessKiller.GetProcessNameNoThrow(p)} (pid = {ProcessKiller.GetProcessIdNoThrow(p)}) (path = {ProcessKiller.GetProcessPathNoThrow(p)})"
                    ));
                    Log.Error(msg);
                    Log.Debug(e);

                    TelemetryHelper.PushExceptionRecord(e, msg);
                }
                catch (Exception e)
                {
                    filesNotDeleted.Enqueue(f);
                    var msg = $"Error deleting file '{f}'";
                    Log.Error(e, msg);
                    TelemetryHelper.PushExceptionRecord(e, msg);
                }
            });

            return filesNotDeleted.ToList();
        }

        private static void DeleteSubDirectoriesOf(string topDir, List<string> whitelist)
        {
            try
            {
                if (!Directory.Exists(topDir))
                {
                    Log.Debug("Directory {0} not found.", topDir);
                    return;
                }
                TryDeleteSubDirectoriesOf(topDir, whitelist);
            }
            catch (Exception e)
            {
                string msg = $"Error when attempting to deleting subdirectories of directory '{topDir}' ";
                Log.Error(e, msg);
                TelemetryHelper.PushExceptionRecord(e, msg);
            }
        }

        /// <summary>
        /// This method is called after files are deleted - to clean up any empty directories.
        ///
        /// Directories are deleted deepest first, each with its own error handling.
        /// </summary>
        /// <param name="dir"></param>
        private static void TryDeleteSubDirectoriesOf(string topDir, List<string> whitelist)
        {
            // Skips any directory that is a kept path, lies under one, or contains one, so the
            // recursive delete below never reaches kept content. Sorting by length puts children
            // before parents, e.g. A\B\C before A\B, and buffers the whole listing before anything
            // is deleted.
            foreach (var directory in Directory.EnumerateDirectories(topDir, "*", SearchOption.AllDirectories)
                .Where(d => whitelist.All(whiteListedPath => !whiteListedPath.StartsWith(d, StringComparison.OrdinalIgnoreCase) && !d.StartsWith(whiteListedPath, StringComparison.OrdinalIgnoreCase)))
                .OrderByDescending(d => d.Length))
            {
                Log.Debug("Attempting to delete directory: {0}", directory);
                try
                {
                    DeleteDirectoryWithRetry(directory);
                }
                catch (Exception)
                {
                    // Catch the case where the directory could not be deleted
                    // (This could happpen if one of the FileLockers could not be killed above and the
                    // file could not be deleted).
                    try
                    {
                        // An empty directory that still cannot be deleted only gets a warning. A
                        // non-empty one rethrows the original error into the catch below. Either
                        // way, it is scheduled for deletion at reboot.
                        if (!Directory.EnumerateFileSystemEntries(directory, "*.*", SearchOption.AllDirectories).Any())
                        {
                            Log.Warn("Could not delete directory {0}. It is likely opened by the user", directory);
                        }
                        else
                        {
                            throw;
                        }
                    }
                    catch (Exception e)
                    {
                        var msg = $"Failure deleting directory '{directory}': {e.Message}";
                        Log.Error(msg);
                        Log.Debug(e);
                        TelemetryHelper.PushExceptionRecord(e, msg);
                    }

                    DeleteOnReboot(directory);
                    continue;
                }
            }
        }

        /// <summary>
        /// Moves the file, under a GUID name, into MelvaTo in the user temp path so names never
        /// collide, then schedules it for deletion at reboot. A failure is only a warning: the file
        /// stays, and the next DeleteFiles pass sees it again.
        /// </summary>
        private static void MoveFileToTemp(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    Log.Warn("MoveFile: {0} is not a file, ignoring.", path);
                    return;
                }
                // CreateDirectory returns the existing folder if it is already there.
                var targetPathDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "MelvaTo")).FullName;
                var targetPath = Path.Combine(targetPathDir, Guid.NewGuid().ToString());

                Log.Info("Moving file from '{0}' to '{1}'", path, targetPath);

                File.Move(path, targetPath);
                DeleteOnReboot(targetPath);
            }
            catch (Exception e)
            {
                var msg = $"Failed to move '{path}' to temporary file";
                Log.Warn(msg);
                Log.Debug(e);

                TelemetryHelper.PushUninstallRecord(TelemetryEvent.RunUninstall, msg);
            }
        }

        /// <summary>
        /// Deletes the children depth-first, then the folder itself with its contents. After an
        /// IOException or UnauthorizedAccessException it tries exactly once more, right away, and a
        /// second failure propagates to the caller.
        /// </summary>
        private static void DeleteDirectoryWithRetry(string path)
        {
            foreach (var directory in Directory.GetDirectories(path))
            {
                DeleteDirectoryWithRetry(directory);
            }

            try
            {
                // Yields the rest of the time slice before the first attempt.
                Thread.Sleep(0);
                Directory.Delete(path, true);
            }
            catch (IOException)
            {
                Directory.Delete(path, true);
            }
            catch (UnauthorizedAccessException)
            {
                Directory.Delete(path, true);
            }
        }
        #endregion
    }
}
