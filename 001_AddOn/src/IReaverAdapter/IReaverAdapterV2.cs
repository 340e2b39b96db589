/*
 * Declares the second adapter contract, nested in a static class so that the version name
 * qualifies the interface. It covers setting and localized-string lookup, device enumeration,
 * realtime start, pause and resume, alerts, system queries, observer registration and running an
 * executable under user impersonation.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;

namespace IReaverAdapter
{
    public static class V2
    {
        public interface IReaverAdapterV2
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
            /// Both GetDeviceTree overloads return a pair of options, a device and a Guid, so
            /// either part can be absent independently of the other.
            /// </summary>
            Tuple
            <
                Microsoft.FSharp.Core.FSharpOption<V1.DeviceV1>,
                Microsoft.FSharp.Core.FSharpOption<Guid>
            > GetDeviceTree();

            Tuple
            <
                Microsoft.FSharp.Core.FSharpOption<V1.DeviceV1>,
                Microsoft.FSharp.Core.FSharpOption<Guid>
            > GetDeviceTree(string xmlFilter);

            bool RegisterEnumerationObserver(V1.IEnumerationObserverV1 observer);
            bool RegisterScriptObserver(V1.IScriptObserverV1 observer);
            /// <summary>
            /// Returns an optional int, so a run can produce no value at all.
            /// </summary>
            FSharpOption<int> RunExecutableWithUserImpersonation(string absolutePath, string[] arguments);
        }
    }
}
