namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// Remote Command error response details
    /// </summary>
    public class RemoteCommandErrorResponse
    {
        /// <summary>
        /// Gets or sets the error code
        /// </summary>
        public string ErrorCode
        {
            // No contract attributes, so serializers use the property names, including the triple
            // "s" in SesssionGUID.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the error message
        /// </summary>
        public string ErrorMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the session id
        /// </summary>
        public string SesssionGUID
        {
            // The name is part of the serialized shape; correcting its spelling changes the wire
            // name.
            get;
            set;
        }
    }
}
