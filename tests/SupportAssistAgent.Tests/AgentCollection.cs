using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistAgent.Tests
{
    /// <summary>
    /// One agent at a time: each listens on ports of its own, but the agent's first-run set-up writes
    /// under the machine's common data folder.
    /// </summary>
    [CollectionDefinition(Name)]
    public class AgentCollection
    {
        public const string Name = "agent";
    }
}
