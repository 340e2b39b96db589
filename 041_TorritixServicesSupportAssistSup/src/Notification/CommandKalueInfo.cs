/*
 * Holds one key and value that GetValueFromCommand split from a command-line argument.
 */
using System.ComponentModel;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Notification
{
    public class CommandKalueInfo
    {
        [DefaultValue("")]
        public string Key { get; set; }

        [DefaultValue("")]
        public string Value { get; set; }
    }
}
