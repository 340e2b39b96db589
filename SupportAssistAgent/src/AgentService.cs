using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using Torritix.Services.SupportAssist.Bootstrapper;

namespace Torritix.Services.SupportAssist.SupportAssistAgent
{
    /// <summary>
    /// The agent service: its start runs the Bootstrapper's (container, first-run set-up, servers and
    /// timers), its stop disposes them. With --console it runs in the console until its input ends or
    /// gives a line (Enter).
    /// </summary>
    public class AgentService : ServiceBase
    {
        public const string Name = "SupportAssistAgent";

        private readonly BootStrapper _bootStrapper = new BootStrapper();

        public AgentService()
        {
            ServiceName = Name;
        }

        public static void Main(string[] args)
        {
            var service = new AgentService();
            if (!args.Contains("--console"))
            {
                Run(service);
                return;
            }
            service.OnStart(args);
            Console.WriteLine("SupportAssistAgent started; press Enter to stop.");
            Console.ReadLine();
            service.OnStop();
            // The console host ends with the service's stop, whatever work threads are still winding down.
            // Mono's Environment.Exit first suspends every other thread and runs the exit handlers and
            // finalizers, which a stop during a workflow tick has been seen to hold up for over a minute;
            // on Linux the process ends at once instead (the log is written through at each line).
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                Console.Out.Flush();
                EndProcess(0);
            }
            Environment.Exit(0);
        }

        [DllImport("libc", EntryPoint = "_exit")]
        private static extern void EndProcess(int status);

        protected override void OnStart(string[] args)
        {
            _bootStrapper.SupportAssistAgentServiceStart();
        }

        protected override void OnStop()
        {
            _bootStrapper.SupportAssistAgentServiceStop();
        }
    }
}
