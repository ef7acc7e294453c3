// Stand-in for Prism 6 (Prism.Events): an event carrying a payload from publishers to subscribers.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    /// <summary>
    /// The thread a subscriber is called on.
    /// </summary>
    public enum ThreadOption
    {
        /// <summary>The publisher's thread, before Publish returns.</summary>
        PublisherThread
    }

    /// <summary>
    /// Subscribers are kept alive and called on the publisher's thread, in the order they subscribed.
    /// </summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
        {
            Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);
        }

        public void Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            lock (_subscribers)
            {
                _subscribers.Add(action);
            }
        }

        public void Publish(TPayload payload)
        {
            List<Action<TPayload>> subscribers;
            lock (_subscribers)
            {
                subscribers = new List<Action<TPayload>>(_subscribers);
            }
            foreach (var action in subscribers)
            {
                action(payload);
            }
        }
    }
}
