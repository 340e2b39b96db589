// Stand-in for WMI (System.Management): event subscriptions, answered with the events (instances of the event
// class) that the repository file holds.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace System.Management
{
    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public delegate void StoppedEventHandler(object sender, StoppedEventArgs e);

    public abstract class ManagementEventArgs : EventArgs
    {
        internal ManagementEventArgs(object context)
        {
            Context = context;
        }

        public object Context { get; }
    }

    public class EventArrivedEventArgs : ManagementEventArgs
    {
        internal EventArrivedEventArgs(object context, ManagementBaseObject newEvent) : base(context)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; }
    }

    public class StoppedEventArgs : ManagementEventArgs
    {
        internal StoppedEventArgs(object context, ManagementStatus status) : base(context)
        {
            Status = status;
        }

        public ManagementStatus Status { get; }
    }

    public class ManagementEventWatcher : Component
    {
        private readonly object gate = new object();
        private ManagementScope scope;
        private EventQuery query;
        private EventWatcherOptions options;
        private Queue<ManagementBaseObject> pending;
        private ManualResetEvent stopped = new ManualResetEvent(true);
        private int generation;

        public ManagementEventWatcher() : this((ManagementScope)null, null, null) { }

        public ManagementEventWatcher(EventQuery query) : this((ManagementScope)null, query, null) { }

        public ManagementEventWatcher(string query) : this((ManagementScope)null, new EventQuery(query), null) { }

        public ManagementEventWatcher(ManagementScope scope, EventQuery query) : this(scope, query, null) { }

        public ManagementEventWatcher(string scope, string query) : this(new ManagementScope(scope), new EventQuery(query), null) { }

        public ManagementEventWatcher(string scope, string query, EventWatcherOptions options)
            : this(new ManagementScope(scope), new EventQuery(query), options) { }

        public ManagementEventWatcher(ManagementScope scope, EventQuery query, EventWatcherOptions options)
        {
            Scope = scope;
            Query = query;
            Options = options;
        }

        public event EventArrivedEventHandler EventArrived;

        public event StoppedEventHandler Stopped;

        public ManagementScope Scope
        {
            get => scope;
            set => scope = value ?? new ManagementScope();
        }

        public EventQuery Query
        {
            get => query;
            set => query = value ?? new EventQuery();
        }

        public EventWatcherOptions Options
        {
            get => options;
            set => options = value ?? new EventWatcherOptions();
        }

        /// <summary>
        /// Subscribes: the matching events of the repository file are raised through EventArrived, in file
        /// order, on a thread of the watcher's own, until Stop.
        /// </summary>
        public void Start()
        {
            // Unlike WMI, this stub reads the file's events once at Start and replays them. No
            // later event ever arrives, and EventArrived goes quiet after the last one.
            List<ManagementBaseObject> events = Repository.Query(Scope.NamespaceName, Query.QueryString);
            int started;
            lock (gate)
            {
                started = ++generation;
                stopped.Reset();
            }
            var thread = new Thread(() =>
            {
                foreach (ManagementBaseObject e in events)
                {
                    lock (gate)
                        if (generation != started)
                            return;
                    try
                    {
                        EventArrived?.Invoke(this, new EventArrivedEventArgs(null, e));
                    }
                    catch (Exception)
                    {
                        // WMI delivers events through a callback sink; a handler's exception does not end the process.
                    }
                }
            });
            thread.IsBackground = true;
            thread.Name = "WMI event delivery";
            thread.Start();
        }

        public void Stop()
        {
            bool wasRunning;
            lock (gate)
            {
                wasRunning = !stopped.WaitOne(0);
                generation++;
                // Clearing pending makes the next WaitForNextEvent read the file again and start
                // over from its first event, a replay WMI does not do.
                pending = null;
                stopped.Set();
            }
            if (wasRunning)
                Stopped?.Invoke(this, new StoppedEventArgs(null, ManagementStatus.CallCanceled));
        }

        /// <summary>
        /// Returns the next matching event of the repository file; when none is left it waits for
        /// Options.Timeout (then throws Timedout) or for Stop (then throws CallCanceled).
        /// </summary>
        public ManagementBaseObject WaitForNextEvent()
        {
            ManualResetEvent cancel;
            lock (gate)
            {
                if (pending == null)
                {
                    pending = new Queue<ManagementBaseObject>(Repository.Query(Scope.NamespaceName, Query.QueryString));
                    stopped.Reset();
                }
                if (pending.Count > 0)
                    return pending.Dequeue();
                cancel = stopped;
            }
            TimeSpan timeout = Options.Timeout;
            bool canceled = timeout == ManagementOptions.InfiniteTimeout || timeout.TotalMilliseconds > int.MaxValue
                ? cancel.WaitOne()
                : cancel.WaitOne(timeout);
            if (canceled)
                throw new ManagementException(ManagementStatus.CallCanceled, "Call cancelled");
            throw new ManagementException(ManagementStatus.Timedout, "Timed out");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Stop();
            base.Dispose(disposing);
        }
    }
}
