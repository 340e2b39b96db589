/*
 * Works out whether the engine holds a device tree and turns change records into a `SystemChanges`
 * record. If the engine has no tree yet, it loads the enumeration cache kept in the shared
 * `PhobosClass.appState`, or it enumerates the system afresh. The live and historical change
 * readers both copy their source rows into the private `Change`, and `Build` sorts those rows by
 * their kind string. The historical reader finds each device GUID by searching the engine's
 * current tree, so a device the tree lacks comes through as null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using PhobosTelemetry;
using static SystemInformationRecords;

namespace Phobos
{
    /// <summary>System information: its presence (live or from the enumeration cache) and the system changes.</summary>
    public static class SystemInformation
    {
        /// <summary>
        /// True when the engine has system information. Without it, a still valid enumeration cache
        /// in the app-state is loaded into the engine, or else the engine enumerates the system
        /// (reporting to the registered enumeration observers).
        /// </summary>
        public static bool checkSystemInformationPresent(reaver.IReaver reaver, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
        {
            // A tree that is already present ends the check at once, so no cache load or
            // enumeration happens.
            if (reaver.deviceTree().isPresent()) return true;
            // The app-state is an F# option, and null means None, i.e. no app-state has been set
            // up.
            FSharpOption<datastore.AppStateDataStore> appState = PhobosClass.appState;
            // The `||` guard keeps `checkEnumerationCacheValid` from running on a missing
            // app-state. Either case falls back to a full enumeration.
            if (appState == null || !EnumerationDataCache.checkEnumerationCacheValid(appState.Value))
            {
                EnumerationDataCache.Log.Info("No valid enumeration cache, enumerating the system");
                // Success needs both a true result from `enumerate` and a tree present afterwards.
                return reaver.enumerate(false) && reaver.deviceTree().isPresent();
            }
            // The cache is stored in the app-state as Base64 text under `enumerationDataKey`.
            // Malformed text makes `FromBase64String` throw `FormatException`, and nothing here
            // catches it.
            byte[] cache = Convert.FromBase64String(appState.Value.data(EnumerationDataCache.enumerationDataKey));
            bool loaded = reaver.loadEnumerationData(new Common.VectorUint8(cache));
            EnumerationDataCache.Log.Info("Loaded enumeration cache from appstate: {0}", loaded);
            // A client event reports whether the load worked. Its two optional fields are sent as
            // None.
            telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushClientEvent(new Tuple<string, FSharpOption<string>, FSharpOption<string>>(
                loaded ? "complete_load_enumeration_cache" : "failure_load_enumeration_cache", null, null)));
            // A load reported as successful still fails the check if it left no tree in the
            // engine.
            return loaded && reaver.deviceTree().isPresent();
        }

        /// <summary>The changes the engine's profiler saw between the two times.</summary>
        public static SystemChanges getAllProfilerSnapshotDiffs(reaver.IReaver reaver, DateTime fromDate, DateTime toDate, FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
        {
            // The start event is sent before the engine is queried, so it goes out even if the
            // query then throws.
            telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushClientEvent(new Tuple<string, FSharpOption<string>, FSharpOption<string>>("start_system_changes", null, null)));
            // `ToList` fixes the engine's result once. `Count` and the thirteen filters in `Build`
            // then reuse it instead of querying the engine again.
            var changes = reaver.systemChanges(fromDate, toDate).Select(c => new Change(c.kind(), c.name(), c.description(), c.status(), c.device(), c.oldDevice(), c.time())).ToList();
            EnumerationDataCache.Log.Info("Retrieved {0} system changes", changes.Count);
            return Build(changes);
        }

        /// <summary>The changes logged in the event store between the two times; devices are looked up in the engine's tree.</summary>
        public static SystemChanges getAllHistoricalProfilerSnapshotDiffs(datastore.EventDataStore db, reaver.IReaver reaver, DateTime fromDate, DateTime toDate)
        {
            // The tree is read once and shared by every lookup that `find` makes.
            reaver.optionalDevice tree = reaver.deviceTree();
            // Gives null when there is no tree or no device has that GUID. `Build` then leaves
            // that change out of device and diff lists.
            Func<string, reaver.IDevice> find = guid => tree.isPresent() ? Find(tree.get(), guid) : null;
            return Build(db.systemChangeLogs(fromDate, toDate).Select(c => new Change(c.kind(), c.name(), c.description(), c.status(), find(c.deviceGuid()), find(c.oldDeviceGuid()), c.time())).ToList());
        }

        /// <summary>
        /// Depth-first pre-order search: the node itself, then each child's subtree in turn.
        /// `FirstOrDefault` stops at the first non-null result, so the earliest match wins, and
        /// recursion goes as deep as the tree.
        /// </summary>
        private static reaver.IDevice Find(reaver.IDevice device, string guid) =>
            device.guid() == guid ? device : device.children().Select(child => Find(child, guid)).FirstOrDefault(d => d != null);

        /// <summary>
        /// One change row in a shape shared by both sources. `Kind` decides which list of the
        /// result it lands in.
        /// </summary>
        private sealed class Change
        {
            internal readonly string Kind, Name, Description, Status;
            internal readonly reaver.IDevice Device, OldDevice;
            internal readonly DateTime Time;
            internal Change(string kind, string name, string description, string status, reaver.IDevice device, reaver.IDevice oldDevice, DateTime time)
            { Kind = kind; Name = name; Description = description; Status = status; Device = device; OldDevice = oldDevice; Time = time; }
        }

        /// <summary>
        /// Each helper filters the whole list by one kind string, and rows whose kind matches none
        /// of the thirteen names are ignored. Device lists skip rows without a device, and diff
        /// lists need both devices. `DeviceDiff` pairs the new device first and the old one second,
        /// both stamped with the same change time.
        /// </summary>
        private static SystemChanges Build(List<Change> changes)
        {
            Func<string, List<DeviceChange>> devices = kind => changes.Where(c => c.Kind == kind && c.Device != null).Select(c => new DeviceChange(DeviceAndTestRecords.convertDevice(c.Device), c.Time)).ToList();
            Func<string, List<DeviceDiff>> diffs = kind => changes.Where(c => c.Kind == kind && c.Device != null && c.OldDevice != null)
                .Select(c => new DeviceDiff(new DeviceChange(DeviceAndTestRecords.convertDevice(c.Device), c.Time), new DeviceChange(DeviceAndTestRecords.convertDevice(c.OldDevice), c.Time))).ToList();
            // A null or empty description becomes None: "" gives None, "Auto" gives Some "Auto".
            // Service and startup lists take rows whatever their device fields hold.
            Func<string, List<ServiceChange>> services = kind => changes.Where(c => c.Kind == kind)
                .Select(c => new ServiceChange(c.Name, string.IsNullOrEmpty(c.Description) ? null : FSharpOption<string>.Some(c.Description), c.Time)).ToList();
            Func<string, List<StartupChange>> startups = kind => changes.Where(c => c.Kind == kind).Select(c => new StartupChange(c.Name, c.Status, c.Time)).ToList();
            return new SystemChanges(
                new PerformanceChanges(services("ServiceAdded"), services("ServiceRemoved"), services("ServiceChanged"), startups("StartupAdded"), startups("StartupRemoved")),
                new SoftwareChanges(devices("SoftwareAdded"), devices("SoftwareRemoved"), diffs("SoftwareChanged")),
                new HardwareChanges(devices("HardwareAdded"), devices("HardwareRemoved"), diffs("HardwareChanged")));
        }
    }
}
