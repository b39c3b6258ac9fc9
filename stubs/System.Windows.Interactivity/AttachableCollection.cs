// A stand-in for the System.Windows.Interactivity behaviour library, written for this project:
// the collections of triggers, actions and behaviours, which attach their items to one element.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// A collection attached to one element; items added while it is attached are attached too,
    /// items removed are detached.
    /// </summary>
    public abstract class AttachableCollection<T> : FreezableCollection<T> where T : DependencyObject
    {
        private DependencyObject m_associatedObject;
        private readonly List<T> m_attachedItems = new List<T>();

        /// <summary>
        /// Makes an empty collection.
        /// </summary>
        protected AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        /// <summary>
        /// The element the collection is attached to, or null.
        /// </summary>
        public DependencyObject AssociatedObject
        {
            get { return m_associatedObject; }
        }

        /// <summary>
        /// Attaches the collection and each of its items to the element.
        /// </summary>
        public void Attach(DependencyObject obj)
        {
            m_associatedObject = obj;
            foreach (T item in this)
            {
                AttachItem(item);
            }
        }

        /// <summary>
        /// Detaches each item and the collection.
        /// </summary>
        public void Detach()
        {
            foreach (T item in m_attachedItems.ToArray())
            {
                DetachItem(item);
            }
            m_associatedObject = null;
        }

        /// <summary>
        /// Attaches one item to the element.
        /// </summary>
        protected abstract void ItemAdded(T item);

        /// <summary>
        /// Detaches one item from the element.
        /// </summary>
        protected abstract void ItemRemoved(T item);

        /// <summary>
        /// Makes a new collection of the same type, as freezables must.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }

        private void AttachItem(T item)
        {
            if (m_associatedObject != null && !m_attachedItems.Contains(item))
            {
                m_attachedItems.Add(item);
                ItemAdded(item);
            }
        }

        private void DetachItem(T item)
        {
            if (m_attachedItems.Remove(item))
            {
                ItemRemoved(item);
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A reset gives no old items: every attached item no longer in the collection goes.
            foreach (T item in m_attachedItems.ToArray())
            {
                if (!Contains(item))
                {
                    DetachItem(item);
                }
            }
            foreach (T item in this)
            {
                AttachItem(item);
            }
        }
    }

    /// <summary>
    /// The triggers of one element.
    /// </summary>
    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
        /// <summary>
        /// Attaches a trigger to the element.
        /// </summary>
        protected override void ItemAdded(TriggerBase item)
        {
            item.Attach(AssociatedObject);
        }

        /// <summary>
        /// Detaches a trigger.
        /// </summary>
        protected override void ItemRemoved(TriggerBase item)
        {
            item.Detach();
        }
    }

    /// <summary>
    /// The actions of one trigger, attached to the trigger's element.
    /// </summary>
    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        /// <summary>
        /// Attaches an action to the element.
        /// </summary>
        protected override void ItemAdded(TriggerAction item)
        {
            item.Attach(AssociatedObject);
        }

        /// <summary>
        /// Detaches an action.
        /// </summary>
        protected override void ItemRemoved(TriggerAction item)
        {
            item.Detach();
        }
    }

    /// <summary>
    /// The behaviours of one element.
    /// </summary>
    public sealed class BehaviorCollection : AttachableCollection<Behavior>
    {
        /// <summary>
        /// Attaches a behaviour to the element.
        /// </summary>
        protected override void ItemAdded(Behavior item)
        {
            item.Attach(AssociatedObject);
        }

        /// <summary>
        /// Detaches a behaviour.
        /// </summary>
        protected override void ItemRemoved(Behavior item)
        {
            item.Detach();
        }
    }
}
