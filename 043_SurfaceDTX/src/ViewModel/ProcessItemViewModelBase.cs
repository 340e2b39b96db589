/*
 * Defines the click plumbing and the shared bindable state for process list items.
 * ProcessViewItemRoutedCommand forwards each execution to its target's OnClickProcessViewItem,
 * which subclasses override; the base version does nothing. Items carry an icon, a window title
 * and an optional ProcessInfo, and they compare equal by runtime type, with owned-process items
 * also compared by process id.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using SurfaceDTX.Utility;

namespace SurfaceDTX.ViewModel
{
    public class ProcessViewItemRoutedCommand : ICommand
    {
        public ProcessViewItemRoutedCommand(ProcessItemViewModelBase target)
        {
            m_target = target;
        }

        /// <summary>
        /// Always returns true, and the parameter is ignored here and in Execute.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            m_target.OnClickProcessViewItem();
        }

        private ProcessItemViewModelBase m_target;
    }

    public abstract class ClickProcessViewModelBase : BindableBase
    {
        public abstract void OnClickProcessViewItem();
    }

    public class ProcessItemViewModelBase : ClickProcessViewModelBase, IEquatable<ProcessItemViewModelBase>
    {
        public ICommand OnClickCommand { get; set; }

        public override void OnClickProcessViewItem()
        {
        }

        public ImageSource IconImage {
            get { return m_imageSource; }
            set { SetProperty(ref m_imageSource, value); }
        }

        public string WindowTitle {
            get { return m_windowTitle; }
            set { SetProperty(ref m_windowTitle, value); }
        }

        /// <summary>
        /// Rereads the title from ProcessInfo; items without a ProcessInfo keep their current
        /// title.
        /// </summary>
        public void RefreshWindowTitle()
        {
            if (ProcessInfo != null)
            {
                WindowTitle = ProcessInfo.MainWindowTitle;
            }
        }

        /// <summary>
        /// Unlike IconImage and WindowTitle, the setter raises no change notification.
        /// </summary>
        public ProcessInfo ProcessInfo
        {
            get
            {
                return m_processInfo;
            }
            protected set
            {
                if (value != m_processInfo)
                {
                    m_processInfo = value;
                }
            }
        }

        /// <summary>
        /// Items of different runtime types are never equal, and two OwnedProcessItemViewModel
        /// instances are equal when their process ids match. Any other two items of the same type,
        /// such as two non-owned items, are equal whatever their Pids hold.
        /// </summary>
        public bool Equals(ProcessItemViewModelBase other)
        {
            if (other == null)
            {
                return false;
            }

            var thisType = this.GetType();
            var otherType = other.GetType();
            if (thisType != otherType)
            {
                return false;
            }
            else if (thisType == typeof(OwnedProcessItemViewModel))
            {
                return m_processInfo.Id == other.m_processInfo.Id;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the title, which is null until one is set.
        /// </summary>
        public override string ToString()
        {
            return WindowTitle;
        }

        /**
         * Private data members.
         */
        private ImageSource m_imageSource;
        private string m_windowTitle;
        private ProcessInfo m_processInfo;
    }
}
