/*
 * Defines the V3 engine contract. DeviceV3 is a recursive device tree node that adds a device type
 * and capabilities to the V1 shape. IReaverAdapterV3 matches IReaverAdapterV1 signature for
 * signature, except that both GetDeviceTree overloads return a V3 tree paired with an optional
 * Guid. IReaverAdapterV3 does not extend IReaverAdapterV1, so a V3 adapter cannot be used where a
 * V1 adapter is asked for.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;

namespace IReaverAdapter
{
    public static class V3
    {
        /// <summary>
        /// A device tree node that also carries the device type and its capabilities.
        /// </summary>
        public sealed class DeviceV3
        {
            public DeviceV3(string id, string name, string deviceType, IEnumerable<string> capabilities, IEnumerable<V1.PropertyV1> properties, IEnumerable<DeviceV3> children)
            {
                Id = id;
                Name = name;
                DeviceType = deviceType;
                Capabilities = capabilities;
                // Properties stay V1.PropertyV1, the same type RealtimeMsgsV3 carries, so property
                // handling is shared between device trees and realtime messages.
                Properties = properties;
                // Children holds DeviceV3 nodes, so a whole tree is walked by recursing into them.
                Children = children;
            }

            public string Id { get; }
            public string Name { get; }
            public string DeviceType { get; }
            public IEnumerable<string> Capabilities { get; }
            public IEnumerable<V1.PropertyV1> Properties { get; }
            public IEnumerable<DeviceV3> Children { get; }
        }

        /// <summary>
        /// The V2 member set with V3 devices; V4 adds launching as another process's user.
        /// </summary>
        public interface IReaverAdapterV3
        {
            FSharpOption<string> GetSetting(string basename, string key);
            FSharpOption<string> GetLocalizedString(string basename, string key);
            V1.LocaleV1 GetLocale();
            void EnumerateDevices(bool force);
            bool StartRealtime();
            bool PauseRealtime();
            bool ResumeRealtime();
            bool AbortCurrentScript();
            bool CheckAuthentication();
            FSharpOption<Version> GetVersion();
            IEnumerable<V1.AlertV1> GetAlerts();
            bool CheckSystemIdle();
            FSharpOption<V1.OperatingSystemEnumV1> GetOperatingSystem();
            FSharpOption<V1.CpuArchitectureEnumV1> GetCpuArchitecture();
            /// <summary>
            /// Item1 and Item2 are separate options, so a caller checks each before use: a tree may
            /// come without a Guid, or a Guid without a tree.
            /// </summary>
            Tuple<FSharpOption<DeviceV3>, FSharpOption<Guid>> GetDeviceTree();
            Tuple<FSharpOption<DeviceV3>, FSharpOption<Guid>> GetDeviceTree(string xmlFilter);
            bool RegisterEnumerationObserver(V1.IEnumerationObserverV1 observer);
            bool RegisterScriptObserver(V1.IScriptObserverV1 observer);
            FSharpOption<int> RunExecutableWithUserImpersonation(string absolutePath, string[] arguments);
        }
    }
}
