using System;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using DiscUtils.Iso9660;
using DiscUtils.Streams;
using eSupport.Common.Client.ISOManager;
using eSupport.Common.Client.ISOManager.ISO9660;
using eSupport.Common.Client.Core;
using eSupport.Common.Client.Localization;

namespace eSupport.Common.Client.DownloadManager
{
    /// <summary>
    /// Does work association with ISO creation.
    /// </summary>
    class IsoGenerator
    {
        private BackgroundWorker _isoCreationWorker;
        private IsoDisk _isoDisk;

        /// <summary>
        /// Creates the in iso format.
        /// </summary>
        public void CreateIso(IsoDisk isoDisk)
        {
            _isoDisk = isoDisk;
            CreateIsoInternal();
        }

        /// <summary>
        /// Writes an ISO file.
        /// </summary>
        private void CreateIsoInternal()
        {
            _isoCreationWorker = new BackgroundWorker();
            _isoCreationWorker.WorkerReportsProgress = false;
            _isoCreationWorker.DoWork += IsoCreationWorkerOnDoWork;
            _isoCreationWorker.RunWorkerCompleted += IsoCreationWorkerOnRunWorkerCompleted;
            _isoCreationWorker.RunWorkerAsync();
        }

        /// <summary>
        /// The DoWork method for writing the ISO file in the background.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="doWorkEventArgs">The DoWork event arguments.</param>
        private void IsoCreationWorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            try
            {

                ImageWriter imageWriter = new ImageWriter();

                imageWriter.UseJoliet = true;

                imageWriter.VolumeIdentifier = _isoDisk.Name;
                foreach (File file in _isoDisk.Files)
                {
                    if (file.Status == FileState.Downloaded)
                        imageWriter.AddFile(file.Name, Path.Combine(file.LocalFolder, file.Name));
                }

                string buildPath = Path.Combine(_isoDisk.SaveToPath, _isoDisk.Name + ".iso");
                if (!String.IsNullOrEmpty(_isoDisk.BootImage))
                {
                    using (FileStream bootImageStream = System.IO.File.Open(_isoDisk.BootImage, FileMode.Open, FileAccess.Read))
                    {
                        imageWriter.SetBootImage(bootImageStream, BootDeviceEmulation.NoEmulation, 0);
                        imageWriter.UpdateIsolinuxBootTable = true;

                        ((StreamBuilder)imageWriter).Build(buildPath);
                    }
                }
                else
                {
                    ((StreamBuilder)imageWriter).Build(buildPath);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(ex);
                throw;
            }
        }

        /// <summary>
        /// Occurs when the ISO is created successfully.
        /// </summary>
        public event EventHandler IsoCreated;

        /// <summary>
        /// Occurs when the ISO could not be created.
        /// </summary>
        public event EventHandler IsoFailed;

        /// <summary>
        /// Called when  [ISO creation worker run worker completed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="runWorkerCompletedEventArgs">The <see cref="RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
        private void IsoCreationWorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            if (runWorkerCompletedEventArgs.Error != null)
            {
                if (IsoFailed != null)
                    IsoFailed(null, null);
            }
            else if (IsoCreated != null)
            {
                IsoCreated(null, null);
            }
        }
    }
}
