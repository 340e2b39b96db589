namespace IXVEVO.TouchpointAnalyticsClient.HPCaaSClientLib.Utils
{
    /// <summary>
    /// Success is 0 here as in AnalyticsResult, but the other members differ in position, so a cast
    /// between the two enums only preserves Success.
    /// </summary>
    public enum Response
    {
        /// <summary>
        /// Operation completed successfully.
        /// </summary>
        Success,
        /// <summary>
        /// The request failed with an unspecified error.
        /// </summary>
        Error,
        /// <summary>
        /// The application is lacking a digital certificate.
        /// </summary>
        ApplicationNotSigned,
        /// <summary>
        /// The application digital certificate is invalid.
        /// </summary>
        ApplicationIsNotValid,
        /// <summary>
        /// The server is lacking a digital certificate.
        /// </summary>
        ServerNotSigned,
        /// <summary>
        /// The client digital certificate is invalid.
        /// </summary>
        ClientNotSigned,
        /// <summary>
        /// Broken pipe.
        /// </summary>
        NamedPipeBroken,
        /// <summary>
        /// Client is not yet connected to server.
        /// </summary>
        ServerIsNotConnected,
        /// <summary>
        /// Client is not yet connected to server.
        /// </summary>
        ClientIsNotConnected
    }
}
