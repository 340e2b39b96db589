/*
 * Holds shared default values for the outgoing JSON message types, plus a static counter. The two
 * defaults are built once, when the class is first used, and are then reused by reference wherever
 * they are read.
 */
using FSharp.Data;

namespace SydeVel.StartupCode
{
    internal static partial class MessageTypeHelpers
    {
        /// <summary>
        /// All thirteen constructor arguments are null, so every setting in this default starts out
        /// unset.
        /// </summary>
        internal static readonly global::SydeVel.MessageTypeHelpers.Validated.Outgoing.JsonMessageSettings
          DefaultMessageSettings = new global::SydeVel.MessageTypeHelpers.Validated.Outgoing.JsonMessageSettings(null, null, null, null, null, null, null, null, null, null, null, null, null);

        /// <summary>
        /// Positions that take IJsonDocument arrays get empty arrays instead of null. Code that
        /// iterates them sees zero items rather than a null reference. The other positions are
        /// null.
        /// </summary>
        internal static readonly global::SydeVel.MessageTypeHelpers.Validated.Outgoing.JsonMessage
          DefaultMessage = new global::SydeVel.MessageTypeHelpers.Validated.Outgoing.JsonMessage(null, null, null, null, null, null, null, null, new global::FSharp.Data.Runtime.BaseTypes.IJsonDocument[0], new global::FSharp.Data.Runtime.BaseTypes.IJsonDocument[0], new global::FSharp.Data.Runtime.BaseTypes.IJsonDocument[0], new global::FSharp.Data.Runtime.BaseTypes.IJsonDocument[0], null, null, new global::FSharp.Data.Runtime.BaseTypes.IJsonDocument[0], new global::FSharp.Data.Runtime.BaseTypes.IJsonDocument[0], new global::FSharp.Data.Runtime.BaseTypes.IJsonDocument[0], null, new global::FSharp.Data.Runtime.BaseTypes.IJsonDocument[0], new global::FSharp.Data.Runtime.BaseTypes.IJsonDocument[0], new global::FSharp.Data.Runtime.BaseTypes.IJsonDocument[0], null, null, null, null, null, new global::FSharp.Data.Runtime.BaseTypes.IJsonDocument[0]);

        /// <summary>
        /// Starts at zero, the default for a static int field.
        /// </summary>
        internal static int
          MessageCounter;
    }
}
