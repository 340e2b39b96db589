namespace Torritix.Services.SupportAssist.ApplicationSettings
{
    /// <summary>
    /// Interface holds all the data required to connect to TDM
    /// </summary>
    public interface IMyAccountSettings
    {
        /// <summary>
        /// Gets or sets Tdm Server
        /// </summary>
        string Server { get; set; }

        /// <summary>
        /// Gets or sets Tdm ConnectionId
        /// </summary>
        string ConnectionId { get; set; }

        /// <summary>
        /// Gets or sets NewConnectionId
        /// </summary>
        string NewConnectionId { get; set; }

        /// <summary>
        /// Gets or sets Tdm ResponseUrl
        /// </summary>
        string ResponseUrl { get; set; }

        /// <summary>
        /// Gets Tdm Secret for communication
        /// </summary>
        string Secret { get; }

        /// <summary>
        /// Gets new Tdm Secret for communication
        /// </summary>
        string NewSecret { get; }

        /// <summary>
        /// Gets Iot Secret for communication
        /// </summary>
        string IotSecret { get; }

        /// <summary>
        /// Gets Tdm Url
        /// </summary>
        string Url { get; }
    }
}
