// A stand-in for the System.Windows.Interactivity behaviour library, written for this project:
// actions, which a trigger invokes.
using System.Windows;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// An action that a trigger invokes on the trigger's element.
    /// </summary>
    public abstract class TriggerAction : Freezable
    {
        private DependencyObject m_associatedObject;

        /// <summary>
        /// The element the action is attached to, or null.
        /// </summary>
        protected DependencyObject AssociatedObject
        {
            get { return m_associatedObject; }
        }

        /// <summary>
        /// Attaches the action to the element.
        /// </summary>
        public void Attach(DependencyObject obj)
        {
            m_associatedObject = obj;
            OnAttached();
        }

        /// <summary>
        /// Detaches the action.
        /// </summary>
        public void Detach()
        {
            OnDetaching();
            m_associatedObject = null;
        }

        /// <summary>
        /// Called after the action is attached.
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called before the action is detached.
        /// </summary>
        protected virtual void OnDetaching()
        {
        }

        /// <summary>
        /// Does the action's work.
        /// </summary>
        protected abstract void Invoke(object parameter);

        /// <summary>
        /// Runs the action when it is attached.
        /// </summary>
        internal void CallInvoke(object parameter)
        {
            if (m_associatedObject != null)
            {
                Invoke(parameter);
            }
        }

        /// <summary>
        /// Makes a new action of the same type, as freezables must.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>
    /// An action for elements of type T.
    /// </summary>
    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        /// <summary>
        /// The element the action is attached to, or null.
        /// </summary>
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
