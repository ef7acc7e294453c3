// Stand-in for Prism 6 (Prism.Events): the event aggregator handing out one event object per event type.
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// Keeps one instance of each event type. Subscribers on <see cref="ThreadOption.UIThread"/> are
    /// called through the dispatcher of the thread that built the aggregator.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType { Dispatcher = _dispatcher };
                    _events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }

    public abstract class EventBase
    {
        /// <summary>Dispatcher of the UI thread, for subscribers on <see cref="ThreadOption.UIThread"/>.</summary>
        public Dispatcher Dispatcher { get; set; }
    }
}
