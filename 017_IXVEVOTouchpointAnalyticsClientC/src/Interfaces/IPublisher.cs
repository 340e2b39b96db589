using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces
{
    /// <summary>
    /// Receives the notifications of a publisher of type T.
    /// </summary>
    public interface ISubscriber<T>
    {
        string Name { get; }

        void Notified(IPublisher<T> publisher);
    }

    /// <summary>
    /// Holds subscribers and notifies them; a subscriber acknowledges through OnCompleted.
    /// </summary>
    public interface IPublisher<T>
    {
        string Name { get; }

        void Attach(ISubscriber<T> subscriber);

        void Detach(ISubscriber<T> subscriber);

        void Notify();

        void OnCompleted(ISubscriber<T> subscriber);
    }

    /// <summary>
    /// A publisher that is also told when a subscriber failed to take a notification.
    /// </summary>
    public interface IPublisherV2<T> : IPublisher<T>
    {
        void OnError(ISubscriber<T> subscriber, Exception exception);
    }
}
