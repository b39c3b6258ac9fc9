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
    public abstract class TriggerBase : AttachedObject
    {
        private readonly TriggerActionCollection m_actions = new TriggerActionCollection();

        /// <summary>
        /// The element the trigger is attached to, or null.
        /// </summary>
        public new DependencyObject AssociatedObject
        {
            get { return base.AssociatedObject; }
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
        public override void Attach(DependencyObject obj)
        {
            m_actions.Attach(obj);
            base.Attach(obj);
        }

        /// <summary>
        /// Detaches the trigger and its actions.
        /// </summary>
        public override void Detach()
        {
            base.Detach();
            m_actions.Detach();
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
    }
}
