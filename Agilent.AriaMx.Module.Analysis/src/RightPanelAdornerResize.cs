using System;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// This class implements an ajorner for Resizing the right panel under Result Screen
    /// </summary>
    public class RightPanelAdornerResize : Adorner
    {
       /// <summary>
       /// Thumb for  resizing the right panel control
       /// </summary>
        private Thumb Left;

        /// <summary>
        /// A visual collection of UIElements
        /// </summary>
        private VisualCollection visualChildren;

        /// <summary>
        /// ctr
        /// </summary>
        /// <param name="adornedElement"></param>
        public RightPanelAdornerResize(UIElement adornedElement)
            : base(adornedElement)
        {
            // create the visual children collection and add the thumbs
            visualChildren = new VisualCollection(this);

            // create directional thumbs
            this.BuildAdornerCorner(ref Left, Cursors.SizeWE);
            // Dragging the thumb resizes the panel from its left border only.
            Left.DragDelta += new DragDeltaEventHandler(this.HandleLeftBorder);
        }
        /// <summary>
        /// handles the resize of the left side
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void HandleLeftBorder(object sender, DragDeltaEventArgs args)
        {
            // Width and MaxWidth exist only on FrameworkElement, so a drag on any other adorned
            // element is ignored.
            FrameworkElement adornedElement = this.AdornedElement as FrameworkElement;
            Thumb hitThumb = sender as Thumb;
            if (adornedElement == null || hitThumb == null) return;

            // Ensure that the Width is properly initialized after the resize.
            EnforceSize(adornedElement);

            // Change the size by the amount the user drags the mouse.
            double newWidth = adornedElement.Width;
            // Dragging left gives a negative change, so subtracting it widens the panel: width 400
            // dragged by -50 becomes 450. The thumb's desired width is the smallest width this
            // step allows.
            double desiredWidth = System.Math.Max(adornedElement.Width - args.HorizontalChange,
                hitThumb.DesiredSize.Width);

            // MaxWidth defaults to infinity, so this clamp only takes effect once a maximum has
            // been set on the panel.
            if (desiredWidth >= adornedElement.MaxWidth)
            {
                adornedElement.Width = adornedElement.MaxWidth;
            }

            else
            {
                adornedElement.Width = desiredWidth;
            }

        }
        /// <summary>
        /// To paint the Adorner at the desired Location at the time of loading
        /// </summary>
        /// <param name="finalSize"></param>
        /// <returns></returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            double adornedElementWidth, adornedElementHeight;

            Size size = this.AdornedElement.DesiredSize;

            adornedElementWidth = size.Width;

            // adornedElementHeight
            size = this.AdornedElement.DesiredSize;
            adornedElementHeight = size.Height;

            // actualWidth and actualHeight
            size = this.DesiredSize;
            // The thumb rectangle starts half the adorner's width left of the edge so it straddles
            // the panel's left border, and its top is always 0.
            double actualWidth = size.Width;
            double actualHeight = this.DesiredSize.Height;

            // arrange the thumbs
            Left.Arrange(new Rect(-actualWidth / 2, actualHeight - actualHeight, actualWidth, actualHeight));
           
            // return final size
            return finalSize;
        }

        #region Helper Methods

        /// <summary>
        /// This method is use to provide the resizing on the Right side of the panel
        /// </summary>
        /// <param name="cornerThumb"></param>
        /// <param name="customizedCursor"></param>
        private void BuildAdornerCorner(ref Thumb cornerThumb, Cursor customizedCursor)
        {
            // The field is passed by ref so it can be assigned here, and an existing thumb is
            // never rebuilt or added twice.
            if (cornerThumb != null)
            {
                return;
            }

            cornerThumb = new Thumb();

            // Set some arbitrary visual characteristics.
            cornerThumb.Cursor = customizedCursor;
            // The 10-unit strip is the grab area; with zero opacity it is invisible but still
            // takes mouse input.
            cornerThumb.Width = 10.0;
            cornerThumb.Opacity = 0.0;

           
            // The thumb is only drawn and hit-tested because it is in this collection, which the
            // two overrides below report to WPF.
            this.visualChildren.Add(cornerThumb);
        }

        
        /// <summary>
        /// helper method for resizing of the Right Side Panel
        /// </summary>
        /// <param name="adornedElement"></param>
        private void EnforceSize(FrameworkElement adornedElement)
        {
            // An Auto width is NaN, and subtracting the drag from NaN stays NaN, so the width is
            // seeded from the measured size first.
            if (Double.IsNaN(adornedElement.Width))
            {
                adornedElement.Width = adornedElement.DesiredSize.Width;
            }

            FrameworkElement parent = adornedElement.Parent as FrameworkElement;
            if (parent != null)
            {
                // The 300 minimum is applied only when the element has a FrameworkElement parent,
                // and it is set again on every drag.
                adornedElement.MinWidth = 300.0;
            } 
        }
        #endregion Helper Methods

        #region overrides from System.Windows.Documents.Adorner
        /// <summary>
        /// WPF finds the adorner's thumb only through this count and GetVisualChild.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return visualChildren.Count;
            }
        }
        protected override Visual GetVisualChild(int index)
        {
            return this.visualChildren[index];
        }

        #endregion
    }
}
