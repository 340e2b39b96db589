// Rebuilt helpers of the missing Torritix.Obviria.FrameworkCore assembly: only the members this part calls.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Threading
{
	/// <summary>
	/// An async mutex: EnterAsync waits for the lock, and disposing its result releases it.
	/// </summary>
	public sealed class LockAsync
	{
		private readonly SemaphoreSlim _Semaphore = new SemaphoreSlim(1, 1);

		public async Task<IDisposable> EnterAsync()
		{
			await _Semaphore.WaitAsync().ConfigureAwait(false);
			return new Releaser(_Semaphore);
		}

		private sealed class Releaser : IDisposable
		{
			private SemaphoreSlim _Semaphore;
			public Releaser(SemaphoreSlim semaphore) { _Semaphore = semaphore; }
			public void Dispose() { Interlocked.Exchange(ref _Semaphore, null)?.Release(); }
		}
	}

	public static class TaskEx
	{
		/// <summary>
		/// Lets the task run on unawaited; its failure is traced so it is never left unobserved.
		/// </summary>
		public static void GoOn(Task task)
		{
			task.ContinueWith(t => Trace.TraceError(t.Exception.ToString()), TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
		}
	}

	public static class ThreadPoolEx
	{
		/// <summary>
		/// Awaiting the result goes on on a thread-pool thread.
		/// </summary>
		public static ThreadPoolAwaitable Yield()
		{
			return new ThreadPoolAwaitable();
		}

		public struct ThreadPoolAwaitable : INotifyCompletion
		{
			public ThreadPoolAwaitable GetAwaiter() { return this; }
			public bool IsCompleted { get { return false; } }
			public void OnCompleted(Action continuation) { ThreadPool.QueueUserWorkItem(state => ((Action)state)(), continuation); }
			public void GetResult() { }
		}
	}
}
