namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// Size and Count are int here, whereas CleanFileDetails uses long for both.
    /// </summary>
    public class FixesAvailable
    {
        /// <summary>
        /// Gets or sets fix id
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets file size
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Gets or sets fix count
        /// </summary>
        public int Count { get; set; }
    }
}
