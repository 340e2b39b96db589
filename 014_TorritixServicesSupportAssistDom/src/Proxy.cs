namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    using Torritix.Services.SupportAssist.UtilityFiles;

    /// <summary>
    /// Proxy details model class
    /// </summary>
    [Serializable]
    public class Proxy
    {
        /// <summary>
        /// Gets or sets proxy option
        /// </summary>
        public EProxyOption ProxyOption
        {
            // Proxy option uses the EProxyOption enum.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets connection type
        /// </summary>
        public string ConnectionType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets proxy address
        /// </summary>
        public string ProxyAddress
        {
            // Address and port are separate; the address string holds no port of its own.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets proxy domain
        /// </summary>
        public string ProxyDomain
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets proxy user name
        /// </summary>
        public string ProxyUserName
        {
            // User name, domain and secret matter only when authentication is required.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets proxy password
        /// </summary>
        public string ProxySecretCode
        {
            // The secret is held as a plain string in a serializable class.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets proxy port
        /// </summary>
        public int ProxyPort
        {
            // Port is an int with no range check here.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether is authentication required
        /// </summary>
        public bool IsAuthenticationRequired
        {
            // False by default.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets proxy type
        /// </summary>
        public string ProxyType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets modified time
        /// </summary>
        public DateTime ModifiedTime
        {
            // DateTime.MinValue when never set.
            get;
            set;
        }
    }
}
