// Stand-in for Prism 6 (Prism.Events): an event carrying a payload from publishers to subscribers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Prism.Events
{
    /// <summary>
    /// The thread a subscriber is called on.
    /// </summary>
    public enum ThreadOption
    {
        /// <summary>The publisher's thread, before Publish returns.</summary>
        PublisherThread,
        /// <summary>The UI thread, through its dispatcher.</summary>
        UIThread,
        /// <summary>A thread pool thread.</summary>
        BackgroundThread
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        /// <summary>
        /// Subscribes on the publisher's thread. Unless <paramref name="keepSubscriberReferenceAlive"/>,
        /// the subscriber is held weakly and dropped once collected.
        /// </summary>
        public void Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
        {
            Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);
        }

        public void Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            lock (_subscriptions)
            {
                _subscriptions.Add(new Subscription(action, threadOption, keepSubscriberReferenceAlive));
            }
        }

        public void Publish(TPayload payload)
        {
            List<KeyValuePair<Action<TPayload>, ThreadOption>> targets;
            lock (_subscriptions)
            {
                targets = _subscriptions.Select(s => new KeyValuePair<Action<TPayload>, ThreadOption>(s.GetAction(), s.ThreadOption)).ToList();
                _subscriptions.RemoveAll(s => !s.IsAlive);
            }
            foreach (var target in targets.Where(t => t.Key != null))
            {
                var action = target.Key;
                switch (target.Value)
                {
                    case ThreadOption.UIThread:
                        Dispatcher.BeginInvoke(action, payload);
                        break;
                    case ThreadOption.BackgroundThread:
                        ThreadPool.QueueUserWorkItem(_ => action(payload));
                        break;
                    default:
                        action(payload);
                        break;
                }
            }
        }

        private class Subscription
        {
            private readonly Action<TPayload> _action;
            private readonly WeakReference _target;
            private readonly MethodInfo _method;

            public Subscription(Action<TPayload> action, ThreadOption threadOption, bool keepAlive)
            {
                ThreadOption = threadOption;
                if (keepAlive || action.Target == null)
                {
                    _action = action;
                }
                else
                {
                    _target = new WeakReference(action.Target);
                    _method = action.Method;
                }
            }

            public ThreadOption ThreadOption { get; }

            public bool IsAlive => _action != null || _target.IsAlive;

            public Action<TPayload> GetAction()
            {
                if (_action != null) return _action;
                var target = _target.Target;
                return target == null ? null : (Action<TPayload>)Delegate.CreateDelegate(typeof(Action<TPayload>), target, _method);
            }
        }
    }
}
