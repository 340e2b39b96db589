using Torritix.Services.SupportAssist.SupportAssistUI.Utility;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Interfaces
{
    /// <summary>
    /// IMessageCallEventArg methods and properties will be defined here
    /// </summary>
    public interface IMessageCallventArguments
    {
        /// <summary>
        /// Gets or sets command
        /// </summary>
        UICommandMessage Command { get; set; }
    }
}
