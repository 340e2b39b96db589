namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;

    /// <summary>
    /// Domain model representing the device user details and contact information
    /// </summary>
    [Serializable]
    public class Customer
    {
        /// <summary>
        /// Gets or sets company name
        /// </summary>
        public string Company
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets country iso attribute
        /// </summary>
        public string CountryISO
        {
            // Country is held as an ISO code string.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets primary customer contact information
        /// </summary>
        public CustomerContact PrimaryContact
        {
            // Primary and secondary contacts may each be null.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets secondary contact information
        /// </summary>
        public CustomerContact SecondaryContact
        {
            get;
            set;
        }
    }
}
