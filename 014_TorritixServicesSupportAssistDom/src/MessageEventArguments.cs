using System;

namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// Hold UI message model
    /// </summary>
    public class MessageEventArguments : EventArgs
    {
        /// <summary>
        /// Get/ set Message model
        /// </summary>
        public BaseModel Message
        {
            get;
            // Public setter lets handlers replace the message after construction.
            set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Model</param>
        public MessageEventArguments(BaseModel message)
        {
            // Stored as given with no null check, so handlers may receive a null Message.
            Message = message;
        }
    }
}
