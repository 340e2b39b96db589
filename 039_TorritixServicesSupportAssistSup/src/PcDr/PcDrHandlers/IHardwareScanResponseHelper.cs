using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.PcDrHandlers
{
    /// <summary>
    /// This interface defines the contract for manage Hardware Scan Progress
    /// </summary>
    public interface IHardwareScanResponseHelper
    {
        /// <summary>
        /// Gets the diagnostic progress update in percentage
        /// </summary>
        /// <param name="request">PcDr response</param>
        /// <param name="key">Progress Key</param>
        /// <returns>Progress value</returns>
        string GetProgressValue(BaseModel request, string key);

        /// <summary>
        /// Determines whether on parse of response, there's Error or not
        /// </summary>
        /// <param name="request">PCDR request message</param>
        /// <returns>True on Error, else false</returns>
        bool HasScanError(BaseModel request);

        /// <summary>
        /// Saves the hardware test result
        /// </summary>
        /// <param name="request">Final Result Response</param>
        void SaveHardwareTestResult(BaseModel request);

        /// <summary>
        /// Gets the diagnostics running information.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns>Diagnostics Running Information</returns>
        DiagsRunningInformation GetDiagsRunningInfo(BaseModel response);

        /// <summary>
        /// Gets the matched device details.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="enumeratedDevices">The enumerated devices.</param>
        /// <param name="parentDeviceID">The parent device identifier.</param>
        /// <returns>Matched Device</returns>
        Device GetMatchedDeviceDetails(string deviceId, Device enumeratedDevices, out string parentDeviceID);

        /// <summary>
        /// Gets the current running device test information.
        /// </summary>
        /// <param name="runningDiagsInformation">The running diagnostics information.</param>
        /// <param name="enumerationData">The enumeration data.</param>
        /// <returns></returns>
        TestRunning GetCurrentRunningDeviceTestInfo(DiagsRunningInformation runningDiagsInformation, SystemInformation enumerationData);

        /// <summary>
        /// Combines the result key enumration.
        /// </summary>
        /// <param name="resultKey">The result key.</param>
        /// <returns>Key Result Enum</returns>
        PcdrScanResults GetPcdrResultKeyCategory(string resultKey);

        /// <summary>
        /// Gets the result key enum.
        /// </summary>
        /// <param name="diagProgressMessage">The diag progress message.</param>
        /// <param name="isFilePath">if set to <c>true</c> [is file path].</param>
        void GetResultKeyEnum(DiagsRunningInformation diagProgressMessage, bool isFilePath);

        /// <summary>
        /// Gets the BSOD information.
        /// </summary>
        /// <returns></returns>
        BaseModel GetBsodRequestMessageForPcdr();

        /// <summary>
        /// Saves the result file information.
        /// </summary>
        /// <param name="diagProgressMessage">The diag progress message.</param>
        /// <returns></returns>
        string SaveResultFileInfo(DiagsRunningInformation diagProgressMessage);

        /// <summary>
        /// Processes the ddv flow.
        /// </summary>
        void ProcessDDVFlow();

        /// <summary>
        /// Handles the error.
        /// </summary>
        /// <param name="isScanCompleted">The is scan completed.</param>
        /// <param name="isSAError">The is sa error.</param>
        void HandleError(bool isScanCompleted , bool isSAError = true);

        /// <summary>
        /// Handles the final esupport response.
        /// </summary>
        /// <param name="fullResultLocation">The full result location.</param>
        void HandleFinalESupportResponse(string fullResultLocation);

        /// <summary>
        /// Gets the hardware test message.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        BaseModel GetHardwareTestMessage(BaseModel request = null);

        /// <summary>
        /// Identifying whether Hard drive test is running or not, Based on that switch the Derk V2 exe Invocation
        /// </summary>
        void HandleMultipleScriptsExecution();
    }
}
