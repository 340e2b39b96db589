/*
 * Base class for bindable objects. SetProperty stores a new value and raises PropertyChanged only
 * when the value differs from the old one, and each notification is first traced through a private
 * EventSource. The trace reads the changed property back by reflection and hands its value to a
 * dispatcher. The dispatcher picks a typed event by the value's runtime type and does nothing more
 * when verbose tracing is off.
 */
using System.ComponentModel;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SurfaceDTX.Utility
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Notify about PropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Implements IPropertyChanged interface
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value,
            [CallerMemberName] string propertyName = null)
        {
            // Uses static object.Equals, so value types are boxed and compared by their own
            // Equals, and two nulls count as equal; on a match nothing is stored or raised and
            // false is returned.
            if (Equals(storage, value))
            {
                return false;
            }

            // The field is assigned before notifying, so handlers and the trace read back the new
            // value.
            storage = value;
            OnPropertyChanged(propertyName);

            return true;
        }

        protected void OnPropertyChanged(
                                            [CallerMemberName] string propertyName = null)
        {
            // Tracing runs before subscribers are told, and runs even when no handler is attached.
            LogPropertyChanged(propertyName);
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list, even if a handler unsubscribes on another thread in between.
            var eventHandler = PropertyChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void LogPropertyChanged([CallerMemberName] string propertyName = null)
        {
            string ns = GetType().Namespace;
            string className = GetType().Name;
            // The name must be a public instance property of the runtime type; any other name,
            // including an empty name or an indexer, is not logged.
            var property = string.IsNullOrEmpty(propertyName) ? null : GetType().GetProperty(propertyName);
            if (property == null)
            {
                return;
            }
            // The getter runs on every notification, before the dispatcher checks whether verbose
            // tracing is enabled.
            object value = property.GetValue(this);
            BindableBaseEventSource.Log.PropertyChanged(ns, className, propertyName, value);


        }

        /// <summary>
        /// Each WriteEvent call passes the same id as its method's Event attribute; EventSource
        /// matches them by that id, so the two must change together.
        /// </summary>
        [EventSource(Name = "BBEventSource")]
        private sealed class BindableBaseEventSource : EventSource
        {
            public static BindableBaseEventSource Log = new BindableBaseEventSource();
            [Event(1, Level = EventLevel.Verbose, Message = "{4} change: {0}.{1}.{2}={3}.")]
            public void PropertyChangedString(string ns, string className, string property, string value,string typeName="string")
            {
                WriteEvent(1, ns, className, property, value,typeName);
            }

            [Event(2, Level = EventLevel.Verbose, Message = "{4} change: {0}.{1}.{2}={3}.")]
            public void PropertyChangedInt(string ns, string className, string property, int value, string typeName = "int")
            {
                WriteEvent(2, ns, className, property, value, typeName);
            }

            [Event(3, Level = EventLevel.Verbose, Message = "{4} change: {0}.{1}.{2}={3}.")]
            public void PropertyChangedUInt(string ns, string className, string property, uint value, string typeName = "uint")
            {
                WriteEvent(3, ns, className, property, value, typeName);
            }

            [Event(4, Level = EventLevel.Verbose, Message = "bool change: {0}.{1}.{2}={3}.")]
            public void PropertyChangedBool(string ns, string className, string property, bool value)
            {
                WriteEvent(4, ns, className, property, value);
            }

            [Event(5, Level = EventLevel.Error, Message = "Error: {0}")]
            public void PropertyChangedError(string message)
            {
                WriteEvent(5, message);
            }

            [NonEvent]
            public void PropertyChanged(string ns, string className, string property, object value)
            {
                // Returns at once unless a listener has enabled verbose events, which skips the
                // type tests and string formatting below.
                if (!IsEnabled(EventLevel.Verbose, EventKeywords.All))
                {
                    return;
                }
                // Null is tested first because the fallback's GetType call needs an instance; a
                // null value is logged as the text null with the type name null.
                if (value == null)
                {
                    PropertyChangedString(ns, className, property, "null", "null");
                    return;
                }
                if (value is string)
                {
                    PropertyChangedString(ns, className, property, (string)value, "string");
                    return;
                }
                // The ushort and byte cases widen into the uint event and short widens into the
                // int event, each keeping its own type name, so a ushort 7 is logged through event
                // 3 as 7 with type name ushort.
                if (value is uint)
                {
                    PropertyChangedUInt(ns, className, property, (uint)value, "uint");
                    return;
                }
                if (value is ushort)
                {
                    PropertyChangedUInt(ns, className, property, (ushort)value, "ushort");
                    return;
                }
                if (value is byte)
                {
                    PropertyChangedUInt(ns, className, property, (byte)value, "byte");
                    return;
                }
                if (value is bool)
                {
                    PropertyChangedBool(ns, className, property, (bool)value);
                    return;
                }
                if (value is int)
                {
                    PropertyChangedInt(ns, className, property, (int)value, "int");
                    return;
                }
                if (value is short)
                {
                    PropertyChangedInt(ns, className, property, (short)value, "short");
                    return;
                }
                if (value is sbyte)
                {
                    PropertyChangedUInt(ns, className, property, (uint)(sbyte)value, "sbyte");
                    return;
                }
                // Any other type, such as a double or an enum, is logged as its ToString text
                // together with the runtime type's short name.
                PropertyChangedString(ns, className, property, value.ToString(), value.GetType().Name);
            }
        }
    }
}
