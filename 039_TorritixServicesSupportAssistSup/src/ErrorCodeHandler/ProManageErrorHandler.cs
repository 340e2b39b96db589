/*
 * Declares the management product's error handler. Unity supplies its workflow engine, diagnostics
 * manager and scan-flow information after construction, through properties marked with the
 * Dependency attribute, instead of a constructor.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler
{
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
    using Torritix.Services.SupportAssist.WorkflowEngine;
    using Unity;

    public class ProManageErrorHandler : IProductErrorHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ProManageErrorHandler), string.Empty);

        /// <summary>
        /// Unity sets these properties only when the instance is resolved through the container;
        /// creating it with new leaves them null.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        [Dependency]
        public IScanFlowInformation ScanningInfo { get; set; }

        public void HandleError(string errorCode)
        {
        }
    }
}
