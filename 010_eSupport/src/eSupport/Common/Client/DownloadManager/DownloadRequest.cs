namespace eSupport.Common.Client.DownloadManager
{
	using System;
	using System.Collections.Generic;
	using Core;
	using System.ComponentModel;
	using Client.Core;
	using eSupport.Common.Client.Localization;
	using System.IO;
	using eSupport.Common.Utilities;
	using System.Threading;
	using System.Reflection;
	using System.Windows.Forms;

	/// <summary>
	/// class <see cref="DownloadRequest"/>, contains requests data
	/// </summary>
	public class DownloadRequest
	{
		private Core.PriorityQueue _filesToInstall;
		private AbortableBackgroundWorker _installWorker;
		private File _fileInstalling;
        private static System.Timers.Timer _sessionExpire;

		/// <summary>
		/// Request Id
		/// </summary>
		public string RequestId { get; set; }

		/// <summary>
		///  gets or sets whether can run the app or delete
		/// </summary>
		private bool CanRun { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DownloadRequest"/> class.
		/// </summary>
		/// <param name="requestData"> the requested data <see cref="DownloadManagerRequestData"/></param>
		/// <param name="filePath">file path</param>
		public DownloadRequest(DownloadManagerRequestData requestData, string filePath)
		{
            RequestInitialized = false;
			RequestId = Guid.NewGuid().ToString();
			Action = requestData.Action;
			RequestPath = filePath;
			// requestData has already been dereferenced on the line above, so this null check
			// cannot catch a null argument.
			if (requestData != null && requestData.Files != null)
				RequestedFiles = new List<File>(requestData.Files);
			else
				RequestedFiles = new List<File>();
			BootImage = requestData.BootImage;
			// With no Files, RequestedFiles starts empty, so the boot image is still tracked.
			if (requestData.BootImage != null && RequestedFiles != null)
			{
				RequestedFiles.Add(requestData.BootImage);
			}
			if (RequestedFiles != null)
			{
				RequestedFiles.ForEach(f => f.ParentRequest = this);
				RequestedFiles.ForEach(f => f.DownloadCancelled += this.FileCanceledHandler);
                RequestedFiles.ForEach(f => f.DownloadComplete += this.FileCompletedHandler);
            }
			CompletedFiles = new List<File>();
			CancelledFiles = new List<File>();
			PausedFiles = new List<File>();
			if (Action == DownloadAction.DownloadAndAutoInstall)
			{
				// The queue exists only for auto-install. FileCompletedHandler and
				// ConfigureBackgroundInstaller use it only for that action.
				this._filesToInstall = new Core.PriorityQueue();
			}
		}

		/// <summary>
		/// This should be called once the requested local folder is determined
		/// </summary>
		public void InitializeFiles(string localFolderPath)
		{
			LocalFolder = localFolderPath;
			RequestedFiles.ForEach(f => f.LocalFolder = LocalFolder);
			SetFileAction();
           RequestInitialized = true;
		}

		/// <summary>
		/// Sets the action for all of the files
		/// </summary>
		public void SetFileAction()
		{
			switch (this.Action)
			{
				case DownloadAction.DownloadAndCreateBootableIso:
					RequestedFiles.ForEach(f => f.IsBootableIso = true);
					break;
				case DownloadAction.DownloadAndCreateIso:
					RequestedFiles.ForEach(f => f.IsIso = true);
					break;
                case DownloadAction.DownloadAndAutoInstall:
                    RequestedFiles.ForEach(f => f.IsAutoInstall = true);
					break;
				case DownloadAction.DownloadFiles:
					RequestedFiles.ForEach(f => f.IsDownload = true);
					// A single .xml or .cab download is handled like a bootable ISO. The test is a
					// substring match, not an extension match.
					if(((RequestedFiles.Count == 1)) && (RequestedFiles[0].Name.Contains(".xml") || RequestedFiles[0].Name.Contains(".cab")))
					{
						RequestedFiles[0].IsBootableIso = true;
					}
					break;
                case DownloadAction.DownloadManualInstall:
                    // Only manual-install requests subscribe to pauses. For the other actions,
                    // paused files never enter PausedFiles.
                    RequestedFiles.ForEach(f => f.DownloadPaused += this.FilePausedHandler);
                    break;
			}
		}

		/// <summary>
		/// gets or sets <see cref="LocalFolder"/>
		/// </summary>
		public string LocalFolder { get; set; }

		/// <summary>
		/// gets <see cref="RequestPath"/>
		/// </summary>
		public string RequestPath { get; private set; }

		/// <summary>
		/// gets or sets <see cref="RequestedFiles"/>
		/// </summary>
		public List<File> RequestedFiles { get; private set; }

		/// <summary>
		/// gets or sets <see cref="CompletedFiles"/>
		/// </summary>
		public List<File> CompletedFiles { get; private set; }

		/// <summary>
		/// gets or sets <see cref="CancelledFiles"/>
		/// </summary>
		public List<File> CancelledFiles { get; private set; }

        /// <summary>
        /// gets or sets <see cref="PausedFiles"/>
        /// </summary>
        public List<File> PausedFiles { get; private set; }

        /// <summary>
        /// gets or sets <see cref="InstalledFilesCount"/>
        /// </summary>
        public int InstalledFilesCount { get; private set; }

        /// <summary>
		/// gets or sets the boot image file
		/// </summary>
		public File BootImage { get; private set; }

		/// <summary>
		/// gets or sets the action to be executed
		/// </summary>
		public DownloadAction Action { get; private set; }


        public bool RequestInitialized { get; private set; }

        public event EventHandler DownloadPaused;
		/// <summary>
		/// File Paused Handles
		/// this method handles the case when a file is paused using another file in the queue
		/// </summary>
		public void FilePausedHandler(object sender, EventArgs e)
		{
			try
			{
				var pausedFile = sender as File;

				if (pausedFile == null)
					return;

				// Files are matched by Location plus the owning request, so the same URL in
				// another request is not counted here.
				File matchingFile = RequestedFiles.Find(f => f.Location == pausedFile.Location &&
																f.ParentRequest.RequestId == pausedFile.ParentRequest.RequestId);
				if (matchingFile != null && !PausedFiles.Contains(matchingFile))
				{
					PausedFiles.Add(matchingFile);
				}

				// The request counts as paused once every requested file is completed, cancelled
				// or paused. A file counted in more than one list makes the sum too large, and
				// then the equality never holds.
				if (RequestedFiles.Count == (CompletedFiles.Count + CancelledFiles.Count + PausedFiles.Count))
				{
					DownloadPaused.Invoke(this, null);
				}
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog(ex, "", null, false);
			}
		}

		/// <summary>
		/// File Canceled Handles
		/// this method handles the case when a file is canceled using another file in the queue
		/// </summary>
		public void FileCanceledHandler(object sender, DownloadCancelledEventArgs e)
		{			
			try
			{
				var canceledFile = sender as File;

				if (canceledFile == null)
					return;

				File matchingFile = RequestedFiles.Find(f => f.Location == canceledFile.Location &&
																f.ParentRequest.RequestId == canceledFile.ParentRequest.RequestId);
				if (matchingFile != null)
				{
					CancelledFiles.Add(matchingFile);
				}
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog(ex, "", null, false);
			}
		}

        public event EventHandler<DownloadRequestCompletedEventArgs> RequestCompleted;
        /// <summary>
        /// File Completed Handles
        /// this method handles the case when a file finishes downloading
        /// </summary>
        public void FileCompletedHandler(object sender, EventArgs e)
        {
            try
            {
                var completedFile = sender as File;
                if (completedFile == null)
                    return;

				if (this.Action == DownloadAction.DownloadInternal)
				{
					// Internal downloads are scanned before they are counted as complete. A scan
					// exception skips the counting and the completion check.
					string filePath = Path.Combine(completedFile.LocalFolder, completedFile.Name);
					var helper = new ScanHelper(filePath);
					helper.Scan();
				}
               
                var matchingFile = RequestedFiles.Find(f => f.Location == completedFile.Location && f.ParentRequest.RequestId == completedFile.ParentRequest.RequestId);

                if (matchingFile != null)
                {
                    PausedFiles.Remove(matchingFile);
                    CompletedFiles.Add(matchingFile);
                }

                // Cancelled files are tracked as completed but are never queued for install.
                if (Action == DownloadAction.DownloadAndAutoInstall && !completedFile.IsCanceled)
                {
                    int value = completedFile.InstallOrder;
                    // ReversePriorityInteger wraps InstallOrder, so files come off the queue in
                    // install order and not in the order they finished downloading.
                    _filesToInstall.Enqueue(completedFile, new ReversePriorityInteger(value));
                }

				DoCompletedFileAction(completedFile, false);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(ex, "", null, false);
            }
        }

		/// <summary>
		/// AddFileAttribute
		/// </summary>
		private void AddFileAttribute(object obj)
		{
			try
			{
				string filePath = obj as string;
				InstallHelper.AddFile(filePath);
			}
			catch { }
		}

		/// <summary>
		/// DoCompletedFileAction
		/// </summary>
        private void DoCompletedFileAction(File completedFile, bool isCanceled)
        {
            // The same tally as in FilePausedHandler, so DownloadCompleted runs when the last file
            // lands in any of the three lists.
            if(RequestedFiles.Count == (CompletedFiles.Count + CancelledFiles.Count + PausedFiles.Count))
			{
				DownloadCompleted();
			}
			
            if (completedFile.Run && !isCanceled && Action != DownloadAction.DownloadAndAutoInstall && Action != DownloadAction.DownloadAndCreateIso)
			{
				// Setup files with .xml, .inf or .cab in the name are never offered to run.
				if (!completedFile.Name.Contains(".xml") && !completedFile.Name.Contains(".inf") && !completedFile.Name.Contains(".cab"))
				{
					string messageBody = LocalizationHelper.Instance.GetResourceString(LocalizationHelper.Instance.DownloadManagerFormResourceManager,
																					   "DownloadInstallConfirmBodyText");
					string messageTitle = LocalizationHelper.Instance.GetResourceString(LocalizationHelper.Instance.DownloadManagerFormResourceManager,
																						"DownloadInstallConfirmTitleText");
					// Shown only when exactly one file of the request has completed, so the first
					// completed file decides CanRun. Later completions reuse that answer without
					// asking again.
					if(((RequestedFiles.Count - CompletedFiles.Count) == (RequestedFiles.Count - 1)) && completedFile.SuccessfulDownload)
					{
						DialogResult result;
						string currentLocation = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
						string fileDialogHelper = Path.Combine(currentLocation, "FileDialogHelper.exe");
						if (System.IO.File.Exists(fileDialogHelper))
						{
							// When FileDialogHelper.exe is present, the prompt uses
							// ServiceNotification so it can appear without an owner window.
							result = MessageBox.Show(messageBody + " " + completedFile.Location, messageTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, MessageBoxOptions.ServiceNotification);
						}
						else
							result = MessageBox.Show(messageBody + " " + completedFile.Location, messageTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
						CanRun = result == DialogResult.Yes;
					}					
					if (CanRun)
					{
						try
						{
							string ValidatingFilePath = Path.Combine(this.LocalFolder, completedFile.Name);
							if (IsPathInFolder(this.LocalFolder, ValidatingFilePath) && InstallHelper.CanInstallDownloadedFile(ValidatingFilePath))
							{
								if (System.IO.File.Exists(ValidatingFilePath))
								{
									string currentLocation = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
									string utilityFilePath = Path.Combine(currentLocation, "UtilityFiles.dll");
									if (System.IO.File.Exists(utilityFilePath))
									{
										// The launcher is reached by reflection. If the type or
										// method is missing, nothing runs and no error is logged.
										Assembly utilityAssemblyDllPath = Assembly.LoadFile(utilityFilePath);
										Type ServiceWindowLauncherType = utilityAssemblyDllPath.GetType("Torritix.Services.SupportAssist.UtilityFiles.ServiceWindowLauncher");
										if (ServiceWindowLauncherType != null)
										{
											MethodInfo method = ServiceWindowLauncherType.GetMethod("LaunchProcessAndReadStdOutput");
											if (method != null)
											{
												object result = null;
												ParameterInfo[] @params = method.GetParameters();
												object obj = Activator.CreateInstance(ServiceWindowLauncherType);

												// A parameterless launcher is called once with no
												// path and no retry.
												if (@params.Length == 0)
												{
													method.Invoke(obj, null);
												}
												else
												{
													int attemptcount = 0;
													string fileName = Path.Combine(Environment.SystemDirectory, "cmd.exe");
													string arguments = String.Format(" /c \"{0}\"", ValidatingFilePath);
													// The eight values line up with
													// BackgroundItemsFieldIndex. The launcher writes the
													// error code back into this array, and the retry
													// condition reads it by index.
													object[] parametersArray = new object[] { fileName, arguments, null, null, null, 0, true, true };
													do
													{
														result = method.Invoke(obj, parametersArray);
														// Retried at most 3 times, and only while the launch
														// reports failure and the error code at index
														// ErrorCode is 6 or 5. Any other code stops after
														// the first attempt.
														attemptcount++;
													} while ((attemptcount < 3) && !(Convert.ToBoolean(result)) && (Convert.ToInt32(parametersArray[(int)BackgroundItemsFieldIndex.ErrorCode]) == 6 || Convert.ToInt32(parametersArray[(int)BackgroundItemsFieldIndex.ErrorCode]) == 5));
												}
											}
										}
									}
									else
										System.Diagnostics.Process.Start("explorer", ValidatingFilePath);
								}
							}
							else
								throw new Exception("File Download check points not met!");
						}
						catch (Exception ex)
						{
							ErrorLog.WriteLog(ex, "", null, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Both paths go through Path.GetFullPath before the compare, so ".." segments cannot lead
		/// outside the folder. The trailing separator keeps "C:\a" from matching "C:\ab\x".
		/// </summary>
		private static bool IsPathInFolder(string folder, string path)
		{
			// An empty or null folder is taken as the current directory.
			string basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
				basePath += Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}

		private enum BackgroundItemsFieldIndex
		{
			FileName,
			CmdArgs,
			CurrentDirectory,
			Verb,
			OperationName,
			ErrorCode,
			IsHidden,
			ErrorDialog
		}

		/// <summary>
		/// Delete the downloaded files
		/// </summary>
		public void DeleteCompletedFiles()
		{
			foreach (File file in RequestedFiles)
			{
				Master.DeleteFile(Path.Combine(file.LocalFolder, file.Name));
			}
			Master.DeleteFolders(RequestPath, true);
		}

		/// <summary>
		/// Downlaod complete handler
		/// </summary>
		private void DownloadCompleted()
		{
			try
			{
				if (Action == DownloadAction.DownloadAndAutoInstall)
				{
					ConfigureBackgroundInstaller();
				}
				else {
					this.RequestCompleted.Invoke(this, new DownloadRequestCompletedEventArgs(CompletedFiles.Count > 0));
				}
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog(ex, "", null, false);
			}
		}

        public event EventHandler InstallComplete;

		/// <summary>
		/// setup Worker for installing the files
		/// </summary>
		private void ConfigureBackgroundInstaller()
		{
			// Each worker completion calls back here, so the queue drains one file at a time. An
			// empty queue raises RequestCompleted.
			if (this._filesToInstall.Count == 0)
			{
				this.RequestCompleted.Invoke(this, new DownloadRequestCompletedEventArgs(CompletedFiles.Count > 0));
			}
			else
			{
				File file = (File)this._filesToInstall.Dequeue();
				// A file that failed to download is dequeued but starts no worker. The next
				// queued file is taken up instead.
				if (file.SuccessfulDownload)
				{
                    file.InvokeDupInstalling();
					this._installWorker = new AbortableBackgroundWorker();
					this._installWorker.WorkerReportsProgress = false;
					this._installWorker.WorkerSupportsCancellation = false;
					this._installWorker.DoWork += this.InstallWorkerOnDoWork;
					this._installWorker.RunWorkerCompleted += this.InstallWorkerOnRunWorkerCompleted;
					this._installWorker.RunWorkerAsync(file);
				}
				else
				{
					ConfigureBackgroundInstaller();
				}
			}
		}

		/// <summary>
		/// do work event method for <see cref="_installWorker"/>
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="doWorkEventArgs"></param>
		private void InstallWorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
		{
            File file = doWorkEventArgs.Argument as File;
			if (file != null)
			{
				_fileInstalling = file;
                Install(file);
			}
			else
			{
			    _fileInstalling = null;
			}
			// Incremented on the worker thread and read in the completed handler.
			this.InstalledFilesCount++;
		}

		/// <summary>
		/// on worker completed event method for <see cref="_installWorker"/>
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="runWorkerCompletedEventArgs"></param>
		private void InstallWorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
		{
			// _fileInstalling belongs to this DownloadRequest. It stays null when
			// the worker got no File, and then no follow-up install is started.
			if (_fileInstalling != null)
			{
				if (_fileInstalling.FileInstallSuccess())
				{
					_fileInstalling.InvokeDupInstalled();
				}
				else
				{
					_fileInstalling.InvokeDupError();
				}
				// Starts the next queued file before the completion check below, so the next
				// install can already be running when InstallComplete is raised.
				ConfigureBackgroundInstaller();

                //If the requested number of files = no of files installed + Cancelled files
				if (RequestedFiles.Count == (InstalledFilesCount + CancelledFiles.Count))
				{
					this.InstallComplete.Invoke(this, null);
				}
			}
		}

		/// <summary>
		/// installs driver pack package
		/// </summary>
		/// <param name="installFile">the installable driver packer</param>
		public void Install(File installFile)
		{
			try
			{
				installFile.Status = FileState.Installing;
				// Starts as ERROR, so an install that never reports a code is treated as failed.
				installFile.InstallReturnCode = DupReturnCodes.ERROR;
				if (!IsPathInFolder(LocalFolder, Path.Combine(LocalFolder, installFile.Name)) || !System.IO.File.Exists(Path.Combine(LocalFolder, installFile.Name)))
				{
					installFile.Status = FileState.Error;
					installFile.InstallReturnCode = DupReturnCodes.ERROR;
                    return;
				}
				// Goes ahead when either the folder or the name is set. The path check above has
				// already needed both to form a real file.
				if(!string.IsNullOrEmpty(installFile.LocalFolder) || !string.IsNullOrEmpty(installFile.Name))
				{
					var handles = new[] { new ManualResetEvent(false) };
					var di = new DupInstaller(installFile, handles[0]);
					ThreadPool.QueueUserWorkItem(di.ThreadPoolCallback, this);
					// Blocks this worker thread until DupInstaller signals the handle. If it never
					// signals, this worker never finishes.
					WaitHandle.WaitAny(handles);
					// Reads _fileInstalling rather than installFile. When called from
					// the worker they are the same object.
					SetFileStatusPostInstall(_fileInstalling);
				}
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog(ex, "", null, false);
			}

		}

		private void SetFileStatusPostInstall(File installedFile)
		{
			switch (installedFile.InstallReturnCode)
			{
				case DupReturnCodes.SUCCESSFUL:
				// Reboot-related codes count as a successful install.
				case DupReturnCodes.REBOOT_REQUIRED:
				case DupReturnCodes.REBOOTING_SYSTEM:
				case DupReturnCodes.REBOOT_UPDATE_PENDING:
					installedFile.Status = FileState.Installed;
					break;
				default:
					installedFile.Status = FileState.Error;
					break;
			}
		}

		/// <summary>
		/// not in use
		/// </summary>
		/// <param name="installFile"></param>
		public void SendInstallMessage(File installFile)
		{
		}

		#region Equality Methods

		/// <summary>
		///     Equal method to determine if a DownloadRequest is equal to another.
		/// </summary>
		/// <param name="request">DownloadRequest</param>
		/// <returns>True if given request is equal to the current request otherwise false.</returns>
		public bool Equals(DownloadRequest request)
		{
			if (request != null)
			{
				if ((Action == request.Action) &&
					RequestedFiles.Count == request.RequestedFiles.Count)
				{
                    for (int i = 0; i < this.RequestedFiles.Count; i++)
                    {
                        // Order matters: the same files in a different order are not equal.
                        if (!(this.RequestedFiles[i]).Equals(request.RequestedFiles[i]))
                        {
                            return false;
                        }
                    }
					return true;
				}
				return false;
			}
			return false;
		}

		/// <summary>
		///     Override to standard method used for hashing
		/// </summary>
		/// <returns>Unique id</returns>
		public override int GetHashCode()
		{
			// Uses the list's reference hash, not the files', so two requests that Equals treats
			// as equal can still hash differently.
			int result = (RequestedFiles != null ? RequestedFiles.GetHashCode() : 0);
			result = (result * 397) ^ (int)Action;
			return result;
		}
		#endregion

		private void startSession()
		{
			if (_sessionExpire == null)
			{
				_sessionExpire = new System.Timers.Timer();
				_sessionExpire.Elapsed += sessionExpire_Elapsed;
			}
			// The session lasts 15 seconds without a refresh. The timer is static, so all requests
			// share one session.
			_sessionExpire.Interval = 15 * 1000;
			_sessionExpire.Start();
		}

		/// <summary>
		/// On expiry every requested file's download is cancelled. The timer is dropped so the next
		/// RefeshSession builds a new one.
		/// </summary>
		private void sessionExpire_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (_sessionExpire != null)
			{
				_sessionExpire.Stop();
				_sessionExpire = null;
			}
			if (RequestedFiles != null)
				RequestedFiles.ForEach(f => f.ParentDownloader.CancelDownload(false));
		}

		public void RefeshSession()
		{
			try
			{
				if (_sessionExpire == null)
				{
					startSession();
				}
				else
				{
					// Stop then Start restarts the full 15-second interval.
					_sessionExpire.Stop();
					_sessionExpire.Start();
				}
			}
			catch
			{ }
		}
	}
}
