namespace Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities
{
    using System.IO;
    using System.Reflection;
    using System.Xml.Linq;

    /// <summary>
    /// Fills the command table from its data file (CommandTable.xml, shipped beside this assembly).
    /// The agent calls Load() once at its start, before any handler reads an entry.
    /// </summary>
    public static partial class CommandTable
    {
        /// <summary>
        /// Name of the data file beside this assembly.
        /// </summary>
        public const string FileName = "CommandTable.xml";

        /// <summary>
        /// Error numbers sent to the support web page when hardware diagnostics cannot run.
        /// </summary>
        public enum HardwareDiagsInformation
        {
            HardwareDiagsBlock = 106
        }

        /// <summary>
        /// Loads the table from the data file beside this assembly.
        /// </summary>
        public static void Load()
        {
            Load(Path.Combine(Path.GetDirectoryName(typeof(CommandTable).Assembly.Location), FileName));
        }

        /// <summary>
        /// Loads the table from the given file: each Entry element sets the entry of its Name to its
        /// MessageID and Command. A name the table does not hold is an error in the file.
        /// </summary>
        public static void Load(string path)
        {
            foreach (XElement entry in XDocument.Load(path).Root.Elements("Entry"))
            {
                string name = (string)entry.Attribute("Name") ?? string.Empty;
                PropertyInfo property = typeof(CommandTable).GetProperty(name, BindingFlags.Public | BindingFlags.Static);
                if (property == null || property.PropertyType != typeof(CommandMapping))
                {
                    throw new InvalidDataException(string.Format("{0}: the command table holds no entry named '{1}'", path, name));
                }

                property.SetValue(null, new CommandMapping { MessageID = (string)entry.Attribute("MessageID"), Command = (string)entry.Attribute("Command") });
            }
        }
    }
}
