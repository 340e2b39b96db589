using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Class to handle all schedule scan actions
    /// </summary>
    public interface IScheduleScanHandler
    {
        /// <summary>
        /// To get all Schedule scan settings
        /// </summary>
        /// <returns></returns>
        object GetScheduleScanDetails(BaseModel request);

        /// <summary>
        /// To Save Pcdr settings schedule scan
        /// </summary>
        /// <param name="request"></param>
        void SavePcDrSettingScheduleScan(BaseModel request);

        /// <summary>
        /// To get scheduled scan details from xml file
        /// </summary>
        /// <returns></returns>
        ScheduleScan GetScheduleScanSettings();

        /// <summary>
        /// Update Scheduled scan settings
        /// </summary>
        /// <param name="request"></param>
        void UpdateScheduleScanSettings(BaseModel request);

        /// <summary>
        /// To Check schedule preference state
        /// </summary>
        /// <returns></returns>
        bool IsValidSchedulerPreference();

        /// <summary>
        /// To run schedule scan in device
        /// </summary>
        /// <param name="request"></param>
        void RunAllScheduleScan(BaseModel request);
    }
}
