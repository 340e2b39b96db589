/*
 * Declares five handler utilities: two return values, and the other three return void, so they act
 * only through side effects.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Text;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public interface IHandlerUtilityWrapper
    {
        LaunchContext GetLaunchContextFromModel(BaseModel model);
        /// <summary>
        /// To check current running factory is TD or not
        /// </summary>
        /// <returns></returns>
        bool CheckIfCurrentRunningFactoryIsTD();

        void SerializeHarwareMessageDetails(BaseModel data);
        /// <summary>
        /// Takes the predecessor runner and the runner to construct, together with the launch
        /// context and a StringBuilder from the caller.
        /// </summary>
        void ConstructFlowRunner(IFlowRunner predecessor, IFlowRunner flowRunner, LaunchContext launchContext, StringBuilder spepStringBuilder);
        /// <summary>
        /// handlerName is optional and defaults to null, so callers may omit the handler type.
        /// </summary>
        void PopulateScanErrorDetails(ScanErrorTypes scanErrorTypes, string errorReason, bool isTerminateScanRequired, Type handlerName = null);
    }
}
