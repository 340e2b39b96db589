/*
 * Fans each engine device-change callback out to two consumers: the service client, which gets
 * converted device records, and the add-ons, which get the native engine objects. Both result
 * types use tags 0 to 4 with the same meaning. AddonRealtimeObserver builds the add-on case first
 * and reuses its Tag for the client record, so the two cannot disagree. Exceptions from conversion
 * or either consumer are logged and not thrown back to the engine.
 */
using System;
using Microsoft.FSharp.Core;

namespace Phobos.Reaver.RealtimeObserver
{
    /// <summary>A device change as the add-ons get it (native objects). Tag 0 to 4 as in RealtimeMsgsV3.</summary>
    [Serializable]
    public abstract class RealtimeAddonResults
    {
        /// <summary>
        /// Only the nested cases can derive, each fixing its tag.
        /// </summary>
        private RealtimeAddonResults(int tag) { Tag = tag; }
        public int Tag { get; }

        /// <summary>
        /// Each case holds the native device, and for property cases the property, as internal
        /// readonly fields.
        /// </summary>
        public sealed class DeviceAdded : RealtimeAddonResults { internal readonly reaver.IDevice item; internal DeviceAdded(reaver.IDevice item) : base(0) { this.item = item; } }
        public sealed class DeviceRemoved : RealtimeAddonResults { internal readonly reaver.IDevice item; internal DeviceRemoved(reaver.IDevice item) : base(1) { this.item = item; } }
        public sealed class DevicePropertyAdded : RealtimeAddonResults { internal readonly reaver.IDevice item1; internal readonly reaver.IDeviceProperty item2; internal DevicePropertyAdded(reaver.IDevice d, reaver.IDeviceProperty p) : base(2) { item1 = d; item2 = p; } }
        public sealed class DevicePropertyRemoved : RealtimeAddonResults { internal readonly reaver.IDevice item1; internal readonly reaver.IDeviceProperty item2; internal DevicePropertyRemoved(reaver.IDevice d, reaver.IDeviceProperty p) : base(3) { item1 = d; item2 = p; } }
        public sealed class DevicePropertyUpdated : RealtimeAddonResults { internal readonly reaver.IDevice item1; internal readonly reaver.IDeviceProperty item2; internal DevicePropertyUpdated(reaver.IDevice d, reaver.IDeviceProperty p) : base(4) { item1 = d; item2 = p; } }
    }

    /// <summary>A device change as the service's client gets it. Property is null for the two device cases.</summary>
    [Serializable]
    public sealed class RealtimeObserverResults
    {
        /// <summary>
        /// Internal, so client records are built only from an add-on case's tag.
        /// </summary>
        internal RealtimeObserverResults(int tag, DeviceAndTestRecords.Device device, DeviceAndTestRecords.DeviceProperty property) { Tag = tag; Device = device; Property = property; }
        /// <summary>0 DeviceAdded, 1 DeviceRemoved, 2 DevicePropertyAdded, 3 DevicePropertyRemoved, 4 DevicePropertyUpdated.</summary>
        public int Tag { get; }
        public DeviceAndTestRecords.Device Device { get; }
        public DeviceAndTestRecords.DeviceProperty Property { get; }
    }

    /// <summary>Hands each realtime device change to the client callback and to the add-ons.</summary>
    public sealed class AddonRealtimeObserver : reaver.IEnumerationObserver
    {
        private readonly FSharpFunc<RealtimeObserverResults, Unit> callback;
        /// <summary>
        /// Receives the native add-on case unchanged.
        /// </summary>
        private readonly FSharpFunc<RealtimeAddonResults, Unit> addonPoster;

        public AddonRealtimeObserver(FSharpFunc<RealtimeObserverResults, Unit> callback, FSharpFunc<RealtimeAddonResults, Unit> addonPoster)
        {
            this.callback = callback;
            this.addonPoster = addonPoster;
        }

        /// <summary>
        /// The client is served first; if conversion or the client callback throws, the add-ons do
        /// not get this change. One catch covers both.
        /// </summary>
        private void Report(RealtimeAddonResults forAddons, reaver.IDevice device, reaver.IDeviceProperty property)
        {
            try
            {
                // Device add and remove pass a null property, which leaves Property null.
                callback.Invoke(new RealtimeObserverResults(forAddons.Tag, DeviceAndTestRecords.convertDevice(device), property == null ? null : DeviceAndTestRecords.convertProperty(property)));
                addonPoster.Invoke(forAddons);
            }
            catch (Exception ex)
            {
                EnumerationDataCache.Log.Error(ex, "Error handling realtime device change");
            }
        }

        /// <summary>
        /// Each engine callback maps to the case with the matching tag, and device-level events
        /// carry no property.
        /// </summary>
        public override void deviceAdded(reaver.IDevice device) => Report(new RealtimeAddonResults.DeviceAdded(device), device, null);
        public override void deviceRemoved(reaver.IDevice device) => Report(new RealtimeAddonResults.DeviceRemoved(device), device, null);
        public override void devicePropertyAdded(reaver.IDevice device, reaver.IDeviceProperty property) => Report(new RealtimeAddonResults.DevicePropertyAdded(device, property), device, property);
        public override void devicePropertyRemoved(reaver.IDevice device, reaver.IDeviceProperty property) => Report(new RealtimeAddonResults.DevicePropertyRemoved(device, property), device, property);
        public override void devicePropertyUpdated(reaver.IDevice device, reaver.IDeviceProperty property) => Report(new RealtimeAddonResults.DevicePropertyUpdated(device, property), device, property);
    }
}
