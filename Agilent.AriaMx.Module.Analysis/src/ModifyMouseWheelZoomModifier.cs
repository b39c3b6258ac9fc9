using Abt.Controls.SciChart;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Modify SciChart mouse wheel zoom; only works if there is data in chart.
    /// </summary>
    public class ModifyMouseWheelZoomModifier : MouseWheelZoomModifier
    {
        /// <summary>
        /// Override mouse wheel
        /// </summary>
        /// <param name="e"></param>
        public override void OnModifierMouseWheel(ModifierMouseArgs e)
        {
            // Same guard as the rubber band zoom: left to right, every null or empty case is
            // caught before the next member is used, and the wheel is then ignored.
            if (this.ParentSurface == null || this.ParentSurface.DataSet == null || this.ParentSurface.DataSet.Count == 0 ||
                 this.XAxis == null || this.XAxis.DataSet == null || this.XAxis.DataSet.Count == 0 || this.XAxis.GetCurrentCoordinateCalculator() == null ||
                 this.YAxis == null || this.YAxis.DataSet == null || this.YAxis.DataSet.Count == 0 || this.YAxis.GetCurrentCoordinateCalculator() == null)
            {
                return;
            }
            // Wheel zoom reaches SciChart only when the surface and both axes hold data.
            base.OnModifierMouseWheel(e);
        }
    }
}
