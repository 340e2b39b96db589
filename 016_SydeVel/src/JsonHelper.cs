using System;
using System.Collections;
using Microsoft.FSharp.Core;

/// <summary>Settings read from an incoming JSON message: a value, or not specified in the message.</summary>
public static class JsonHelper
{
    [Serializable]
    public abstract class JsonSetting<T> : IEquatable<JsonSetting<T>>, IStructuralEquatable, IComparable, IStructuralComparable
    {
        internal JsonSetting(int tag) { Tag = tag; }

        /// <summary>0 NotSpecified, 1 Value.</summary>
        public int Tag { get; }
        public static JsonSetting<T> NotSpecified { get; } = new NotSpecifiedCase();
        public static JsonSetting<T> NewValue(T item) => new Value(item);
        public bool IsNotSpecified => Tag == 0;
        public bool IsValue => Tag == 1;

        public bool Equals(JsonSetting<T> obj) => Equals(obj, LanguagePrimitives.GenericEqualityComparer);
        public override bool Equals(object obj) => Equals(obj as JsonSetting<T>);
        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is JsonSetting<T> other && other.Tag == Tag && (Tag == 0 || comp.Equals(((Value)this).item, ((Value)other).item));
        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        public int GetHashCode(IEqualityComparer comp) => Tag == 0 ? 0 : -1640531527 + (((Value)this).item == null ? 0 : comp.GetHashCode(((Value)this).item)) + 64;
        public int CompareTo(object obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);
        public int CompareTo(object obj, IComparer comp)
        {
            var other = (JsonSetting<T>)obj;
            if (other == null) return 1;
            if (Tag != other.Tag) return Tag - other.Tag;
            return Tag == 0 ? 0 : comp.Compare(((Value)this).item, ((Value)other).item);
        }

        public override string ToString() => Tag == 0 ? "NotSpecified" : "Value " + ((Value)this).item;

        [Serializable]
        public sealed class Value : JsonSetting<T>
        {
            internal readonly T item;
            internal Value(T item) : base(1) { this.item = item; }
            public T Item => item;
        }

        [Serializable]
        internal sealed class NotSpecifiedCase : JsonSetting<T>
        {
            internal NotSpecifiedCase() : base(0) { }
        }
    }
}
