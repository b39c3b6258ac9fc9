// A stand-in for the Prism 4 event aggregator, written for this project: only the members the code calls.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Practices.Prism.Events
{
    /// <summary>
    /// The thread on which a subscriber's handler runs.
    /// </summary>
    public enum ThreadOption
    {
        /// <summary>Synchronously, inside Publish.</summary>
        PublisherThread,

        /// <summary>Posted to the thread that made the aggregator (the UI thread).</summary>
        UIThread,

        /// <summary>On a thread-pool thread.</summary>
        BackgroundThread
    }

    /// <summary>
    /// Opaque token that names one subscription; hand it to Unsubscribe to end it.
    /// </summary>
    public sealed class SubscriptionToken
    {
    }

    /// <summary>
    /// Hands out the shared event objects.
    /// </summary>
    public interface IEventAggregator
    {
        /// <summary>
        /// Returns the one instance of the given event type, making it on first use.
        /// </summary>
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// Holds one event object per event type. UI-thread subscribers of its events are posted to the
    /// synchronization context of the thread that made the aggregator.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> m_events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext m_uiContext = SynchronizationContext.Current;

        /// <summary>
        /// Returns the one instance of the given event type, making it on first use (thread-safe).
        /// </summary>
        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (m_events)
            {
                EventBase existing;
                if (!m_events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    existing.UIContext = m_uiContext;
                    m_events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }

    /// <summary>
    /// Base of all events handed out by the aggregator.
    /// </summary>
    public abstract class EventBase
    {
        /// <summary>
        /// Where UI-thread handlers are posted; null runs them inline.
        /// </summary>
        internal SynchronizationContext UIContext { get; set; }
    }
}
