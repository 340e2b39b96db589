namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// The JSON message envelope passed between the UI, the agent service and its handlers:
    /// { "MetaData": ..., "MessageHeader": ..., "MessageDetails": [...] }.
    /// </summary>
    public class BaseModel
    {
        public MetaData MetaData { get; set; }

        public MessageHeader MessageHeader { get; set; }

        public List<MessageDetails> MessageDetails { get; set; }

        /// <summary>
        /// The message as JSON, for the logs.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
