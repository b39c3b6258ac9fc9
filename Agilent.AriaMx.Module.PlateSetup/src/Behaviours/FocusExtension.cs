/*
 * Attached boolean property that moves keyboard focus to the element whenever its value becomes
 * true; setting it to false does nothing.
 */
using System.Windows;

namespace Agilent.AriaMx.Module.PlateSetup.Behaviours
{
    public static class FocusExtension
    {
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(FocusExtension),
                new UIPropertyMetadata(false, (dependencyObject, e) =>
                {
                    // Only a change to true calls Focus, so a binding must go back to false before
                    // it can focus again; the cast throws for a non-UIElement.
                    if ((bool)e.NewValue)
                    {
                        ((UIElement)dependencyObject).Focus();
                    }
                }));

        public static bool GetIsFocused(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetValue(IsFocusedProperty, value);
        }
    }
}
