/*
 * Draws the plate's wells as a grid of rectangles into a bitmap when the control loads and shows
 * it in plateImage. Size comes from the laid-out grid width and row height. Fill colours come from
 * ShareResources and outline colours from WellTypeStrokeConverter, both chosen by well-type name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.Templates
{
    public partial class TemplateView : UserControl
    {
        public TemplateView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DrawPlateTemplates();
        }

        private void DrawPlateTemplates()
        {
            int w = (int)plateGrid.ActualWidth;
            int h = (int)plateRow.ActualHeight;
            // Before layout has run the actual sizes are zero, so nothing is drawn.
            if (h <= 0 || w <= 0)
                return;

            var plate = (TemplatePlateModel)plateImage.DataContext;
            if (plate == null)
                return;

            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                double left = 0;
                double top = 0;
                const int pen = 1;

                double wellWidth = w / plate.Columns;
                // The gap shrinks as the column count grows. At 12 columns a rectangle is 3 units
                // narrower than its slot and each step is 0.5 under the slot width. At 24 columns
                // these become 1.5 and 0.25.
                double canvasW = wellWidth - (3.0 * pen * (12 / (double)plate.Columns));
                double px = wellWidth - ((pen / 2.0) * (12 / (double)plate.Columns));
                double wellHeight = h / plate.Rows;
                double canvasH = wellHeight - (((double)pen) * 2);

                var stroke = new WellTypeStrokeConverter();
                Brush strokeBrush;
                for (int i = 0; i < plate.Rows; i++)
                {
                    for (int j = 0; j < plate.Columns; j++)
                    {
                        // WellTypes is read row by row, so on a 12-column plate row 1, column 2 is
                        // index 14.
                        strokeBrush = stroke.Convert(plate.WellTypes[(i * plate.Columns) + j].Name, null, null, null) as Brush;
                        drawingContext.DrawRoundedRectangle(ShareResources.GetBrushByWellType(plate.WellTypes[(i * plate.Columns) + j].Name), new Pen(strokeBrush, pen), new System.Windows.Rect(left, top, canvasW, canvasH), 0, 0);
                        left = left + px;
                    }
                    left = 0;
                    top = top + wellHeight;
                }

                drawingContext.Close();
            }

            // At 96 DPI one unit is one pixel, so the bitmap covers the w by h area drawn; it is
            // frozen before becoming the image source.
            RenderTargetBitmap bmp = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
            bmp.Render(drawingVisual);
            bmp.Freeze();
            plateImage.Source = bmp;
        }
    }
}
