// A stand-in for the System.Windows.Interactivity behaviour library, written for this project:
// the trigger that fires on a named event of its element.
using System.Reflection;
using System.Windows;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Fires its actions when the element it is attached to raises the event named by EventName
    /// (for example "Click" or "Checked").
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        /// <summary>
        /// The EventName property.
        /// </summary>
        public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register(
            "EventName", typeof(string), typeof(EventTrigger), new FrameworkPropertyMetadata("Loaded", OnEventNameChanged));

        private Delegate m_handler;
        private EventInfo m_hookedEvent;

        /// <summary>
        /// Makes a trigger on the Loaded event.
        /// </summary>
        public EventTrigger()
        {
        }

        /// <summary>
        /// Makes a trigger on the named event.
        /// </summary>
        public EventTrigger(string eventName)
        {
            EventName = eventName;
        }

        /// <summary>
        /// The name of the element's event that fires the trigger.
        /// </summary>
        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        /// <summary>
        /// Hooks the event on the element.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            HookEvent();
        }

        /// <summary>
        /// Unhooks the event.
        /// </summary>
        protected override void OnDetaching()
        {
            UnhookEvent();
            base.OnDetaching();
        }

        private static void OnEventNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EventTrigger trigger = (EventTrigger)d;
            if (trigger.AssociatedObject != null)
            {
                trigger.UnhookEvent();
                trigger.HookEvent();
            }
        }

        private void HookEvent()
        {
            EventInfo eventInfo = AssociatedObject.GetType().GetEvent(EventName);
            if (eventInfo == null)
            {
                throw new ArgumentException(string.Format("{0} has no event named {1}.", AssociatedObject.GetType().Name, EventName));
            }
            // OnEvent takes (object, EventArgs), which binds to any standard event handler type.
            MethodInfo method = typeof(EventTrigger).GetMethod("OnEvent", BindingFlags.NonPublic | BindingFlags.Instance);
            m_handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, method);
            eventInfo.AddEventHandler(AssociatedObject, m_handler);
            m_hookedEvent = eventInfo;
        }

        private void UnhookEvent()
        {
            if (m_hookedEvent != null)
            {
                m_hookedEvent.RemoveEventHandler(AssociatedObject, m_handler);
                m_hookedEvent = null;
                m_handler = null;
            }
        }

        private void OnEvent(object sender, EventArgs e)
        {
            InvokeActions(e);
        }
    }
}
