using System;
using System.ServiceProcess;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Service
{
    /// <summary>
    /// The Windows service TouchpointAnalyticsClientService: at start it loads the stored
    /// configuration and runs the ServiceManager (the orchestrators on the hub, with the CaaS one,
    /// the driver-crash recorder and the client's schedule); control commands
    /// (sc control TouchpointAnalyticsClientService &lt;value&gt;) go to it. With --console it runs
    /// in the console until Enter or the end of the input.
    /// </summary>
    public class TouchpointAnalyticsClientService : ServiceBase
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(TouchpointAnalyticsClientService));
        private ServiceManager _serviceManager;

        public TouchpointAnalyticsClientService()
        {
            ServiceName = "TouchpointAnalyticsClientService";
        }

        public static void Main(string[] args)
        {
            if (Array.IndexOf(args, "--console") < 0)
            {
                Run(new TouchpointAnalyticsClientService());
                return;
            }

            var service = new TouchpointAnalyticsClientService();
            service.OnStart(args);
            Console.WriteLine("TouchpointAnalyticsClientService running; Enter stops it.");
            Console.ReadLine();
            service.OnStop();
        }

        protected override void OnStart(string[] args)
        {
            CryptoUtils.InitEnigmaAlgorithm();
            TaLogManagement.InitializeLog(true);
            LOG.Info("Service starting.");
            try
            {
                TaConfigDownloader.Instance.Attach(TaConfigurationFile.Instance);
                TaConfigDownloader.Instance.ProcessLocalConfig();
            }
            catch (Exception ex)
            {
                LOG.Warn($"Unable to load the configuration :: {ex.Message}");
            }
            _serviceManager = new ServiceManager(new CaaSOrchestrator());
            _serviceManager.Start();
        }

        protected override void OnStop()
        {
            LOG.Info("Service stopping.");
            _serviceManager?.Stop();
        }

        protected override void OnCustomCommand(int command)
        {
            _serviceManager?.OnCustomCommand(command);
        }
    }
}
