namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for the keys in the folder tree details from CDM
    /// </summary>
    public enum ReportFolderTreeDetails
    {
        /// <summary>
        /// Keys used in CDM folder tree details.
        /// </summary>
        RootDirectory,
        Category
    }
}
