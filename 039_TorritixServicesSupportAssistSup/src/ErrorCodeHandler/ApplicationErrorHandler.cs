using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel.ErrorCode;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using System;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ErrorCodeHandler
{
    /// <summary>
    /// Application Error Handler
    /// </summary>
    public class ApplicationErrorHandler : IApplicationErrorHandler
    {

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ApplicationErrorHandler));
        #region Property

        /// <summary>
        /// Reference for product specific error handler  
        /// </summary>
        public IProductErrorHandler ProductHandler { get; set; }

        /// <summary>
        ///Instance of DiagsManager
        /// </summary>

        public IDiagnosticsManager DiagsManager { get; set; }

        /// <summary>
        /// Instance for Workflow engine 
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngine { get; set; }

        /// <summary>
        /// Data Access layer instance 
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// IMessageTracker to initialized
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        #endregion


        private string DefaultErrorCode { get; set; } = "10000";

        private string DefaultErrorDescription { get; set; } = "Unknown error occurred";

        /// <summary>
        /// InitializeHandler 
        /// </summary>
        /// <param name="DiagsManager"></param>
        private void InitializeHandler(IDiagnosticsManager DiagsManager)
        {
            // The product type is read only when the handler is first built. After that the cached
            // ProductHandler is reused, so a later product change is never picked up.
            EProjectType projectType = DataAccess.GetProduct();
            switch (projectType)
            {
                case EProjectType.COMMERCIAL:

                    /// Commercial Implementations
                    if (ProductHandler == null)
                    {
                        ProductHandler = new CommercialErrorHandler(DiagsManager, this.WorkflowEngine, this.MessageTracker);
                    }
                    break;

                case EProjectType.CDM:
                case EProjectType.CONSUMER:
                // Any unrecognised product type falls through to the consumer handler.
                default:
                    /// CDM or Consumer Implementations

                    //Creating an instance of CDM Api so that other repository function can be seperated and CDM can be Unit Tested
                    IErrorHandlerApi _errorHandlerApi = UnityResolver.Container.Resolve<IErrorHandlerApi>();

                    if (ProductHandler == null)
                    {
                        ProductHandler = new ConsumerErrorHandler(DiagsManager, this.WorkflowEngine, this.MessageTracker, _errorHandlerApi);
                    }

                    break;
            }
        }

        /// <summary>
        /// To Log an Error. 
        /// </summary>
        /// <param name="errorCode">Error Code</param>
        public void LogError(string errorCode, Exception ex = null)
        {
            string errorMsg = GetErrorDetails(errorCode);
            if (ex != null)
            {
                // Only the exception message is appended. The stack trace and inner exceptions are
                // not logged.
                errorMsg = errorMsg + Environment.NewLine + "Details:" + ex.Message;
            }
            Logger.Error(errorMsg);
        }

        /// <summary>
        ///To Handle  any Known Error Occured. 
        /// </summary>
        /// <param name="errorCode">Error Code</param>
        public void HandleError(string errorCode, bool isLoggingRequired = true, Exception ex = null)
        {
            // The product handler is created lazily on the first call. It receives DiagsManager as
            // it is at that moment, so setting DiagsManager afterwards does not reach an existing
            // handler.
            if (ProductHandler == null)
            {
                InitializeHandler(DiagsManager);
            }

            // The log entry is written before product handling, so the error is recorded even if
            // handling does nothing for this code.
            if (isLoggingRequired)
            {
                LogError(errorCode, ex);
            }

            ProductHandler.HandleError(errorCode);
        }

        /// <summary>
        /// Function to return error Details 
        /// </summary>
        /// <param name="errorCode">error code</param>
        /// <returns>Error Detail</returns>
        public string GetErrorDetails(string errorCode)
        {
            ErrorInfo errorInfo = DataAccess.GetErrorCodeInfo(errorCode);

            // An unknown code, or a record with a blank code, is logged as "10000" with "Unknown
            // error occurred". The caller's original code does not appear in that message.
            if (errorInfo == null || string.IsNullOrEmpty(errorInfo.Code))
            {
                errorInfo = new ErrorInfo() { Code = DefaultErrorCode, Description = DefaultErrorDescription };
            }

            return errorInfo.Details();
        }
    }//class ends
}
