/*
 * Event argument types for the download flow. DownloadEventArgs carries a start request, and the
 * other types carry a file size, an error, a cancel flag or a completion flag to event handlers.
 */
using System;
using System.Collections.Generic;
using eSupport.Common.Client.Core;


namespace eSupport.Common.Client.DownloadManager
{
    /// <summary>
    /// StartDownload reads Action to pick the output folder and, for DownloadInternal, uses
    /// LocalFolder itself as that folder.
    /// </summary>
    public class DownloadEventArgs : EventArgs
    {
        /// <summary>
        /// manager action
        /// </summary>
        public DownloadAction Action { get; set; }
      
        /// <summary>
        /// Current collection of files requested
        /// </summary>
        public List<File> Files { get; set; }

        /// <summary>
        ///  Local path for the downloading files
        /// </summary>
        public string LocalFolder { get; set; }
    }

    public class FileSizeEventArgs : EventArgs
    {
        public long FileSize { get; private set; }

        public FileSizeEventArgs(long size)
        {
            FileSize = size;
        }
    }

    public class ExceptionEventArgs : EventArgs
    {
        public string Message { get; private set; }
        public object Exception { get; private set; }
        public ErrorCode.Error ErrorType { get; private set; }

        /// <summary>
        /// With this overload Message stays null; the string overload instead leaves ErrorType at
        /// its default value.
        /// </summary>
        public ExceptionEventArgs(object e, ErrorCode.Error error)
        {
            Exception = e;
            ErrorType = error;
        }

        public ExceptionEventArgs(object e, string msg)
        {
            Exception = e;
            Message = msg;
        }
    }

    public class DownloadCancelledEventArgs : EventArgs
    {
        public bool canStartNextDownloader { get; private set; }

        public DownloadCancelledEventArgs(bool canStart)
        {
            canStartNextDownloader = canStart;
        }
    }

    public class DownloadRequestCompletedEventArgs : EventArgs
    {
        public bool canDownloadRequestCompleted { get; private set; }

        public DownloadRequestCompletedEventArgs(bool canStartProcess)
        {
            canDownloadRequestCompleted = canStartProcess;
        }
    }
}
