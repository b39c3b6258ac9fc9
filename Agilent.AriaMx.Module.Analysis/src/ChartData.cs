/*
 * Holds chart line styling shared by the analysis views: the highlighted trace color as a brush
 * string, and a stroke thickness of 3 for highlighted lines and 1 otherwise.
 */
using System.Windows.Media;

namespace Agilent.AriaMx.Module.Analysis
{
    public static class ChartData
    {
        public const int HIGHLIGHTED_STROKE_THICKNESS = 3;
        public const int NORMAL_STROKE_THICKNESS = 1;

        public static string s_highlightedTraceColor = Brushes.DodgerBlue.ToString(); // "Dodger Blue" color used for Higlighted Trace Color
        public static int GetLineStrokeThickness(bool isHiglighted)
        {
            return isHiglighted ? ChartData.HIGHLIGHTED_STROKE_THICKNESS : ChartData.NORMAL_STROKE_THICKNESS;
        }
    }
}
