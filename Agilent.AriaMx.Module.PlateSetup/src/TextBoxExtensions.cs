/*
 * Attached boolean property that, while true on a TextBox, shows a tooltip with the full text
 * whenever the text is wider than the box's usable width. Switching it on or off adds or removes
 * five handlers. Mouse enter, focus, and text changes while focused all go through
 * SizeAndShowToolTip, which measures the text and then opens or hides the tooltip. Mouse leave and
 * lost focus hide it. The tooltip is built lazily and cached in the box's resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Agilent.AriaMx.Module.PlateSetup
{
    public static class TextBoxExtensions
    {
        /// <summary>
        /// Registered with TextBox as the owner type; the callback runs only on an actual change,
        /// so each switch to true adds the handlers once.
        /// </summary>
        public static readonly DependencyProperty ShowTooltipOnTextOverflowProperty =
            DependencyProperty.RegisterAttached("ShowTooltipOnTextOverflow",
                                               typeof(bool), typeof(TextBox), new UIPropertyMetadata(false, OnShowTooltipOnTextOverflowChanged));

        /// <summary>
        /// Resource key under which each box's tooltip is cached and looked up.
        /// </summary>
        private const string RESOURCE_NAME__TOOLTIP = "ShowTooltipOnTextOverflow_ToolTip";

        public static bool GetShowTooltipOnTextOverflow(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowTooltipOnTextOverflowProperty);
        }

        public static void SetShowTooltipOnTextOverflow(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowTooltipOnTextOverflowProperty, value);
        }

        private static void OnShowTooltipOnTextOverflowChanged(
            DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            if (!(e.NewValue is bool))
            {
                return;
            }

            // Attach/Remove behaviour
            if ((bool)e.NewValue)
            {
                textBox.MouseEnter += TextBox_MouseEnter;
                textBox.MouseLeave += TextBox_MouseLeave;
                textBox.GotFocus += TextBox_GotFocus;
                textBox.LostFocus += TextBox_LostFocus;
                textBox.TextChanged += TextBox_TextChanged;
            }
            else
            {
                // Removing the same static handlers undoes the subscription.
                textBox.MouseEnter -= TextBox_MouseEnter;
                textBox.MouseLeave -= TextBox_MouseLeave;
                textBox.GotFocus -= TextBox_GotFocus;
                textBox.LostFocus -= TextBox_LostFocus;
                textBox.TextChanged -= TextBox_TextChanged;
            }
        }

        private static void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            // Only a focused box refreshes on typing, so text set in code on an unfocused box
            // leaves the tooltip alone.
            if (textBox.IsFocused)
            {
                SizeAndShowToolTip(textBox);
            }
        }

        private static void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            HideTooltip(textBox);
        }

        private static void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            SizeAndShowToolTip(textBox);
        }

        private static void TextBox_MouseLeave(object sender, MouseEventArgs e)
        {
            var textBox = sender as TextBox;
            HideTooltip(textBox);
        }

        private static void TextBox_MouseEnter(object sender, MouseEventArgs e)
        {
            var textBox = sender as TextBox;
            SizeAndShowToolTip(textBox);
        }

        private static ToolTip GetTooltip(TextBox textBox)
        {
            if (textBox == null)
            {
                throw new ArgumentNullException("textBox");
            }

            // TryFindResource also searches ancestors and application resources, so a ToolTip
            // stored under this key higher up would be reused.
            var tooltip = textBox.TryFindResource(RESOURCE_NAME__TOOLTIP) as ToolTip;
            if (tooltip == null)
            {
                tooltip = new ToolTip
                              {
                                  StaysOpen = true,
                                  PlacementTarget = textBox,
                                  Placement = System.Windows.Controls.Primitives.PlacementMode.Top,
                              };

                // A one-way binding keeps the tooltip content in step with Text.
                var binding = new Binding
                                  {
                                      Source = textBox,
                                      Path = new PropertyPath("Text"),
                                      Mode = BindingMode.OneWay,
                                  };

                tooltip.SetBinding(ContentControl.ContentProperty, binding);

                // Caching lets later GetTooltip and HideTooltip calls find this instance.
                textBox.Resources.Add(RESOURCE_NAME__TOOLTIP, tooltip);
            }

            return tooltip;
        }

        private static void HideTooltip(TextBox textBox)
        {
            if (textBox == null)
            {
                throw new ArgumentNullException("textBox");
            }

            // Looks up without creating, so hiding never builds a tooltip.
            var tooltip = textBox.TryFindResource(RESOURCE_NAME__TOOLTIP) as ToolTip;
            if (tooltip != null)
            {
                tooltip.IsOpen = false;
            }
        }

        private static void SizeAndShowToolTip(TextBox textBox)
        {
            if (textBox == null)
            {
                throw new ArgumentNullException("textBox");
            }

            if (IsTextBoxContentBigger(textBox))
            {
                var tooltip = GetTooltip(textBox);
                tooltip.IsOpen = true;
            }
            else
            {
                HideTooltip(textBox);
            }
        }

        private static bool IsTextBoxContentBigger(TextBox textBox)
        {
            // An unloaded box has no measured width yet, so it never counts as overflowing.
            if (!textBox.IsLoaded)
            {
                return false;
            }

            var typeface = new Typeface(textBox.FontFamily, textBox.FontStyle, textBox.FontWeight, textBox.FontStretch);
            var formattedText = new FormattedText(textBox.Text, System.Globalization.CultureInfo.CurrentCulture
                , textBox.FlowDirection, typeface, textBox.FontSize, textBox.Foreground);

            // Ten pixels are reserved beyond the padding: an ActualWidth of 100 with padding of 2
            // on each side gives 86, so text 90 wide opens the tooltip; a negative width is
            // clamped to 0.
            double maxWidth = textBox.ActualWidth - textBox.Padding.Left - textBox.Padding.Right - 10;
            return formattedText.Width > System.Math.Max(0, maxWidth);
        }
    }
}
