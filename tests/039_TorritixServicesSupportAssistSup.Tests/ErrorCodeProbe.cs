using System.Collections.Generic;
using System.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    public sealed partial class HandlerProbe
    {
        /// <summary>
        /// A clean-files scan from the UI where no SRE runs and none is installed: the launch step
        /// raises its error code and the error handler ends the scan. Then a code the handler does not
        /// know. The messages, the stored scan results and the manager's state after each.
        /// </summary>
        public string[] ErrorCodes()
        {
            IDiagnosticsManager manager = container.Resolve<IDiagnosticsManager>();
            CleanFilesHandler handler = container.Resolve<CleanFilesHandler>();
            engine.Connected.Add(ClientSource.UIProcess);
            engine.Take();
            var read = new List<string>();

            handler.Start(Request(ClientSource.UIProcess, "CleanFiles", "Start"));
            string scanningId = manager.ScanningInfo.BaseInfo.CurrentScanningID?.ScanninID;
            read.AddRange(Describe(engine.Take()));
            read.AddRange(Stored("SELECT ScanType, Status, LaunchContext FROM CleanFile WHERE ScanningID = @p0", scanningId).Select(row => "stored " + row));
            read.Add("running " + manager.CurrentFactoryType);

            container.Resolve<IApplicationErrorHandler>().HandleError("99999");
            read.AddRange(Describe(engine.Take()));
            read.Add("running " + manager.CurrentFactoryType);
            return read.ToArray();
        }
    }
}
