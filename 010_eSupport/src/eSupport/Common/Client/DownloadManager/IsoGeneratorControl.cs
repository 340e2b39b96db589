/*
 * Lets the user pick a name and folder for an ISO image, then hands the IsoDisk to IsoGenerator,
 * which builds the image in the background. CreateIso must store the disk before FinalizeIso runs,
 * since every later step reads _isoDisk. A cancelled file dialog brings up a Yes/No prompt: Yes
 * opens the dialog again and No raises IsoCancelled. Generator results are relayed as IsoCreated
 * or IsoCancelled, with the IsoDisk passed as the sender.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using eSupport.Common.Client.DownloadManager.Extension;
using eSupport.Common.Client.Localization;
namespace eSupport.Common.Client.DownloadManager
{
    class IsoGeneratorControl
    {
        private IsoGenerator _isoGenerator;
        private IsoDisk _isoDisk;

        public IsoGeneratorControl()
        {
            FilePath = System.Environment.GetFolderPath(
            System.Environment.SpecialFolder.Personal) + @"\Torritix Downloads";
        }
        public string FilePath { get; private set; }

        /// <summary>
        /// Creates the ISO.
        /// </summary>
        /// <param name="isoDisk">The ISO disk.</param>
        public void CreateIso(IsoDisk isoDisk)
        {
            _isoDisk = isoDisk;
            FinalizeIso();
        }

        /// <summary>
        /// Creates ISO internally
        /// </summary>
        private void CreateIsoInternal()
        {
            // A new generator is created and subscribed for each build, so its events refer only
            // to this disk.
            _isoGenerator = new IsoGenerator();
            _isoGenerator.IsoCreated += IsoGeneratorOnIsoCreated;
            _isoGenerator.IsoFailed += IsoGeneratorOnIsoFailed;
            _isoGenerator.CreateIso(_isoDisk);
        }

        private void FinalizeIso()
        {
            try
            {
                // The image is built only when the user chose a file name; otherwise the cancel
                // prompt below is shown.
                bool setDetails = FinalizeIsoDetails();
                if (setDetails)
                    CreateIsoInternal();

                if (!setDetails)
                {
                    string cancelTitle = LocalizationHelper.Instance.GetResourceString(LocalizationHelper.Instance.IsoGeneratorControlResourceManager, "cancelTitle");
                    string cancelMessage = LocalizationHelper.Instance.GetResourceString(LocalizationHelper.Instance.IsoGeneratorControlResourceManager, "cancelMessage");

                    DialogResult dialogResult;

                    string assemblyPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    string fileDialogHelper = Path.Combine(assemblyPath, "FileDialogHelper.exe");

                    // When the helper executable is present, the prompt uses ServiceNotification
                    // with Yes/No buttons; otherwise a plain box with only an OK button is shown,
                    // whose result is never Yes, so the flow always reaches IsoCancelled.
                    if (System.IO.File.Exists(fileDialogHelper))
                    {
                        dialogResult = MessageBox.Show(cancelMessage, cancelTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                            MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                    }
                    else
                    {
                        dialogResult = MessageBox.Show(cancelMessage, cancelTitle);
                    }

                    if (dialogResult == DialogResult.Yes)
                    {
                        // Each Yes calls FinalizeIso again, nesting one call per retry; the return
                        // skips the cancel event for this level.
                        FinalizeIso();
                        return;
                    }
                    else if (IsoCancelled != null)
                    {
                        IsoCancelled(_isoDisk, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the dialogs or resource lookups are only logged, and neither
                // IsoCreated nor IsoCancelled is raised.
                Client.Core.ErrorLog.WriteLog(ex);
            }
        }

        /// <summary>
        /// Finalizes the name and save to path of the ISO and disc (CD/DVD).
        /// </summary>
        private bool FinalizeIsoDetails()
        {
            // The current disk name is offered as the suggestion, and an empty or null result is
            // treated as a cancel.
            var isoFileName = MyDialog.SelectFile(_isoDisk.Name);
            if (!string.IsNullOrEmpty(isoFileName))
            {
                // For D:\Images\Drivers.iso, Name becomes Drivers and SaveToPath becomes
                // D:\Images; IsoGenerator adds the .iso extension back when it writes the file.
                var fileName = Path.GetFileNameWithoutExtension(isoFileName);
                var filePath = Path.GetDirectoryName(isoFileName);
                _isoDisk.Name = fileName;
                _isoDisk.SaveToPath = filePath;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Occurs when the ISO is created successfully,
        /// </summary>
        public event EventHandler IsoCreated;

        /// <summary>
        /// Occurs when the ISO is cancelled to create successfully,
        /// </summary>
        public event EventHandler IsoCancelled;

        private void IsoGeneratorOnIsoCreated(object sender, EventArgs eventArgs)
        {
            if (IsoCreated != null)
            {
                IsoCreated(_isoDisk, null);
            }
        }

        private void IsoGeneratorOnIsoFailed(object sender, EventArgs eventArgs)
        {
            // A failed image ends like a cancelled one, so the download manager clears its state.
            if (IsoCancelled != null)
            {
                IsoCancelled(_isoDisk, null);
            }
        }
    }
}
