// Stand-in for the Windows Service Control Manager that System.ServiceProcess talks to (Linux has none).
// The installed services are files in the folder SERVICE_STUB_DIR names (default: <temp>/service-stub),
// one per service name, holding its status (a ServiceControllerStatus name, e.g. "Running").
// Every request is appended to calls.log there.
using System.IO;

namespace System.ServiceProcess
{
    internal static class ServiceStore
    {
        internal static string Dir
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("SERVICE_STUB_DIR") ?? Path.Combine(Path.GetTempPath(), "service-stub");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        internal static string ServiceFile(string serviceName)
        {
            string file = Path.Combine(Dir, serviceName);
            if (!File.Exists(file))
            {
                throw new InvalidOperationException(string.Format("Service {0} was not found on computer '.'.", serviceName));
            }
            return file;
        }

        internal static void Record(string request, string serviceName)
        {
            File.AppendAllLines(Path.Combine(Dir, "calls.log"), new[] { request + " " + serviceName });
        }
    }
}
