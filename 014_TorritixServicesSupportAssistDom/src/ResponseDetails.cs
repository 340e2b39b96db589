namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;

    /// <summary>
    /// Response Details model
    /// </summary>
    [Serializable]
    public class ResponseDetails
    {
        /// <summary>
        /// Gets or sets code
        /// </summary>
        public int Code
        {
            // Code is an int defaulting to 0; Message may be null.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets response message
        /// </summary>
        public string Message
        {
            get;
            set;
        }
    }
}
