// A stand-in for the System.Windows.Interactivity behaviour library, written for this project:
// actions, which a trigger invokes.
using System.Windows;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// An action that a trigger invokes on the trigger's element.
    /// </summary>
    public abstract class TriggerAction : AttachedObject
    {
        /// <summary>
        /// Does the action's work.
        /// </summary>
        protected abstract void Invoke(object parameter);

        /// <summary>
        /// Runs the action when it is attached.
        /// </summary>
        internal void CallInvoke(object parameter)
        {
            if (AssociatedObject != null)
            {
                Invoke(parameter);
            }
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
