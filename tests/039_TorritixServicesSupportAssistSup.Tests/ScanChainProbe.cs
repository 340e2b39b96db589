using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    public sealed partial class HandlerProbe
    {
        /// <summary>
        /// A clean-files scan from the UI while the SRE engine runs: the chain launches nothing, sends
        /// the scan step to SRE, takes SRE's result into the database and then reaches the fix step,
        /// whose entitlement this machine lacks. Each stage's messages are returned, then the stored
        /// scan and the manager's state.
        /// </summary>
        public string[] CleanFilesChain()
        {
            IDiagnosticsManager manager = container.Resolve<IDiagnosticsManager>();
            CleanFilesHandler handler = container.Resolve<CleanFilesHandler>();
            engine.Connected.Add(ClientSource.UIProcess);
            engine.Take();
            var read = new List<string>();

            handler.Start(Request(ClientSource.UIProcess, "CleanFiles", "Start"));
            List<KeyValuePair<string, BaseModel>> started = engine.Take();
            read.AddRange(Describe(started));
            read.Add("running " + manager.CurrentFactoryType);

            // The engine hands the scan step to the handler, which passes it on to SRE.
            BaseModel scanStep = started.Single(m => m.Key == "Execute").Value;
            handler.Scan(scanStep);
            read.AddRange(Describe(engine.Take()));

            // SRE reports what it found.
            string scanningId = manager.ScanningInfo.BaseInfo.CurrentScanningID.ScanninID;
            handler.ScanComplete(Request(ClientSource.SRE, "CleanFiles", "ScanComplete", new Dictionary<string, object>
            {
                { "ElapsedTime", 12 },
                { "FixesAvailable", JArray.Parse("[{'ID':'Temp','Size':40,'Description':'Temporary files','Count':7},{'ID':'Cache','Size':2,'Description':'Browser cache','Count':3}]") }
            }, false));
            List<KeyValuePair<string, BaseModel>> scanned = engine.Take();
            read.AddRange(Describe(scanned));

            // The engine hands the fix step to the handler.
            BaseModel fixStep = scanned.Single(m => m.Key == "Execute").Value;
            handler.Fix(fixStep);
            read.AddRange(Describe(engine.Take()));

            ScanResult stored = dataAccess.GetCleanFileResult(scanningId, string.Empty);
            read.Add($"stored {stored?.ScannedFiles}:{stored?.PotentialRecoveryInMB}:{stored?.DeletedFiles}");
            read.Add("running " + manager.CurrentFactoryType);
            return read.ToArray();
        }
    }
}
