/*
 * Sets up an installed version, a full-package install, an available network and an update-check
 * double, then sends the UI's CheckForUpdate request to the manual upgrade handler. The result
 * lists every version the handler asked the double about, then each engine message with its header
 * entries as key=value pairs.
 */
using System.Collections.Generic;
using System.Linq;
using Moq;
using Torritix.Services.SupportAssist.AutoUpgradeHelper;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.Persistence.IoTEntities;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    public sealed partial class HandlerProbe
    {
        /// <summary>
        /// The UI's manual update check on a full-package install of version 4.1.0.7, with the
        /// update server offering exactly the next build: the version the check was asked about and
        /// the UI's answer.
        /// </summary>
        public string[] UpdateCheck()
        {
            IUnitOfWork unitOfWork = container.Resolve<IUnitOfWork>();
            // The installed-version row is written in its own transaction and committed before the
            // handler runs.
            unitOfWork.BeginTransaction();
            unitOfWork.InstallDetails.Add(new InstallDetails { Key = EInstallSetting.InstalledVersion.ToString(), Value = "4.1.0.7", ModifiedTimeUnixFormat = 1 });
            unitOfWork.Complete();
            ApplicationConstant.IsFullPackageInstalled = true;
            Double<ICommunication>().Setup(c => c.IsNetworkConnectionAvailable()).Returns(true);
            var asked = new List<string>();
            Double<IAutoUpdate>().Setup(u => u.CheckForHigherVersion(It.IsAny<string>()))
                .Callback<string>(asked.Add)
                .Returns<string>(installed => string.CompareOrdinal(installed, "4.1.0.8") < 0);
            // Clears earlier messages so that only the handler's answer is read below.
            engine.Take();

            container.Resolve<ManualUpgradeHandler>().CheckForUpdate(Request(ClientSource.UI, "ManualUpgrade", "CheckForUpdate"));
            var read = asked.Select(version => "asked " + version).ToList();
            foreach (KeyValuePair<string, BaseModel> message in engine.Take())
            {
                // After its description, each message's header entries are joined as key=value,
                // separated by commas.
                read.Add(RecordingEngine.Describe(message) + " " + string.Join(",", message.Value.MessageHeader.Message.Select(kv => kv.Key + "=" + kv.Value)));
            }
            return read.ToArray();
        }
    }
}
