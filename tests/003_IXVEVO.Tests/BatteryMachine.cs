/*
 * Builds a private machine for the battery tests under one temp folder. The first read of Root
 * points ProgramData, ProgramFiles, MONO_REGISTRY_PATH and WMI_REPOSITORY at subfolders there and
 * injects the client configuration. Wmi then rewrites the WMI repository file from rows built with
 * Row. The environment variables are process-wide and all tests share the single wmi.xml, so the
 * assembly turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.TouchpointAnalyticsClient.Battery.Tests
{
    /// <summary>
    /// A machine of the test's own making: data folders and registry in a temp folder, a WMI repository file the
    /// test writes, and the client configuration as the client holds it once it has arrived.
    /// </summary>
    public static class BatteryMachine
    {
        private static readonly object _lock = new object();
        /// <summary>
        /// Stays null until Root is first read; the lock keeps two concurrent first reads from
        /// creating two folders.
        /// </summary>
        private static string _root;

        public static string Root
        {
            get
            {
                lock (_lock)
                {
                    if (_root == null)
                    {
                        _root = Path.Combine(Path.GetTempPath(), "ta003-" + Guid.NewGuid().ToString("N"));
                        Directory.CreateDirectory(_root);
                        // Client code that reads these variables afterwards finds its data,
                        // registry and WMI repository inside the temp folder.
                        Environment.SetEnvironmentVariable("ProgramData", Path.Combine(_root, "data"));
                        Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(_root, "pf"));
                        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(_root, "registry"));
                        Environment.SetEnvironmentVariable("WMI_REPOSITORY", Path.Combine(_root, "wmi.xml"));
                        // Replaces the configuration singleton's JSON through reflection on its
                        // _jsonObject property. The one listed invalid battery id differs from the
                        // serial the monitor tests write.
                        typeof(TaConfigurationFile).GetProperty("_jsonObject").SetValue(TaConfigurationFile.Instance,
                            JObject.Parse("{ 'providers': { 'Battery': { 'invalidBatteryId': [ '00001 2000/01/31' ] } } }"));
                    }
                    return _root;
                }
            }
        }

        /// <summary>
        /// Writes the WMI repository: the given classes, each "namespace:class" with its instances' properties.
        /// </summary>
        public static void Wmi(params (string path, Dictionary<string, object>[] instances)[] classes)
        {
            // Case-insensitive, so root\WMI and ROOT\wmi share one namespace element.
            var byNamespace = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var (path, instances) in classes)
            {
                // path has the form namespace:class; a path with no colon throws at parts[1].
                string[] parts = path.Split(':');
                if (!byNamespace.TryGetValue(parts[0], out var list))
                    byNamespace[parts[0]] = list = new List<string>();
                var xml = new System.Text.StringBuilder($"<class name=\"{parts[1]}\">");
                foreach (var instance in instances)
                {
                    xml.Append("<instance>");
                    foreach (var property in instance)
                    {
                        // The XML type follows the runtime type: 30000 becomes uint32, true
                        // becomes boolean, and "BAT0" becomes string.
                        string type = property.Value is bool ? "boolean" : property.Value is int ? "uint32" : "string";
                        // Bools are written in lower case; every other value goes through ToString
                        // and XML escaping, so a null value throws.
                        string value = property.Value is bool b ? (b ? "true" : "false") : System.Security.SecurityElement.Escape(property.Value.ToString());
                        xml.Append($"<property name=\"{property.Key}\" type=\"{type}\">{value}</property>");
                    }
                    xml.Append("</instance>");
                }
                list.Add(xml.Append("</class>").ToString());
            }

            var repository = new System.Text.StringBuilder("<repository>");
            foreach (var ns in byNamespace)
                repository.Append($"<namespace name=\"{ns.Key}\">{string.Concat(ns.Value)}</namespace>");
            // Writing through Root makes sure setup has run. The whole file is replaced, so each
            // call describes the full repository; Battery's four root\WMI classes end up in one
            // namespace element.
            File.WriteAllText(Path.Combine(Root, "wmi.xml"), repository.Append("</repository>").ToString());
        }

        public static Dictionary<string, object> Row(params object[] nameValues)
        {
            var row = new Dictionary<string, object>();
            // Names and values alternate. A name that is not a string throws InvalidCastException,
            // and a repeated name keeps its last value.
            for (int i = 0; i < nameValues.Length; i += 2)
                row[(string)nameValues[i]] = nameValues[i + 1];
            return row;
        }
    }
}
