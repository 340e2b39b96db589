// Stand-in for the vendor update SDK's service shell (Torritix.Obviria.ServiceShell.Core): the faults the
// update client raises when the channel to the update service fails.
using System;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>The update service could not be reached or answered out of protocol.</summary>
    public class UnexpectedCommunicationException : Exception
    {
        public UnexpectedCommunicationException(string message) : base(message)
        {
        }
    }
}

namespace Torritix.Obviria.ServiceShell.Core.Channels
{
    /// <summary>The channel to the update service faulted.</summary>
    public class ChannelException : Exception
    {
        public ChannelException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
