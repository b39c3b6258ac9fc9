using System.Collections.Generic;

using Abt.Controls.SciChart;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Works out the extent of the data of the series a chart shows, which the chart views
    /// use to clamp zooming and panning. With no data the extent is the axis setting's range.
    /// </summary>
    public static class MinMaxCalculationHelper
    {
        /// <summary>
        /// X extent of the series shown; a scatter plot (addMargin) gets a twentieth of the
        /// range added on each side so that the outer points are not cut.
        /// </summary>
        public static void GetXAxisMinMax(IList<DataSeriesInfo> dataSeriesList, ChartSetting chartSetting,
            out double min, out double max, bool addMargin)
        {
            GetMinMax(dataSeriesList, true, false, out min, out max);
            if (min > max)
            {
                min = chartSetting.AxisSettings[(int)Axis.XAxis].Min;
                max = chartSetting.AxisSettings[(int)Axis.XAxis].Max;
            }
            else if (addMargin)
            {
                double margin = (max - min) / 20;
                min -= margin;
                max += margin;
            }
        }

        /// <summary>
        /// Y extent of the series shown.
        /// </summary>
        public static void GetYAxisMinMax(IList<DataSeriesInfo> dataSeriesList, ChartSetting chartSetting,
            out double min, out double max)
        {
            GetMinMax(dataSeriesList, false, false, out min, out max);
            if (min > max)
            {
                min = chartSetting.AxisSettings[(int)Axis.YAxis].Min;
                max = chartSetting.AxisSettings[(int)Axis.YAxis].Max;
            }
        }

        /// <summary>
        /// Y extent of the series shown on a logarithmic axis: only values above zero count;
        /// with none the chart keeps its visible range.
        /// </summary>
        public static void GetYAxisMinMaxForLogScale(IList<DataSeriesInfo> dataSeriesList, ChartSetting chartSetting,
            SciChartSurface chart, out double min, out double max)
        {
            GetMinMax(dataSeriesList, false, true, out min, out max);
            if (min > max && chart.YAxis != null && chart.YAxis.VisibleRange != null)
            {
                min = chart.YAxis.VisibleRange.Min;
                max = chart.YAxis.VisibleRange.Max;
            }
            else if (min > max)
            {
                min = chartSetting.AxisSettings[(int)Axis.YAxis].Min;
                max = chartSetting.AxisSettings[(int)Axis.YAxis].Max;
            }
        }

        /// <summary>
        /// Smallest and largest X or Y value of the series; min is above max when there is none.
        /// </summary>
        private static void GetMinMax(IList<DataSeriesInfo> dataSeriesList, bool xValues, bool positiveOnly,
            out double min, out double max)
        {
            min = double.MaxValue;
            max = double.MinValue;
            if (dataSeriesList == null)
            {
                return;
            }

            foreach (DataSeriesInfo dataSeries in dataSeriesList)
            {
                List<double> values = xValues ? dataSeries.XValues : dataSeries.Values;
                if (values == null)
                {
                    continue;
                }

                foreach (double value in values)
                {
                    if (double.IsNaN(value) || double.IsInfinity(value) || (positiveOnly && value <= 0))
                    {
                        continue;
                    }
                    if (value < min)
                    {
                        min = value;
                    }
                    if (value > max)
                    {
                        max = value;
                    }
                }
            }
        }
    }
}
