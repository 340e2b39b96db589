// Serves ISupportAssistProcessor (through SupportAssistProcessorBase) and ISupportAssistCommercialProcessor
// in the ProManage edition: register this one instance under both interfaces.
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistAgentCore.Commercial;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;
using System.IO;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.ProManage
{
    /// <summary>
    /// The commercial processor of the managed-fleet (ProManage) edition: its own data folder, the phone
    /// home server's REST service for the site details, and no upgrade of its own (the fleet manager
    /// deploys the versions).
    /// </summary>
    public class PromanageSupportAssistProcessor : CommercialSupportAssistProcessor
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(PromanageSupportAssistProcessor), "");

        public PromanageSupportAssistProcessor(IKeyProvider supportAssistKeyProvider) : base(supportAssistKeyProvider)
        {
        }

        internal override string DataRoot => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist ProManage", "Client");

        internal override string ProductFolder => "SupportAssist ProManage";

        public override void InitiateAutoUpgrade(EProcessArgument processArgument)
        {
            Logger.Info("No auto upgrade in ProManage; the fleet manager deploys the versions");
        }

        public override bool ManualUpgrade()
        {
            return false;
        }

        internal override List<CustomerContact> GetServerContacts(string accessToken, DeviceDetails device)
        {
            return Communication.PhoneHomeServerRest.GetContacts(accessToken, device);
        }
    }
}
