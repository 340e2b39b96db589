using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;

namespace IReaverAdapter
{
    public static class V1
    {
        /// <summary>
        /// The engine's locale: UI language, customer and variant codes.
        /// </summary>
        public sealed class LocaleV1
        {
            public LocaleV1(string language, string customer, string variant)
            {
                Language = language;
                Customer = customer;
                Variant = variant;
            }

            public string Language { get; }
            public string Customer { get; }
            public string Variant { get; }
        }

        public enum OperatingSystemEnumV1
        {
            WIN7 = 0,
            WIN8,
            WIN81,
            WIN10,
            WIN11
        }

        public enum CpuArchitectureEnumV1
        {
            X86 = 0,
            X64,
            ARM,
            ARM64
        }

        /// <summary>
        /// One alert raised by the engine, with its key/value details.
        /// </summary>
        public sealed class AlertV1
        {
            public AlertV1(string type, string guid, string title, string message, DateTime timeTriggered, FSharpMap<string, string> values)
            {
                Type = type;
                Guid = guid;
                Title = title;
                Message = message;
                TimeTriggered = timeTriggered;
                Values = values;
            }

            public string Type { get; }
            public string Guid { get; }
            public string Title { get; }
            public string Message { get; }
            public DateTime TimeTriggered { get; }
            public FSharpMap<string, string> Values { get; }
        }

        /// <summary>
        /// A device property: its key and its localized values, in engine order.
        /// </summary>
        public sealed class PropertyV1
        {
            public PropertyV1(string key, IEnumerable<string> values)
            {
                Key = key;
                Values = values;
            }

            public string Key { get; }
            public IEnumerable<string> Values { get; }
        }

        /// <summary>
        /// A node of the device tree: the device, its properties and the devices below it.
        /// </summary>
        public sealed class DeviceV1
        {
            public DeviceV1(string id, string name, IEnumerable<PropertyV1> properties, IEnumerable<DeviceV1> children)
            {
                Id = id;
                Name = name;
                Properties = properties;
                Children = children;
            }

            public string Id { get; }
            public string Name { get; }
            public IEnumerable<PropertyV1> Properties { get; }
            public IEnumerable<DeviceV1> Children { get; }
        }

        /// <summary>
        /// Handed in by an add-on to follow device enumeration; no callback of it is called in this code base.
        /// </summary>
        public interface IEnumerationObserverV1
        {
        }

        /// <summary>
        /// Handed in by an add-on to follow diagnostic scripts; no callback of it is called in this code base.
        /// </summary>
        public interface IScriptObserverV1
        {
        }

        /// <summary>
        /// The first engine contract: the device tree comes without the system-information Guid.
        /// </summary>
        public interface IReaverAdapterV1
        {
            FSharpOption<string> GetSetting(string basename, string key);
            FSharpOption<string> GetLocalizedString(string basename, string key);
            LocaleV1 GetLocale();
            void EnumerateDevices(bool force);
            bool StartRealtime();
            bool PauseRealtime();
            bool ResumeRealtime();
            bool AbortCurrentScript();
            bool CheckAuthentication();
            FSharpOption<Version> GetVersion();
            IEnumerable<AlertV1> GetAlerts();
            bool CheckSystemIdle();
            FSharpOption<OperatingSystemEnumV1> GetOperatingSystem();
            FSharpOption<CpuArchitectureEnumV1> GetCpuArchitecture();
            FSharpOption<DeviceV1> GetDeviceTree();
            FSharpOption<DeviceV1> GetDeviceTree(string xmlFilter);
            bool RegisterEnumerationObserver(IEnumerationObserverV1 observer);
            bool RegisterScriptObserver(IScriptObserverV1 observer);
            FSharpOption<int> RunExecutableWithUserImpersonation(string absolutePath, string[] arguments);
        }
    }
}
