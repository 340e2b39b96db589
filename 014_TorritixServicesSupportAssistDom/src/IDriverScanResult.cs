/*
 * Contract for a driver scan result carrying product, service tag and OS identifiers, status text,
 * an untyped error and a list of updates.
 */
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.DomainModel
{
    public interface IDriverScanResult 
    {
        bool ProductScanEnabled { get; set; }
        string ProductCode { get; set; }
        string ServiceTag { get; set; }
        string OSLocale { get; set; }
        string OSCode { get; set; }
        object Error { get; set; }
        string Message { get; set; }
        string Status { get; set; }
        List<Updates> Updates { get; set; }

        /// <summary>
        /// Set on its own; nothing here ties it to whether Updates has entries.
        /// </summary>
        bool UpdatesFound { get; set; }
    }
}
