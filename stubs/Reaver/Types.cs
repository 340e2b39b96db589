// Stand-in for the native diagnostics engine "reaver": the value types and observer contracts of
// its SWIG bindings.
using System;
using System.Collections.Generic;

namespace reaver
{
    public enum TestRunTipType
    {
        Unknown = 0, Text, URL, Script, AppLauncher, PCDR_Help, HelpAndSupport, HTML, Inventory, InventoryXml,
        AppLauncherandRefreshSysInfo, DevicePropertyPageLauncher, RMA,
        /// <summary>A tip whose extended text is a proxy guid, resolved to a link by the host.</summary>
        proxy
    }

    public enum TestRunEventType
    {
        Unknown = 0
    }

    /// <summary>A native vector.</summary>
    public class Vector<T> : List<T>, IDisposable
    {
        public Vector() { }
        public Vector(IEnumerable<T> items) : base(items) { }
        /// <summary>
        /// Dispose does nothing in this stub; a SWIG-generated C# proxy instead deletes the native
        /// object it owns when disposed.
        /// </summary>
        public void Dispose() { }
    }

    public class IAlert_Vector : Vector<IAlert> { public IAlert_Vector() { } public IAlert_Vector(IEnumerable<IAlert> x) : base(x) { } }
    public class IDevice_Vector : Vector<IDevice> { public IDevice_Vector() { } public IDevice_Vector(IEnumerable<IDevice> x) : base(x) { } }
    public class IDeviceProperty_Vector : Vector<IDeviceProperty> { public IDeviceProperty_Vector() { } public IDeviceProperty_Vector(IEnumerable<IDeviceProperty> x) : base(x) { } }
    public class IValue_Vector : Vector<IValue> { public IValue_Vector() { } public IValue_Vector(IEnumerable<IValue> x) : base(x) { } }
    public class ITestRun_Vector : Vector<ITestRun> { public ITestRun_Vector() { } public ITestRun_Vector(IEnumerable<ITestRun> x) : base(x) { } }
    public class ITestSpec_Vector : Vector<ITestSpec> { public ITestSpec_Vector() { } public ITestSpec_Vector(IEnumerable<ITestSpec> x) : base(x) { } }

    /// <summary>A native optional of T.</summary>
    public class Optional<T> : IDisposable where T : class
    {
        private readonly T value;
        protected Optional(T value) { this.value = value; }
        public bool isPresent() => value != null;
        public T get() => value;
        /// <summary>
        /// Disposing this stub optional does nothing, unlike a SWIG-generated proxy, whose Dispose
        /// deletes the native object it owns.
        /// </summary>
        public void Dispose() { }
    }

    public class optionalDevice : Optional<IDevice> { public optionalDevice(IDevice d) : base(d) { } }
    public class optionalVersion : Optional<Version> { public optionalVersion(Version v) : base(v) { } }
    public class optionalVectorUint8 : Optional<Common.VectorUint8> { public optionalVectorUint8(Common.VectorUint8 v) : base(v) { } }

    public class Version
    {
        public Version(uint major, uint minor, uint buildId) { this.major = major; this.minor = minor; this.buildId = buildId; }
        public uint major { get; }
        public uint minor { get; }
        public uint buildId { get; }
    }

    public interface ILocale
    {
        string language();
        string customer();
        string variant();
    }

    public interface IValue
    {
        string value();
        string localizedString();
    }

    public interface IDeviceProperty
    {
        string key();
        string name();
        Common.String_Vector categories();
        IValue_Vector values();
    }

    public interface IDevice
    {
        string guid();
        string name();
        string type();
        string description();
        Common.String_Vector capabilities();
        IDeviceProperty_Vector properties();
        IDevice_Vector children();
    }

    public interface IAlert
    {
        string typeAsString();
        string guid();
        string title();
        string message();
        DateTime timeTriggered();
        Common.MapStringString keyValuesAsString();
    }

    /// <summary>One test of a running or finished script, on one device.</summary>
    public interface ITestRun
    {
        string key();
        string name();
        string guid();
        IDevice device();
        string resultKey();
        string resultName();
        uint percentComplete();
        DateTime startTime();
        DateTime endTime();
    }

    public interface IScriptProgress
    {
        string name();
        string description();
        string guid();
        uint percentComplete();
        TimeSpan elapsedTime();
        ITestRun_Vector testRuns();
    }

    public interface IScriptComplete
    {
        string name();
        string description();
        string guid();
        string resultKey();
        string resultName();
        int completedPasses();
        DateTime timeStarted();
        DateTime timeFinished();
        string sourceXml();
        ITestRun_Vector testRuns();
    }

    public interface ITestSpec
    {
        string key();
        string name();
        Common.String_Vector categories();
    }

    public interface IScriptSpec
    {
        string name();
        string description();
        bool interactive();
        ITestSpec_Vector tests();
    }

    /// <summary>Director class: the host hands the engine a script source through it.</summary>
    public abstract class IScriptProvider
    {
        public virtual string script() => "";
    }

    /// <summary>Director class: the host's callbacks for enumeration and realtime device changes.</summary>
    public abstract class IEnumerationObserver
    {
        public virtual void enumerationProgress(uint percentComplete) { }
        public virtual void enumerationComplete(bool success) { }
        public virtual void deviceAdded(IDevice device) { }
        public virtual void deviceRemoved(IDevice device) { }
        public virtual void devicePropertyAdded(IDevice device, IDeviceProperty property) { }
        public virtual void devicePropertyRemoved(IDevice device, IDeviceProperty property) { }
        public virtual void devicePropertyUpdated(IDevice device, IDeviceProperty property) { }
    }

    /// <summary>Director class: the host's callbacks for a running script.</summary>
    public abstract class IScriptObserver
    {
        public virtual void scriptProgress(IScriptProgress progress) { }
        public virtual void scriptComplete(IScriptComplete complete) { }
        public virtual void scriptError(string message) { }
    }

    /// <summary>One system change the engine's profiler recorded between two snapshots.</summary>
    public interface ISystemChange
    {
        string kind();
        string name();
        string description();
        string status();
        IDevice device();
        IDevice oldDevice();
        DateTime time();
    }

    public class ISystemChange_Vector : Vector<ISystemChange> { public ISystemChange_Vector() { } public ISystemChange_Vector(IEnumerable<ISystemChange> x) : base(x) { } }
}

