/*
 * Record type names with no explicit values, so they number from 0 in the order listed; each
 * Description text matches its member name.
 */
using System.ComponentModel;

namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Properties
{
    public enum Types
    {
        [Description("MTREvent")]
        MTREvent,
        [Description("MTR_Config")]
        MTR_Config,
        [Description("ZoomRoomEvent")]
        ZoomRoomEvent,
        [Description("ZoomRoomConfig")]
        ZoomRoomConfig,
        [Description("CaaSEvent")]
        CaaSEvent
    }

}
