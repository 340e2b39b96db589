/*
 * Defines two message envelope types. MessageHeader carries the id, command, status, error details
 * and free-form Message and Progress dictionaries. MetaData carries the sequence number, source
 * and target, version, message type and session signature.
 */
using Torritix.Services.SupportAssist.UtilityFiles;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.DomainModel
{
    public class MessageHeader
    {
        public string MessageID { get; set; }
        public bool Status { get; set; }
        public string Command { get; set; }
        public object ErrorDetails { get; set; }
        public Dictionary<string, object> Message { get; set; }
        public Dictionary<string, object> Progress { get; set; }
    }
    public class MetaData
    {
        public int SequenceNumber { get; set; }
        public ClientSource Source { get; set; }
        public ClientSource Target { get; set; }
        public string Version { get; set; }
        public MessageType MessageType { get; set; }
        public string SessionSignature { get; set; }
        /// <summary>
        /// BoolConverter handles reading and writing AckRequired in JSON in place of the default
        /// bool handling.
        /// </summary>
        [JsonConverter(typeof(BoolConverter))]
        public bool AckRequired { get; set; }
    }
}
