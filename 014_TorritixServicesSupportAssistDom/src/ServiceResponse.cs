using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// Response from service.
    /// </summary>
    public class ServiceResponse
    {
        /// <summary>
        /// Success/Failure of MyAccount Registration.
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Error message in case of failure response.
        /// </summary>
        public MyAccountCreateErrors ErrorMessage { get; set; }

        /// <summary>
        /// GUID returned if invent call is successful.
        /// </summary>
        public string Id { get; set; }

    }
}
