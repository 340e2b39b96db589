namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    using System.Collections.Generic;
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
                // Rewrites the caller's ShippingAddress.Country in place, replacing every ':' with
                // '-' before serializing; the change stays on the object after the call. A null
                // customerContact throws here and ends up as an empty string.
                if (customerContact.ShippingAddress != null && customerContact.ShippingAddress.Country != null)
                {
                    customerContact.ShippingAddress.Country = customerContact.ShippingAddress.Country.Replace(":", "-");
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
                if (deSerializeObject.ShippingAddress != null && deSerializeObject.ShippingAddress.Country != null)
                {
                    // Reverses the serialize step by turning every '-' back into ':', including
                    // any '-' that was in the country beforehand.
                    deSerializeObject.ShippingAddress.Country = deSerializeObject.ShippingAddress.Country.Replace("-", ":");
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
                // The list overloads do no ':' replacement on Country, unlike the single-contact
                // methods.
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
