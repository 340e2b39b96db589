namespace Torritix.Services.SupportAssist.DomainModel
{
    using Torritix.Services.SupportAssist.UtilityFiles;
    using System;

    /// <summary>
    /// Domain model that holds the details about log posting preferences
    /// </summary>
    [Serializable]
    public class FusDetails
    {
        /// <summary>
        /// Gets or sets the Fus ID attribute
        /// </summary>
        public string FusId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Response Status Code attribute
        /// </summary>
        public string ResponseStatusCode
        {
            // The status code is a string, not a number.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Response Message attribute
        /// </summary>
        public string ResponseMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the file type attribute
        /// </summary>
        public EFileType FileType
        {
            // File type uses the EFileType enum.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Uploaded Date attribute
        /// </summary>
        public DateTime UploadedDate
        {
            // DateTime.MinValue when never set.
            get;
            set;
        }
    }
}
