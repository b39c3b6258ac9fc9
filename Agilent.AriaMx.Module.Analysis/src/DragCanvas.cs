/*
 * Lets the user drag plot controls around the canvas. The left-button press, move and release are
 * handled in preview overrides, so the canvas acts before its children do. A press on a draggable
 * plot selects it and captures the mouse. The first move records the plot's Canvas position, and
 * each later move offsets it by the pointer's travel, clamped against the bounds. Dragging a plot
 * mostly past an edge flags it for closing, and on release the plot is hidden, asked to swap in
 * auto-arrangement mode, or marked changed.
 */
using Agilent.AriaMx.Infrastructure;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.ComponentModel.Composition;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// A Canvas which allows the children to be dragged around.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DragCanvas : Canvas
    {
        #region Data

        /// <summary>
        /// Set by a press on a child element and cleared in DragFinished; move and release ignore
        /// input while it is false.
        /// </summary>
        private bool m_isDown;
        /// <summary>
        /// Press position in canvas coordinates; every move offsets the element by the pointer's
        /// distance from here.
        /// </summary>
        private Point m_startpoint;
        private UIElement m_originalElement;
        /// <summary>
        /// False until the first move after a press, which is when the original position is
        /// recorded.
        /// </summary>
        private bool m_isDragging;
        /// <summary>
        /// Canvas.Left and Top of the element at drag start, the base that pointer deltas are added
        /// to.
        /// </summary>
        private double m_originalLeft;
        private double m_originalTop;
        /// <summary>
        /// Written by MyHitTestFilter, so after a hit test it holds the IsDraggable value of the
        /// last element the filter visited.
        /// </summary>
        private bool m_isdrag;
        /// <summary>
        /// True while the latest move left the element mostly outside the bounds; on release this
        /// hides the element.
        /// </summary>
        private bool m_isClose;
        /// <summary>
        /// Set on press in auto-arrangement mode; it stops the release from marking the element as
        /// changed.
        /// </summary>
        private bool m_isSwap;
        private Point m_endPoint;
        #endregion

        #region IsMEAMode Property
        /// <summary>
        /// Defaults to false; when true, drag moves do not set IsClosing, although a release past
        /// an edge still hides the plot.
        /// </summary>
        public static readonly DependencyProperty IsMEAModeProperty =
            DependencyProperty.Register("IsMEAMode", typeof(bool), typeof(DragCanvas),   // Metadata
                new PropertyMetadata(false));
        
        public bool IsMEAMode
        {
            get { return (bool)GetValue(IsMEAModeProperty); }
            set { SetValue(IsMEAModeProperty, value); }
        }
        #endregion

        #region Hit Testing

        protected HitTestResultBehavior MyHitTestResult(HitTestResult htr)
        {
            // Ending the test at the first hit leaves m_isdrag as the filter last set it before
            // that hit.
            return HitTestResultBehavior.Stop;
        }

        protected HitTestFilterBehavior MyHitTestFilter(DependencyObject obj)
        {
            m_isdrag = (bool)obj.GetValue(PlotsChildControl.IsDraggableProperty);
            if (!m_isdrag)
            {
                return HitTestFilterBehavior.Continue;
            }
            // A draggable element is skipped as a result, but its children are still tested.
            return HitTestFilterBehavior.ContinueSkipSelf;
        }

        #endregion

        #region Constructors

        public DragCanvas()
        {
        }

        #endregion

        #region Event Handling Overrides

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            // Double clicks start no drag and are left to the children.
            if(e.ClickCount > 1)
            {
                return;
            } 
            // Save starting point, used later when determining how much to offset the object being dragged.
            // Determine the UIElement that was clicked on.
            // Set the element's Z-order to the top, then record the other properties that will be changed while
            // the object is being moved.

            if (!e.Source.Equals(this))
            {
                // Presses on the bare canvas are ignored; otherwise m_originalElement is cleared
                // first, so a non-draggable hit keeps no element from a previous press.
                m_isDown = true;
                m_originalElement = null;
                m_startpoint = e.GetPosition(this);

                // Hit tests from the clicked element at the click point, so m_isdrag reflects what
                // lies under the pointer.
                VisualTreeHelper.HitTest(((UIElement)e.Source), MyHitTestFilter, MyHitTestResult, new PointHitTestParameters(e.GetPosition((UIElement)e.Source)));

                if (m_isdrag)
                {
                    // Only the exact type matches here; anything else, including a derived type,
                    // is resolved through its PlotsChildControl ancestor.
                    if (e.Source.GetType().Equals(typeof(PlotsChildControl)))
                        m_originalElement = (UIElement)e.Source;
                    else
                        m_originalElement = TreeHelper.GetAncestor<PlotsChildControl>((UIElement)e.Source);

                    if (m_originalElement != null)
                    {
                        int pos = Panel.GetZIndex(m_originalElement);
                                                       
                        // In auto-arrangement mode, the plot's current bounds are copied to the
                        // parent view model's before-swap values before any move changes them.
                        if (((PlotsChildControl)m_originalElement).PlotChildControlViewModel.PlotsParentControlVM.IsAutoArrangementMode)
                        {
                            ((PlotsChildControl)m_originalElement).PlotChildControlViewModel.PlotsParentControlVM.PlotTopValueBeforeSwap = ((PlotsChildControl)m_originalElement).PlotChildControlViewModel.Top;
                            ((PlotsChildControl)m_originalElement).PlotChildControlViewModel.PlotsParentControlVM.PlotLeftValueBeforeSwap = ((PlotsChildControl)m_originalElement).PlotChildControlViewModel.Left;
                            ((PlotsChildControl)m_originalElement).PlotChildControlViewModel.PlotsParentControlVM.PlotWidthValueBeforeSwap = ((PlotsChildControl)m_originalElement).PlotChildControlViewModel.Width;
                            ((PlotsChildControl)m_originalElement).PlotChildControlViewModel.PlotsParentControlVM.PlotHeightValueBeforeSwap = ((PlotsChildControl)m_originalElement).PlotChildControlViewModel.Height;
                            m_isSwap = true;
                        }
                        ((PlotsChildControl)m_originalElement).IsSelected = true;
                        // Capturing the mouse keeps move and release events coming to the canvas
                        // when the pointer leaves the plot; marking the event handled keeps
                        // children from reacting to the press.
                        CaptureMouse();
                        e.Handled = true; 
                    }

                }
	        }
        }


        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            if (m_isDown)
            {
                // A press that found no draggable plot leaves this release unhandled.
                if (m_originalElement != null)
                {
                    m_endPoint = e.GetPosition(this);
                    if (((PlotsChildControl)m_originalElement).PlotChildControlViewModel.PlotsParentControlVM.IsAutoArrangementMode)
                    {
                        // Capture is released here before the swap values are set; DragFinished
                        // releases it again.
                        Mouse.Capture(null);
                        // A release less than 2 units from the press on both axes counts as a
                        // click and requests no swap; e.g. press (100,100) and release (101,99)
                        // give differences -1 and 1.
                        if ((m_startpoint.X - m_endPoint.X < 2 && m_startpoint.X - m_endPoint.X > -2) && (m_startpoint.Y - m_endPoint.Y < 2 && m_startpoint.Y - m_endPoint.Y > -2))
                        {
                        }
                        else
                        {
                            // The release point in canvas coordinates is handed to the plot as the
                            // swap target.
                            Point canvasPoint = e.GetPosition(this);
                            ((PlotsChildControl)m_originalElement).SwapXpositionPoint = canvasPoint.X;
                            ((PlotsChildControl)m_originalElement).SwapYpositionPoint = canvasPoint.Y;
                            ((PlotsChildControl)m_originalElement).IsSwapping = true;
                        }
                    }
                    DragFinished(false);
                    e.Handled = true;
                }
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            if (!m_isDown || m_originalElement == null)
                return;

            {
                Point currentPosition = Mouse.GetPosition(this);

                // The first move records the original position and places the element; later moves
                // go straight to DragMoved.
                if (!m_isDragging)
                {
                    DragStarted(currentPosition);
                    return;
                }

                if (m_isDragging)
                {
                    DragMoved(currentPosition);
                }
            }
        }

        private void DragStarted(Point currentPosition)
        {
            m_isDragging = true;
            m_isClose = false;
            m_originalLeft = GetLeft(m_originalElement);
            m_originalTop = GetTop(m_originalElement);

            DragMoved(currentPosition);
        }

        private void DragMoved(Point currentPosition)
        {
            // Records that the horizontal check flagged closing, so the vertical checks below
            // don't clear it.
            bool isHalfScreen = false;
            // Example: original Left 50, press at X 200 and pointer at X 260 give X 110.
            double X = currentPosition.X - m_startpoint.X + m_originalLeft;
            double Y = currentPosition.Y - m_startpoint.Y + m_originalTop;
            // Bounds come from the nearest DockPanel ancestor when there is one, else from the
            // canvas itself.
            DockPanel dockpanel = TreeHelper.GetAncestor<DockPanel>(this);
            Size size = new Size();
            size = this.RenderSize;
            if (dockpanel!=null)
            {
                size = dockpanel.RenderSize;
            }
            
            if (X < 0)
            {
                // Past the left edge the element may hide up to 80% of its width; beyond that it
                // is pinned and flagged. Width 500 and X -450 give 450 > 400, so X becomes -400.
                if (-X > (m_originalElement.RenderSize.Width * 0.8))
                {
                    X = (-m_originalElement.RenderSize.Width * 0.8);
                    m_isClose = true;
                    isHalfScreen = true;
                }
                else
                    m_isClose = false;
            }
            else if (size.Width - X < (m_originalElement.RenderSize.Width * 0.2))
            {
                // At least 20% of the width stays inside the right edge: bounds 1000, width 500
                // and X 950 leave 50 < 100, so X becomes 900.
                X = size.Width - m_originalElement.RenderSize.Width * 0.2;
                m_isClose = true;
                isHalfScreen = true;
            }
            else
                m_isClose = false;

            SetLeft(m_originalElement, X);
          
            // Y is clamped at the top edge without flagging; at the bottom the same 20% rule as at
            // the right edge applies.
            if (Y < 0)
                Y = 0;
            else if (size.Height - Y < (m_originalElement.RenderSize.Height * 0.2))
            {
                Y = size.Height - m_originalElement.RenderSize.Height * 0.2;
                m_isClose = true;
            }
            else if (!isHalfScreen)
                m_isClose = false;
            
            SetTop(m_originalElement, Y);
            

            //Highlight control in red on drag of control outside the visible screen.
            if (!IsMEAMode)
            {
                ((PlotsChildControl)m_originalElement).IsClosing = m_isClose;
            }
        }

        private void DragFinished(bool canceled)
        {
            Mouse.Capture(null);

            // Without a move nothing was repositioned, so only the flags below are reset;
            // m_originalElement stays set but is not used while m_isDown is false.
            if (m_isDragging)
            {
                if (m_isClose)
                {
                    // Clears the red highlight before hiding the plot.
                    if (((PlotsChildControl)m_originalElement).IsClosing)
                        ((PlotsChildControl)m_originalElement).IsClosing = false;
                    //Set IsDisplayed to false, to close the plot control on drag outside the screen.
                    ((PlotsChildControl)m_originalElement).IsDisplayed = false;
                }
                // A real move with no swap pending and no close marks the plot changed; m_endPoint
                // is the release position recorded in OnPreviewMouseLeftButtonUp.
                if ((!m_isSwap && m_startpoint != m_endPoint) && !m_isClose)
                    ((PlotsChildControl)m_originalElement).IsChanged = true;

                m_originalElement = null;
                
                
            }

            m_isDragging = false;
            m_isDown = false;
            m_isSwap = false;
        }

        #endregion

    }
}
