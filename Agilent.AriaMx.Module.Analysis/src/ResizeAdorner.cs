using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Adorner of the selected plot child control: a thumb at its bottom right corner that resizes
    /// the plot when dragged.
    /// </summary>
    public class ResizeAdorner : Adorner
    {
        /// <summary>
        /// Smallest width and height a plot is resized to
        /// </summary>
        private const double MIN_SIZE = 100.0;

        private Thumb m_bottomRight;
        private VisualCollection m_visualChildren;

        /// <summary>
        /// Creates the adorner of a plot child control.
        /// </summary>
        public ResizeAdorner(PlotsChildControl adornedElement)
            : base(adornedElement)
        {
            m_visualChildren = new VisualCollection(this);
            m_bottomRight = new Thumb { Cursor = Cursors.SizeNWSE, Width = 10.0, Height = 10.0, Opacity = 0.0 };
            m_bottomRight.DragDelta += new DragDeltaEventHandler(HandleBottomRight);
            m_visualChildren.Add(m_bottomRight);
        }

        /// <summary>
        /// Changes the size of the plot by the amount the user drags the thumb.
        /// </summary>
        private void HandleBottomRight(object sender, DragDeltaEventArgs args)
        {
            FrameworkElement adornedElement = (FrameworkElement)AdornedElement;
            if (Double.IsNaN(adornedElement.Width))
            {
                adornedElement.Width = adornedElement.ActualWidth;
            }
            if (Double.IsNaN(adornedElement.Height))
            {
                adornedElement.Height = adornedElement.ActualHeight;
            }

            adornedElement.Width = System.Math.Max(adornedElement.Width + args.HorizontalChange, MIN_SIZE);
            adornedElement.Height = System.Math.Max(adornedElement.Height + args.VerticalChange, MIN_SIZE);
        }

        /// <summary>
        /// Places the thumb on the bottom right corner of the plot.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = AdornedElement.RenderSize;
            m_bottomRight.Arrange(new Rect(size.Width - 5.0, size.Height - 5.0, 10.0, 10.0));
            return finalSize;
        }

        protected override int VisualChildrenCount
        {
            get { return m_visualChildren.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return m_visualChildren[index];
        }
    }
}
