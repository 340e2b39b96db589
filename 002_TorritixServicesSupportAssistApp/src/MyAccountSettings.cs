namespace Torritix.Services.SupportAssist.ApplicationSettings
{
    /// <summary>
    /// Holds the data required to connect to TDM (the MyAccount server), in plain text
    /// </summary>
    public class MyAccountSettings : IMyAccountSettings
    {
        /// <summary>
        /// Gets or sets Tdm Server
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Gets or sets Tdm ConnectionId
        /// </summary>
        public string ConnectionId { get; set; }

        /// <summary>
        /// Gets or sets NewConnectionId
        /// </summary>
        public string NewConnectionId { get; set; }

        /// <summary>
        /// Gets or sets Tdm ResponseUrl
        /// </summary>
        public string ResponseUrl { get; set; }

        /// <summary>
        /// Gets or sets Tdm Secret for communication
        /// </summary>
        public string Secret { get; set; }

        /// <summary>
        /// Gets or sets new Tdm Secret for communication
        /// </summary>
        public string NewSecret { get; set; }

        /// <summary>
        /// Gets or sets Iot Secret for communication
        /// </summary>
        public string IotSecret { get; set; }

        /// <summary>
        /// Gets or sets Tdm Url
        /// </summary>
        public string Url { get; set; }
    }
}
