/*
 * Models a device change as a closed set of five cases. A base class carries a Tag, the device and
 * a property, and there is one sealed nested subclass per case. Callers build messages through the
 * New* factories and tell the cases apart by Tag or by a type test.
 */
using DeviceV3 = IReaverAdapter.V3.DeviceV3;
using PropertyV1 = IReaverAdapter.V1.PropertyV1;

namespace Addon.Interfaces.V3
{
    /// <summary>
    /// A device change the engine reports while realtime is on. Tag: 0 DeviceAdded, 1 DeviceRemoved,
    /// 2 DevicePropertyAdded, 3 DevicePropertyRemoved, 4 DevicePropertyUpdated.
    /// </summary>
    public abstract class RealtimeMsgsV3
    {
        /// <summary>
        /// With no access modifier this constructor is private, so only the nested case classes can
        /// derive from the base. That keeps the cases at five and the Tag values at 0 to 4.
        /// </summary>
        RealtimeMsgsV3(int tag, DeviceV3 device, PropertyV1 property)
        {
            Tag = tag;
            Device = device;
            Property = property;
        }

        public int Tag { get; }
        public DeviceV3 Device { get; }

        /// <summary>The property the change is about; null for DeviceAdded and DeviceRemoved.</summary>
        public PropertyV1 Property { get; }

        public static RealtimeMsgsV3 NewDeviceAdded(DeviceV3 device) => new DeviceAdded(device);
        public static RealtimeMsgsV3 NewDeviceRemoved(DeviceV3 device) => new DeviceRemoved(device);
        public static RealtimeMsgsV3 NewDevicePropertyAdded(DeviceV3 device, PropertyV1 property) => new DevicePropertyAdded(device, property);
        public static RealtimeMsgsV3 NewDevicePropertyRemoved(DeviceV3 device, PropertyV1 property) => new DevicePropertyRemoved(device, property);
        /// <summary>
        /// Example: NewDevicePropertyUpdated(d, p) yields a DevicePropertyUpdated whose Tag is 4,
        /// whose Device is d and whose Property is p.
        /// </summary>
        public static RealtimeMsgsV3 NewDevicePropertyUpdated(DeviceV3 device, PropertyV1 property) => new DevicePropertyUpdated(device, property);

        /// <summary>
        /// The case constructors are internal, so code outside this assembly creates cases only
        /// through the factories above.
        /// </summary>
        public sealed class DeviceAdded : RealtimeMsgsV3 { internal DeviceAdded(DeviceV3 d) : base(0, d, null) { } }
        public sealed class DeviceRemoved : RealtimeMsgsV3 { internal DeviceRemoved(DeviceV3 d) : base(1, d, null) { } }
        public sealed class DevicePropertyAdded : RealtimeMsgsV3 { internal DevicePropertyAdded(DeviceV3 d, PropertyV1 p) : base(2, d, p) { } }
        public sealed class DevicePropertyRemoved : RealtimeMsgsV3 { internal DevicePropertyRemoved(DeviceV3 d, PropertyV1 p) : base(3, d, p) { } }
        public sealed class DevicePropertyUpdated : RealtimeMsgsV3 { internal DevicePropertyUpdated(DeviceV3 d, PropertyV1 p) : base(4, d, p) { } }
    }
}
