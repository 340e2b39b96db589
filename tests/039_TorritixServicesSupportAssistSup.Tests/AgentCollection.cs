using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Tests
{
    /// <summary>
    /// The agent's tests run one after the other: the SRE stand-in process is seen machine-wide.
    /// </summary>
    [CollectionDefinition(Name)]
    public class AgentCollection
    {
        public const string Name = "agent";
    }
}
