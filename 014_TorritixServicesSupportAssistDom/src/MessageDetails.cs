/*
 * One parsed log line: its number, timestamp, entry text and level, all kept as strings.
 */
using System;

namespace Torritix.Services.SupportAssist.DomainModel
{
    public class MessageDetails
    {
        public string LineNo { get; set; }
        public string DateTime { get; set; }
        public string LogEntry { get; set; }
        public string Level { get; set; }
    }
}
