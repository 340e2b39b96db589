/*
 * Reads the model, manufacturer and PPID strings from a device's property list, returning an F#
 * option that is None when no matching property holds a value. Each method composes FSharp.Core
 * Seq and Option functions, with C# lambdas passed through the private converter helper.
 */
using System;
using System.Linq;
using Microsoft.FSharp;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace SydeVel
{
    public static class DeviceConcepts
    {
        /// <summary>
        /// Wraps a C# lambda as an F# function value, the form the FSharp.Core module functions
        /// take as arguments.
        /// </summary>
        private static FSharpFunc<T, TResult> Fun<T, TResult>(Converter<T, TResult> f)
        {
            return FSharpFunc<T, TResult>.FromConverter(f);
        }

        public static FSharpOption<string> getModelFromDevice(DeviceAndTestRecords.Device device)
        {
            // Only the first MODEL-tagged property is examined, so if it has no values the result
            // is None even when a later MODEL property has one.
            return OptionModule.Bind(
                Fun<DeviceAndTestRecords.DeviceProperty, FSharpOption<string>>(prop =>
                    OptionModule.Map(
                        Fun<DeviceAndTestRecords.Value, string>(v => v.LocalizedString),
                        SeqModule.TryHead(prop.Values))),
                SeqModule.TryFind(
                    Fun<DeviceAndTestRecords.DeviceProperty, bool>(p => p.Categories.Any(c => c.Equals(DeviceAndTestRecords.DevicePropertyCategory.MODEL))),
                    device.Properties));
        }
        public static FSharpOption<string> getManufacturerFromDevice(DeviceAndTestRecords.Device device)
        {

            // Same lookup as the model method, matched on the MANUFACTURER category.
            return OptionModule.Bind(
                Fun<DeviceAndTestRecords.DeviceProperty, FSharpOption<string>>(p =>
                    OptionModule.Map(
                        Fun<DeviceAndTestRecords.Value, string>(v => v.LocalizedString),
                        SeqModule.TryHead(p.Values))),
                SeqModule.TryFind(
                    Fun<DeviceAndTestRecords.DeviceProperty, bool>(p => p.Categories.Any(c => c.Equals(DeviceAndTestRecords.DevicePropertyCategory.MANUFACTURER))),
                    device.Properties));
        }
        public static FSharpOption<string> getPpidFromDevice(DeviceAndTestRecords.Device device)
        {
            // Properties whose Key equals "ePPID" (ordinal, case-sensitive) are filtered and those
            // with no values are skipped, so the first one holding a value gives the result.
            return OptionModule.Map(
                Fun<DeviceAndTestRecords.Value, string>(v => v.LocalizedString),
                SeqModule.TryHead(
                    SeqModule.Choose(
                        Fun<DeviceAndTestRecords.DeviceProperty, FSharpOption<DeviceAndTestRecords.Value>>(prop => SeqModule.TryHead(prop.Values)),
                        SeqModule.Filter(
                            Fun<DeviceAndTestRecords.DeviceProperty, bool>(p => string.Equals(p.Key, "ePPID")),
                            device.Properties))));
        }
    } // End of class
}
