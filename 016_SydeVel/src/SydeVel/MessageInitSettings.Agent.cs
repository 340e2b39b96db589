/*
 * Keeps the client's settings in a mailbox agent and moves them between three forms: a JSON
 * message body (parseSettings), an array of texts aligned by index with settingNames (settingTexts
 * and settingsOfTexts), and app-state entries named appStateKeyPrefix plus the setting name. The
 * agent starts from DefaultSettings and handles one message at a time. It passes the current
 * record from one Loop call to the next instead of keeping it in a field. A load replaces the
 * record from app-state, while a set replaces it, stores it and applies locale and proxy to the
 * engine. A failing message is logged and the agent goes on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FSharp.Data;
using FSharp.Data.Runtime.BaseTypes;
using FSharpx.Control;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using InitSettingsRecord = SydeVel.MessageTypeHelpers.Validated.Incoming.Init.Settings;

namespace SydeVel
{
    /// <summary>
    /// The client's settings (those of the Init ack and of PcDrSettings Set): read from the message,
    /// kept by the settings agent, stored in the engine's app-state and applied to the engine
    /// (language and proxy).
    /// </summary>
    public static partial class MessageInitSettings
    {
        /// <summary>Whether the user opted in to uploads and downloads (None: not told).</summary>
        [Serializable]
        public sealed class UploadDownloadSettings
        {
            public UploadDownloadSettings(FSharpOption<bool> optInUploads, FSharpOption<bool> optInDownloads)
            {
                OptInUploads = optInUploads;
                OptInDownloads = optInDownloads;
            }

            /// <summary>
            /// Filled in Loop through toOption, so None means the setting is NotSpecified in the
            /// agent's record, which is not the same as Some(false).
            /// </summary>
            public FSharpOption<bool> OptInUploads { get; }
            public FSharpOption<bool> OptInDownloads { get; }
        }

        /// <summary>
        /// The agent's message union: each nested case passes its fixed tag to the base
        /// constructor, and the New factories return the base type so any case can be sent to the
        /// same agent.
        /// </summary>
        [Serializable]
        public abstract class InitSettingsData
        {
            internal InitSettingsData(int tag) { Tag = tag; }
            /// <summary>0 InitSettings, 1 GetUploadDownloadSetting, 2 GetSettings, 3 SetSettings.</summary>
            public int Tag { get; }
            public static InitSettingsData NewInitSettings(PhobosInterface.IPhobos item) => new InitSettings(item);
            public static InitSettingsData NewGetUploadDownloadSetting(FSharpAsyncReplyChannel<UploadDownloadSettings> item) => new GetUploadDownloadSetting(item);
            public static InitSettingsData NewGetSettings(FSharpAsyncReplyChannel<InitSettingsRecord> item) => new GetSettings(item);
            public static InitSettingsData NewSetSettings(InitSettingsRecord item1, PhobosInterface.IPhobos item2) => new SetSettings(item1, item2);

            /// <summary>Loads the stored settings from the engine's app-state.</summary>
            public sealed class InitSettings : InitSettingsData { internal InitSettings(PhobosInterface.IPhobos item) : base(0) { Item = item; } public PhobosInterface.IPhobos Item { get; } }
            /// <summary>
            /// Loop answers on this channel from the current record's Upload and Download and
            /// leaves the record as it is.
            /// </summary>
            public sealed class GetUploadDownloadSetting : InitSettingsData { internal GetUploadDownloadSetting(FSharpAsyncReplyChannel<UploadDownloadSettings> item) : base(1) { Item = item; } public FSharpAsyncReplyChannel<UploadDownloadSettings> Item { get; } }
            /// <summary>
            /// Replies with the record object the agent currently holds; the state does not change.
            /// </summary>
            public sealed class GetSettings : InitSettingsData { internal GetSettings(FSharpAsyncReplyChannel<InitSettingsRecord> item) : base(2) { Item = item; } public FSharpAsyncReplyChannel<InitSettingsRecord> Item { get; } }
            /// <summary>Keeps, stores and applies the settings.</summary>
            public sealed class SetSettings : InitSettingsData
            {
                /// <summary>
                /// Item2 is the engine used both to store the record in app-state and to apply it.
                /// </summary>
                internal SetSettings(InitSettingsRecord item1, PhobosInterface.IPhobos item2) : base(3) { Item1 = item1; Item2 = item2; }
                public InitSettingsRecord Item1 { get; }
                public PhobosInterface.IPhobos Item2 { get; }
            }
        }

        /// <summary>The JSON names of the settings, in the order of the Settings record.</summary>
        internal static readonly string[] settingNames =
        {
            "Context", "Locale", "ProxyType", "ProxyPort", "ProxyURL", "ProxyUser", "ProxyPassword", "Upload", "Download",
            "NotificationLow", "NotificationMedium", "NotificationHigh", "Entitlement", "DailySyncTime"
        };

        /// <summary>
        /// Each setting is stored under this prefix followed by its JSON name, for example
        /// "zenrilin.settings.Locale".
        /// </summary>
        internal const string appStateKeyPrefix = "zenrilin.settings.";

        public static AutoCancelAgent<InitSettingsData> createInitSettingsMBP()
        {
            // The agent's first state is DefaultSettings; it lasts until an InitSettings or
            // SetSettings message replaces it.
            return AutoCancelAgent<InitSettingsData>.Start(FSharpFunc<FSharpMailboxProcessor<InitSettingsData>, FSharpAsync<Unit>>.FromConverter(inbox => Loop(inbox, DefaultSettings)));
        }

        /// <summary>
        /// Receives one message, works out the next record and then calls itself with it, so
        /// messages are handled in arrival order and each sees the record left by the one before.
        /// </summary>
        private static FSharpAsync<Unit> Loop(FSharpMailboxProcessor<InitSettingsData> inbox, InitSettingsRecord settings)
        {
            // The null timeout is F#'s None, so Receive waits for a message without limit.
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(inbox.Receive(null), FSharpFunc<InitSettingsData, FSharpAsync<Unit>>.FromConverter(msg =>
            {
                // Starts as the current record, so the Get cases and any failure leave the state
                // unchanged.
                InitSettingsRecord next = settings;
                try
                {
                    switch (msg)
                    {
                        case InitSettingsData.InitSettings init:
                            // If load throws, next is not assigned and the agent keeps its
                            // previous record.
                            next = load(init.Item);
                            Logger.Log.Info("Settings loaded from app-state");
                            break;
                        case InitSettingsData.GetUploadDownloadSetting get:
                            get.Item.Reply(new UploadDownloadSettings(toOption(settings.Upload), toOption(settings.Download)));
                            break;
                        case InitSettingsData.GetSettings get:
                            get.Item.Reply(settings);
                            break;
                        case InitSettingsData.SetSettings set:
                            // Assigned before store and apply, so the agent holds the new record
                            // even when either call throws; store runs first, so when it throws,
                            // apply is not reached.
                            next = set.Item1;
                            store(set.Item1, set.Item2);
                            apply(set.Item1, set.Item2);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and not rethrown, so one failing message does not stop
                    // the agent.
                    Logger.Log.Error(ex, "InitSettingsRecord request failed");
                }
                return Loop(inbox, next);
            }));
        }

        /// <summary>
        /// Only the Value case becomes Some; NotSpecified and any other case become null, which is
        /// F#'s None.
        /// </summary>
        private static FSharpOption<T> toOption<T>(JsonHelper.JsonSetting<T> setting) =>
            setting is JsonHelper.JsonSetting<T>.Value value ? FSharpOption<T>.Some(value.Item) : null;

        /// <summary>The settings as (JSON name, stored text), unset ones as null.</summary>
        internal static string[] settingTexts(InitSettingsRecord s)
        {
            // Converts with the invariant culture, so 8080 becomes "8080" and true becomes "True",
            // which the flag entries below lower to "true".
            string text<T>(JsonHelper.JsonSetting<T> setting) => setting is JsonHelper.JsonSetting<T>.Value value ? Convert.ToString(value.Item, CultureInfo.InvariantCulture) : null;
            // The order must match settingNames, because store pairs each text with the name at
            // the same index; ProxyType is written with its ToString, "Manual" or "Direct".
            return new[]
            {
                text(s.Context), text(s.Locale), s.ProxyType is JsonHelper.JsonSetting<MessageTypeHelpers.MessageProxyType>.Value proxy ? proxy.Item.ToString() : null,
                text(s.ProxyPort), text(s.ProxyURL), text(s.ProxyUser), text(s.ProxyPassword), text(s.Upload)?.ToLowerInvariant(), text(s.Download)?.ToLowerInvariant(),
                text(s.NotificationLow)?.ToLowerInvariant(), text(s.NotificationMedium)?.ToLowerInvariant(), text(s.NotificationHigh)?.ToLowerInvariant(),
                text(s.Entitlement), text(s.DailySyncTime)
            };
        }

        /// <summary>InitSettingsRecord from their texts (in the order of settingNames); a missing or unreadable one is NotSpecified.</summary>
        internal static InitSettingsRecord settingsOfTexts(Func<string, string> textOf)
        {
            // Null text means the name was absent and gives NotSpecified; any other string becomes
            // a Value as it stands.
            JsonHelper.JsonSetting<string> str(string name) => textOf(name) is string t ? JsonHelper.JsonSetting<string>.NewValue(t) : JsonHelper.JsonSetting<string>.NotSpecified;
            // bool.TryParse accepts "true" or "True" but not "1" or "yes"; null or unreadable text
            // gives NotSpecified.
            JsonHelper.JsonSetting<bool> flag(string name) => bool.TryParse(textOf(name), out bool b) ? JsonHelper.JsonSetting<bool>.NewValue(b) : JsonHelper.JsonSetting<bool>.NotSpecified;
            // Invariant integers only: "8080" gives 8080, while "80.5", "abc" or a value past the
            // int range gives NotSpecified.
            JsonHelper.JsonSetting<int> number(string name) => int.TryParse(textOf(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? JsonHelper.JsonSetting<int>.NewValue(i) : JsonHelper.JsonSetting<int>.NotSpecified;
            // Only a Choice1Of2 result counts as a proxy type; anything else leaves ProxyType
            // NotSpecified.
            var proxyType = MessageTypeHelpers.parseMessageProxyType(textOf("ProxyType"));
            // The record's constructor is positional, so the arguments follow settingNames order.
            return new InitSettingsRecord(str("Context"), str("Locale"),
                proxyType is FSharpChoice<MessageTypeHelpers.MessageProxyType, MessageErrorDetails.FullErrorDetails>.Choice1Of2 parsed
                    ? JsonHelper.JsonSetting<MessageTypeHelpers.MessageProxyType>.NewValue(parsed.Item) : JsonHelper.JsonSetting<MessageTypeHelpers.MessageProxyType>.NotSpecified,
                number("ProxyPort"), str("ProxyURL"), str("ProxyUser"), str("ProxyPassword"), flag("Upload"), flag("Download"),
                flag("NotificationLow"), flag("NotificationMedium"), flag("NotificationHigh"), str("Entitlement"), str("DailySyncTime"));
        }

        /// <summary>The settings a message body carries (absent properties are NotSpecified).</summary>
        public static InitSettingsRecord parseSettings(IJsonDocument message)
        {
            // A null message, or a property missing from it, yields null text and so a
            // NotSpecified setting.
            string textOf(string name) => message == null ? null : FSharp.Data.Runtime.JsonRuntime.ConvertString("", FSharp.Data.Runtime.JsonRuntime.TryGetPropertyUnpacked(message, name))?.Value;
            return settingsOfTexts(textOf);
        }

        private static InitSettingsRecord load(PhobosInterface.IPhobos phobos)
        {
            // Queries all fourteen prefixed keys in one call, drops entries whose value is None
            // and keys the rest by their full key.
            var stored = phobos.AppStateDatastoreEntryQuery(settingNames.Select(n => appStateKeyPrefix + n).ToList())
                .Where(kv => kv.Item2 != null).ToDictionary(kv => kv.Item1, kv => kv.Item2.Value);
            // A key the query did not return gives null text and so a NotSpecified setting.
            return settingsOfTexts(name => stored.TryGetValue(appStateKeyPrefix + name, out string v) ? v : null);
        }

        private static void store(InitSettingsRecord settings, PhobosInterface.IPhobos phobos)
        {
            string[] texts = settingTexts(settings);
            // Writes only the settings that have text; a record with Locale "en-US" and nothing
            // else adds the Locale key only.
            phobos.AppStateDatastoreEntryAdd(settingNames.Select((n, i) => Tuple.Create(appStateKeyPrefix + n, texts[i])).Where(kv => kv.Item2 != null).ToList());
            // Removes the keys of unset settings, so app-state follows the record and a later load
            // reads them back as NotSpecified.
            phobos.AppStateDatastoreEntryRemove(settingNames.Where((n, i) => texts[i] == null).Select(n => appStateKeyPrefix + n).ToList());
        }

        /// <summary>Stores the settings in the engine's app-state and applies them to the engine.</summary>
        internal static void storeAndApply(InitSettingsRecord settings, PhobosInterface.IPhobos phobos)
        {
            // Same steps as a SetSettings message, but the agent's record is not changed.
            store(settings, phobos);
            apply(settings, phobos);
        }

        /// <summary>The language and the proxy go to the engine.</summary>
        private static void apply(InitSettingsRecord settings, PhobosInterface.IPhobos phobos)
        {
            // An unset locale leaves the engine's language alone; SetLanguage's result is only
            // logged.
            if (toOption(settings.Locale) is FSharpOption<string> locale)
            {
                Logger.Log.Info("Setting the engine language to '{0}': {1}", locale.Value, phobos.SetLanguage(locale.Value));
            }
            // An unset ProxyType leaves the engine's proxy alone, even if URL or port are set.
            if (toOption(settings.ProxyType) is FSharpOption<MessageTypeHelpers.MessageProxyType> proxyType)
            {
                // Tag 0 is Manual; every other tag, Direct included, takes the else branch.
                if (proxyType.Value.Tag == 0)
                {
                    FSharpOption<int> port = toOption(settings.ProxyPort);
                    // An unset or negative port is passed as None, which keeps the uint cast from
                    // wrapping; -1 gives None and 8080 gives Some 8080u.
                    phobos.SetProxySettings(PhobosInterface.ProxyType.Manual, FSharpOption<PhobosInterface.ProxySettings>.Some(new PhobosInterface.ProxySettings(
                        toOption(settings.ProxyURL), toOption(settings.ProxyPassword), port == null || port.Value < 0 ? null : FSharpOption<uint>.Some((uint)port.Value), toOption(settings.ProxyUser))));
                }
                else
                {
                    // No proxy settings are passed with NoProxy, so URL, user and password are
                    // ignored.
                    phobos.SetProxySettings(PhobosInterface.ProxyType.NoProxy, null);
                }
            }
        }
    }
}
