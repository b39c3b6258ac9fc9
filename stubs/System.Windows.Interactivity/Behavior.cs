// A stand-in for the System.Windows.Interactivity behaviour library, written for this project:
// behaviours, which add handling to the element they are attached to.
using System.Windows;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// A behaviour attached to one element.
    /// </summary>
    public abstract class Behavior : AttachedObject
    {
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
