/*
 * Drives the cancel handler with a mocked diagnostics manager whose scan info already has the
 * cancel flag raised and which reports an eSupport default scan run by the hardware test factory.
 * Complete is called first and ResumeESupportCancel second. After each call, the messages handed
 * to the engine are taken and described, and the reading records whether the scan info still holds
 * a cancel completion model.
 */
using System.Collections.Generic;
using Moq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.PcDrHandlers;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    public sealed partial class HandlerProbe
    {
        /// <summary>
        /// A successful cancel of an eSupport hardware scan completes while the cancel flag is
        /// raised, then the final result resumes it: the messages each step sends and whether a
        /// completion is still kept for later.
        /// </summary>
        public string[] DeferredESupportCancel()
        {
            var info = new ScanFlowInformation();
            // With this flag raised, the test expects Complete to send nothing and to leave the
            // completion model in place for the resume.
            info.BaseInfo.IsCancelClicked = true;
            var manager = new Mock<IDiagnosticsManager>();
            manager.Setup(m => m.ScanningInfo).Returns(info);
            manager.Setup(m => m.CurrentScanFlowType).Returns(DiagnosticFlowType.EsupportDefaultScan);
            manager.Setup(m => m.CurrentFactoryType).Returns(ScanFactoryType.HardwareTestFactory);
            var handler = new CancelJobHandler { WorkflowEngineManager = engine, DiagnosticsScanManager = manager.Object };
            var read = new List<string>();
            // Clears anything sent before, so the first reading holds only what Complete hands the
            // engine.
            engine.Take();

            handler.Complete(Request(ClientSource.PcDr, "CancelJob", "Complete", null, false));
            read.Add("complete " + string.Join(", ", Describe(engine.Take())) + " kept " + (info.BaseInfo.ESupportCancelCompleteModel != null));
            // This call comes from the UI; the expected result is one CancelScan response to
            // SUPPORTASSISTUI and the kept model cleared.
            handler.ResumeESupportCancel(Request(ClientSource.UI, "CancelJob", "ResumeESupportCancel", null, false));
            read.Add("resume " + string.Join(", ", Describe(engine.Take())) + " kept " + (info.BaseInfo.ESupportCancelCompleteModel != null));
            return read.ToArray();
        }
    }
}
