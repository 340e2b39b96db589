// Stand-in for System.ServiceProcess.ServiceBase, the base of a service program, over the service files of
// ServiceStore: Run marks the service Running, calls OnStart, waits until something (ServiceController.Stop,
// sc stop) marks it Stopped, then calls OnStop.
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    public class ServiceBase
    {
        public string ServiceName { get; set; }

        protected virtual void OnStart(string[] args)
        {
        }

        protected virtual void OnStop()
        {
        }

        public static void Run(ServiceBase service)
        {
            string file = Path.Combine(ServiceStore.Dir, service.ServiceName);
            File.WriteAllText(file, ServiceControllerStatus.Running.ToString());
            service.OnStart(new string[0]);
            while (File.Exists(file) && File.ReadAllText(file).Trim() != ServiceControllerStatus.Stopped.ToString())
            {
                Thread.Sleep(500);
            }
            service.OnStop();
        }
    }
}
