using System;
using System.ComponentModel;
using SurfaceDTX.Utility;

namespace SurfaceDTX.ViewModel
{
    /// <summary>
    /// A row for one process that owns a window; clicking it brings that window to the front.
    /// </summary>
    public class OwnedProcessItemViewModel: ProcessItemViewModelBase
    {
        /// <summary>
        /// ProcessInfo must be set before Initialize, which reads its path and title.
        /// </summary>
        public OwnedProcessItemViewModel(ProcessInfo processInfo)
        {
            ProcessInfo = processInfo;
            Initialize();
        }

        /**
         * Private methods.
         */
        private void Initialize()
        {
            // The click command is assigned first so the row stays clickable even when reading the
            // icon or title throws.
            try
            {
                OnClickCommand = new ProcessViewItemRoutedCommand(this);
                IconImage = String.IsNullOrWhiteSpace(ProcessInfo.FullPath)
                    ? null
                    : IconUtils.GetImageSourceFromIcon(ProcessInfo.FullPath);
                WindowTitle = ProcessInfo.MainWindowTitle;
            }
            catch (Win32Exception)
            {
                // Ignore exceptions for processes that the current user doesn't have privileges for
            }
            catch (InvalidOperationException)
            {
                // Ignore exceptions for processes that are no longer running
            }
        }

        public override void OnClickProcessViewItem()
        {
            ProcessInfo.PopToForeground();
        }
    }
}
