namespace Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities
{
    using Torritix.Services.SupportAssist.UtilityFiles;

    /// <summary>
    /// A message's pair of MessageID (the handler that takes it) and Command (its method).
    /// </summary>
    public interface ICommandMapping
    {
        string Command { get; set; }

        string MessageID { get; set; }
    }

    /// <summary>
    /// The header of a message: who sends it, from where, to where, and its pair.
    /// </summary>
    public interface IInitMessageStructure
    {
        ClientSource Client { get; set; }

        ClientSource Source { get; set; }

        ClientSource Target { get; set; }

        string MessageID { get; set; }

        string Command { get; set; }
    }
}
