// A stand-in for the System.Windows.Interactivity behaviour library, written for this project:
// the Interaction.Triggers and Interaction.Behaviors attached collections.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Holds the triggers and behaviours of an element. XAML fills them through GetTriggers and
    /// GetBehaviors; the collection is attached to the element when it is first asked for.
    /// </summary>
    public static class Interaction
    {
        // Named apart from "Triggers"/"Behaviors" so that XAML adds to the collection the getter
        // returns instead of setting the property.
        private static readonly DependencyProperty ShadowTriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new FrameworkPropertyMetadata(null));

        private static readonly DependencyProperty ShadowBehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gives the triggers of an element, making and attaching the collection when it has none.
        /// </summary>
        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            TriggerCollection triggers = (TriggerCollection)obj.GetValue(ShadowTriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection();
                obj.SetValue(ShadowTriggersProperty, triggers);
                triggers.Attach(obj);
            }
            return triggers;
        }

        /// <summary>
        /// Gives the behaviours of an element, making and attaching the collection when it has none.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            BehaviorCollection behaviors = (BehaviorCollection)obj.GetValue(ShadowBehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(ShadowBehaviorsProperty, behaviors);
                behaviors.Attach(obj);
            }
            return behaviors;
        }
    }
}
