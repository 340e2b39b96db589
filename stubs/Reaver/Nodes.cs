// Stand-in for the native diagnostics engine "reaver": its objects, read from the description file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace reaver
{
    internal static class X
    {
        internal static string A(XElement e, string name, string fallback = "") => (string)e?.Attribute(name) ?? fallback;
        internal static Common.String_Vector List(string commaSeparated) =>
            new Common.String_Vector(commaSeparated.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()));
        internal static DateTime Time(XElement e, string name) =>
            DateTime.Parse(A(e, name, "2000-01-01T00:00:00Z"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
    }

    internal sealed class Locale : ILocale
    {
        private readonly string l, c, v;
        internal Locale(string language, string customer, string variant) { l = language; c = customer; v = variant; }
        public string language() => l;
        public string customer() => c;
        public string variant() => v;
    }

    internal sealed class Value : IValue
    {
        private readonly XElement e;
        internal Value(XElement e) { this.e = e; }
        public string value() => e.Value;
        public string localizedString() => X.A(e, "localized", e.Value);
    }

    internal sealed class Property : IDeviceProperty
    {
        private readonly XElement e;
        internal Property(XElement e) { this.e = e; }
        public string key() => X.A(e, "key");
        public string name() => X.A(e, "name", key());
        public Common.String_Vector categories() => X.List(X.A(e, "categories"));
        public IValue_Vector values() => new IValue_Vector(e.Elements("value").Select(v => (IValue)new Value(v)));
    }

    internal sealed class Device : IDevice
    {
        private readonly XElement e;
        private readonly Func<XElement, bool> keep;
        internal Device(XElement e, Func<XElement, bool> keep = null) { this.e = e; this.keep = keep ?? (_ => true); }

        /// <summary>The device if it, or a device below it, has one of the types.</summary>
        internal static Device Filter(XElement e, HashSet<string> types)
        {
            Func<XElement, bool> keep = null;
            keep = d => types.Contains(X.A(d, "type")) || d.Elements("device").Any(keep);
            return keep(e) ? new Device(e, keep) : null;
        }

        public string guid() => X.A(e, "id");
        public string name() => X.A(e, "name");
        public string type() => X.A(e, "type");
        public string description() => X.A(e, "description");
        public Common.String_Vector capabilities() => new Common.String_Vector(e.Elements("capability").Select(c => X.A(c, "name")));
        public IDeviceProperty_Vector properties() => new IDeviceProperty_Vector(e.Elements("property").Select(p => (IDeviceProperty)new Property(p)));
        public IDevice_Vector children() => new IDevice_Vector(e.Elements("device").Where(keep).Select(d => (IDevice)new Device(d, keep)));
    }

    internal sealed class Alert : IAlert
    {
        private readonly XElement e;
        internal Alert(XElement e) { this.e = e; }
        public string typeAsString() => X.A(e, "type");
        public string guid() => X.A(e, "guid");
        public string title() => X.A(e, "title");
        public string message() => X.A(e, "message");
        public DateTime timeTriggered() => X.Time(e, "time");
        public Common.MapStringString keyValuesAsString()
        {
            var map = new Common.MapStringString();
            foreach (var v in e.Elements("value")) map[X.A(v, "key")] = X.A(v, "value");
            return map;
        }
    }

    internal sealed class TestRun : ITestRun
    {
        private readonly XElement e;
        private readonly IDevice dev;
        private readonly DateTime started;
        private readonly string id = Guid.NewGuid().ToString();
        internal TestRun(XElement e, XElement root, string deviceId, DateTime started)
        {
            this.e = e;
            this.started = started;
            string wanted = X.A(e, "device", deviceId);
            var source = root.Descendants("device").FirstOrDefault(d => X.A(d, "id") == wanted);
            dev = source == null ? null : new Device(source);
        }
        public string key() => X.A(e, "key");
        public string name() => X.A(e, "name");
        public string guid() => id;
        public IDevice device() => dev;
        public string resultKey() => X.A(e, "result", "passed");
        public string resultName() => X.A(e, "resultName", "Passed");
        public uint percentComplete() => 100;
        public DateTime startTime() => started;
        public DateTime endTime() => DateTime.UtcNow;
    }

    internal sealed class ScriptProgress : IScriptProgress
    {
        private readonly string n, d, g; private readonly uint p; private readonly TimeSpan t; private readonly List<TestRun> runs;
        internal ScriptProgress(string name, string description, string guid, uint percent, TimeSpan elapsed, List<TestRun> runs)
        { n = name; d = description; g = guid; p = percent; t = elapsed; this.runs = runs; }
        public string name() => n;
        public string description() => d;
        public string guid() => g;
        public uint percentComplete() => p;
        public TimeSpan elapsedTime() => t;
        public ITestRun_Vector testRuns() => new ITestRun_Vector(runs);
    }

    internal sealed class ScriptComplete : IScriptComplete
    {
        private readonly string n, d, g, rk, rn, xml; private readonly int passes; private readonly DateTime start, end; private readonly List<ITestRun> runs;
        internal ScriptComplete(string name, string description, string guid, string resultKey, string resultName, int passes, DateTime start, DateTime end, string xml, List<ITestRun> runs)
        { n = name; d = description; g = guid; rk = resultKey; rn = resultName; this.passes = passes; this.start = start; this.end = end; this.xml = xml; this.runs = runs; }
        public string name() => n;
        public string description() => d;
        public string guid() => g;
        public string resultKey() => rk;
        public string resultName() => rn;
        public int completedPasses() => passes;
        public DateTime timeStarted() => start;
        public DateTime timeFinished() => end;
        public string sourceXml() => xml;
        public ITestRun_Vector testRuns() => new ITestRun_Vector(runs);
    }

    internal sealed class TestSpec : ITestSpec
    {
        private readonly XElement e;
        internal TestSpec(XElement e) { this.e = e; }
        public string key() => X.A(e, "key");
        public string name() => X.A(e, "name");
        public Common.String_Vector categories() => X.List(X.A(e, "categories"));
    }

    internal sealed class ScriptSpec : IScriptSpec
    {
        private readonly XElement e;
        internal ScriptSpec(XElement e) { this.e = e; }
        public string name() => X.A(e, "name");
        public string description() => X.A(e, "description");
        public bool interactive() => X.A(e, "interactive", "false") == "true";
        public ITestSpec_Vector tests() => new ITestSpec_Vector(e.Elements("test").Select(t => (ITestSpec)new TestSpec(t)));
    }

    internal sealed class SystemChange : ISystemChange
    {
        private readonly XElement e, root;
        internal SystemChange(XElement e, XElement root) { this.e = e; this.root = root; }
        private IDevice Find(string attribute)
        {
            var source = root.Descendants("device").FirstOrDefault(d => X.A(d, "id") == X.A(e, attribute, null));
            return source == null ? null : new Device(source);
        }
        public string kind() => X.A(e, "kind");
        public string name() => X.A(e, "name");
        public string description() => X.A(e, "description");
        public string status() => X.A(e, "status");
        public IDevice device() => Find("device");
        public IDevice oldDevice() => Find("oldDevice");
        public DateTime time() => X.Time(e, "time");
    }
}
