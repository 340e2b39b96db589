/*
 * Tracks the download requests active in the process through one shared manager, built from event
 * arguments or from XML request files. Each request is wired to the manager's pause and completion
 * handlers. When a request finishes, the manager may raise GenerateIso, and it then drops the
 * request from its list. The boot-file source host comes from the ClickOnce update location when
 * the application is network deployed. Callers go through Instance, and list access is guarded by
 * the static OSync lock.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using eSupport.Common.Client.Core;
using System.Deployment.Application;
using Microsoft.Deployment.Compression.Cab;

namespace eSupport.Common.Client.DownloadManager
{
    internal class DownloadRequestManager
    {
        #region Variables

        /// <summary>
        /// Static lock shared by every access path that takes it: DownloadRequests, AllDownloads
        /// and RemoveDownloadRequest.
        /// </summary>
        private static readonly Object OSync = new Object();
        /// <summary>
        /// Host used for the boot-file URLs when the application is not running as a
        /// network-deployed ClickOnce install.
        /// </summary>
        private const String DebugHost = "debug-host.example"; // for debugging

        private String DownloadBaseUri = DorreRaConfig.DriversDownloadLocation;
        private static DownloadRequestManager _instance = null;
        private readonly String _bootFilesPath;
        private readonly File _bootSectorFile;
        private readonly File[] _bootFiles;
        private readonly List<DownloadRequest> _downloadRequests;
        
        /// <summary>
        /// Lazily creates the single manager on first access and returns that same object
        /// afterwards.
        /// </summary>
        internal static DownloadRequestManager Instance { get { return _instance ?? (_instance = new DownloadRequestManager()); } }

        internal List<DownloadRequest> DownloadRequests
        {
            // Hands out the live list itself rather than a copy, so the lock covers only fetching
            // the reference, not later reads or writes by the caller.
            get { lock (OSync) return _downloadRequests; }
        }

        /// <summary>
        /// Builds a new flat list on every call by concatenating each request's RequestedFiles;
        /// changes to the returned list do not reach the requests.
        /// </summary>
        internal List<File> AllDownloads
        {
            get
            {
                lock (OSync)
                {
                    var  downloadFiles = new List<File>();
                    foreach (var downloadRequest in _downloadRequests)
                        downloadFiles.AddRange(downloadRequest.RequestedFiles);
                    return downloadFiles;
                }
            }
        }

        #endregion

        #region Events

        internal event EventHandler GenerateIso;
        internal event EventHandler InstallationComplete;
        #endregion

        #region Constructor

        private DownloadRequestManager()
        {
            _downloadRequests = new List<DownloadRequest>();

            String host = ApplicationDeployment.IsNetworkDeployed ? ApplicationDeployment.CurrentDeployment.UpdateLocation.Host : DebugHost;
            _bootFilesPath = string.Format("http://{0}/tools/boot", host);

            _bootSectorFile = new File
            {
                Name = "BootSector.bin",
                Location = String.Format("{0}/BootSector.bin", _bootFilesPath),
                IsSecure = false,
                Run = false,
                IsoPath = String.Empty
            };          
            
            // Each entry's Location is the remote file and IsoPath is the folder inside the image;
            // vmlinuz and isolinux.cfg are stored remotely under different names (vmlinuz.bin,
            // isolinux.cfg.txt) than their Name.
            _bootFiles = new File[] 
            { 
                new File
                {
                    Name = "vmlinuz",
                    Location = String.Format("{0}/{1}", _bootFilesPath, "vmlinuz.bin"),
                    IsSecure = false,
                    Run = false,
                    IsoPath = @"\boot"
                }, new File
                {
                    Name = "core.gz",
                    Location = String.Format("{0}/{1}", _bootFilesPath, "core.gz"),
                    IsSecure = false,
                    Run = false,
                    IsoPath = @"\boot"
                }, new File
                {
                    Name = "isolinux.bin",
                    Location = String.Format("{0}/{1}", _bootFilesPath, "isolinux.bin"),
                    IsSecure = false,
                    Run = false,
                    IsoPath = @"\boot\isolinux"
                }, new File
                {
                    Name = "isolinux.cfg",
                    Location = String.Format("{0}/{1}", _bootFilesPath, "isolinux.cfg.txt"),
                    IsSecure = false,
                    Run = false,
                    IsoPath = @"\boot\isolinux"
                }
            };           
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Method to cancel all active downloads
        /// </summary>
        internal void CancelRequests()
        {
            // Iterates over an array snapshot because RemoveDownloadRequest changes the list, and
            // enumerating the list directly while it changes would throw.
            foreach (DownloadRequest downloadRequest in DownloadRequests.ToArray())
            {
                RemoveDownloadRequest(downloadRequest);
            }
        }

        #endregion

        #region Functions

        #region Download request generation functions

        /// <summary>
        /// Copies the event's file collection into an array and subscribes to pause and completion
        /// before adding, so the request's outcome is routed back to this manager.
        /// </summary>
        internal void GenerateDownloadRequest(DownloadEventArgs eArgs, String path)
        {
            var downloadRequest = new DownloadManagerRequestData { Action = eArgs.Action, Files = eArgs.Files.ToArray() };

            var downloadRequestObj = new DownloadRequest(downloadRequest, path);

            downloadRequestObj.RequestCompleted += OnRequestCompleted;
            downloadRequestObj.DownloadPaused += OnDownloadPaused;
            _downloadRequests.Add(downloadRequestObj);

        }

        /// <summary>
        /// Same wiring as the public overload, but the request data is read from an XML file, and
        /// that file path is passed on to the request.
        /// </summary>
        private void GenerateDownloadRequest(String downloadRequestPath)
        {
            DownloadManagerRequestData downloadRequest = GenerateRequestFromFile(downloadRequestPath);
            
            var downloadRequestObj = new DownloadRequest(downloadRequest, downloadRequestPath);
            
            downloadRequestObj.RequestCompleted += OnRequestCompleted;
            downloadRequestObj.DownloadPaused += OnDownloadPaused;
            _downloadRequests.Add(downloadRequestObj);
        }

        /// <summary>
        /// A paused request is dropped from the active list.
        /// </summary>
        private void OnDownloadPaused(object sender, EventArgs e)
        {
            try
            {
                var dRequest = sender as DownloadRequest;
                if (dRequest == null) return;
                RemoveDownloadRequest(dRequest);
            }
            catch (Exception expObj)
            {
                ErrorLog.WriteLog(expObj);
            }
        }

        /// <summary>
        /// Forwards completion to InstallationComplete only for auto-install requests. Any
        /// exception, including one raised while invoking the event, is logged and not rethrown.
        /// </summary>
        private void OnInstallComplete(object sender, EventArgs e)
        {
            try
            {
                if (sender == null) return;
                var dRequest = sender as DownloadRequest;
                if (dRequest == null) return;
                if (dRequest.Action == DownloadAction.DownloadAndAutoInstall)
                {
                    InstallationComplete(dRequest, null);
                }
            }
            catch (Exception expObj)
            {
                ErrorLog.WriteLog(expObj);
            }
        }

        private void OnRequestCompleted(object sender, DownloadRequestCompletedEventArgs eventArgs)
        {
            try
            {
                var dRequest = sender as DownloadRequest;
                if (dRequest == null) return;
                if (eventArgs != null)
                {
                    // Only ISO-producing actions get post-processing. If the request may complete,
                    // GenerateIso is raised at most once, and only when at least one completed
                    // file reached Downloaded. Otherwise its completed files are deleted.
                    if (dRequest.Action == DownloadAction.DownloadAndCreateIso
                        || dRequest.Action == DownloadAction.DownloadAndCreateBootableIso)
                    {
                        if (eventArgs.canDownloadRequestCompleted)
                        {
                            foreach (File requestedFile in dRequest.CompletedFiles)
                            {
                                if (requestedFile.Status.Equals(FileState.Downloaded))
                                {
                                    GenerateIso(dRequest, null);
                                    break;
                                }
                            }
                        }
                        else
                            dRequest.DeleteCompletedFiles();
                    }
                }
                // Runs for every action and also when eventArgs is null, so a finished request
                // never stays in the list.
                RemoveDownloadRequest(dRequest);
            }
            catch (Exception expObj)
            {
                ErrorLog.WriteLog(expObj);
            }
        }

        private DownloadManagerRequestData GenerateRequestFromFile(String filePath)
        {
            DownloadManagerRequestData downloadManagerRequestData;
            using (var fileStream = new FileStream(filePath, FileMode.Open))
            {
                // File is passed as an extra known type so the serializer can handle the array
                // elements as File.
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(DownloadManagerRequestData), new Type[] {typeof(File)});
                downloadManagerRequestData = (DownloadManagerRequestData)xmlSerializer.Deserialize(fileStream);
            }
            //Checking for empty entries in files array
            bool isEmptyFileEntriesExists = false;
            // Deserialization can leave null slots in Files. They are filtered out here, so [a,
            // null, b] becomes [a, b], while an array with no nulls is returned unchanged.
            foreach (var requestedFile in downloadManagerRequestData.Files)
                if (requestedFile == null)
                    isEmptyFileEntriesExists = true;

            if (isEmptyFileEntriesExists)
            {
                var filesList = new List<File>();
                for (var index = 0; index < downloadManagerRequestData.Files.Length; index++)
                {
                    if (downloadManagerRequestData.Files[index] != null)
                    {
                        filesList.Add(downloadManagerRequestData.Files[index]);
                    }
                }
                downloadManagerRequestData.Files = filesList.ToArray();
            }
            return downloadManagerRequestData;
        }

        /// <summary>
        /// Unpacks the cabinet into the directory that holds it and returns the full path of the
        /// cabinet's first file. For example, C:\d\x.cab holding y.exe gives C:\d\y.exe. A cabinet
        /// with no files makes the [0] index throw.
        /// </summary>
        private String ExtractCabFile(String localFilePath)
        {
            CabInfo cabInfo = new CabInfo(localFilePath);
            cabInfo.Unpack(cabInfo.Directory.ToString());
            IList<CabFileInfo> localFileInfoCollection = cabInfo.GetFiles();
            return String.Format(@"{0}\{1}", cabInfo.Directory.FullName, localFileInfoCollection[0].Name);
        }

        /// <summary>
        /// Re-reads the request file, builds a new DownloadRequest and matches it against existing
        /// requests with the == operator, so the result depends on how DownloadRequest defines that
        /// operator.
        /// </summary>
        private bool CheckRequestAlreadyExists(String reqPath)
        {
            DownloadManagerRequestData downloadRequest = GenerateRequestFromFile(reqPath);
            var requestObj = new DownloadRequest(downloadRequest, reqPath);
            foreach (var existingRequestObj in _downloadRequests)
                if(existingRequestObj == requestObj) return true;

            return false;
        }
        #endregion

        #region remove functions

        internal void RemoveDownloadRequest(DownloadRequest downloadRequest)
        {
            // The lock is re-entrant for the same thread, so reading AllDownloads inside this
            // block does not block.
            lock (OSync)
            {
                _downloadRequests.Remove(downloadRequest);
                foreach (var downloadFile in downloadRequest.RequestedFiles)
                {
                    if (AllDownloads.Contains(downloadFile)) AllDownloads.Remove(downloadFile);
                }
            }
        }

        #endregion

        #endregion
    }
}
