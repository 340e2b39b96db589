/*
 * Decides at startup whether this process only carries out termination requests or opens the main
 * view. If the constructor flagged it as a second process, it terminates the process ids passed
 * after the terminate flag and then shuts down. Otherwise it sets the startup view.
 */
using System.Windows;
using SurfaceDTX.Utility;
using SurfaceDTX.ViewModel;

namespace SurfaceDTX
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private bool m_isSecondProcess;

        private void OnSecondInstanceLaunched()
        {
           
        }

        public App()
        {
            // Stored here so Application_Startup can choose its branch from it.
            m_isSecondProcess = SingletonArgProcessor.IsSecondProcessToStart(OnSecondInstanceLaunched);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (m_isSecondProcess)
            {
                foreach (string arg in e.Args)
                {
                    if(arg.StartsWith(NonOwnedProcessItemViewModel.TerminateFlag, System.StringComparison.Ordinal))
                    {
                        // Text after the flag is split on commas. For example, "12,x,40" passes
                        // ids 12 and 40, and "x" fails TryParse and is skipped.
                        foreach (string strId in arg.Substring(NonOwnedProcessItemViewModel.TerminateFlag.Length).Split(new char[] { ',' }))
                        {
                            int id;
                            if(int.TryParse(strId, out id))
                            {
                                ProcessInfo.TerminateProcess(id);
                            }
                        }
                    }
                }
                Shutdown();
            }
            else
            {
                // Only this branch sets StartupUri, so the main view is set to load only when this
                // is not a second process.
                this.StartupUri = new System.Uri("View/SurfaceDTXView.xaml", System.UriKind.Relative);
            }
        }
    }
}
