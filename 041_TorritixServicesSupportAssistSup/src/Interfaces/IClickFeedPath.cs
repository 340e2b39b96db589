namespace Torritix.Services.SupportAssist.SupportAssistUI.Interfaces
{
    /// <summary>
    /// Returns a path as a string; callers should not assume it exists.
    /// </summary>
    public interface IClickFeedPath
    {
        /// <summary>
        /// Calling method to get ClickFeedPath
        /// </summary>
        string GetClickFeedPath();
    }
}
