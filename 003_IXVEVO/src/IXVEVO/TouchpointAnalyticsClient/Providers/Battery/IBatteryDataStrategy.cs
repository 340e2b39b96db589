using IXVEVO.TouchpointAnalyticsClient.DataClasses.Battery;
using System.Collections.Generic;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.Battery
{
    /// <summary>
    /// The battery date strategy should extend this interface regardless of how data is delivered
    /// </summary>
    interface IBatteryDataStrategy
    {
        /// <summary>
        /// Get battery data strategy
        /// </summary>
        /// <returns></returns>
        List<BatteryDataClass> GetBatteryData();
    }
}
