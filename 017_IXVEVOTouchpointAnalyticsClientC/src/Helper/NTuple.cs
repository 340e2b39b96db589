namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// NTuple
    /// </summary>
    /// <typeparam name="T">Any type</typeparam>
    public class NTuple<T> : IEquatable<NTuple<T>>
    {
        /// <summary>
        /// The values
        /// </summary>
        public readonly T[] Values;

        /// <summary>
        /// Initializes a new instance of the <see cref="NTuple{T}"/> class.
        /// </summary>
        /// <param name="values">The values.</param>
        public NTuple(IEnumerable<T> values)
        {
            // The values are copied once into an array, so later changes to the source sequence do
            // not affect equality or the hash.
            Values = values.ToArray();
        }

        /// <summary>
        /// Equals to.
        /// </summary>
        /// <param name="other">The tuple.</param>
        /// <returns>True/False</returns>
        public bool Equals(NTuple<T> other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (other == null)
            {
                return false;
            }

            int length = Values.Length;
            if (length != other.Values.Length)
            {
                return false;
            }

            for (int i = 0; i < length; i++)
            {
                // The static object.Equals is used, so two null elements compare as equal and each
                // element's own Equals decides the rest.
                if (!Equals(Values[i], other.Values[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// determines whether this instance and a specified object, which must also be a System.Object, have the same value.
        /// </summary>
        /// <param name="obj">The other object.</param>
        /// <returns>
        /// true if equal; otherwise false.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An object of another type turns into null through "as", and the typed Equals then
            // returns false.
            return (obj != null && Equals(obj as NTuple<T>));
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer that is the hash code for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            // Equal tuples hash alike because the elements are combined in order. For the values 1
            // and 2 the hash is (17*37+1)*37+2 = 23312.
            return Values.Aggregate(17, (current, value) => (current * 37) + (value != null ? value.GetHashCode() : 0));
        }
    }
}
