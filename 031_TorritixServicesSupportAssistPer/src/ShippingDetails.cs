/*
 * Stores one shipping address record with its modification time. The record holds a company name,
 * three address lines, city, state code and description, country code, Zip, Cnpj and Ie.
 * ShippingDetailsMap maps every property to a column of the same name and adds no relationships.
 */
using FluentNHibernate.Mapping;
using System;
using System.Linq;

namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    [Serializable]
    public class ShippingDetails : ISupportAssistIoTEntity
    {
        public virtual int Id { get; protected set; }
        public virtual string CompanyName { get; set; }
        public virtual string Address1 { get; set; }
        public virtual string Address2 { get; set; }
        public virtual string Address3 { get; set; }
        public virtual string City { get; set; }
        /// <summary>
        /// StateCode and StateDescription are stored separately, and nothing ties the description
        /// to the code.
        /// </summary>
        public virtual string StateCode { get; set; }
        public virtual string StateDescription { get; set; }
        public virtual string CountryCode { get; set; }
        public virtual string Zip { get; set; }
        /// <summary>
        /// Cnpj and Ie are plain strings with no format check in this class.
        /// </summary>
        public virtual string Cnpj { get; set; }
        public virtual string Ie { get; set; }
        public virtual DateTime ModifiedTime { get; set; }
        	/// <summary>
        	/// ModifiedTime and ModifiedTimeUnixFormat are two independent columns. Setting one
        	/// leaves the other unchanged.
        	/// </summary>
        	public virtual long ModifiedTimeUnixFormat { get; set; }
    }

    /// <summary>
    /// The map class for the ShippingDetails class
    /// </summary>
    public class ShippingDetailsMap : ClassMap<ShippingDetails>
    {
        public ShippingDetailsMap()
        {
            this.Id(x => x.Id);
            this.Map(x => x.CompanyName);
            this.Map(x => x.Address1);
            this.Map(x => x.Address2);
            this.Map(x => x.Address3);
            this.Map(x => x.City);
            this.Map(x => x.StateCode);
            this.Map(x => x.StateDescription);
            this.Map(x => x.CountryCode);
            this.Map(x => x.Zip);
            this.Map(x => x.Cnpj);
            this.Map(x => x.Ie);
            this.Map(x => x.ModifiedTime);
            this.Map(x => x.ModifiedTimeUnixFormat);
        }
    }
}
