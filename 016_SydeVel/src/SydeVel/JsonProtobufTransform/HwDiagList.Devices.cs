using System;
using System.Collections.Generic;
using System.Linq;
using FSharp.Data.Runtime;
using FSharp.Data.Runtime.BaseTypes;
using static DeviceAndTestRecords;

namespace SydeVel.JsonProtobufTransform
{
    public static partial class HwDiagList
    {
        /// <summary>
        /// The devices a script spec tests: one per test, the test's key being the device id and its
        /// categories the device capabilities, each paired with the script.
        /// </summary>
        public static IEnumerable<Tuple<Device, Tuple<string, ScriptObserverRecords.ScriptSpec>>> TransformScriptSpecToDevices(string key, ScriptObserverRecords.ScriptSpec spec)
        {
            return spec.TestRunSpecs.Select(test => Tuple.Create(
                new Device(test.Key, test.Name, new DeviceType(test.Categories.FirstOrDefault() ?? ""), "",
                    test.Categories.Select(c => new DeviceCapability(c)).ToList(), new List<DeviceProperty>(), new List<Device>()),
                Tuple.Create(key, spec))).ToList();
        }

        public static DeviceAndScripts TransformPBDevice(Device device, IEnumerable<Tuple<string, ScriptObserverRecords.ScriptSpec>> scripts)
        {
            return new DeviceAndScripts(device.Guid, device.Capabilities.Select(c => c.Name).ToArray(), scripts.ToList());
        }

        /// <summary>A script of the diagnostics list: its key, name, description, whether it needs the user, and its tests.</summary>
        public static IJsonDocument TransformScriptSpecToJSON(string key, ScriptObserverRecords.ScriptSpec spec)
        {
            IJsonDocument[] tests = spec.TestRunSpecs.Select(t => JsonRuntime.CreateRecord(new[]
            {
                new Tuple<string, object>("Key", t.Key),
                new Tuple<string, object>("Name", t.Name)
            }, "")).ToArray();
            return JsonRuntime.CreateRecord(new[]
            {
                new Tuple<string, object>("Key", key),
                new Tuple<string, object>("Name", spec.Name),
                new Tuple<string, object>("Description", spec.Description),
                new Tuple<string, object>("Interactive", spec.Interactive),
                new Tuple<string, object>("Tests", tests)
            }, "");
        }
    }
}
