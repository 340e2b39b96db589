// Stand-in for ServiceController.GetServices (the services that the Service Control Manager lists) and the
// parameterless InstallContext of System.Configuration.Install, over the service files of ServiceStore.
using System.IO;
using System.Linq;

namespace System.Configuration.Install
{
    public partial class InstallContext
    {
        public InstallContext()
        {
        }
    }
}

namespace System.ServiceProcess
{
    public partial class ServiceController
    {
        /// <summary>One controller per service file (calls.log is the request log, not a service).</summary>
        public static ServiceController[] GetServices()
        {
            return Directory.GetFiles(ServiceStore.Dir)
                .Select(Path.GetFileName)
                .Where(name => name != "calls.log")
                .Select(name => new ServiceController { ServiceName = name })
                .ToArray();
        }
    }
}
