using System.Collections.Generic;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController
{
    /// <summary>
    /// This interface is a contract for maintaining list of Scan Factories.
    /// </summary>
    public interface IScanFactoryInfoList
    {
        /// <summary>
        /// List of Scan Factories.
        /// </summary>
        List<ScanFactoryInfo> List { get; set; }
        
        /// <summary>
        /// Adds the specified factor to list.
        /// </summary>
        /// <param name="factoryInfo">The factory information.</param>
        void Add(ScanFactoryInfo factoryInfo);
        
        /// <summary>
        /// Removes the specified factory from list.
        /// </summary>
        /// <param name="factoryType">Type of the factory. See <paramref name="factoryType"/>/></param>
        void Remove(ScanFactoryType factoryType);
        
        /// <summary>
        /// Gets the current scan factory information.
        /// </summary>
        /// <returns>ScanFactoryInfo</returns>
        ScanFactoryInfo GetCurrentScanFactoryInfo();
    }
}
