/*
 * Holds the engine's devices and their properties as immutable, serializable records, copied out
 * of the native objects by convertDevice and convertProperty. convertDevice walks the native tree
 * depth-first, converting each child with itself and each property with convertProperty. It turns
 * every sequence into a list, so the records make no further calls into the engine once built.
 * Device compares structurally over its whole subtree.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>The engine's devices and tests as plain records.</summary>
public static class DeviceAndTestRecords
{
    /// <summary>
    /// convertProperty keeps only category strings that exactly match one of these names; parsing
    /// is case-sensitive, so "model" is dropped.
    /// </summary>
    public enum DevicePropertyCategory
    {
        MODEL,
        MANUFACTURER
    }

    [Serializable]
    public sealed class DeviceType
    {
        public DeviceType(string name) { Name = name; }
        public string Name { get; }
    }

    [Serializable]
    public sealed class DeviceCapability
    {
        public DeviceCapability(string name) { Name = name; }
        public string Name { get; }
    }

    [Serializable]
    public sealed class Value
    {
        public Value(string data, string localizedString) { Data = data; LocalizedString = localizedString; }
        public string Data { get; }
        public string LocalizedString { get; }
    }

    [Serializable]
    public sealed class DeviceProperty
    {
        public DeviceProperty(string key, string localizedName, IEnumerable<Value> values, IEnumerable<DevicePropertyCategory> categories)
        {
            Key = key; LocalizedName = localizedName; Values = values; Categories = categories;
        }

        public string Key { get; }
        public string LocalizedName { get; }
        public IEnumerable<Value> Values { get; }
        public IEnumerable<DevicePropertyCategory> Categories { get; }
        /// <summary>Nested properties (the engine reports none).</summary>
        public IEnumerable<DeviceProperty> Properties { get; } = new List<DeviceProperty>();
    }

    /// <summary>A device and everything below it; equality is structural over all of it.</summary>
    [Serializable]
    public sealed class Device : System.Collections.IStructuralEquatable
    {
        public Device(string guid, string name, DeviceType deviceType, string description, IEnumerable<DeviceCapability> capabilities, IEnumerable<DeviceProperty> properties, IEnumerable<Device> children)
        {
            Guid = guid; Name = name; DeviceType = deviceType; Description = description; Capabilities = capabilities; Properties = properties; Children = children;
        }

        public string Guid { get; }
        public string Name { get; }
        public DeviceType DeviceType { get; }
        public string Description { get; }
        public IEnumerable<DeviceCapability> Capabilities { get; }
        public IEnumerable<DeviceProperty> Properties { get; }
        public IEnumerable<Device> Children { get; }

        /// <summary>
        /// Flattens a device's own data, without its children, into one ordered sequence: guid,
        /// name, type name, description, capability names, then each property's key, localized name
        /// and the localized strings of its values. Value.Data and property categories are not
        /// included, so devices that differ only there compare equal.
        /// </summary>
        private IEnumerable<string> Parts() =>
            new[] { Guid, Name, DeviceType?.Name, Description }.Concat(Capabilities.Select(c => c.Name))
                .Concat(Properties.SelectMany(p => new[] { p.Key, p.LocalizedName }.Concat(p.Values.Select(v => v.LocalizedString))));

        /// <summary>
        /// Children counts are compared first because Zip stops at the shorter list and would
        /// ignore extra children. Each pair of children is then compared recursively with the same
        /// comparer.
        /// </summary>
        public bool Equals(object other, System.Collections.IEqualityComparer comparer) =>
            other is Device d && Parts().SequenceEqual(d.Parts()) && Children.Count() == d.Children.Count() && Children.Zip(d.Children, (a, b) => a.Equals(b, comparer)).All(x => x);

        /// <summary>
        /// Hashes only the device's own parts, which stays consistent with Equals because equal
        /// devices have equal parts. Starting at 17, each part folds in as h*31 plus its hash, a
        /// null adds 0, and unchecked lets overflow wrap; for parts ["a", null], h = (17*31 +
        /// hash("a"))*31.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comparer) =>
            Parts().Aggregate(17, (h, p) => unchecked(h * 31 + (p == null ? 0 : comparer.GetHashCode(p))));

        /// <summary>
        /// Both overrides use the default comparer, so a Device can serve as a dictionary key or in
        /// Distinct.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj, EqualityComparer<object>.Default);
        public override int GetHashCode() => GetHashCode(EqualityComparer<object>.Default);
    }

    /// <summary>A test a script runs: its key, name and the categories it belongs to.</summary>
    [Serializable]
    public sealed class TestRunSpec
    {
        /// <summary>
        /// Categories stays as whatever sequence the caller passes; nothing is copied.
        /// </summary>
        public TestRunSpec(string key, string name, IEnumerable<string> categories) { Key = key; Name = name; Categories = categories; }
        public string Key { get; }
        public string Name { get; }
        public IEnumerable<string> Categories { get; }
    }

    [Serializable]
    public sealed class TestParameter
    {
        public TestParameter(string key, string value) { Key = key; Value = value; }
        public string Key { get; }
        public string Value { get; }
    }

    /// <summary>
    /// Each value keeps both its raw data and its localized string. Categories ["MODEL", "Color",
    /// "MANUFACTURER"] give [MODEL, MANUFACTURER], since the unmatched name becomes null and is
    /// filtered out.
    /// </summary>
    public static DeviceProperty convertProperty(reaver.IDeviceProperty property) =>
        new DeviceProperty(property.key(), property.name(),
            property.values().Select(v => new Value(v.value(), v.localizedString())).ToList(),
            property.categories().Select(c => Enum.TryParse(c, out DevicePropertyCategory category) ? (DevicePropertyCategory?)category : null)
                .Where(c => c.HasValue).Select(c => c.Value).ToList());

    /// <summary>Copies a native device and everything below it.</summary>
    public static Device convertDevice(reaver.IDevice device) =>
        new Device(device.guid(), device.name(), new DeviceType(device.type()), device.description(),
            device.capabilities().Select(c => new DeviceCapability(c)).ToList(),
            device.properties().Select(convertProperty).ToList(),
            device.children().Select(convertDevice).ToList());
}
