/*
 * Identifies two monitor kinds, PnPDeviceChanged and DisplayChanged, with fixed values 0 and 1.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor.Enums
{
    enum MonitorType
    {
        PnPDeviceChanged = 0,
        DisplayChanged = 1,
    }
}
