using System.ServiceProcess;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// This interface provides control logic and country information helpers.
    /// </summary>
    public interface ISupportAssistProcessorUtility
    {
        /// <summary>
        /// This method is to check whether renewable period get enabled by checking control logic related to Sa flow.
        /// </summary>
        /// <param name="renewablePeriodFlow">Renewable Period flow type.</param>
        /// <returns> true if control logic is enabled.</returns>
        bool CheckControlLogic(UtilityFiles.ERenewablePeriodFlow renewablePeriodFlow);

        /// <summary>
        /// To save System Country Information
        /// </summary>
        void SaveSystemCountryInformation();
    }
}
