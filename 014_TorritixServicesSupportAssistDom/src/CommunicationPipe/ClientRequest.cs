/*
 * Carries one pipe request: a request type and its key/value arguments, plus a Response list of
 * the same pairs for the reply.
 */
namespace Torritix.Services.SupportAssist.CommunicationPipe
{
    public sealed class ClientRequest
    {
        public string RequestType { get; set; }

        public System.Collections.Generic.List<Arguments> RequestArguments { get; set; }

        public System.Collections.Generic.List<Arguments> Response { get; set; }
    }

    public sealed class Arguments
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
