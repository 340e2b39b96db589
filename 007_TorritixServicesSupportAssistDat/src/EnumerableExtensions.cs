using System;
using System.Collections.Generic;

namespace Microsoft.Practices.ObjectBuilder2
{
    /// <summary>
    /// The ForEach extension DataAccess.CdmSubscription.cs imports with this namespace (the old Unity package's
    /// helper, not served): runs the action on each item in order.
    /// </summary>
    internal static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
            {
                action(item);
            }
        }
    }
}
