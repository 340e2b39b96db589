/*
 * Plain country entry with a code, a description and address-format settings: whether it has
 * states, its number of address lines, validation and required lines.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    public class Country
    {
        public string Code { get; set; }

        public string Description { get; set; }

        public bool HasStates { get; set; }

        public int AddressLines { get; set; }

        public bool AddressValidation { get; set; }

        public string LinesRequired { get; set; }
    }
}
