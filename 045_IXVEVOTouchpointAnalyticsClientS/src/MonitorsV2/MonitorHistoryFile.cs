/*
 * History file for one version-2 monitor, stored as HistoryFolder/MonitorsV2/<monitor name>.json
 * and identified by the monitor name. MakeFileWritable registers the file in the shared
 * SerializedCache temp-file map.
 */
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.API.History;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorsV2;
using IXVEVO.TouchpointAnalyticsClient.Commons.Properties;
using log4net;
using IXVEVO.Code.TouchpointAnalyticsClient.Commons.Interfaces;

namespace IXVEVO.TouchpointAnalyticsClient.Service.MonitorsV2
{
    class MonitorHistoryFile : HistoryFile
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(MonitorHistoryFile));

        /// <summary>
        /// Holds the path given to the constructor.
        /// </summary>
        public readonly string SampleFile = string.Empty;
        protected MonitorHistoryFile(string path, System.Type itemType, string identifier, int maxFileSize) : base(path, itemType, identifier, maxFileSize)
        {
            SampleFile = path;
        }

        /// <summary>
        /// The default maximum size is 10 * 1024 * 1024 = 10485760 bytes. The monitor's data class
        /// type is passed as the item type.
        /// </summary>
        public static MonitorHistoryFile FileForMonitor(IMonitor monitor, int maxFileSize = 10 * 1024 * 1024)
        {
            return new MonitorHistoryFile(Path.Combine(TouchpointAnalyticsClientConstants.HistoryFolder, "MonitorsV2", monitor.Name + ".json"), monitor.DataClassType, monitor.Name, maxFileSize);
        }
        protected override void MakeFileWritable()
        {
            LOG.DebugFormat("[{0}] Making file {1} writable...", _identifier, this._file.FullName);
            // The lock on the shared map keeps the containment check and the insert together as
            // one step against other code that locks the same map.
            lock (SerializedCache._tempFiles)
            {
                // If this file object is already one of the map's values, nothing changes.
                // Otherwise it is stored under its full path, replacing any entry already under
                // that path.
                if (SerializedCache._tempFiles.ContainsValue(_file))
                {
                    LOG.DebugFormat("[{0}] File was already writable", _identifier);
                    return;
                }
                SerializedCache._tempFiles[_file.FullName] = _file;
                LOG.DebugFormat("[{0}] File is now writable: {1}", _identifier, _file.FullName);
            }
        }
    }
}
