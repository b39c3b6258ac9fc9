using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;

namespace Agilent.AriaMx.CommonControls
{
    /// <summary>
    /// Adorner attached to a UIElement to show a small sequence number at the bottom right corner of the 
    /// element during dragging of data points to peak/time interval.
    /// </summary>
    public class DragDropAdorner : Adorner
    {
        #region Member variables

        /// <summary>
        /// Sequence number for data point being dragged (0 based)
        /// </summary>
        private int m_elementIndex = 0;

        /// <summary>
        /// Sequence number for data point being dragged (0 based)
        /// </summary>
        public int ElementIndex
        {
            set { m_elementIndex = value; }
            get { return m_elementIndex; }
        }

        #endregion


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="adornedElement">UIElement on which this Adorner is attached</param>
        public DragDropAdorner(UIElement adornedElement) : base(adornedElement)
        {

        }

        #region OVERRIDE FUNCTIONS

        /// <summary>
        /// Override function, called to determine the size the chrome would like to be 
        /// </summary>
        /// <param name="constraints"></param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);
            // Requests a redraw on every measure so the badge follows any change in size.
            InvalidateVisual();

            return size;
        }

        /// <summary>
        /// Override function - called when re-calculation of layout is required
        /// </summary>
        /// <param name="child"></param>
        protected override void OnChildDesiredSizeChanged(UIElement child)
        {
            base.OnChildDesiredSizeChanged(child);
            this.UpdateLayout();
        }

        /// <summary>
        /// Override function -  called to arrange and size the Chrome control
        /// </summary>
        /// <param name="finalSize">Finalsize</param>
        /// <returns>Size</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Always takes the adorned element's render size and ignores finalSize.
            return this.AdornedElement.RenderSize;
        }

        /// <summary>
        /// Override function - Called to renders chrome in the layer.
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            Rect adornedElementRect = new Rect(AdornedElement.RenderSize);

            // Creating Chrome into a Border control
            Border chrome = new Border();
            // Fixed 30 x 30 badge. Its Width and Height also set the drawn rectangle below.
            chrome.Width = 30;
            chrome.Height = 30;
            chrome.Margin = new Thickness(0);
            chrome.Padding = new Thickness(0, 0, 0, 0);
            chrome.BorderThickness = new Thickness(2);
            chrome.BorderBrush = Brushes.Transparent;

            TextBlock textCtrl = new TextBlock();
            textCtrl.VerticalAlignment = VerticalAlignment.Center;
            textCtrl.HorizontalAlignment = HorizontalAlignment.Center;
            textCtrl.Foreground = Brushes.Black;
            // The index is shown as stored, so with the 0-based numbering the first item shows
            // "0".
            textCtrl.Text = ElementIndex.ToString();
            textCtrl.FontSize = 10;
            textCtrl.FontWeight = FontWeights.Bold;

            chrome.Child = textCtrl;

            double drawX = adornedElementRect.Right - chrome.Width;
            // The badge sits just below the element, with right edges aligned. For a 100 x 40
            // element it is drawn at (70, 40) with size 30 x 30.
            double drawY = adornedElementRect.Bottom;

            // The Border is never added to the visual tree. It is rebuilt on every render and only
            // painted through a VisualBrush.
            VisualBrush brush = new VisualBrush(chrome);

            drawingContext.DrawRectangle(brush, null, new Rect(drawX, drawY, chrome.Width, chrome.Height));
        }
        #endregion
    }
}
