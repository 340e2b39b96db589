namespace Torritix.Services.SupportAssist.DriverManager
{
    public enum ICSource
    {
        DND,
        BDB,
        /// <summary>
        /// NA is the default ICSource argument throughout IDriverManager.
        /// </summary>
        NA,
        /// <summary>
        /// The agent's own handlers (039) ask on behalf of the application.
        /// </summary>
        API
    }
}
