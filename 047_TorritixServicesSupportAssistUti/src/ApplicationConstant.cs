namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// Values the agent's parts share at run time. Partial: each part's members may stand in a file
    /// of their own.
    /// </summary>
    public static partial class ApplicationConstant
    {
        /// <summary>
        /// Characters dropped from case titles before they are shown: all but letters, digits,
        /// white space and common punctuation.
        /// </summary>
        public const string RegexPattern = @"[^\w\s\-.,:;()/&']";

        /// <summary>
        /// The service tag last written to the device details (the data layer sets it after a save).
        /// </summary>
        public static string ServiceTagFromDB { get; set; }
    }
}
