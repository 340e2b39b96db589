/*
 * Specializes the commercial schedule-scan handler: it reports the CommercialAuto launch context,
 * turns hardware and software-optimization scheduled scans on and driver download off, and accepts
 * any scheduler preference.
 */
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public class ProManageScheduleScanHandler : CommercialScheduleScanHandler
    {
        internal override LaunchContext GetLaunchContext()
        {
            return LaunchContext.CommercialAuto;
        }
        internal override void SetScheduleScanStatus()
        {
            // These flags are static, so every reader of ApplicationConstant sees them.
            ApplicationConstant.DriverDownloadScheduleScanStatus = false;
            ApplicationConstant.HardwareScheduleScanStatus = true; 
            ApplicationConstant.SoftwareOptScheduleScanStatus = true;
        }
        public override bool IsValidSchedulerPreference()
        {
            return true;
        }
    }
}
