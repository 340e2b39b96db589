/*
 * Wraps a native reaver instance behind the versioned adapter interfaces and converts its alerts,
 * device data and process-launch results into F# types. Alerts are mapped by AlertConverter, which
 * uses PairToTupleConverter to turn each alert's key/value pairs into an F# map. The device-tree
 * calls pair the V1 tree with a Guid option that they get by posting a query message to the
 * phobosState agent and waiting for its reply. Launching a process copies the arguments into a
 * native string vector through ArgumentCollector and turns the native optional int into an F#
 * option.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using FSharpx.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

[CompilationMapping(SourceConstructFlags.Module)]
public static partial class ReaverAdapter
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class ReaverAdapterService : IReaverAdapter.V4.IReaverAdapterV4, IReaverAdapter.V3.IReaverAdapterV3, IReaverAdapter.V2.IReaverAdapterV2, IReaverAdapter.V1.IReaverAdapterV1
    {
        /// <summary>
        /// Agent that answers device-tree queries. The query classes below build each message from
        /// the reply channel the agent hands them.
        /// </summary>
        internal AutoCancelAgent<Phobos.PhobosState.PhobosStateAction> phobosState;
        internal reaver.IReaver reaverInstance;
        /// <summary>
        /// SeqModule.Map is lazy. The alert vector is fetched once per call, but each alert is
        /// converted only when the result is enumerated, and again on every new enumeration.
        /// </summary>
        IEnumerable<IReaverAdapter.V1.AlertV1> IReaverAdapter.V1.IReaverAdapterV1.GetAlerts()
        {
            FSharpFunc<reaver.IAlert, IReaverAdapter.V1.AlertV1> alertConverter = new AlertConverter();
            reaver.IAlert_Vector alerts = reaverInstance.alerts();
            return SeqModule.Map(alertConverter, alerts);
        }

        /// <summary>
        /// The V1 tree is built first, and only then is the agent asked for the Guid. Passing null
        /// as the timeout leaves it unset, so the call blocks until the agent replies.
        /// </summary>
        Tuple<FSharpOption<IReaverAdapter.V1.DeviceV1>, FSharpOption<Guid>> IReaverAdapter.V2.IReaverAdapterV2.GetDeviceTree()
        {
            return new Tuple<FSharpOption<IReaverAdapter.V1.DeviceV1>, FSharpOption<Guid>>(
                ((IReaverAdapter.V1.IReaverAdapterV1)this).GetDeviceTree(),
                phobosState.PostAndReply(new DeviceTreeQuery(), null));
        }

        /// <summary>
        /// Same as the unfiltered overload, but the filter goes to the V1 lookup and the agent gets
        /// a FilteredDeviceTreeQuery message.
        /// </summary>
        Tuple<FSharpOption<IReaverAdapter.V1.DeviceV1>, FSharpOption<Guid>> IReaverAdapter.V2.IReaverAdapterV2.GetDeviceTree(
            string xmlFilter)
        {
            return new Tuple<FSharpOption<IReaverAdapter.V1.DeviceV1>, FSharpOption<Guid>>(
                ((IReaverAdapter.V1.IReaverAdapterV1)this).GetDeviceTree(xmlFilter),
                phobosState.PostAndReply(new FilteredDeviceTreeQuery(), null));
        }

        [CompilationArgumentCounts(new[]
        {
            1,
            1,
            1,
            1,
            1
        })]
        FSharpOption<int> IReaverAdapter.V4.IReaverAdapterV4.RunExecutableAsProcessUser(uint processId, bool elevated,
            bool continueIfElevationFails, string absolutePath, IEnumerable<string> arguments)
        {
            // SeqModule.Iterate is eager, so the vector holds every argument, in order, before the
            // native call runs.
            Common.String_Vector args = new Common.String_Vector();
            SeqModule.Iterate(new ArgumentCollector(args), arguments);
            Common.optionalInt result = reaverInstance.runExecutableAsProcessUser(processId, elevated, continueIfElevationFails,
                absolutePath, args);
            // An absent native result maps to null, which is how F# represents None for this
            // option.
            if (result.isPresent())
            {
                return FSharpOption<int>.Some(result.get());
            }

            return null;
        }
    }

    [Serializable]
    internal sealed partial class VersionConverter : FSharpFunc<reaver.Version, System.Version>
    {
        [DebuggerNonUserCode]
        internal VersionConverter()
        {
        }
    }

    [Serializable]
    internal sealed class PairToTupleConverter : FSharpFunc<KeyValuePair<string, string>, Tuple<string, string>>
    {
        [DebuggerNonUserCode]
        internal PairToTupleConverter()
        {
        }

        /// <summary>
        /// Copies the key and value into a tuple so that MapModule.OfSeq can take the pairs.
        /// </summary>
        public override Tuple<string, string> Invoke(KeyValuePair<string, string> kvp)
        {
            return new Tuple<string, string>(kvp.Key, kvp.Value);
        }
    }

    [Serializable]
    internal sealed class AlertConverter : FSharpFunc<reaver.IAlert, IReaverAdapter.V1.AlertV1>
    {
        [DebuggerNonUserCode]
        internal AlertConverter()
        {
        }

        public override IReaverAdapter.V1.AlertV1 Invoke(reaver.IAlert alert)
        {
            // When keys repeat, MapModule.OfSeq keeps the value that comes last.
            Common.MapStringString keyValues = alert.keyValuesAsString();
            FSharpMap<string, string> values =
                MapModule.OfSeq(
                    SeqModule.Map(new PairToTupleConverter(), keyValues));
            // The alert's type, guid, title, message and trigger time are passed in that order,
            // followed by the key/value map.
            return new IReaverAdapter.V1.AlertV1(alert.typeAsString(), alert.guid(), alert.title(), alert.message(),
                alert.timeTriggered(), values);
        }
    }

    [Serializable]
    internal sealed partial class DeviceV1Converter : FSharpFunc<reaver.IDevice, IReaverAdapter.V1.DeviceV1>
    {
        [DebuggerNonUserCode]
        internal DeviceV1Converter()
        {
        }
    }

    [Serializable]
    internal sealed partial class DeviceV1Mapper : FSharpFunc<reaver.IDevice, IReaverAdapter.V1.DeviceV1>
    {
        [DebuggerNonUserCode]
        internal DeviceV1Mapper()
        {
        }
    }

    [Serializable]
    internal sealed partial class DeviceTreeQuery : FSharpFunc<FSharpAsyncReplyChannel<FSharpOption<Guid>>, Phobos.PhobosState.PhobosStateAction>
    {
        /// <summary>
        /// PostAndReply calls this function with the agent's reply channel to build the message,
        /// and the Guid option it gets back becomes the second item of the GetDeviceTree tuple.
        /// </summary>
        [DebuggerNonUserCode]
        internal DeviceTreeQuery()
        {
        }
    }

    [Serializable]
    internal sealed partial class FilteredDeviceTreeQuery : FSharpFunc<FSharpAsyncReplyChannel<FSharpOption<Guid>>, Phobos.PhobosState.PhobosStateAction>
    {
        [DebuggerNonUserCode]
        internal FilteredDeviceTreeQuery()
        {
        }
    }

    [Serializable]
    internal sealed partial class DeviceV3Converter : FSharpFunc<reaver.IDevice, IReaverAdapter.V3.DeviceV3>
    {
        [DebuggerNonUserCode]
        internal DeviceV3Converter()
        {
        }
    }

    [Serializable]
    internal sealed partial class RootDeviceQuery : FSharpFunc<FSharpAsyncReplyChannel<FSharpOption<Guid>>, Phobos.PhobosState.PhobosStateAction>
    {
        [DebuggerNonUserCode]
        internal RootDeviceQuery()
        {
        }
    }

    [Serializable]
    internal sealed partial class DeviceV3Mapper : FSharpFunc<reaver.IDevice, IReaverAdapter.V3.DeviceV3>
    {
        [DebuggerNonUserCode]
        internal DeviceV3Mapper()
        {
        }
    }

    [Serializable]
    internal sealed partial class RootDeviceRequest : FSharpFunc<FSharpAsyncReplyChannel<FSharpOption<Guid>>, Phobos.PhobosState.PhobosStateAction>
    {
        [DebuggerNonUserCode]
        internal RootDeviceRequest()
        {
        }
    }

    [Serializable]
    internal sealed class ArgumentCollector : FSharpFunc<string, Unit>
    {
        /// <summary>
        /// This is the caller's vector, not a copy, so each Invoke adds to the same vector the
        /// caller later passes on.
        /// </summary>
        public Common.String_Vector args;

        [DebuggerNonUserCode]
        internal ArgumentCollector(Common.String_Vector args)
        {
            this.args = args;
        }

        /// <summary>
        /// Appends one argument per call. Returning null gives the F# unit value that Iterate
        /// expects.
        /// </summary>
        public override Unit Invoke(string x)
        {
            args.Add(x);
            return null;
        }
    }
}
