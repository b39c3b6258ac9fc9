// A stand-in for the System.Windows.Interactivity behaviour library, written for this project:
// behaviours, which add handling to the element they are attached to.
using System.Windows;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// A behaviour attached to one element.
    /// </summary>
    public abstract class Behavior : Freezable
    {
        private DependencyObject m_associatedObject;

        /// <summary>
        /// The element the behaviour is attached to, or null.
        /// </summary>
        protected DependencyObject AssociatedObject
        {
            get { return m_associatedObject; }
        }

        /// <summary>
        /// Attaches the behaviour to the element.
        /// </summary>
        public void Attach(DependencyObject obj)
        {
            m_associatedObject = obj;
            OnAttached();
        }

        /// <summary>
        /// Detaches the behaviour.
        /// </summary>
        public void Detach()
        {
            OnDetaching();
            m_associatedObject = null;
        }

        /// <summary>
        /// Called after the behaviour is attached.
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called before the behaviour is detached, while AssociatedObject is still set.
        /// </summary>
        protected virtual void OnDetaching()
        {
        }

        /// <summary>
        /// Makes a new behaviour of the same type, as freezables must.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>
    /// A behaviour for elements of type T.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        /// <summary>
        /// The element the behaviour is attached to, or null.
        /// </summary>
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
