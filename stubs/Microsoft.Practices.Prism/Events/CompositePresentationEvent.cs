// A stand-in for the Prism 4 event type, written for this project: only the members the code calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace Microsoft.Practices.Prism.Events
{
    /// <summary>
    /// An event with a payload of type <typeparamref name="TPayload"/>. Publish calls the subscribers
    /// that are alive when it starts, over a snapshot, so a handler may unsubscribe while it runs.
    /// </summary>
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<Subscription> m_subscriptions = new List<Subscription>();

        /// <summary>
        /// Subscribes on the publisher thread, holding the handler's target weakly.
        /// </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return Subscribe(action, ThreadOption.PublisherThread, false, null);
        }

        /// <summary>
        /// Subscribes on the given thread, holding the handler's target weakly.
        /// </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            return Subscribe(action, threadOption, false, null);
        }

        /// <summary>
        /// Subscribes on the given thread with no filter.
        /// </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            return Subscribe(action, threadOption, keepSubscriberReferenceAlive, null);
        }

        /// <summary>
        /// Subscribes on the publisher thread with a filter.
        /// </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            return Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive, filter);
        }

        /// <summary>
        /// Subscribes a handler. The filter runs on the publisher thread; the handler runs only when it
        /// returns true (a null filter lets every payload through). With keepSubscriberReferenceAlive
        /// false the targets of the handler and the filter are held weakly.
        /// </summary>
        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            Subscription subscription = new Subscription(action, filter, threadOption, keepSubscriberReferenceAlive);
            lock (m_subscriptions)
            {
                m_subscriptions.Add(subscription);
            }
            return subscription.Token;
        }

        /// <summary>
        /// Ends the subscription with the given token; an unknown or null token does nothing.
        /// </summary>
        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (m_subscriptions)
            {
                m_subscriptions.RemoveAll(s => s.Token == token);
            }
        }

        /// <summary>
        /// Delivers the payload to the subscribers alive now; dead weak subscriptions are dropped.
        /// </summary>
        public virtual void Publish(TPayload payload)
        {
            List<Subscription> snapshot;
            lock (m_subscriptions)
            {
                m_subscriptions.RemoveAll(s => !s.IsAlive);
                snapshot = new List<Subscription>(m_subscriptions);
            }
            foreach (Subscription subscription in snapshot)
            {
                subscription.Deliver(payload, UIContext);
            }
        }

        /// <summary>
        /// One subscriber: handler, filter and thread.
        /// </summary>
        private sealed class Subscription
        {
            private readonly SubscriptionToken m_token = new SubscriptionToken();
            private readonly DelegateReference m_action;
            private readonly DelegateReference m_filter;
            private readonly ThreadOption m_threadOption;

            public Subscription(Action<TPayload> action, Predicate<TPayload> filter, ThreadOption threadOption, bool keepAlive)
            {
                m_action = new DelegateReference(action, keepAlive);
                m_filter = filter == null ? null : new DelegateReference(filter, keepAlive);
                m_threadOption = threadOption;
            }

            public SubscriptionToken Token
            {
                get { return m_token; }
            }

            public bool IsAlive
            {
                get { return m_action.IsAlive && (m_filter == null || m_filter.IsAlive); }
            }

            public void Deliver(TPayload payload, SynchronizationContext uiContext)
            {
                Action<TPayload> action = (Action<TPayload>)m_action.GetDelegate();
                Predicate<TPayload> filter = m_filter == null ? null : (Predicate<TPayload>)m_filter.GetDelegate();
                if (action == null || (m_filter != null && filter == null))
                {
                    return;
                }
                if (filter != null && !filter(payload))
                {
                    return;
                }
                switch (m_threadOption)
                {
                    case ThreadOption.UIThread:
                        if (uiContext != null)
                        {
                            uiContext.Post(state => action(payload), null);
                        }
                        else
                        {
                            action(payload);
                        }
                        break;
                    case ThreadOption.BackgroundThread:
                        ThreadPool.QueueUserWorkItem(state => action(payload));
                        break;
                    default:
                        action(payload);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Holds a delegate strongly, or its target weakly (a delegate with no target is always held strongly).
    /// </summary>
    internal sealed class DelegateReference
    {
        private readonly Delegate m_delegate;
        private readonly WeakReference m_target;
        private readonly MethodInfo m_method;
        private readonly Type m_delegateType;

        public DelegateReference(Delegate target, bool keepAlive)
        {
            if (keepAlive || target.Target == null)
            {
                m_delegate = target;
            }
            else
            {
                m_target = new WeakReference(target.Target);
                m_method = target.Method;
                m_delegateType = target.GetType();
            }
        }

        public bool IsAlive
        {
            get { return m_delegate != null || m_target.IsAlive; }
        }

        /// <summary>
        /// The delegate, or null when its target has been collected.
        /// </summary>
        public Delegate GetDelegate()
        {
            if (m_delegate != null)
            {
                return m_delegate;
            }
            object target = m_target.Target;
            return target == null ? null : Delegate.CreateDelegate(m_delegateType, target, m_method);
        }
    }
}
