using System;
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using log4net;

namespace TouchpointAnalyticsClientService.Code.TouchpointAnalyticsClient.DriverCrash
{
    /// <summary>
    /// Copies the system's minidump files (*.dmp of the folder the crash settings name) into the
    /// driver-crash data folder; a dump already copied (same name and size) is not copied again.
    /// </summary>
    public class MiniDumpHandler
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(MiniDumpHandler));
        private readonly string _miniDumpFolder;

        public MiniDumpHandler(string miniDumpFolder)
        {
            _miniDumpFolder = Environment.ExpandEnvironmentVariables(miniDumpFolder ?? string.Empty);
        }

        /// <summary>
        /// True when every new dump was copied (also when there was none).
        /// </summary>
        public bool CopyDumpFiles()
        {
            var source = new DirectoryInfo(_miniDumpFolder);
            if (!source.Exists)
            {
                LOG.Info($"No minidump folder at '{source.FullName}'.");
                return true;
            }

            bool copiedAll = true;
            Directory.CreateDirectory(TouchpointAnalyticsClientConstants.DriverCrashDataFolder);
            foreach (FileInfo dump in source.GetFiles("*.dmp"))
            {
                try
                {
                    var target = new FileInfo(Path.Combine(TouchpointAnalyticsClientConstants.DriverCrashDataFolder, dump.Name));
                    if (target.Exists && target.Length == dump.Length)
                        continue;
                    dump.CopyTo(target.FullName, true);
                    LOG.Info($"Minidump '{dump.Name}' copied.");
                }
                catch (Exception ex)
                {
                    copiedAll = false;
                    LOG.Warn($"Unable to copy minidump '{dump.Name}' :: {ex.Message}");
                }
            }
            return copiedAll;
        }
    }
}
