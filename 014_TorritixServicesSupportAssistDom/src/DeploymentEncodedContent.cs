/*
 * Wraps a single encoded deployment payload as one settable string.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    public class DeploymentEncodedContent
    {
        public string EncodedData { get; set; }
    }
}
