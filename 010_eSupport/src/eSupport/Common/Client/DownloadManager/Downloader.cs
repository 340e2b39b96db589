/*
 * Runs one file download on a background worker and turns its progress, errors and validation
 * results into status and display fields for this object and its File. StartDownload sets the
 * statuses, subscribes to the File's install events, may pick a new file name, and then starts a
 * fresh AbortableBackgroundWorker. That worker's DoWork runs a DownloaderInternal whose init,
 * error and validation events feed back into this class. Pause and resume only flip flags and the
 * worker's WorkerReportsProgress; they never stop or restart the thread. When the worker finishes,
 * the last DownloaderStatus decides which File state and events are raised.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using eSupport.Common.Client.Core;
using eSupport.Common.Client.DownloadManager.Extension;

namespace eSupport.Common.Client.DownloadManager
{
    /// <summary>
    /// Holds the state of a single File's download; DownloaderStatus, _isPaused and _fWorker are
    /// read and written by both the caller's methods and the worker's event handlers.
    /// </summary>
    public class Downloader
    {
        /// <summary>
        /// Set only by PauseDownload and cleared by StartDownload, ResumeDownload and
        /// CancelDownload; validation and the abort check in fWorker_ProgressChanged both skip
        /// their work while it is true.
        /// </summary>
        private bool _isPaused;
        /// <summary>
        /// Replaced with a new worker on every StartDownload, so Pause, Resume and Cancel only ever
        /// act on the most recent worker.
        /// </summary>
        private AbortableBackgroundWorker _fWorker;
        private long _totalSizeBytes;
        private int _percentCompleted;
        private DateTime _lastProgressChange = DateTime.Now;
        private DateTime _downloadStartedTime;
        /// <summary>
        /// Rename rewrites DownloadItem.Name, so this path follows the renamed file;
        /// UpdateDuplicates uses it to spot other downloaders writing the same file.
        /// </summary>
        public string FilePath { get { return Path.Combine(DownloadItem.LocalFolder, DownloadItem.Name); } }
        /// <summary>
        /// Despite its name, this holds the estimated remaining time as "mm:ss", or "--:--" when
        /// the speed is zero.
        /// </summary>
        public string DownloadTimeElapsed { get; set; }
        /// <summary>
        /// Text of the form "completed - total", both in MB.
        /// </summary>
        public string DownloadMB { get; set; }
        /// <summary>
        /// Total size in MB, rounded to two decimals by ConvertBytesToMegabytes.
        /// </summary>
        public double TotalFileSize { get; set; }
        /// <summary>
        /// Holds either a key such as "ErrorMsg_7" or free text taken from an exception.
        /// </summary>
        public string ErrorMessage { get; set; }
        private decimal _currentCompletedTime = 0;
        /// <summary>
        /// When true, OnFileValidation does nothing; it is also copied to duplicate downloaders.
        /// </summary>
        public bool DownloadError=false;
        
        /// <summary>
        /// Installing, Installed and InstallError are set only from the File's Dup install events,
        /// not by the download itself.
        /// </summary>
        public enum Status
        {
            NotStarted,
            Starting,
            Downloading,
            Paused,
            Done,
            Installing,
            Installed,
            InstallError,
            Cancelled,
            Error,
            InvalidFile
        }

        /// <summary>
        /// Returns the paused status for downloading
        /// </summary>
        public bool IsPaused { get { return _isPaused; } }

        /// <summary>
        /// Status of the downloader
        /// </summary>
        public Status DownloaderStatus { get; set; }

        /// <summary>
        /// Gets the downloaded speed in KiB
        /// </summary>
        public decimal DownloadSpeed { get; set; }

        /// <summary>
        /// Gets the percent completed of download
        /// </summary>
        public int PercentCompleted { get { return _percentCompleted; } set { _percentCompleted = value; } }

        /// <summary>
        /// Gets the unique id of the downloaded file
        /// </summary>
        public string FileUniqueId { get; set; }

        /// <summary>
        /// File to download
        /// </summary>
        public File DownloadItem;

        /// <summary>
        /// Folder to store file
        /// </summary>
        public string Folder;

        /// <summary>
        /// Divides by 1024 twice and rounds to two places, e.g. 1,572,864 bytes gives 1.5 and
        /// 5,242,880 bytes gives 5.
        /// </summary>
        private decimal ConvertBytesToMegabytes(decimal bytes)
        {
            return Math.Round((bytes / 1024) / 1024, 2);
        }
        /// <summary>
        /// Initializes a new instance of the Downloader class
        /// </summary>
        /// <param name="file">File to download</param>
        /// <param name="pFolder">Folder to store file</param>
        public Downloader(File file, string pFolder)
        {
            DownloadItem = file;
            FileUniqueId = file.FileUniqueId;
            // Back-reference that lets the File reach the downloader that owns it.
            DownloadItem.ParentDownloader = this;
            // A null or empty folder argument falls back to the File's own LocalFolder.
            Folder = string.IsNullOrEmpty(pFolder) ? file.LocalFolder : pFolder;
            DownloaderStatus = Status.NotStarted;
        }
        /// <summary>
        /// Occurs after the download is finished.
        /// </summary>
        public event RunWorkerCompletedEventHandler DownloadCompleted;

        public void SendComplete()
        {
            // Handlers receive the File, not this Downloader, as sender, and null event args, so
            // they must not read e.
            if(DownloadCompleted != null)
                DownloadCompleted(DownloadItem, null);
        }

        /// <summary>
        /// Occurs when the download is paused.
        /// </summary>
        public event EventHandler DownloadPaused;

        /// <summary>
        /// Raised with null event args.
        /// </summary>
        public void SendPause()
        {
            if (DownloadPaused != null)
                DownloadPaused(this, null);
        }
        /// <summary>
        /// Occurs when the download is cancelled.
        /// </summary>
        public event EventHandler<DownloadCancelledEventArgs> DownloadCancelled;

        /// <summary>
        /// canStart is passed through unchanged in the event args for the handler to read.
        /// </summary>
        public void SendCancelled(bool canStart)
        {
            if (DownloadCancelled != null)
                DownloadCancelled(this, new DownloadCancelledEventArgs(canStart));
        }

        /// <summary>
        /// Begins downloading a file in asynchoronus mode
        /// background worker thread is created since we need a constant progress update
        /// </summary>
        public void StartDownload(bool restart = false)
        {
            try
            {
                _isPaused = false;
                // The File and downloader statuses are both set before the worker exists, so the
                // UI shows Downloading at once.
                DownloadItem.Status = FileState.Downloading;
                //Status is immediately updated.
                DownloaderStatus = Status.Downloading;
                // Any query string is cut off before the name is taken, e.g. "a/b/setup.exe?t=1"
                // becomes "a/b/setup.exe" and then "setup.exe".
                string fileName = System.IO.Path.GetFileName(DownloadItem.Location.Split('?')[0]);
                string couponSubDirectory = DownloadItem.LocalFolder;
                string fileToDownload = Path.Combine(couponSubDirectory, fileName);
                
                // Each call adds these handlers again; because each handler only assigns a fixed
                // status, extra invocations give the same result.
                DownloadItem.DupInstalling += DownloadItemDupInstalling;
                DownloadItem.DupInstalled += DownloadItemDupInstalled;
                DownloadItem.DupInstallError += DownloadItemOnDupInstallError;

                // An existing file gets a new random name unless this is a restart, which keeps
                // the name. Rename failures are ignored so the download still starts.
                if (System.IO.File.Exists(fileToDownload) && !restart)
                {
                    try
                    {
                        Rename(fileToDownload);
                    }
                    catch
                    {

                    }
                }
                // The worker is started last, after the name and statuses are final, because
                // DoWork reads them.
                ConfigureBackgroundWorker();
            }
            catch (ArgumentNullException)
            {
                // For example, a null Location or LocalFolder ends here. The error is recorded on
                // both objects and then rethrown so the caller also sees it.
                DownloadItem.Status = FileState.Error;
                DownloaderStatus = Status.Error;
                ErrorMessage = "ErrorMsg_14";
                throw;
            }
            catch (System.IO.IOException)
            {
                DownloadItem.Status = FileState.Error;
                DownloaderStatus = Status.Error;
                ErrorMessage = "ErrorMsg_7";
                throw;
                
            }
            catch (UnauthorizedAccessException)
            {
                // Besides the error key, this clears MyDialog._selectedPath, as GetErrorMessage
                // does for AccessDenied.
                DownloadItem.Status = FileState.Error;
                DownloaderStatus = Status.Error;
                ErrorMessage = "ErrorMsg_3";
                MyDialog._selectedPath = string.Empty;
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Builds "{name}_{random}{ext}", e.g. "setup.exe" with Next() = 12345 gives
        /// "setup_12345.exe". It stores each candidate in DownloadItem.Name and loops until
        /// File.Exists returns false for that name.
        /// </summary>
        private void Rename(string path)
        {
            try
            {
                while (true)
                {
                    string editedName =
                        string.Format(
                            "{0}_{2}{1}",
                            System.IO.Path.GetFileNameWithoutExtension(path),
                            System.IO.Path.GetExtension(path), new Random().Next());
                    DownloadItem.Name = editedName;

                    if (!System.IO.File.Exists(editedName))
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; DownloadItem.Name may already hold the last
                // candidate by then.
                ErrorLog.WriteLog(ex, "Rename Failed");
            }
        }
        /// <summary>
        /// Status is set from the File's install events, which were subscribed in StartDownload.
        /// </summary>
        private void DownloadItemDupInstalling(object sender, EventArgs e)
        {
            DownloaderStatus = Status.Installing;
        }

        private void DownloadItemDupInstalled(object sender, EventArgs e)
        {
            DownloaderStatus =  Status.Installed;
        }
        private void DownloadItemOnDupInstallError(object sender, EventArgs eventArgs)
        {
            DownloaderStatus = Status.InstallError;
        }

        /// <summary>
        /// Pauses a currently running download
        /// The data downloaded will be resumed from where it was paused when restarted
        /// </summary>
        public void PauseDownload(bool isAllPause)
        {
            try
            {
                // Only an active, not yet paused download can be paused; any other state makes
                // this a no-op.
                if ((DownloaderStatus == Status.Downloading ||DownloaderStatus == Status.Starting) && !_isPaused)
                {
                    DownloaderStatus = Status.Paused;
                    _isPaused = true;
                    // oThread is non-null only while DoWork is running, so progress reporting is
                    // switched off only for a live worker.
                    if (_fWorker != null && _fWorker.oThread != null)
                    {
                        _fWorker.WorkerReportsProgress = false;
                    }
                    DownloadItem.Status = FileState.Paused;
                    DownloadItem.SendPause();
                    // When everything is being paused, this downloader's own DownloadPaused is
                    // raised only for a single-file request; the File's pause event is always
                    // raised.
                    if(!isAllPause || DownloadItem.ParentRequest.RequestedFiles.Count==1)
                    {
                        SendPause();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Resumes a paused download but downloading from where the process was stopped.
        /// </summary>
        public void ResumeDownload(bool start=false)
        {
            try
            {
                // With start = true, a download that never began is launched first. StartDownload
                // clears _isPaused, so the block below is then skipped.
                if (start && DownloaderStatus.Equals(Status.NotStarted))
                    StartDownload(false);

                // Resuming reuses the existing worker; it only restores the flags and turns
                // progress reporting back on.
                if (_isPaused)
                {
                    _isPaused = false;
                    DownloaderStatus = Status.Downloading;
                    DownloadItem.Status = FileState.Downloading;
                    //Resume downloading
                    if (_fWorker != null && _fWorker.oThread != null)
                    {
                        _fWorker.WorkerReportsProgress = true;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Cancels the downloading process
        /// </summary>
        public void CancelDownload(bool canStart)
        {
            try
            {
                // This is the same as status being Downloading, NotStarted or Starting. A Paused
                // download therefore goes past this block untouched and is not cancelled here.
                if (!(DownloaderStatus != Status.Downloading && DownloaderStatus != Status.NotStarted) || DownloaderStatus == Status.Starting)
                {
                    _isPaused = false;
                    DownloaderStatus = Status.Cancelled;
                    // The cancel event is raised when canStart is true or the request holds only
                    // one file.
                    if (canStart || DownloadItem.ParentRequest.RequestedFiles.Count == 1)
                        SendCancelled(canStart);

                    if (_fWorker != null)
                    {
                        _fWorker.WorkerReportsProgress = false;
                        // CancelAsync only sets CancellationPending. In this class the thread is
                        // actually aborted from fWorker_ProgressChanged when it sees that flag.
                        _fWorker.CancelAsync();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Every call builds a new worker with progress and cancellation enabled and wires the
        /// three handlers before RunWorkerAsync. The worker's OnDoWork records the pool thread
        /// before DoWork runs.
        /// </summary>
        private void ConfigureBackgroundWorker()
        {
            try
            {
                _fWorker = new AbortableBackgroundWorker();
                _fWorker.WorkerReportsProgress = true;
                _fWorker.WorkerSupportsCancellation = true;
                _fWorker.DoWork += fWorker_DoWork;
                _fWorker.ProgressChanged += fWorker_ProgressChanged;
                _fWorker.RunWorkerCompleted += fWorker_RunWorkerCompleted;

                _fWorker.RunWorkerAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void fWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // oThread is cleared by Abort, so a worker aborted before this point starts no
            // download.
            if (((AbortableBackgroundWorker)sender).oThread != null)
            {
                // A new DownloaderInternal is created for each run. Its events are wired before
                // ThreadPoolCallback, which receives the worker and runs on the worker thread.
                DownloaderInternal downloaderInternal = new DownloaderInternal(this);

                downloaderInternal.OnInit += OnFileSizeHandler;
                downloaderInternal.OnError += OnErrorHandler;
                downloaderInternal.OnFileValidation += OnFileValidation;
                downloaderInternal.ThreadPoolCallback(_fWorker);
            }
        }
        private void OnFileValidation(object sender, string fileLocation)
        {
            // Validation is skipped if an error was flagged, the user cancelled, or the download
            // is paused.
            if (!DownloadError && DownloaderStatus!=Status.Cancelled && !IsPaused)
            {
                // Path.Combine with a single element returns that element unchanged.
                string filePath = Path.Combine(new string[] { fileLocation });
                InstallHelper.AddFile(filePath);
                // The hash is checked first; the Wintrust check runs only for files whose hash
                // matches.
                if (InstallHelper.VerifyFileHash(fileLocation))
                {
                    ErrorLog.WriteLog(string.Format("Download Success {0}",DownloadItem.Name), false);
                    if (InstallHelper.WintrustCheck(fileLocation) == false)
                    {
                        DownloaderStatus = Status.Error;
                        ErrorMessage = "Invalid File";

                        try
                        {
                            ErrorLog.WriteLog(string.Format("WintrustVerify failed- Deleted {0}", DownloadItem.Name), false);
                            // The file is deleted when the Wintrust check fails. Delete errors are
                            // ignored so that RemoveFile still runs.
                            System.IO.File.Delete(fileLocation);
                        }
                        catch
                        {
                        }

                        InstallHelper.RemoveFile(fileLocation);
                    }
                    else 
                    {
                        DownloaderStatus = Status.Done;
                        ErrorLog.WriteLog(string.Format("WintrustVerify done {0}",DownloadItem.Name), false);
                    }
                }
                else
                {

                    // On a hash mismatch the status becomes Error and the file is removed from
                    // InstallHelper, but it is not deleted from disk and ErrorMessage is left as
                    // it was.
                    DownloaderStatus = Status.Error;
                    InstallHelper.RemoveFile(fileLocation);
                    ErrorLog.WriteLog(string.Format("VerifyFileHash failed {0}",DownloadItem.Name), false);
                }
                // Validation is the end of the job, so the worker is cancelled. RunWorkerCompleted
                // then acts on the Done or Error status set above.
                if (_fWorker != null)
                {
                    _fWorker.WorkerReportsProgress = false;
                    _fWorker.CancelAsync();
                }
            }
        }

        private void fWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

            AbortableBackgroundWorker worker = sender as AbortableBackgroundWorker;
            if (worker.oThread != null)
            {
                // UserState must be a ProgressSize, otherwise the cast throws.
                ProgressSize progressSize = (ProgressSize)e.UserState;
                DownloadSpeed = progressSize.DownloadSpeed;
                // The speed is in KiB, so it is multiplied by 1024 to get bytes per second, the
                // unit the remaining size uses.
                CalculateDownloadTimeRemaining(progressSize.RemainingDownloadedSize, progressSize.DownloadSpeed*1024);
                CalculateElapsedDownloadSize(progressSize.TotalDownloadedSize);
                PercentCompleted = e.ProgressPercentage;

                // A pending cancel aborts the thread here unless paused. AbortableBackgroundWorker
                // catches the ThreadAbortException and marks the run as cancelled.
                if (worker.CancellationPending && !IsPaused)
                    worker.Abort();
            }
        }

        /// <summary>
        /// For example, 3,000,000 remaining bytes at 20,480 bytes/s is about 146.48 s. Truncated to
        /// 146, that gives 2 minutes 26 seconds, shown as "02:26". D2 only pads to two digits, so
        /// 125 minutes shows as "125:00".
        /// </summary>
        private void CalculateDownloadTimeRemaining(decimal remainingSizeBytes, decimal speedBytes)
        {
            if (speedBytes == 0.0m)
            {
                DownloadTimeElapsed = string.Format("--:--");//time elapsed is mm:ss
            }
            else
            {
                decimal estimateTime = remainingSizeBytes / speedBytes;
                
                int estimateMins = ((int)estimateTime) / 60; //remove the seconds
                int seconds = ((int)estimateTime) % 60;
                DownloadTimeElapsed = string.Format("{0}:{1}", estimateMins.ToString("D2"), seconds.ToString("D2"));
            }
        }

        /// <summary>
        /// Done, Error and Cancelled are copied to the File with matching events; any other status
        /// leaves the File unchanged. DownloadCompleted is raised in every case.
        /// </summary>
        private void fWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            switch (DownloaderStatus)
            {
                case Status.Done:
                    DownloadItem.Status = FileState.Downloaded;
                    DownloadItem.SuccessfulDownload = true;
                    DownloadItem.SendComplete();
                    break;
                case Status.Error:
                    DownloadItem.Status = FileState.Error;
                    DownloadItem.SuccessfulDownload = false;
                    DownloadItem.SendComplete();
                    break;
                case Status.Cancelled:
                    DownloadItem.Status = FileState.Canceled;
                    DownloadItem.SuccessfulDownload = false;
                    // A cancel raises the File's cancel event with true rather than its complete
                    // event.
                    DownloadItem.SendCancelled(true);
                    break;
            }
            SendComplete();
        }

        /// <summary>
        /// Checks, with help of the remaining space on Drive, if the file to download can be saved.  
        /// </summary>
        /// <param name="fileSize"></param>
        /// <returns></returns>
        public bool CanDownload(string drive, long fileSize)
        {
            // DriveInfo takes a drive name and reports free space in bytes, so fileSize must be in
            // bytes as well.
            DriveInfo diskDriveInfo = new DriveInfo(drive);
            long availableFreeSpace = diskDriveInfo.AvailableFreeSpace;
            // The check is strict, so free space exactly equal to the file size returns false.
            if (availableFreeSpace > fileSize) return true; else return false;
        }

        /// <summary>
        /// Maps each error code to a message key. AccessDenied, DirectoryNotFound,
        /// InsufficientDiskSpace and ArgumentNullError also clear MyDialog._selectedPath. General
        /// and unknown codes use the args' message, or the exception text when the message is
        /// empty.
        /// </summary>
        private string GetErrorMessage(ExceptionEventArgs args)
        {
            string errorMessage=string.Empty;
            switch (args.ErrorType)
            {
                case ErrorCode.Error.ContentCorrupted:
                    errorMessage = "ErrorMsg_1";
                    break;
                case ErrorCode.Error.CannotConnectServer:
                    errorMessage = "ErrorMsg_2";
                    break;
                case ErrorCode.Error.AccessDenied:
                    errorMessage = "ErrorMsg_3";
                    MyDialog._selectedPath = string.Empty;
                    break;
                case ErrorCode.Error.DirectoryNotFound:
                    errorMessage = "ErrorMsg_3";
                    MyDialog._selectedPath = string.Empty;
                    break;
                case ErrorCode.Error.FileNotFound:
                    errorMessage = "ErrorMsg_4";
                    break;
                case ErrorCode.Error.SecureTokenExpires:
                    errorMessage = "ErrorMsg_5";
                    break;
                case ErrorCode.Error.NetworkNotAvailable:
                    errorMessage = "ErrorMsg_6";
                    break;
                case ErrorCode.Error.FileUsedByAnotherProcess:
                    errorMessage = "ErrorMsg_7";
                    break;
                case ErrorCode.Error.Timeout:
                    errorMessage = "ErrorMsg_8";
                    break;
                case ErrorCode.Error.InsufficientDiskSpace:
                    errorMessage = "ErrorMsg_9";
                     MyDialog._selectedPath = string.Empty;
                    break;
                case ErrorCode.Error.SecureTokenInvalid:
                    errorMessage = "ErrorMsg_10";
                    break;
                case ErrorCode.Error.HttpModuleError:
                    errorMessage = "ErrorMsg_11";
                    break;
                case ErrorCode.Error.TokenNotAvailable:
                    errorMessage = "ErrorMsg_12";
                    break;
                case ErrorCode.Error.InternalServerError:
                    errorMessage = "ErrorMsg_13";
                    break;
                case ErrorCode.Error.ArgumentNullError:
                    errorMessage = "ErrorMsg_14";
                    MyDialog._selectedPath = string.Empty;
                    break;
                case ErrorCode.Error.General:
                    errorMessage = (!string.IsNullOrEmpty(args.Message)) ? args.Message : args.Exception.ToString();
                    break;
                default:
                    errorMessage = (!string.IsNullOrEmpty(args.Message)) ? args.Message : args.Exception.ToString();
                    break;
            }
                
            return errorMessage;

        }

        internal void RestartDownload()
        {
            // restart = true skips the rename, so the download reuses the existing file name.
            StartDownload(true);
        }

        private void OnFileSizeHandler(object sender, FileSizeEventArgs args)
        {
            // Called from DownloaderInternal's OnInit; e.g. 1,572,864 bytes sets TotalFileSize to
            // 1.5.
            _totalSizeBytes = args.FileSize;
            var fileTotalSize = ConvertBytesToMegabytes(args.FileSize);
            var downloadFileName = DownloadItem.Name;
            TotalFileSize = (double)fileTotalSize;
        }

        private void CalculateElapsedDownloadSize(decimal completedSize)
        {
            // For example, 524,288 completed bytes with a 1.5 MB total gives "0.5 - 1.5".
            DownloadMB = String.Format("{0} - {1}", ConvertBytesToMegabytes(completedSize), TotalFileSize);
        }

        private void OnErrorHandler(object sender, ExceptionEventArgs args)
        {
            // Errors after a user cancel are ignored so the cancel is not reported as a failure.
            if (DownloaderStatus != Status.Cancelled)
            {
                ErrorMessage = GetErrorMessage(args);
                DownloaderStatus = Status.Error;
                if (_fWorker != null)
                {
                    // Cancelling the worker leads to RunWorkerCompleted, which sees Error and
                    // marks the File as failed.
                    _fWorker.CancelAsync();
                }
                ErrorLog.WriteLog(args.Exception as Exception, "Downloader.OnErrorHandler",
                    new string[]
                    {
                        string.Format("FileId:{0}", DownloadItem.FileUniqueId),
                        string.Format("FileLocation:{0}", DownloadItem.Location),
                        string.Format("FileName:{0}", DownloadItem.Name),
                        string.Format("ErrorMsg:{0}", ErrorMessage)
                    });

                
            }
        }

        /// <summary>
        /// Returns true if any other request has a file with the same combined path that is
        /// currently Downloading. Any exception is logged and the method returns false.
        /// </summary>
        private bool CheckForDownloading(string downloadItem)
        {
            try
            {
                foreach (DownloadRequest requests in DownloadRequestManager.Instance.DownloadRequests)
                {
                    if (DownloadItem.ParentRequest.RequestId != requests.RequestId)
                        foreach (File file in requests.RequestedFiles)
                        {
                            // Paths are compared as exact strings, with no normalisation.
                            if (Path.Combine(file.LocalFolder, file.Name).Equals(downloadItem) && file.Status == FileState.Downloading)
                            {
                                return true;
                            }
                        }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(ex, "CheckForDownloading");
            }
            return false;
        }

        /// <summary>
        /// Copies this downloader's progress and status onto others that share the same FilePath
        /// but have a different FileUniqueId. This happens only when this one is not cancelled and
        /// is further along; e.g. at 60% it overwrites one at 40%, but not one at 70%.
        /// </summary>
        private void UpdateDuplicates()
        {
            try
            {
                foreach (Downloader downloader in DownloadersContainer.Instance.Downloaders)
                {
                    if (downloader.DownloadItem.FileUniqueId != DownloadItem.FileUniqueId
                        && downloader.FilePath.Equals(FilePath)
                        && DownloaderStatus != Status.Cancelled
                        && PercentCompleted > downloader.PercentCompleted)
                    {
                        downloader.DownloaderStatus = DownloaderStatus;
                        downloader.DownloadError = DownloadError;
                        downloader.DownloadMB = DownloadMB;
                        downloader.DownloadSpeed = DownloadSpeed;
                        downloader.DownloadTimeElapsed = DownloadTimeElapsed;
                        downloader.ErrorMessage = ErrorMessage;
                        downloader.PercentCompleted = PercentCompleted;
                        downloader.TotalFileSize = TotalFileSize;
                        downloader.DownloadItem.Status = DownloadItem.Status;
                        downloader.DownloadItem.SuccessfulDownload = DownloadItem.SuccessfulDownload;
                    }
                }
            }
            catch(Exception ex)
            {
                // Errors are logged and swallowed, so a partial copy can remain on a downloader.
                ErrorLog.WriteLog(ex, "CheckForDuplicates");
            }
        }
    }
}
