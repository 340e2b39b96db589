/*
 * Holds an address as plain text fields and lets callers copy it through IClone. No field is
 * checked or normalized here.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;

    /// <summary>
    /// Shipping address of a customer contact or a site.
    /// </summary>
    [Serializable]
    public class Address : IClone<Address>
    {
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string AddressLine4 { get; set; }
        public string City { get; set; }
        public string StateCode { get; set; }
        public string StateDecsription { get; set; }
        public string ZipOrPostalCode { get; set; }
        public string Country { get; set; }
        public string TimeZone { get; set; }
        public string Cnpj { get; set; }
        public string Ie { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. Since every field is an immutable string, setting
        /// a property on the copy leaves the original unchanged.
        /// </summary>
        public Address Clone()
        {
            return (Address)this.MemberwiseClone();
        }
    }
}
