using Abt.Controls.SciChart;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Modify SciChart zoom; only works if there is data in chart.
    /// </summary>
    public class ModifyRubberBandXyZoomModifier : RubberBandXyZoomModifier
    {
        /// <summary>
        /// Override mouse down 
        /// </summary>
        /// <param name="e"></param>
        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            // The checks short-circuit from left to right, so each DataSet and coordinate
            // calculator is reached only after its owner is known to be non-null; an empty surface
            // or axis makes the click do nothing.
            if (this.ParentSurface == null || this.ParentSurface.DataSet == null || this.ParentSurface.DataSet.Count == 0 ||
                 this.XAxis == null || this.XAxis.DataSet == null || this.XAxis.DataSet.Count == 0 || this.XAxis.GetCurrentCoordinateCalculator() == null ||
                 this.YAxis == null || this.YAxis.DataSet == null || this.YAxis.DataSet.Count == 0 || this.YAxis.GetCurrentCoordinateCalculator() == null)
            {
                return;
            }
            // Rubber band zoom starts only when the surface and both axes hold data.
            base.OnModifierMouseDown(e);
        }
    }
}
