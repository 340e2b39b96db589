namespace Torritix.Services.SupportAssist.ApplicationSettings
{
    /// <summary>
    /// Class to manage wcf service settings.
    /// </summary>
    public class WcfServiceSettings : IWcfServiceSettings
    {
        #region Constructor
        /// <summary>
        /// Constructor for Wcf Service Settings
        /// </summary>
        /// <param name="baseAddres">BaseAddress of Service</param>
        /// <param name="endpoint">LookupEndpoint</param>
        public WcfServiceSettings(string baseAddres, string endpoint)
        {
            // Both values are stored as given, with no trimming or null check.
            ServiceUrl = baseAddres;
            Endpoint = endpoint;
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// Field for BaseAddress
        /// </summary>
        private string _baseAddress;

        /// <summary>
        /// Field for Endpoint
        /// </summary>
        private string _endpoint;
        #endregion

        #region Public Interface Members

        /// <summary>
        /// Gets ServiceUrl
        /// </summary>
        public string ServiceUrl
        {
            get { return _baseAddress; }
            private set { _baseAddress = value; }
        }

        /// <summary>
        /// Gets the endpoint name.
        /// </summary>
        public string Endpoint
        {
            get { return _endpoint; }
            private set { _endpoint = value; }
        }

        /// <summary>
        /// Gets the service url.
        /// </summary>
        public string Url
        {
            get
            {
                // For example, base "a/b" and endpoint "c" give "a/b/c". A trailing slash on the
                // base yields a double slash, and a null part becomes empty text.
                return string.Format(@"{0}/{1}", _baseAddress, _endpoint);
            }
        }

        #endregion
    }
}
