// A stand-in for the System.Windows.Interactivity behaviour library, written for this project:
// what behaviours, triggers and actions share: the element they are attached to.
using System.Windows;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// An object attached to one element.
    /// </summary>
    public abstract class AttachedObject : Freezable
    {
        private DependencyObject m_associatedObject;

        /// <summary>
        /// The element the object is attached to, or null.
        /// </summary>
        protected DependencyObject AssociatedObject
        {
            get { return m_associatedObject; }
        }

        /// <summary>
        /// Attaches the object to the element.
        /// </summary>
        public virtual void Attach(DependencyObject obj)
        {
            m_associatedObject = obj;
            OnAttached();
        }

        /// <summary>
        /// Detaches the object.
        /// </summary>
        public virtual void Detach()
        {
            OnDetaching();
            m_associatedObject = null;
        }

        /// <summary>
        /// Called after the object is attached.
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called before the object is detached, while AssociatedObject is still set.
        /// </summary>
        protected virtual void OnDetaching()
        {
        }

        /// <summary>
        /// Makes a new object of the same type, as freezables must.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }
}
