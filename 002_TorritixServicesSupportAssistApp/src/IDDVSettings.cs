namespace Torritix.Services.SupportAssist.ApplicationSettings
{
    /// <summary>
    /// Interface class to get DDV settings information
    /// </summary>
    public interface IDDVSettings
    {
        /// <summary>
        /// Gets DDV data directory
        /// </summary>
        string DDVDataDirectory { get; }
    }
}
