/*
 * Declares the fourth adapter contract, again nested in a static class named for its version. Its
 * members match IReaverAdapterV2 except that the device tree uses V3.DeviceV3 and
 * RunExecutableAsProcessUser is added. It does not extend IReaverAdapterV2, so an implementation
 * of one is not usable as the other.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;

namespace IReaverAdapter
{
    public static class V4
    {
        public interface IReaverAdapterV4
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
            /// The device tree now holds V3.DeviceV3, and the pair of options still lets the device
            /// and the Guid be absent separately.
            /// </summary>
            Tuple
            <
                Microsoft.FSharp.Core.FSharpOption<V3.DeviceV3>,
                Microsoft.FSharp.Core.FSharpOption<Guid>
            > GetDeviceTree();

            Tuple
            <
                Microsoft.FSharp.Core.FSharpOption<V3.DeviceV3>,
                Microsoft.FSharp.Core.FSharpOption<Guid>
            > GetDeviceTree(string xmlFilter);

            bool RegisterEnumerationObserver(V1.IEnumerationObserverV1 observer);
            bool RegisterScriptObserver(V1.IScriptObserverV1 observer);
            FSharpOption<int> RunExecutableWithUserImpersonation(string absolutePath, string[] arguments);

            /// <summary>
            /// Takes a UInt32 process id, an elevation request and a flag to carry on if elevation
            /// fails, and its arguments are an IEnumerable rather than the string array used above.
            /// </summary>
            FSharpOption<int> RunExecutableAsProcessUser
            (
                UInt32 processId,
                bool elevated,
                bool continueIfElevationFails,
                string absolutePath,
                IEnumerable<string> arguments
            );
        }
    }
}
