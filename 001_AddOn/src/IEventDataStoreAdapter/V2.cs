using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;

namespace IEventDataStoreAdapter
{
    public static class V2
    {
        /// <summary>
        /// A tip logged with an alert.
        /// </summary>
        public sealed class AlertTipV2
        {
            public AlertTipV2(string tipId, string text)
            {
                TipId = tipId;
                Text = text;
            }

            public string TipId { get; }
            public string Text { get; }
        }

        /// <summary>
        /// One key/value detail of an alert.
        /// </summary>
        public sealed class AlertKeyValuesV2
        {
            public AlertKeyValuesV2(string key, string value)
            {
                Key = key;
                Value = value;
            }

            public string Key { get; }
            public string Value { get; }
        }

        /// <summary>
        /// An alert from the history, with its details and tips.
        /// </summary>
        public sealed class SystemAlertV2
        {
            public SystemAlertV2(string type, string guid, string title, string message, DateTime timeTriggered,
                IEnumerable<AlertKeyValuesV2> keyValues, IEnumerable<AlertTipV2> tips)
            {
                Type = type;
                Guid = guid;
                Title = title;
                Message = message;
                TimeTriggered = timeTriggered;
                KeyValues = keyValues;
                Tips = tips;
            }

            public string Type { get; }
            public string Guid { get; }
            public string Title { get; }
            public string Message { get; }
            public DateTime TimeTriggered { get; }
            public IEnumerable<AlertKeyValuesV2> KeyValues { get; }
            public IEnumerable<AlertTipV2> Tips { get; }
        }

        /// <summary>
        /// The history as V3/V4 add-ons read it: script runs and the alerts raised since a time.
        /// </summary>
        public interface IEventDataStoreAdapterV2
        {
            IEnumerable<V1.ScriptResultLogV1> GetScriptResultLog(FSharpOption<DateTime> fromTime, FSharpOption<DateTime> toTime, FSharpOption<int> limitResultsTo);
            IEnumerable<SystemAlertV2> GetSystemAlerts(DateTime since);
        }
    }
}
