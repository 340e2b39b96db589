using System.Windows.Forms;

namespace eSupport.Common.Client.DownloadManager.Extension
{
    /// <summary>
    /// The folder and save dialogs of the download manager. The chosen folder is kept for later
    /// requests and files; clearing _selectedPath makes the next SelectFolder ask again.
    /// </summary>
    public static class MyDialog
    {
        public static string _selectedPath = string.Empty;

        /// <summary>
        /// The kept folder, else the folder the user picks; "" when the dialog is dismissed.
        /// </summary>
        public static string SelectFolder()
        {
            if (string.IsNullOrEmpty(_selectedPath))
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                {
                    _selectedPath = dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : string.Empty;
                }
            }
            return _selectedPath;
        }

        /// <summary>
        /// The full path of the .iso file the user saves as, starting from defaultName; "" when
        /// the dialog is dismissed.
        /// </summary>
        public static string SelectFile(string defaultName)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.FileName = defaultName;
                dialog.DefaultExt = "iso";
                dialog.Filter = "ISO image (*.iso)|*.iso";
                if (!string.IsNullOrEmpty(_selectedPath))
                    dialog.InitialDirectory = _selectedPath;
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : string.Empty;
            }
        }
    }
}
