using System;
using System.Linq;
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
            Environment.Exit(0);
        }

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
