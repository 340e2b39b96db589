// Stand-in for System.ServiceProcess.ServiceInstaller (its uninstall) and for
// System.Configuration.Install.InstallContext, over the service files of ServiceStore.
using System.Collections;
using System.Configuration.Install;
using System.IO;

namespace System.Configuration.Install
{
    public partial class InstallContext
    {
        public InstallContext(string logFilePath, string[] commandLine)
        {
        }
    }
}

namespace System.ServiceProcess
{
    public class ServiceInstaller
    {
        public InstallContext Context { get; set; }

        public string ServiceName { get; set; }

        /// <summary>Removes the service; throws when it is not installed, as the real one does.</summary>
        public void Uninstall(IDictionary savedState)
        {
            string file = ServiceStore.ServiceFile(ServiceName);
            ServiceStore.Record("Uninstall", ServiceName);
            File.Delete(file);
        }
    }
}
