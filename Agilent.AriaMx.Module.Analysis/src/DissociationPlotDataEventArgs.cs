using System.ComponentModel;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Property change of one dissociation curve's display state.
    /// </summary>
    public class DissociationPlotDataEventArgs : PropertyChangedEventArgs
    {
        /// <summary>
        /// Initializes a new instance for the changed property of the given curve.
        /// </summary>
        public DissociationPlotDataEventArgs(DissociationPlotsGraphData plotData, string propertyName)
            : base(propertyName)
        {
        }
    }
}
