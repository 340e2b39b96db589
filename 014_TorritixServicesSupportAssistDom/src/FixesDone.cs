namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// Nothing here keeps SuccessCount at or below Count; Reclaimed is a plain int.
    /// </summary>
    public class FixesDone
    {
        /// <summary>
        /// Gets or set ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets or set Count
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Gets or set Success Count
        /// </summary>
        public int SuccessCount { get; set; }

        /// <summary>
        /// Gets or set Reclaimed
        /// </summary>
        public int Reclaimed { get; set; }
    }
}
