using Torritix.Services.SupportAssist.UtilityFiles;
using System.Linq;

namespace Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities
{
    /// <summary>
    /// This class pairs a command name with a message identifier. The parameterless constructor
    /// leaves both properties null, so whatever populates the table must set them.
    /// </summary>
    public class CommandMapping: ICommandMapping
    {
        /// <summary>
        /// Gets or sets the command we get from the Launcher Process message.
        /// </summary>
        /// <value>
        /// Commands
        /// </value>
        public string Command { get; set; }

        /// <summary>
        /// Gets or sets the message identifier.
        /// </summary>
        /// <value>
        /// The message identifier.
        /// </value>
        public string MessageID { get; set; }

        public CommandMapping()
        {

        }
    }
    /// <summary>
    /// This is the header of a message: who sent it, where it came from, where it is going, plus
    /// its identifier and command. Every field defaults to its type's default value.
    /// </summary>
    public class InitMessageStructure : IInitMessageStructure
    {
        /// <summary>
        /// Gets or sets the client.
        /// </summary>
        /// <value>
        /// The client.
        /// </value>
        public ClientSource Client { get; set; }
        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        public ClientSource Source { get; set; }
        /// <summary>
        /// Gets or sets the target.
        /// </summary>
        /// <value>
        /// The target.
        /// </value>
        public ClientSource Target { get; set; }
        /// <summary>
        /// Gets or sets the message identifier.
        /// </summary>
        /// <value>
        /// The message identifier.
        /// </value>
        public string MessageID { get; set; }
        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        public string Command { get; set; }
    }
    /// <summary>
    /// This class describes the outcome of an operation. Status starts as true, so a freshly
    /// created instance reads as success until code sets it to false. FailureCode defaults to 0 and
    /// ErrorDetails to null.
    /// </summary>
    public class FailureCodeDetails
    {
        public int FailureCode { get; set; }

        public string ErrorDetails { get; set; }

        /// <summary>
        /// Because of this initializer, an instance created without setting Status still reports
        /// true.
        /// </summary>
        public bool Status { get; set; } = true;
    }
}
