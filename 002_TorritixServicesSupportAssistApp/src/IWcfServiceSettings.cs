namespace Torritix.Services.SupportAssist.ApplicationSettings
{
    /// <summary>
    /// This interface manages wcfservice settings.
    /// </summary>
    public interface IWcfServiceSettings
    {
        /// <summary>
        /// Gets service url.
        /// </summary>
        string ServiceUrl { get; }

        /// <summary>
        /// Gets endpoint name.
        /// </summary>
        string Endpoint { get; }

        /// <summary>
        /// Gets complete url.
        /// </summary>
        string Url { get; }
    }
}
