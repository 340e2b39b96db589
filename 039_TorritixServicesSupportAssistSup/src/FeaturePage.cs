namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum that holds all current pages available in UI
    /// </summary>
    public enum FeaturePage
    {
        /// <summary>
        /// Pages of the UI; None means no page.
        /// </summary>
        About,
        Init,
        Home,
        TroubleShooting,
        Settings,
        GetSupport,
        History,
        SreOptimization,
        None
    }

    /// <summary>
    /// Enum for the folder tree categories
    /// </summary>
    public enum FolderTreeCategory
    {
        /// <summary>
        /// Categories of files shown in the migration folder tree.
        /// </summary>
        SkippedFiles,
        SuccessFiles,
        BackedUpFiles
    }
}
