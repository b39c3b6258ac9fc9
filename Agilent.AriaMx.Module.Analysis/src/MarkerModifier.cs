using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Abt.Controls.SciChart;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Chart modifier of the threshold markers: draws each marker as a MarkerElement line across
    /// the plot at its value on the Y axis, lets an unlocked one be dragged up and down, and tells
    /// its listeners while a marker is being changed (dragged).
    /// </summary>
    public class MarkerModifier : ChartModifierBase, INotifyPropertyChanged
    {
        /// <summary>
        /// How near to a line, in pixels, a press takes hold of it.
        /// </summary>
        private const double HIT_DISTANCE = 4;

        public static readonly DependencyProperty MarkersProperty =
            DependencyProperty.Register("Markers", typeof(ObservableCollection<MarkerData>), typeof(MarkerModifier), new PropertyMetadata(null, OnMarkersChanged));

        private bool m_isMarkerChanging;
        private MarkerData m_draggedMarker;

        /// <summary>
        /// Raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the markers shown; a new collection redraws the lines.
        /// </summary>
        public ObservableCollection<MarkerData> Markers
        {
            get { return (ObservableCollection<MarkerData>)GetValue(MarkersProperty); }
            set { SetValue(MarkersProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether a marker is being changed.
        /// </summary>
        public bool IsMarkerChanging
        {
            get
            {
                return m_isMarkerChanging;
            }
            set
            {
                if (m_isMarkerChanging == value)
                {
                    return;
                }
                m_isMarkerChanging = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsMarkerChanging"));
                }
            }
        }

        /// <summary>
        /// Redraws the lines after the surface has drawn itself, so they follow the axis range.
        /// </summary>
        public override void OnParentSurfaceRendered(SciChartRenderedMessage e)
        {
            base.OnParentSurfaceRendered(e);
            Refresh();
        }

        /// <summary>
        /// A press on the line of an unlocked marker starts its drag.
        /// </summary>
        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            base.OnModifierMouseDown(e);
            if (Markers == null)
            {
                return;
            }
            double y = GetPointRelativeTo(e.MousePoint, ModifierSurface).Y;
            m_draggedMarker = Markers.FirstOrDefault(m => !m.IsLocked && System.Math.Abs(YAxis.GetCoordinate(m.MarkerValue) - y) <= HIT_DISTANCE);
            if (m_draggedMarker != null)
            {
                // Capture keeps move and release coming while the pointer is off the chart.
                ModifierSurface.CaptureMouse();
                IsMarkerChanging = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// While dragging, the marker takes the Y value under the mouse.
        /// </summary>
        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            base.OnModifierMouseMove(e);
            if (m_draggedMarker == null)
            {
                return;
            }
            double y = GetPointRelativeTo(e.MousePoint, ModifierSurface).Y;
            m_draggedMarker.MarkerValue = (double)YAxis.GetCurrentCoordinateCalculator().GetDataValue(y);
            Refresh();
            e.Handled = true;
        }

        /// <summary>
        /// The release ends the drag.
        /// </summary>
        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            base.OnModifierMouseUp(e);
            if (m_draggedMarker == null)
            {
                return;
            }
            m_draggedMarker = null;
            ModifierSurface.ReleaseMouseCapture();
            IsMarkerChanging = false;
            e.Handled = true;
        }

        private static void OnMarkersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MarkerModifier)d).Refresh();
        }

        /// <summary>
        /// Replaces this modifier's lines by one per marker, as wide as the plot, at the marker's
        /// value on the Y axis. Each line reads its brush and direction from its marker.
        /// </summary>
        private void Refresh()
        {
            if (ParentSurface == null)
            {
                return;
            }
            foreach (MarkerElement element in ModifierSurface.Children.OfType<MarkerElement>().ToList())
            {
                ModifierSurface.Children.Remove(element);
            }
            if (Markers == null)
            {
                return;
            }
            foreach (MarkerData marker in Markers)
            {
                var element = new MarkerElement { DataContext = marker, Width = ModifierSurface.ActualWidth };
                Canvas.SetTop(element, YAxis.GetCoordinate(marker.MarkerValue));
                ModifierSurface.Children.Add(element);
            }
        }
    }
}
