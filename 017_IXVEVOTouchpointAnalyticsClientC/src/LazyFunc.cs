using System;
using System.Threading;

namespace IXVEVO.TouchpointAnalyticsClient.Commons
{
    /// <summary>
    /// A thread-safe lazy value whose factory can be run again through Refresh.
    /// </summary>
    public sealed class LazyFunc<T>
    {
        private readonly Func<T> _func;
        private readonly Lazy<T> _lazy;

        public LazyFunc(Func<T> func)
        {
            _func = func ?? throw new ArgumentNullException(nameof(func));
            _lazy = new Lazy<T>(func, LazyThreadSafetyMode.ExecutionAndPublication);
        }

        public T Value => _lazy.Value;

        public bool IsValueCreated => _lazy.IsValueCreated;

        /// <summary>
        /// Returns a new, not yet evaluated LazyFunc over the same factory.
        /// </summary>
        public LazyFunc<T> Refresh()
        {
            return new LazyFunc<T>(_func);
        }
    }
}
