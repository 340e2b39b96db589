// Stand-in for Windows.Foundation (IAsyncOperation, TypedEventHandler) and for the AsTask/GetAwaiter extensions of
// System.Runtime.WindowsRuntime: an operation is a task that Cancel() ends as cancelled.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncInfo
    {
        void Cancel();
    }

    public interface IAsyncOperation<TResult> : IAsyncInfo
    {
    }

    internal sealed class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        internal readonly TaskCompletionSource<TResult> Source = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);

        public void Cancel() => Source.TrySetCanceled();
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        /// <summary>
        /// Only this stub's AsyncOperation can be converted: any other IAsyncOperation throws
        /// InvalidCastException here, while the real AsTask accepts any operation.
        /// </summary>
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source) => ((AsyncOperation<TResult>)source).Source.Task;

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source) => source.AsTask().GetAwaiter();
    }
}
