/*
 * Watches the DDV data directory for new alert XML files and publishes their full paths through a
 * Reactive subject, and can also list files created since a given time. The constructor checks the
 * settings and creates the directory. Start builds a fresh subject and watcher, Stop detaches the
 * handler, and GetFilesFromTimeStamp scans the directory independently of the watcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.LormeNo
{
    /// <summary>
    /// Class that watches for files status
    /// </summary>
    public class DDVFileWatcher : IDDVFileWatcher, IDisposable
    {
        /// <summary>
        /// Matches file names that contain "Alerts" and end in .xml; used both for live events and
        /// for the backlog scan.
        /// </summary>
        private const string SearchPattern = "*Alerts*.xml";
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DDVFileWatcher));
        private FileSystemWatcher _fileSystemWatcher;
        private readonly IDDVSettings _ddvSettings;
        public ISubject<string> FileListSubject { get; private set; }

        public DDVFileWatcher(IDDVSettings ddvSettings)
        {
            if (ddvSettings == null)
            {
                throw new ArgumentNullException(nameof(ddvSettings));
            }

            if (string.IsNullOrEmpty(ddvSettings.DDVDataDirectory))
            {
                throw new SystemException("DDV Data Directory isn't specified");
            }
            DirectoryUtility.CreateDirectory(ddvSettings.DDVDataDirectory);
            _ddvSettings = ddvSettings;
        }

        /// <summary>
        /// Subscribed only to Created events, so renamed or changed files do not produce a path.
        /// </summary>
        private void DDVFileCreated(object sender, FileSystemEventArgs e)
        {
            Logger.Info($"New alert file is added in DDV Archive folder : {e.FullPath}");
            FileListSubject.OnNext(e.FullPath);
        }

        /// <summary>
        /// Method to start the file watcher and changed the file status to Subject
        /// </summary>
        /// <returns>file which is created/changed</returns>
        public IObservable<string> Start()
        {
            Logger.Debug("DDV Data Directory is" + _ddvSettings.DDVDataDirectory);
            // The subject is assigned before events are enabled, so the first event finds it.
            FileListSubject = new Subject<string>();
            // Each Start creates a new subject, so subscribers to an observable returned by an
            // earlier Start stop receiving paths.
            _fileSystemWatcher = new FileSystemWatcher(_ddvSettings.DDVDataDirectory, SearchPattern);
            _fileSystemWatcher.Created += DDVFileCreated;
            _fileSystemWatcher.EnableRaisingEvents = true;
            GC.KeepAlive(_fileSystemWatcher);
            return FileListSubject;
        }

        /// <summary>
        /// Method to stop the file watcher
        /// </summary>
        public void Stop()
        {
            Logger.Debug("File watcher stoped");
            // Calling Stop before Start, or calling it twice, only logs and returns.
            if (_fileSystemWatcher == null)
                return;
            _fileSystemWatcher.EnableRaisingEvents = false;
            _fileSystemWatcher.Created -= DDVFileCreated;
            _fileSystemWatcher = null;
        }

        public void Dispose()
        {
            if (_fileSystemWatcher == null) return;

            _fileSystemWatcher.Dispose();
            _fileSystemWatcher = null;
        }

        /// <summary>
        /// A file is queued only when its creation time, after TrimMilliseconds on both sides, is
        /// strictly later than the stamp, and the queue is ordered oldest first. A file created
        /// exactly at the stamp is skipped, so passing back the stamp of the last processed file
        /// does not queue that file again.
        /// </summary>
        public Queue<string> GetFilesFromTimeStamp(DateTime ddvLastTimeStamp)
        {
            var processQueue = new Queue<string>();
            var files = DirectoryUtility.GetFileInfos(_ddvSettings.DDVDataDirectory, SearchPattern)
                .Where(
                    f =>
                        f.CreationTime.TrimMilliseconds().CompareTo(ddvLastTimeStamp.TrimMilliseconds()) > 0)
                .OrderBy(f => f.CreationTime);
            foreach (var file in files)
            {
                processQueue.Enqueue(file.FullName);
            }

            return processQueue;
        }
    }
}
