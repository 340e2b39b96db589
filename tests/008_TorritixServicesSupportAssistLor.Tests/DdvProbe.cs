using System;
using System.Linq;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Unity;

namespace Torritix.Services.SupportAssist.LormeNo.Tests
{
    /// <summary>
    /// Runs inside the database's application domain: the data layer as the agent assembles it
    /// (Unity), and the DDV classes over it.
    /// </summary>
    public sealed class DdvProbe : MarshalByRefObject
    {
        private readonly IDataAccess dataAccess;

        public DdvProbe()
        {
            var container = new UnityContainer();
            container.RegisterInstance<IUnitOfWork>(new UnitOfWork());
            container.RegisterType<IKeyProvider, SupportAssistKeyProvider>();
            container.RegisterType<IEncryptionDecryption, EncryptionDecryption>();
            container.RegisterType<IDataAccess, DataAccess>();
            dataAccess = container.Resolve<IDataAccess>();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Fills the stored device details from the DDV summary file and saves them; then reads an
        /// alert file with the setting that takes the service tag from the stored details.
        /// </summary>
        public string[] DeviceDetailsFromSummary(string ddvFolder, string summaryFile, string alertFile)
        {
            DeviceDetails details = dataAccess.GetDeviceDetails();
            new DDVSummaryInfo().GetDeviceDetailsFromDDV(summaryFile, new DDVSettings { DDVDataDirectory = ddvFolder }, ref details);
            bool saved = dataAccess.SaveDeviceDetails(details);

            DeviceDetails stored = dataAccess.GetDeviceDetails();
            var transformer = new DDVDataTransformer(new DDVAlertReader())
            {
                AppSettings = new AppSettings { UseSystemServiceTag = true },
                DataAccess = dataAccess,
            };
            return new[]
            {
                "saved=" + saved,
                $"{stored.ServiceTag}:{stored.SystemType}:{stored.SystemRam}:{stored.Processor}:{stored.EditionID}:{stored.OSArchitecture}",
                stored.ExpressServiceCode,
                string.Join(",", transformer.GetAlerts(alertFile).Select(alert => alert.ServiceTag)),
            };
        }
    }
}
