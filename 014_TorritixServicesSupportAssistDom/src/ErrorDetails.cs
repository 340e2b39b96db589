/*
 * Error record with a number as text, a description, a numeric code and a Recovery flag.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    public class ErrorDetails
    {
        public string ErrorNumber { get; set; }

        public string Description { get; set; }

        public int Code { get; set; }

        public bool Recovery { get; set; }
    }
}
