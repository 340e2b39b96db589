namespace Torritix.Services.SupportAssist.Repository
{
    /// <summary>
    /// The registry keys the repository reads and writes
    /// </summary>
    public enum RegistryEnum
    {
        Application,
        ClientKey,
        ProductInstallationFolder,
        SupportAssistSettings,
        TORRITIXClient
    }
}
