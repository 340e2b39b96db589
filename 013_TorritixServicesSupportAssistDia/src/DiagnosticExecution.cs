using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SystemDetailsProvider;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.DiagnosticDataProvider
{
    /// <summary>
    /// Implementation of the Diagnostic Execution operations
    /// </summary>
    public class DiagnosticExecution : IDiagnosticExecution
    {
        /// <summary>
        /// Holds the instance of Logger component.
        /// </summary>
        private static ILogger Logger = LogManager.GetLogger(typeof(DiagnosticExecution), "");

        /// <summary>
        /// Parameterless constructor with no setup; the class holds no instance state, so every
        /// instance shares the one static logger created when the type is first used.
        /// </summary>
        public DiagnosticExecution()
        {
        }
    }
}
