// A stand-in for the System.Windows.Interactivity behaviour library, written for this project:
// triggers, which run their actions when something happens on their element.
using System.Windows;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// A trigger attached to one element; it invokes its actions when it fires.
    /// </summary>
    [ContentProperty("Actions")]
    public abstract class TriggerBase : Freezable
    {
        private DependencyObject m_associatedObject;
        private readonly TriggerActionCollection m_actions = new TriggerActionCollection();

        /// <summary>
        /// The element the trigger is attached to, or null.
        /// </summary>
        public DependencyObject AssociatedObject
        {
            get { return m_associatedObject; }
        }

        /// <summary>
        /// The actions the trigger invokes, in order.
        /// </summary>
        public TriggerActionCollection Actions
        {
            get { return m_actions; }
        }

        /// <summary>
        /// Attaches the trigger and its actions to the element.
        /// </summary>
        public void Attach(DependencyObject obj)
        {
            m_associatedObject = obj;
            m_actions.Attach(obj);
            OnAttached();
        }

        /// <summary>
        /// Detaches the trigger and its actions.
        /// </summary>
        public void Detach()
        {
            OnDetaching();
            m_actions.Detach();
            m_associatedObject = null;
        }

        /// <summary>
        /// Called after the trigger is attached.
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called before the trigger is detached.
        /// </summary>
        protected virtual void OnDetaching()
        {
        }

        /// <summary>
        /// Invokes each action with the parameter (for event triggers, the event's arguments).
        /// </summary>
        protected void InvokeActions(object parameter)
        {
            foreach (TriggerAction action in m_actions)
            {
                action.CallInvoke(parameter);
            }
        }

        /// <summary>
        /// Makes a new trigger of the same type, as freezables must.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }
}
