using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// The phone-home client's (032) values.
    /// </summary>
    public static partial class ApplicationConstant
    {
        /// <summary>
        /// Entitlement types of the warranty service and the warranty status each stands for: the
        /// server names its entitlement types as the agent's warranty statuses are named.
        /// </summary>
        public static readonly List<WarrantyMapping> WarrantyMappingList = Enum.GetValues(typeof(EWarrantyStatus)).Cast<EWarrantyStatus>()
            .Select(status => new WarrantyMapping { ServerWarrantyName = status.ToString(), ClientWarrantyName = status }).ToList();
    }

    /// <summary>
    /// A warranty service entitlement type and the agent's warranty status for it.
    /// </summary>
    public class WarrantyMapping
    {
        public string ServerWarrantyName { get; set; }

        public EWarrantyStatus ClientWarrantyName { get; set; }
    }
}
