/*
 * Provides a resizable rectangle overlay whose border is split into twelve invisible handle areas,
 * rebuilt on each render. Moving the pointer over a handle picks the resize mode, sets a matching
 * cursor and opens a tooltip naming the zone's genotype. Pressing on a handle starts a drag. Later
 * moves resize the element through the width and height helpers, which clamp to minimum and
 * maximum sizes and move its Canvas position when a left or top edge is dragged. Releasing ends
 * the drag and, through IsChanged, raises RectangleSizeChanged with the new size, the drag
 * direction and the size captured before the last step.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;

namespace Agilent.AriaMx.Module.Analysis
{
    public class RectangleElement : Control
    {
        public delegate void RectangleSizeChangedEventHandler(object sender, RectangleSizeChangedEventArgs e);

        /// <summary>
        /// Handle areas in element coordinates, filled by OnRender; array index i is read as
        /// HotSpot value i when the pointer is matched in OnPreviewMouseMove.
        /// </summary>
        private Rect[] m_hotSpots = new Rect[12];
        /// <summary>
        /// Handle under the pointer at the latest move while the button was up; it stays fixed for
        /// a whole drag, since it is only recomputed while not dragging.
        /// </summary>
        private HotSpot m_currentHotSpot = HotSpot.None;

        /// <summary>
        /// Pointer position relative to this element at the press; the left and top edge cases in
        /// UpdateSize measure from it.
        /// </summary>
        private Point m_currentPoint;
        /// <summary>
        /// Pointer position at the previous move step, the reference for right and bottom edge
        /// changes; reset to the press point at each press.
        /// </summary>
        private Point m_lastPoint;
        private bool m_isDown;

        /// <summary>
        /// Smallest allowed width and height in pixels.
        /// </summary>
        private double m_minWidth = 10;
        private double m_minHeight = 10;
        /// <summary>
        /// Overwritten in UpdateWidth(double, Point) and UpdateHeight(double, Point) before being
        /// compared, so these starting values are not what those checks use.
        /// </summary>
        private double m_maxWidth = 300;
        private double m_maxHeight = 300;

        /// <summary>
        /// Localized label put in front of the zone name in the tooltip text.
        /// </summary>
        private string m_genotypeString = LocalizationManager.GetLocalizedString("Genotype");

        public event RectangleSizeChangedEventHandler RectangleSizeChanged;

        private bool m_isChanged;
        private DragDirection m_dragDirection;

        public Size MinSize { get; set; }
        /// <summary>
        /// Raises RectangleSizeChanged only when the value goes from false to true; assigning true
        /// again, or assigning false, raises nothing.
        /// </summary>
        public bool IsChanged
        {
            get { return m_isChanged; }
            set
            {
                if (m_isChanged == value)
                {
                    return;
                }
                m_isChanged = value;
                if (value)
                {
                    if (RectangleSizeChanged != null)
                    {
                        RectangleSizeChanged(this, new RectangleSizeChangedEventArgs(RenderSize, DragDirection, OldSize));
                    }
                }
            }
        }
        /// <summary>
        /// Setting the direction also snapshots RenderSize into OldSize. UpdateSize assigns it on
        /// every move step before resizing, so OldSize ends up as the last laid-out size before the
        /// latest step, not necessarily the size at the press.
        /// </summary>
        public DragDirection DragDirection
        {
            get { return m_dragDirection; }
            set
            {
                m_dragDirection = value;
                OldSize = RenderSize;
            }
        }
        public Size OldSize { get; set; }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // A drag starts only if the pointer was over a handle at the last move; the m_isDown
            // check ignores a second press while a drag is running.
            if (!m_isDown && m_currentHotSpot != HotSpot.None)
            {
                m_isDown = true;
                m_currentPoint = e.GetPosition(this);
                // Both references start at the press point so the first move step measures from
                // there.
                m_lastPoint = m_currentPoint;
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (m_isDown)
            {
                m_isDown = false;
                // Setting IsChanged here is what reports the finished resize to subscribers.
                IsChanged = true;
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            Point ptMouse = e.GetPosition(this);
            if (!m_isDown)
            {
                // While the button is up, every move re-tests the handles; the first rectangle
                // containing the pointer wins, and the hot spot stays None when none does.
                m_currentHotSpot = HotSpot.None;
                //determine hot spot and adjust the UI
                for (int i = 0; i < m_hotSpots.Length; i++)
                {
                    if (m_hotSpots[i].Contains(ptMouse))
                    {
                        // The cast relies on the HotSpot values matching the array indices filled
                        // in OnRender.
                        m_currentHotSpot = (HotSpot)i;
                        UpdateCursor(m_currentHotSpot);

                        break;
                    }
                }
            }
            else
            {
                // While dragging, the handle chosen before the press is kept even if the pointer
                // leaves its area.
                UpdateSize(m_currentHotSpot, ptMouse); // resize the overlay
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Closes the genotype tooltip opened by UpdateCursor once the pointer leaves the
            // control.
            var toolTip = ToolTip as ToolTip;
            if (toolTip != null)
            {
                toolTip.IsOpen = false;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Handles are 4 pixels thick and corner arms 6 × 4 = 24 pixels long; each is centred
            // on the border, hence the offsets of size / 2.
            double size = 4;
            double sizelen = 6;
            
            // Example for a 100 × 80 element: the top strip starts at x = 4 × 5.5 = 22 and is 100
            // − 44 = 56 wide, and the side strips start at y = 4 × 6.5 = 26 and are 80 − 52 = 28
            // tall. Math.Max keeps a strip at zero size when the element leaves no room between
            // the corner arms.
            Rect rect = new Rect(RenderSize);

            //top left 1
            m_hotSpots[0] = new Rect(new Point(-size / 2, size / 2), new Size(System.Math.Max(size, 0), System.Math.Max(sizelen * size, 0)));
            //top left 2
            m_hotSpots[1] = new Rect(new Point(-size / 2, -size / 2), new Size(System.Math.Max(sizelen * size, 0), System.Math.Max(size, 0)));
            //topleft - top
            m_hotSpots[2] = new Rect(new Point(size * (sizelen - 0.5), -size / 2), new Size(System.Math.Max(rect.Width - 2 * (size * (sizelen - 0.5)), 0), System.Math.Max(size, 0)));
            //TopRight2
            m_hotSpots[3] = new Rect(new Point(rect.Width - size * (sizelen - 0.5), -size / 2), new Size(System.Math.Max(sizelen * size, 0), System.Math.Max(size, 0)));
            //TopRight1
            m_hotSpots[4] = new Rect(new Point(rect.Width - size / 2, size / 2), new Size(System.Math.Max(size, 0), System.Math.Max(sizelen * size, 0)));
            //top-right to bottom-right --right
            m_hotSpots[5] = new Rect(new Point(rect.Width - size / 2, size * (sizelen + 0.5)), new Size(System.Math.Max(size, 0), System.Math.Max(rect.Height - 2 * (size * (sizelen + 0.5)), 0)));
            //BottomRight1
            m_hotSpots[6] = new Rect(new Point(rect.Width - size / 2, rect.Height - size * (sizelen + 0.5)), new Size(System.Math.Max(size, 0), System.Math.Max(sizelen * size, 0)));
            //BottomRight2
            m_hotSpots[7] = new Rect(new Point(rect.Width - size * (sizelen - 0.5), rect.Height - size / 2), new Size(System.Math.Max(sizelen * size, 0), System.Math.Max(size, 0)));
            //bottom middle
            m_hotSpots[8] = new Rect(new Point(size * (sizelen - 0.5), rect.Height - size / 2), new Size(System.Math.Max(rect.Width - 2 * (size * (sizelen - 0.5)), 0), System.Math.Max(size, 0)));
            //BottomLeft2
            m_hotSpots[9] = new Rect(new Point(-size / 2, rect.Height - size / 2), new Size(System.Math.Max(sizelen * size, 0), System.Math.Max(size, 0)));
            //BottomLeft1
            m_hotSpots[10] = new Rect(new Point(-size / 2, rect.Height - size * (sizelen + 0.5)), new Size(System.Math.Max(size, 0), System.Math.Max(sizelen * size, 0)));
            //top-left to bottom-left --left
            m_hotSpots[11] = new Rect(new Point(-size / 2, size * (sizelen + 0.5)), new Size(System.Math.Max(size, 0), System.Math.Max(rect.Height - 2 * (size * (sizelen + 0.5)), 0)));


            // Filling with a transparent brush rather than none makes the handle areas
            // hit-testable in WPF, so pointer events reach the control over them.
            for (int i = 0; i < m_hotSpots.Length; i++)
            {
                drawingContext.DrawRectangle(Brushes.Transparent, null, m_hotSpots[i]);
            }
        }

        /// <summary>
        /// by changing size of the rectangle comapared to the starting point, we are implementing different algorithms
        /// </summary>
        /// <param name="hspot"></param>
        /// <param name="p"></param>
        private void UpdateSize(HotSpot hspot, Point p)
        {
            // Width and Height are the explicit sizes; orgTop holds the Canvas left and orgLeft
            // the Canvas top, and the cases below pass them on in that way.
            double orgWidth = Width;
            double orgHeight = Height;
            double orgTop = Canvas.GetLeft(this);
            double orgLeft = Canvas.GetTop(this);

            switch (hspot)
            {
                //top left corner
                case HotSpot.TopLeft1:
                case HotSpot.TopLeft2:
                    DragDirection = DragDirection.TopLeft;
                    // Dragging a left or top edge moves the element with the pointer, so the
                    // pointer stays near its press position relative to the element and the total
                    // offset from m_currentPoint gives the change. Example: press at X = 2,
                    // pointer now at X = −8: width grows by 10 and the left moves 10 to the left.
                    UpdateWidth(orgWidth + (m_currentPoint.X - p.X), orgTop + (p.X - m_currentPoint.X));
                    UpdateHeight(orgHeight + (m_currentPoint.Y - p.Y), orgLeft + (p.Y - m_currentPoint.Y));
                    break;
                case HotSpot.Top:
                    DragDirection = DragDirection.Top;
                    UpdateHeight(orgHeight + (m_currentPoint.Y - p.Y), orgLeft + (p.Y - m_currentPoint.Y));
                    break;
                //top right corner
                case HotSpot.TopRight1:
                case HotSpot.TopRight2:
                    DragDirection = DragDirection.TopRight;
                    // Right and bottom edges do not move the element's origin, so the pointer's
                    // relative position keeps growing; only the step since m_lastPoint is added,
                    // then m_lastPoint advances. Example: width 100, last X 100, now X 106 → width
                    // 106.
                    UpdateWidth(orgWidth - (m_lastPoint.X - p.X), p);
                    UpdateHeight(orgHeight + (m_currentPoint.Y - p.Y), orgLeft + (p.Y - m_currentPoint.Y));
                    m_lastPoint = p;
                    break;
                case HotSpot.Right:
                    DragDirection = DragDirection.Right;
                    UpdateWidth(orgWidth - (m_lastPoint.X - p.X), p);
                    m_lastPoint = p;
                    break;
                //bottom right corner
                case HotSpot.BottomRight1:
                case HotSpot.BottomRight2:
                    DragDirection = DragDirection.BottomRight;
                    UpdateWidth(orgWidth - (m_lastPoint.X - p.X), p);
                    UpdateHeight(orgHeight - (m_lastPoint.Y - p.Y), p);
                    m_lastPoint = p;
                    break;
                case HotSpot.Bottom:
                    DragDirection = DragDirection.Bottom;
                    UpdateHeight(orgHeight - (m_lastPoint.Y - p.Y), p);
                    m_lastPoint = p;
                    break;
                // bottom left corner
                case HotSpot.BottomLeft1:
                case HotSpot.BottomLeft2:
                    DragDirection = DragDirection.BottomLeft;
                    UpdateWidth(orgWidth + (m_currentPoint.X - p.X), orgTop + (p.X - m_currentPoint.X));
                    UpdateHeight(orgHeight - (m_lastPoint.Y - p.Y), p);
                    m_lastPoint = p;
                    break;
                case HotSpot.Left:
                    DragDirection = DragDirection.Left;
                    UpdateWidth(orgWidth + (m_currentPoint.X - p.X), orgTop + (p.X - m_currentPoint.X));
                    break;
            }
        }

        //The required cursors would be presented based on the position that we are at
        private void UpdateCursor(HotSpot hspot)
        {
            // Corners get diagonal cursors and edges vertical or horizontal ones; any other value
            // falls back to Arrow.
            switch (hspot)
            {
                case HotSpot.TopLeft1:
                case HotSpot.TopLeft2:
                    Cursor = Cursors.SizeNWSE; break;
                case HotSpot.Top:
                    Cursor = Cursors.SizeNS; break;
                case HotSpot.TopRight1:
                case HotSpot.TopRight2:
                    Cursor = Cursors.SizeNESW; break;
                case HotSpot.Right:
                    Cursor = Cursors.SizeWE; break;
                case HotSpot.BottomRight1:
                case HotSpot.BottomRight2:
                    Cursor = Cursors.SizeNWSE; break;
                case HotSpot.Bottom:
                    Cursor = Cursors.SizeNS; break;
                case HotSpot.BottomLeft1:
                case HotSpot.BottomLeft2:
                    Cursor = Cursors.SizeNESW; break;
                case HotSpot.Left:
                    Cursor = Cursors.SizeWE; break;
                default:
                    Cursor = Cursors.Arrow; break;
            }
            // The tooltip text is set only when it is not already open, so moving between handles
            // keeps the existing text.
            var tp = ToolTip as ToolTip;
            if (Cursor == Cursors.Arrow)
            {
                tp.IsOpen = false;
                return;
            }
            if (!tp.IsOpen)
            {
                // The data context is read as RectangleZoneData, the type RectangleZoneModifier
                // assigns when it builds each element.
                tp.Content = string.Format("{0}: {1}", m_genotypeString, (DataContext as RectangleZoneData).Name);
                tp.IsOpen = true;
            }
        }

        /// <summary>
        /// Used for right-edge changes. The maximum keeps the right edge 3 pixels short of
        /// MaxWidth, measured from the current Canvas left. The proposed width and the pointer's
        /// relative X must both lie between minimum and maximum; if either exceeds the maximum the
        /// width is clamped to it, otherwise to the minimum. Example: MaxWidth 500, left 100 →
        /// maximum 397; a proposed 420 gives 397, a proposed 6 gives 10.
        /// </summary>
        private void UpdateWidth(double newwidth, Point p)
        {
            m_maxWidth = MaxWidth - 3 - Canvas.GetLeft(this);
            if (newwidth >= m_minWidth && p.X >= m_minWidth && newwidth <= m_maxWidth && p.X <= m_maxWidth)
            {
                Width = newwidth;
            }
            else if (!(newwidth <= m_maxWidth && p.X <= m_maxWidth))
            {
                Width = m_maxWidth;
            }
            else
            {
                Width = m_minWidth;
            }
        }

        /// <summary>
        /// Used for left-edge changes, where the right edge should stay put. A valid proposal moves
        /// the left and sets the width together. If the left would drop below 0, the element is
        /// pinned at 0 and widened to reach its old right edge; if it would get too narrow, it
        /// takes the minimum width with the left shifted so the right edge stays. Example: left 50,
        /// width 40, minimum 10 → left 80, width 10, right edge still at 90.
        /// </summary>
        private void UpdateWidth(double newwidth, double newleft)
        {
            if (newwidth >= m_minWidth && newleft >= 0)
            {
                Canvas.SetLeft(this, newleft);
                Width = newwidth;
            }
            else
            {
                double orgWidth = Width;
                double orgLeft = Canvas.GetLeft(this);
                if (newleft < 0)
                {
                    Canvas.SetLeft(this, 0);
                    Width = orgLeft + orgWidth;
                }
                else
                {
                    Canvas.SetLeft(this, orgLeft + (orgWidth - m_minWidth));
                    Width = m_minWidth;
                }
            }
        }

        /// <summary>
        /// Same rule as the Point overload of UpdateWidth, for bottom-edge changes against
        /// MaxHeight and the Canvas top.
        /// </summary>
        private void UpdateHeight(double newheight, Point p)
        {
            m_maxHeight = MaxHeight - 3 - Canvas.GetTop(this);
            if (newheight >= m_minHeight && p.Y >= m_minHeight && newheight <= m_maxHeight && p.Y <= m_maxHeight)
            {
                Height = newheight;
            }
            else if (!(newheight <= m_maxHeight && p.Y <= m_maxHeight))
            {
                Height = m_maxHeight;
            }
            else
            {
                Height = m_minHeight;
            }
        }

        /// <summary>
        /// Used for top-edge changes. A proposal with height at least the minimum and top at least
        /// 0 is applied as it is. Otherwise a top below 3 pins the element at 3 without changing
        /// Height, and any other failure sets the minimum height with the top shifted so the bottom
        /// edge stays in place.
        /// </summary>
        private void UpdateHeight(double newheight, double newtop)
        {
            if (newheight >= m_minHeight && newtop >= 0)
            {
                Canvas.SetTop(this, newtop);
                Height = newheight;
            }
            else
            {
                double orgheight = Height;
                double orgtop = Canvas.GetTop(this);
                if (newtop < 3)
                {
                    Canvas.SetTop(this, 3);
                }
                else
                {
                    Canvas.SetTop(this, orgtop + (orgheight - m_minHeight));
                    Height = m_minHeight;
                }
            }
        }
    }
}
