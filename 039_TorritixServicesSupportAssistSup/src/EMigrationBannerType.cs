namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// for PostMigration Banner Type
    /// </summary>
    public enum EMigrationBannerType
    {
        /// <summary>
        /// Values are powers of two, so they can be combined as bit flags; a new value should take
        /// the next power of two, 8.
        /// </summary>
        StartNow = 1,
        LearnMore = 2,
        Summary_And_RunAgain = 4,
    }
}
