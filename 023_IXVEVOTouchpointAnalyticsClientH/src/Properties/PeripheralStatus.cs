/*
 * Peripheral states numbered from 1, so no member has the value zero; each Description text
 * matches its member name.
 */
using System.ComponentModel;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Properties
{
    public enum PeripheralStatus
    {
        [Description("detected")]
        detected = 1,
        [Description("missing")]
        missing = 2,
        [Description("error")]
        error = 3,
        [Description("removed")]
        removed = 4

    }
}
