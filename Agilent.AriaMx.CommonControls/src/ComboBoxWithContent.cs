/*
 * Extends ComboBox with a Content dependency property that can hold any object; a change marks the
 * control for re-render through AffectsRender, while the registered change callback does nothing.
 */
using System.Windows.Controls; // ComboBox
using System.Windows; // DependencyProperty

namespace Agilent.AriaMx.CommonControls
{
    public class ComboBoxWithContent : ComboBox
    {
        public object Content
        {
            // Returns null until a value is set, because null is the registered default.
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Content.
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ComboBoxWithContent), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, ContentPropertyChanged));

        public static void ContentPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }
    }
}
