namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using Torritix.Services.SupportAssist.Logger;
    /// <summary>
    /// Failures never throw out of these methods. They are logged, and then serialize returns an
    /// empty string and deserialize returns null.
    /// </summary>
    public static class CustomerContactUtility
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CustomerContactUtility), string.Empty);

        /// <summary>
        /// Method used to serialize customer contact
        /// </summary>
        /// <param name="customerContact">The Customer contact</param>
        /// <returns>The Customer contact</returns>
        public static string Serialize(CustomerContact customerContact)
        {
            try
            {
                // The Country is written as it is: a ':' was once written as '-', which no read
                // could tell from a '-' in the name. A null customerContact ends up as an empty
                // string.
                if (customerContact == null)
                {
                    throw new ArgumentNullException(nameof(customerContact));
                }

                return SerializeDeserializeUtility<CustomerContact>.Serialize(customerContact);
            }
            catch (Exception e)
            {
                Logger.Error("Unable to serialize the Customer Contact object", e);
            }

            return string.Empty;
        }

        /// <summary>
        /// Method used to deserialize customer contact
        /// </summary>
        /// <param name="value">The Serialized string</param>
        /// <returns>CustomerContact object</returns>
        public static CustomerContact DeSerialize(string value)
        {
            try
            {
                CustomerContact deSerializeObject = SerializeDeserializeUtility<CustomerContact>.DeSerialize(value);
                if (deSerializeObject.ShippingAddress != null && deSerializeObject.ShippingAddress.Country != null && !deSerializeObject.ShippingAddress.Country.Contains(":"))
                {
                    // Reads the older stored form, where the ':' after the numeric code was
                    // written as '-' ("67-India" for "67:India"); a '-' in the name stays.
                    deSerializeObject.ShippingAddress.Country = Regex.Replace(deSerializeObject.ShippingAddress.Country, @"^(\d+)-", "$1:");
                }

                return deSerializeObject;
            }
            catch (Exception e)
            {
                Logger.Error("Unable to deserialize the Customer Contact object", e);
            }

            return null;
        }

        /// <summary>
        /// Method used to serialize customer contact
        /// </summary>
        /// <param name="customerContact">The Customer contact</param>
        /// <returns>The Customer contact</returns>
        public static string Serialize(List<CustomerContact> customerContact)
        {
            try
            {
                // The list overloads do not read the older '-' form of Country, unlike the
                // single-contact methods.
                return SerializeDeserializeUtility<List<CustomerContact>>.Serialize(customerContact);
            }
            catch (Exception e)
            {
                Logger.Error("Unable to serialize the Customer Contact object", e);
            }

            return string.Empty;
        }

        /// <summary>
        /// Method used to deserialize customer contact
        /// </summary>
        /// <param name="value">The Serialized string</param>
        /// <returns>List of CustomerContact object</returns>
        public static List<CustomerContact> DeSerializeCollection(string value)
        {
            try
            {
                return SerializeDeserializeUtility<List<CustomerContact>>.DeSerialize(value);
            }
            catch (Exception e)
            {
                Logger.Error("Unable to deserialize the Customer Contact object", e);
            }

            return null;
        }
    }
}
