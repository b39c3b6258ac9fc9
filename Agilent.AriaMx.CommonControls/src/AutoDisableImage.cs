using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Agilent.AriaMx.CommonControls
{
    /// <summary>
    /// This class is used to "gray" the image control when IsEnabled is set false
    /// </summary>
    public class AutoDisableImage : Image
    {
        protected override void OnRender(DrawingContext dc)
        {
            BitmapSource bSource = Source as BitmapSource;
            if (bSource == null)
            {
                // Only BitmapSource images are drawn. A null Source or any other ImageSource
                // renders nothing, because base.OnRender is not called.
                return;
            }

            // Display the Gray version of the image if the button (IsEnabled) is set to FALSE.
            if (this.IsEnabled == false)
            {
                // A new grayscale copy is built on every render while the image is disabled.
                bSource = new FormatConvertedBitmap(bSource, PixelFormats.Gray32Float, null, 0);
            }

            dc.DrawImage(bSource, new Rect(new Point(), RenderSize));
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == IsEnabledProperty)
            {
                // A change to IsEnabled does not re-render on its own, so invalidate to switch
                // between the color and gray images.
                InvalidateVisual();
                UpdateLayout();
            }
        }
    }
}
