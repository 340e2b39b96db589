namespace Torritix.Services.SupportAssist.ApplicationSettings
{
    /// <summary>
    /// DDV settings information
    /// </summary>
    public class DDVSettings : IDDVSettings
    {
        /// <summary>
        /// Gets or sets DDV data directory
        /// </summary>
        public string DDVDataDirectory { get; set; }
    }
}
