/*
 * Provides list items for GPU-using processes that the app does not own. Clicking one shows an
 * OK/Cancel prompt that defaults to Cancel; on OK the running executable is relaunched with
 * elevation and passed TerminateFlag followed by the comma-joined distinct Pids. The elevated
 * variant changes only the title and the prompt text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using SurfaceDTX.Resources;

namespace SurfaceDTX.ViewModel
{
    public class NonOwnedProcessItemViewModel: ProcessItemViewModelBase
    {
        /// <summary>
        /// Prefix of the relaunch argument; with Pids 12, 12 and 40 the argument is kill:12,40.
        /// </summary>
        public static readonly String TerminateFlag = "kill:";
        private int ERROR_CANCELLED = 1223;

        public List<Int32> Pids { get; private set; }

        public NonOwnedProcessItemViewModel()
        {
            Pids = new List<Int32>();
            Initialize();
        }

        public void Initialize()
        {
            // The command sends each click back to OnClickProcessViewItem on this item.
            OnClickCommand = new ProcessViewItemRoutedCommand(this);
            IconImage = new BitmapImage(new Uri("pack://application:,,,/Resources/NonOwnedGpuProcess.png"));
            WindowTitle = Localized.OtherProcessActivity;
        }

        public virtual String MessageBoxText
        {
            get { return Localized.MessageBody; }
        }

        public override void OnClickProcessViewItem()
        {
            if (MessageBox.Show(MessageBoxText, String.Format(Localized.TitleBar, WindowTitle),
                MessageBoxButton.OKCancel, MessageBoxImage.None,
                MessageBoxResult.Cancel)
                == MessageBoxResult.OK)
            {
                // CodeBase gives the location of the running assembly, so the app launches another
                // copy of itself.
                ProcessStartInfo psi = new ProcessStartInfo(Assembly.GetExecutingAssembly().GetName().CodeBase,
                    TerminateFlag + String.Join(",", Pids.Distinct()));
                // The runas verb with shell execute requests elevation; any Win32Exception from
                // the start, such as a declined elevation prompt, is caught and ignored.
                psi.Verb = "runas";
                psi.UseShellExecute = true;
                try
                {
                    Process.Start(psi);
                }
                catch (Win32Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// Behaves like the base item; only the prompt text and WindowTitle differ, and WindowTitle is
    /// set after the base constructor has set its own.
    /// </summary>
    public class ElevatedProcessItemViewModel : NonOwnedProcessItemViewModel
    {
        public ElevatedProcessItemViewModel(): base()
        {
            WindowTitle = Localized.ElevatedProcessActivity;
        }
        public override String MessageBoxText
        {
            get { return Localized.ElevatedMessageBody; }
        }
    }
}
