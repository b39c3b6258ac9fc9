/*
 * Converts between WPF content and System.Drawing images. The GenerateImage overloads pick a
 * BitmapEncoder from the ImageType, add one frame (a rendered FrameworkElement or an existing
 * BitmapImage), save it to memory and load the bytes as a System.Drawing.Image.
 * GenerateImageAfterResizing sends legends to the PNG overload and renders everything else through
 * CreateBitmapSourceFromVisual, which adds pixels to small or narrow visuals. GetBitmapImage goes
 * the other way, and every method is static with no shared state.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using Agilent.AriaMx.Util;
 
namespace Agilent.AriaMx.Infrastructure
{
    public class ImageHelper
    {
        /// <summary>
        /// Returns null for a null element; otherwise re-arranges the element for the capture and
        /// arranges it back to its prior actual size before returning.
        /// </summary>
        public static System.Drawing.Image GenerateImage(FrameworkElement element,
                                                        ImageType imageType)
        {
            if (element == null)
            {
                return null;
            }

            double originalWidth = element.DesiredSize.Width;
            double originalHeight = element.DesiredSize.Height;

            double actualWidth = element.ActualWidth;
            double actualHeight = element.ActualHeight;

            BitmapEncoder encoder = null;
            System.Drawing.Image image = null;
            
            //Set encoder
            switch (imageType)
            {
                // The default label shares the Bmp case, so an ImageType without its own case
                // yields a BMP.
                default:
                case ImageType.Bmp:
                    encoder = new BmpBitmapEncoder();
                    break;
                case ImageType.Jpeg:
                    encoder = new JpegBitmapEncoder();
                    break;
                case ImageType.Png:
                    encoder = new PngBitmapEncoder();
                    break;
                case ImageType.Gif:
                    encoder = new GifBitmapEncoder();
                    break;
                case ImageType.Tiff:
                    encoder = new TiffBitmapEncoder();
                    break;
                    case ImageType.Wmp:
                    encoder = new WmpBitmapEncoder();
                    break;
            }

           
            // Get an image.
            image = null;
            
            // An element never laid out (both sizes 0) is arranged at 720x540; the actual size is
            // used only when it covers the desired size in both dimensions, e.g. actual 400x300
            // against desired 500x300 arranges at 500x300.
            if (element.ActualHeight == 0 && element.ActualWidth == 0)
            {
                element.Arrange(new Rect(0, 0, 720, 540));
            }
            else if (actualWidth >= originalWidth && actualHeight >= originalHeight)
            {
                element.Arrange(new Rect(0, 0, actualWidth, actualHeight));
            }
            else
            {
                element.Arrange(new Rect(0, 0, originalWidth, originalHeight));
            }
            element.InvalidateArrange();

            RenderTargetBitmap rtb=null;
            
            // These are the sizes after arranging; if either is still 0 a 720x540 canvas keeps the
            // bitmap from having a zero dimension, and fractional sizes are truncated, e.g. 500.7
            // becomes 500.
            if(element.ActualHeight==0 || element.ActualWidth==0)
            {
                rtb = new RenderTargetBitmap(720, 540, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            }
            else
            {
                rtb = new RenderTargetBitmap((int)element.ActualWidth, (int)element.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            }
            
            rtb.Render(element);

            BitmapSource reducedImgSource = rtb;

            encoder.Frames.Add(BitmapFrame.Create(reducedImgSource));

            var stream = new System.IO.MemoryStream();
            encoder.Save(stream);
            // The image reads from its own MemoryStream over a copy of the bytes, so closing the
            // encoding stream next leaves the image's source in place.
            image = System.Drawing.Image.FromStream(new System.IO.MemoryStream(stream.ToArray()));
            stream.Close();
            stream.Dispose();

            //Set back the original size 
            element.Arrange(new Rect(0, 0, actualWidth, actualHeight));
            element.InvalidateArrange();
            return image;
        }

        /// <summary>
        /// Encodes an already decoded BitmapImage without any layout or rendering, using the same
        /// encoder choice and Bmp fallback as the FrameworkElement overload.
        /// </summary>
        public static System.Drawing.Image GenerateImage(BitmapImage element, ImageType imageType)
        {
            if (element == null)
            {
                return null;
            }

            BitmapEncoder encoder = null;
            
            //Set encoder
            switch (imageType)
            {
                default:
                case ImageType.Bmp:
                    encoder = new BmpBitmapEncoder();
                    break;
                case ImageType.Jpeg:
                    encoder = new JpegBitmapEncoder();
                    break;
                case ImageType.Png:
                    encoder = new PngBitmapEncoder();
                    break;
                case ImageType.Gif:
                    encoder = new GifBitmapEncoder();
                    break;
                case ImageType.Tiff:
                    encoder = new TiffBitmapEncoder();
                    break;
                case ImageType.Wmp:
                    encoder = new WmpBitmapEncoder();
                    break;
            }

            System.Drawing.Image image = null;
            encoder.Frames.Add(BitmapFrame.Create(element));
            var stream = new System.IO.MemoryStream();
            encoder.Save(stream);
            image = System.Drawing.Image.FromStream(new System.IO.MemoryStream(stream.ToArray()));
            stream.Close();
            stream.Dispose();

            return image;
        }

        /// <summary>
        /// Always produces PNG; legends are captured at their arranged layout size, everything else
        /// from its visual bounds.
        /// </summary>
        public static System.Drawing.Image GenerateImageAfterResizing(FrameworkElement element,
                                                       Boolean IsLegend)
        {
            System.Drawing.Image image = null;

            double height = element.RenderSize.Height;
            double width = element.RenderSize.Width;

            // Get an image.

            BitmapSource source = null;
            if (!IsLegend)
            {
                source = CreateBitmapSourceFromVisual(element);
            }
            else
            {
                return GenerateImage(element, ImageType.Png);
            }

            //Only used in Png
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));


            var stream = new System.IO.MemoryStream();
            encoder.Save(stream);
            image = System.Drawing.Image.FromStream(new System.IO.MemoryStream(stream.ToArray()));
            stream.Close();
            stream.Dispose();

            return image;
        }


        /// <summary>
        /// Draws the visual's descendant bounds into a RenderTargetBitmap through a VisualBrush;
        /// raising DPI together with pixel size keeps the logical size while adding pixels, e.g. a
        /// 300x200 visual has its height raised to 235 and becomes 600x470 pixels at 192 DPI.
        /// </summary>
        private static BitmapSource CreateBitmapSourceFromVisual(Visual visual, double scaleFactor = 1)
        {
            Rect bounds = VisualTreeHelper.GetDescendantBounds(visual);

            RenderTargetBitmap renderTarget = null;

            // Bounds are rounded up and kept at least 1 pixel, so an empty visual still gives a
            // valid bitmap.
            int width = System.Math.Max(System.Math.Min((int)System.Math.Ceiling(bounds.Width), Int32.MaxValue), 1);
            int height = System.Math.Max(System.Math.Min((int)System.Math.Ceiling(bounds.Height), Int32.MaxValue), 1);

            if ((height < 250) && (width < 550)) //This is the case when block standard scan
            {
                scaleFactor = 2;
                height = height < 235 ? 235 : height;// This is case standard scan. The height is computed as 233 (338-105)
                renderTarget = new RenderTargetBitmap(
                        (int)(width*scaleFactor), (int)((height) *scaleFactor),
                        (int)(96 * scaleFactor), (int)(96 * scaleFactor),
                        System.Windows.Media.PixelFormats.Pbgra32);
            }
            else if (height > 250)
            {
                // A width of exactly 550 counts as narrow and takes the 3x branch.
                if (width > 550)
                {
                    renderTarget = new RenderTargetBitmap(
                    width, height,96, 96,
                            System.Windows.Media.PixelFormats.Pbgra32);
                }
                else //Small width but large height. This happens when user resizes the window
                {
                    // Only the horizontal axis is scaled: a 400x600 visual becomes 1200x600 pixels
                    // at 288 by 96 DPI, still spanning 400x600 device-independent units.
                    scaleFactor = 3;
                    renderTarget = new RenderTargetBitmap(
                              (int)(width * scaleFactor), height,
                              (int)(96 * scaleFactor), 96,
                              System.Windows.Media.PixelFormats.Pbgra32);
                }
            }
            else
            {
                // Reached when height is under 250 with width at least 550, or when height is
                // exactly 250; rendered 1:1 at 96 DPI.
                renderTarget = new RenderTargetBitmap(
                     width, height, 
                   96, 96, System.Windows.Media.PixelFormats.Pbgra32);                
            }

            var dv = new DrawingVisual();
            using (DrawingContext ctx = dv.RenderOpen())
            {
                // The rectangle starts at the origin with the unraised bounds size, so any height
                // added by the 235 floor stays empty below the drawing.
                ctx.DrawRectangle(new VisualBrush(visual), null,
                  new Rect(new System.Windows.Point(), bounds.Size));
            }
            renderTarget.Render(dv);

            return renderTarget;
        }

        /// <summary>
        /// Returns null for null input, and logs and returns null if saving or decoding throws.
        /// </summary>
        public static BitmapImage GetBitmapImage(System.Drawing.Image image)
        {
            if (image == null)
            {
                return null;
            }
            try
            {
                BitmapImage bImg = new BitmapImage();
                bImg.BeginInit();
                System.IO.MemoryStream ms = new System.IO.MemoryStream();

                image.Save(ms, (System.Drawing.Imaging.ImageFormat.Png));
                // Save leaves the position at the end; rewinding lets the BitmapImage decode from
                // the first byte.
                ms.Seek(0, System.IO.SeekOrigin.Begin);

                bImg.StreamSource = ms;
                bImg.EndInit();
                return bImg;

            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                
                return null;
            }
        }    
    }
}
