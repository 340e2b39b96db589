using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using PhobosTelemetry;

namespace Scripts
{
    /// <summary>
    /// The diagnostics catalog shipped beside the program (Resources/scripts.xml): the scripts
    /// clients can run (their keys, recorded names and script XML) and the diagnostic categories.
    /// </summary>
    internal static class Catalog
    {
        internal static string path => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "scripts.xml");

        internal static XElement load()
        {
            try
            {
                return XDocument.Load(path).Root;
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex, "Could not read the diagnostics catalog {0}", path);
                return new XElement("diagnostics");
            }
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Scripts
    {
        /// <summary>The key of a diagnostic script (equal and ordered by its text).</summary>
        [Serializable]
        public sealed class ScriptKey : IEquatable<ScriptKey>, IComparable<ScriptKey>, IComparable, System.Collections.IStructuralComparable
        {
            public ScriptKey(string key) { Key = key; }
            public string Key { get; }
            public bool Equals(ScriptKey other) => other != null && string.Equals(Key, other.Key);
            public override bool Equals(object obj) => Equals(obj as ScriptKey);
            public override int GetHashCode() => Key == null ? 0 : Key.GetHashCode();
            public int CompareTo(ScriptKey other) => other == null ? 1 : string.CompareOrdinal(Key, other.Key);
            public int CompareTo(object obj) => CompareTo(obj as ScriptKey);
            public int CompareTo(object obj, System.Collections.IComparer comp) => CompareTo(obj as ScriptKey);
            public override string ToString() => Key;
        }

        /// <summary>The catalog's key for the text; None when the catalog has no such script.</summary>
        public static FSharpOption<ScriptKey> mapStrToScriptKey(string key) =>
            Catalog.load().Elements("script").Any(s => (string)s.Attribute("key") == key) ? FSharpOption<ScriptKey>.Some(new ScriptKey(key)) : null;

        public static FSharpOption<string> mapScriptKeyToStr(ScriptKey key) => key?.Key == null ? null : FSharpOption<string>.Some(key.Key);

        /// <summary>The key of the script the engine recorded under the name (or under the key itself).</summary>
        public static FSharpOption<string> mapScriptNameToScriptKey(string scriptName)
        {
            var script = Catalog.load().Elements("script").FirstOrDefault(s => (string)s.Attribute("name") == scriptName || (string)s.Attribute("key") == scriptName);
            return script == null ? null : FSharpOption<string>.Some((string)script.Attribute("key"));
        }

        /// <summary>The script XML for the engine of the script with the key; None for an unknown key.</summary>
        public static FSharpOption<string> scriptXmlOfKey(string key, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
        {
            var provider = buildAllScriptProviders(telemetrySend).FirstOrDefault(p => p.Key == key);
            return provider == null ? null : FSharpOption<string>.Some(provider.ScriptXml);
        }

        /// <summary>A provider (key and script XML) for each script of the catalog; a script without XML is reported and left out.</summary>
        public static FSharpList<PhobosInterface.ScriptProvider> buildAllScriptProviders(FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
        {
            var providers = Catalog.load().Elements("script").Select(s =>
            {
                string key = (string)s.Attribute("key");
                XElement xml = s.Elements().FirstOrDefault();
                if (xml == null)
                {
                    Logger.Log.Warn("Script {0} has no script XML", key);
                    telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushClientEvent(Tuple.Create("failure_script_provider", FSharpOption<string>.Some(key), (FSharpOption<string>)null)));
                    return null;
                }
                return new PhobosInterface.ScriptProvider(key, xml.ToString(SaveOptions.DisableFormatting));
            }).Where(p => p != null);
            return ListModule.OfSeq(providers);
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Categories
    {
        /// <summary>The scripts that test the devices with a capability.</summary>
        [Serializable]
        public sealed class DeviceCapabilitySupportedScripts
        {
            public DeviceCapabilitySupportedScripts(string capability, FSharpList<Scripts.ScriptKey> scriptKeys)
            {
                this.capability = capability;
                this.scriptKeys = scriptKeys;
            }

            internal readonly string capability;
            internal readonly FSharpList<Scripts.ScriptKey> scriptKeys;
            public string Capability => capability;
            public FSharpList<Scripts.ScriptKey> ScriptKeys => scriptKeys;
        }

        /// <summary>A diagnostic category: its id, its default name, the string id of its localized name and its scripts by capability.</summary>
        [Serializable]
        public sealed class DiagCategory
        {
            public DiagCategory(string categoryId, string categoryDesc, string categoryKey, FSharpList<DeviceCapabilitySupportedScripts> capabilityScripts)
            {
                this.categoryId = categoryId;
                this.categoryDesc = categoryDesc;
                this.categoryKey = categoryKey;
                this.capabilityScripts = capabilityScripts;
            }

            internal readonly string categoryId;
            internal readonly string categoryDesc;
            internal readonly string categoryKey;
            internal readonly FSharpList<DeviceCapabilitySupportedScripts> capabilityScripts;
            public string CategoryId => categoryId;
            public string CategoryDesc => categoryDesc;
            public string CategoryKey => categoryKey;
            public FSharpList<DeviceCapabilitySupportedScripts> CapabilityScripts => capabilityScripts;
        }

        public static FSharpList<DiagCategory> buildDiagCategories()
        {
            return ListModule.OfSeq(Catalog.load().Elements("category").Select(c => new DiagCategory(
                (string)c.Attribute("id"), (string)c.Attribute("description"), (string)c.Attribute("stringId"),
                ListModule.OfSeq(c.Elements("capability").Select(cap => new DeviceCapabilitySupportedScripts((string)cap.Attribute("name"),
                    ListModule.OfSeq(((string)cap.Attribute("scripts") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(k => new Scripts.ScriptKey(k)))))))));
        }
    }
}
