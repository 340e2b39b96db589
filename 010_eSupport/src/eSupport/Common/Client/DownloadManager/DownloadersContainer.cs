/*
 * Keeps one shared list of downloaders and controls how many downloaders of one request run at
 * once. Downloaders must be registered through Add, which hooks their completed, cancelled and
 * paused events, before InitializeDownloaders starts up to three not-started downloaders of the
 * most recently added request. After that, each completed, paused or cancelled event starts the
 * next not-started downloader of the same request, so work moves forward one downloader at a time.
 * GlobalDownloaderStatus decides whether that next downloader is started or only marked Paused.
 */
using eSupport.Common.Client.Core;
using System;
using System.Collections.Generic;

namespace eSupport.Common.Client.DownloadManager
{
    internal class DownloadersContainer
    {
        /// <summary>
        /// This is the number of lookup passes InitializeDownloaders makes for the newest request.
        /// </summary>
        private const int MaximumSimultaneousDownloads = 3;
        private int _completedDownloads;
        private int _cancelledDownloads;
        private static DownloadersContainer _instance;
        public GlobalStatus GlobalDownloaderStatus { get; private set; }
        /// <summary>
        /// The instance is created on first access and reused after that.
        /// </summary>
        public static DownloadersContainer Instance { get { return _instance ?? (_instance = new DownloadersContainer()); } }
        /// <summary>
        /// This list is static, so every instance reads and changes the same list.
        /// </summary>
        private static List<Downloader> _downloaders;
        public List<Downloader> Downloaders { get { return _downloaders ?? (_downloaders = new List<Downloader>()); } }
        private static object oSync = new object();
        public int CompletedDownloadsCount
        {
            get { return _completedDownloads; }
        }

        public enum GlobalStatus
        {
            Downloading,
            Paused,
            Cancelled
        }

        public void Add(Downloader downloader)
        {
            downloader.DownloadCompleted += DownloadCompletedHandler;
            downloader.DownloadCancelled += DownloadCancelledHandler;
            downloader.DownloadPaused += DownloadPausedHandler;

            Downloaders.Add(downloader);
        }

        private void DownloadCancelledHandler(object sender, DownloadCancelledEventArgs e)
        {
            _cancelledDownloads ++;
            if (e != null && e.canStartNextDownloader)
            {
                Downloader cancelledDownloader = (Downloader)sender;
                // The next downloader must share the cancelled downloader's ParentRequest,
                // compared with ==. It is chosen only when the event arguments allow it.
                Downloader nextDownloader = Downloaders.Find(d => d.DownloaderStatus == Downloader.Status.NotStarted && d.DownloadItem.ParentRequest == cancelledDownloader.DownloadItem.ParentRequest);
                if (nextDownloader != null)
                {
                    switch (GlobalDownloaderStatus)
                    {
                        case GlobalStatus.Downloading:
                            StartDownloader(nextDownloader);
                            break;
                        case GlobalStatus.Paused:
                            // While paused, the next downloader is only marked Paused, so it is no
                            // longer found as NotStarted.
                            nextDownloader.DownloaderStatus = Downloader.Status.Paused;
                            break;
                    }
                }
            }
        }

        private void DownloadPausedHandler(object sender, EventArgs e)
        {
            Downloader pausedDownloader = (Downloader)sender;
            // Unlike the completed and cancelled handlers, this one starts the next downloader
            // without checking GlobalDownloaderStatus.
            Downloader nextDownloader = Downloaders.Find(d => d.DownloaderStatus == Downloader.Status.NotStarted && d.DownloadItem.ParentRequest == pausedDownloader.DownloadItem.ParentRequest);
            if (nextDownloader != null)
            {
                StartDownloader(nextDownloader);
            }
        }

        private void DownloadCompletedHandler(object sender, System.EventArgs e)
        {
            // The sender is cast to File, not Downloader, so the request is read from the file's
            // ParentRequest.
            File completedFile = (File)sender;
            _completedDownloads ++;
            Downloader nextDownloader = Downloaders.Find(d => d.DownloaderStatus == Downloader.Status.NotStarted && d.DownloadItem.ParentRequest == completedFile.ParentRequest);
            if (nextDownloader != null)
            {
                switch (GlobalDownloaderStatus)
	            {
                    case GlobalStatus.Downloading:
                        StartDownloader(nextDownloader);
                        break;
                    case GlobalStatus.Paused:
                        nextDownloader.DownloaderStatus = Downloader.Status.Paused;
                        break;
	            }

            }
        }

        public void Remove(Downloader downloader)
        {
            lock (oSync)
                if(_downloaders.Contains(downloader)) _downloaders.Remove(downloader);
        }

        public void RemoveAll()
        {
        }

        public void InitializeDownloaders()
        {
            try
            {
                GlobalDownloaderStatus = GlobalStatus.Downloading;
                // The newest request is taken from the last added downloader. An empty list makes
                // this index -1, which throws, and the exception is logged by the catch below.
                Downloader latestDownloader = Downloaders[Downloaders.Count - 1];
                for (int i = 0; i < MaximumSimultaneousDownloads; i++)
                {
                    // Each pass searches again, so a different downloader is picked only once the
                    // one before it has left NotStarted.
                    var tmp = Downloaders.Find(f => f.DownloadItem.ParentRequest.RequestId.Equals(latestDownloader.DownloadItem.ParentRequest.RequestId) && f.DownloaderStatus == Downloader.Status.NotStarted);
                    if (tmp != null)
                        StartDownloader(tmp);
                }
            }
            catch (Exception ex) { ErrorLog.WriteLog(ex, "", null, false); }
        }

        public void StartDownloader(Downloader downloader)
        {
            downloader.StartDownload(false);
        }
    }
}
