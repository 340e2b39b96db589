/*
 * Pairs an email address with a refresh token in one plain object.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    public class Email
    {
        public string RefreshToken { get; set; }

        public string EmailId { get; set; }
    }
}
