namespace Torritix.Services.SupportAssist.DriverManager
{
    public enum ICSource
    {
        DND,
        BDB,
        /// <summary>
        /// NA is the default ICSource argument throughout IDriverManager.
        /// </summary>
        NA
    }
}
