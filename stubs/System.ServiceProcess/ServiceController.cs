// Stand-in for System.ServiceProcess.ServiceController over the service files of ServiceStore.
using System.IO;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public partial class ServiceController
    {
        public string ServiceName { get; set; }

        /// <summary>Throws InvalidOperationException when the service is not installed, as the real one does.</summary>
        public ServiceControllerStatus Status
        {
            get { return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(ServiceStore.ServiceFile(ServiceName)).Trim()); }
        }

        public void Stop()
        {
            string file = ServiceStore.ServiceFile(ServiceName);
            ServiceStore.Record("Stop", ServiceName);
            File.WriteAllText(file, ServiceControllerStatus.Stopped.ToString());
        }
    }
}
