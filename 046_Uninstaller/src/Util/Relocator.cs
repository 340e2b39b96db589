/*
 * Copies the uninstaller and its native and managed dependencies into a new randomly named folder
 * under the given temp path. It then starts that copy, passing the original arguments plus a root
 * argument that points back at the original folder. Each copied file and then the folder itself
 * are passed to FileDeletor.DeleteOnReboot. The method returns as soon as the new process is
 * launched.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Uninstaller.Util
{
    internal class Relocator
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public static void CopySelfToTempAndRunFromThere(string currentPath, string melvatoTempFilesPath, string[] args)
        {
            string randomGuid = Guid.NewGuid().ToString();
            // A new GUID-named folder per run keeps repeated relocations from overwriting each
            // other's files.
            DirectoryInfo guidDirectory = Directory.CreateDirectory(Path.Combine(melvatoTempFilesPath, randomGuid));

            Log.Info("Copying uninstaller and dependencies to {0}", guidDirectory.FullName);

            var filesToCopy = new List<string>
            {
                "aws-cpp-sdk-core.dll",
                "aws-cpp-sdk-firehose.dll",
                "aws-cpp-sdk-s3.dll",
                "aws-cpp-sdk-transfer.dll",
                "Common.dll",
                "CommonDotNetShared.dll",
                "libCommonDotNetShared.dll",
                "libprotobuf.dll",
                "libTelemetryDotNetShared.dll",
                "msvcp140.dll",
                "NLog.dll",
                "resource.db",
                "Smbios.dll",
                "Telemetry.dll",
                "TelemetryDotNetShared.dll",
                "Uninstaller.exe",
                "vcruntime140.dll",
                "vcruntime140_1.dll"
            };

            // Files are copied in parallel and overwrite existing ones. A failed copy is only
            // logged, so the launch below still happens even if Uninstaller.exe itself was not
            // copied.
            Parallel.ForEach(filesToCopy, f =>
            {
                try
                {
                    string srcFile = Path.Combine(currentPath, f);
                    string dstFile = Path.Combine(guidDirectory.FullName, f);
                    File.Copy(srcFile, dstFile, true);
                    FileDeletor.DeleteOnReboot(dstFile);
                }
                catch (Exception e)
                {
                    Log.Warn(e, "Error copying file {0} to {1}", f, guidDirectory.FullName);
                }
            });

            // The folder is registered after all file copies have finished, since Parallel.ForEach
            // returns only when every item is done.
            FileDeletor.DeleteOnReboot(guidDirectory.FullName);

            // The first argument is dropped, arguments containing a space are quoted, and -root is
            // appended. For example, args {"x", "-a", "C:\My Dir"} from "C:\orig" give -a "C:\My
            // Dir" -root="C:\orig".
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = Path.Combine(guidDirectory.FullName, "Uninstaller.exe"),
                Arguments = string
                                .Join(" ",
                                    args
                                        .Skip(1)
                                        .Select(a => (a.Contains(" ")) ? "\"" + a + "\"" : a)
                                )
                            + " -root=\"" + currentPath + "\"",
                WorkingDirectory = guidDirectory.FullName,
                UseShellExecute = false
            };

            Log.Info("Launching uninstaller");
            Process.Start(psi);
        }
    }
}
