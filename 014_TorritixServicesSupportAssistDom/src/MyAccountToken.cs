namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;

    /// <summary>
    /// Model class to hold the my account token
    /// </summary>
    [Serializable]
    public class MyAccountToken
    {
        /// <summary>
        /// Gets or sets refresh token
        /// </summary>
        public string RefereshToken
        {
            // The misspelt name is part of the serialized shape.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets token
        /// </summary>
        public string AccessToken
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets modified time
        /// </summary>
        public DateTime ModifiedTime
        {
            // Access and refresh tokens each have their own modified time.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets profile id
        /// </summary>
        public string ProfileId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether is td account ?
        /// </summary>
        public bool IsTdAccount
        {
            // False by default.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets refresh token modified time
        /// </summary>
        public DateTime RefreshTokenModifiedTime
        {
            // Separate from ModifiedTime so the refresh token age can be tracked on its own.
            get;
            set;
        }
    }
}
