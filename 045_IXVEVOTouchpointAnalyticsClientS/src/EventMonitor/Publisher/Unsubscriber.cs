/*
 * Removes one observer from a publisher's observer list when disposed; the field refers to the
 * publisher's own list instance, not a copy.
 */
using System;
using System.Collections.Generic;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorModels;

namespace IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor.Publisher
{
    /// <summary>
    /// A class to manage observers
    /// </summary>
    internal class Unsubscriber : IDisposable
    {
        private readonly List<IObserver<MonitorModel>> _subscribed;
        private readonly IObserver<MonitorModel> _observer;

        public Unsubscriber(List<IObserver<MonitorModel>> observers, IObserver<MonitorModel> observer)
        {
            this._subscribed = observers;
            this._observer = observer;
        }

        public void Dispose()
        {
            // A null observer or a null or empty list makes this a no-op, and the Contains check
            // makes a repeated Dispose harmless.
            if (this._observer == null) return;
            if (this._subscribed == null || this._subscribed.Count == 0) return;
            if (this._subscribed.Contains(this._observer))
            {
                this._subscribed.Remove(this._observer);
            }
        }
    }
}
