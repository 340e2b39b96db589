/*
 * Gives the consumer build its key-code XML file name through the GetFileName hook of
 * KeyCodeConverterBase. All other conversion behaviour is inherited.
 */
namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    using System;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Torritix.Services.SupportAssist.Logger;

    /// <summary>
    /// Convert KeyCode to Tag
    /// </summary>
    public class ConsumerKeyCodeConverter : KeyCodeConverterBase
    {
        /// <summary>
        /// Get FileName
        /// </summary>
        internal override string GetFileName()
        {
            // This is a bare file name with no directory, so the caller decides where it is
            // resolved.
            return "AccessProvider.xml";
        }

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ConsumerKeyCodeConverter));
    }
}
