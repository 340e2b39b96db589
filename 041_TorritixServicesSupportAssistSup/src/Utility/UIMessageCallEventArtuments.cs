/*
 * Packs a UI command and an optional text message into event data that derives from EventArgs and
 * implements the message-call interface.
 */
using System;
using Torritix.Services.SupportAssist.SupportAssistUI.Interfaces;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    public class UIMessageCallEventArtuments : EventArgs, IMessageCallventArguments
    {
        public UICommandMessage Command
        {
            get;
            set;
        }
        public string Message
        {
            get;
            set;
        }

        /// <summary>
        /// Chains to the two-argument constructor with an empty string, so Message starts non-null
        /// here, while the other constructor stores whatever message it is given, null included.
        /// </summary>
        public UIMessageCallEventArtuments(UICommandMessage messageCommand)
            : this(messageCommand, string.Empty)
        {

        }
        public UIMessageCallEventArtuments(UICommandMessage messageCommand, string message)
        {
            this.Command = messageCommand;
            this.Message = message;
        }
    }
}
