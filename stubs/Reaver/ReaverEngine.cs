// Stand-in for the native diagnostics engine "reaver". It answers from a description file (XML)
// named by the REAVER_DESCRIPTION environment variable: settings, locale and strings, the device
// tree found by enumeration, alerts, realtime device changes, recorded system changes and the
// scripts it can run (their progress steps and test results go to the registered observers).
// Executables are started as the current user; elevation is not available here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace reaver
{
    public static class ReaverFactory
    {
        public const string DescriptionSetting = "REAVER_DESCRIPTION";

        public static IReaver create()
        {
            string path = Environment.GetEnvironmentVariable(DescriptionSetting);
            XElement root = !string.IsNullOrEmpty(path) && File.Exists(path) ? XDocument.Load(path).Root : new XElement("reaver");
            return new ReaverEngine(root);
        }
    }

    internal sealed class ReaverEngine : IReaver
    {
        private readonly XElement root;
        private readonly object gate = new object();
        private readonly List<IEnumerationObserver> enumerationObservers = new List<IEnumerationObserver>();
        private readonly List<IScriptObserver> scriptObservers = new List<IScriptObserver>();
        private readonly List<Action> pendingRealtime = new List<Action>();
        private readonly List<string[]> appenders = new List<string[]>();
        private string language;
        private XElement treeSource;
        private Device tree;
        private Guid? systemInfoGuid;
        private bool realtimeStarted, realtimePaused, closed, scriptBusy, abortRequested;
        private uint clientProcessId;

        internal ReaverEngine(XElement root)
        {
            this.root = root;
            language = (string)root.Element("locale")?.Attribute("language") ?? "en";
        }

        private static string Attr(XElement e, string name, string fallback = "") => (string)e?.Attribute(name) ?? fallback;

        public Common.optionalString setting(string basename, string key)
        {
            var found = root.Elements("setting").FirstOrDefault(s => Attr(s, "basename") == basename && Attr(s, "key") == key);
            return found == null ? Common.optionalString.none() : Common.optionalString.makeOptional(Attr(found, "value"));
        }

        public ILocale locale() => new Locale(language, Attr(root.Element("locale"), "customer"), Attr(root.Element("locale"), "variant"));

        public bool setLocale(string language)
        {
            if (string.IsNullOrEmpty(language)) return false;
            this.language = language;
            return true;
        }

        /// <summary>The string in the current language, else one given for no language.</summary>
        public Common.optionalString localizedString(string stringId, bool percentRendered)
        {
            var candidates = root.Elements("string").Where(s => Attr(s, "id") == stringId).ToList();
            var found = candidates.FirstOrDefault(s => Attr(s, "lang") == language) ?? candidates.FirstOrDefault(s => s.Attribute("lang") == null);
            if (found == null) return Common.optionalString.none();
            string text = Attr(found, "value");
            return Common.optionalString.makeOptional(percentRendered ? text : text.Replace("%%", "%"));
        }

        public Common.optionalString localizedString(string basename, string key)
        {
            var found = root.Elements("string").FirstOrDefault(s => Attr(s, "basename") == basename && Attr(s, "key") == key);
            return found == null ? Common.optionalString.none() : Common.optionalString.makeOptional(Attr(found, "value"));
        }

        public optionalVersion version()
        {
            var v = root.Element("version");
            return new optionalVersion(v == null ? null : new Version(uint.Parse(Attr(v, "major", "0")), uint.Parse(Attr(v, "minor", "0")), uint.Parse(Attr(v, "build", "0"))));
        }

        public Common.optionalString operatingSystem() => Optional(root.Attribute("os"));
        public Common.optionalString cpuArchitecture() => Optional(root.Attribute("cpu"));

        private static Common.optionalString Optional(XAttribute a) => a == null ? Common.optionalString.none() : Common.optionalString.makeOptional(a.Value);

        // ---- enumeration and the device tree

        public bool enumerate(bool force)
        {
            List<IEnumerationObserver> observers;
            lock (gate)
            {
                if (tree != null && !force) return true;
                var source = root.Element("device");
                if (source == null) return false;
                SetTree(new XElement(source));
                observers = enumerationObservers.ToList();
            }
            foreach (var o in observers) { o.enumerationProgress(100); o.enumerationComplete(true); }
            return true;
        }

        private void SetTree(XElement source)
        {
            treeSource = source;
            tree = new Device(source);
            systemInfoGuid = Guid.NewGuid();
        }

        public optionalDevice deviceTree() { lock (gate) return new optionalDevice(tree); }

        /// <summary>The tree keeping only the devices whose type the filter lists (with the devices above them).</summary>
        public optionalDevice deviceTree(string xmlFilter)
        {
            lock (gate)
            {
                if (tree == null) return new optionalDevice(null);
                var types = new HashSet<string>(XElement.Parse(xmlFilter).Descendants("device").Select(d => Attr(d, "type")));
                return new optionalDevice(Device.Filter(treeSource, types));
            }
        }

        public Common.optionalString systemInformationGuid()
        {
            lock (gate) return systemInfoGuid == null ? Common.optionalString.none() : Common.optionalString.makeOptional(systemInfoGuid.Value.ToString());
        }

        public IAlert_Vector alerts() => new IAlert_Vector(root.Elements("alert").Select(a => (IAlert)new Alert(a)));

        public optionalVectorUint8 saveEnumerationData()
        {
            lock (gate)
                return new optionalVectorUint8(treeSource == null ? null : new Common.VectorUint8(Encoding.UTF8.GetBytes(treeSource.ToString(SaveOptions.DisableFormatting))));
        }

        public bool loadEnumerationData(Common.VectorUint8 data)
        {
            try
            {
                var source = XElement.Parse(Encoding.UTF8.GetString(data.ToArray()));
                lock (gate) SetTree(source);
                return true;
            }
            catch (System.Xml.XmlException) { return false; }
        }

        public bool clearEnumerationData()
        {
            lock (gate) { tree = null; treeSource = null; systemInfoGuid = null; }
            return true;
        }

        public ISystemChange_Vector systemChanges(DateTime fromTime, DateTime toTime) =>
            new ISystemChange_Vector(root.Elements("change").Select(c => (ISystemChange)new SystemChange(c, root)).Where(c => c.time() >= fromTime && c.time() <= toTime));

        // ---- observers and realtime

        public bool registerEnumerationObserver(IEnumerationObserver observer)
        {
            if (observer == null) return false;
            lock (gate) enumerationObservers.Add(observer);
            return true;
        }

        public bool registerScriptObserver(IScriptObserver observer)
        {
            if (observer == null) return false;
            lock (gate) scriptObservers.Add(observer);
            return true;
        }

        /// <summary>Starts reporting the described device changes to the enumeration observers.</summary>
        public bool startRealtime()
        {
            lock (gate)
            {
                if (realtimeStarted || closed) return false;
                realtimeStarted = true;
                foreach (var change in root.Element("realtime")?.Elements() ?? Enumerable.Empty<XElement>())
                    pendingRealtime.Add(RealtimeEvent(change));
            }
            ThreadPool.QueueUserWorkItem(_ => DeliverRealtime());
            return true;
        }

        public bool pauseRealtime()
        {
            lock (gate)
            {
                if (!realtimeStarted || realtimePaused) return false;
                realtimePaused = true;
                return true;
            }
        }

        public bool resumeRealtime()
        {
            lock (gate)
            {
                if (!realtimeStarted || !realtimePaused) return false;
                realtimePaused = false;
            }
            ThreadPool.QueueUserWorkItem(_ => DeliverRealtime());
            return true;
        }

        private void DeliverRealtime()
        {
            while (true)
            {
                Action next;
                lock (gate)
                {
                    if (realtimePaused || pendingRealtime.Count == 0) return;
                    next = pendingRealtime[0];
                    pendingRealtime.RemoveAt(0);
                }
                next();
            }
        }

        private Action RealtimeEvent(XElement change)
        {
            var source = root.Descendants("device").FirstOrDefault(d => Attr(d, "id") == Attr(change, "device"));
            IDevice device = source == null ? null : new Device(source);
            IDeviceProperty property = source == null ? null : device.properties().FirstOrDefault(p => p.key() == Attr(change, "property"));
            var observers = enumerationObservers.ToList();
            switch (change.Name.LocalName)
            {
                case "deviceAdded": return () => observers.ForEach(o => o.deviceAdded(device));
                case "deviceRemoved": return () => observers.ForEach(o => o.deviceRemoved(device));
                case "devicePropertyAdded": return () => observers.ForEach(o => o.devicePropertyAdded(device, property));
                case "devicePropertyRemoved": return () => observers.ForEach(o => o.devicePropertyRemoved(device, property));
                default: return () => observers.ForEach(o => o.devicePropertyUpdated(device, property));
            }
        }

        // ---- scripts

        public bool runScript(Common.optionalString xml, Common.optionalString deviceId)
        {
            var sources = new List<string>();
            if (xml.isPresent()) sources.Add(xml.get());
            return Run(sources, deviceId.isPresent() ? deviceId.get() : null);
        }

        public bool runScripts(Common.String_Vector xmlScripts, Common.optionalString deviceId) =>
            Run(xmlScripts.ToList(), deviceId.isPresent() ? deviceId.get() : null);

        /// <summary>
        /// Runs the described scripts named by the given script XML (or, with no XML, the script
        /// described for the device) as one run. False when a script is already running or nobody
        /// observes scripts; a script that cannot be found is reported to the observers as an error.
        /// </summary>
        private bool Run(List<string> xmlScripts, string deviceId)
        {
            List<IScriptObserver> observers;
            lock (gate)
            {
                if (scriptBusy || closed || scriptObservers.Count == 0) return false;
                scriptBusy = true;
                abortRequested = false;
                observers = scriptObservers.ToList();
            }
            var scripts = new List<XElement>();
            string error = null;
            foreach (string xml in xmlScripts)
            {
                string name = null;
                try { name = Attr(XElement.Parse(xml), "name", null); } catch (System.Xml.XmlException) { }
                var found = root.Elements("script").FirstOrDefault(s => name != null && Attr(s, "name") == name);
                if (found == null) error = "Script failed to load: " + (name ?? "invalid script XML");
                else scripts.Add(found);
            }
            if (xmlScripts.Count == 0)
            {
                var found = root.Elements("script").FirstOrDefault(s => deviceId != null && Attr(s, "device") == deviceId);
                if (found == null) error = "No script for device " + deviceId;
                else scripts.Add(found);
            }
            string sourceXml = string.Join("", xmlScripts);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    if (error != null) observers.ForEach(o => o.scriptError(error));
                    else RunScripts(scripts, sourceXml, deviceId, observers);
                }
                finally { lock (gate) scriptBusy = false; }
            });
            return true;
        }

        private void RunScripts(List<XElement> scripts, string sourceXml, string deviceId, List<IScriptObserver> observers)
        {
            var started = DateTime.UtcNow;
            var watch = Stopwatch.StartNew();
            string name = string.Join("+", scripts.Select(s => Attr(s, "name")));
            string description = string.Join("; ", scripts.Select(s => Attr(s, "description")));
            string guid = Guid.NewGuid().ToString();
            var tests = scripts.SelectMany(s => s.Elements("test")).Select(t => new TestRun(t, root, deviceId, started)).ToList();
            bool aborted = false;
            foreach (var step in scripts.SelectMany(s => s.Elements("progress").Select(p => new { p, delay = int.Parse(Attr(s, "delayMs", "0")) })))
            {
                if (step.delay > 0) Thread.Sleep(step.delay);
                lock (gate) aborted = abortRequested;
                if (aborted) break;
                var progress = new ScriptProgress(name, description, guid, uint.Parse(Attr(step.p, "percent")), watch.Elapsed, tests);
                observers.ForEach(o => o.scriptProgress(progress));
            }
            var worst = aborted ? new[] { "aborted", "Aborted" } : scripts.Select(s => new[] { Attr(s, "result", "passed"), Attr(s, "resultName", "Passed") }).FirstOrDefault(r => r[0] != "passed") ?? new[] { "passed", "Passed" };
            var complete = new ScriptComplete(name, description, guid, worst[0], worst[1], aborted ? 0 : scripts.Sum(s => int.Parse(Attr(s, "passes", "1"))),
                started, DateTime.UtcNow, sourceXml, aborted ? new List<ITestRun>() : tests.Cast<ITestRun>().ToList());
            observers.ForEach(o => o.scriptComplete(complete));
        }

        public IScriptSpec scriptSpec(IScriptProvider provider)
        {
            try { return new ScriptSpec(XElement.Parse(provider.script())); }
            catch (System.Xml.XmlException) { return null; }
        }

        public bool scriptRunning() { lock (gate) return scriptBusy; }

        public bool abortCurrentScript()
        {
            lock (gate)
            {
                if (!scriptBusy) return false;
                abortRequested = true;
                return true;
            }
        }

        // ---- host state, processes and XML diagnostic logs

        /// <summary>The licence state: this stand-in never reports an authenticated engine.</summary>
        public bool checkAuthentication() => false;

        public bool checkSystemIdle() => Attr(root, "idle", "false") == "true";

        public bool closeConnection()
        {
            lock (gate)
            {
                bool wasOpen = !closed;
                closed = true;
                realtimeStarted = false;
                return wasOpen;
            }
        }

        public void setClientProcessId(uint processId) { lock (gate) clientProcessId = processId; }

        /// <summary>Runs the program as the current user; elevation cannot be had here.</summary>
        public Common.optionalInt runExecutableAsProcessUser(uint processId, bool elevated, bool continueIfElevationFails, string absolutePath, Common.String_Vector arguments)
        {
            if (elevated && !continueIfElevationFails) return Common.optionalInt.none();
            return RunProcess(absolutePath, arguments);
        }

        public Common.optionalInt runExecutableWithUserImpersonation(string absolutePath, Common.String_Vector arguments) => RunProcess(absolutePath, arguments);

        private static Common.optionalInt RunProcess(string absolutePath, Common.String_Vector arguments)
        {
            try
            {
                var info = new ProcessStartInfo(absolutePath, string.Join(" ", arguments.Select(a => "\"" + a.Replace("\"", "\\\"") + "\""))) { UseShellExecute = false };
                using (var process = Process.Start(info))
                {
                    process.WaitForExit();
                    return Common.optionalInt.makeOptional(process.ExitCode);
                }
            }
            catch (Exception) { return Common.optionalInt.none(); }
        }

        public bool applyXmlDiagLogAppender(string fileNameBaseFilter, string fileNameSysinfoFilter, string fileNameOutputXML, bool includeInternalProperties)
        {
            if (string.IsNullOrEmpty(fileNameOutputXML)) return false;
            lock (gate) appenders.Add(new[] { fileNameBaseFilter, fileNameSysinfoFilter, fileNameOutputXML, includeInternalProperties.ToString() });
            return true;
        }

        public bool removeAllAppliedXmlDiagLogAppenders()
        {
            lock (gate) appenders.Clear();
            return true;
        }

        /// <summary>Writes the current system information to every applied appender's output file.</summary>
        public bool flushXmlDiagLogAppenders()
        {
            lock (gate)
            {
                if (appenders.Count == 0) return false;
                foreach (var a in appenders)
                {
                    var log = new XElement("diaglog", new XAttribute("internal", a[3]), treeSource, root.Elements("alert"));
                    log.Save(a[2]);
                }
                return true;
            }
        }
    }
}
