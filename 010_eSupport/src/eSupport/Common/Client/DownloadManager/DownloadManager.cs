/*
 * Coordinates downloads: the static StartDownload picks an output folder, creates one shared
 * manager on first use and passes the request to InitiateDownload. InitiateDownload has
 * DownloadRequestManager build the requests and gives each new request a destination folder,
 * sometimes through a folder dialog. It removes requests left without one, then registers and
 * starts a downloader for each pending file. DLMCommand takes string commands of the form
 * "COMMAND$json" to pause, resume, cancel or restart downloaders, to return progress as JSON or to
 * list bootable ISO names. When the request manager raises its ISO event, the successfully
 * downloaded files become an IsoDisk, and Processing stays set until the generator reports
 * completion or cancellation. StartDownload must set the static _outputFolder before
 * InitiateDownload reads it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using eSupport.Common.Client.DownloadManager.Extension;
using System.IO;
using eSupport.Common.Client.DownloadManager.Exceptions;
using eSupport.Common.Client.Localization;
using eSupport.Common.Client.Core;
using System.Threading;
using Newtonsoft.Json;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace eSupport.Common.Client.DownloadManager
{
    /// <summary>
    /// Only the instance kept in _downloaderManager is reached through StartDownload. Its flags
    /// outlast each call, and IsISO in particular is only ever set to true, so a value from an
    /// earlier request stays in place.
    /// </summary>
    public class DownloadManager
    {
        #region Members

        /// <summary>
        /// Static because the command methods that build progress snapshots are static; only
        /// getFilePercentage takes it.
        /// </summary>
        static readonly object progressLock = new object();

        private int _pausedDownloads;
        /// <summary>
        /// Replaced by a new generator on every ISO event; its created and cancelled events both
        /// clear Processing.
        /// </summary>
        private IsoGeneratorControl _isoGenerator;

        /// <summary>
        /// Created by the first StartDownload call that gets non-null arguments, then reused by
        /// every later call.
        /// </summary>
        private static DownloadManager _downloaderManager = null;
        /// <summary>
        /// Set by StartDownload only for the ISO, auto-install and internal actions. For any other
        /// action it keeps the value from the previous call when InitiateDownload passes it on.
        /// </summary>
        private static string _outputFolder;
        private bool CanAskSaveDialog { get; set; }
        /// <summary>
        /// True after InitiateDownload when the request manager holds any request. It is cleared
        /// when cancelling is allowed and again when ISO generation ends either way.
        /// </summary>
        private bool CanAskCancelConfirmation { get; set; }
        /// <summary>
        /// Set for auto-install requests and cleared by OnInstallComplete once such a request
        /// raises InstallComplete.
        /// </summary>
        private bool WaitForInstallation { get; set; }
        private bool IsManualInstallation { get; set; }
        /// <summary>
        /// While true, InitiateDownload registers no downloaders even with files pending and goes
        /// straight to its cancel handling.
        /// </summary>
        private bool CanWaitForCloseConfirmation { get; set; }
        private bool IsISO { get; set; }
        /// <summary>
        /// True while an ISO is being generated. In that time InitializeDownloadContainer still
        /// adds downloaders to the container but does not start them.
        /// </summary>
        public bool Processing { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Attaches OnGenerateIso to the request manager's ISO event. StartDownload creates a
        /// single instance, so on that path the handler is attached once.
        /// </summary>
        public DownloadManager()
        {
            DownloadRequestManager.Instance.GenerateIso += this.OnGenerateIso;

        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Null arguments do nothing. Each call gets a new GUID, which names the output folder for
        /// ISO and auto-install actions and is stamped on ISO requests inside InitiateDownload.
        /// </summary>
        public static void StartDownload(DownloadEventArgs eArgs)
        {
            if (eArgs != null)
            {
                if (_downloaderManager == null)
                {
                    _downloaderManager = new DownloadManager();
                }

                string requestId = Guid.NewGuid().ToString(); 

                if (eArgs.Action == DownloadAction.DownloadAndCreateIso ||
                    eArgs.Action == DownloadAction.DownloadAndAutoInstall)
                {
                    string localDataPath = Application.LocalUserAppDataPath;
                    // Falls back to the system's local application data folder when the
                    // per-application path comes back empty.
                    if (string.IsNullOrEmpty(localDataPath))
                    {
                        localDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    }
                    // Builds "<local app data>\Torritix Downloads\<guid>", for example "...\Torritix
                    // Downloads\3f2a...". The fixed segment already carries the backslashes, so no
                    // Path.Combine is needed.
                    _outputFolder = string.Format("{0}{1}{2}", localDataPath, @"\Torritix Downloads\", requestId);
                    // CreateDirectory does not fail when the folder already exists.
                    Directory.CreateDirectory(_outputFolder);
                }
                else if (eArgs.Action == DownloadAction.DownloadInternal)
                {
                    // Internal downloads write straight into the caller's folder; a null or empty
                    // LocalFolder makes CreateDirectory throw.
                    _outputFolder = eArgs.LocalFolder;
                    Directory.CreateDirectory(_outputFolder);                
                }

                // DownloadCancelledByUser thrown by InitiateDownload is not caught here and
                // reaches the caller of StartDownload.
                _downloaderManager.InitiateDownload(eArgs, requestId);

            }

        }

        /// <summary>
        /// Handles only requests not yet initialized. RAE-only and manual-install requests are
        /// saved to their first file's folder or to a folder picked in a dialog, while all other
        /// actions initialize at their RequestPath. Requests that end with no folder, or are still
        /// uninitialized, are removed. If downloads remain, downloaders are registered and started;
        /// otherwise cancelling is enabled and DownloadCancelledByUser may be thrown.
        /// </summary>
        public void InitiateDownload(DownloadEventArgs eArgs, string requestId)
        {
            DownloadRequestManager.Instance.GenerateDownloadRequest(eArgs, _outputFolder);
            // Counts every request the manager holds, including those from earlier calls, not only
            // the ones just generated.
            CanAskCancelConfirmation = DownloadRequestManager.Instance.DownloadRequests.Count > 0;
            CanAskSaveDialog = true;
            // Requests initialized by an earlier call are skipped, so each call processes only the
            // requests that are new to it.
            List<DownloadRequest> uninitializedRequests = DownloadRequestManager.Instance.DownloadRequests.FindAll(i => { return i.RequestInitialized == false; });
            List<DownloadRequest> requestForCleanup = new List<DownloadRequest>();
            string downloadPath = string.Empty;
            foreach (DownloadRequest request in uninitializedRequests)
            {
                // ISO requests share this call's GUID, the same one that names _outputFolder for
                // DownloadAndCreateIso.
                if (request.Action == DownloadAction.DownloadAndCreateBootableIso || request.Action == DownloadAction.DownloadAndCreateIso)
                {
                    IsISO = true;
                    request.RequestId = requestId;
                }

                if (request.Action == DownloadAction.DownloadRAEOnly || request.Action == DownloadAction.DownloadManualInstall)
                {
                    // Any file name containing ".xml" or ".cab" anywhere, compared in lower case,
                    // marks the request as ISO; for example "Driver.CAB" matches.
                    if (request.RequestedFiles.Find(f => f.Name.ToLower().Contains(".xml") ||
                                                                f.Name.ToLower().Contains(".cab")) != null)
                    {
                        IsISO = true;
                    }

                    WaitForInstallation = false;
                    if (request.Action == DownloadAction.DownloadManualInstall)
                        IsManualInstallation = true;
                    else
                        IsManualInstallation = false;
                    // The folder dialog is shown at most once per call, because
                    // GetRequestDownloadDirectory clears this flag. Later requests without a folder
                    // reuse the chosen path, or are dropped with the first when it was dismissed.
                    // Only the first file's folder decides the path; RequestedFiles must hold at
                    // least one file or this throws.
                    if (!string.IsNullOrEmpty(request.RequestedFiles[0].LocalFolder))
                        downloadPath = request.RequestedFiles[0].LocalFolder;
                    else if (CanAskSaveDialog)
                        GetRequestDownloadDirectory(out downloadPath);

                    // An empty path means the first file had no folder and the dialog was
                    // dismissed or had already been used without a result, so the request is
                    // queued for removal.
                    if (!string.IsNullOrEmpty(downloadPath))
                    {
                        request.InitializeFiles(downloadPath);
                    }
                    else
                    {
                        requestForCleanup.Add(request);
                    }
                }
                else
                {
                    // Auto-install requests keep WaitForInstallation set until the request raises
                    // InstallComplete.
                    if (request.Action == DownloadAction.DownloadAndAutoInstall)
                    {
                        IsManualInstallation = false;
                        WaitForInstallation = true;
                        request.InstallComplete += new EventHandler(OnInstallComplete);
                    }

                    // Other actions initialize at the request's own path. The request is dropped
                    // if LocalFolder is still empty afterwards or RequestInitialized did not
                    // become true.
                    request.InitializeFiles(request.RequestPath);
                    if (string.IsNullOrEmpty(request.LocalFolder) || !request.RequestInitialized)
                    {
                        requestForCleanup.Add(request);

                    }
                }
            }

            foreach (DownloadRequest request in requestForCleanup)
            {
                DownloadRequestManager.Instance.RemoveDownloadRequest(request);
            }
            List<File> downloads = DownloadRequestManager.Instance.AllDownloads;

            // Downloaders are registered only when some file is pending and close confirmation is
            // not awaited. Otherwise the branch below decides whether cancelling is allowed and
            // whether to throw.
            if (downloads.Count > 0 && CanWaitForCloseConfirmation == false)
            {
                InitializeDownloadContainer(downloads);
            }
            else
            {
                // Checked only when at most two requests were dropped. The first dropped RAE-only
                // or manual-install request enables cancelling, and if downloadPath (the value
                // left by the loop's last request) is empty the call counts as cancelled by the
                // user. Example: one manual-install request and the dialog dismissed gives one
                // dropped request, both flags true, and the exception is thrown.
                if (requestForCleanup.Count <= 2)
                {
                    foreach (DownloadRequest request in requestForCleanup)
                    {
                        if (request.Action == DownloadAction.DownloadRAEOnly || request.Action == DownloadAction.DownloadManualInstall)
                        {
                            CanCancel = true;
                            if (string.IsNullOrEmpty(downloadPath))
                                ThrowDownloadCancelled = true;

                            break;
                        }
                    }
                }

                if (CanCancel)
                {
                    CanAskCancelConfirmation = false;
                }


                // Nothing here ever sets this property back to false, so once it is true, every
                // later call that reaches this branch on the shared instance throws as well.
                if (ThrowDownloadCancelled)
                    throw new DownloadCancelledByUser();
            }
        }

        /// <summary>
        /// This function is to be exposed to COM for support assist to call the DLM.
        /// </summary>
        /// <param name="message">The message/command to be handled by DLM</param>
        /// <param name="isTriggeredBySA">Flag to determine whether or not the caller is Support Assist</param>
        /// <returns></returns>
        public static string DLMCommand(string message, bool isTriggeredBySA)
        {
            // The message is a command, optionally followed by '$' and a JSON array of files, of
            // which only each file's FileUniqueId is used. A null message throws inside the try
            // and is answered with "DLMCE".
            string jsonValuestring = string.Empty;
            string fileId = string.Empty;
            try
            {
                jsonValuestring = message;

                // Splits on every '$' but reads only parts 0 and 1, so text after a second '$' is
                // ignored. The command is upper-cased, so "pause" and "PAUSE" match alike.
                var dlmMessageParsed = message.Split(new char[] { '$' });
                string arg = dlmMessageParsed[0].ToUpper();
                string jsonString = string.Empty;
                List<string> fileIdList = new List<string>();
                // With no '$' or with empty JSON the id list stays empty, which Pause, Resume and
                // Cancel treat as every downloader in the container.
                if (dlmMessageParsed.Length > 1)
                {
                    jsonString = dlmMessageParsed[1];
                    if (!string.IsNullOrEmpty(jsonString))
                    {
                        List<File> dlmFiles = JsonConvert.DeserializeObject<List<File>>(jsonString);
                        if (dlmFiles != null && dlmFiles.Count > 0)
                        {
                            foreach (File dlmFile in dlmFiles)
                            {
                                fileIdList.Add(dlmFile.FileUniqueId);
                            }
                        }
                    }
                }

                // Control commands return "True" or "False" from bool.ToString. Progress returns
                // JSON, ISOFILES returns a '|'-joined list or null, and unknown commands return an
                // empty string.
                switch (arg)
                {
                    case "PAUSE":
                        bool isPaused = downloadControlAction(DownloadControlArgument.Pause, fileIdList);
                        return isPaused.ToString();
                    case "RESUME":
                        bool isResumed = downloadControlAction(DownloadControlArgument.Resume, fileIdList);
                        return isResumed.ToString();
                    case "CANCEL":
                    case "CANCELINSTALL":
                        bool isCancelled = downloadControlAction(DownloadControlArgument.Cancel, fileIdList);
                        return isCancelled.ToString();
                    case "RESTART":
                        bool isRestarted = downloadControlAction(DownloadControlArgument.Restart, fileIdList);
                        return isRestarted.ToString();
                    case "PROGRESS":
                    case "GETPROGRESS":
                        return getFilePercentage(fileIdList);
                    case "ISOFILES":
                        return getBootableISOFileNames();
                    default:
                        return string.Empty;
                }
            }
            catch (JsonReaderException)
            {
                // Malformed JSON gives "DLMCE" without logging; other exceptions are logged only
                // when the caller flag is false.
                return "DLMCE";
            }
            catch (JsonSerializationException)
            {
                return "DLMCE";
            }
            catch (Exception ex)
            {
                if (isTriggeredBySA == false)
                    ErrorLog.WriteLog(ex);
                return "DLMCE";
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Returns true when at least one downloader passed the id filter, even if the chosen
        /// action then touched none, for example Pause on an id whose downloader is already paused.
        /// It returns false when the container is empty, no id matches or an exception was logged.
        /// </summary>
        public static bool downloadControlAction(DownloadControlArgument arg, List<string> fileId)
        {
            bool downloadUpdated = false;
           

            try
            {
                if (DownloadersContainer.Instance.Downloaders.Count > 0)
                {
                    // Non-empty ids narrow the list to matching downloaders; null or empty ids use
                    // the container's own list.
                    List<Downloader> downloaders = fileId != null && fileId.Count > 0 ? DownloadersContainer.Instance.Downloaders.FindAll(file => fileId.Contains(file.DownloadItem.FileUniqueId)) : DownloadersContainer.Instance.Downloaders;

                    if (downloaders != null && downloaders.Count > 0)
                    {

                        switch (arg)
                        {
                            case DownloadControlArgument.Pause:
                                // With no ids, only downloaders that are downloading or starting
                                // are paused, with true passed. A single id pauses that downloader
                                // only if it is in one of those states, with false passed. Several
                                // ids pause every match whatever its status, with true passed.
                                if (fileId == null || fileId.Count == 0)
                                {
                                    List<Downloader> downloadingDevices = downloaders.FindAll(f => f.DownloaderStatus == Downloader.Status.Downloading || f.DownloaderStatus == Downloader.Status.Starting);

                                    foreach (Downloader dl in downloadingDevices)
                                    {
                                        dl.PauseDownload(true);
                                    }
                                }
                                else if (fileId != null && fileId.Count == 1)
                                {
                                    List<Downloader> downloadingDevices = downloaders.FindAll(f => fileId.Contains(f.DownloadItem.FileUniqueId) && (f.DownloaderStatus == Downloader.Status.Downloading || f.DownloaderStatus == Downloader.Status.Starting));

                                    foreach (Downloader dl in downloadingDevices)
                                    {
                                        dl.PauseDownload(false);
                                    }
                                }

                                else
                                {
                                    List<Downloader> downloadingDevices = downloaders.FindAll(f => fileId.Contains(f.DownloadItem.FileUniqueId));

                                    foreach (Downloader dl in downloadingDevices)
                                    {
                                        dl.PauseDownload(true);
                                    }
                                }
                                break;

                            case DownloadControlArgument.Cancel:
                                if (fileId != null && fileId.Count > 0)
                                {
                                    List<Downloader> cancellingDevices = downloaders.FindAll(f => fileId.Contains(f.DownloadItem.FileUniqueId));

                                    foreach (Downloader dl in cancellingDevices)
                                    {
                                        // The flag passed is true only when exactly one id was
                                        // given; with no ids every downloader is cancelled with
                                        // false.
                                        dl.CancelDownload(fileId.Count == 1);
                                    }
                                }

                                else
                                {
                                    foreach (Downloader dl in downloaders)
                                    {
                                        dl.CancelDownload(false);
                                    }
                                }
                                break;

                            case DownloadControlArgument.Resume:
                                // A single id resumes its downloader only when it is paused or not
                                // started.
                                if (fileId != null && fileId.Count == 1)
                                {
                                    List<Downloader> resumeDevices = downloaders.FindAll(f => fileId.Contains(f.DownloadItem.FileUniqueId) && (f.DownloaderStatus == Downloader.Status.Paused || f.DownloaderStatus == Downloader.Status.NotStarted));

                                    foreach (Downloader dl in resumeDevices)
                                    {
                                        dl.ResumeDownload(true);
                                    }
                                }
                                else
                                {
                                    // With no ids, every downloader is resumed, as every one was paused.
                                    List<Downloader> resumeDevices = downloaders.FindAll(f => fileId.Count == 0 || fileId.Contains(f.DownloadItem.FileUniqueId));

                                    foreach (Downloader dl in resumeDevices)
                                    {
                                        dl.ResumeDownload(false);
                                    }
                                }
                                break;

                            case DownloadControlArgument.Restart:
                                // With one id the downloader must be paused or not started; with
                                // several ids every matching downloader restarts whatever its
                                // status.
                                if (fileId != null && fileId.Count == 1)
                                {
                                    List<Downloader> restartDevices = downloaders.FindAll(f => fileId.Contains(f.DownloadItem.FileUniqueId) && (f.DownloaderStatus == Downloader.Status.Paused || f.DownloaderStatus == Downloader.Status.NotStarted));

                                    foreach (Downloader dl in restartDevices)
                                    {
                                        dl.RestartDownload();
                                    }
                                }
                                else
                                {
                                    List<Downloader> restartDevices = downloaders.FindAll(f => fileId.Contains(f.DownloadItem.FileUniqueId));

                                    foreach (Downloader dl in restartDevices)
                                    {
                                        dl.RestartDownload();
                                    }
                                }
                                break;

                            default:
                                break;
                        }
                        downloadUpdated = true;
                    }
                }

                return downloadUpdated;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(ex);
                return downloadUpdated;
            }
        }


        /// <summary>
        /// Builds the snapshot under progressLock, for the given ids or for every downloader when
        /// there are none, then serializes it to indented JSON outside the lock. Any error gives an
        /// empty string.
        /// </summary>
        private static string getFilePercentage(List<string> fileId)
        {
            try
            {
                List<Downloader> downloaders = DownloadersContainer.Instance.Downloaders;
                List<FilePercentage> filePercentages = new List<FilePercentage>();
                string cancelledFilesCount = string.Empty;
                string installationStatus = string.Empty;
                lock (progressLock)
                {
                    if (downloaders.Count > 0)
                    {
                        List<Downloader> downloaderFile = fileId != null && fileId.Count > 0 ? downloaders.FindAll(file => fileId.Contains(file.DownloadItem.FileUniqueId)) : downloaders;
                        if (downloaderFile != null && downloaderFile.Count > 0)
                        {
                            string requestFilesCount = string.Empty;
                            string installedFilesCount = string.Empty;
                            foreach (Downloader dlFile in downloaderFile)
                            {
                                FilePercentage filePercentage = new FilePercentage();
                                filePercentage.ErrorMessage = dlFile.ErrorMessage;
                                filePercentage.FileName = dlFile.DownloadItem.Name;
                                filePercentage.FileUniqueId = dlFile.DownloadItem.FileUniqueId;
                                // Finished downloads report 100 percent and "total - total" for
                                // DownloadedMB, whatever the downloader's last counters say; for
                                // example a total size of 12.5 gives "12.5 - 12.5".
                                filePercentage.PercentCompleted = dlFile.DownloaderStatus == Downloader.Status.Done ? 100 : dlFile.PercentCompleted;
                                filePercentage.Status = dlFile.DownloaderStatus.ToString();
                                filePercentage.TotalFileSize = dlFile.TotalFileSize;
                                filePercentage.SavedFolder = dlFile.DownloadItem.LocalFolder;
                                filePercentage.DownloadTimeElapsed = dlFile.DownloadTimeElapsed;
                                filePercentage.DownloadedMB = dlFile.DownloaderStatus == Downloader.Status.Done ? string.Format("{0} - {1}", dlFile.TotalFileSize, dlFile.TotalFileSize) : dlFile.DownloadMB;
                                filePercentage.DownloadSpeed = dlFile.DownloadSpeed.ToString();

                                // The count strings are filled from the first downloader's parent
                                // request only. A count's ToString is never empty, so later
                                // downloaders, even ones from other requests, leave them
                                // unchanged.
                                requestFilesCount = string.IsNullOrEmpty(requestFilesCount) ? dlFile.DownloadItem.ParentRequest.RequestedFiles.Count.ToString() : requestFilesCount;
                                installedFilesCount = string.IsNullOrEmpty(installedFilesCount) ? dlFile.DownloadItem.ParentRequest.InstalledFilesCount.ToString() : installedFilesCount;
                                cancelledFilesCount = string.IsNullOrEmpty(cancelledFilesCount) ? dlFile.DownloadItem.ParentRequest.CancelledFiles.Count.ToString() : cancelledFilesCount;
                                filePercentages.Add(filePercentage);
                            }

                            // Reads "installed - requested", for example "2 - 5", and stays empty
                            // when no downloader matched.
                            installationStatus = string.Format("{0} - {1}", installedFilesCount, requestFilesCount);
                        }
                    }
                }

                DownloadProgress dlProgress = new DownloadProgress(filePercentages, installationStatus, cancelledFilesCount);
                MemoryStream mStream = new MemoryStream();
                // Disposing the writers also closes mStream. MemoryStream.ToArray still works
                // after closing, which is why the buffer is read after the using blocks.
                // StreamWriter's default UTF-8 writes no byte-order mark, so the decoded string
                // starts with the JSON itself.
                using (StreamWriter sWriter = new StreamWriter(mStream))
                {
                    using (JsonWriter jWriter = new JsonTextWriter(sWriter))
                    {
                        jWriter.Formatting = Newtonsoft.Json.Formatting.Indented;
                        JsonSerializer serializer = new JsonSerializer();
                        serializer.Serialize(jWriter, dlProgress);
                    }
                }
                string jsonFormatResult = Encoding.UTF8.GetString(mStream.ToArray());
                mStream.Close();
                return jsonFormatResult;
            }
            catch (JsonReaderException)
            {
                return string.Empty;
            }
            catch (JsonSerializationException)
            {
                return string.Empty;
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog(e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Joins the bootable ISO names and trims the trailing '|', so two files give
        /// "a.iso|b.iso". It returns null, not an empty string, when there are none.
        /// </summary>
        private static string getBootableISOFileNames()
        {
            List<Downloader> bootableDevices = DownloadersContainer.Instance.Downloaders.FindAll(file => file.DownloadItem.IsBootableIso);
            if (bootableDevices != null && bootableDevices.Count > 0)
            {
                string fullFilenames = string.Empty;
                foreach (Downloader bootableDevice in bootableDevices)
                {
                    fullFilenames = fullFilenames + bootableDevice.DownloadItem.Name + "|";
                }
                return fullFilenames.Substring(0, fullFilenames.Length - 1);
            }
            return null;
        }


        private static bool IsGuid(string stringValue)
        {
            // The pattern has no anchors, so any string that contains the 8-4-4-4-12 hex layout
            // somewhere passes, not only a bare GUID.
            string pattern = "[a-fA-F0-9]{8}(-[a-fA-F0-9]{4}){3}-[a-fA-F0-9]{12}";
            if (string.IsNullOrEmpty(stringValue))
                return false;

            Regex check = new Regex(pattern, RegexOptions.IgnoreCase);

            return check.IsMatch(stringValue);
        }

        /// <summary>
        /// Drops from the list every file that already has a downloader, adds a downloader for each
        /// remaining file, then starts the container unless an ISO is being generated.
        /// </summary>
        private void InitializeDownloadContainer(List<File> downloads)
        {
            List<string> fileIdList = new List<string>();
            foreach (File item in downloads)
            {
                fileIdList.Add(item.FileUniqueId);
            }
            foreach (Downloader dl in DownloadersContainer.Instance.Downloaders)
            {
                if (fileIdList.Contains(dl.DownloadItem.FileUniqueId))
                {
                    // Remove matches by File equality against the downloader's own item, and the
                    // id check with Exists below guards against duplicates a second time.
                    downloads.Remove(dl.DownloadItem);
                }
            }
            foreach (File download in downloads)
            {
                bool inTheContainer = DownloadersContainer.Instance.Downloaders.Exists((e) => e.FileUniqueId.Equals(download.FileUniqueId));
                if (!inTheContainer)
                {
                    Downloader downloader = new Downloader(download, download.LocalFolder);
                    DownloadersContainer.Instance.Add(downloader);
                }
            }

            if (Processing)
                return;

            DownloadersContainer.Instance.InitializeDownloaders();
        }

        private void UpdateDownloadPaused(object sender, EventArgs e)
        {
            _pausedDownloads++;
        }
        
        private void OnInstallComplete(object sender, EventArgs e)
        {
            WaitForInstallation = false;
        }

        private bool CanCancel { get; set; }
        private bool ThrowDownloadCancelled { get; set; }

        private void GetRequestDownloadDirectory(out string downloadPath)
        {
            // Cleared before the dialog opens, so even a dismissed dialog is not shown again in
            // the same InitiateDownload call.
            CanAskSaveDialog = false;
            downloadPath = MyDialog.SelectFolder();
        }

        private void OnDownloadStarted(object sender, EventArgs e)
        {          
        }

        //generate iso images
        private void OnGenerateIso(object sender, EventArgs e)
        {
            // Set first so that InitializeDownloadContainer will not start downloaders while the
            // ISO is built; the completed and cancelled handlers clear it.
            Processing = true;
            DownloadRequest request = sender as DownloadRequest;
            if (request != null)
            {
                _isoGenerator = new IsoGeneratorControl();
                _isoGenerator.IsoCreated += this.OnGenerateIsoCompleted;
                _isoGenerator.IsoCancelled += this.OnGenerateIsoCancelled;

                IsoDisk disk = new IsoDisk()
                {
                    Request = request,
                    Name = LocalizationHelper.Instance.GetResourceString(LocalizationHelper.Instance.IsoCreatedControlResourceManager, "IsoDiskName")
                };

                // Only successfully downloaded files go onto the disk. The boot image, matched by
                // name, is left out of the file list because it is passed separately as BootImage.
                foreach (File file in request.RequestedFiles)
                {
                    if (file.SuccessfulDownload)
                    {
                        if (request.BootImage != null)
                        {
                            if (file.Name != request.BootImage.Name)
                            {
                                disk.Files.Add(file);
                            }
                        }
                        else
                        {
                            disk.Files.Add(file);
                        }
                    }
                }

                if (request.BootImage != null)
                {
                    // The boot image's full path is the request folder joined with the boot
                    // image's name.
                    disk.BootImage = Path.Combine(request.LocalFolder, request.BootImage.Name);
                }

                _isoGenerator.CreateIso(disk);
            }
        }

        private void OnGenerateIsoCompleted(object sender, EventArgs e)
        {
            // Expects the generator to pass the IsoDisk as sender; with any other sender this
            // handler only clears Processing.
            this.Processing = false;
            IsoDisk disk = sender as IsoDisk;

            if (disk != null)
            {
                //Cleanup Request files
                disk.Request.DeleteCompletedFiles();

                CanAskCancelConfirmation = false;

                //10 seconds must have to allow the dispose the native objects otherwise exception may throw
                Thread.Sleep(10000);

                CanAskCancelConfirmation = false;
            }
        }

        private void OnGenerateIsoCancelled(object sender, EventArgs e)
        {
            // Cleans up exactly like the completion handler, so the request's downloaded files are
            // deleted whether the ISO was created or cancelled.
            this.Processing = false;
            IsoDisk disk = sender as IsoDisk;

            if (disk != null)
            {
                //Cleanup Request files
                disk.Request.DeleteCompletedFiles();
                
                CanAskCancelConfirmation = false;

                //10 seconds must have to allow the dispose the native objects otherwise exception may throw
                Thread.Sleep(10000);

                CanAskCancelConfirmation = false;
            }
        }

        #endregion
    }
}
