namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// This interface is used to create and locate support packages.
    /// </summary>
    public interface ISupportAssistPackage
    {
        /// <summary>
        /// This method creates a ddv package
        /// </summary>
        /// <param name="ddvAlertFileName"></param>
        /// <param name="ddvSummaryFileName"></param>
        string CreateDDVPackage(string ddvAlertFileName, string ddvSummaryFileName);

        /// <summary>
        ///  This method creates a pcdoctor package.
        /// </summary>
        /// <param name="pcdrSysInfoFileName"></param>
        /// <param name="pcdrDiagsInfoFileName"></param>
        /// <param name="batchId"></param>
        string CreatePCDoctorPackage(string pcdrSysInfoFileName, string pcdrDiagsInfoFileName, string batchId);

        /// <summary>
        /// This method returns folder path based on the activity.
        /// </summary>
        /// <param name="activity"></param>
        /// <returns></returns>
        string GetFolderPath(string activity);

        /// <summary>
        /// This method retrives ddv alert filename
        /// </summary>
        /// <param name="batchId"></param>
        string GetDDVAlertFile(string batchId);

        /// <summary>
        /// This method retrives ddv summary filename
        /// </summary>
        /// <param name="batchId"></param>
        string GetDDVSummaryFile(string batchId);

        /// <summary>
        /// This method retrives pc doctor diags filename
        /// </summary>
        /// <param name="batchId"></param>
        string GetPCDoctorDiagsFile(string batchId);

        /// <summary>
        /// This method retrives pc doctor sys info filename
        /// </summary>
        /// <param name="batchId"></param>
        string GetPCDoctorSysInfoFile(string batchId);

        /// <summary>
        /// This method retrives zip filename from given folder path
        /// </summary>
        /// <param name="batchId"></param>
        /// <param name="logPackage"></param>
        string GetCompressedZipFile(string batchId, bool logPackage = false);

        /// <summary>
        /// This method creates log package
        /// </summary>
        /// <param name="numberOfDays">Number of days.</param>
        /// <param name="isDiagsFile">if set to <c>true</c> [is diags file].</param>
        string CreateLogPackage(int numberOfDays, bool isDiagsFile = false);

        /// <summary>
        /// Create Click feed file and return file path of either zip path
        /// </summary>
        /// <param name="batchId"></param>
        /// <param name="IsOnDemand"></param>
        /// <returns></returns>
        string CreateClickFeedLogAndCompressedZipFile(string batchId, bool IsOnDemand);

        /// <summary>
        /// A method to create manual package.
        /// </summary>
        /// <param name="numberOfDays">Number of days.</param>
        /// <param name="path">The path of the manual package.</param>
        /// <param name="isSoftwareFileExists">if set to <c>true</c> [is si file present].</param>
        /// <returns> manual log package file path.</returns>

        string CreateManualPackage(int numberOfDays, string path, bool isSoftwareFileExists = false);


    }
}
