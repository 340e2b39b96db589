using System.Windows;
using Torritix.Services.SupportAssist.SupportAssistInstaller.DependencyConfiguration;
using Torritix.Services.SupportAssist.SupportAssistInstaller.ViewModel;

namespace Torritix.Services.SupportAssist.SupportAssistInstaller
{
    /// <summary>
    /// Start of SupportAssistInstaller.exe [run mode [project type]]: takes the arguments, builds the
    /// container and opens the installer window, which runs the install and ends the process with its exit code.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            IAppViewModel appViewModel = new AppViewModel();
            appViewModel.SetInitialInformation(e.Args);
            DependencyConfig.Configure();
            this.MainWindow = new MainWindow();
        }
    }
}
