// A stand-in for the Microsoft.Expression.Interactions action library, written for this project:
// the action that moves an element into a visual state.
using System.Collections;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactions", "Microsoft.Expression.Interactivity.Core")]

namespace Microsoft.Expression.Interactivity.Core
{
    /// <summary>
    /// Goes to the visual state named by StateName, on the nearest element above the trigger's
    /// element whose VisualStateManager groups hold a state of that name.
    /// </summary>
    public class GoToStateAction : TriggerAction<FrameworkElement>
    {
        /// <summary>
        /// The StateName property.
        /// </summary>
        public static readonly DependencyProperty StateNameProperty = DependencyProperty.Register(
            "StateName", typeof(string), typeof(GoToStateAction), new PropertyMetadata(null));

        /// <summary>
        /// The name of the state to go to.
        /// </summary>
        public string StateName
        {
            get { return (string)GetValue(StateNameProperty); }
            set { SetValue(StateNameProperty, value); }
        }

        /// <summary>
        /// Goes to the state, with its transitions; does nothing when no element above holds it.
        /// </summary>
        protected override void Invoke(object parameter)
        {
            FrameworkElement owner = FindStateOwner(AssociatedObject, StateName);
            if (owner != null)
            {
                VisualStateManager.GoToElementState(owner, StateName, true);
            }
        }

        /// <summary>
        /// Walks up from the element (the logical parent first, so that the walk leaves popups,
        /// else the visual parent) to the first element whose state groups hold the state.
        /// </summary>
        private static FrameworkElement FindStateOwner(FrameworkElement element, string stateName)
        {
            while (element != null)
            {
                IList groups = VisualStateManager.GetVisualStateGroups(element);
                if (groups != null)
                {
                    foreach (VisualStateGroup group in groups)
                    {
                        foreach (VisualState state in group.States)
                        {
                            if (state.Name == stateName)
                            {
                                return element;
                            }
                        }
                    }
                }
                DependencyObject parent = element.Parent ?? VisualTreeHelper.GetParent(element);
                element = parent as FrameworkElement;
            }
            return null;
        }
    }
}
