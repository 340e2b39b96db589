using System;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorModels;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Providers.EventMonitor
{
    /// <summary>
    /// An event-monitor plug-in: a subscriber to the publishers whose events are of MonitorModel's type.
    /// </summary>
    public interface IEventMonitorGroup
    {
        Type MonitorModel { get; }
    }

    /// <summary>
    /// A publisher of monitor events that subscribers join (when whitelisted) and leave.
    /// </summary>
    public interface IObservableModel
    {
        void AddSubscription(IEventMonitorGroup subscriber);

        IDisposable Subscribe(IObserver<MonitorModel> subscriber);

        void Close();
    }
}
