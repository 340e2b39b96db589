namespace Torritix.Services.SupportAssist.DriverManager
{
    /// <summary>
    /// Driver Stage enum with   values None,NotStarted,Scanning,Downloading,CreatingRestorePoint,
    /// Applying,Cancelled, CheckingUpdatingComponents, CheckingForUpdates, Error, CheckSystemSupport
    /// </summary>
    public enum EDriverStage
    {
        /// <summary>
        /// None is first and so the default. Members take implicit values, so inserting one shifts
        /// every later number.
        /// </summary>
        None,
        NotStarted,
        Scanning,
        Downloading,
        CreatingRestorePoint,
        Applying,
        Cancelled,
        CheckingUpdatingComponents,
        CheckingForUpdates,
        Error,
        CheckSystemSupport
    }
}
