// Stand-in for sc.exe (the Service Control Manager's command line), which Linux lacks. It works on the
// services of the System.ServiceProcess stand-in: one file per service, named by the service and holding its
// status ("Stopped", "Running"), in the folder SERVICE_STUB_DIR names (default: <temp>/service-stub). Every call
// is appended to calls.log there as "sc <arguments>".
//   create <name> ...          adds the service, Stopped (1073 when it exists)
//   description|failure <name> ... checks that it exists (1060 when not)
//   start <name>               Stopped -> Running (1056 when already running)
//   stop <name>                Running -> Stopped (1062 when not running)
//   delete <name>              removes the service
// Exit code 0 on success, else the Win32 error sc.exe returns.
using System;
using System.IO;
using System.Linq;

namespace ScStub
{
    internal static class Program
    {
        private const int ServiceDoesNotExist = 1060;
        private const int ServiceExists = 1073;
        private const int ServiceAlreadyRunning = 1056;
        private const int ServiceNotActive = 1062;
        private const int InvalidParameter = 87;

        private static int Main(string[] args)
        {
            string dir = Environment.GetEnvironmentVariable("SERVICE_STUB_DIR") ?? Path.Combine(Path.GetTempPath(), "service-stub");
            Directory.CreateDirectory(dir);
            string line = string.Join(" ", args.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a));
            File.AppendAllLines(Path.Combine(dir, "calls.log"), new[] { "sc " + line });

            if (args.Length < 2)
            {
                Console.Error.WriteLine("[SC] ERROR: invalid parameter");
                return InvalidParameter;
            }
            string file = Path.Combine(dir, args[1]);
            bool exists = File.Exists(file);
            string status = exists ? File.ReadAllText(file).Trim() : null;
            switch (args[0].ToLowerInvariant())
            {
                case "create":
                    if (exists)
                        return Fail(ServiceExists, "The specified service already exists.");
                    File.WriteAllText(file, "Stopped");
                    Console.WriteLine("[SC] CreateService SUCCESS");
                    return 0;
                case "description":
                case "failure":
                    if (!exists)
                        return Fail(ServiceDoesNotExist, "The specified service does not exist as an installed service.");
                    Console.WriteLine("[SC] ChangeServiceConfig2 SUCCESS");
                    return 0;
                case "start":
                    if (!exists)
                        return Fail(ServiceDoesNotExist, "The specified service does not exist as an installed service.");
                    if (status == "Running")
                        return Fail(ServiceAlreadyRunning, "An instance of the service is already running.");
                    File.WriteAllText(file, "Running");
                    Console.WriteLine("SERVICE_NAME: {0} STATE: RUNNING", args[1]);
                    return 0;
                case "stop":
                    if (!exists)
                        return Fail(ServiceDoesNotExist, "The specified service does not exist as an installed service.");
                    if (status != "Running")
                        return Fail(ServiceNotActive, "The service has not been started.");
                    File.WriteAllText(file, "Stopped");
                    Console.WriteLine("SERVICE_NAME: {0} STATE: STOPPED", args[1]);
                    return 0;
                case "delete":
                    if (!exists)
                        return Fail(ServiceDoesNotExist, "The specified service does not exist as an installed service.");
                    File.Delete(file);
                    Console.WriteLine("[SC] DeleteService SUCCESS");
                    return 0;
                default:
                    return Fail(InvalidParameter, "unknown command " + args[0]);
            }
        }

        private static int Fail(int code, string message)
        {
            Console.Error.WriteLine("[SC] FAILED {0}: {1}", code, message);
            return code;
        }
    }
}
