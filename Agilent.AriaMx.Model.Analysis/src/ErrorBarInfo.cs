namespace Agilent.AriaMx.Model.Analysis
{
    /// <summary>
    /// This class is a structure implemented to plot the shaded error bars for
    /// SigmoidFluorescence curves.
    /// </summary>
    public class ErrorBarInfo
    {
        #region Constructors
        public ErrorBarInfo()
        {
        }
        #endregion
        #region Properties
        public double LowerSem { get; set; }
        public double UpperSem { get; set; }
        public double GeometricMean { get; set; }
        #endregion        
    }
}
