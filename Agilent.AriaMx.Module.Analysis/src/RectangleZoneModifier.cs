/*
 * Draws each RectangleZoneData in a bound collection as a RectangleElement on a SciChart modifier
 * surface, converting the zone's data bounds to pixels through the X and Y axes. Refresh discards
 * the existing elements and rebuilds them all; it runs on attach, on surface size changes, after
 * every parent render, and when the collection or its properties change. When an element reports a
 * finished resize, its Canvas position and new size are turned back into data values, written into
 * the zone's MinX/MaxX/MinY/MaxY, and announced through RectangleZoneDataPropertyChanged. Mouse
 * capture is taken on a single press on an element and released at the modifier's mouse up.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Agilent.AriaMx.Model.Analysis;
using System.Collections.ObjectModel;
using Abt.Controls.SciChart;
using System.Collections.Specialized;
using System.Windows.Input;

namespace Agilent.AriaMx.Module.Analysis
{
    public class RectangleZoneModifier : ChartModifierBase
    {
        /// <summary>
        /// Changing this property moves the CollectionChanged subscription to the new collection
        /// and rebuilds the elements.
        /// </summary>
        public static readonly DependencyProperty RectangleZonesProperty =
            DependencyProperty.Register("RectangleZones", typeof(ObservableCollection<RectangleZoneData>), typeof(RectangleZoneModifier), new PropertyMetadata(null, OnOrdersPropertyChanged));

        /// <summary>
        /// Any change to the template rebuilds the elements.
        /// </summary>
        public static readonly DependencyProperty RectangleZoneTemplateProperty =
            DependencyProperty.Register("RectangleZoneTemplate", typeof(ControlTemplate), typeof(RectangleZoneModifier), new PropertyMetadata(null, OnRenderablePropertyChanged));

        /// <summary>
        /// Element that took mouse capture at the last single press; cleared when the modifier sees
        /// mouse up.
        /// </summary>
        private RectangleElement m_capturedRectangleElement;

        public RectangleZoneModifier()
        {
            // Assigning a new collection here goes through OnOrdersPropertyChanged, which
            // subscribes to its changes.
            RectangleZones = new ObservableCollection<RectangleZoneData>();
        }

        public ObservableCollection<RectangleZoneData> RectangleZones
        {
            get { return (ObservableCollection<RectangleZoneData>)GetValue(RectangleZonesProperty); }
            set { SetValue(RectangleZonesProperty, value); }
        }

        public ControlTemplate RectangleZoneTemplate
        {
            get { return (ControlTemplate)GetValue(RectangleZoneTemplateProperty); }
            set { SetValue(RectangleZoneTemplateProperty, value); }
        }

        public override void OnAttached()
        {
            // Without both axis canvases nothing is drawn here and SizeChanged is not subscribed
            // either.
            if (XAxis.ModifierAxisCanvas == null || YAxis.ModifierAxisCanvas == null)
            {
                return;
            }
            Refresh();

            var surface = ParentSurface as SciChartSurface;
            if (surface != null)
            {
                surface.SizeChanged += Surface_SizeChanged;
            }
        }

        public override void OnDetached()
        {
            // Removes the elements and their handlers before unhooking from the surface.
            ClearChildren();

            var surface = ParentSurface as SciChartSurface;
            if (surface != null)
            {
                surface.SizeChanged -= Surface_SizeChanged;
            }
        }

        private void Surface_SizeChanged(object sender, SizeChangedEventArgs args)
        {
            // Pixel positions depend on the surface size, so every element is rebuilt.
            Refresh();
        }

        private void ClearChildren()
        {
            if (ModifierSurface == null || ModifierSurface.Children == null || ModifierSurface.Children.Count == 0)
            {
                return;
            }
            // Walks backwards so removing an item does not shift those still to visit. Only
            // RectangleElement children are removed and other children stay; their handlers are
            // detached so discarded elements no longer call back.
            for (int i = ModifierSurface.Children.Count - 1; i >= 0; i--)
            {
                RectangleElement element = ModifierSurface.Children[i] as RectangleElement;
                if (element != null)
                {
                    ModifierSurface.Children.Remove(element);
                    element.RectangleSizeChanged -= RectangleControl_RectangleSizeChanged;
                    element.MouseLeftButtonDown -= RectangleControl_MouseLeftButtonDown;
                }
            }
        }

        private void Refresh()
        {
            if (ModifierSurface == null)
            {
                return;
            }
            // Existing elements are always discarded first, so each refresh leaves one element per
            // zone that passes the visibility check below.
            ClearChildren();

            double plotLeft = 0, plotTop = 0, plotRight = 0, plotBottom = 0;

            if (RectangleZones == null || RectangleZones.Count == 0)
            {
                return;
            }
            foreach (var rectangle in RectangleZones)
            {
                //The initial operation where we create the rectangle will happen here
                var rectangleControl = new RectangleElement { DataContext = rectangle };
                // These limits feed the maximum-size clamps in RectangleElement, keeping resizes
                // inside the surface.
                rectangleControl.MaxHeight = ModifierSurface.ActualHeight;
                rectangleControl.MaxWidth = ModifierSurface.ActualWidth;
                // Screen Y grows downwards, so the top edge comes from MaxY and the bottom from
                // MinY.
                plotLeft = XAxis.GetCoordinate(rectangle.MinX);
                plotTop = YAxis.GetCoordinate(rectangle.MaxY);
                plotRight = XAxis.GetCoordinate(rectangle.MaxX);
                // On a logarithmic Y axis the bottom edge comes from the lower end of the visible
                // range instead of MinY, so the rectangle reaches the bottom of that range.
                if (YAxis.AxisMode == AxisMode.Logarithmic)
                {
                    var visibleRange = YAxis.VisibleRange as DoubleRange;
                    plotBottom = YAxis.GetCoordinate(visibleRange.Min);
                }
                else
                {
                    plotBottom = YAxis.GetCoordinate(rectangle.MinY);
                }

                // A zone whose top-left pixel falls outside the surface gets no element; right and
                // bottom edges are clipped below instead.
                if (plotLeft < 0 || plotLeft > ModifierSurface.ActualWidth || plotTop < 0 || plotTop > ModifierSurface.ActualHeight)
                {
                    continue;
                }

                // On a flipped axis the minimum maps to the larger pixel, so the edges are swapped
                // and the near edge clamped to 0.
                if ((ParentSurface.XAxis as NumericAxis).FlipCoordinates)
                {
                    var left = plotRight;
                    plotRight = plotLeft;
                    plotLeft = left;
                    if (plotLeft < 0)
                    {
                        plotLeft = 0;
                    }
                }
                if ((ParentSurface.YAxis as NumericAxis).FlipCoordinates)
                {
                    var top = plotBottom;
                    plotBottom = plotTop;
                    plotTop = top;
                    if (plotTop < 0)
                    {
                        plotTop = 0;
                    }
                }
                // A right edge past the surface is clipped to the surface width. Example: surface
                // 600 wide, left 450, right 700 → width 150. When right is not past left, Width is
                // not assigned.
                if (plotRight > ModifierSurface.ActualWidth && ModifierSurface.ActualWidth > plotLeft)
                {
                    rectangleControl.Width = System.Math.Abs(ModifierSurface.ActualWidth - plotLeft);
                }
                else if (plotRight > plotLeft)
                {
                    rectangleControl.Width = plotRight - plotLeft;
                }
                if (plotBottom > ModifierSurface.ActualHeight && ModifierSurface.ActualHeight > plotTop)
                {
                    rectangleControl.Height = System.Math.Abs(ModifierSurface.ActualHeight - plotTop);
                }
                else if (plotBottom > plotTop)
                {
                    rectangleControl.Height = System.Math.Abs(plotBottom - plotTop);
                }

                rectangleControl.RectangleSizeChanged += RectangleControl_RectangleSizeChanged;
                rectangleControl.MouseLeftButtonDown += RectangleControl_MouseLeftButtonDown;
                // RectangleElement's resize helpers read and change these same attached Canvas
                // positions.
                Canvas.SetLeft(rectangleControl, plotLeft);
                Canvas.SetTop(rectangleControl, plotTop);
                ModifierSurface.Children.Add(rectangleControl);
            }
        }

        public override void OnParentSurfaceRendered(SciChartRenderedMessage e)
        {
            base.OnParentSurfaceRendered(e);
            // Rebuilding after every render keeps elements aligned after zoom or pan, since the
            // same data values then map to new pixels.
            Refresh();
        }

        private void RectangleControl_RectangleSizeChanged(object sender, RectangleSizeChangedEventArgs e)
        {
            RectangleElement element = sender as RectangleElement;
            // The zone's new data bounds are recovered from the element's current Canvas position
            // and the size carried in the event.
            double plotLeft = Canvas.GetLeft(element);
            double plotTop = Canvas.GetTop(element);
            double plotRight = double.NaN;
            double plotBottom = double.NaN;

            var rectangleZone = element.DataContext as RectangleZoneData;
            if (rectangleZone == null)
            {
                return;
            }

            // plotRight receives the pixel of the zone's stored left edge (MinX, or MaxX on a
            // flipped axis), and plotBottom below that of its stored top edge; comparing them with
            // the element's current left and top shows whether those edges moved.
            if (!(ParentSurface.XAxis as NumericAxis).FlipCoordinates)
            {
                plotRight = XAxis.GetCoordinate(rectangleZone.MinX);
            }
            else
            {
                plotRight = XAxis.GetCoordinate(rectangleZone.MaxX);
            }

            if (!(ParentSurface.YAxis as NumericAxis).FlipCoordinates)
            {
                plotBottom = YAxis.GetCoordinate(rectangleZone.MaxY);
            }
            else
            {
                plotBottom = YAxis.GetCoordinate(rectangleZone.MinY);
            }

            var xCalc = XAxis.GetCurrentCoordinateCalculator();
            if (xCalc != null)
            {
                // If the element's left differs from the stored left edge and the drag was a left
                // one, the left pixel gives the new left-edge value; otherwise left + new width
                // gives the right edge. Example, unflipped: left 120, new width 80, Right drag →
                // MaxX = data value at pixel 200.
                if (plotLeft != plotRight)
                {
                    if (e.DragDirection == DragDirection.Left || e.DragDirection == DragDirection.BottomLeft || e.DragDirection == DragDirection.TopLeft)
                    {
                        if (!(ParentSurface.XAxis as NumericAxis).FlipCoordinates)
                        {
                            rectangleZone.MinX = (double)xCalc.GetDataValue(plotLeft);
                        }
                        else
                        {
                            // On a flipped X axis the left pixel maps to MaxX.
                            rectangleZone.MaxX = (double)xCalc.GetDataValue(plotLeft);
                        }
                    }
                    else
                    {
                        if (!(ParentSurface.XAxis as NumericAxis).FlipCoordinates)
                        {
                            rectangleZone.MaxX = (double)xCalc.GetDataValue(plotLeft + e.NewSize.Width);
                        }
                        else
                        {
                            rectangleZone.MinX = (double)xCalc.GetDataValue(plotLeft + e.NewSize.Width);
                        }
                    }
                }
                else
                {
                    // With the left edge unmoved, only the right edge is recomputed.
                    if (!(ParentSurface.XAxis as NumericAxis).FlipCoordinates)
                    {
                        rectangleZone.MaxX = (double)xCalc.GetDataValue(plotLeft + e.NewSize.Width);
                    }
                    else
                    {
                        rectangleZone.MinX = (double)xCalc.GetDataValue(plotLeft + e.NewSize.Width);
                    }
                }
            }

            var yCalc = YAxis.GetCurrentCoordinateCalculator();
            if (yCalc != null)
            {
                // Same rule for Y: a top drag writes the top edge from plotTop, and any other drag
                // writes the bottom edge from plotTop + new height.
                if (plotTop != plotBottom)
                {
                    if (e.DragDirection == DragDirection.Top || e.DragDirection == DragDirection.TopLeft || e.DragDirection == DragDirection.TopRight)
                    {
                        if (!(ParentSurface.YAxis as NumericAxis).FlipCoordinates)
                        {
                            rectangleZone.MaxY = (double)yCalc.GetDataValue(plotTop);
                        }
                        else
                        {
                            // On a flipped Y axis, MinY sits at the top, so a top drag writes MinY.
                            rectangleZone.MinY = (double)yCalc.GetDataValue(plotTop);
                        }
                    }
                    else
                    {
                        if (!(ParentSurface.YAxis as NumericAxis).FlipCoordinates)
                        {
                            rectangleZone.MinY = (double)yCalc.GetDataValue(plotTop + e.NewSize.Height);
                        }
                        else
                        {
                            rectangleZone.MaxY = (double)yCalc.GetDataValue(plotTop + e.NewSize.Height);
                        }
                    }
                }
                else
                {
                    // With the top edge unmoved, only the bottom edge is recomputed.
                    if (!(ParentSurface.YAxis as NumericAxis).FlipCoordinates)
                    {
                        rectangleZone.MinY = (double)yCalc.GetDataValue(plotTop + e.NewSize.Height);
                    }
                    else
                    {
                        rectangleZone.MaxY = (double)yCalc.GetDataValue(plotTop + e.NewSize.Height);
                    }
                }
            }

            // Fire an event so listeners can respond to the changes
            if (RectangleZoneDataPropertyChanged != null)
            {
                // Raised after both axes are written, so listeners see the complete bounds.
                RectangleZoneDataPropertyChanged(this, new RectangleZoneDataPropertyChangedEventArgs(element.DataContext as RectangleZoneData));
            }
        }

        // We detect that there is a double click and will not go further
        private void RectangleControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double press is consumed without taking capture.
            if (e.ClickCount > 1)
            {
                e.Handled = true;
                return;
            }
            m_capturedRectangleElement = sender as RectangleElement;
            if (m_capturedRectangleElement != null)
            {
                // Capture keeps move and up events going to the element when the pointer leaves it
                // mid-drag; marking the event handled stops it bubbling further.
                m_capturedRectangleElement.CaptureMouse();
                e.Handled = true;
            }
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            base.OnModifierMouseUp(e);
            if (m_capturedRectangleElement != null)
            {
                // Releases the capture taken in RectangleControl_MouseLeftButtonDown; the event is
                // marked handled only when a capture was held.
                m_capturedRectangleElement.ReleaseMouseCapture();
                m_capturedRectangleElement = null;
                e.Handled = true;
            }
        }

        private static void OnOrdersPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var modifier = (RectangleZoneModifier)d;

            // The old collection is unhooked so it stops triggering refreshes once replaced;
            // either value may be null.
            var oldCollection = e.OldValue as ObservableCollection<RectangleZoneData>;
            var newCollection = e.NewValue as ObservableCollection<RectangleZoneData>;
            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= modifier.CollectionChanged;
            }
            if (newCollection != null)
            {
                newCollection.CollectionChanged += modifier.CollectionChanged;
            }
            modifier.Refresh();
        }

        private static void OnRenderablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var modifier = (RectangleZoneModifier)d;
            modifier.Refresh();
        }

        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove, replace or reset rebuilds every element, not only the affected
            // ones.
            Refresh();
        }

        /// <summary>
        /// This event is used to push the data to the Rectangle Zone that is responsible for this info.
        /// </summary>
        public event RectangleZoneDataPropertyChangedEventHandler RectangleZoneDataPropertyChanged;
        public delegate void RectangleZoneDataPropertyChangedEventHandler(object sender, RectangleZoneDataPropertyChangedEventArgs e);
    }
}
