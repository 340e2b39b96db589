/*
 * Backs the progress window: four text properties that notify bindings on each change, and two
 * commands. Both commands end in the static ProgressWindowClick event, which carries the
 * ButtonClickType. ClickCommand takes that type from its parameter, while LaunchCommand starts the
 * installed UI first and then reports Ok.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Torritix.Services.SupportAssist.SupportAssistInstaller.Utility;

namespace Torritix.Services.SupportAssist.SupportAssistInstaller.ViewModel
{
    /// <summary>
    /// Texts of the progress window and its buttons: each button's command raises ProgressWindowClick with
    /// its ButtonClickType (the CommandParameter); Launch starts the installed UI, then closes as Ok.
    /// </summary>
    public class ProgressViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// ClickCommand parses its parameter by member name, case-sensitively, so a button's
        /// parameter must spell one of these names exactly.
        /// </summary>
        public enum ButtonClickType
        {
            Cancel,
            Retry,
            Close,
            Ok,
            Finish,
            Proxy,
            Minimize
        }

        /// <summary>
        /// The window opens showing the prerequisite stage until its header and message are set to
        /// other texts.
        /// </summary>
        private string progressHeader = Resources.SAInstaller.InstallerPrerequisites;
        private string progressMessage = Resources.SAInstaller.InstallerPrerequisitesMessage;
        private string errorHeader;
        private string errorMessage;

        /// <summary>
        /// The event is static, so its handlers receive clicks from every instance of this view
        /// model and stay referenced until removed.
        /// </summary>
        public static event Action<ButtonClickType> ProgressWindowClick;

        public event PropertyChangedEventHandler PropertyChanged;

        public ProgressViewModel()
        {
            // Example: the parameter "Retry" becomes ButtonClickType.Retry. A null parameter
            // becomes an empty string, which Enum.Parse rejects with an exception, as it does any
            // other unknown name.
            this.ClickCommand = new ClickCommandHandler(parameter =>
                ProgressWindowClick?.Invoke((ButtonClickType)Enum.Parse(typeof(ButtonClickType), Convert.ToString(parameter))));
            // There is no Launch member, so handlers see a launch as an Ok click after the UI
            // start has been attempted.
            this.LaunchCommand = new ClickCommandHandler(parameter =>
            {
                InstallerUtility.LaunchSupportAssistUI();
                ProgressWindowClick?.Invoke(ButtonClickType.Ok);
            });
        }

        public ICommand ClickCommand { get; private set; }

        public ICommand LaunchCommand { get; private set; }

        public string ProgressHeader
        {
            get { return this.progressHeader; }
            // Each assignment raises PropertyChanged, even when the value is unchanged.
            set { this.progressHeader = value; this.OnPropertyChanged(nameof(this.ProgressHeader)); }
        }

        public string ProgressMessage
        {
            get { return this.progressMessage; }
            set { this.progressMessage = value; this.OnPropertyChanged(nameof(this.ProgressMessage)); }
        }

        public string ErrorHeader
        {
            get { return this.errorHeader; }
            set { this.errorHeader = value; this.OnPropertyChanged(nameof(this.ErrorHeader)); }
        }

        public string ErrorMessage
        {
            get { return this.errorMessage; }
            set { this.errorMessage = value; this.OnPropertyChanged(nameof(this.ErrorMessage)); }
        }

        private void OnPropertyChanged(string name)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private sealed class ClickCommandHandler : ICommand
        {
            private readonly Action<object> execute;

            public ClickCommandHandler(Action<object> execute)
            {
                this.execute = execute;
            }

            /// <summary>
            /// The accessors do nothing because CanExecute is always true, so these commands never
            /// disable their buttons.
            /// </summary>
            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                this.execute(parameter);
            }
        }
    }
}
