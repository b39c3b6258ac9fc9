/*
 * Shows a data tooltip on a chart while the mouse moves over it. Each mouse move converts the
 * pointer to ModifierSurface coordinates and runs PerformRollover, which removes earlier tooltips,
 * picks the first valid series hit under the pointer, and has ShowTooltip build a TooltipInfo and
 * place a TooltipElement on the modifier canvas near the hit point. Placed elements are tracked in
 * a list so that RemoveMarkersAndTooltip can take them off again; it also runs on detach, on
 * enable changes and from the public removal calls. TooltipInfo carries the point's values and
 * optional series and per-point labels read from a DataSeriesInfo in the series Tag, and builds
 * its Display text up front.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Text;
using Abt.Controls.SciChart;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.CommonControls
{
    // Implements a rollover modifier which displays tooltips when the user
    // hovers the mouse over the chart
    public class RolloverTooltipModifier : ChartModifierBase
    {
        /// <summary>
        /// Last mouse position in ModifierSurface coordinates, saved on each move.
        /// </summary>
        private Point m_currentPoint;
        /// <summary>
        /// Tooltip controls this modifier has placed on ModifierSurface; RemoveMarkersAndTooltip
        /// removes exactly these and then empties the list.
        /// </summary>
        private List<TooltipElement> m_tooltipElements = new List<TooltipElement>();
        /// <summary>
        /// TooltipInfo objects built during the current rollover; cleared at the start of each
        /// rollover that finds any series.
        /// </summary>
        private List<TooltipInfo> m_tooltipInfo = new List<TooltipInfo>();

        public RolloverTooltipModifier()
        {
        }

        /// <summary>
        /// Write-only switch: assigning true removes the current tooltip, while assigning false
        /// does nothing.
        /// </summary>
        public bool IsRemoveTooltip
        {
            set
            {
                if(value) RemoveMarkersAndTooltip();
            }
        }

        /// <summary>
        /// Each move rebuilds the tooltip from scratch, because PerformRollover first removes
        /// whatever the previous move placed.
        /// </summary>
        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            // Call base in case it has something useful to do
            base.OnModifierMouseMove(e);

            // Save the current point
            m_currentPoint = GetPointRelativeTo(e.MousePoint, ModifierSurface);

            // Performs the modifier logic i.e. show tooltip
            PerformRollover(m_currentPoint);
        }

        public override void OnDetached()
        {
            base.OnDetached();

            RemoveMarkersAndTooltip();
        }

        /// <summary>
        /// Runs on either change of enabled state, so enabling the modifier also clears any
        /// tooltips.
        /// </summary>
        protected override void OnIsEnabledChanged()
        {
            base.OnDetached();

            RemoveMarkersAndTooltip();
        }

        /// <summary>
        /// A series qualifies only when it exists, is visible and has a DataSeries; the tooltip
        /// text later reads DataSeries.SeriesName, so the last check matters there as well.
        /// </summary>
        private bool ValidateRenderableSeries(IRenderableSeries series)
        {
            if (series == null || series.IsVisible == false || series.DataSeries == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hit-tests the series again at the mouse and builds the tooltip from the point found. The
        /// hit point's screen coordinates position the box, and its data values fill the text.
        /// </summary>
        private void ShowTooltip(IRenderableSeries renderableSeries, Point mousePoint)
        {
            var chartSurface = ParentSurface;
            if (ValidateRenderableSeries(renderableSeries) == false)
            {
                return;
            }

            // Get the nearest point
            var hitTestInfo = renderableSeries.HitTest(mousePoint);
            double x = hitTestInfo.HitTestPoint.X;
            double y = hitTestInfo.HitTestPoint.Y;
            double xValue = (double) hitTestInfo.XValue;
            double yValue = (double) hitTestInfo.YValue;
            double ux = x;
            double uy = y;
            double uxValue = xValue;
            double uyValue = yValue;

            // Only FastLine and XyScatter series carry a DataSeriesInfo in Tag. For any other
            // series it stays null, and the later reads on seriesInfo fall back to empty strings.
            DataSeriesInfo seriesInfo = null;

            // Save information about the Nearest values in a TooltipInfo object, for display in the tooltip
            if( renderableSeries as FastLineRenderableSeries != null)
            {
                seriesInfo = renderableSeries as FastLineRenderableSeries != null ? 
                    (renderableSeries as FastLineRenderableSeries).Tag as DataSeriesInfo : null;
            }
            else
            {
                seriesInfo = renderableSeries as XyScatterRenderableSeries != null ? 
                    (renderableSeries as XyScatterRenderableSeries).Tag as DataSeriesInfo : null;
            }

            string sampleDetail = string.Empty;
            string holeName = string.Empty;
            // Point labels are looked up only when both the label and detail lists have entries.
            // The loop compares both data values by exact double equality, takes the first index
            // that matches, and leaves holeName and sampleDetail empty when none does.
            if (seriesInfo != null && seriesInfo.PointLabels.Count > 0 && seriesInfo.PointDetails.Count > 0)
            {
                for (int i = 0; i < seriesInfo.Values.Count; i++)
                {
                    if (seriesInfo.Values[i] == uyValue && seriesInfo.XValues[i] == uxValue)
                    {
                        holeName = seriesInfo.PointLabels[i];
                        sampleDetail = seriesInfo.PointDetails[i];
                        break;
                    }
                }
            }

            // The hole name becomes PointLabel and the sample detail becomes PointDetail; neither
            // appears in the Display string.
            TooltipInfo info = new TooltipInfo(renderableSeries.DataSeries.SeriesName, uxValue, uyValue, renderableSeries.SeriesColor, 
                seriesInfo == null ? string.Empty : seriesInfo.Label, seriesInfo == null ? string.Empty : seriesInfo.FluorescenceTerm,
                seriesInfo == null ? string.Empty : seriesInfo.Details, holeName, sampleDetail);
            m_tooltipInfo.Add(info);

            // Tooltip Element is a custom control
            var tooltipElement = new TooltipElement {DataContext = info};

            // Position it near to the mouse point
            double tooltipMargin = 8;
            // A fixed box size of 180 by 85 with gaps of 5 and 8 is used for placement instead of
            // the element's measured size.
            double horizontalTooltipMargin = 5;
            double DefaultWidth = 180;
            double DefaultHeight = 85;
            // Near the left edge the box goes to the right of the point, capped so its right side
            // stays within the grid-lines panel width; otherwise it goes to the left. For ux 100
            // the left edge is min(105, width - 180), and for ux 300 it is 300 - 5 - 180 = 115.
            if (ux < DefaultWidth + horizontalTooltipMargin)
            {
                Canvas.SetLeft(tooltipElement, System.Math.Min(ux + horizontalTooltipMargin, chartSurface.GridLinesPanel.Width - DefaultWidth));
            }
            else
            {
                Canvas.SetLeft(tooltipElement, ux - horizontalTooltipMargin - DefaultWidth);
            }

            // Same rule vertically: for uy 50 the top is min(58, height - 85), below the point,
            // and for uy 200 it is 200 - 8 - 85 = 107, above the point.
            if (uy < DefaultHeight + tooltipMargin)
            {
                Canvas.SetTop(tooltipElement, System.Math.Min(uy + tooltipMargin, chartSurface.GridLinesPanel.Height - DefaultHeight));
            }
            else
            {
                Canvas.SetTop(tooltipElement, uy - tooltipMargin - DefaultHeight);
            }
            
            // The ModifierSurface is a canvas, so add the tooltip
            ModifierSurface.Children.Add(tooltipElement);

            // Save a reference for later removal
            m_tooltipElements.Add(tooltipElement);
        }

        /// <summary>
        /// Walks the series in order and shows a tooltip for the first valid series whose hit test
        /// with the extra true argument hits. The loop stops after that series, so at most one
        /// tooltip appears; if the plain hit test for that series misses, the loop also stops and
        /// nothing is shown.
        /// </summary>
        private void PerformRollover(Point mousePoint)
        {
            RemoveMarkersAndTooltip();

            // Cache ParentSurface to save multiple getter calls
            var chartSurface = ParentSurface;
            var renderableSeries = chartSurface.RenderableSeries;
            if (renderableSeries == null || renderableSeries.Count == 0)
            {
                return;
            }

            m_tooltipInfo.Clear();

            foreach (var series in chartSurface.RenderableSeries)
            {
                if (ValidateRenderableSeries(series) == false)
                {
                    continue;
                }

                // Find the nearest point, if we are not hit, then skip this series
                var hitTestInfo = series.HitTest(mousePoint, true);
                if (!hitTestInfo.IsHit)
                {
                    continue;
                } 

                // Show the tooltip
                hitTestInfo = series.HitTest(mousePoint);
                if (!hitTestInfo.IsHit)
                {
                    break;
                }
                ShowTooltip(series, mousePoint);
                break;
            }
        }

        /// <summary>
        /// Public entry for showing the tooltip at a given point; it acts only when
        /// RootGrid.IsPointWithinBounds accepts the point.
        /// </summary>
        public void ShowToolTip(System.Windows.Point mousePoint)
        {
            if (RootGrid.IsPointWithinBounds(mousePoint))
            {
                PerformRollover(mousePoint);
            }
        }

        public void RemoveToolTip()
        {
            RemoveMarkersAndTooltip();
        }

        /// <summary>
        /// The Contains check skips elements already taken off the canvas. The list is emptied even
        /// when ModifierSurface is null, so it never carries elements from one call into the next.
        /// </summary>
        private void RemoveMarkersAndTooltip()
        {
            if (ModifierSurface != null)
            {
                // Remove all tooltips
                foreach (var tooltipElement in m_tooltipElements)
                {
                    if (ModifierSurface.Children.Contains(tooltipElement))
                    {
                        ModifierSurface.Children.Remove(tooltipElement);
                    }
                }
            }

            m_tooltipElements.Clear();
        }
    }

    /// <summary>
    /// The tooltip that appears on a rollover over SciChart
    /// </summary>
    public class TooltipElement : System.Windows.Controls.Control
    {
        public TooltipElement()
        {
        }
    }

    /// <summary>
    /// Data object bound as the DataContext of a TooltipElement; every value except Display is
    /// read-only after construction.
    /// </summary>
    public class TooltipInfo
    {
        private readonly string m_seriesName;
        private readonly double m_xValue;
        private readonly double m_yValue;
        private readonly System.Windows.Media.Color m_seriesColor;
        private readonly string m_label;
        private readonly string m_fluorescenceTerm;
        private readonly string m_details;
        private readonly string m_pointLabel;
        private readonly string m_pointDetail;

        public TooltipInfo(string seriesName, double xValue, double yValue, System.Windows.Media.Color seriesColor, 
            string label, string fluorescenceTerm, string details, string pointLabel, string pointDetail)
        {
            m_seriesName = seriesName;
            m_xValue = xValue;
            m_yValue = yValue;
            m_seriesColor = seriesColor;
            m_label = label;
            m_fluorescenceTerm = fluorescenceTerm;
            m_details = details;
            m_pointDetail = pointDetail;
            m_pointLabel = pointLabel;

            // Display is built once here: the label, a line break, then "term: (x, y)" with each
            // number in format 0.###, meaning at most three decimals and no trailing zeros, then a
            // further line with details only when details is non-empty. For label L, term T, x
            // 1.23456, y 2 and no details, Display is L, a newline, then T: (1.235, 2).
            var sb = new StringBuilder();
            sb.Append(m_label);

            sb.AppendLine();
            sb.Append(string.Format("{0}: (", fluorescenceTerm));
            sb.Append(string.Format("{0:0.###}", xValue));
            sb.Append(", ");
            sb.Append(string.Format("{0:0.###}", yValue));
            sb.Append(")");
            if (!string.IsNullOrEmpty(details))
            {
                sb.AppendLine();
                sb.Append(m_details);
            }

            this.Display = sb.ToString();
        }

        public string SeriesName
        {
            get { return m_seriesName; }
        }

        public double XValue
        {
            get { return m_xValue; }
        }

        public double YValue
        {
            get { return m_yValue; }
        }

        public System.Windows.Media.Color SeriesColor
        {
            get { return m_seriesColor; }
        }

        public string Label
        {
            get { return m_label; }
        }

        public string FluorescenceTerm
        {
            get { return m_fluorescenceTerm; }
        }

        public string Details
        {
            get { return m_details; }
        }

        public string PointDetails
        {
            get { return m_pointDetail; }
        }

        public string PointLabel
        {
            get { return m_pointLabel; }
        }

        /// <summary>
        /// Has a public setter, so a caller can replace the text built in the constructor without
        /// changing the other values.
        /// </summary>
        public string Display { get; set; }
    }
}
