namespace Torritix.Services.SupportAssist.DomainModel
{
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using System;

    /// <summary>
    /// Domain model of customer contact capturing customer contact type, customer first name and
    /// last name, and the contact object with contact details.
    /// </summary>
    [Serializable]
    public class CustomerContact : IEquatable<CustomerContact>
    {
        /// <summary>
        /// Instance of ILogger
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CustomerContact), "");

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomerContact"/> class
        /// </summary>
        public CustomerContact()
        {
            // A new contact always starts with an empty address, never null, and email
            // subscription on.
            this.ShippingAddress = new Address();
            this.SubscribeToEmail = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomerContact"/> class
        /// </summary>
        /// <param name="address">Address object containing address details</param>
        public CustomerContact(Address address)
            : this()
        {
            // A null address keeps the empty one set by the default constructor.
            if (address != null)
            {
                this.ShippingAddress = address;
            }
        }

        /// <summary>
        /// Gets or sets the ContactType attribute
        /// </summary>
        public EContactType ContactType
        {
            // Contact type uses the EContactType enum.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Contact Id attribute
        /// </summary>
        public string Id
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the SubscribeToEmail attribute
        /// </summary>
        public bool SubscribeToEmail
        {
            // True by default from the constructor.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the company Name attribute
        /// </summary>
        public string CompanyName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the first Name attribute
        /// </summary>
        public string FirstName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the last Name attribute
        /// </summary>
        public string LastName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the email attribute
        /// </summary>
        public string Email
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the altrenate Email attribute
        /// </summary>
        public string AltrenateEmail
        {
            // The misspelt names are part of the member shape and are kept.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the primary Number attribute
        /// </summary>
        public string PrimaryNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the altrenate Phone Number attribute
        /// </summary>
        public string AltrenatePhoneNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the prefered Contact Method attribute
        /// </summary>
        public string PreferedContactMethod
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the prefered Contact Time Frame attribute
        /// </summary>
        public string PreferedContactTimeFrame
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the prefered Language attribute
        /// </summary>
        public string PreferedLanguage
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the user Secret Code attribute
        /// </summary>
        public string UserSecretCode
        {
            // Secret code and its confirmation are held as separate plain strings.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the user Confirm Secret Code attribute
        /// </summary>
        public string UserConfirmSecretCode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the shipping Address attribute
        /// </summary>
        public Address ShippingAddress
        {
            // Non-null after construction, though a caller may still set null.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the pHR egistration Id attribute
        /// </summary>
        public string PhRegistrationId
        {
            get;
            set;
        }

        /// <summary>
        /// Object comparison for customer contact
        /// </summary>
        /// <param name="existingCustomerContact">existing customer contact details</param>
        /// <returns>bool value</returns>
        public bool Equals(CustomerContact existingCustomerContact)
        {
            // Equality compares serialized text, so every serialized member counts, and a null
            // argument compares against an empty string.
            try
            {
                // Starts empty so a null argument is compared against an empty string.
                string oldObjectString = string.Empty;
                if (existingCustomerContact != null)
                {
                    oldObjectString = CustomerContactUtility.Serialize(existingCustomerContact);
                }

                string newObjectString = CustomerContactUtility.Serialize(this);
                // Ordinal string comparison of the two serialized forms.
                return newObjectString.Equals(oldObjectString);
            }
            catch (Exception exception)
            {
                // Any failure is logged and the contacts are treated as unequal.
                CustomerContact.Logger.Error("Unexpected exception occurred while comparing existing Customer Contact with the new Customer Contact", exception);
            }

            // Reached only after an exception.
            return false;
        }
    }
}
