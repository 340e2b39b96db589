using System;
using System.Linq;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SystemDetailsProvider;
using Unity;

namespace Torritix.Services.SupportAssist.DiagnosticDataProvider.Tests
{
    /// <summary>
    /// Runs inside the database's application domain: the data layer as the agent assembles it
    /// (Unity), and the transformer over it, its DataAccess given by property injection.
    /// </summary>
    public sealed class DiagnosticsProbe : MarshalByRefObject
    {
        private readonly UnityContainer container = new UnityContainer();

        public DiagnosticsProbe()
        {
            container.RegisterInstance<IUnitOfWork>(new UnitOfWork());
            container.RegisterType<IKeyProvider, SupportAssistKeyProvider>();
            container.RegisterType<IEncryptionDecryption, EncryptionDecryption>();
            container.RegisterType<IDataAccess, DataAccess>();
            container.RegisterType<IDiagnosticDataReader, DiagnosticDataReader>();
            container.RegisterInstance<IDeviceDetailsProvider>(new NoDeviceDetails());
            container.RegisterType<IDiagnosticDataTransformer, DiagnosticDataTransformer>();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// The alerts of a scan, for a system whose stored service tag is given.
        /// </summary>
        public string[] Alerts(string serviceTag, string diagsFile, string sysInfoFile)
        {
            container.Resolve<IDataAccess>().SaveDeviceDetails(new DeviceDetails { ServiceTag = serviceTag });
            return container.Resolve<IDiagnosticDataTransformer>().GetAlerts(diagsFile, sysInfoFile)
                .Select(a => $"{a.ServiceTag}:{a.EventSource}:{a.TrapId}:{a.EventId}:{a.Commodity}:{a.EPpid}:{a.Message}:{a.TimeStamp:yyyy-MM-dd HH:mm}:" +
                             $"{a.Severity}:{a.CaseSeverity}:{a.IsScheduledOrMonitoredAlert}")
                .ToArray();
        }
    }

    /// <summary>
    /// The transformer asks for a device details provider and reads nothing from it.
    /// </summary>
    [Serializable]
    public sealed class NoDeviceDetails : IDeviceDetailsProvider
    {
        public DeviceDetails GetDeviceDetails()
        {
            return new DeviceDetails();
        }
    }
}
