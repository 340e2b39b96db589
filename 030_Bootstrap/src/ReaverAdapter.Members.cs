/*
 * Adapts the native engine instance to the add-on adapter contracts. Most members forward one call
 * to the engine and turn its optional values into F# options, where null stands for None. Device
 * trees are copied by small converter objects handed to OptionModule.Map: a V1 converter for V1
 * results and a V3 one for V3 and V4. Map runs the converter only when the engine reports a tree.
 * The V3 and V4 tree calls also post a query to the shared state agent and pair its optional Guid
 * with the tree, and the V4 calls reuse the V3 ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FSharpx.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using IReaverAdapter;
using PhobosTelemetry;

// The engine adapter's members common to the four contract versions, and its converters.
public static partial class ReaverAdapter
{
    public partial class ReaverAdapterService
    {
        /// <summary>
        /// Keeps the engine instance for the forwarding calls and the state agent, which only the
        /// V3 and V4 tree calls post to.
        /// </summary>
        public ReaverAdapterService(reaver.IReaver reaverInstance, AutoCancelAgent<Phobos.PhobosState.PhobosStateAction> phobosState)
        {
            this.reaverInstance = reaverInstance;
            this.phobosState = phobosState;
        }

        /// <summary>
        /// An absent engine value becomes None; GetLocalizedString below takes the same path with
        /// the engine's localized lookup.
        /// </summary>
        public FSharpOption<string> GetSetting(string basename, string key) => TelemetryHelper.optionalStringToOption(reaverInstance.setting(basename, key));
        public FSharpOption<string> GetLocalizedString(string basename, string key) => TelemetryHelper.optionalStringToOption(reaverInstance.localizedString(basename, key));

        public V1.LocaleV1 GetLocale()
        {
            // Reads the engine locale once so language, customer and variant all come from the
            // same object.
            reaver.ILocale locale = reaverInstance.locale();
            return new V1.LocaleV1(locale.language(), locale.customer(), locale.variant());
        }

        public void EnumerateDevices(bool force) => reaverInstance.enumerate(force);
        public bool StartRealtime() => reaverInstance.startRealtime();
        public bool PauseRealtime() => reaverInstance.pauseRealtime();
        public bool ResumeRealtime() => reaverInstance.resumeRealtime();
        public bool AbortCurrentScript() => reaverInstance.abortCurrentScript();
        public bool CheckAuthentication() => reaverInstance.checkAuthentication();
        public bool CheckSystemIdle() => reaverInstance.checkSystemIdle();
        /// <summary>
        /// The engine's optional version is first made an F# option, and Map runs VersionConverter
        /// only when it is Some.
        /// </summary>
        public FSharpOption<Version> GetVersion() => OptionModule.Map(new VersionConverter(), Phobos.Helper.optionalVersionToOption(reaverInstance.version()));
        /// <summary>
        /// Calls through the V1 contract interface, so the result is whatever that interface's
        /// implementation returns.
        /// </summary>
        public IEnumerable<V1.AlertV1> GetAlerts() => ((V1.IReaverAdapterV1)this).GetAlerts();

        /// <summary>
        /// Parses ignoring case, so "abc" and "ABC" match the same member; an absent value or a
        /// name with no match gives None. Enum.TryParse also accepts a numeric string and returns
        /// that value.
        /// </summary>
        private static FSharpOption<T> ParseEnum<T>(Common.optionalString value) where T : struct =>
            value.isPresent() && Enum.TryParse(value.get(), true, out T parsed) ? FSharpOption<T>.Some(parsed) : null;

        public FSharpOption<V1.OperatingSystemEnumV1> GetOperatingSystem() => ParseEnum<V1.OperatingSystemEnumV1>(reaverInstance.operatingSystem());
        public FSharpOption<V1.CpuArchitectureEnumV1> GetCpuArchitecture() => ParseEnum<V1.CpuArchitectureEnumV1>(reaverInstance.cpuArchitecture());

        /// <summary>
        /// Lifts the engine's optional device into an F# option so OptionModule.Map can skip
        /// conversion when there is no tree.
        /// </summary>
        private static FSharpOption<reaver.IDevice> Tree(reaver.optionalDevice tree) => tree.isPresent() ? FSharpOption<reaver.IDevice>.Some(tree.get()) : null;

        public FSharpOption<V1.DeviceV1> GetDeviceTree() => OptionModule.Map(new DeviceV1Converter(), Tree(reaverInstance.deviceTree()));
        /// <summary>
        /// The filter string goes to the engine unchanged; DeviceV1Mapper applies the same
        /// transformation as DeviceV1Converter.
        /// </summary>
        public FSharpOption<V1.DeviceV1> GetDeviceTree(string xmlFilter) => OptionModule.Map(new DeviceV1Mapper(), Tree(reaverInstance.deviceTree(xmlFilter)));

        /// <summary>
        /// Both halves are read on each call. The tree comes from the engine. The Guid comes from
        /// posting the action that RootDeviceQuery builds to the state agent and waiting for the
        /// reply, with null passing no timeout.
        /// </summary>
        Tuple<FSharpOption<V3.DeviceV3>, FSharpOption<Guid>> V3.IReaverAdapterV3.GetDeviceTree() =>
            Tuple.Create(OptionModule.Map(new DeviceV3Converter(), Tree(reaverInstance.deviceTree())), phobosState.PostAndReply(new RootDeviceQuery(), null));
        /// <summary>
        /// Same pair as the unfiltered call, with the filter applied to the tree only;
        /// RootDeviceRequest builds the same GetSystemInfoGuid action as RootDeviceQuery.
        /// </summary>
        Tuple<FSharpOption<V3.DeviceV3>, FSharpOption<Guid>> V3.IReaverAdapterV3.GetDeviceTree(string xmlFilter) =>
            Tuple.Create(OptionModule.Map(new DeviceV3Mapper(), Tree(reaverInstance.deviceTree(xmlFilter))), phobosState.PostAndReply(new RootDeviceRequest(), null));
        /// <summary>
        /// V4 adds nothing here: both overloads cast to the V3 interface and return its pair.
        /// </summary>
        Tuple<FSharpOption<V3.DeviceV3>, FSharpOption<Guid>> V4.IReaverAdapterV4.GetDeviceTree() => ((V3.IReaverAdapterV3)this).GetDeviceTree();
        Tuple<FSharpOption<V3.DeviceV3>, FSharpOption<Guid>> V4.IReaverAdapterV4.GetDeviceTree(string xmlFilter) => ((V3.IReaverAdapterV3)this).GetDeviceTree(xmlFilter);

        /// <summary>The add-on observer contracts carry no callbacks, so there is nothing to register with the engine.</summary>
        public bool RegisterEnumerationObserver(V1.IEnumerationObserverV1 observer)
        {
            // Returns false so the caller knows the observer was not registered; the observer is
            // never stored or called.
            Logger.Log.Warn("Addon enumeration observers are not supported");
            return false;
        }

        public bool RegisterScriptObserver(V1.IScriptObserverV1 observer)
        {
            // Script observers follow the same rule: every call warns and returns false, whatever
            // the argument.
            Logger.Log.Warn("Addon script observers are not supported");
            return false;
        }

        public FSharpOption<int> RunExecutableWithUserImpersonation(string absolutePath, string[] arguments)
        {
            // The arguments are copied into the engine's native string vector, and an absent
            // engine result becomes None.
            Common.optionalInt result = reaverInstance.runExecutableWithUserImpersonation(absolutePath, new Common.String_Vector(arguments));
            return result.isPresent() ? FSharpOption<int>.Some(result.get()) : null;
        }
    }

    internal sealed partial class VersionConverter
    {
        /// <summary>
        /// Builds a three-part version, so Revision is -1; for example, major 4, minor 2 and
        /// buildId 17 give 4.2.17.
        /// </summary>
        public override Version Invoke(reaver.Version version) => new Version((int)version.major, (int)version.minor, (int)version.buildId);
    }

    internal sealed partial class DeviceV1Converter
    {
        /// <summary>
        /// The V1 tree drops type and capabilities; ReaverTransformations shows what each shape
        /// keeps.
        /// </summary>
        public override V1.DeviceV1 Invoke(reaver.IDevice device) => ReaverTransformations.transformIDeviceToDeviceV1(device);
    }

    internal sealed partial class DeviceV1Mapper
    {
        public override V1.DeviceV1 Invoke(reaver.IDevice device) => ReaverTransformations.transformIDeviceToDeviceV1(device);
    }

    internal sealed partial class DeviceV3Converter
    {
        /// <summary>
        /// The V3 shape, used for both V3 and V4 results.
        /// </summary>
        public override V3.DeviceV3 Invoke(reaver.IDevice device) => ReaverTransformations.transformIDeviceToDevice(device);
    }

    internal sealed partial class DeviceV3Mapper
    {
        public override V3.DeviceV3 Invoke(reaver.IDevice device) => ReaverTransformations.transformIDeviceToDevice(device);
    }

    internal sealed partial class DeviceTreeQuery
    {
        /// <summary>
        /// Wraps the reply channel that PostAndReply supplies in the GetSystemInfoGuid action; the
        /// three builders below produce the same action.
        /// </summary>
        public override Phobos.PhobosState.PhobosStateAction Invoke(FSharpAsyncReplyChannel<FSharpOption<Guid>> rc) => Phobos.PhobosState.PhobosStateAction.NewGetSystemInfoGuid(rc);
    }

    internal sealed partial class FilteredDeviceTreeQuery
    {
        public override Phobos.PhobosState.PhobosStateAction Invoke(FSharpAsyncReplyChannel<FSharpOption<Guid>> rc) => Phobos.PhobosState.PhobosStateAction.NewGetSystemInfoGuid(rc);
    }

    internal sealed partial class RootDeviceQuery
    {
        public override Phobos.PhobosState.PhobosStateAction Invoke(FSharpAsyncReplyChannel<FSharpOption<Guid>> rc) => Phobos.PhobosState.PhobosStateAction.NewGetSystemInfoGuid(rc);
    }

    internal sealed partial class RootDeviceRequest
    {
        public override Phobos.PhobosState.PhobosStateAction Invoke(FSharpAsyncReplyChannel<FSharpOption<Guid>> rc) => Phobos.PhobosState.PhobosStateAction.NewGetSystemInfoGuid(rc);
    }
}
