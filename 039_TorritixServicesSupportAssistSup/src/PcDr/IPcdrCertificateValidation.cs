using System.IO.Pipes;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr
{
    /// <summary>
    /// The interface contract for certificate validation
    /// </summary>
    public interface IPcdrCertificateValidation
    {
        /// <summary>
        /// Checks certificate.
        /// </summary>
        /// <param name="pipeStream">The pipe stream.</param>
        /// <param name="hashCode">The hash code.</param>
        /// <returns></returns>
        bool IsValidCertificate(NamedPipeClientStream pipeStream, string hashCode);
    }
}
