using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using reaver;

// Walking the device tree for proxy-GUID values, and the small helpers of the resolver.
public static partial class ProxyGuidResolver
{
    internal static FSharpOption<T> someHelper<T>(bool succeeded, T value) => succeeded ? FSharpOption<T>.Some(value) : null;

    /// <summary>Every resource as one sequence: the fixed ones, then app-state, client and device values.</summary>
    public static IEnumerable<ProxyGuidRecords.ProxyGuidStruct> flattenProxyGuidResources(ProxyGuidRecords.ProxyGuidResources resources)
    {
        var fixedValues = new[] { resources.buildId, resources.country, resources.language, resources.oSLanguageCode, resources.settingsCountry, resources.variant, resources.variantName };
        return SeqModule.Append(fixedValues, SeqModule.Append(resources.appstateMap, SeqModule.Append(resources.clientDeterminedMap, resources.deviceTreeMap)));
    }

    /// <summary>
    /// Captures the device's property values named by the mappings, then those of the devices
    /// below it: (mappings still to find, values captured).
    /// </summary>
    public static Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>> getDeviceTreeValues(IDevice device, IEnumerable<ProxyGuidRecords.ProxyGuidStruct> keyToKeyMapping, IEnumerable<ProxyGuidRecords.ProxyGuidStruct> keyToValueMapping)
    {
        var afterProperties = SeqModule.Fold(new PropertyCaptureStep(), Tuple.Create(keyToKeyMapping, keyToValueMapping), device.properties());
        return SeqModule.Fold(new DeviceCaptureStep(), afterProperties, device.children());
    }

    /// <summary>The url with the placeholder replaced by the matched value; None when nothing matched.</summary>
    internal static FSharpOption<string> handleSubResult(string url, string placeholder, FSharpOption<ProxyGuidRecords.ProxyGuidStruct> matched)
    {
        if (matched == null || matched.Value.keyOrValue == null)
        {
            Logger.Log.Debug("No value to substitute for {0}", placeholder);
            return null;
        }
        return FSharpOption<string>.Some(url.Replace(placeholder, matched.Value.keyOrValue.Value));
    }

    internal sealed partial class ComparePropertyFold
    {
        public override Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>> Invoke(Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>> state, ProxyGuidRecords.ProxyGuidStruct keyMap) =>
            capturePropertyValue(property, keyMap, state.Item1, state.Item2);
    }

    internal sealed partial class PropertyCaptureStep
    {
        public override Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>> Invoke(Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>> state, IDeviceProperty property) =>
            compareProperty(property, state.Item1, state.Item2);
    }

    internal sealed partial class DeviceCaptureStep
    {
        public override Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>> Invoke(Tuple<IEnumerable<ProxyGuidRecords.ProxyGuidStruct>, IEnumerable<ProxyGuidRecords.ProxyGuidStruct>> state, IDevice device) =>
            getDeviceTreeValues(device, state.Item1, state.Item2);
    }
}
