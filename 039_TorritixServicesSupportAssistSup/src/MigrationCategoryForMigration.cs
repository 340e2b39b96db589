namespace Torritix.Services.SupportAssist.UI.Core
{
    /// <summary>
    /// What a migration carries, sent to the UI as a number: neither or both kinds (None), only
    /// settings, or only files.
    /// </summary>
    public enum MigrationCategoryForMigration
    {
        None = 0,
        OnlySettings = 1,
        OnlyFiles = 2
    }
}
